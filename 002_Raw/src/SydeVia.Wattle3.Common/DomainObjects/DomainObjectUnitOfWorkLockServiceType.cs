namespace SydeVia.Wattle3.Common.DomainObjects
{
    /// <summary>
    /// Тип сервиса блокировок.
    /// </summary>
    public enum DomainObjectUnitOfWorkLockServiceType
    {
        /// <summary>
        /// Сервис совместной блокировки.
        /// </summary>
        Default,

        /// <summary>
        /// Простой сервис эксклюзивной блокировки.
        /// </summary>
        Simple,
    }
}
