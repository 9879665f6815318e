/*
 * Holds the settings of a separate PostgreSql table for one mapper: its name, a quoting flag, an
 * optional sequence name and optional partition settings. It writes these to an XML node and reads
 * them back. ToXml writes Name, a fixed Bigint type and the quoting flag, then adds the sequence
 * name and a nested partitions element only when they are set. FromXml reads the same attribute
 * names, so absent optional values keep their defaults: IsQuotedName false, SequenceName and
 * Partitions null. DoClone backs the typed Clone through the private copy constructor.
 */
using System;
using SydeVia.Wattle3.Primitives;
using System.Xml.Linq;
using NpgsqlTypes;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Выделенная таблица за маппером PosgreSql.
	/// </summary>
	public sealed class SchemaMapperIdentityFieldStoragePostgreSql : BaseSchemaMapperIdentityFieldStorage
	{
		#region fields
		/// <summary>
		/// Имя выделенной таблицы.
		/// </summary>
		public string Name;
		/// <summary>
		/// Флаг, требуется ли экранировать имя таблицы.
		/// </summary>
		public bool IsQuotedName;
		/// <summary>
		/// Имя последовательности.
		/// </summary>
		public string SequenceName;
		/// <summary>
		/// Настройки партиций.
		/// </summary>
		public SchemaPartitions Partitions;
		#endregion

		#region constructor
		/// <summary>
		/// Copy constructor used by DoClone. Strings and bools are assigned directly, while
		/// Partitions gets a new SchemaPartitions so the copy and the source never share that
		/// mutable object.
		/// </summary>
		private SchemaMapperIdentityFieldStoragePostgreSql(SchemaMapperIdentityFieldStoragePostgreSql schema)
			: this()
		{
			this.Name = schema.Name;
			this.IsQuotedName = schema.IsQuotedName;
			this.SequenceName = schema.SequenceName;
			if (schema.Partitions != null)
			{
				// A null Partitions in the source stays null in the copy, so ToXml writes no
				// partitions element for either.
				this.Partitions = new SchemaPartitions
				{
					Level = schema.Partitions.Level,
					PartitionsExpandInterface = schema.Partitions.PartitionsExpandInterface
				};
			}
		}
		/// <summary>
		/// Создает объект.
		/// </summary>
		public SchemaMapperIdentityFieldStoragePostgreSql()
		{
		}
		#endregion

		#region properties
		/// <summary>
		/// Тип поля в узле.
		/// </summary>
		public NpgsqlDbType Type
		{
			// Fixed value with no backing field; ToXml writes it, but FromXml never reads it back.
			get { return NpgsqlDbType.Bigint; }
		}
		#endregion

		#region public
		/// <summary>
		/// Name is the only required value: a null Name throws before anything is added to the
		/// node. The other values are optional or have defaults.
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
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.IsQuotedName, this.IsQuotedName));
			// The attribute is left out when null, which FromXml reads back as a null
			// SequenceName.
			if (this.SequenceName != null)
			{
				node.Add(
					new XAttribute(XmlElementsSchemaModel.Attributes.SequenceName, this.SequenceName));
			}
			if (this.Partitions != null)
			{
				var xpartitions = new XElement(XmlElementsSchemaModel.Nodes.Partitions);
				node.Add(xpartitions);
				// Level is written by its enum name, which ReadEnum in FromXml turns back into the
				// enum value.
				xpartitions.Add(
					new XAttribute(XmlElementsSchemaModel.Attributes.Level, this.Partitions.Level.ToString()));
				// Written with bool.ToString, which gives "True" or "False". The IsQuotedName bool
				// above is passed directly to XAttribute, which writes "true" or "false".
				xpartitions.Add(
					new XAttribute(XmlElementsSchemaModel.Attributes.PartitionsExpandInterface, this.Partitions.PartitionsExpandInterface.ToString()));
			}
		}
		/// <summary>
		/// Builds the object from a node written by ToXml. Name is read with ReadAttribute, while
		/// the other values use TryRead calls and are set only when present. The Type attribute is
		/// not read.
		/// </summary>
		public static SchemaMapperIdentityFieldStoragePostgreSql FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			var schema = new SchemaMapperIdentityFieldStoragePostgreSql();
			var xname = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.Name);
			schema.Name = xname.Value;
			XAttribute xIsQuotedName;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.IsQuotedName, out xIsQuotedName))
			{
				schema.IsQuotedName = XmlReadHelpers.ReadBool(xIsQuotedName);
			}
			XAttribute xsequenceName;
			if (XmlReadHelpers.TryReadAttribute(node, XmlElementsSchemaModel.Attributes.SequenceName, out xsequenceName))
			{
				schema.SequenceName = xsequenceName.Value;
			}
			XElement xpartitions;
			// Inside a partitions element, Level is read with ReadAttribute, but
			// PartitionsExpandInterface is optional and stays false when it is absent.
			if (XmlReadHelpers.TryReadElement(node, XmlElementsSchemaModel.Nodes.Partitions, out xpartitions))
			{
				schema.Partitions = new SchemaPartitions();
				var xlevel = XmlReadHelpers.ReadAttribute(xpartitions, XmlElementsSchemaModel.Attributes.Level);
				schema.Partitions.Level = XmlReadHelpers.ReadEnum<SydeVia.Wattle3.Primitives.ComplexIdentity.Level>(xlevel);
				XAttribute xpartitionsExpandInterface;
				if (XmlReadHelpers.TryReadAttribute(xpartitions, XmlElementsSchemaModel.Attributes.PartitionsExpandInterface, out xpartitionsExpandInterface))
				{
					schema.Partitions.PartitionsExpandInterface = XmlReadHelpers.ReadBool(xpartitionsExpandInterface);
				}
			}
			return schema;
		}
		/// <summary>
		/// Клонирует объект.
		/// </summary>
		/// <returns>Копия объекта.</returns>
		public SchemaMapperIdentityFieldStoragePostgreSql Clone()
		{
			// Casts the result of the ICloneable clone to this type, so that clone must produce an
			// instance of this class, as DoClone does.
			return (SchemaMapperIdentityFieldStoragePostgreSql)((ICloneable)this).Clone();
		}
		#endregion

		#region overrides
		protected override BaseSchemaMapperIdentityFieldStorage DoClone()
		{
			return new SchemaMapperIdentityFieldStoragePostgreSql(this);
		}
		#endregion

		#region nested types
		/// <summary>
		/// Настройки партиций.
		/// </summary>
		public class SchemaPartitions
		{
			/// <summary>
			/// Уровень.
			/// </summary>
			public SydeVia.Wattle3.Primitives.ComplexIdentity.Level Level;
			/// <summary>
			/// Флаг, расширять ли интерфейс партиций.
			/// </summary>
			public bool PartitionsExpandInterface;

			/// <summary>
			/// Создает объект.
			/// </summary>
			public SchemaPartitions()
			{
			}
		}
		#endregion
	}
}
