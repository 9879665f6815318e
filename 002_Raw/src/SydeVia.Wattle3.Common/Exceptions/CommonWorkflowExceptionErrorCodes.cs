using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Exceptions
{
    /// <summary>
    /// Идентификаторы ошибок.
    /// </summary>
    public static class CommonWorkflowExceptionErrorCodes
    {
        /// <summary> Отображаемыые имена для содержимого. </summary>
        public static readonly IReadOnlyDictionary<int, string> DisplayNames;

        /// <summary> Уровень серьезности ошибок. </summary>
        public static readonly IReadOnlyDictionary<int, int> Severities;

        /// <summary>
        /// Сервис временно недоступен.
        /// </summary>
        [Description("Сервис временно недоступен")]
        [WorkflowExceptionErrorSeverity(CommonWorkflowExceptionErrorSeverities.ServiceTemporarilyUnavailable)]
        public const int ServiceTemporarilyUnavailable = -101;

        /// <summary>
        /// Неожиданная ошибка.
        /// </summary>
        [Description("Неожиданная ошибка")]
        [WorkflowExceptionErrorSeverity(CommonWorkflowExceptionErrorSeverities.ServiceTemporarilyUnavailable)]
        public const int Unexpected = -102;

        /// <summary>
        /// Статический конструктор.
        /// </summary>
        static CommonWorkflowExceptionErrorCodes()
        {
            WellknowConstantsHelper.CollectDisplayNames(out DisplayNames, MethodBase.GetCurrentMethod().DeclaringType);
            WorkflowExceptionErrorSeverityAttribute.CollectSeverities(out Severities, MethodBase.GetCurrentMethod().DeclaringType);
        }

        /// <summary>
        /// Получить отображаемое имя для идентификатора.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <returns>Отображаемое имя для идентификатора.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetDisplayName(int id)
        {
            return DisplayNames.TryGetValue(id, out var displayName) switch
            {
                true => displayName,
                false => id.ToString(CultureInfo.InvariantCulture),
            };
        }

        /// <summary>
        /// Получить уровень серьезности ошибки.
        /// </summary>
        /// <param name="id">Идентификатор ошибки.</param>
        /// <returns>Уровень серьезности ошибки.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetSeverity(int id)
        {
            if (Severities.TryGetValue(id, out var severity))
            {
                return severity;
            }

            ThrowsHelper.ThrowInvalidOperationException($"Не найден код ошибки '{id}'.");
            return 0;
        }
    }
}
