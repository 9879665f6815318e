/*
 * Holds the code-generation settings for mappers: four namespace names (interfaces,
 * implementations, common code, tests), a unit-test category name, and a test timeout. It writes
 * them to an XML node and reads them back. ToXml needs every string to be non-null, and FromXml
 * reads every attribute with the required ReadAttribute, so neither direction has optional values.
 * The default constructor leaves all strings null and UnitTestTimeout 0, so all five strings must
 * be set before the object can be written. Cloning copies all six fields through the private copy
 * constructor.
 */
using System;
using SydeVia.Wattle3.Primitives;
using System.Xml.Linq;
using System.Globalization;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Кодогенерация мапперов.
	/// </summary>
	public sealed class SchemaMappersCodeGeneration : ICloneable
	{
		#region fields
		/// <summary>
		/// Пространство имен интерфейса мапперов.
		/// </summary>
		public string MappersIntefacesNamespaceName;
		/// <summary>
		/// Пространство имен реализаций мапперов.
		/// </summary>
		public string MappersImplementsNamespaceName;
		/// <summary>
		/// Пространство имен общего кода мапперов.
		/// </summary>
		public string MappersCommonNamespaceName;
		/// <summary>
		/// Пространство имен тестов мапперов.
		/// </summary>
		public string MappersTestsNamespaceName;
		/// <summary>
		/// Имя категории тестов.
		/// </summary>
		public string UnitTestCategoryName;
		/// <summary>
		/// Минуты на тесты маппера.
		/// </summary>
		public int UnitTestTimeout;
		#endregion

		#region constructor
		/// <summary>
		/// Copy constructor used by ICloneable.Clone. Strings and the int are assigned directly, so
		/// a copy shares no mutable state with its source.
		/// </summary>
		private SchemaMappersCodeGeneration(SchemaMappersCodeGeneration schema)
			: this()
		{
			this.MappersIntefacesNamespaceName = schema.MappersIntefacesNamespaceName;
			this.MappersImplementsNamespaceName = schema.MappersImplementsNamespaceName;
			this.MappersCommonNamespaceName = schema.MappersCommonNamespaceName;
			this.MappersTestsNamespaceName = schema.MappersTestsNamespaceName;
			this.UnitTestCategoryName = schema.UnitTestCategoryName;
			this.UnitTestTimeout = schema.UnitTestTimeout;
		}
		/// <summary>
		/// Создает объект.
		/// </summary>
		public SchemaMappersCodeGeneration()
		{
		}
		#endregion

		#region public
		/// <summary>
		/// Клонирует объект.
		/// </summary>
		/// <returns>Копия объекта.</returns>
		public SchemaMappersCodeGeneration Clone()
		{
			return (SchemaMappersCodeGeneration)((ICloneable)this).Clone();
		}

		public void ToXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			// Each string is checked just before its attribute is added. If a later check fails,
			// the attributes already written stay on the node; for example, a null
			// UnitTestCategoryName throws after all four namespace attributes were added.
			if (this.MappersIntefacesNamespaceName == null)
			{
				throw new InvalidOperationException("Не определено поле 'MappersIntefacesNamespaceName' объекта '" + this.GetType().Name + "'.");
			}
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.IntefacesNamespaceName, this.MappersIntefacesNamespaceName));
			if (this.MappersImplementsNamespaceName == null)
			{
				throw new InvalidOperationException("Не определено поле 'MappersImplementsNamespaceName' объекта '" + this.GetType().Name + "'.");
			}
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.ImplementsNamespaceName, this.MappersImplementsNamespaceName));
			if (this.MappersCommonNamespaceName == null)
			{
				throw new InvalidOperationException("Не определено поле 'MappersCommonNamespaceName' объекта '" + this.GetType().Name + "'.");
			}
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.CommonNamespaceName, this.MappersCommonNamespaceName));
			if (this.MappersTestsNamespaceName == null)
			{
				throw new InvalidOperationException("Не определено поле 'MappersTestsNamespaceName' объекта '" + this.GetType().Name + "'.");
			}
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.TestsNamespaceName, this.MappersTestsNamespaceName));
			if (this.UnitTestCategoryName == null)
			{
				throw new InvalidOperationException("Не определено поле 'UnitTestCategoryName' объекта '" + this.GetType().Name + "'.");
			}
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.UnitTestCategory, this.UnitTestCategoryName));
			// UnitTestTimeout is never checked. It is written with InvariantCulture, so 30 becomes
			// "30" and -5 becomes "-5" whatever the current culture is; 0, the constructor
			// default, is written as "0".
			node.Add(
				new XAttribute(XmlElementsSchemaModel.Attributes.UnitTestTimeout, this.UnitTestTimeout.ToString(CultureInfo.InvariantCulture)));
		}
		/// <summary>
		/// Reads the six attributes in the order ToXml writes them. Each one is required, so a node
		/// that lacks any of them does not produce an object.
		/// </summary>
		public static SchemaMappersCodeGeneration FromXml(XElement node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			SchemaMappersCodeGeneration schema = new SchemaMappersCodeGeneration();
			// The attribute key for the interfaces namespace is IntefacesNamespaceName, with the
			// same spelling as the field name, and ToXml writes under that same key.
			var xinterfacesNamespaceName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.IntefacesNamespaceName);
			schema.MappersIntefacesNamespaceName = xinterfacesNamespaceName.Value;
			var ximplementsNamespaceName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.ImplementsNamespaceName);
			schema.MappersImplementsNamespaceName = ximplementsNamespaceName.Value;
			var xcommonNamespaceName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.CommonNamespaceName);
			schema.MappersCommonNamespaceName = xcommonNamespaceName.Value;
			var xtestsNamespaceName = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.TestsNamespaceName);
			schema.MappersTestsNamespaceName = xtestsNamespaceName.Value;
			var xcategory = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.UnitTestCategory);
			schema.UnitTestCategoryName = xcategory.Value;
			var xtimeout = XmlReadHelpers.ReadAttribute(node, XmlElementsSchemaModel.Attributes.UnitTestTimeout);
			// The timeout comes from ReadInt32, which matches the invariant-culture integer that
			// ToXml writes.
			schema.UnitTestTimeout = XmlReadHelpers.ReadInt32(xtimeout);
			return schema;
		}
		#endregion

		#region ICloneable
		object ICloneable.Clone()
		{
			return new SchemaMappersCodeGeneration(this);
		}
		#endregion
	}
}
