using System;
using System.Data;
using System.Xml.Linq;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Класс поля схемы.
	/// </summary>
	public sealed class SchemaMapperAvailableField
		: ICloneable
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public SchemaMapperAvailableField()
		{
		}

		/// <summary>
		/// Конструктор копирования.
		/// </summary>
		/// <param name="schema"> Конфигурационные данные.</param>
		private SchemaMapperAvailableField(SchemaMapperAvailableField schema)
			: this()
		{
			Name = schema.Name;
			Storage = (BaseSchemaMapperAvailableFieldStorage)((ICloneable)schema.Storage).Clone();
		}

		/// <summary>
		/// Тип поля.
		/// </summary>
		public Type Type => typeof(bool);
		
		/// <summary>
		/// Комментарий.
		/// </summary>
		public string Description => "Доступность.";

		/// <summary>
		/// Имя.
		/// </summary>
		public string Name;
		
		/// <summary>
		/// Хранилище.
		/// </summary>
		public BaseSchemaMapperAvailableFieldStorage Storage;

		/// <summary>
		/// Скопировать объект.
		/// </summary>
		/// <returns> Копия объекта.</returns>
		object ICloneable.Clone()
		{
			return new SchemaMapperAvailableField(this);
		}
		
		/// <summary>
		/// Скопировать объект.
		/// </summary>
		/// <returns> Копия объекта.</returns>
		public SchemaMapperAvailableField Clone()
		{
			return (SchemaMapperAvailableField)((ICloneable)this).Clone();
		}
		
		/// <summary>
		/// Сохранить данные.
		/// </summary>
		/// <param name="node"> Узел.</param>
		public void ToXml(XElement node)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			if (Name == null)
				throw new InvalidOperationException("Не определено поле 'Name' объекта '" + GetType().Name + "'.");
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, Name));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, CodeGeneratorHelpers.GetTypeNameString(Type)));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Description, Description));
			if (Storage == null)
				throw new InvalidOperationException("Не определено поле 'Storage' объекта '" + GetType().Name + "'.");
			XElement storageNode = new XElement(XmlElementsSchemaModel.Nodes.Storage);
			node.Add(storageNode);
			Storage.ToXml(storageNode);
		}

		/// <summary>
		/// Загрузить данные.
		/// </summary>
		/// <param name="node"> Узел.</param>
		/// <param name="storage"> Storage.</param>
		public static SchemaMapperAvailableField FromXml(XElement node, SchemaMapperStorage storage)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			SchemaMapperAvailableField schema = new SchemaMapperAvailableField();

			XAttribute nameAttr = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = nameAttr.Value;
			
			XElement storageNode = XmlReadHelpers.ReadElement(node, XmlElementsSchemaModel.Nodes.Storage);
			schema.Storage = BaseSchemaMapperAvailableFieldStorage.FromXml(storageNode, storage);

			return schema;
		}
	}

	/// <summary>
	/// Класс поля схемы.
	/// </summary>
	public abstract class BaseSchemaMapperAvailableFieldStorage
		: ICloneable
	{
		/// <summary>
		/// Загрузить данные.
		/// </summary>
		/// <param name="node"> Узел.</param>
		/// <param name="storage"> Storage.</param>
		public static BaseSchemaMapperAvailableFieldStorage FromXml(XElement node, SchemaMapperStorage storage)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			if (storage == SchemaMapperStorage.SqlServer)
				return SchemaMapperAvailableFieldStorageSqlServer.FromXml(node);
			if (storage == SchemaMapperStorage.PostgreSql)
				return SchemaMapperAvailableFieldStoragePostgreSql.FromXml(node);
			throw new InvalidOperationException($"Хранилище '{storage}' не поддерживается.");
		}

		/// <summary>
		/// Сохранить данные.
		/// </summary>
		/// <param name="node"> Узел.</param>
		public abstract void ToXml(XElement node);
		
		/// <summary>
		/// Скопировать объект.
		/// </summary>
		/// <returns> Копия объекта.</returns>
		object ICloneable.Clone()
		{
			return DoClone();
		}
		
		/// <summary>
		/// Скопировать объект.
		/// </summary>
		/// <returns> Копия объекта.</returns>
		protected abstract BaseSchemaMapperAvailableFieldStorage DoClone();
	}
	
	/// <summary>
	/// Класс поля схемы.
	/// </summary>
	public sealed class SchemaMapperAvailableFieldStorageSqlServer
		: BaseSchemaMapperAvailableFieldStorage
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public SchemaMapperAvailableFieldStorageSqlServer()
		{
		}

		/// <summary>
		/// Конструктор копирования.
		/// </summary>
		/// <param name="schema"> Конфигурационные данные.</param>
		private SchemaMapperAvailableFieldStorageSqlServer(SchemaMapperAvailableFieldStorageSqlServer schema)
			: this()
		{
			Name = schema.Name;
		}

		/// <summary>
		/// Тип поля.
		/// </summary>
		public SqlDbType Type => SqlDbType.Bit;

		/// <summary>
		/// Имя.
		/// </summary>
		public string Name;

		/// <summary>
		/// Сохранить данные.
		/// </summary>
		/// <param name="node"> Узел.</param>
		public override void ToXml(XElement node)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			if (Name == null)
				throw new InvalidOperationException("Не определено поле 'Name' объекта '" + GetType().Name + "'.");
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, Name));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, Type));
		}

		/// <summary>
		/// Загрузить данные.
		/// </summary>
		/// <param name="node"> Узел.</param>
		public static SchemaMapperAvailableFieldStorageSqlServer FromXml(XElement node)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			SchemaMapperAvailableFieldStorageSqlServer schema = new SchemaMapperAvailableFieldStorageSqlServer();
			
			XAttribute nameAttribute = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = nameAttribute.Value;
			
			return schema;
		}
		
		/// <summary>
		/// Скопировать объект.
		/// </summary>
		/// <returns> Копия объекта.</returns>
		public SchemaMapperAvailableFieldStorageSqlServer Clone()
		{
			return (SchemaMapperAvailableFieldStorageSqlServer)((ICloneable)this).Clone();
		}
		
		/// <summary>
		/// Скопировать объект.
		/// </summary>
		/// <returns> Копия объекта.</returns>
		protected override BaseSchemaMapperAvailableFieldStorage DoClone()
		{
			return new SchemaMapperAvailableFieldStorageSqlServer(this);
		}
	}
	
	/// <summary>
	/// Класс поля схемы.
	/// </summary>
	public sealed class SchemaMapperAvailableFieldStoragePostgreSql
		: BaseSchemaMapperAvailableFieldStorage
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public SchemaMapperAvailableFieldStoragePostgreSql()
		{
		}

		/// <summary>
		/// Конструктор копирования.
		/// </summary>
		/// <param name="schema"> Конфигурационные данные.</param>
		private SchemaMapperAvailableFieldStoragePostgreSql(SchemaMapperAvailableFieldStoragePostgreSql schema)
			: this()
		{
			Name = schema.Name;
			IsQuotedName = schema.IsQuotedName;
		}

		/// <summary>
		/// Тип поля.
		/// </summary>
		public NpgsqlTypes.NpgsqlDbType Type => NpgsqlTypes.NpgsqlDbType.Boolean;

		/// <summary>
		/// Имя.
		/// </summary>
		public string Name;

		/// <summary>
		/// Признак заключения имен в кавычки.
		/// </summary>
		public bool IsQuotedName;

		/// <summary>
		/// Сохранить данные.
		/// </summary>
		/// <param name="node"> Узел.</param>
		public override void ToXml(XElement node)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			if (Name == null)
				throw new InvalidOperationException("Не определено поле 'Name' объекта '" + GetType().Name + "'.");
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Name, Name));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.Type, Type));
			node.Add(new XAttribute(XmlElementsSchemaModel.Attributes.IsQuotedName, IsQuotedName));
		}

		/// <summary>
		/// Загрузить данные.
		/// </summary>
		/// <param name="node"> Узел.</param>
		public static SchemaMapperAvailableFieldStoragePostgreSql FromXml(XElement node)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			SchemaMapperAvailableFieldStoragePostgreSql schema = new SchemaMapperAvailableFieldStoragePostgreSql();
			
			XAttribute nameAttribute = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = nameAttribute.Value;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsQuotedName, 
				out XAttribute isQuotedNameAttribute))
			{
				schema.IsQuotedName = XmlReadHelpers.ReadBool(isQuotedNameAttribute);
			}
			
			return schema;
		}
		
		/// <summary>
		/// Скопировать объект.
		/// </summary>
		/// <returns> Копия объекта.</returns>
		public SchemaMapperAvailableFieldStoragePostgreSql Clone()
		{
			return (SchemaMapperAvailableFieldStoragePostgreSql)((ICloneable)this).Clone();
		}
		
		/// <summary>
		/// Скопировать объект.
		/// </summary>
		/// <returns> Копия объекта.</returns>
		protected override BaseSchemaMapperAvailableFieldStorage DoClone()
		{
			return new SchemaMapperAvailableFieldStoragePostgreSql(this);
		}
	}
}
