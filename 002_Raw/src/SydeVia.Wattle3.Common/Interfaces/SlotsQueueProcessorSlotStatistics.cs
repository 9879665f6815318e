namespace SydeVia.Wattle3.Common.Interfaces
{
    using System.ComponentModel;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using global::SydeVia.Wattle3.Primitives;

    /// <summary>
    /// Статистика слота обработки очереди сообщений.
    /// </summary>
    public sealed class SlotsQueueProcessorSlotStatistics
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SlotsQueueProcessorSlotStatistics()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="slotIndex">Индекс.</param>
        /// <param name="countAddedItems">Общее количество добавленных сообщений.</param>
        /// <param name="countRemovedItems">Общее количество исключённых сообщений.</param>
        /// <param name="countProcessingErrors">Общее количество ошибок обработки сообщений.</param>
        /// <param name="countProcessedItems">Общее количество обработанных сообщений.</param>
        /// <param name="itemProcessingTimeRemove">Время обработки сообщения в милисекундах - Исключено.</param>
        /// <param name="itemProcessingTimeRepeat">Время обработки сообщения в милисекундах - Повтор.</param>
        /// <param name="itemProcessingTimePoisoned">Время обработки сообщения в милисекундах - Карантин.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SlotsQueueProcessorSlotStatistics(
            byte slotIndex,
            long countAddedItems,
            long countRemovedItems,
            long countProcessingErrors,
            long countProcessedItems,
            TimeStatistics itemProcessingTimeRemove,
            TimeStatistics itemProcessingTimeRepeat,
            TimeStatistics itemProcessingTimePoisoned)
        {
            this.SlotIndex = slotIndex;
            this.CountAddedItems = countAddedItems;
            this.CountRemovedItems = countRemovedItems;
            this.CountProcessingErrors = countProcessingErrors;
            this.CountProcessedItems = countProcessedItems;
            this.ItemProcessingTimeRemove = itemProcessingTimeRemove;
            this.ItemProcessingTimeRepeat = itemProcessingTimeRepeat;
            this.ItemProcessingTimePoisoned = itemProcessingTimePoisoned;
        }

        /// <summary>
        /// Индекс.
        /// </summary>
        [Description("Индекс")]
        public byte SlotIndex { get; set; }

        /// <summary>
        /// Общее количество добавленных сообщений.
        /// </summary>
        [Description("Общее количество добавленных сообщений")]
        public long CountAddedItems { get; set; }

        /// <summary>
        /// Общее количество исключённых сообщений.
        /// </summary>
        [Description("Общее количество исключённых сообщений")]
        public long CountRemovedItems { get; set; }

        /// <summary>
        /// Общее количество ошибок обработки сообщений.
        /// </summary>
        [Description("Общее количество ошибок обработки сообщений")]
        public long CountProcessingErrors { get; set; }

        /// <summary>
        /// Общее количество обработанных сообщений.
        /// </summary>
        [Description("Общее количество обработанных сообщений")]
        public long CountProcessedItems { get; set; }

        /// <summary>
        /// Время обработки сообщения в милисекундах - Исключено.
        /// </summary>
        [Description("Время обработки сообщения - Исключено")]
        public TimeStatistics ItemProcessingTimeRemove { get; set; }

        /// <summary>
        /// Время обработки сообщения в милисекундах - Повтор.
        /// </summary>
        [Description("Время обработки сообщения - Повтор")]
        public TimeStatistics ItemProcessingTimeRepeat { get; set; }

        /// <summary>
        /// Время обработки сообщения в милисекундах - Карантин.
        /// </summary>
        [Description("Время обработки сообщения - Карантин")]
        public TimeStatistics ItemProcessingTimePoisoned { get; set; }

        /// <summary>
        /// Возвращает строку, которая представляет текущий объект.
        /// </summary>
        /// <returns>
        /// Строка, представляющая текущий объект.
        /// </returns>
        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "[{0} , {1} , {2} , {3} , {4} , {5} , {6} , {7}]",
                this.SlotIndex,
                this.CountAddedItems,
                this.CountRemovedItems,
                this.CountProcessingErrors,
                this.CountProcessedItems,
                this.ItemProcessingTimeRemove,
                this.ItemProcessingTimeRepeat,
                this.ItemProcessingTimePoisoned);
        }
    }
}
