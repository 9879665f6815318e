/*
 * Holds a data schema made of a description and a list of SchemaMappers, and converts it to and
 * from other forms. ToXml writes a versioned XML document, and FromXml reads one back, rejecting
 * any other version; each SchemaMappers writes and reads its own element. FromType builds a schema
 * from an attributed type: one SchemaMappers taken from its SchemaMappersAttribute, plus a
 * SchemaMapper for each nested type that carries SchemaMapperAttribute. Clone returns a copy whose
 * mapper list holds clones of the original entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
    /// <summary>
    /// Схема данных.
    /// </summary>
    public sealed class SchemaModel: ICloneable
    {
        /// <summary>
        /// Действия доступные в репозитории.
        /// </summary>
        public List<SchemaMappers> Mappers;

        /// <summary>
        /// Описание.
        /// </summary>
        public string Description;

        /// <summary>
        /// Copy constructor used by cloning. Each SchemaMappers is copied through its own Clone, so
        /// the copy gets a new list of cloned entries, while the Description string is shared. If
        /// the source's Mappers is null, the foreach throws NullReferenceException.
        /// </summary>
        private SchemaModel(SchemaModel schema) : this()
        {
            // ReSharper disable once PossibleNullReferenceException
            Mappers = new List<SchemaMappers>();
            foreach (SchemaMappers f in schema.Mappers)
            {
                Mappers.Add(f.Clone());
            }
            Description = schema.Description;
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public SchemaModel()
        {
            // Mappers starts as an empty list so a new schema can be filled without null checks.
            // Description stays null until it is set, and ToXml refuses a null Description.
            Mappers = new List<SchemaMappers>();
        }

        /// <summary>
        /// Создание клона объекта.
        /// </summary>
        public SchemaModel Clone()
        {
            // The public typed Clone goes through the explicit ICloneable implementation, so both
            // entry points use one copy path.
            return (SchemaModel) ((ICloneable) this).Clone();
        }

        object ICloneable.Clone()
        {
            return new SchemaModel(this);
        }

        /// <summary>
        /// Сериализация в Xml.
        /// </summary>
        public string ToXml()
        {
            var xmlDocument = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));
            var xmlModelElement = new XElement(XmlElementsSchemaModel.Nodes.Model);
            xmlDocument.Add(xmlModelElement);
            // The Version attribute is written from the same constant that FromXml compares
            // against, so a document produced here reads back with this code.
            xmlModelElement.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Version,
                                               XmlElementsSchemaModel.Constants.Version.ToString()));

            // A null Description stops serialization with InvalidOperationException, even though
            // the root element has already been built.
            if (Description == null)
            {
                throw new InvalidOperationException(
                    $"Не определено поле '{nameof(Description)}' объекта '{GetType().Name}'.");
            }
            xmlModelElement.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description,
                                               Description));

            if (Mappers == null)
            {
                throw new InvalidOperationException(
                    $"Не определено поле '{nameof(Mappers)}' объекта '{GetType().Name}'.");
            }
            var xmlMappersElement = new XElement(XmlElementsSchemaModel.Nodes.Mappers);
            xmlModelElement.Add(xmlMappersElement);
            foreach (SchemaMappers schemaMappers in Mappers)
            {
                // Each entry gets a child element with the same name as its container,
                // Nodes.Mappers; FromXml relies on that name to pick the entries out of the
                // container.
                var xmlMapperElement = new XElement(XmlElementsSchemaModel.Nodes.Mappers);
                xmlMappersElement.Add(xmlMapperElement);
                schemaMappers.ToXml(xmlMapperElement);
            }

            // The document is saved into an in-memory StringWriter, and SaveOptions.None keeps its
            // indentation in the returned string.
            var stringBuilder = new StringBuilder();
            using (var stringWriter = new StringWriter(stringBuilder))
            {
                xmlDocument.Save(stringWriter, SaveOptions.None);
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Создание схемы из Xml.
        /// </summary>
        /// <param name="xmlText">Xml описание схемы.</param>
        /// <exception cref="ArgumentNullException">Аргумент определен в null.</exception>
        public static SchemaModel FromXml(string xmlText)
        {
            if (xmlText == null)
            {
                throw new ArgumentNullException(nameof(xmlText));
            }
            // XDocument.Parse throws XmlException on malformed text, before any schema check runs.
            XDocument document = XDocument.Parse(xmlText);

            XElement xmlElement = XmlReadHelpers.ReadElement(document, XmlElementsSchemaModel.Nodes.Model);
            // The version text is parsed by System.Version, which throws if it is not a version
            // string. The result must equal the constant exactly, so any higher or lower version
            // is rejected.
            var version = new Version(XmlReadHelpers.ReadAttribute(xmlElement,
                                                                   XmlElementsSchemaModel.Attributes.Version).Value);
            if (XmlElementsSchemaModel.Constants.Version != version)
            {
                throw new InvalidOperationException(string.Format("Версия '{0}' не поддерживаеться.", version));
            }

            var result = new SchemaModel();

            XElement xmlMappersElement = XmlReadHelpers.ReadElement(xmlElement, XmlElementsSchemaModel.Nodes.Mappers);
            result.Mappers = new List<SchemaMappers>();
            // Only children named Nodes.Mappers are read, in document order; any other child
            // elements of the container are ignored.
            foreach (XElement element in xmlMappersElement
                                        .Elements()
                                        .Where(e => e.Name == XmlElementsSchemaModel.Nodes.Mappers))
            {
                result.Mappers.Add(SchemaMappers.FromXml(element));
            }

            // Description comes from the root element's attribute, the same one ToXml writes.
            result.Description = XmlReadHelpers.ReadAttribute(xmlElement, XmlElementsSchemaModel.Attributes.Description)
                                               .Value;

            return result;
        }

        /// <summary>
        /// Создание схемы из типа.
        /// </summary>
        /// <param name="type">Тип.</param>
        /// <exception cref="ArgumentNullException">Аргумент определен в null.</exception>
        /// <exception cref="InvalidOperationException">Ошибка в описании.</exception>
        public static SchemaModel FromType(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // The attribute is required and looked up without inheritance, so a type that only
            // inherits it from a base class is rejected.
            if (!type.IsDefined(typeof(SchemaMappersAttribute), false))
            {
                throw new InvalidOperationException("Для типа '" + type.AssemblyQualifiedName +
                                                    "' не определён атрибут '" +
                                                    typeof(SchemaMappersAttribute).AssemblyQualifiedName + "'.");
            }

            SchemaMappersAttribute schemaMappersAttribute = type.GetCustomAttribute<SchemaMappersAttribute>(false);

            // All four namespace names are templates: %Namespace% becomes the attribute's
            // Namespace, and %Storage% becomes the name of the Storage enum value. For example,
            // "%Namespace%.%Storage%" with Namespace "App.Data" and Storage SqlServer gives
            // "App.Data.SqlServer".
            var persistence = new SchemaMappers
            {
                Storage = schemaMappersAttribute.Storage,
                CodeGeneration = new SchemaMappersCodeGeneration
                {
                    MappersCommonNamespaceName = schemaMappersAttribute
                                                 .MappersCommonNamespaceName
                                                 .Replace("%Namespace%", schemaMappersAttribute.Namespace)
                                                 .Replace("%Storage%", schemaMappersAttribute.Storage.ToString()),
                    MappersIntefacesNamespaceName = schemaMappersAttribute
                                                    .MappersIntefacesNamespaceName
                                                    .Replace("%Namespace%", schemaMappersAttribute.Namespace)
                                                    .Replace("%Storage%", schemaMappersAttribute.Storage.ToString()),
                    MappersImplementsNamespaceName = schemaMappersAttribute
                                                     .MappersImplementsNamespaceName
                                                     .Replace("%Namespace%", schemaMappersAttribute.Namespace)
                                                     .Replace("%Storage%", schemaMappersAttribute.Storage.ToString()),
                    MappersTestsNamespaceName = schemaMappersAttribute
                                                .MappersTestsNamespaceName
                                                .Replace("%Namespace%", schemaMappersAttribute.Namespace)
                                                .Replace("%Storage%", schemaMappersAttribute.Storage.ToString()),
                    UnitTestCategoryName = schemaMappersAttribute.UnitTestCategoryName,
                    UnitTestTimeout = schemaMappersAttribute.UnitTestTimeout
                }
            };

            // Description defaults to an empty string rather than null, so a schema built from a
            // type without DescriptionAttribute still passes the null check in ToXml.
            var schema = new SchemaModel
            {
                Description = string.Empty,
                Mappers = new List<SchemaMappers> {persistence}
            };

            if (type.IsDefined(typeof(DescriptionAttribute), false))
            {
                // ReSharper disable once PossibleNullReferenceException
                DescriptionAttribute descriptionAttribute = type.GetCustomAttribute<DescriptionAttribute>(false);
                schema.Description = descriptionAttribute.Description;
            }

            // GetNestedTypes with no arguments returns only public nested types. Those without
            // SchemaMapperAttribute are skipped, and each remaining one becomes one SchemaMapper.
            foreach (Type nestedType in type.GetNestedTypes())
            {
                if (!nestedType.IsDefined(typeof(SchemaMapperAttribute)))
                {
                    continue;
                }

                // The builder receives the storage both before Configure and in CreateSchema, so
                // the mapper is built for the same storage as the SchemaMappers it joins.
                SchemaMapper mapper = SchemaMapperBuilder.New()
                                      .SetSchema(persistence.Storage)
                                      .Configure(nestedType)
                                      .CreateSchema(persistence.Storage);

                persistence.Mappers.Add(mapper);
            }

            return schema;
        }
    }
}
