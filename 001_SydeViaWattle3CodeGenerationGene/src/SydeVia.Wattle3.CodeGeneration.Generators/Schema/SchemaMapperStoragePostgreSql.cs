/*
 * Holds the settings of the main PostgreSql table behind a mapper: its name, a quoting flag, and
 * three flags for generating mapper tests. It writes them to an XML node and reads them back. The
 * three test flags start true, while IsQuotedName starts false. Because FromXml sets a flag only
 * when its attribute is present, missing attributes keep those defaults. DoClone backs the typed
 * Clone with a copy constructor that copies every field.
 */
using System;
using SydeVia.Wattle3.Primitives;
using SydeVia.Wattle3.CodeGeneration.Common;
using System.Xml.Linq;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Таблица за маппером PosgreSql.
	/// </summary>
	public sealed class SchemaMapperStoragePostgreSql : BaseSchemaMapperStorage
	{
		#region fields
		/// <summary>
		/// Имя таблицы.
		/// </summary>
		public string Name;
		/// <summary>
		/// Флаг, требуется ли экранировать имя таблицы.
		/// </summary>
		public bool IsQuotedName;
		/// <summary>
		/// Генерировать ли тесты SelectNewAll.
		/// </summary>
		public bool IsGenerateMapperTestsNewGet;
		/// <summary>
		/// Генерировать ли тесты BulkInsert.
		/// </summary>
		public bool IsGenerateMapperTestsBulkInsert;
		/// <summary>
		/// Генерировать ли тесты GetNextId.
		/// </summary>
		public bool IsGenerateMapperTestsGetNextId;
		#endregion

		#region constructor
		/// <summary>
		/// Calls this() first, which sets the three test flags to true, and then overwrites them
		/// with the source values. As a result, the copy matches the source exactly.
		/// </summary>
		private SchemaMapperStoragePostgreSql(SchemaMapperStoragePostgreSql schema) : this()
		{
			this.Name = schema.Name;
			this.IsQuotedName = schema.IsQuotedName;
			this.IsGenerateMapperTestsNewGet = schema.IsGenerateMapperTestsNewGet;
			this.IsGenerateMapperTestsBulkInsert = schema.IsGenerateMapperTestsBulkInsert;
			this.IsGenerateMapperTestsGetNextId = schema.IsGenerateMapperTestsGetNextId;
		}
		/// <summary>
		/// Создает объект.
		/// </summary>
		public SchemaMapperStoragePostgreSql()
		{
			// These defaults decide FromXml's result for missing attributes. For example, a node
			// with only a Name attribute gives IsQuotedName false and all three test flags true.
			this.IsGenerateMapperTestsNewGet = true;
			this.IsGenerateMapperTestsBulkInsert = true;
			this.IsGenerateMapperTestsGetNextId = true;
		}
		#endregion

		#region public
		/// <summary>
		/// Only Name is checked, and a null Name throws before anything is written. All four bools
		/// are always written, so a round trip keeps their values whatever the defaults are.
		/// </summary>
		public override void ToXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (this.Name == null)
			{
				throw new InvalidOperationException("Не определено поле 'Name' объекта '" + this.GetType().Name + "'.");
			}
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.Name, this.Name));
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.IsQuotedName, this.IsQuotedName));
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsNewGet, this.IsGenerateMapperTestsNewGet));
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsGetNextId, this.IsGenerateMapperTestsGetNextId));
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsBulkInsert, this.IsGenerateMapperTestsBulkInsert));
		}
		/// <summary>
		/// Name is required. Each bool is optional and replaces its constructor default only when
		/// its attribute exists, so a node written without the flags turns all three test
		/// generations on.
		/// </summary>
		public static SchemaMapperStoragePostgreSql FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			var schema = new SchemaMapperStoragePostgreSql();
			var xname = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = xname.Value;
			XAttribute xIsQuotedName;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsQuotedName, out xIsQuotedName))
			{
				schema.IsQuotedName = XmlReadHelpers.ReadBool(xIsQuotedName);
			}
			XAttribute xIsGenerateCreateTestsNewGet;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsNewGet, out xIsGenerateCreateTestsNewGet))
			{
				schema.IsGenerateMapperTestsNewGet = XmlReadHelpers.ReadBool(xIsGenerateCreateTestsNewGet);
			}
			XAttribute xIsGenerateMapperTestsGetNextId;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsGetNextId, out xIsGenerateMapperTestsGetNextId))
			{
				schema.IsGenerateMapperTestsGetNextId = XmlReadHelpers.ReadBool(xIsGenerateMapperTestsGetNextId);
			}
			XAttribute xIsGenerateMapperTestsBulkInsert;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsGenerateMapperTestsBulkInsert, out xIsGenerateMapperTestsBulkInsert))
			{
				schema.IsGenerateMapperTestsBulkInsert = XmlReadHelpers.ReadBool(xIsGenerateMapperTestsBulkInsert);
			}
			return schema;
		}
		/// <summary>
		/// Клонирует объект.
		/// </summary>
		/// <returns>Копия объекта.</returns>
		public SchemaMapperStoragePostgreSql Clone()
		{
			return (SchemaMapperStoragePostgreSql)((ICloneable)this).Clone();
		}
		#endregion

		#region overrides
		protected override BaseSchemaMapperStorage DoClone()
		{
			return new SchemaMapperStoragePostgreSql(this);
		}
		#endregion
	}
}
