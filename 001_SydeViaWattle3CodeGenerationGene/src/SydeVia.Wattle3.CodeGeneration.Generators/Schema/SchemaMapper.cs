/*
 * SchemaMapper holds the settings of one mapped schema: its identity field, optional revision and
 * availability fields, field list, storage block, caching and query flags, page size, alternate
 * keys and collections. ToXml writes these onto a given element as attributes and child elements.
 * FromXml reads the same layout back into a new instance. FromXml passes its SchemaMapperStorage
 * argument to every nested FromXml, so each storage-dependent part is built for the chosen
 * database. Copies go through the private copy constructor, which clones every nested object
 * instead of sharing it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Класс конфигурации.
	/// </summary>
	public sealed class SchemaMapper
		: ICloneable
	{
		// ССЫЛКА!!! Изменения вносить в метод FromXml и ToXml. 
		// ССЫЛКА!!! Изменения вносить во всех местах, где есть данная ссылка.

		/// <summary>
		/// Конструктор.
		/// </summary>
		public SchemaMapper()
		{
			// The lists and the identity field start out non-null, so FromXml and the copy
			// constructor can add to them at once. RevisionField, AvailableField and Storage stay
			// null until they are set.
			IdentityField = new SchemaMapperIdentityField();
			Fields = new List<SchemaMapperField>();
			AlternateKeys = new List<AlternateKey>();
			Collections = new List<Collection>();
		}

		/// <summary>
		/// Конструктор копирования.
		/// </summary>
		/// <param name="schema"> Конфигурационные данные.</param>
		private SchemaMapper(SchemaMapper schema)
			: this()
		{
			// The source must have a non-null IdentityField and Storage, or the Clone calls throw
			// NullReferenceException. RevisionField and AvailableField may be null, and then the
			// copy's fields stay null through the null-conditional calls.
			Id = schema.Id;
			IdentityField = schema.IdentityField.Clone();
			RevisionField = schema.RevisionField?.Clone();
			AvailableField = schema.AvailableField?.Clone();
			DeleteMode = schema.DeleteMode;
			Description = schema.Description;
			Name = schema.Name;
			MaxPageSize = schema.MaxPageSize;
			// Each field is cloned and added to the list created by this(), so editing the copy's
			// fields leaves the source untouched.
			foreach (SchemaMapperField field in schema.Fields)
				Fields.Add(field.Clone());
			// Storage is cloned through the ICloneable interface and cast back. The cast throws
			// InvalidCastException if the clone is not a BaseSchemaMapperStorage.
			Storage = (BaseSchemaMapperStorage)((ICloneable)schema.Storage).Clone();
			IsCached = schema.IsCached;
			UpdateCacheOnEnumerator = schema.UpdateCacheOnEnumerator;
			IsPrepared = schema.IsPrepared;
			IsOverrideTableName = schema.IsOverrideTableName;
			foreach (var alternateKey in schema.AlternateKeys)
				AlternateKeys.Add((AlternateKey)alternateKey.Clone());
			foreach (var collection in schema.Collections)
				Collections.Add((Collection)collection.Clone());
		}
		
		/// <summary>
		/// Идентификатор.
		/// </summary>
		public Guid Id;

		/// <summary>
		/// Код.
		/// </summary>
		public string Name;
		
		/// <summary>
		/// Комментарий.
		/// </summary>
		public string Description;
		
		/// <summary>
		/// Режим удаления записей. 
		/// </summary>
		public SchemaMapperDeleteMode DeleteMode;
		 
		/// <summary>
		/// Поля идентификатора.
		/// </summary>
		public SchemaMapperIdentityField IdentityField; 

		/// <summary>
		/// Поля ревизии. 
		/// </summary>
		public SchemaMapperRevisionField RevisionField; 

		/// <summary>
		/// Поля индикатора доступности. 
		/// </summary>
		public SchemaMapperAvailableField AvailableField; 

		/// <summary>
		/// Поля.
		/// </summary>
		public List<SchemaMapperField> Fields; 

		/// <summary>
		/// Storage.
		/// </summary>
		public BaseSchemaMapperStorage Storage; 

		/// <summary>
		/// Признак кэширования.
		/// </summary>
		public bool IsCached;

		/// <summary>
		/// Признак компиляции запросов.
		/// </summary>
		public bool IsPrepared;

		/// <summary>
		/// Признак переопределения имени таблицы.
		/// </summary>
		public bool IsOverrideTableName;

		/// <summary>
		/// Признак сброса кэша, при запросе перечислителя.
		/// </summary>
		public bool UpdateCacheOnEnumerator;

		/// <summary>
		/// Максимальное количество записей в выборке.
		/// </summary>
		public int MaxPageSize;

		/// <summary>
		/// Коллекция альтернативных ключей.
		/// </summary>
		public List<AlternateKey> AlternateKeys;

		/// <summary>
		/// Альтернативный ключ.
		/// </summary>
		public sealed class AlternateKey
			: ICloneable
		{
			/// <summary>
			/// Имя.
			/// </summary>
			public string Name;
			
			/// <summary>
			/// Комментарий.
			/// </summary>
			public string Description;

			/// <summary>
			/// Скопировать объект.
			/// </summary>
			/// <returns> Копия объекта.</returns>
			public object Clone()
			{
				// Only two strings are copied, and strings are immutable, so sharing their
				// references between the source and the copy is harmless.
				return new AlternateKey
				{
					Description = Description,
					Name = Name
				};
			}
		}
		
		/// <summary>
		/// Коллекции.
		/// </summary>
		public List<Collection> Collections;

		/// <summary>
		/// Коллекция.
		/// </summary>
		public sealed class Collection
			: ICloneable
		{
			/// <summary>
			/// Имя.
			/// </summary>
			public string Name;
			
			/// <summary>
			/// Комментарий.
			/// </summary>
			public string Description;

			/// <summary>
			/// Скопировать объект.
			/// </summary>
			/// <returns> Копия объекта.</returns>
			public object Clone()
			{
				return new Collection
				{
					Description = Description,
					Name = Name
				};
			}
		}
		
		/// <summary>
		/// Скопировать объект.
		/// </summary>
		/// <returns> Копия объекта.</returns>
		object ICloneable.Clone()
		{
			// Both Clone entry points end here, so the copy constructor is the single place that
			// decides what gets copied.
			return new SchemaMapper(this);
		}

		/// <summary>
		/// Скопировать объект.
		/// </summary>
		/// <returns> Копия объекта.</returns>
		public SchemaMapper Clone()
		{
			// This gives a typed result over the explicit interface method, so callers need no
			// cast.
			return (SchemaMapper)((ICloneable)this).Clone();
		}

		/// <summary>
		/// Сохранить данные.
		/// </summary>
		/// <param name="node"> Узел.</param>
		public void ToXml(XElement node)
		{
			// Scalar attributes come first, then the required Description and Name, then the child
			// elements in a fixed order: Storage, Identity, the optional Revision and Available,
			// Fields, AlternateKeys and Collections. A failed check throws after earlier
			// attributes were already added, so the node is left partly filled.
			if (node == null) throw new ArgumentNullException(nameof(node));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Id, Id));
			// XAttribute turns the Guid, the enum and the bool values into text on its own. Bools
			// are written as "true" or "false".
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.DeleteMode, DeleteMode));
			// The number is formatted with the invariant culture, so the text does not depend on
			// the thread's current culture.
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.MaxPageSize, MaxPageSize.ToString(CultureInfo.InvariantCulture)));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsCached, IsCached));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.UpdateCacheOnEnumerator, UpdateCacheOnEnumerator));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsPrepared, IsPrepared));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsOverrideTableName, IsOverrideTableName));
			// Description and Name are checked explicitly because XAttribute would reject a null
			// value with a less descriptive ArgumentNullException.
			if (Description == null)
				throw new InvalidOperationException("Не определено поле 'Description' объекта '" + GetType().Name + "'.");
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description, Description));
			if (Name == null)
				throw new InvalidOperationException("Не определено поле 'Name' объекта '" + GetType().Name + "'.");
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, Name));
			if (Storage == null)
				throw new InvalidOperationException("Не определено поле 'Storage' объекта '" + GetType().Name + "'.");
			// The Storage element is attached to the node before Storage.ToXml fills it. If
			// filling throws, an incomplete element remains in the node.
			XElement storageNode = new XElement(XmlElementsSchemaModel.Nodes.Storage);
			node.Add(storageNode);
			Storage.ToXml(storageNode);
			if (IdentityField == null)
				throw new InvalidOperationException("Не определено поле 'IdentityField' объекта '" + GetType().Name + "'.");
			XElement identityNode = new XElement(XmlElementsSchemaModel.Nodes.Identity);
			node.Add(identityNode);
			IdentityField.ToXml(identityNode);
			// Revision and Available are written only when set. FromXml reads them with
			// TryReadElement, so a missing element loads back as null.
			if (RevisionField != null)
			{
				XElement revisionNode = new XElement(XmlElementsSchemaModel.Nodes.Revision);
				node.Add(revisionNode);
				RevisionField.ToXml(revisionNode);
			}
			if (AvailableField != null)
			{
				XElement availableNode = new XElement(XmlElementsSchemaModel.Nodes.Available);
				node.Add(availableNode);
				AvailableField.ToXml(availableNode);
			}

			// The Fields element is always written, even when the list is empty, because FromXml
			// reads it with the required ReadElement.
			if (Fields == null)
				throw new InvalidOperationException("Не определено поле 'Fields' объекта '" + GetType().Name + "'.");
			XElement collectionNode = new XElement(XmlElementsSchemaModel.Nodes.Fields);
			node.Add(collectionNode);
			
			foreach (SchemaMapperField item in Fields)
			{
				// A null entry stops serialization with an exception, and the entries before it
				// are already in the output.
				if (item == null)
					throw new InvalidOperationException("Не определен элемент коллекции 'Fields' объекта '" + GetType().Name + "'.");
				XElement itemNode = new XElement(XmlElementsSchemaModel.Nodes.Field);
				collectionNode.Add(itemNode);
				item.ToXml(itemNode);
			}
			// The AlternateKeys element is written only when there is at least one key. Without
			// the element, FromXml leaves the list empty, so an empty list round-trips. Name and
			// Description are not checked here, and a null one makes XAttribute throw.
			if (AlternateKeys.Count > 0)
			{
				XElement alternateKeysNode = new XElement(XmlElementsSchemaModel.Nodes.AlternateKeys);
				node.Add(alternateKeysNode);
				foreach (AlternateKey item in AlternateKeys)
				{
					XElement itemNode = new XElement(XmlElementsSchemaModel.Nodes.AlternateKey);
					alternateKeysNode.Add(itemNode);
					itemNode.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, item.Name));
					itemNode.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description, item.Description));
				}
			}
			
			// Collections follow the same rule as alternate keys: the element is written only when
			// the list is non-empty, and each entry carries its Name and Description as
			// attributes.
			if (Collections.Count > 0)
			{
				XElement collectionsNode = new XElement(XmlElementsSchemaModel.Nodes.Collections);
				node.Add(collectionsNode);
				foreach (Collection item in Collections)
				{
					XElement itemNode = new XElement(XmlElementsSchemaModel.Nodes.Collection);
					collectionsNode.Add(itemNode);
					itemNode.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, item.Name));
					itemNode.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description, item.Description));
				}
			}
		}
		
		/// <summary>
		/// Загрузить данные.
		/// </summary>
		/// <param name="node"> Узел.</param>
		/// <param name="storage"> Storage.</param>
		public static SchemaMapper FromXml(XElement node, SchemaMapperStorage storage)
		{
			// Id, DeleteMode, Description, Name and MaxPageSize are read with ReadAttribute, which
			// treats them as required.
			if (node == null) throw new ArgumentNullException(nameof(node));
			SchemaMapper schema = new SchemaMapper();
			
			XAttribute idAttribute = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Id);
			schema.Id = XmlReadHelpers.ReadGuid(idAttribute);
			
			XAttribute deleteModeAttribute = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.DeleteMode);
			schema.DeleteMode = XmlReadHelpers.ReadEnum<SchemaMapperDeleteMode>(deleteModeAttribute);
			
			XAttribute descriptionAttribute = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Description);
			schema.Description = descriptionAttribute.Value;
			
			XAttribute nameAttribute = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = nameAttribute.Value;

			XAttribute maxPageAttribute = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.MaxPageSize);
			schema.MaxPageSize = XmlReadHelpers.ReadInt32(maxPageAttribute);

			// Each flag is first set to false and then overwritten only when its attribute exists,
			// so XML without these attributes still loads with the flags off.
			schema.IsCached = false;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsCached, out XAttribute isCachedAttribute))
			{
				schema.IsCached = XmlReadHelpers.ReadBool(isCachedAttribute);
			}

			schema.UpdateCacheOnEnumerator = false;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.UpdateCacheOnEnumerator, out XAttribute updateCacheOnEnumeratorAttribute))
			{
				schema.UpdateCacheOnEnumerator = XmlReadHelpers.ReadBool(updateCacheOnEnumeratorAttribute);
			}
			
			schema.IsPrepared = false;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsPrepared,
				out XAttribute isPreparedAttribute))
			{
				schema.IsPrepared = XmlReadHelpers.ReadBool(isPreparedAttribute);
			}
			
			schema.IsOverrideTableName = false;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsOverrideTableName,
				out XAttribute isOverrideTableNameAttribute))
			{
				schema.IsOverrideTableName = XmlReadHelpers.ReadBool(isOverrideTableNameAttribute);
			}
			
			// Storage and Identity are required elements. The storage argument goes to their
			// FromXml, which picks the database-specific parts.
			XElement storageNode = XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Storage);
			schema.Storage = BaseSchemaMapperStorage.FromXml(storageNode, storage);
			
			XElement identityNode = XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Identity);
			schema.IdentityField = SchemaMapperIdentityField.FromXml(identityNode, storage);
			
			// Optional elements are read with TryReadElement, so RevisionField and AvailableField
			// stay null when the XML lacks them.
			if (XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Revision, out XElement revisionNode))
			{
				schema.RevisionField = SchemaMapperRevisionField.FromXml(revisionNode, storage);
			}
		
			if (XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Available, out XElement availableNode))
			{
				schema.AvailableField = SchemaMapperAvailableField.FromXml(availableNode, storage);
			}

			// Only direct children of the required Fields element named Field are read, in
			// document order. Other child elements are ignored.
			var fieldListNodes = XmlReadHelpers
				.ReadElement(node, XmlElementsSchemaModel.Nodes.Fields)
				.Elements()
				.Where(e => e.Name == XmlElementsSchemaModel.Nodes.Field);
			foreach (XElement itemNode in fieldListNodes)
			{
				SchemaMapperField item = SchemaMapperField.FromXml(itemNode, storage);
				schema.Fields.Add(item);
			}

			// Each alternate key needs both a Name and a Description attribute. Together with the
			// Count check in ToXml, this keeps the write and read formats matching.
			if (XmlReadHelpers
				.TryReadElement(node, XmlElementsSchemaModel.Nodes.AlternateKeys, out XElement alternateKeys))
			{
				foreach (XElement alternateKeyNode in XmlReadHelpers
					.ReadElements(alternateKeys, XmlElementsSchemaModel.Nodes.AlternateKey))
				{
					XAttribute nameAttr = XmlReadHelpers
						.ReadAttribute(alternateKeyNode, XmlElementsSchemaModel.Attributes.Name);
					XAttribute descriptionAttr = XmlReadHelpers
						.ReadAttribute(alternateKeyNode, XmlElementsSchemaModel.Attributes.Description);
					schema.AlternateKeys.Add(new SchemaMapper.AlternateKey()
						{
							Name = nameAttr.Value,
							Description = descriptionAttr.Value
						});
				}
			}

			// Collections are read like alternate keys. A missing Collections element leaves the
			// list empty.
			if (XmlReadHelpers
				.TryReadElement(node, XmlElementsSchemaModel.Nodes.Collections, out XElement collections))
			{
				foreach (XElement collectionNode in XmlReadHelpers
					.ReadElements(collections, XmlElementsSchemaModel.Nodes.Collection))
				{
					XAttribute nameAttr = XmlReadHelpers
						.ReadAttribute(collectionNode, XmlElementsSchemaModel.Attributes.Name);
					XAttribute descriptionAttr = XmlReadHelpers
						.ReadAttribute(collectionNode, XmlElementsSchemaModel.Attributes.Description);
					schema.Collections.Add(new SchemaMapper.Collection()
						{
							Name = nameAttr.Value,
							Description = descriptionAttr.Value
						});
				}
			}

			// Any attribute or element not read above is ignored, so extra XML content does not
			// prevent loading.
			return schema;
		}
	}
}
