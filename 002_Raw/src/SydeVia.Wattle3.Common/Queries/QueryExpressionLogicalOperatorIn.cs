/*
 * Represents the IN and NOT IN test as a query expression node: one tested expression compared
 * against a non-empty list of value expressions. ToQueryText renders the node as parenthesised
 * query text by asking each child to render itself with the same field and parameter name
 * dictionaries. DefineParameters produces a new node whose tested expression and values have all
 * been bound to the supplied parameter values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Выражение - логический оператор IN.
    /// </summary>
    public class QueryExpressionLogicalOperatorIn : QueryExpression
    {
        /// <summary>
        /// Есть отрицание (NOT).
        /// </summary>
        private readonly bool _useNot;
        /// <summary>
        /// Выражение.
        /// </summary>
        private readonly QueryExpression _expression;
        /// <summary>
        /// Значения.
        /// </summary>
        private readonly IList<QueryExpression> _expressionValues;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="expression">Выражение.</param>
        /// <param name="useNot">Есть отрицание (NOT).</param>
        /// <param name="expressionValues">Значения.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public QueryExpressionLogicalOperatorIn(QueryExpression expression, bool useNot, IList<QueryExpression> expressionValues)
            : base(QueryExpressionTypes.LogicalOperatorIn)
        {
            if (expressionValues == null) ThrowsHelper.ThrowArgumentNullException("expressionValues");
            // An empty list is refused because it would render as an empty IN () clause; the count
            // is checked only here, so it holds for the list as it stood at construction, since
            // the list is kept by reference.
            if (expressionValues.Count < 1)
                ThrowsHelper.ThrowArgumentOutOfRangeException("expressionValues", expressionValues.Count, "Не допустимое число значений.");
            // The tested expression is checked after the value list, so when both are invalid the
            // value-list error comes first.
            _expression = expression ?? throw new ArgumentNullException("expression");
            _useNot = useNot;
            _expressionValues = expressionValues;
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
        public QueryExpression Expression
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _expression;
            }
        }

        /// <summary>
        /// Значения.
        /// </summary>
        public IList<QueryExpression> ExpressionValues
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _expressionValues;
            }
        }

        /// <summary>
        /// Текстовое отображение выражения.
        /// </summary>
        /// <param name="fieldNames">Словарь наименований полей.</param>
        /// <param name="parameterNames">Словарь наименований параметров.</param>
        public override string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames)
        {
            // Values are joined by plain string concatenation; for two values rendering as 1 and 2
            // the loop yields 1, 2 because the separator is added only when another value follows
            // (i + 1 < Count is 1 < 2 after the first value, then 2 < 2 fails after the second).
            var sbnvExpressionValue = string.Empty;
            for (var i = 0; i < ExpressionValues.Count; i++)
            {
                sbnvExpressionValue += ExpressionValues[i].ToQueryText(fieldNames, parameterNames);
                if (i + 1 < ExpressionValues.Count)
                    sbnvExpressionValue += ", ";
            }
            // Both branches wrap the whole test in parentheses so it can be nested inside other
            // expressions without extra grouping; a tested expression x with values 1 and 2 gives
            // (x NOT IN (1, 2)) or (x IN (1, 2)).
            if (UseNot)
            {
                return
                    "("
                    + Expression.ToQueryText(fieldNames, parameterNames)
                    + " NOT IN ("
                    + sbnvExpressionValue
                    + "))";
            }
            return
                "("
                + Expression.ToQueryText(fieldNames, parameterNames)
                + " IN ("
                + sbnvExpressionValue
                + "))";
        }

        /// <summary>
        /// Определить параметры и вернуть выражение, которое может быть выполнено.
        /// Может возвращать текущее выражение, если вызвано на константном выражении.
        /// </summary>
        /// <param name="values">Значения параметров.</param>
        public override QueryExpression DefineParameters(IQueryParameterValues values)
        {
            if (values == null) throw new ArgumentNullException("values");
            // A fresh node is always built, and ToList gives it its own list, so the original node
            // and its list are left untouched; the constructor's count check runs again on the new
            // list, which has the same number of values.
            return new QueryExpressionLogicalOperatorIn(Expression.DefineParameters(values), UseNot,
                ExpressionValues.Select(e => e.DefineParameters(values)).ToList());
        }
    }
}
