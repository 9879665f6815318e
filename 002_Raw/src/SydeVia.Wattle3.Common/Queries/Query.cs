using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Common.Queries.Schema;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
	/// <summary>
	/// Запрос.
	/// </summary>
	public class Query
	{
		#region .ctor

		/// <summary>
		/// Конструктор.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Query()
		{
			FieldsSortOptions = new List<FieldSortOptions>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Идентификато типа объекта.
		/// </summary>
		public Guid ObjectTypeId { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }

		/// <summary>
		/// Выражение предиката.
		/// </summary>
		public QueryExpression PredicateExpression { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }

		/// <summary>
		/// Список полей для сортировки результата и порядок сортировки.
		/// </summary>
		public IList<FieldSortOptions> FieldsSortOptions { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }

		#endregion

		#region Methods

		/// <summary>
		/// Определить параметры.
		/// </summary>
		/// <param name="values">Значения параметров запроса.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Query DefineParameters(IQueryParameterValues values)
		{
			if (values == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(values));
			}

			// Перекрыть параметры запроса.
			return new Query
				{
					FieldsSortOptions = FieldsSortOptions,
					PredicateExpression = this.PredicateExpression?.DefineParameters(values),
					ObjectTypeId = ObjectTypeId,
				};
		}

		/// <summary>
		/// Получить текст запроса.
		/// </summary>
		/// <param name="schemaObjectQuey">Схема объекта запроса.</param>
		/// <param name="parameterNames">Имена и идентификаторы параметров запроса.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public string ToQueryText(SchemaObjectQuey schemaObjectQuey, IDictionary<Guid, string> parameterNames = null)
		{
			if (schemaObjectQuey == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(schemaObjectQuey));
				return null;
			}
			var fieldNames = new Dictionary<Guid, string>();
			foreach (var field in schemaObjectQuey.Fields)
			{
				// Добавить поле и его название так как оно записано в схеме.
				fieldNames.Add(field.Id, field.Name);
			}
			return ToQueryText(
				fieldNames, 
				parameterNames ?? new Dictionary<Guid, string>()
				);
		}

		/// <summary>
		/// Получить текст запроса.
		/// </summary>
		/// <param name="fieldNames">Идентификаторы и имена полей.</param>
		/// <param name="parameterNames">Имена и идентификаторы параметров запроса.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames)
		{
			if (fieldNames == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(fieldNames));
			}
			if (parameterNames == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(parameterNames));
			}
			string result = string.Empty;
			// Добавить выражение предиката.
			if (PredicateExpression != null)
			{
				// Добавить запрос.
				result = "WHERE " + PredicateExpression.ToQueryText(fieldNames, parameterNames);
			}
			// Добавить сортировку.
			if (FieldsSortOptions.Count > 0)
			{
				// Добавить выражения сортировки.
				string orderText = string.Empty;
				for (int fieldOptionsIndex = 0; fieldOptionsIndex < FieldsSortOptions.Count; fieldOptionsIndex++)
				{
					// Опции сортировки для поля.
					FieldSortOptions options = FieldsSortOptions[fieldOptionsIndex];
					// Текст поля.
					string fieldName = GetFieldName(options.FieldId, fieldNames);
					if (options.SortOrder == FieldSortOrder.Ascending)
					{
						orderText += fieldName + " ASC";
					}
					else
					{
						orderText += fieldName + " DESC";
					}
					if (fieldOptionsIndex + 1 < FieldsSortOptions.Count)
					{
						orderText += ", ";
					}
				}
				if (result == string.Empty)
				{
					result = "ORDER " + orderText;
				}
				else
				{
					result += Environment.NewLine + "ORDER " + orderText;
				}
			}
			return result;
		}

		/// <summary>
		/// Получить XML.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public string ToXml()
		{
			return new QueryXmlWriter().Write(this);
		}

		/// <summary>
		/// Получить название поля.
		/// </summary>
		/// <param name="id">Идентификатор поля.</param>
		/// <param name="fieldNames">Имена и идентификаторы полей.</param>
		/// <returns>Имя поля.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static string GetFieldName(Guid id, IDictionary<Guid, string> fieldNames)
		{
			// Имя поля из списка или идентификатор.
			if (!fieldNames.TryGetValue(id, out var name))
			{
				name = $"~Field[{id}]";
			}
			return name;
		}

		/// <summary>
		/// Получить название параметра.
		/// </summary>
		/// <param name="id">Идентификатор параметра.</param>
		/// <param name="parameterNames">Карта имен и идентификаторов параметров.</param>
		/// <returns>Имя параметра.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static string GetParameterName(Guid id, IDictionary<Guid, string> parameterNames)
		{
			string parameterName;
			// Имя параметра из списка или идентификатор.
			if (!parameterNames.TryGetValue(id, out parameterName))
			{
				parameterName = $"~Parameter[{id}]";
			}
			return parameterName;
		}

		#endregion
	}
}
