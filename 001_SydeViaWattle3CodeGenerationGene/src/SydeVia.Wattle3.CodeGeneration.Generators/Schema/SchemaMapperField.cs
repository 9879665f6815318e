/*
 * Holds the description of one mapped field (its CLR type, description text, update flags, a
 * database storage mapping, an optional query setting, and lists of alternate-key and collection
 * entries) and converts it to and from XML. ToXml writes the scalar members as attributes on an
 * element the caller supplies and nests storage, query, alternate-key and collection child
 * elements under it. FromXml rebuilds the object from that shape and hands the shared storage
 * argument down to the storage and query readers. Clone builds the copy in the private copy
 * constructor, which gives the copy its own lists and entry objects and passes storage and query
 * through their own Clone.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;
using NpgsqlTypes;
using System.Globalization;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	public sealed class SchemaMapperField : ICloneable
	{
		/// <summary>
		/// One alternate key the field takes part in, with its position. FromXml sets IgnoreDbSize
		/// to true when the attribute is absent, although a new instance starts at false.
		/// </summary>
		public sealed class AlternateKey : ICloneable
		{
			public string Name;
			public int Index;
			public bool IgnoreDbSize;

			public object Clone()
			{
				return new AlternateKey {Index = Index, Name = Name, IgnoreDbSize = IgnoreDbSize};
			}
		}

		/// <summary>
		/// Same shape as AlternateKey but for collection entries. It is cloned and written the same
		/// way, and a missing IgnoreDbSize on read also becomes true.
		/// </summary>
		public sealed class Collection : ICloneable
		{
			public string Name;
			public int Index;
			public bool IgnoreDbSize;

			public object Clone()
			{
				return new Collection {Index = Index, Name = Name, IgnoreDbSize = IgnoreDbSize};
			}
		}

		public string Name;
		public Type Type;
		public string Description;
		public BaseSchemaMapperFieldStorage Storage;
		public SchemaMapperFieldQuery Query;
		public bool UseHide;
		public bool UpdateKey;
		public SchemaMapperFieldUpdateMode UpdateMode;
		public bool NotUseNew;
		public List<AlternateKey> AlternateKeys;
		public List<Collection> Collections;

		/// <summary>
		/// Chains to the public constructor first, so AlternateKeys and Collections already exist
		/// as empty lists before the copied entries are added. Each entry is cloned, so the copy
		/// owns its own list and entry objects. A null Query stays null through the conditional
		/// call.
		/// </summary>
		private SchemaMapperField(SchemaMapperField schema) : this()
		{
			Name = schema.Name;
			Type = schema.Type;
			Description = schema.Description;
			Storage = (BaseSchemaMapperFieldStorage) ((ICloneable)schema.Storage).Clone();
			Query = schema.Query?.Clone();
			UseHide = schema.UseHide;
			UpdateKey = schema.UpdateKey;
			UpdateMode = schema.UpdateMode;
			NotUseNew = schema.NotUseNew;
			foreach (var n in schema.AlternateKeys)
			{
				AlternateKeys.Add((AlternateKey) n.Clone());
			}

			foreach (var n in schema.Collections)
			{
				Collections.Add((Collection) n.Clone());
			}
		}

		/// <summary>
		/// These defaults are what FromXml leaves in place when an optional attribute is missing:
		/// UpdateMode is Default, all three flags are false and both lists are empty.
		/// </summary>
		public SchemaMapperField()
		{
			UpdateMode = SchemaMapperFieldUpdateMode.Default;
			UseHide = false;
			UpdateKey = false;
			NotUseNew = false;
			AlternateKeys = new List<AlternateKey>();
			Collections = new List<Collection>();
		}

		/// <summary>
		/// Typed wrapper over the explicit ICloneable.Clone, which builds the copy with the private
		/// constructor.
		/// </summary>
		public SchemaMapperField Clone()
		{
			return (SchemaMapperField)((ICloneable)this).Clone();
		}

		/// <summary>
		/// Writes into an element the caller already created. Name, Type, Description and Storage
		/// are required, and each check runs just before its own output. An exception for a later
		/// member therefore leaves earlier attributes on the node: a null Description, for example,
		/// throws after Name and Type are written. Booleans become true/false text and UpdateMode
		/// becomes its enum name.
		/// </summary>
		public void ToXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			if (Name == null)
			{
				throw new InvalidOperationException($"Не определено поле '{nameof(Name)}' объекта '{GetType().Name}'.");
			}
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, Name));
			if (Type == null)
			{
				throw new InvalidOperationException($"Не определено поле '{nameof(Type)}' объекта '{GetType().Name}'.");
			}
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, CodeGeneratorHelpers.GetTypeNameString(Type)));
			if (Description == null)
			{
				throw new InvalidOperationException($"Не определено поле '{nameof(Description)}' объекта '{GetType().Name}'.");
			}
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description, Description));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.UseHide, UseHide));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.UpdateKey, UpdateKey));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.UpdateMode, UpdateMode));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.NotUseNew, NotUseNew));

			if (Storage == null)
			{
				throw new InvalidOperationException($"Не определено поле '{nameof(Storage)}' объекта '{GetType().Name}'.");
			}
			// The child is attached before Storage fills it, so the storage writer works on an
			// element that already sits in the tree.
			var storageNode = new XElement(XmlElementsSchemaModel.Nodes.Storage);
			node.Add(storageNode);
			Storage.ToXml(storageNode);

			// Query is optional, so a null Query produces no child element. This matches the
			// TryReadElement call in FromXml.
			if (Query != null)
			{
				var queryNode = new XElement(XmlElementsSchemaModel.Nodes.Query);
				node.Add(queryNode);
				Query.ToXml(queryNode);
			}

			// An empty list produces no wrapper element. FromXml reads a missing wrapper as an
			// empty list, so an empty list survives the round trip.
			if (AlternateKeys.Count > 0)
			{
				var alternateKeysNode = new XElement(XmlElementsSchemaModel.Nodes.AlternateKeys);
				node.Add(alternateKeysNode);
				foreach (var alternateKey in AlternateKeys)
				{
					var alternateKeyNode = new XElement(XmlElementsSchemaModel.Nodes.AlternateKey);
					alternateKeysNode.Add(alternateKeyNode);
					alternateKeyNode.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, alternateKey.Name));
					// Invariant culture keeps the index digits independent of the machine locale,
					// so FromXml's ReadInt32 reads the same value back.
					alternateKeyNode.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Index, alternateKey.Index.ToString(CultureInfo.InvariantCulture)));
					alternateKeyNode.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IgnoreDbSize, alternateKey.IgnoreDbSize));
				}
			}

			if (Collections.Count > 0)
			{
				var collectionsNode = new XElement(XmlElementsSchemaModel.Nodes.Collections);
				node.Add(collectionsNode);
				foreach (var avirageCalculation in Collections)
				{
					var avirageCalculationNode = new XElement(XmlElementsSchemaModel.Nodes.Collection);
					collectionsNode.Add(avirageCalculationNode);
					avirageCalculationNode.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, avirageCalculation.Name));
					avirageCalculationNode.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Index, avirageCalculation.Index.ToString(CultureInfo.InvariantCulture)));
					avirageCalculationNode.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IgnoreDbSize, avirageCalculation.IgnoreDbSize));
				}
			}
		}

		/// <summary>
		/// Name, Type, Description and the storage element are read with the non-Try helpers.
		/// Query, the four flags and both lists go through TryRead calls and otherwise keep the
		/// constructor defaults. The storage argument is only passed on to the storage and query
		/// readers.
		/// </summary>
		public static SchemaMapperField FromXml(XElement node, SchemaMapperStorage storage)
		{
			if (node == null)
			{
				throw new ArgumentNullException(nameof(node));
			}

			var schema = new SchemaMapperField();
			var tName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = tName.Value;
			var tType = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Type);
			schema.Type = CodeGeneratorHelpers.ReadType(tType);
			var tDescription = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Description);
			schema.Description = tDescription.Value;

			var storageNode = XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Storage);
			schema.Storage = BaseSchemaMapperFieldStorage.FromXml(storageNode, storage);

			if (XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Query, out var queryNode))
			{
				schema.Query = SchemaMapperFieldQuery.FromXml(queryNode, storage);
			}

			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.UseHide, out var tUseHide))
			{
				schema.UseHide = XmlReadHelpers.ReadBool(tUseHide);
			}
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.UpdateKey, out var tUpdateKey))
			{
				schema.UpdateKey = XmlReadHelpers.ReadBool(tUpdateKey);
			}
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.UpdateMode, out var tUpdateMode))
			{
				schema.UpdateMode = XmlReadHelpers.ReadEnum<SchemaMapperFieldUpdateMode>(tUpdateMode);
			}
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.NotUseNew, out var tNotUseNew))
			{
				schema.NotUseNew = XmlReadHelpers.ReadBool(tNotUseNew);
			}

			if (XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.AlternateKeys, out var alternateKeysNode))
			{
				foreach (var alternateKeyNode in XmlReadHelpers.ReadElements(alternateKeysNode, XmlElementsSchemaModel.Nodes.AlternateKey))
				{
					var tName2 = XmlReadHelpers.ReadAttribute(alternateKeyNode, XmlElementsSchemaModel.Attributes.Name);
					var tIndex = XmlReadHelpers.ReadAttribute(alternateKeyNode, XmlElementsSchemaModel.Attributes.Index);
					// The code tests the out value for null rather than the returned flag, and a
					// missing IgnoreDbSize yields true. For example, an entry with Name and Index
					// 2 but no IgnoreDbSize becomes Index 2 with IgnoreDbSize true.
					XmlReadHelpers.TryReadAttribute(alternateKeyNode, XmlElementsSchemaModel.Attributes.IgnoreDbSize, out var tignoreDbSize);
					schema.AlternateKeys.Add(new AlternateKey {Name = tName2.Value, Index = XmlReadHelpers.ReadInt32(tIndex), IgnoreDbSize = tignoreDbSize != null ? XmlReadHelpers.ReadBool(tignoreDbSize) : true });
				}
			}
			if (XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Collections, out var collectionsNode))
			{
				foreach (var collectionNode in XmlReadHelpers.ReadElements(collectionsNode, XmlElementsSchemaModel.Nodes.Collection))
				{
					var tName2 = XmlReadHelpers.ReadAttribute(collectionNode, XmlElementsSchemaModel.Attributes.Name);
					var tIndex = XmlReadHelpers.ReadAttribute(collectionNode, XmlElementsSchemaModel.Attributes.Index);
					XmlReadHelpers.TryReadAttribute(collectionNode, XmlElementsSchemaModel.Attributes.IgnoreDbSize, out var tignoreDbSize);
					schema.Collections.Add(new Collection {Name = tName2.Value, Index = XmlReadHelpers.ReadInt32(tIndex), IgnoreDbSize = tignoreDbSize != null ? XmlReadHelpers.ReadBool(tignoreDbSize) : true });
				}
			}

			return schema;
		}

		object ICloneable.Clone()
		{
			return new SchemaMapperField(this);
		}
	}
}
