/*
 * Holds the PostgreSql column of a revision field: its name and a quoting flag. It writes them to
 * an XML node with a fixed Bigint type and reads them back. FromXml treats IsQuotedName as
 * optional, which defaults to false. DoClone backs the typed Clone with a copy constructor that
 * copies both fields.
 */
using System;
using SydeVia.Wattle3.Primitives;
using System.Xml.Linq;
using NpgsqlTypes;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Поле ревизии таблицы за маппером PosgreSql.
	/// </summary>
	public sealed class SchemaMapperRevisionFieldStoragePostgreSql : BaseSchemaMapperRevisionFieldStorage
	{
		#region fields
		/// <summary>
		/// Имя поля ревизии.
		/// </summary>
		public string Name;
		/// <summary>
		/// Флаг, требуется ли экранировать имя поля ревизии.
		/// </summary>
		public bool IsQuotedName;
		#endregion

		#region constructor
		/// <summary>
		/// Copy constructor used by DoClone. Both fields are value-like, so a field-by-field copy
		/// fully separates the copy from its source.
		/// </summary>
		private SchemaMapperRevisionFieldStoragePostgreSql(SchemaMapperRevisionFieldStoragePostgreSql schema)
			: this()
		{
			this.Name = schema.Name;
			this.IsQuotedName = schema.IsQuotedName;
		}
		/// <summary>
		/// Создает объект.
		/// </summary>
		public SchemaMapperRevisionFieldStoragePostgreSql()
		{
		}
		#endregion

		#region properties
		/// <summary>
		/// Тип поля в узле.
		/// </summary>
		public NpgsqlDbType Type
		{
			get { return NpgsqlDbType.Bigint; }
		}
		#endregion

		#region public
		/// <summary>
		/// A null Name throws before any attribute is added. IsQuotedName is always written, as
		/// "true" or "false".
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
				new XAttribute(XmlElementsSchemaModel.Attributes.Type, this.Type));
			// Because this flag is always written, a round trip through ToXml and FromXml keeps
			// its value. The default only matters for XML written without the flag.
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.IsQuotedName, this.IsQuotedName));
		}
		/// <summary>
		/// Reads only Name and IsQuotedName. The Type attribute that ToXml writes is ignored,
		/// because the property is constant.
		/// </summary>
		public static SchemaMapperRevisionFieldStoragePostgreSql FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			var schema = new SchemaMapperRevisionFieldStoragePostgreSql();
			var xname = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = xname.Value;
			XAttribute xIsQuotedName;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsQuotedName, out xIsQuotedName))
			{
				schema.IsQuotedName = XmlReadHelpers.ReadBool(xIsQuotedName);
			}
			return schema;
		}
		/// <summary>
		/// Клонирует объект.
		/// </summary>
		/// <returns>Копия объекта.</returns>
		public SchemaMapperRevisionFieldStoragePostgreSql Clone()
		{
			return (SchemaMapperRevisionFieldStoragePostgreSql)((ICloneable)this).Clone();
		}
		#endregion

		#region overrides
		protected override BaseSchemaMapperRevisionFieldStorage DoClone()
		{
			return new SchemaMapperRevisionFieldStoragePostgreSql(this);
		}
		#endregion
	}
}
