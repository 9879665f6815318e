namespace SydeVia.Wattle3.Common.Interfaces
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using global::SydeVia.Wattle3.Primitives;

    /// <summary>
    /// Статистика срабатывания действия.
    /// </summary>
    public sealed class ActionStatistics : ICloneable
    {
        /// <summary>
        /// Количество срабатывания
        /// </summary>
        [Description("Количество срабатывания")]
        public long Count;

        /// <summary>
        /// Количество срабатывания с ошибками
        /// </summary>
        [Description("Количество срабатывания с ошибками")]
        public long CountErrors;

        /// <summary>
        /// Количество срабатываний без ошибок
        /// </summary>
        [Description("Количество срабатываний без ошибок")]
        public long CountSuccessful;

        /// <summary>
        /// Количество холостых срабатываний
        /// </summary>
        [Description("Количество холостых срабатываний")]
        public long CountSkip;

        /// <summary>
        /// Constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ActionStatistics()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="instance">Экземпляр.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ActionStatistics(ActionStatistics instance)
        {
            if (instance == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(instance));
            }

            this.Count = instance.Count;
            this.CountErrors = instance.CountErrors;
            this.CountSuccessful = instance.CountSuccessful;
            this.CountSkip = instance.CountSkip;
        }

        /// <summary>
        /// Возвращает строку, которая представляет текущий объект.
        /// </summary>
        /// <returns>
        /// Строка, представляющая текущий объект.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "[{0} , {1} , {2} , {3}]",
                this.Count,
                this.CountErrors,
                this.CountSuccessful,
                this.CountSkip);
        }

        /// <summary>
        /// Создать копию.
        /// </summary>
        /// <returns>Копия.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ActionStatistics Clone()
        {
            return new ActionStatistics(this);
        }

        object ICloneable.Clone()
        {
            return new ActionStatistics(this);
        }
    }
}
