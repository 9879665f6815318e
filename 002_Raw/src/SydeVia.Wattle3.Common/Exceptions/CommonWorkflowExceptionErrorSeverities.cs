using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Exceptions
{
    /// <summary>
    /// Идентификаторы уровней серьезности ошибок.
    /// </summary>
    public static class CommonWorkflowExceptionErrorSeverities
    {
        /// <summary> Отображаемыые имена для содержимого. </summary>
        public static readonly IReadOnlyDictionary<int, string> DisplayNames;

        /// <summary> Примечания для содержимого. </summary>
        public static readonly IReadOnlyDictionary<int, string> Remarks;

        /// <summary>
        /// Временный отказ в обслуживании.
        /// </summary>
        [Description("Временный отказ в обслуживании")]
        [Remark("Рекомендуемые действия : Требуется повторно обратится " +
            "(с тем же первоначальным запросом) к системе до получения иного ответа.")]
        public const int ServiceTemporarilyUnavailable = -201;

        /// <summary>
        /// Окончательный отказ в обслуживании.
        /// </summary>
        [Description("Окончательный отказ в обслуживании")]
        [Remark("Рекомендуемые действия : Необходимо отказаться от обращения к системе " +
            "(с тем же первоначальным запросом), так как система будет постоянно отказывать " +
            "в обслуживании.")]
        public const int ServicePermanentlyUnavailable = -202;

        /// <summary>
        /// Статический конструктор.
        /// </summary>
        static CommonWorkflowExceptionErrorSeverities()
        {
            WellknowConstantsHelper.CollectDisplayNames(out DisplayNames, MethodBase.GetCurrentMethod().DeclaringType);
            WellknowConstantsHelper.CollectRemarks(out Remarks, MethodBase.GetCurrentMethod().DeclaringType);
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
        /// Получить примечание.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <returns>Примечание для идентификатора.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetRemark(int id)
        {
            return Remarks.TryGetValue(id, out var remark) switch
            {
                true => remark,
                false => id.ToString(CultureInfo.InvariantCulture),
            };
        }
    }
}
