/*
 * Base node for a function call in the query expression tree: its constructor tags the node as
 * FunctionCall through the QueryExpression base and keeps the function kind and argument
 * expressions for read-only access by subclasses and consumers.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Вызоы функции.
    /// </summary>
    public abstract class QueryExpressionFunctionCall : QueryExpression
    {
        /// <summary>
        /// Тип функции.
        /// </summary>
        private readonly QueryFunctionTypes _functionType;
        /// <summary>
        /// Аргументы.
        /// </summary>
        private readonly IList<QueryExpression> _arguments;   
     
     
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="functionType">Тип функции.</param>
        /// <param name="arguments">Аргументы.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected QueryExpressionFunctionCall(QueryFunctionTypes functionType, IList<QueryExpression> arguments)
            : base(QueryExpressionTypes.FunctionCall)
        {
            // A null argument list is handed to ThrowsHelper before any field is set; an empty
            // list passes, so zero-argument calls are allowed.
            if (arguments == null) ThrowsHelper.ThrowArgumentNullException("arguments");
            _functionType = functionType;
            // The caller's list is kept by reference, so later changes to it show through
            // Arguments.
            _arguments = arguments;
        }

        /// <summary>
        /// Тип функции.
        /// </summary>
        public QueryFunctionTypes FunctionType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _functionType; }
        }

        /// <summary>
        /// Аргументы.
        /// </summary>
        public IList<QueryExpression> Arguments
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get { return _arguments; }
        }
    }
}
