namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Типы встроенных функций.
    /// </summary>
    public enum QueryBuiltInFunctionTypes
    {
        /// <summary>
        /// Текущие дата и время.
        /// </summary>
        Getdate,

        /// <summary>
        /// Прибавление к части даты.
        /// </summary>
        Dateadd,

        /// <summary>
        /// Часть даты.
        /// </summary>
        Datepart,
    }
}
