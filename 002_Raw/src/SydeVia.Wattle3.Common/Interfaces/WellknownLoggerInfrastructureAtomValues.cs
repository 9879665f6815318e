namespace SydeVia.Wattle3.Common.Interfaces
{
    using System;

    /// <summary>
    /// Общеизвестные константы значения атомов инструмента ведения журнала следования.
    /// </summary>
    public static class WellknownLoggerInfrastructureAtomValues
    {
        /// <summary>
        /// Level.
        /// </summary>
        public static readonly Guid Level = Guid.Parse("6527A808-8553-4C47-8D8E-1538A4E6F417");

        /// <summary>
        /// IsTraceEnabled.
        /// </summary>
        public static readonly Guid IsTraceEnabled = Guid.Parse("F289904A-098D-4CC5-AB81-0C24285E4D96");

        /// <summary>
        /// IsDebugEnabled.
        /// </summary>
        public static readonly Guid IsDebugEnabled = Guid.Parse("E718817F-5B6C-42D6-A80B-39183811A91F");

        /// <summary>
        /// IsInformationEnabled.
        /// </summary>
        public static readonly Guid IsInformationEnabled = Guid.Parse("EDE25119-8268-47FB-961E-4AF801283E88");

        /// <summary>
        /// IsWarningEnabled.
        /// </summary>
        public static readonly Guid IsWarningEnabled = Guid.Parse("B2343775-BDC5-492E-B0D8-097C8A18F05E");

        /// <summary>
        /// IsErrorEnabled.
        /// </summary>
        public static readonly Guid IsErrorEnabled = Guid.Parse("869BEB24-3F31-4FEF-B105-AAF115E63E17");

        /// <summary>
        /// IsCriticalEnabled.
        /// </summary>
        public static readonly Guid IsCriticalEnabled = Guid.Parse("FB7BBDEA-BD35-4F27-9DED-E698A7DA6328");
    }
}
