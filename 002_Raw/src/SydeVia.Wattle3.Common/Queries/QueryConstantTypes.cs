namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Типы констант запроса.
    /// </summary>
    public enum QueryConstantTypes
    {
        /// <summary>
        /// Идентификатор.
        /// </summary>
        Guid,

        /// <summary>
        /// Целое 64 бита.
        /// </summary>
        Int64,

        /// <summary>
        /// Логическое.
        /// </summary>
        Boolean,

        /// <summary>
        /// Десятичное.
        /// </summary>
        Decimal,

        /// <summary>
        /// Целое 32 бита.
        /// </summary>
        Int32,

        /// <summary>
        /// Целое 16 бит.
        /// </summary>
        Int16,

        /// <summary>
        /// Байт.
        /// </summary>
        Byte,

        /// <summary>
        /// Двоичные данные.
        /// </summary>
        Binary,

        /// <summary>
        /// Дата и время.
        /// </summary>
        Datetime,

        /// <summary>
        /// Дата и время со смещением.
        /// </summary>
        DatetimeOffset,

        /// <summary>
        /// Символ.
        /// </summary>
        Char,

        /// <summary>
        /// Строка.
        /// </summary>
        String,
    }
}
