/*
 * Carries a display group's code, name and description as attribute metadata. The code is
 * upper-cased when the attribute is built. When only two arguments are given, the name also serves
 * as the description.
 */
namespace SydeVia.Wattle3.Common.Interfaces
{
    using System;

    /// <summary>
    /// Атрибут описание группы для отображения.
    /// </summary>
    public sealed class DisplayGroupAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="identity">Код.</param>
        /// <param name="name">Имя.</param>
        public DisplayGroupAttribute(string identity, string name)
        {
            // ToUpper without a culture argument uses the current culture. The null check below
            // can only fire when identity itself is null, because ToUpper never returns null.
            var identityUp = identity?.ToUpper();
            if (identityUp == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            this.Identity = identityUp;
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            // With no explicit description, Description starts out equal to Name. It can still be
            // replaced through its setter, for example as a named attribute argument.
            this.Description = name;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="identity">Код.</param>
        /// <param name="name">Имя.</param>
        /// <param name="description">Описание.</param>
        public DisplayGroupAttribute(string identity, string name, string description)
        {
            var identityUp = identity?.ToUpper();
            if (identityUp == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            this.Identity = identityUp;
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Description = description ?? throw new ArgumentNullException(nameof(description));
        }

        /// <summary>
        /// Код
        /// </summary>
        public string Identity { get; }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Описание.
        /// </summary>
        public string Description { get; set; }
    }
}
