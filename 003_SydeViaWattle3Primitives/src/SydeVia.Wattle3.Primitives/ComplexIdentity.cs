namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Составной идентификатор.
    /// </summary>
    public static class ComplexIdentity
    {
        /// <summary>
        /// Уровень партиций.
        /// </summary>
        public enum Level
        {
            /// <summary>
            /// Год.
            /// </summary>
            Year,

            /// <summary>
            /// Месяц.
            /// </summary>
            Month,

            /// <summary>
            /// День.
            /// </summary>
            Day,
        }
    }
}
