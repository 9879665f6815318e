using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Выражение - логический оператор BETWEEN.
    /// </summary>
    public class QueryExpressionLogicalOperatorBetween : QueryExpression
    {
        /// <summary>
        /// Есть отрицание (NOT).
        /// </summary>
        private readonly bool _useNot;
        /// <summary>
        /// Выражение.
        /// </summary>
        private readonly QueryExpression _expressionValue;
        /// <summary>
        /// Нижняя граница.
        /// </summary>
        private readonly QueryExpression _expressionMin;
        /// <summary>
        /// Верхняя граница.
        /// </summary>
        private readonly QueryExpression _expressionMax;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="expressionValue">Значение.</param>
        /// <param name="useNot">Есть отрицание (NOT).</param>
        /// <param name="expressionMin">Выражение для получения нижней границы.</param>
        /// <param name="expressionMax">Выражение для получения верхней границы.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public QueryExpressionLogicalOperatorBetween(
            QueryExpression expressionValue, bool useNot,
            QueryExpression expressionMin, QueryExpression expressionMax)
            : base(QueryExpressionTypes.LogicalOperatorBetween)
        {
            if (expressionValue == null) ThrowsHelper.ThrowArgumentNullException("expressionValue");
            if (expressionMin == null) ThrowsHelper.ThrowArgumentNullException("expressionMin");
            if (expressionMax == null) ThrowsHelper.ThrowArgumentNullException("expressionMax");
            _expressionValue = expressionValue;
            _useNot = useNot;
            _expressionMin = expressionMin;
            _expressionMax = expressionMax;
        }

        /// <summary>
        /// Есть отрицание (NOT).
        /// </summary>
        public bool UseNot
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _useNot;
            }
        }

        /// <summary>
        /// Выражение.
        /// </summary>
        public QueryExpression ExpressionValue
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _expressionValue;
            }
        }

        /// <summary>
        /// Выражение для получения нижней границы.
        /// </summary>
        public QueryExpression ExpressionMin
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _expressionMin;
            }
        }

        /// <summary>
        /// Выражение для получения верхней границы.
        /// </summary>
        public QueryExpression ExpressionMax
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _expressionMax;
            }
        }

        /// <summary>
        /// Текстовое отображение выражения.
        /// </summary>
        /// <param name="fieldNames">Словарь наименований полей.</param>
        /// <param name="parameterNames">Словарь наименований параметров.</param>
        public override string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames)
        {
            if (UseNot)
            {
                return
                    "("
                    + ExpressionValue.ToQueryText(fieldNames, parameterNames)
                    + " NOT BETWEEN "
                    + ExpressionMin.ToQueryText(fieldNames, parameterNames)
                    + " AND "
                    + ExpressionMax.ToQueryText(fieldNames, parameterNames)
                    + ")";
            }
            return
                "("
                + ExpressionValue.ToQueryText(fieldNames, parameterNames)
                + " BETWEEN "
                + ExpressionMin.ToQueryText(fieldNames, parameterNames)
                + " AND "
                + ExpressionMax.ToQueryText(fieldNames, parameterNames)
                + ")";
        }

        /// <summary>
        /// Определить параметры и вернуть выражение, которое может быть выполнено.
        /// Может возвращать текущее выражение, если вызвано на константном выражении.
        /// </summary>
        /// <param name="values">Значения параметров.</param>
        public override QueryExpression DefineParameters(IQueryParameterValues values)
        {
            if (values == null) ThrowsHelper.ThrowArgumentNullException("values");
            return new QueryExpressionLogicalOperatorBetween(
                ExpressionValue.DefineParameters(values),
                UseNot,
                ExpressionMin.DefineParameters(values),
                ExpressionMax.DefineParameters(values));
        }
    }
}
