using System;

namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Значения параметров запроса.
    /// </summary>
    public interface IQueryParameterValues
    {
        /// <summary>
        /// Возвращает значение параметра по его идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор параметра.</param>
        object GetValue(Guid id);
    }
}
