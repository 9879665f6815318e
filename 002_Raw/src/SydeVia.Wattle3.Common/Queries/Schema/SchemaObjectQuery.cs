/*
 * Holds a queried schema object, made of an id, a description and a list of field entries, and
 * converts it to and from XML. ToXml writes Id and Description as attributes on the given node,
 * plus a Fields child holding one Field element per entry. FromXml reads the same layout back and
 * hands each field to the field type's own XML method. Clone goes through a private copy
 * constructor that rebuilds the field list from each field's Clone result.
 */
namespace SydeVia.Wattle3.Common.Queries.Schema
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Xml.Linq;
    using SydeVia.Wattle3.Primitives;

    /// <summary>
    /// Объект запроса.
    /// </summary>
    public sealed class SchemaObjectQuey : ICloneable
    {
        /// <summary>
        /// Идентификатор
        /// </summary>
        public Guid Id;
        /// <summary>
        /// Описание.
        /// </summary>
        public string Description;
        /// <summary>
        /// Состав.
        /// </summary>
        public List<SchemaObjectFieldQuey> Fields;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="schema">Схема.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private SchemaObjectQuey(SchemaObjectQuey schema)
            : this()
        {
            // The chained parameterless constructor has already created an empty Fields list, so
            // the copy fills its own list rather than sharing the source's.
            this.Id = schema.Id;
            this.Description = schema.Description;
            foreach (var item in schema.Fields)
            {
                this.Fields.Add(item.Clone());
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SchemaObjectQuey()
        {
            this.Fields = new List<SchemaObjectFieldQuey>();
        }

        /// <summary>
        /// Записать в узел.
        /// </summary>
        /// <param name="node">Узел.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ToXml(XElement node)
        {
            if (node == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(node));
            }

            node.Add(new XAttribute(XmlElementsSchemaQueries.Attributes.Id, this.Id));
            // XAttribute rejects a null value, so a null Description makes this throw
            // ArgumentNullException.
            node.Add(new XAttribute(XmlElementsSchemaQueries.Attributes.Description, this.Description));
            var fields = new XElement(XmlElementsSchemaQueries.Nodes.Fields);
            node.Add(fields);
            foreach (var field in this.Fields)
            {
                var fieldElement = new XElement(XmlElementsSchemaQueries.Nodes.Field);
                // Each entry gets its own Field element inside the single Fields container, which
                // matches the layout FromXml expects.
                fields.Add(fieldElement);
                field.ToXml(fieldElement);
            }
        }

        /// <summary>
        /// Получить экземпляр из узла.
        /// </summary>
        /// <param name="node">Узел.</param>
        /// <returns>Экземпляр.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SchemaObjectQuey FromXml(XElement node)
        {
            if (node == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(node));
            }

            var result = new SchemaObjectQuey();
            var id = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaQueries.Attributes.Id);
            result.Id = XmlReadHelpers.ReadGuid(id);
            var description = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaQueries.Attributes.Description);
            result.Description = description.Value;
            // Only Field children of the Fields element are read, and any other child under Fields
            // is ignored. Fields are added in document order.
            foreach (var item in XmlReadHelpers.ReadElement(node, XmlElementsSchemaQueries.Nodes.Fields).Elements().Where(e => e.Name == XmlElementsSchemaQueries.Nodes.Field))
            {
                var field = SchemaObjectFieldQuey.FromXml(item);
                result.Fields.Add(field);
            }

            return result;
        }

        /// <summary>
        /// Создать копию экземпляра.
        /// </summary>
        /// <returns>Копия.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SchemaObjectQuey Clone()
        {
            return (SchemaObjectQuey)((ICloneable)this).Clone();
        }

        /// <summary>
        /// This is the explicit ICloneable implementation. The public Clone above casts its object
        /// result back to the concrete type.
        /// </summary>
        object ICloneable.Clone()
        {
            return new SchemaObjectQuey(this);
        }
    }
}
