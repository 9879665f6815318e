/*
 * Describes the revision field of a mapper: its name, whether it is a version, and a storage
 * object specific to the database. It moves these to and from XML. The field type (Int64) and the
 * description text are constants, and they are written to XML only for output. FromXml first reads
 * the nested storage element and passes it to BaseSchemaMapperRevisionFieldStorage.FromXml along
 * with the mapper storage kind, then reads Name and IsVersion. Cloning makes a deep copy of
 * Storage through its ICloneable implementation.
 */
using System;
using System.Xml.Linq;
using SydeVia.Wattle3.Primitives;
using SydeVia.Wattle3.CodeGeneration.Common;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Описание поля ревизии в маппере.
	/// </summary>
	public sealed class SchemaMapperRevisionField : ICloneable
	{
		#region fields
		/// <summary>
		/// Имя поля.
		/// </summary>
		public string Name;
		/// <summary>
		/// Является ли поле версией.
		/// </summary>
		public bool IsVersion;
		/// <summary>
		/// Хранилище.
		/// </summary>
		public BaseSchemaMapperRevisionFieldStorage Storage;
		#endregion

		#region constructor
		private SchemaMapperRevisionField(SchemaMapperRevisionField schema)
			: this()
		{
			this.Name = schema.Name;
			this.IsVersion = schema.IsVersion;
			// Storage is cloned rather than shared, so editing the copy's storage leaves the
			// source unchanged. A null Storage makes this cast-and-call throw.
			this.Storage = (BaseSchemaMapperRevisionFieldStorage)((ICloneable)schema.Storage).Clone();
		}
		/// <summary>
		/// Создает объект.
		/// </summary>
		public SchemaMapperRevisionField()
		{
		}
		#endregion

		#region properties
		/// <summary>
		/// Тип поля в классе.
		/// </summary>
		public Type Type
		{
			// Every revision field is Int64. ToXml writes the name of this type through
			// GetTypeNameString.
			get { return typeof(Int64); }
		}
		/// <summary>
		/// Описание поля класса.
		/// </summary>
		public string Description
		{
			get { return "Номер ревизии."; }
		}
		#endregion

		#region public
		/// <summary>
		/// Клонирует объект.
		/// </summary>
		/// <returns>Копия объекта.</returns>
		public SchemaMapperRevisionField Clone()
		{
			return (SchemaMapperRevisionField)((ICloneable)this).Clone();
		}

		/// <summary>
		/// Writes Name, Type, Description and IsVersion as attributes, then writes Storage as a
		/// child element. A null Name throws before anything is written.
		/// </summary>
		public void ToXml(XElement node)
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
				new XAttribute(XmlElementsSchemaModel.Attributes.Type, CodeGeneratorHelpers.GetTypeNameString(this.Type)));
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.Description, this.Description));
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.IsVersion, this.IsVersion));
			// This check runs after the four attributes were added, so if Storage is null the
			// exception leaves those attributes on the node.
			if (this.Storage == null)
			{
				throw new InvalidOperationException("Не определено поле 'Storage' объекта '" + this.GetType().Name + "'.");
			}
			var xstorage = new XElement(XmlElementsSchemaModel.Nodes.Storage);
			node.Add(xstorage);
			this.Storage.ToXml(xstorage);
		}
		/// <summary>
		/// The storage argument is the storage kind of the enclosing mapper, passed on to the base
		/// storage parser. Storage, Name and IsVersion are all read with required Read calls. Type
		/// and Description are not read, because the properties are constant.
		/// </summary>
		public static SchemaMapperRevisionField FromXml(XElement node, SchemaMapperStorage storage)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			SchemaMapperRevisionField schema = new SchemaMapperRevisionField();
			var xstorage = XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Storage);
			schema.Storage = BaseSchemaMapperRevisionFieldStorage.FromXml(xstorage, storage);

			var xname = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = xname.Value;
			var xIsVersion = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.IsVersion);
			schema.IsVersion = XmlReadHelpers.ReadBool(xIsVersion);
			return schema;
		}
		#endregion

		#region ICloneable
		object ICloneable.Clone()
		{
			return new SchemaMapperRevisionField(this);
		}
		#endregion
	}
}
