/*
 * Holds one snapshot of collected long values; ValueStatisticsCollector.GetStatistics fills it
 * with the enabled flag, the count over its retained blocks, the average truncated toward zero to
 * a long, and the minimum and maximum, where average, minimum and maximum stay null while no value
 * has been kept.
 */
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Статистика по значению типа <see langword="long"/>.
    /// </summary>
    public sealed class ValueStatistics
    {
        /// <summary>
        /// Сбор статистики разрешен.
        /// </summary>
        [Description("Сбор статистики разрешен")]
        public bool Enabled;

        /// <summary>
        /// Количество.
        /// </summary>
        [Description("Количество")]
        public long Count;

        /// <summary>
        /// Среднее значение.
        /// </summary>
        [Description("Среднее значение")]
        public long? AvgValue;

        /// <summary>
        /// Минимальное значение.
        /// </summary>
        [Description("Минимальное значение")]
        public long? MinValue;

        /// <summary>
        /// Максимальное значение.
        /// </summary>
        [Description("Максимальное значение")]
        public long? MaxValue;

        /// <summary>
        /// Конструктор.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ValueStatistics()
            : base()
        {
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ValueStatistics(bool enabled, long count, long? avgValue, long? minValue, long? maxValue)
            : base()
        {
            // Each argument is copied into its field without checks, so a zero count with null
            // average, minimum and maximum is a valid snapshot.
            Count = count;
            AvgValue = avgValue;
            MinValue = minValue;
            MaxValue = maxValue;
            Enabled = enabled;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override string ToString()
        {
            // Invariant culture keeps the text the same under any thread culture; a null field
            // prints as empty, so Enabled true, 3, 5, 2, 9 gives "[True , 3 , 5 , 2 , 9]".
            return string.Format(
                CultureInfo.InvariantCulture,
                "[{0} , {1} , {2} , {3} , {4}]",
                Enabled,
                Count,
                AvgValue,
                MinValue,
                MaxValue);
        }
    }
}
