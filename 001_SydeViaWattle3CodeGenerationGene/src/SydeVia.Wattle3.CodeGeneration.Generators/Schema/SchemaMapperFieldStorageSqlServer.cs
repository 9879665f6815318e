/*
 * Maps a field to a SQL Server column with a name, nullability, a SqlDbType and an optional size,
 * written as attributes on the storage element and read back from them. Unlike the PostgreSQL
 * variant it has no quoted-name flag. FromXml reads Name, IsNull and Type with the non-Try helpers
 * and reads Size only when present. DoClone returns a member-for-member copy.
 */
using System;
using System.Data;
using System.Globalization;
using System.Xml.Linq;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	public sealed class SchemaMapperFieldStorageSqlServer : BaseSchemaMapperFieldStorage
	{
		public string Name;
		public bool IsNull;
		public SqlDbType Type;
		public Nullable<int> Size;

		private SchemaMapperFieldStorageSqlServer(SchemaMapperFieldStorageSqlServer schema) : this()
		{
			Name = schema.Name;
			IsNull = schema.IsNull;
			Type = schema.Type;
			Size = schema.Size;
		}

		public SchemaMapperFieldStorageSqlServer()
		{

		}

		/// <summary>
		/// Name is checked before any attribute is added, so a null name throws with the node
		/// unchanged. Type is passed straight to XAttribute, which writes the enum name, and
		/// FromXml parses it back with ReadEnum&lt;SqlDbType&gt;.
		/// </summary>
		public override void ToXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}
			if (Name == null)
			{
				throw new InvalidOperationException($"Не определено поле '{nameof(Name)}' объекта '{GetType().Name}'.");
			}


			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, Name));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsNull, IsNull));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, Type));
			// An unset Size writes no attribute and reads back as null. A set Size, for example
			// 50, is written as 50 in invariant culture and restored by ReadInt32.
			if (Size.HasValue)
			{
				node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Size, Size.Value.ToString(CultureInfo.InvariantCulture)));
			}
		}

		public static SchemaMapperFieldStorageSqlServer FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			var schema = new SchemaMapperFieldStorageSqlServer();
			var tName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = tName.Value;
			var tIsNull = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.IsNull);
			schema.IsNull = XmlReadHelpers.ReadBool(tIsNull);
			var tType = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Type);
			schema.Type = XmlReadHelpers.ReadEnum<SqlDbType>(tType);
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.Size, out var tSize))
			{
				schema.Size = XmlReadHelpers.ReadInt32(tSize);
			}

			return schema;
		}

		public SchemaMapperFieldStorageSqlServer Clone()
		{
			return (SchemaMapperFieldStorageSqlServer) ((ICloneable) this).Clone();
		}

		protected override BaseSchemaMapperFieldStorage DoClone()
		{
			return new SchemaMapperFieldStorageSqlServer(this);
		}
	}
}
