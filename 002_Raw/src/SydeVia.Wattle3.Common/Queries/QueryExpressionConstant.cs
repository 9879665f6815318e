using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Выражение - константа определённого типа.
    /// </summary>
    /// <typeparam name="T">Тип материализованного значения константы.</typeparam>
    public class QueryExpressionConstant<T> : BaseQueryExpressionConstant
    {
        /// <summary>
        /// Значение.
        /// </summary>
        private readonly T _sourceValue;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="value">Значение.</param>
        /// <param name="constantType">Тип константы.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected internal QueryExpressionConstant(T value, QueryConstantTypes constantType)
            : base(constantType)
        {
            if (value == null) ThrowsHelper.ThrowArgumentNullException("value");
            _sourceValue = value;
        }

        /// <summary>
        /// Значение.
        /// </summary>
        public T Value
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _sourceValue;
            }
        }

        protected override object GetValue()
        {
            return Value;
        }
    }
}
