using System;
using System.Xml.Linq;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
	/// <summary>
	/// Класс запроса поля схемы.
	/// </summary>
	public abstract class BaseSchemaMapperFieldQueryStorage
		: ICloneable
	{
		/// <summary>
		/// Загрузить данные.
		/// </summary>
		/// <param name="node"> Узел.</param>
		/// <param name="storage"> Storage.</param>
		public static BaseSchemaMapperFieldQueryStorage FromXml(XElement node, SchemaMapperStorage storage)
		{
			if (node == null) throw new ArgumentNullException(nameof(node));
			if (storage == SchemaMapperStorage.SqlServer)
				return SchemaMapperFieldQueryStorageSqlServer.FromXml(node);
			if (storage == SchemaMapperStorage.PostgreSql)
				return SchemaMapperFieldQueryStoragePostgreSql.FromXml(node);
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
		protected abstract BaseSchemaMapperFieldQueryStorage DoClone();
	}
}
