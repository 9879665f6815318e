/*
 * Maps a field to a PostgreSQL column (name, nullability, an NpgsqlDbType, an optional size and a
 * quoted-name flag), serialized as attributes on the storage element. Name, IsNull and Type are
 * read with the non-Try helpers, while Size and IsQuotedName are optional. A missing Size stays
 * null and a missing IsQuotedName stays false. DoClone returns a member-for-member copy made by
 * the private constructor.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using NpgsqlTypes;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	public sealed class SchemaMapperFieldStoragePostgreSql : BaseSchemaMapperFieldStorage
	{
		public string Name;
		public bool IsNull;
		public NpgsqlDbType Type;
		public Nullable<int> Size;
		public bool IsQuotedName;

		private SchemaMapperFieldStoragePostgreSql(SchemaMapperFieldStoragePostgreSql schema) : this()
		{
			Name = schema.Name;
			IsNull = schema.IsNull;
			Type = schema.Type;
			Size = schema.Size;
			IsQuotedName = schema.IsQuotedName;
		}

		public SchemaMapperFieldStoragePostgreSql()
		{

		}

		/// <summary>
		/// The Name check runs before anything is added, so a failure leaves the node untouched.
		/// Type goes through CodeGeneratorHelpers.EnumToString and is read back with
		/// ReadEnum&lt;NpgsqlDbType&gt;. IsQuotedName is always written, even though reading treats
		/// it as optional.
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
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, CodeGeneratorHelpers.EnumToString(Type)));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsQuotedName, IsQuotedName));
			// Size is written only when set, in invariant culture. For example, 255 becomes the
			// attribute text 255 on any locale, and an unset Size leaves no attribute, so FromXml
			// keeps it null.
			if (Size.HasValue)
			{
				node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Size, Size.Value.ToString(CultureInfo.InvariantCulture)));
			}
		}

		public static SchemaMapperFieldStoragePostgreSql FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			var schema = new SchemaMapperFieldStoragePostgreSql();
			var tName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = tName.Value;
			var tIsNull = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.IsNull);
			schema.IsNull = XmlReadHelpers.ReadBool(tIsNull);
			var tType = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Type);
			schema.Type = XmlReadHelpers.ReadEnum<NpgsqlDbType>(tType);
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.Size, out var tSize))
			{
				schema.Size = XmlReadHelpers.ReadInt32(tSize);
			}

			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsQuotedName, out var tQuotedName))
			{
				schema.IsQuotedName = XmlReadHelpers.ReadBool(tQuotedName);
			}

			return schema;
		}

		public SchemaMapperFieldStoragePostgreSql Clone()
		{
			return (SchemaMapperFieldStoragePostgreSql) ((ICloneable) this).Clone();
		}

		protected override BaseSchemaMapperFieldStorage DoClone()
		{
			return new SchemaMapperFieldStoragePostgreSql(this);
		}
	}
}
