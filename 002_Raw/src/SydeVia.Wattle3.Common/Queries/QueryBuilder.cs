/*
 * Builds a query from query text, one schema object and a set of named, typed parameter values,
 * and returns it as XML. Callers obtain an instance through New, which looks up the schema object
 * by its id, then chain the AddParameter methods and finally call a GetQuery overload. Each
 * AddParameter call records two things: the name mapped to a parameter with a fresh Guid id, and
 * the value stored under that same id. GetQuery passes the name map to the parser, binds the
 * stored values by id, and writes the bound query out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Common.Queries.Schema;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
	/// <summary>
	/// Построитель запросов.
	/// </summary>
	public class QueryBuilder
	{
		/// <summary>
		/// Schema object the query is parsed against; set once in the constructor.
		/// </summary>
		private readonly SchemaObjectQuey m_schemaObjectQuey;
		private readonly string m_query;
		/// <summary>
		/// Maps each parameter name to its parameter descriptor. The parser uses it to resolve
		/// names written in the query text. Keys use the default string comparer, so they are
		/// ordinal and case-sensitive.
		/// </summary>
		private readonly IDictionary<string, QueryExpressionParameter> m_parameters;
		/// <summary>
		/// Values keyed by parameter id rather than by name. GetQuery binds them to the parsed
		/// query through DefineParameters.
		/// </summary>
		private readonly QueryParameterValues m_parameterValues;

		/// <summary>
		/// Private, so New is the only way in. The constructor only stores the text; parsing is
		/// deferred to each GetQuery call.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private QueryBuilder(SchemaObjectQuey schemaObjectQuey, string query)
		{
			if (schemaObjectQuey == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(schemaObjectQuey));
			}

			if (query == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(query));
			}

			m_schemaObjectQuey = schemaObjectQuey;
			m_query = query;
			// Both collections start empty, so a GetQuery call with no parameters added passes the
			// parser an empty name map.
			m_parameters = new Dictionary<string, QueryExpressionParameter>();
			m_parameterValues = new QueryParameterValues();
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterGuid(string name, Guid value)
		{
			// The name is checked but the value is not. The same pattern repeats in every
			// AddParameter variant below.
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			// A name is unique across all parameter types. For example, AddParameterInt32("id", 1)
			// followed by AddParameterInt64("id", 2) hits this branch on the second call. The
			// check comes before Dictionary.Add so the message names the parameter, instead of Add
			// raising its own ArgumentException.
			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			// A new id per call links the descriptor to its value, so two parameters never share a
			// slot in m_parameterValues even if their values are equal.
			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.Guid);
			m_parameters.Add(name, parameter);

			// Returns the same instance, so calls can be chained. Parameters must be added before
			// GetQuery, because each GetQuery call reads the collections as they are at that
			// moment.
			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterInt64(string name, Int64 value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.Int64);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterBoolean(string name, bool value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.Boolean);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterDecimal(string name, decimal value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			// Same steps as the Guid variant; only the QueryConstantTypes tag differs. The tag is
			// what tells the parsed query the parameter's type.
			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.Decimal);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterInt32(string name, Int32 value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.Int32);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterInt16(string name, Int16 value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.Int16);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterByte(string name, byte value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.Byte);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterBinary(string name, byte[] value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			// The array reference is stored as given, with no null check on the value.
			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.Binary);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterDateTime(string name, DateTime value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			// The enum member used here is Datetime, and the DateTimeOffset variant below uses
			// DatetimeOffset; the spellings must stay as they are in QueryConstantTypes.
			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.Datetime);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterDateTimeOffset(string name, DateTimeOffset value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.DatetimeOffset);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterChar(string name, char value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.Char);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameterString(string name, string value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			// A null string value is passed on to AddValue unchanged.
			var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.String);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}
		
		/// <summary>
		/// Задать параметр запроса.
		/// </summary>
		/// <param name="name">Имя параметра.</param>
		/// <param name="type">Тип параметра.</param>
		/// <param name="value">Значение параметра.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryBuilder AddParameter(string name, QueryConstantTypes type, object value)
		{
			if (name == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(name));
				return null;
			}

			if (m_parameters.ContainsKey(name))
			{
				ThrowsHelper.ThrowInvalidOperationException("Параметр с именем '" + name + "' уже существует.");
			}

			// The caller supplies the type tag, and the value is stored as object with no check
			// that it matches the tag. This is the path for types that have no dedicated method.
			var parameter = new QueryExpressionParameter(Guid.NewGuid(), type);
			m_parameters.Add(name, parameter);

			m_parameterValues.AddValue(parameter.Id, value);
			return this;
		}

		/// <summary>
		/// Получить запрос.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public string GetQuery()
		{
			// The query text is parsed again on every call, so the builder can produce output
			// repeatedly, and parameters added between calls are seen by the next one.
			var queryParser = new QueryParser(m_schemaObjectQuey, m_parameters);
			var query = queryParser.Parse(m_query);

			var queryXmlWriter = new QueryXmlWriter();
			
			// DefineParameters returns a query object that is assigned back. The writer therefore
			// serializes the version with values bound by parameter id, not the bare parse result.
			query = query.DefineParameters(m_parameterValues);
			
			return queryXmlWriter.Write(query);
		}

		/// <summary>
		/// Получить запрос.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public string GetQuery(out Query query)
		{
			var queryParser = new QueryParser(m_schemaObjectQuey, m_parameters);
			// The out argument is set here and then overwritten at the bind step. The caller
			// receives the same parameter-bound query that is written to XML.
			query = queryParser.Parse(m_query);

			var queryXmlWriter = new QueryXmlWriter();
			
			query = query.DefineParameters(m_parameterValues);

			return queryXmlWriter.Write(query);
		}

		/// <summary>
		/// Получить запрос.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public string GetQuery(out string queryDsl)
		{
			var queryParser = new QueryParser(m_schemaObjectQuey, m_parameters);
			var query = queryParser.Parse(m_query);

			var queryXmlWriter = new QueryXmlWriter();
			
			query = query.DefineParameters(m_parameterValues);
			
			// The query text is produced from the bound query, so it reflects the same parameters
			// as the returned XML. The second argument is passed as null.
			queryDsl = query.ToQueryText(m_schemaObjectQuey, null);

			return queryXmlWriter.Write(query);
		}

		/// <summary>
		/// Создать новый построитель запросов для указанного объекта схемы.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryBuilder New(SchemaQueries schema, Guid typeId, string query)
		{
			// Checks schema, then query, and only then searches the schema, so a missing argument
			// is reported before any lookup.
			if (schema == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(schema));
				return null;
			}

			if (query == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(query));
			}

			// SingleOrDefault yields null when no object has this id, which leads to the error
			// below. If two objects share the id, LINQ itself throws InvalidOperationException.
			var schemaModel = schema.Objects.SingleOrDefault(o => o.Id == typeId);

			if (schemaModel == null)
			{
				ThrowsHelper.ThrowInvalidOperationException($"Доменный объект '{typeId}' не найден в схеме.");
			}

			// The found schema object and the raw text go to the private constructor; no parsing
			// happens yet.
			return new QueryBuilder(schemaModel, query);
		}
	}
}
