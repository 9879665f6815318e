/*
 * Holds the identity column of a mapper schema, which is always named "Id", typed long, and has a
 * fixed description. Only its storage-specific Storage and its Query vary. ToXml writes the three
 * fixed values as attributes, then Storage and Query as child elements. FromXml reads back only
 * those two children. Clone makes a deep copy through the private copy constructor.
 */
using System;
using System.Xml.Linq;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	public sealed class SchemaMapperIdentityField : ICloneable
	{
		public BaseSchemaMapperIdentityFieldStorage Storage;
		public SchemaMapperFieldQuery Query;

		/// <summary>
		/// Copy constructor behind Clone: the Query made empty by this() is replaced with a copy of
		/// the source Query, and Storage is copied through its ICloneable.Clone.
		/// </summary>
		private SchemaMapperIdentityField(SchemaMapperIdentityField schema) : this()
		{
			Storage = (BaseSchemaMapperIdentityFieldStorage) ((ICloneable)schema.Storage).Clone();
			Query = schema.Query.Clone();
		}

		public SchemaMapperIdentityField()
		{
			Query = new SchemaMapperFieldQuery();
		}

		/// <summary>
		/// These values are constants, so FromXml never reads the Name, Type and Description
		/// attributes back.
		/// </summary>
		public string Name { get { return "Id"; } }

		public Type Type { get { return typeof(long); } }

		public string Description { get { return "Идентити."; } }

		public SchemaMapperIdentityField Clone()
		{
			return (SchemaMapperIdentityField)((ICloneable)this).Clone();
		}

		public void ToXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			// The attributes are added before Storage and Query are checked, so a throwing call
			// leaves them already on the node.
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, Name));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, CodeGeneratorHelpers.GetTypeNameString(Type)));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description, Description));
			if (Storage == null)
			{
				throw new InvalidOperationException($"Не определено поле '{nameof(Storage)}' объекта '{GetType().Name}'.");
			}
			var storageNode = new XElement(XmlElementsSchemaModel.Nodes.Storage);
			node.Add(storageNode);
			Storage.ToXml(storageNode);

			if (Query == null)
			{
				throw new InvalidOperationException($"Не определено поле '{nameof(Query)}' объекта '{GetType().Name}'.");
			}
			var queryNode = new XElement(XmlElementsSchemaModel.Nodes.Query);
			node.Add(queryNode);
			Query.ToXml(queryNode);
		}

		public static SchemaMapperIdentityField FromXml(XElement node, SchemaMapperStorage storage)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			var schema = new SchemaMapperIdentityField();
			var storageNode = XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Storage);
			// The storage value decides which concrete identity-storage class parses this element;
			// an unsupported value throws InvalidOperationException.
			schema.Storage = BaseSchemaMapperIdentityFieldStorage.FromXml(storageNode, storage);
			var queryNode = XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Query);
			schema.Query = SchemaMapperFieldQuery.FromXml(queryNode, storage);

			return schema;
		}

		object ICloneable.Clone()
		{
			return new SchemaMapperIdentityField(this);
		}
	}
}
