namespace SydeVia.Wattle3.Common.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.ComponentModel;
    using SydeVia.Wattle3.Primitives;

    /// <summary>
    /// Общеизвестные константы — инфраструктурные объекты мониторинга.
    /// </summary>
    public static class WellknownInfrastructureMonitors
    {
        /// <summary>
        /// Имена.
        /// </summary>
        public static readonly IReadOnlyDictionary<Guid, string> DisplayNames;
        
        /// <summary>
        /// Служба отправки SMS.
        /// </summary>
        [Description("Служба отправки SMS")]
        public static readonly Guid SmsService;

        /// <summary>
        /// Точка входа в доменную область.
        /// </summary>
        [Description("Точка входа в доменную область")]
        public static Guid EntryPoint;

        /// <summary>
        /// Реестр реестров доменных объектов.
        /// </summary>
        [Description("Реестр реестров доменных объектов")]
        public static Guid DomainObjectRegisters;

        /// <summary>
        /// Реестр мапперов данных состояний доменных объектов в БД.
        /// </summary>
        [Description("Реестр мапперов данных состояний доменных объектов в БД")]
        public static Guid DomainObjectDataMappers;

        /// <summary>
        /// Реестр мапперов данных состояний доменных объектов в БД.
        /// </summary>
        [Description("Реестр мапперов данных состояний доменных объектов в БД")]
        public static Guid Mappers;

        /// <summary>
        /// Политика обработки исключений доменной области.
        /// </summary>
        [Description("Политика обработки исключений доменной области")]
        public static Guid ExceptionPolicy;

        static WellknownInfrastructureMonitors()
        {
            SmsService = Guid.Parse("1C32BFDE-04B0-41A8-9186-CC90DECE7712");
            EntryPoint = Guid.Parse("BB623708-3309-46AA-B1C5-43304FD8281F");
            DomainObjectRegisters = Guid.Parse("C5A4833A-2102-4290-AA84-E18007EAAF91");
            DomainObjectDataMappers = Guid.Parse("97F7C12B-EFFA-4318-AD50-73362F523E60");
            Mappers = Guid.Parse("5977E781-3462-4543-8C26-62FC4F95F8ED");
            ExceptionPolicy = Guid.Parse("836AC6FC-1CDC-4F9E-A270-4CD213C6EB10");
            WellknowConstantsHelper.CollectDisplayNames<Guid>(out DisplayNames, MethodBase.GetCurrentMethod().DeclaringType);
        }

        /// <summary>
        /// Получить отображаемое имя для идентификатора.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <returns>Имя.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetDisplayName(Guid id)
        {
            if (DisplayNames.TryGetValue(id, out var result))
            {
                return result;
            }

            return id.ToString();
        }
    }
}
