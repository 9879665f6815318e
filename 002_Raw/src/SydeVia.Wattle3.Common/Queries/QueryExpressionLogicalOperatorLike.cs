/*
 * Represents the LIKE and NOT LIKE pattern test as a query expression node, holding the text
 * expression, the mask expression and an optional escape-character expression. ToQueryText turns
 * the node into parenthesised query text, choosing one of four shapes from the negation flag and
 * whether an escape expression exists, and rendering each child with the same name dictionaries.
 * DefineParameters rebuilds the node with every present child bound to the given parameter values,
 * keeping the negation flag and keeping a missing escape missing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Выражение - логический оператор LIKE.
    /// </summary>
    public class QueryExpressionLogicalOperatorLike : QueryExpression
    {
        /// <summary>
        /// Есть отрицание (NOT).
        /// </summary>
        private readonly bool _useNot;
        /// <summary>
        /// Выражение.
        /// </summary>
        private readonly QueryExpression _expressionText;
        /// <summary>
        /// Значение маски.
        /// </summary>
        private readonly QueryExpression _expressionMask;
        /// <summary>
        /// Необязательное значение символа Escape.
        /// </summary>
        private readonly QueryExpression _expressionEscape;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="expressionText">Значение выражения.</param>
        /// <param name="useNot">Есть отрицание (NOT).</param>
        /// <param name="expressionMask">Значение маски.</param>
        /// <param name="expressionEscape">Необязательное значение символа Escape.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public QueryExpressionLogicalOperatorLike(
            QueryExpression expressionText, bool useNot,
            QueryExpression expressionMask,
            QueryExpression expressionEscape = null)
            : base(QueryExpressionTypes.LogicalOperatorLike)
        {
            // Text and mask are required and are passed to ThrowsHelper when null, while the
            // escape expression may be null and then simply leads to output without an ESCAPE
            // clause.
            if (expressionText == null) ThrowsHelper.ThrowArgumentNullException("expressionText");
            if (expressionMask == null) ThrowsHelper.ThrowArgumentNullException("expressionMask");
            _expressionText = expressionText;
            _useNot = useNot;
            _expressionMask = expressionMask;
            _expressionEscape = expressionEscape;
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
        public QueryExpression ExpressionText
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _expressionText;
            }
        }

        /// <summary>
        /// Значение маски.
        /// </summary>
        public QueryExpression ExpressionMask
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _expressionMask;
            }
        }

        /// <summary>
        /// Необязательное значение символа Escape.
        /// </summary>
        public QueryExpression ExpressionEscape
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _expressionEscape;
            }
        }

        /// <summary>
        /// Текстовое отображение выражения.
        /// </summary>
        /// <param name="fieldNames">Словарь наименований полей.</param>
        /// <param name="parameterNames">Словарь наименований параметров.</param>
        public override string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames)
        {
            // The negation flag picks the keyword and the presence of an escape picks whether an
            // ESCAPE clause is appended, giving four outputs; with children rendering as A, M and
            // E, the negated form with an escape yields (A NOT LIKE M ESCAPE E).
            if (UseNot)
            {
                if (ExpressionEscape != null)
                {
                    return
                        ("(" + ExpressionText.ToQueryText(fieldNames, parameterNames)
                         + " NOT LIKE "
                         + ExpressionMask.ToQueryText(fieldNames, parameterNames)
                         + " ESCAPE "
                         + ExpressionEscape.ToQueryText(fieldNames, parameterNames) + ")");
                }
                // Negated without an escape: (A NOT LIKE M).
                return
                    ("(" + ExpressionText.ToQueryText(fieldNames, parameterNames)
                     + " NOT LIKE "
                     + ExpressionMask.ToQueryText(fieldNames, parameterNames) + ")");
            }
            // Reached only when the flag is false; with an escape this gives (A LIKE M ESCAPE E).
            if (ExpressionEscape != null)
            {
                return
                    ("(" + ExpressionText.ToQueryText(fieldNames, parameterNames)
                     + " LIKE " + ExpressionMask.ToQueryText(fieldNames, parameterNames)
                     + " ESCAPE " + ExpressionEscape.ToQueryText(fieldNames, parameterNames) + ")");
            }
            // Plain form with neither negation nor escape: (A LIKE M).
            return
                ("(" + ExpressionText.ToQueryText(fieldNames, parameterNames)
                 + " LIKE " + ExpressionMask.ToQueryText(fieldNames, parameterNames) + ")");
        }

        /// <summary>
        /// Определить параметры и вернуть выражение, которое может быть выполнено.
        /// Может возвращать текущее выражение, если вызвано на константном выражении.
        /// </summary>
        /// <param name="values">Значения параметров.</param>
        public override QueryExpression DefineParameters(IQueryParameterValues values)
        {
            // Null parameter values are handed to ThrowsHelper before any child is touched.
            if (values == null) ThrowsHelper.ThrowArgumentNullException("values");
            // A new node is always returned; the null-conditional call leaves an absent escape as
            // null instead of calling DefineParameters on it, and the constructor checks again
            // that the bound text and mask are not null.
            return new QueryExpressionLogicalOperatorLike(
                ExpressionText.DefineParameters(values),
                UseNot,
                ExpressionMask.DefineParameters(values),
                ExpressionEscape?.DefineParameters(values));
        }
    }
}
