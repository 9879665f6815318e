using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries{	
	/// <summary>
	/// Выражение вызова встроенной функции Datepart.
	/// </summary>
	public class QueryExpressionBuiltInFunctionCallDatepart : QueryExpressionBuiltInFunctionCall
	{
		private readonly GetDatepartOptions m_datepart;
		private readonly QueryExpression m_expression;
	
		/// <summary>
		/// Часть даты.
		/// </summary>
		public GetDatepartOptions Datepart => m_datepart;

		/// <summary>
		/// Выражение, которое вычисляется в значение даты или времени.
		/// </summary>
		public QueryExpression Expression => m_expression;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="datepart">Часть даты.</param>
		/// <param name="expression">Выражение, которое вычисляется в значение даты или времени.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryExpressionBuiltInFunctionCallDatepart(
			GetDatepartOptions datepart,
			QueryExpression expression)
			: base (QueryBuiltInFunctionTypes.Datepart)
		{
			if (expression == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(expression));
			}

			m_datepart = datepart;
			m_expression = expression;
		}

		/// <summary>
		/// Получить текст выражения запроса.
		/// </summary>
		/// <param name="fieldNames">Имена полей выражения.</param>
		/// <param name="parameterNames">Имена параметров выражения.</param>
		public override string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames)
		{
			return
				string.Format
					(
						@"DATEPART({0}, {1})",
						Datepart,
						Expression.ToQueryText(fieldNames, parameterNames)
					);
		}
		
		/// <summary>
		/// Указать значения параметров выражения.
		/// </summary>
		/// <param name="values">Значения параметров выражения.</param>
		public override QueryExpression DefineParameters(IQueryParameterValues values)
		{
			if (values == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(values));
			}
			
			return new QueryExpressionBuiltInFunctionCallDatepart(Datepart, Expression.DefineParameters(values));
		}
	}
}
