using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Выражение - унарный оператор.
    /// </summary>
    public class QueryExpressionUnary : QueryExpression
    {
        /// <summary>
        /// Выражение.
        /// </summary>
        private readonly QueryExpression _expression;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="expression">Выражение.</param>
        /// <param name="expressionType">Тип результата выражения.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private QueryExpressionUnary(QueryExpression expression, QueryExpressionTypes expressionType)
            : base(expressionType)
        {
            if (expression == null) ThrowsHelper.ThrowArgumentNullException("expression");
            _expression = expression;
        }

        /// <summary>
        /// Выражение.
        /// </summary>
        public QueryExpression Expression
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _expression; }
        }

        /// <summary>
        /// Текстовое отображение выражения.
        /// </summary>
        /// <param name="fieldNames">Словарь наименований полей.</param>
        /// <param name="parameterNames">Словарь наименований параметров.</param>
        public override string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames)
        {
            return "(" + GetExpressionTypeText(ExpressionType) + " " + Expression.ToQueryText(fieldNames, parameterNames) + ")";
        }

        /// <summary>
        /// Получить в текстовом виде тип выражения.
        /// </summary>
        /// <param name="type">Тип.</param>
        /// <returns>Текстовое отображение.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string GetExpressionTypeText(QueryExpressionTypes type)
        {
            switch (type)
            {
                case QueryExpressionTypes.BitwiseOperatorExclusiveOr:
                    return "^";
                case QueryExpressionTypes.LogicalOperatorNot:
                    return "NOT";
                default:
                    ThrowsHelper.ThrowInvalidOperationException(type.ToString());
                    return null;
            }
        }

        /// <summary>
        /// Определить параметры и вернуть выражение, которое может быть выполнено.
        /// Может возвращать текущее выражение, если вызвано на константном выражении.
        /// </summary>
        /// <param name="values">Значения параметров.</param>
        public override QueryExpression DefineParameters(IQueryParameterValues values)
        {
            if (values == null) ThrowsHelper.ThrowArgumentNullException("values");
            return new QueryExpressionUnary(Expression.DefineParameters(values), ExpressionType);
        }

        /// <summary>
        /// Новый экземпляр - выражение с ипользованием BitwiseOperatorExclusiveOr.
        /// </summary>
        /// <param name="expression">Выражение.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static QueryExpressionUnary NewBitwiseOperatorExclusiveOr(QueryExpression expression)
        {
            return new QueryExpressionUnary(expression, QueryExpressionTypes.BitwiseOperatorExclusiveOr);
        }

        /// <summary>
        /// Новый экземпляр - выражение с ипользованием LogicalOperatorNot.
        /// </summary>
        /// <param name="expression">Выражение.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static QueryExpressionUnary NewLogicalOperatorNot(QueryExpression expression)
        {
            return new QueryExpressionUnary(expression, QueryExpressionTypes.LogicalOperatorNot);
        }
    }
}
