using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
	/// <summary>
	/// Бинарное выражение запроса.
	/// </summary>
	public class QueryExpressionBinary : QueryExpression
	{
		private readonly QueryExpression m_expressionLeft;
		private readonly QueryExpression m_expressionRight;

		/// <summary>
		/// Левый операнд выражения.
		/// </summary>
		public QueryExpression ExpressionLeft => m_expressionLeft;

		/// <summary>
		/// Правый операнд выражения.
		/// </summary>
		public QueryExpression ExpressionRight => m_expressionRight;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		/// <param name="expressionType">Тип выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private QueryExpressionBinary(
			QueryExpression expressionLeft,
			QueryExpression expressionRight,
			QueryExpressionTypes expressionType)
			: base (expressionType)
		{
			if (expressionLeft == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(expressionLeft));
			}
			
			if (expressionRight == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(expressionRight));
			}

			m_expressionLeft = expressionLeft;
			m_expressionRight = expressionRight;
		}

		/// <summary>
		/// Получить текст выражения запроса.
		/// </summary>
		/// <param name="fieldNames">Имена полей выражения.</param>
		/// <param name="parameterNames">Имена параметров выражения.</param>
		public override string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames)
		{
			return
				"("
				+ ExpressionLeft.ToQueryText(fieldNames, parameterNames)
				+ " "
				+ GetExpressionTypeText(ExpressionType)
				+ " "
				+ ExpressionRight.ToQueryText(fieldNames, parameterNames)
				+")"
				;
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
			
			return new QueryExpressionBinary(
				ExpressionLeft.DefineParameters(values),
				ExpressionRight.DefineParameters(values),
				ExpressionType
				);
		}

		/// <summary>
		/// Получить текст типа выражения.
		/// </summary>
		/// <param name="type">Тип выражения.</param>
		/// <returns>Текст типа выражения.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static string GetExpressionTypeText(QueryExpressionTypes type)
		{
			if (type == QueryExpressionTypes.ArithmeticOperatorAddition)
			{
				return "+";
			}
			if (type == QueryExpressionTypes.ArithmeticOperatorSubtraction)
			{
				return "-";
			}
			if (type == QueryExpressionTypes.ArithmeticOperatorMultiplication)
			{
				return "*";
			}
			if (type == QueryExpressionTypes.ArithmeticOperatorDivision)
			{
				return "/";
			}
			if (type == QueryExpressionTypes.ArithmeticOperatorModulo)
			{
				return "%";
			}
			if (type == QueryExpressionTypes.BitwiseOperatorAnd)
			{
				return "&";
			}
			if (type == QueryExpressionTypes.BitwiseOperatorOr)
			{
				return "|";
			}
			if (type == QueryExpressionTypes.LogicalOperatorAnd)
			{
				return "AND";
			}
			if (type == QueryExpressionTypes.LogicalOperatorOr)
			{
				return "OR";
			}
			if (type == QueryExpressionTypes.ComparisonOperatorEqual)
			{
				return "=";
			}
			if (type == QueryExpressionTypes.ComparisonOperatorGreaterThan)
			{
				return ">";
			}
			if (type == QueryExpressionTypes.ComparisonOperatorLessThan)
			{
				return "<";
			}
			if (type == QueryExpressionTypes.ComparisonOperatorGreaterThanOrEqual)
			{
				return ">=";
			}
			if (type == QueryExpressionTypes.ComparisonOperatorLessThanOrEqual)
			{
				return "<=";
			}
			if (type == QueryExpressionTypes.ComparisonOperatorNotEqual)
			{
				return "<>";
			}
			
			ThrowsHelper.ThrowInvalidOperationException(type.ToString());
			return null;
		}

		/// <summary>
		/// Создать операцию сложения.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewArithmeticOperatorAddition(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.ArithmeticOperatorAddition);
		}
		
		/// <summary>
		/// Создать операцию вычитания.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewArithmeticOperatorSubtraction(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.ArithmeticOperatorSubtraction);
		}
		
		/// <summary>
		/// Создать операцию умножения.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewArithmeticOperatorMultiplication(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.ArithmeticOperatorMultiplication);
		}
		
		/// <summary>
		/// Создать операцию деления.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewArithmeticOperatorDivision(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.ArithmeticOperatorDivision);
		}
		
		/// <summary>
		/// Создать операцию деления по модулю.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewArithmeticOperatorModulo(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.ArithmeticOperatorModulo);
		}
		
		/// <summary>
		/// Создать операцию побитового И.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewBitwiseOperatorAnd(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.BitwiseOperatorAnd);
		}
		
		/// <summary>
		/// Создать операцию побитового ИЛИ.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewBitwiseOperatorOr(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.BitwiseOperatorOr);
		}
		
		/// <summary>
		/// Создать операцию логического И.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewLogicalOperatorAnd(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.LogicalOperatorAnd);
		}

		/// <summary>
		/// Создать операцию дизъюнкции.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewLogicalOperatorOr(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.LogicalOperatorOr);
		}

		/// <summary>
		/// Создать операцию проверки на равенство.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewComparisonOperatorEqual(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.ComparisonOperatorEqual);
		}

		/// <summary>
		/// Создать операцию проверки на &gt;.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewComparisonOperatorGreaterThan(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.ComparisonOperatorGreaterThan);
		}

		/// <summary>
		/// Создать операцию проверки на &lt;.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewComparisonOperatorLessThan(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.ComparisonOperatorLessThan);
		}

		/// <summary>
		/// Создать операцию проверки на &gt;=.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewComparisonOperatorGreaterThanOrEqual(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.ComparisonOperatorGreaterThanOrEqual);
		}

		/// <summary>
		/// Создать операцию проверки на &lt;=.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewComparisonOperatorLessThanOrEqual(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.ComparisonOperatorLessThanOrEqual);
		}

		/// <summary>
		/// Создать операцию проверки на &lt;&gt;.
		/// </summary>
		/// <param name="expressionLeft">Левый операнд выражения.</param>
		/// <param name="expressionRight">Правый операнд выражения.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionBinary NewComparisonOperatorNotEqual(
			QueryExpression expressionLeft,
			QueryExpression expressionRight)
		{
			return new QueryExpressionBinary(expressionLeft, expressionRight, QueryExpressionTypes.ComparisonOperatorNotEqual);
		}
	}
}
