using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Exceptions
{
    /// <summary>
    /// Типовые теги ошибок рабочих процессов.
    /// </summary>
    public static class CommonWorkflowExceptionErrorTags
    {
        /// <summary> Отображаемыые имена для содержимого. </summary>
        public static readonly IReadOnlyDictionary<string, string> DisplayNames;

        /// <summary>
        /// Идентификатор типа доменного объекта.
        /// </summary>
        [Description("Идентификатор типа доменного объекта")]
        public const string DomainObjectTypeId = nameof(DomainObjectTypeId);

        /// <summary>
        /// Идентити доменного объекта.
        /// </summary>
        [Description("Идентити доменного объекта")]
        public const string DomainObjectIdentity = nameof(DomainObjectIdentity);

        /// <summary>
        /// Статический конструктор.
        /// </summary>
        static CommonWorkflowExceptionErrorTags()
        {
            WellknowConstantsHelper.CollectDisplayNames(out DisplayNames, MethodBase.GetCurrentMethod().DeclaringType);
        }

        /// <summary>
        /// Получить отображаемое имя для идентификатора.
        /// </summary>
        /// <param name="id">Идентификатор.</param>
        /// <returns>Отображаемое имя для идентификатора.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetDisplayName(string id)
        {
            return DisplayNames.TryGetValue(id, out var displayName) switch
            {
                true => displayName,
                false => id.ToString(CultureInfo.InvariantCulture),
            };
        }
    }
}
