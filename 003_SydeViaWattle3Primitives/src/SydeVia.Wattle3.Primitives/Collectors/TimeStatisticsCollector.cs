using System;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Коллектор для сбора статистики по времени.<br/>
    /// Для сбора будет использоваться <see cref="TimeSpan"/>
    /// Отдает значения <see cref="TimeStatistics"/>.
    /// </summary>
    public class TimeStatisticsCollector
    {
        /// <summary>
        /// Блок статистики.
        /// </summary>
        private class TimeStatisticsBlock
        {
            /// <summary>
            /// Следующий блок.
            /// </summary>
            public TimeStatisticsBlock? Next;

            /// <summary>
            /// Время начала сбора.
            /// </summary>
            public DateTime StartTime;

            /// <summary>
            /// Количество собранных значений.
            /// </summary>
            public long Count;

            /// <summary>
            /// Сумма миллисекунд.
            /// </summary>
            public decimal? TotalMilliseconds;

            /// <summary>
            /// Максимальное значение.
            /// </summary>
            public TimeSpan? MaxTime;

            /// <summary>
            /// Минимальное значение.
            /// </summary>
            public TimeSpan? MinTime;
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
        private TimeStatisticsBlock m_startBlock;

        /// <summary>
        /// Конечный блок статистики.
        /// </summary>
        private TimeStatisticsBlock m_endBlock;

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
        public TimeStatisticsCollector(TimeSpan step)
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
                m_startBlock = new TimeStatisticsBlock()
                {
                    Count = 0,
                    Next = null,
                    MaxTime = default(TimeSpan?),
                    MinTime = default(TimeSpan?),
                    StartTime = DateTime.Now,
                    TotalMilliseconds = default(decimal?),
                };
                m_endBlock = m_startBlock;
                m_countBlocks = 1;
            }
        }

        /// <summary>
        /// Добавляет значение в накопитель.
        /// </summary>
        /// <param name="time">Значение, которое надо добавить.</param>
        /// <returns>
        /// <c>true</c> - Значение добавлено.<br/>
        /// <c>false</c> - Значение не добавлено: сбор статистики выключен или значение отрицательное.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool AddTime(TimeSpan time)
        {
            if (time < TimeSpan.Zero)
            {
                return false;
            }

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
                    TimeStatisticsBlock newendblock = new TimeStatisticsBlock()
                    {
                        Count = 1,
                        Next = null,
                        StartTime = curTime,
                        MaxTime = time,
                        MinTime = time,
                        TotalMilliseconds = (decimal)time.TotalMilliseconds,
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

                if (m_endBlock.TotalMilliseconds != null)
                {
                    m_endBlock.TotalMilliseconds += (decimal)time.TotalMilliseconds;
                }
                else
                {
                    m_endBlock.TotalMilliseconds = (decimal)time.TotalMilliseconds;
                }

                {
                    // Корректировка максимального и минимального значений.
                    TimeSpan? maxTime = m_endBlock.MaxTime;
                    if ((maxTime == null) || (maxTime < time))
                    {
                        m_endBlock.MaxTime = time;
                    }
                }
                {
                    TimeSpan? minTime = m_endBlock.MinTime;
                    if ((minTime == null) || (minTime > time))
                    {
                        m_endBlock.MinTime = time;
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
        public TimeStatistics GetStatistics()
        {
            long count;
            TimeSpan? maxTime;
            TimeSpan? minTime;
            decimal? totalMilliseconds;

            // Формируем данные.
            lock (m_lockObject)
            {
                count = m_startBlock.Count;
                maxTime = m_startBlock.MaxTime;
                minTime = m_startBlock.MinTime;
                totalMilliseconds = m_startBlock.TotalMilliseconds;
                for (TimeStatisticsBlock? block = m_startBlock.Next; block != null; block = block.Next)
                {
                    count += block.Count;
                    if (block.TotalMilliseconds != null)
                    {
                        if (totalMilliseconds != null)
                        {
                            totalMilliseconds += block.TotalMilliseconds;
                        }
                        else
                        {
                            totalMilliseconds = block.TotalMilliseconds;
                        }
                    }

                    if (block.MaxTime != null)
                    {
                        if (maxTime != null)
                        {
                            if (block.MaxTime > maxTime)
                            {
                                maxTime = block.MaxTime;
                            }
                        }
                        else
                        {
                            maxTime = block.MaxTime;
                        }
                    }

                    if (block.MinTime != null)
                    {
                        if (minTime != null)
                        {
                            if (minTime > block.MinTime)
                            {
                                minTime = block.MinTime;
                            }
                        }
                        else
                        {
                            minTime = block.MinTime;
                        }
                    }
                }
            }

            TimeSpan? avgTime = totalMilliseconds != null
                ? TimeSpan.FromMilliseconds((double)(totalMilliseconds.Value / count))
                : default(TimeSpan?);
            return new TimeStatistics(m_enabled, count, avgTime, minTime, maxTime);
        }
    }
}
