/*
 * Holds the settings of a separate SqlServer table for one mapper: its name and an optional
 * sequence name. It writes these to an XML node and reads them back. ToXml requires Name, adds a
 * fixed BigInt type, and writes the sequence name only when it is set. FromXml reads Name and the
 * optional sequence name. DoClone backs the typed Clone with a copy constructor that copies both
 * strings.
 */
using System;
using SydeVia.Wattle3.Primitives;
using System.Xml.Linq;
using System.Data;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Выделенная таблица за маппером MsSql.
	/// </summary>
	public sealed class SchemaMapperIdentityFieldStorageSqlServer : BaseSchemaMapperIdentityFieldStorage
	{
		#region fields
		/// <summary>
		/// Имя выделенной таблицы.
		/// </summary>
		public string Name;
		/// <summary>
		/// Имя последовательности.
		/// </summary>
		public string SequenceName;
		#endregion

		#region constructor
		/// <summary>
		/// Copy constructor used by DoClone; it copies only the two string fields, because the type
		/// has no other state.
		/// </summary>
		private SchemaMapperIdentityFieldStorageSqlServer(SchemaMapperIdentityFieldStorageSqlServer schema)
			: this()
		{
			this.Name = schema.Name;
			this.SequenceName = schema.SequenceName;
		}
		/// <summary>
		/// Создает объект.
		/// </summary>
		public SchemaMapperIdentityFieldStorageSqlServer()
		{
		}
		#endregion

		#region properties
		/// <summary>
		/// Тип поля в узле.
		/// </summary>
		public SqlDbType Type
		{
			// Constant with no backing field; it is written to XML but never read back.
			get { return SqlDbType.BigInt; }
		}
		#endregion

		#region public
		/// <summary>
		/// A null Name throws before the node is changed. A null SequenceName only leaves out its
		/// attribute.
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
			if (this.SequenceName != null)
			{
				node.Add(
					new XAttribute(XmlElementsSchemaModel.Attributes.SequenceName, this.SequenceName));
			}
		}
		/// <summary>
		/// Name is read with ReadAttribute. SequenceName stays null unless its attribute is
		/// present. The written Type attribute is ignored.
		/// </summary>
		public static SchemaMapperIdentityFieldStorageSqlServer FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			var schema = new SchemaMapperIdentityFieldStorageSqlServer();
			var xname = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = xname.Value;
			XAttribute xsequenceName;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.SequenceName, out xsequenceName))
			{
				schema.SequenceName = xsequenceName.Value;
			}
			return schema;
		}
		/// <summary>
		/// Клонирует объект.
		/// </summary>
		/// <returns>Копия объекта.</returns>
		public SchemaMapperIdentityFieldStorageSqlServer Clone()
		{
			return (SchemaMapperIdentityFieldStorageSqlServer)((ICloneable)this).Clone();
		}
		#endregion

		#region overrides
		protected override BaseSchemaMapperIdentityFieldStorage DoClone()
		{
			return new SchemaMapperIdentityFieldStorageSqlServer(this);
		}
		#endregion
	}
}
