/*
 * Holds one optional EvaluatedValue string for a field query under the SQL Server storage variant
 * and stores it as an XML attribute. The attribute appears only when the value is non-null, and
 * reading leaves the value null when the attribute is missing.
 */
using System;
using System.Xml.Linq;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	public sealed class SchemaMapperFieldQueryStorageSqlServer : BaseSchemaMapperFieldQueryStorage
	{
		public string EvaluatedValue;

		private SchemaMapperFieldQueryStorageSqlServer(SchemaMapperFieldQueryStorageSqlServer schema) : this()
		{
			EvaluatedValue = schema.EvaluatedValue;
		}

		public SchemaMapperFieldQueryStorageSqlServer()
		{

		}

		public override void ToXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			if (EvaluatedValue != null)
			{
				node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.EvaluatedValue, EvaluatedValue));
			}
		}

		public static SchemaMapperFieldQueryStorageSqlServer FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			var schema = new SchemaMapperFieldQueryStorageSqlServer();
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.EvaluatedValue, out var tEvaluatedValue))
			{
				schema.EvaluatedValue = tEvaluatedValue.Value;
			}

			return schema;
		}

		public SchemaMapperFieldQueryStorageSqlServer Clone()
		{
			return (SchemaMapperFieldQueryStorageSqlServer)((ICloneable)this).Clone();
		}

		/// <summary>
		/// Returns a copy built by the private constructor. The typed Clone reaches this through
		/// the ICloneable path and casts back.
		/// </summary>
		protected override BaseSchemaMapperFieldQueryStorage DoClone()
		{
			return new SchemaMapperFieldQueryStorageSqlServer(this);
		}
	}
}
