/*
 * Turns a list of query schema objects into an XML text with a versioned root and builds one back
 * from such text, refusing any version but the one constant. Copying goes through the private
 * constructor, which fills a new list with each entry's own Clone result. ToXml hands each entry
 * an empty Object element to fill, and FromXml hands each Object element to
 * SchemaObjectQuey.FromXml.
 */
namespace SydeVia.Wattle3.Common.Queries.Schema
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml.Linq;
    using SydeVia.Wattle3.Primitives;

    /// <summary>
    /// Схема данных запросов.
    /// </summary>
    public sealed class SchemaQueries : ICloneable
    {
        /// <summary>
        /// Объекты.
        /// </summary>
        public List<SchemaObjectQuey> Objects;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="instance">Экземпляр схемы.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private SchemaQueries(SchemaQueries instance)
            : this()
        {
            // The public constructor runs first and supplies the empty list; each source entry is
            // then added as the result of its own Clone.
            foreach (var item in instance.Objects)
            {
                this.Objects.Add(item.Clone());
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SchemaQueries()
        {
            this.Objects = new List<SchemaObjectQuey>();
        }

        /// <summary>
        /// Получить XML.
        /// </summary>
        /// <returns>XML.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string ToXml()
        {
            var xDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            var node = new XElement(XmlElementsSchemaQueries.Nodes.Queries);
            xDoc.Add(node);
            node.Add(new XAttribute(XmlElementsSchemaQueries.Attributes.Version, XmlElementsSchemaQueries.Constants.Version.ToString()));
            var objects = new XElement(XmlElementsSchemaQueries.Nodes.Objects);
            node.Add(objects);
            // List order is kept: the first entry becomes the first Object element.
            foreach (var item in this.Objects)
            {
                var itemElement = new XElement(XmlElementsSchemaQueries.Nodes.Object);
                objects.Add(itemElement);
                // The element is attached before the entry fills it, so the entry writes into the
                // element already placed in the tree.
                item.ToXml(itemElement);
            }

            var sb = new StringBuilder();
            using (var stream = new StringWriter(sb))
            {
                // SaveOptions.None keeps the indented layout in the returned text.
                xDoc.Save(stream, SaveOptions.None);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Сформировать из XML.
        /// </summary>
        /// <param name="xmlText">XML.</param>
        /// <returns>Схема данных запросов.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static SchemaQueries FromXml(string xmlText)
        {
            // Checked before parsing so a null argument fails as a null-argument error rather than
            // inside the parser.
            if (xmlText == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(xmlText));
            }

            var xdoc = XDocument.Parse(xmlText);
            var node = XmlReadHelpers.ReadElement(xdoc, XmlElementsSchemaQueries.Nodes.Queries);
            var versionString = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaQueries.Attributes.Version);
            var version = new Version(versionString.Value);
            // Versions compare field by field, so "1.0" and "1.0.0" are unequal and the second
            // would be refused if the constant were 1.0.
            if (XmlElementsSchemaQueries.Constants.Version != version)
            {
                ThrowsHelper.ThrowInvalidOperationException($"Версия '{version}' не поддерживаеться.");
            }

            var result = new SchemaQueries();
            // Child elements with any other name under Objects are skipped.
            foreach (var item in XmlReadHelpers.ReadElement(node, XmlElementsSchemaQueries.Nodes.Objects).Elements().Where(e => e.Name == XmlElementsSchemaQueries.Nodes.Object))
            {
                var schemaObject = SchemaObjectQuey.FromXml(item);
                result.Objects.Add(schemaObject);
            }

            return result;
        }

        /// <summary>
        /// Создать копию экземпляра.
        /// </summary>
        /// <returns>Копия.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SchemaQueries Clone()
        {
            return (SchemaQueries)((ICloneable)this).Clone();
        }

        /// <summary>
        /// Explicit implementation so the public Clone can return the typed result while ICloneable
        /// callers still get a full copy.
        /// </summary>
        object ICloneable.Clone()
        {
            return new SchemaQueries(this);
        }
    }
}
