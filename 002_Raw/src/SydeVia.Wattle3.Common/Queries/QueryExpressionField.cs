using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Выражение - ссылка на поле.
    /// </summary>
    public class QueryExpressionField : QueryExpression
    {
        /// <summary>
        /// Идентификатор поля.
        /// </summary>
        private Guid _fieldId;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="fieldId">Идентификатор поля.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public QueryExpressionField(Guid fieldId)
            : base(QueryExpressionTypes.Field)
        {
            FieldId = fieldId;
        }

        /// <summary>
        /// Поле.
        /// </summary>
        public Guid FieldId
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _fieldId;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set
            {
                _fieldId = value;
            }
        }        

        /// <summary>
        /// Текстовое отображение выражения.
        /// </summary>
        /// <param name="fieldNames">Словарь наименований полей.</param>
        /// <param name="parameterNames">Словарь наименований параметров.</param>
        public override string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames)
        {
            return Query.GetFieldName(FieldId, fieldNames);
        }

        /// <summary>
        /// Определить параметры и вернуть выражение, которое может быть выполнено.
        /// Может возвращать текущее выражение, если вызвано на константном выражении.
        /// </summary>
        /// <param name="values">Значения параметров.</param>
        public override QueryExpression DefineParameters(IQueryParameterValues values)
        {
            if (values == null) ThrowsHelper.ThrowArgumentNullException("values");
            return this;
        }
    }
}
