using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Выражение - предикат IS.
    /// </summary>
    public class QueryExpressionPredicateIs : QueryExpression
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
        /// Конструктор.
        /// </summary>
        /// <param name="expression">Выражение.</param>
        /// <param name="useNot">Есть отрицание (NOT).</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public QueryExpressionPredicateIs(QueryExpression expression, bool useNot)
            : base(QueryExpressionTypes.PredicateIs)
        {
            _expression = expression ?? throw new ArgumentNullException("expression");
            _useNot = useNot;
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
        /// Текстовое отображение выражения.
        /// </summary>
        /// <param name="fieldNames">Словарь наименований полей.</param>
        /// <param name="parameterNames">Словарь наименований параметров.</param>
        public override string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames)
        {
            if (UseNot)
            {
                return "(" + Expression.ToQueryText(fieldNames, parameterNames) + " IS NOT NULL)";
            }
            return "(" + Expression.ToQueryText(fieldNames, parameterNames) + " IS NULL)";
        }

        /// <summary>
        /// Определить параметры и вернуть выражение, которое может быть выполнено.
        /// Может возвращать текущее выражение, если вызвано на константном выражении.
        /// </summary>
        /// <param name="values">Значения параметров.</param>
        public override QueryExpression DefineParameters(IQueryParameterValues values)
        {
            if (values == null) ThrowsHelper.ThrowArgumentNullException("values");
            return new QueryExpressionPredicateIs(Expression.DefineParameters(values), UseNot);
        }
    }
}
