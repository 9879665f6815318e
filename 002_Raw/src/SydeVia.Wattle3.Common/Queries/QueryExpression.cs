using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.Common.Queries
{
	/// <summary>
	/// Выражение запроса.
	/// </summary>
	public abstract class QueryExpression
	{
		private readonly QueryExpressionTypes m_type;

		/// <summary>
		/// Тип выражения.
		/// </summary>
		public QueryExpressionTypes ExpressionType => m_type;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="expressionType">Тип выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected QueryExpression(QueryExpressionTypes expressionType)
		{
			m_type = expressionType;
		}

		/// <summary>
		/// Указать значения параметров выражения.
		/// </summary>
		/// <param name="values">Значения параметров выражения.</param>
		public abstract QueryExpression DefineParameters(IQueryParameterValues values);

		/// <summary>
		/// Получить текст выражения запроса.
		/// </summary>
		/// <param name="fieldNames">Имена полей выражения.</param>
		/// <param name="parameterNames">Имена параметров выражения.</param>
		public abstract string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames);
	}
}
