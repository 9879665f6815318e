/*
 * Holds the root mapper section of the schema model: the storage kind, the list of mappers and the
 * code-generation settings. It moves these to and from XML. FromXml reads the storage kind first
 * and hands it to each SchemaMapper.FromXml call, so every mapper is parsed for the same database
 * kind. ToXml writes the storage attribute, then a mappers element with one mapper child per item,
 * then a codegeneration element. Cloning copies the storage kind, clones CodeGeneration and clones
 * each mapper into a new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SydeVia.Wattle3.Primitives;
using SydeVia.Wattle3.CodeGeneration.Common;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Мапперы.
	/// </summary>
	public sealed class SchemaMappers : ICloneable
	{
		#region fields
		/// <summary>
		/// Хранилище мапперов.
		/// </summary>
		public SchemaMapperStorage Storage;
		/// <summary>
		/// Коллекция мапперов.
		/// </summary>
		public List<SchemaMapper> Mappers;
		/// <summary>
		/// Настройки кодогенерации мапперов.
		/// </summary>
		public SchemaMappersCodeGeneration CodeGeneration;
		#endregion

		#region constructor
		/// <summary>
		/// Copy constructor used by ICloneable.Clone. Both schema.CodeGeneration and
		/// schema.Mappers, with each of their items, must be non-null, or the Clone calls here
		/// throw.
		/// </summary>
		private SchemaMappers(
			SchemaMappers schema)
			: this()
		{
			// Storage is an enum (FromXml parses it with ReadEnum), so plain assignment copies the
			// value.
			this.Storage = schema.Storage;
			this.CodeGeneration = schema.CodeGeneration.Clone();
			foreach (var item in schema.Mappers)
			{
				this.Mappers.Add(item.Clone());
			}
		}
		/// <summary>
		/// Создает объект.
		/// </summary>
		public SchemaMappers()
		{
			// A new instance defaults to PostgreSql, an empty mapper list and empty
			// code-generation settings. Those settings have null namespaces, so ToXml on an
			// unchanged instance fails in CodeGeneration.ToXml.
			this.Storage = SchemaMapperStorage.PostgreSql;
			this.Mappers = new List<SchemaMapper>();
			this.CodeGeneration = new SchemaMappersCodeGeneration();
		}
		#endregion

		#region public
		/// <summary>
		/// Клонирует объект.
		/// </summary>
		/// <returns>Копия объекта.</returns>
		public SchemaMappers Clone()
		{
			return (SchemaMappers)((ICloneable)this).Clone();
		}
		
		/// <summary>
		/// The storage attribute is added before Mappers and CodeGeneration are checked. If a later
		/// check or a child ToXml throws, the node is left partly filled.
		/// </summary>
		public void ToXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.Storage, this.Storage));
			if (this.Mappers == null)
			{
				throw new InvalidOperationException("Не определено поле 'Mappers' объекта '" + this.GetType().Name + "'.");
			}
			var xmappers = new XElement(XmlElementsSchemaModel.Nodes.Mappers);
			node.Add(xmappers);
			foreach (var item in this.Mappers)
			{
				// A null item throws after the earlier items were already written under the
				// mappers element.
				if (item == null)
				{
					throw new InvalidOperationException("Не определен элемент коллекции 'Mappers' объекта '" + this.GetType().Name + "'.");
				}
				var xitem = new XElement(XmlElementsSchemaModel.Nodes.Mapper);
				xmappers.Add(xitem);
				item.ToXml(xitem);
			}
			if (this.CodeGeneration == null)
			{
				throw new InvalidOperationException("Не определено поле 'CodeGeneration' объекта '" + this.GetType().Name + "'.");
			}
			var xcodegeneration = new XElement(XmlElementsSchemaModel.Nodes.CodeGeneration);
			node.Add(xcodegeneration);
			this.CodeGeneration.ToXml(xcodegeneration);
		}
		/// <summary>
		/// Builds the section from a node written by ToXml. The storage attribute, the mappers
		/// element and the codegeneration element are all read with required Read calls.
		/// </summary>
		public static SchemaMappers FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			var schema = new SchemaMappers();
			var xstorage = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Storage);
			// Must run before the loop, because each mapper is parsed with schema.Storage.
			schema.Storage = XmlReadHelpers.ReadEnum<SchemaMapperStorage>(xstorage);
			var xmappers = XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Mappers);
			// Only child elements named as a mapper are parsed; any other children of the mappers
			// element are skipped. Mappers are added in document order.
			foreach (var item in xmappers.Elements().Where(e => e.Name == XmlElementsSchemaModel.Nodes.Mapper))
			{
				var conversion = SchemaMapper.FromXml(item, schema.Storage);
				schema.Mappers.Add(conversion);
			}
			XElement xcodegeneration = XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.CodeGeneration);
			schema.CodeGeneration = SchemaMappersCodeGeneration.FromXml(xcodegeneration);
			return schema;
		}
		#endregion

		#region ICloneable
		object ICloneable.Clone()
		{
			return new SchemaMappers(this);
		}
		#endregion
	}
}
