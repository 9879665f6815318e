namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Части даты для DATEADD.
    /// </summary>
    public enum AddDatepartOptions
    {
        /// <summary>
        /// Год.
        /// </summary>
        Year,

        /// <summary>
        /// Квартал.
        /// </summary>
        Quarter,

        /// <summary>
        /// Месяц.
        /// </summary>
        Month,

        /// <summary>
        /// День года.
        /// </summary>
        Dayofyear,

        /// <summary>
        /// День.
        /// </summary>
        Day,

        /// <summary>
        /// Неделя.
        /// </summary>
        Week,

        /// <summary>
        /// Час.
        /// </summary>
        Hour,

        /// <summary>
        /// Минута.
        /// </summary>
        Minute,

        /// <summary>
        /// Секунда.
        /// </summary>
        Second,

        /// <summary>
        /// Миллисекунда.
        /// </summary>
        Millisecond,
    }
}
