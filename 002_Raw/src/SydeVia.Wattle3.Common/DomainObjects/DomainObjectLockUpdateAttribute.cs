using System;

namespace SydeVia.Wattle3.Common.DomainObjects
{
    /// <summary>
    /// Атрибут указания блокировок для обновления экземпляра сущности.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class DomainObjectLockUpdateAttribute
        : Attribute
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="locksId">Список идентификаторов блокировок.</param>
        /// <param name="lockServiceType">Тип сервиса блокировок.</param>
        public DomainObjectLockUpdateAttribute(
            string locksId,
            DomainObjectUnitOfWorkLockServiceType lockServiceType = DomainObjectUnitOfWorkLockServiceType.Default)
        {
            LocksId = Guid.Parse(locksId);
            LockServiceType = lockServiceType;
        }

        /// <summary>
        /// Тип сервиса блокировок.
        /// </summary>
        public DomainObjectUnitOfWorkLockServiceType LockServiceType { get; set; }

        /// <summary>
        /// Список идентификаторов блокировок.
        /// </summary>
        /// <remarks>Для создания инстанса сущности.</remarks>
        public Guid LocksId { get; }
    }
}
