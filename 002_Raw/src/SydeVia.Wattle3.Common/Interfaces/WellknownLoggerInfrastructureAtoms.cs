namespace SydeVia.Wattle3.Common.Interfaces
{
    using System;

    /// <summary>
    /// Общеизвестные константы атомов инструмента ведения журнала следования.
    /// </summary>
    public static class WellknownLoggerInfrastructureAtoms
    {
        /// <summary>
        /// Wattle.
        /// </summary>
        public static readonly Guid Wattle = Guid.Parse("1B8643E0-7E44-4A36-A250-DBC82B147591");

        /// <summary>
        /// Приложение.
        /// </summary>
        public static readonly Guid Product = Guid.Parse("6191A12B-E81F-4CFA-A34D-66FED957A85B");
    }
}
