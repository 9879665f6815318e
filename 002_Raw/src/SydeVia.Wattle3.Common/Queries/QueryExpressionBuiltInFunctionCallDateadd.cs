using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries{	
	/// <summary>
	/// Выражение вызова встроенной функции Dateadd.
	/// </summary>
	public class QueryExpressionBuiltInFunctionCallDateadd : QueryExpressionBuiltInFunctionCall
	{
		private readonly AddDatepartOptions m_datepart;
		private readonly QueryExpression m_expressionNumber;
		private readonly QueryExpression m_expressionDate;

		/// <summary>
		/// Интервал добавления.
		/// </summary>
		public AddDatepartOptions Datepart => m_datepart;

		/// <summary>
		/// Выражение, которое вычисляется в целочисленное значение.
		/// </summary>
		public QueryExpression ExpressionNumber => m_expressionNumber;

		/// <summary>
		/// Выражение, которое вычисляется в значение даты или времени.
		/// </summary>
		public QueryExpression ExpressionDate => m_expressionDate;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="datepart">Интервал добавления.</param>
		/// <param name="expressionNumber">Выражение, которое вычисляется в целочисленное значение.</param>
		/// <param name="expressionDate">Выражение, которое вычисляется в значение даты или времени.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryExpressionBuiltInFunctionCallDateadd(
			AddDatepartOptions datepart,
			QueryExpression expressionNumber,
			QueryExpression expressionDate)
			: base (QueryBuiltInFunctionTypes.Dateadd)
		{
			if (expressionNumber == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(expressionNumber));
			}
			
			if (expressionDate == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(expressionDate));
			}

			m_datepart = datepart;
			m_expressionNumber = expressionNumber;
			m_expressionDate = expressionDate;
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
						@"DATEADD({0}, {1}, {2})",
						Datepart,
						ExpressionNumber.ToQueryText(fieldNames, parameterNames),
						ExpressionDate.ToQueryText(fieldNames, parameterNames)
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
			
			return new QueryExpressionBuiltInFunctionCallDateadd(
				Datepart,
				ExpressionNumber.DefineParameters(values),
				ExpressionDate.DefineParameters(values));
		}
	}
}
