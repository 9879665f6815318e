/*
 * Brings date values into a form that SQL Server datetime storage can hold, so a value written and
 * later read back compares equal to the one generated. Values outside the SqlDateTime range are
 * clamped to its bounds. Values inside it are rebuilt from their parts with milliseconds cut down
 * to a multiple of ten, which also drops any ticks below one millisecond. The nullable overloads
 * pass null through and send other values to the plain versions.
 */
using System;
using System.Data.SqlTypes;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.CodeGeneration.Generators
{
    public static class DbTypesCorrector
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime DateTime(DateTime value)
        {
            if (value < SqlDateTime.MinValue.Value)
            {
                return SqlDateTime.MinValue.Value;
            }
            else if (value > SqlDateTime.MaxValue.Value)
            {
                return SqlDateTime.MaxValue.Value;
            }
            else
            {
                // Example: 12:30:45.987 becomes 12:30:45.980. Kind is passed on, so a local or UTC
                // value keeps its kind.
                return new DateTime(value.Year,
                    value.Month,
                    value.Day,
                    value.Hour,
                    value.Minute,
                    value.Second,
                    10 * (value.Millisecond / 10), // SQL Server может округлить до такого значения.
                    value.Kind);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTimeOffset DateTimeOffset(DateTimeOffset value)
        {
            var date = value.DateTime;
            // The range test uses the clock time without its offset. A clamped result always gets
            // offset zero, whatever the input offset was.
            if (date < SqlDateTime.MinValue.Value)
            {
                return new DateTimeOffset(SqlDateTime.MinValue.Value, TimeSpan.Zero);
            }
            else if (date > SqlDateTime.MaxValue.Value)
            {
                return new DateTimeOffset(SqlDateTime.MaxValue.Value, TimeSpan.Zero);
            }
            
            // Only the hours and minutes of the offset are kept, so any seconds in it are dropped.
            var offset = new TimeSpan(
                value.Offset.Hours,
                value.Offset.Minutes,
                0);
            date = new DateTime(
                date.Year,
                date.Month,
                date.Day,
                date.Hour,
                date.Minute,
                date.Second,
                10 * (date.Millisecond / 10)); // SQL Server может округлить до такого значения.

            return new DateTimeOffset(date, offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTimeOffset? DateTimeOffset(DateTimeOffset? value)
        {
            return value.HasValue ? DateTimeOffset(value.Value) : null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime? DateTime(DateTime? value)
        {
            return value.HasValue ? DateTime(value.Value) : null;
        }
    }
}
