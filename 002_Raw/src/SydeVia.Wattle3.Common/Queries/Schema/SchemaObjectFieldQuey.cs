/*
 * Holds one field entry of a query schema: its id, internal name, description, and whether
 * filtering and sorting are allowed on it. ToXml writes these five values as attributes onto an
 * element supplied by the caller. FromXml builds a new instance from such an element by reading
 * the same attribute names, so the two methods must stay in step. Clone copies the values through
 * the private copy constructor.
 */
using System;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using SydeVia.Wattle3.Primitives;
namespace SydeVia.Wattle3.Common.Queries.Schema
{
	/// <summary>
	/// Поле объекта в схеме запросов.
	/// </summary>
	public sealed class SchemaObjectFieldQuey : ICloneable
	{
		/// <summary>
		/// Можно ли использовать фильтр по полю.
		/// </summary>
		public bool Where;
		/// <summary>
		/// Можно ли использовать сортировку по полю.
		/// </summary>
		public bool Order;
		/// <summary>
		/// Идентификатор.
		/// </summary>
		public Guid Id;
		/// <summary>
		/// Внутреннее имя.
		/// </summary>
		public string Name;
		/// <summary>
		/// Наименование.
		/// </summary>
		public string Description;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private SchemaObjectFieldQuey(SchemaObjectFieldQuey schema)
			: this()
		{
			// Every public field must be copied here, or clones will silently lose it.
			this.Where = schema.Where;
			this.Order = schema.Order;
			this.Id = schema.Id;
			this.Name = schema.Name;
			this.Description = schema.Description;
		}

		/// <summary>
		/// Конструктор без параметров.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public SchemaObjectFieldQuey()
		{
		}

		/// <summary>
		/// Записать данные в XML узел.
		/// </summary>
		/// <param name="node">Узел.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void ToXml(XElement node)
		{
			if (node == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(node));
			}

			// XElement.Add throws if an attribute with the same name already exists, so each
			// element can receive ToXml only once. The Guid is written in its standard hyphenated
			// form.
			node.Add(new XAttribute(XmlElementsSchemaQueries.Attributes.Id, this.Id));
			// XAttribute rejects a null value, so Description and Name must be set before writing.
			node.Add(new XAttribute(XmlElementsSchemaQueries.Attributes.Description, this.Description));
			node.Add(new XAttribute(XmlElementsSchemaQueries.Attributes.Where, this.Where));
			node.Add(new XAttribute(XmlElementsSchemaQueries.Attributes.Order, this.Order));
			node.Add(new XAttribute(XmlElementsSchemaQueries.Attributes.Name, this.Name));
		}

		/// <summary>
		/// Прочитать данные из XML узла.
		/// </summary>
		/// <param name="node">Узел.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static SchemaObjectFieldQuey FromXml(XElement node)
		{
			if (node == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(node));
			}

			SchemaObjectFieldQuey schemaObject = new SchemaObjectFieldQuey();

			XAttribute nodeId = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaQueries.Attributes.Id);
			schemaObject.Id = XmlReadHelpers.ReadGuid(nodeId);

			XAttribute nodeDescription = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaQueries.Attributes.Description);
			// Description and Name are taken as raw text. The Guid and the two flags go through
			// parsing helpers.
			schemaObject.Description = nodeDescription.Value;

			XAttribute nodeName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaQueries.Attributes.Name);
			schemaObject.Name = nodeName.Value;

			XAttribute nodeWhere = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaQueries.Attributes.Where);
			// Where and Order are written by XAttribute as "true" or "false", which ReadBool must
			// accept.
			schemaObject.Where = XmlReadHelpers.ReadBool(nodeWhere);

			XAttribute nodeOrder = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaQueries.Attributes.Order);
			schemaObject.Order = XmlReadHelpers.ReadBool(nodeOrder);

			return schemaObject;
		}

		/// <summary>
		/// Клонировать.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public SchemaObjectFieldQuey Clone()
		{
			// Routing through the explicit interface method makes the typed Clone and
			// ICloneable.Clone return the same kind of copy.
			return (SchemaObjectFieldQuey)((ICloneable)this).Clone();
		}

		object ICloneable.Clone()
		{
			return new SchemaObjectFieldQuey(this);
		}
	}
}
