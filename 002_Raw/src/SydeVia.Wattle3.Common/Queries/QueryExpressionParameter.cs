using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Выражение - ссылка на параметр.
    /// </summary>
    public class QueryExpressionParameter : QueryExpression
    {
        /// <summary>
        /// Идентификатор параметра.
        /// </summary>
        private readonly Guid _id;
        /// <summary>
        /// Тип параметра.
        /// </summary>
        private readonly QueryConstantTypes _constantType;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <param name="constantType">Тип параметра.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public QueryExpressionParameter(
            Guid id,
            QueryConstantTypes constantType)
            : base(QueryExpressionTypes.Parameter)
        {
            _id = id;
            _constantType = constantType;
        }

        /// <summary>
        /// Параметр.
        /// </summary>
        public Guid Id
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// Тип параметра.
        /// </summary>
        public QueryConstantTypes ConstantType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _constantType;
            }
        }

        /// <summary>
        /// Текстовое отображение выражения.
        /// </summary>
        /// <param name="fieldNames">Словарь наименований полей.</param>
        /// <param name="parameterNames">Словарь наименований параметров.</param>
        public override string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames)
        {
            return "@" + Query.GetParameterName(Id, parameterNames);
        }

        /// <summary>
        /// Определить параметры и вернуть выражение, которое может быть выполнено.
        /// Может возвращать текущее выражение, если вызвано на константном выражении.
        /// </summary>
        /// <param name="values">Значения параметров.</param>
        public override QueryExpression DefineParameters(IQueryParameterValues values)
        {
            if (values == null) throw new ArgumentNullException("values");
            return BaseQueryExpressionConstant.New(values.GetValue(Id), ConstantType);
        }
    }
}
