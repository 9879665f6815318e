/*
 * Holds a snapshot of time measurements as public fields: whether collection is enabled, a sample
 * count, and nullable average, minimum and maximum durations. The full constructor copies its
 * arguments in, and ToString prints the five values in a fixed bracketed form.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Статистика по времени (<see cref="TimeSpan"/>).
    /// </summary>
    public sealed class TimeStatistics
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
        /// Среднее время.
        /// </summary>
        [Description("Среднее время")]
        public TimeSpan? AvgTime;

        /// <summary>
        /// Минимальное время.
        /// </summary>
        [Description("Минимальное время")]
        public TimeSpan? MinTime;

        /// <summary>
        /// Максимальное время.
        /// </summary>
        [Description("Максимальное время")]
        public TimeSpan? MaxTime;

        /// <summary>
        /// Конструктор.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TimeStatistics()
            : base()
        {
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TimeStatistics(bool enabled, long count, TimeSpan? avgTime, TimeSpan? minTime, TimeSpan? maxTime)
            : base()
        {
            // Values are stored exactly as passed, with no check against each other, so a minimum
            // above the maximum or a negative count is kept.
            Count = count;
            AvgTime = avgTime;
            MinTime = minTime;
            MaxTime = maxTime;
            Enabled = enabled;
        }

        /// <summary>
        /// <inheritdoc/>
        /// </summary>
        public override string ToString()
        {
            // Invariant culture keeps the output the same on every machine, and a null time prints
            // as nothing: Enabled true, Count 3, AvgTime 30 ms and no min or max gives [True , 3 ,
            // 00:00:00.0300000 ,  , ].
            return string.Format(
                CultureInfo.InvariantCulture,
                "[{0} , {1} , {2} , {3} , {4}]",
                Enabled,
                Count,
                AvgTime,
                MinTime,
                MaxTime);
        }
    }
}
