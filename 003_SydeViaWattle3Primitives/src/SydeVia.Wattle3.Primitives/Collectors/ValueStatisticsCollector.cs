using System;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Коллектор для сбора статистики по величине <see langword="long"/>.<br/>
    /// Для сбора будет использоваться <see langword="long"/>
    /// Отдает значения <see cref="ValueStatistics"/>.
    /// </summary>
    public class ValueStatisticsCollector
    {
        /// <summary>
        /// Блок статистики.
        /// </summary>
        private class ValueStatisticsBlock
        {
            /// <summary>
            /// Следующий блок.
            /// </summary>
            public ValueStatisticsBlock? Next;

            /// <summary>
            /// Время начала сбора.
            /// </summary>
            public DateTime StartTime;

            /// <summary>
            /// Количество собранных значений.
            /// </summary>
            public long Count;

            /// <summary>
            /// Всего данных.
            /// </summary>
            public decimal? TotalValues;

            /// <summary>
            /// Максимальное значение.
            /// </summary>
            public long? MaxValue;

            /// <summary>
            /// Минимальное значение.
            /// </summary>
            public long? MinValue;
        }

        /// <summary>
        /// Объект для синхронизации доступа к данным.
        /// </summary>
        private readonly object m_lockObject;

        /// <summary>
        /// Длительность одного блока статистики.
        /// </summary>
        private readonly TimeSpan m_step;

        /// <summary>
        /// Начальный блок статистики.
        /// </summary>
        private ValueStatisticsBlock m_startBlock;

        /// <summary>
        /// Конечный блок статистики.
        /// </summary>
        private ValueStatisticsBlock m_endBlock;

        /// <summary>
        /// Количество блоков.
        /// </summary>
        private int m_countBlocks;

        /// <summary>
        /// Сбор статистики включен или нет.
        /// </summary>
        private bool m_enabled;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="step">
        /// Длительность одного блока статистики.
        /// </param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ValueStatisticsCollector(TimeSpan step)
            : base()
        {
            {
                if (step < TimeSpan.Zero)
                {
                    ThrowsHelper.ThrowArgumentOutOfRangeException(nameof(step));
                }

                m_lockObject = new object();
                m_step = step;
                m_enabled = step > TimeSpan.Zero;
                ResetStatistics();
            }
        }

        /// <summary>
        /// <c>true</c> - Сбор статистики включен и собираются значения для статистики.<br/>
        /// <c>false</c> - Статистика не собирается.
        /// </summary>
        public bool Enabled
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_enabled;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => m_enabled = value;
        }

        /// <summary>
        /// Количество блоков.
        /// </summary>
        public int CountBlocks
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => m_countBlocks;
        }

        /// <summary>
        /// Сбрасывает статистику. Удаляет все сохраненные значения, но не меняет включен сбор значений или нет.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ResetStatistics()
        {
            lock (m_lockObject)
            {
                m_startBlock = new ValueStatisticsBlock()
                {
                    Count = 0,
                    Next = null,
                    MaxValue = default(long?),
                    MinValue = default(long?),
                    StartTime = DateTime.Now,
                    TotalValues = default(decimal?),
                };
                m_endBlock = m_startBlock;
                m_countBlocks = 1;
            }
        }

        /// <summary>
        /// Добавляет значение в накопитель.
        /// </summary>
        /// <param name="value">Значение, которое надо добавить.</param>
        /// <returns>
        /// <c>true</c> - Значение добавлено.<br/>
        /// <c>false</c> - Значение не добавлено: сбор статистики выключен.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool AddValue(long value)
        {
            if (!m_enabled)
            {
                return false;
            }

            DateTime curTime = DateTime.Now;
            lock (m_lockObject)
            {
                if ((curTime - m_endBlock.StartTime) > m_step)
                {
                    // Создал новый блок.
                    ValueStatisticsBlock newendblock = new ValueStatisticsBlock()
                    {
                        Count = 1,
                        StartTime = curTime,
                        Next = null,
                        MaxValue = value,
                        MinValue = value,
                        TotalValues = value,
                    };

                    if (m_startBlock == m_endBlock)
                    {
                        // Старый блок - только первоначальный.
                        m_endBlock.Next = newendblock;
                        m_endBlock = newendblock;

                        m_countBlocks++;
                    }
                    else
                    {
                        // Старый блок не первоначальный.
                        m_endBlock.Next = newendblock;
                        m_endBlock = newendblock;
                        m_startBlock = m_startBlock.Next;
                    }

                    return true;
                }

                m_endBlock.Count++;

                if (m_endBlock.TotalValues != null)
                {
                    m_endBlock.TotalValues += value;
                }
                else
                {
                    m_endBlock.TotalValues = value;
                }

                {
                    // Корректировка максимального и минимального значений.
                    long? maxValue = m_endBlock.MaxValue;
                    if ((maxValue == null) || (maxValue < value))
                    {
                        m_endBlock.MaxValue = value;
                    }
                }
                {
                    long? minValue = m_endBlock.MinValue;
                    if ((minValue == null) || (minValue > value))
                    {
                        m_endBlock.MinValue = value;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Возвращает статистику с учетом всех сохраненных значений.
        /// </summary>
        /// <returns>
        /// Гарантировано всегда возвращается значение.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ValueStatistics GetStatistics()
        {
            long count;
            long? maxValue;
            long? minValue;
            decimal? totalValues;

            // Формируем данные.
            lock (m_lockObject)
            {
                count = m_startBlock.Count;
                maxValue = m_startBlock.MaxValue;
                minValue = m_startBlock.MinValue;
                totalValues = m_startBlock.TotalValues;
                for (ValueStatisticsBlock? block = m_startBlock.Next; block != null; block = block.Next)
                {
                    count += block.Count;
                    if (block.TotalValues != null)
                    {
                        if (totalValues != null)
                        {
                            totalValues += block.TotalValues;
                        }
                        else
                        {
                            totalValues = block.TotalValues;
                        }
                    }

                    if (block.MaxValue != null)
                    {
                        if (maxValue != null)
                        {
                            if (block.MaxValue > maxValue)
                            {
                                maxValue = block.MaxValue;
                            }
                        }
                        else
                        {
                            maxValue = block.MaxValue;
                        }
                    }

                    if (block.MinValue != null)
                    {
                        if (minValue != null)
                        {
                            if (minValue > block.MinValue)
                            {
                                minValue = block.MinValue;
                            }
                        }
                        else
                        {
                            minValue = block.MinValue;
                        }
                    }
                }
            }

            long? avgValue = totalValues != null ? (long)(totalValues.Value / count) : default(long?);
            return new ValueStatistics(m_enabled, count, avgValue, minValue, maxValue);
        }
    }
}
