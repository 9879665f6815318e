using System;

namespace SydeVia.Wattle3.Common.DomainObjects
{
    /// <summary>
    /// Атрибут указания блокировок для обновления экземпляра сущности.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class DomainObjectLockUpdateAlternativeKeyAttribute
        : Attribute
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="locksId">Список идентификаторов блокировок.</param>
        /// <param name="alternativeKeyType">Тип альтернативного ключа.</param>
        /// <param name="lockServiceType">Тип сервиса блокировок.</param>
        public DomainObjectLockUpdateAlternativeKeyAttribute(
            string locksId,
            Type alternativeKeyType,
            DomainObjectUnitOfWorkLockServiceType lockServiceType = DomainObjectUnitOfWorkLockServiceType.Default)
        {
            AlternativeKeyType = alternativeKeyType;
            LockServiceType = lockServiceType;
            LocksId = Guid.Parse(locksId);
        }

        /// <summary>
        /// Тип альтернативного ключа.
        /// </summary>
        public Type AlternativeKeyType { get; }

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
