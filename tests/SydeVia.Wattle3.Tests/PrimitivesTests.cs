/*
 * Checks the statistics collectors, the slot statistics text and the constants helper. Time and
 * value collectors are built with a window length, take samples while enabled and report count,
 * average, minimum and maximum. The tests also show which samples and windows are refused. The
 * constants helper reads Description and Remark attributes from constant fields into dictionaries
 * keyed by the constant's value.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SydeVia.Wattle3.Common.Exceptions;
using SydeVia.Wattle3.Common.Interfaces;
using SydeVia.Wattle3.Primitives;
using Xunit;

namespace SydeVia.Wattle3.Tests
{
    public class PrimitivesTests
    {
        [Fact]
        public void TimeStatisticsCollectorGivesCountAverageMinMax()
        {
            var collector = new TimeStatisticsCollector(TimeSpan.FromMinutes(1));
            // AddTime reports whether the sample was taken.
            Assert.True(collector.AddTime(TimeSpan.FromMilliseconds(10)));
            Assert.True(collector.AddTime(TimeSpan.FromMilliseconds(50)));
            Assert.True(collector.AddTime(TimeSpan.FromMilliseconds(30)));
            // A negative duration is refused and leaves the statistics untouched, as the count of
            // 3 below shows.
            Assert.False(collector.AddTime(TimeSpan.FromMilliseconds(-1)));

            TimeStatistics statistics = collector.GetStatistics();
            Assert.Equal(3, statistics.Count);
            // The average of 10, 50 and 30 ms is 90 / 3 = 30 ms.
            Assert.Equal(TimeSpan.FromMilliseconds(30), statistics.AvgTime);
            Assert.Equal(TimeSpan.FromMilliseconds(10), statistics.MinTime);
            Assert.Equal(TimeSpan.FromMilliseconds(50), statistics.MaxTime);

            collector.Enabled = false;
            Assert.False(collector.AddTime(TimeSpan.FromMilliseconds(5)));
            // A collector built with a zero window refuses samples.
            Assert.False(new TimeStatisticsCollector(TimeSpan.Zero).AddTime(TimeSpan.FromMilliseconds(5)));

            // The third statistics is read after Enabled became false: its text starts with False
            // but keeps the count and times gathered before.
            var slot = new SlotsQueueProcessorSlotStatistics(1, 2, 3, 4, 5, statistics, new TimeStatistics(), collector.GetStatistics());
            // An empty TimeStatistics prints False, 0 and three empty times, so its times stay
            // unset when nothing was collected.
            Assert.Equal(
                "[1 , 2 , 3 , 4 , 5 , [True , 3 , 00:00:00.0300000 , 00:00:00.0100000 , 00:00:00.0500000] , [False , 0 ,  ,  , ] , [False , 3 , 00:00:00.0300000 , 00:00:00.0100000 , 00:00:00.0500000]]",
                slot.ToString());
        }

        [Fact]
        public void ValueStatisticsCollectorGivesCountAverageMinMax()
        {
            var collector = new ValueStatisticsCollector(TimeSpan.FromMinutes(1));
            Assert.True(collector.AddValue(4));
            Assert.True(collector.AddValue(8));
            ValueStatistics statistics = collector.GetStatistics();
            // The average of 4 and 8 is 6; the text order is enabled, count, average, minimum,
            // maximum.
            Assert.Equal("[True , 2 , 6 , 4 , 8]", statistics.ToString());

            // A negative window is refused at construction.
            Assert.Throws<ArgumentOutOfRangeException>(() => new ValueStatisticsCollector(TimeSpan.FromSeconds(-1)));
            collector.Enabled = false;
            Assert.False(collector.AddValue(1));
        }

        [Fact]
        public void ConstantsHelperCollectsDisplayNamesAndRemarks()
        {
            Dictionary<int, string> names = WellknowConstantsHelper.CollectDisplayNames<int>(typeof(CommonWorkflowExceptionErrorSeverities));
            Dictionary<int, string> remarks = WellknowConstantsHelper.CollectRemarks<int>(typeof(CommonWorkflowExceptionErrorSeverities));
            Assert.Equal(2, names.Count);
            // The collected names and remarks must agree with the type's own DisplayNames table
            // and GetRemark.
            Assert.Equal(CommonWorkflowExceptionErrorSeverities.DisplayNames[-201], names[-201]);
            Assert.Equal(CommonWorkflowExceptionErrorSeverities.GetRemark(-202), remarks[-202]);
            Assert.False(string.IsNullOrEmpty(remarks[-201]));

            // Both collectors refuse DuplicateConstants because A and B share the value 1, which
            // would be the same dictionary key.
            Assert.Throws<InvalidOperationException>(() => WellknowConstantsHelper.CollectDisplayNames<int>(typeof(DuplicateConstants)));
            Assert.Throws<InvalidOperationException>(() => WellknowConstantsHelper.CollectRemarks<int>(typeof(DuplicateConstants)));
        }

        private static class DuplicateConstants
        {
            [Description("A")]
            [Remark("A")]
            public const int A = 1;

            [Description("B")]
            [Remark("B")]
            public const int B = 1;
        }
    }
}
