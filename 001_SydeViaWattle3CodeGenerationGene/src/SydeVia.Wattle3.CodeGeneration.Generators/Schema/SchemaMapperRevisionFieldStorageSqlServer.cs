/*
 * Holds the SqlServer column of a revision field, which is only its name. It writes the name with
 * a fixed BigInt type attribute to an XML node and reads the name back. DoClone backs the typed
 * Clone with a copy constructor that copies the name.
 */
using System;
using SydeVia.Wattle3.Primitives;
using System.Xml.Linq;
using System.Data;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Поле ревизии таблицы за маппером MsSql.
	/// </summary>
	public sealed class SchemaMapperRevisionFieldStorageSqlServer : BaseSchemaMapperRevisionFieldStorage
	{
		#region fields
		/// <summary>
		/// Имя поля ревизии.
		/// </summary>
		public string Name;
		#endregion

		#region constructor
		/// <summary>
		/// Copy constructor used by DoClone; Name is the only state.
		/// </summary>
		private SchemaMapperRevisionFieldStorageSqlServer(SchemaMapperRevisionFieldStorageSqlServer schema)
			: this()
		{
			this.Name = schema.Name;
		}
		/// <summary>
		/// Создает объект.
		/// </summary>
		public SchemaMapperRevisionFieldStorageSqlServer()
		{
		}
		#endregion

		#region properties
		/// <summary>
		/// Тип поля в узле.
		/// </summary>
		public SqlDbType Type
		{
			get { return SqlDbType.BigInt; }
		}
		#endregion

		#region public
		/// <summary>
		/// A null Name throws before the node is changed. When Name is set, two attributes are
		/// written, Name and Type, with Type holding the enum name BigInt.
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
		}
		/// <summary>
		/// Only Name is read, with a required ReadAttribute. The Type attribute is ignored, since
		/// the property is constant.
		/// </summary>
		public static SchemaMapperRevisionFieldStorageSqlServer FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			var schema = new SchemaMapperRevisionFieldStorageSqlServer();
			var xname = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = xname.Value;
			return schema;
		}
		/// <summary>
		/// Клонирует объект.
		/// </summary>
		/// <returns>Копия объекта.</returns>
		public SchemaMapperRevisionFieldStorageSqlServer Clone()
		{
			return (SchemaMapperRevisionFieldStorageSqlServer)((ICloneable)this).Clone();
		}
		#endregion

		#region overrides
		protected override BaseSchemaMapperRevisionFieldStorage DoClone()
		{
			return new SchemaMapperRevisionFieldStorageSqlServer(this);
		}
		#endregion
	}
}
