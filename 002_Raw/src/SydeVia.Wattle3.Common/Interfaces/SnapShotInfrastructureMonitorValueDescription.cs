/*
 * Builds a monitoring value description from a reflected Guid field or property marked with
 * DisplayDescriptionAttribute. TryNew checks the member and reads its Guid value with no instance.
 * It takes the display group from a DisplayGroupAttribute on the member, or failing that on the
 * declaring type, and takes the union of the TagsAttribute tags on both. Failures come back as
 * false with a reason string instead of an exception. The constructor and the nested GroupInfo
 * hold the result as read-only data.
 */
namespace SydeVia.Wattle3.Common.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// Описание параметра мониторинга инфраструктурного объекта.
    /// </summary>
    public sealed class SnapShotInfrastructureMonitorValueDescription
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <param name="name">Имя.</param>
        /// <param name="description">Описание.</param>
        /// <param name="group">Группа.</param>
        /// <param name="tags">Теги.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public SnapShotInfrastructureMonitorValueDescription(
            Guid id,
            string name,
            string description,
            GroupInfo group,
            ISet<string> tags)
        {
            // Id, Group and Tags are stored as given. Group and Tags stay null when TryNew finds
            // no group or tag attribute.
            this.Id = id;
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Description = description ?? throw new ArgumentNullException(nameof(description));
            this.Group = group;
            this.Tags = tags;
        }

        /// <summary>
        /// Идентификатор.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Имя.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Описание.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Группа.
        /// </summary>
        public GroupInfo Group { get; }

        /// <summary>
        /// Теги.
        /// </summary>
        public ISet<string> Tags { get; }

        /// <summary>
        /// Создать экземпляр.
        /// </summary>
        /// <param name="memberInfo">Участник.</param>
        /// <param name="description">Описание.</param>
        /// <param name="reason">Причина.</param>
        /// <returns>Истина - экземпляр создан.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public static bool TryNew(MemberInfo memberInfo, out SnapShotInfrastructureMonitorValueDescription description, out string reason)
        {
            // Only attributes declared directly on the member count, since inherit is false.
            // Without the description attribute nothing else is examined.
            if (!memberInfo.IsDefined(typeof(DisplayDescriptionAttribute), false))
            {
                description = null;
                reason = $"Не аттрибута '{typeof(DisplayDescriptionAttribute).AssemblyQualifiedName}'.";
                return false;
            }

            Guid id;
            // Only properties and fields are accepted. Methods, events or nested types fall
            // through to the unexpected-type failure below.
            var propertyInfo = memberInfo as PropertyInfo;
            if (propertyInfo != null)
            {
                if (propertyInfo.PropertyType != typeof(Guid))
                {
                    description = null;
                    reason = $"Тип свойтва '{propertyInfo.PropertyType.AssemblyQualifiedName}' не ожидаемого типа '{typeof(Guid).AssemblyQualifiedName}'.";
                    return false;
                }

                // The value is read with a null target, so this works only for a static property.
                // An instance property makes GetValue throw instead of returning false.
                id = (Guid)propertyInfo.GetValue(null);
            }
            else
            {
                var fieldInfo = memberInfo as FieldInfo;
                if (fieldInfo != null)
                {
                    if (fieldInfo.FieldType != typeof(Guid))
                    {
                        description = null;
                        reason = $"Тип поля '{fieldInfo.FieldType.AssemblyQualifiedName}' не ожидаемого типа '{typeof(Guid).AssemblyQualifiedName}'.";
                        return false;
                    }

                    // As with properties, a null target means only a static field yields its value
                    // here.
                    id = (Guid)fieldInfo.GetValue(null);
                }
                else
                {
                    description = null;
                    reason = $"Неожиданный тип '{memberInfo.GetType().AssemblyQualifiedName}'.";
                    return false;
                }
            }

            // Type-level metadata is gathered first, so the member-level attributes applied
            // afterwards can override the group and add to the tags.
            var typeDeclaring = memberInfo.DeclaringType;
            GroupInfo group = null;
            HashSet<string> tags = null;
            if (typeDeclaring != null)
            {
                if (typeDeclaring.IsDefined(typeof(DisplayGroupAttribute), false))
                {
                    // DisplayGroupAttribute declares no AttributeUsage, so AllowMultiple defaults
                    // to false and index 0 is the only instance.
                    var attr = (DisplayGroupAttribute)typeDeclaring.GetCustomAttributes(typeof(DisplayGroupAttribute), false)[0];
                    group = new GroupInfo(attr.Identity, attr.Name, attr.Description);
                }

                if (typeDeclaring.IsDefined(typeof(TagsAttribute), false))
                {
                    // The set is created only when the type has tags. When neither the type nor
                    // the member is tagged, tags stays null rather than empty.
                    tags = new HashSet<string>();
                    foreach (var itemObject in typeDeclaring.GetCustomAttributes(typeof(TagsAttribute), false))
                    {
                        var item = (TagsAttribute)itemObject;
                        foreach (var name in item.Names)
                        {
                            tags.Add(name);
                        }
                    }
                }
            }

            // A group on the member replaces any group taken from the declaring type.
            if (memberInfo.IsDefined(typeof(DisplayGroupAttribute), false))
            {
                var attr = (DisplayGroupAttribute)memberInfo.GetCustomAttributes(typeof(DisplayGroupAttribute), false)[0];
                group = new GroupInfo(attr.Identity, attr.Name, attr.Description);
            }

            if (memberInfo.IsDefined(typeof(TagsAttribute), false))
            {
                // The set may already hold the type's tags, so it is reused and the result is
                // their union.
                if (tags == null)
                {
                    tags = new HashSet<string>();
                }

                foreach (var itemObject in memberInfo.GetCustomAttributes(typeof(TagsAttribute), false))
                {
                    var item = (TagsAttribute)itemObject;
                    foreach (var name in item.Names)
                    {
                        // TagsAttribute names are already upper-cased and trimmed, so duplicates
                        // across type and member collapse. For example, type tags "a;B" and member
                        // tags "b", "c" give {A, B, C}.
                        tags.Add(name);
                    }
                }
            }

            // The attribute's existence was checked at the start, so index 0 is present here.
            var attribute = (DisplayDescriptionAttribute)memberInfo.GetCustomAttributes(typeof(DisplayDescriptionAttribute), false)[0];
            description = new SnapShotInfrastructureMonitorValueDescription(id, attribute.Name, attribute.Description, group, tags);
            reason = null;
            return true;
        }

        /// <summary>
        /// Информация о группе.
        /// </summary>
        public sealed class GroupInfo
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="identity">Код.</param>
            /// <param name="name">Имя.</param>
            /// <param name="description">Описание.</param>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public GroupInfo(string identity, string name, string description)
            {
                // Each part is required. If a DisplayGroupAttribute's Description was set to null
                // through its setter, this throws while TryNew builds the group.
                this.Identity = identity ?? throw new ArgumentNullException(nameof(identity));
                this.Name = name ?? throw new ArgumentNullException(nameof(name));
                this.Description = description ?? throw new ArgumentNullException(nameof(description));
            }

            /// <summary>
            /// Код.
            /// </summary>
            public string Identity { get; }

            /// <summary>
            /// Имя.
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// Описание.
            /// </summary>
            public string Description { get; }
        }
    }
}
