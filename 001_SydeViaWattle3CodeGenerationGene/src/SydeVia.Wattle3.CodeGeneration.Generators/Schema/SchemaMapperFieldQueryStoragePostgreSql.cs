/*
 * Holds one optional EvaluatedValue string for a field query under the PostgreSQL storage variant
 * and moves it between the object and an XML attribute. A null EvaluatedValue writes no attribute,
 * and a missing attribute reads back as null, so null survives a round trip.
 */
using System;
using System.Xml.Linq;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	public sealed class SchemaMapperFieldQueryStoragePostgreSql : BaseSchemaMapperFieldQueryStorage
	{
		public string EvaluatedValue;

		private SchemaMapperFieldQueryStoragePostgreSql(SchemaMapperFieldQueryStoragePostgreSql schema) : this()
		{
			EvaluatedValue = schema.EvaluatedValue;
		}

		public SchemaMapperFieldQueryStoragePostgreSql()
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

		public static SchemaMapperFieldQueryStoragePostgreSql FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			var schema = new SchemaMapperFieldQueryStoragePostgreSql();
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.EvaluatedValue, out var tEvaluatedValue))
			{
				schema.EvaluatedValue = tEvaluatedValue.Value;
			}

			return schema;
		}

		public SchemaMapperFieldQueryStoragePostgreSql Clone()
		{
			return (SchemaMapperFieldQueryStoragePostgreSql) ((ICloneable) this).Clone();
		}

		/// <summary>
		/// Supplies the copy for the base class's cloning path. Clone above goes through ICloneable
		/// and casts the result back to this type.
		/// </summary>
		protected override BaseSchemaMapperFieldQueryStorage DoClone()
		{
			return new SchemaMapperFieldQueryStoragePostgreSql(this);
		}
	}
}
