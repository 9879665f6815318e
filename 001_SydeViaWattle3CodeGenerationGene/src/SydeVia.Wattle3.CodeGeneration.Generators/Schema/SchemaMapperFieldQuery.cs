/*
 * Describes the query settings of a mapped field (an Id, Where and Order flags, and an optional
 * engine-specific storage) and converts them to and from XML attributes plus a nested storage
 * element. FromXml reads Id, Where and Order with the non-Try helpers and reads the storage child
 * only when it is present, forwarding the shared storage argument to its reader. Clone copies
 * through the private constructor.
 */
using System;
using System.Xml.Linq;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	public sealed class SchemaMapperFieldQuery : ICloneable
	{
		public bool Where;
		public bool Order;
		public Guid Id;
		public BaseSchemaMapperFieldQueryStorage Storage;
		/// <summary>
		/// A null Storage stays null: casting null to ICloneable gives null and the conditional
		/// call is skipped.
		/// </summary>
		private SchemaMapperFieldQuery(SchemaMapperFieldQuery schema) : this()
		{
			Order = schema.Order;
			Where = schema.Where;
			Id = schema.Id;
			Storage = (BaseSchemaMapperFieldQueryStorage) ((ICloneable)schema.Storage)?.Clone();
		}

		public SchemaMapperFieldQuery()
		{

		}

		public void ToXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}


			// Id is written in Guid's default text form and the flags as true/false. The write
			// order differs from the read order, which is harmless because FromXml fetches each
			// attribute by its name.
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Id, Id));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Order, Order));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Where, Where));
			if (Storage != null)
			{
				var storageNode = new XElement(XmlElementsSchemaModel.Nodes.Storage);
				node.Add(storageNode);
				Storage.ToXml(storageNode);
			}
		}

		public static SchemaMapperFieldQuery FromXml(XElement node, SchemaMapperStorage storage)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			var schema = new SchemaMapperFieldQuery();
			var tId = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Id);
			schema.Id = XmlReadHelpers.ReadGuid(tId);
			var tWhere = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Where);
			schema.Where = XmlReadHelpers.ReadBool(tWhere);
			var tOrder = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Order);
			schema.Order = XmlReadHelpers.ReadBool(tOrder);

			if (XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Storage, out var storageNode))
			{
				schema.Storage = BaseSchemaMapperFieldQueryStorage.FromXml(storageNode, storage);
			}

			return schema;
		}

		public SchemaMapperFieldQuery Clone()
		{
			return (SchemaMapperFieldQuery)((ICloneable)this).Clone();
		}

		object ICloneable.Clone()
		{
			return new SchemaMapperFieldQuery(this);
		}
	}
}
