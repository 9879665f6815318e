/*
 * Holds the main SqlServer table behind a mapper, which is only its name. It writes the name to an
 * XML node and reads it back. DoClone backs the typed Clone with a copy constructor that copies
 * the name.
 */
using System;
using SydeVia.Wattle3.Primitives;
using System.Xml.Linq;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Таблица за маппером MsSql.
	/// </summary>
	public sealed class SchemaMapperStorageSqlServer : BaseSchemaMapperStorage
	{
		#region fields
		/// <summary>
		/// Имя выделенной таблицы.
		/// </summary>
		public string Name;
		#endregion

		#region constructor
		/// <summary>
		/// Copy constructor used by DoClone; Name is the only field to copy.
		/// </summary>
		private SchemaMapperStorageSqlServer(SchemaMapperStorageSqlServer schema)
			: this()
		{
			this.Name = schema.Name;
		}
		/// <summary>
		/// Создает объект.
		/// </summary>
		public SchemaMapperStorageSqlServer()
		{
		}
		#endregion

		#region public
		/// <summary>
		/// Writes only the Name attribute. A null Name throws and leaves the node unchanged.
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
		}
		/// <summary>
		/// Reads Name with the required ReadAttribute. No other attribute is read.
		/// </summary>
		public static SchemaMapperStorageSqlServer FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			var schema = new SchemaMapperStorageSqlServer();
			var xname = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = xname.Value;
			return schema;
		}
		/// <summary>
		/// Клонирует объект.
		/// </summary>
		/// <returns>Копия объекта.</returns>
		public SchemaMapperStorageSqlServer Clone()
		{
			return (SchemaMapperStorageSqlServer)((ICloneable)this).Clone();
		}
		#endregion

		#region overrides
		protected override BaseSchemaMapperStorage DoClone()
		{
			return new SchemaMapperStorageSqlServer(this);
		}
		#endregion
	}
}
