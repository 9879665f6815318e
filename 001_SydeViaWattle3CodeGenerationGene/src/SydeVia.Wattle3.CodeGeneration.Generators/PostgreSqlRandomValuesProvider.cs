/*
 * Produces random sample values for a column, chosen by the CLR type asked for and adjusted by the
 * PostgreSQL column type. The type is tested against a fixed chain of checks in order; the first
 * match returns, and an unmatched type ends in InvalidOperationException. For nullable and
 * reference types, isNull lets null come out about half the time rather than forcing it. size
 * bounds the length of strings and byte arrays. Date values pass through DbTypesCorrector before
 * they are returned, and every random number comes from one Random instance per thread.
 */
using System;
using System.Threading;
using NpgsqlTypes;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SydeVia.Wattle3.CodeGeneration.Generators
{
    public static class PostgreSqlRandomValuesProvider
    {
        /// <summary>
        /// Random is not safe to share across threads, so each thread gets its own instance,
        /// created on that thread's first use of Value. The seed is the hash of a fresh GUID, so
        /// threads started at the same moment do not get the same sequence.
        /// </summary>
        public static readonly ThreadLocal<Random> Random =
            new ThreadLocal<Random>(() => new Random(Guid.NewGuid().GetHashCode()));

        /// <summary>
        /// Returns a boxed value of the requested type, or null. dbType changes the result only for
        /// Money, Json, Jsonb and Date; for every other column type it is ignored.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static object GetRandomValue(NpgsqlDbType dbType,
            Type type,
            Boolean isNull = false,
            Int32? size = null)
        {
            if (typeof(Byte) == type)
            {
                // Next(1, 100) yields 1 to 99, so this byte is never zero.
                return (Byte)Random.Value.Next(1, 100);
            }
            else if (typeof(Byte?) == type)
            {
                if (isNull)
                {
                    // isNull allows null but does not require it. An even draw yields a value and
                    // an odd draw yields null, so each is about equally likely. The same pattern
                    // repeats in the nullable branches below.
                    return Random.Value.Next() % 2 != 1 ? (Byte)Random.Value.Next(1, 100) : (Byte?)null;
                }
                else
                {
                    // Here the full Next() range is cast down, so the result keeps the low eight
                    // bits and can be any value from 0 to 255.
                    return (Byte)Random.Value.Next();
                }
            }

            if (typeof(SByte) == type)
            {
                // In an unchecked context, narrowing casts here and below keep the low bits of the
                // non-negative draw, so signed results can be negative. For example, a draw of 200
                // cast to SByte gives -56.
                return (SByte)Random.Value.Next();
            }
            else if (typeof(SByte?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? (SByte)Random.Value.Next() : (SByte?)null;
                }
                else
                {
                    return (SByte)Random.Value.Next();
                }
            }

            if (typeof(Int16) == type)
            {
                return (Int16)Random.Value.Next();
            }
            else if (typeof(Int16?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? (Int16)Random.Value.Next() : (Int16?)null;
                }
                else
                {
                    return (Int16)Random.Value.Next();
                }
            }

            if (typeof(UInt16) == type)
            {
                return (UInt16)Random.Value.Next();
            }
            else if (typeof(UInt16?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? (UInt16)Random.Value.Next() : (UInt16?)null;
                }
                else
                {
                    return (UInt16)Random.Value.Next();
                }
            }

            if (typeof(Int32) == type)
            {
                // Next() yields 0 to Int32.MaxValue − 1, so Int32 values are never negative.
                return Random.Value.Next();
            }
            else if (typeof(Int32?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? Random.Value.Next() : (Int32?)null;
                }
                else
                {
                    return Random.Value.Next();
                }
            }

            if (typeof(UInt32) == type)
            {
                return (UInt32)Random.Value.Next();
            }
            else if (typeof(UInt32?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? (UInt32)Random.Value.Next() : (UInt32?)null;
                }
                else
                {
                    return (UInt32)Random.Value.Next();
                }
            }

            if (typeof(Int64) == type)
            {
                // Two draws are joined: the first fills the low 32 bits and the second is shifted
                // into the high 32 bits. Next() never sets its sign bit, so bit 63 stays clear and
                // the Int64 result is never negative.
                return (Int64)((UInt32)Random.Value.Next() | ((UInt64)Random.Value.Next() << 32));
            }
            else if (typeof(Int64?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? (Int64)((UInt32)Random.Value.Next() | ((UInt64)Random.Value.Next() << 32)) : (Int64?)null;
                }
                else
                {
                    return (Int64)((UInt32)Random.Value.Next() | ((UInt64)Random.Value.Next() << 32));
                }
            }

            if (typeof(UInt64) == type)
            {
                // The same two-draw construction without the final cast, so UInt64 values stay
                // below 2^63.
                return (UInt32)Random.Value.Next() | ((UInt64)Random.Value.Next() << 32);
            }
            else if (typeof(UInt64?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? (UInt32)Random.Value.Next() | ((UInt64)Random.Value.Next() << 32) : (UInt64?)null;
                }
                else
                {
                    return (UInt32)Random.Value.Next() | ((UInt64)Random.Value.Next() << 32);
                }
            }

            if (typeof(Single) == type)
            {
                // Whole numbers from -10,000,000 to 9,999,999, converted to floating point. No
                // fractional part is ever produced, and Single holds every number in this range
                // exactly.
                return (Single)Random.Value.Next(-10000000, 10000000);
            }
            else if (typeof(Single?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? (Single)Random.Value.Next(-10000000, 10000000) : (Single?)null;
                }
                else
                {
                    return (Single)Random.Value.Next(-10000000, 10000000);
                }
            }

            if (typeof(Double) == type)
            {
                return (Double)Random.Value.Next(-10000000, 10000000);
            }
            else if (typeof(Double?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? (Double)Random.Value.Next(-10000000, 10000000) : (Double?)null;
                }
                else
                {
                    return (Double)Random.Value.Next(-10000000, 10000000);
                }
            }

            if (typeof(Decimal) == type)
            {
                // A plain decimal is a whole number from 0 to Int32.MaxValue − 1.
                var value = (Decimal)Random.Value.Next();
                if (dbType == NpgsqlDbType.Money)
                {
                    // For Money, the value is 922337203685477 minus a draw of up to Int32.MaxValue
                    // − 1. It therefore stays positive and never exceeds that constant.
                    value = 922337203685477 - (Decimal)(UInt32)Random.Value.Next();
                }

                return value;
            }
            else if (typeof(Decimal?) == type)
            {
                var value = (Decimal)Random.Value.Next();
                if (dbType == NpgsqlDbType.Money)
                {
                    value = 922337203685477 - (Decimal)(UInt32)Random.Value.Next();
                }
                // The value is drawn before the null coin flip, so the random sequence advances
                // the same way whether or not null is returned.
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? value : (Decimal?)null;
                }
                else
                {
                    return value;
                }
            }

            if (typeof(char) == type)
            {
                // Character codes 1 to 99, so the char is never the NUL character.
                return (Char)Random.Value.Next(1, 100);
            }
            else if (typeof(char?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? (Char)Random.Value.Next(1, 100) : (Char?)null;
                }
                else
                {
                    return (Char)Random.Value.Next(1, 100);
                }
            }

            if (typeof(Boolean) == type)
            {
                // A parity test on the draw gives true or false with about equal odds.
                return Random.Value.Next() % 2 == 1;
            }
            else if (typeof(Boolean?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ?  Random.Value.Next() % 2 == 1 : (Boolean?)null;
                }
                else
                {
                    return Random.Value.Next() % 2 == 1;
                }
            }
            
            if (typeof(String) == type)
            {
                // Json and Jsonb columns both get the same indented JSON text of a small object
                // with one Text property, whatever size says. Null is possible only when isNull is
                // set.
                if (dbType == NpgsqlDbType.Json)
                {
                    if (isNull && Random.Value.Next() % 2 == 1)
                    {
                        return null;
                    }

                    return JsonConvert.SerializeObject(
                        new JsonStub
                        {
                            Text = "Тест",
                        },
                        Formatting.Indented, new StringEnumConverter());
                }
                else if (dbType == NpgsqlDbType.Jsonb)
                {
                    if (isNull && Random.Value.Next() % 2 == 1)
                    {
                        return null;
                    }

                    return JsonConvert.SerializeObject(
                        new JsonStub
                        {
                            Text = "Тест",
                        },
                        Formatting.Indented, new StringEnumConverter());
                }

                // Other text columns: when isNull is set, an odd draw gives null; otherwise the
                // text is built from GUID strings.
                if (isNull && Random.Value.Next() % 2 == 1)
                {
                    return null;
                }

                // Each GUID string is 36 characters, so text grows in steps of 36 and is then cut
                // to size. Size 50 gives 72 characters cut to 50, and size 0 gives an empty
                // string. A negative size makes Substring throw ArgumentOutOfRangeException.
                if (size.HasValue)
                {
                    var text = Guid.NewGuid().ToString();
                    while (text.Length < size.Value)
                    {
                        text += Guid.NewGuid().ToString();
                    }
                    if (text.Length > size.Value)
                    {
                        text = text.Substring(0, size.Value);
                    }
                    return text;
                }

                // Without size, the result is a single 36-character GUID string.
                return Guid.NewGuid().ToString();
            }
            
            if (typeof(Byte[]) == type)
            {
                if (isNull && Random.Value.Next() % 2 == 1)
                {
                    return null;
                }

                // The array length is exactly size and every byte is random. A negative size makes
                // the array allocation throw OverflowException.
                if (size.HasValue)
                {
                    var bytes = new Byte[size.Value];
                    Random.Value.NextBytes(bytes);
                    return bytes;
                }

                {
                    // Without size, the result is 100 random bytes.
                    var bytes = new Byte[100];
                    Random.Value.NextBytes(bytes);
                    return bytes;
                }
            }

            if (typeof(TimeSpan) == type)
            {
                // Milliseconds from 1 to 86,399,999, so the span is positive and shorter than one
                // day.
                return TimeSpan.FromMilliseconds(Random.Value.Next(1, (Int32) TimeSpan.FromDays(1).TotalMilliseconds));
            }
            else if (typeof(TimeSpan?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? (TimeSpan?)TimeSpan.FromMilliseconds(Random.Value.Next(1, (Int32)TimeSpan.FromDays(1).TotalMilliseconds)) : null;
                }
                else
                {
                    return TimeSpan.FromMilliseconds(Random.Value.Next(1, (Int32)TimeSpan.FromDays(1).TotalMilliseconds));
                }
            }

            if (typeof(DateTime) == type)
            {
                // Current local time plus up to Int32.MaxValue − 1 milliseconds, which reaches
                // about 24.8 days ahead.
                var value = DateTime.Now.AddMilliseconds(Random.Value.Next());
                if (dbType == NpgsqlDbType.Date)
                {
                    // Date columns keep only the calendar day, at midnight.
                    value = new DateTime(value.Year, value.Month, value.Day);
                }
                // The correction runs after truncation, so the range clamp and millisecond
                // rounding apply to the final value.
                return DbTypesCorrector.DateTime(value);
            }
            else if (typeof(DateTime?) == type)
            {
                var value = DateTime.Now.AddMilliseconds(Random.Value.Next());
                if (dbType == NpgsqlDbType.Date)
                {
                    value = new DateTime(value.Year, value.Month, value.Day);
                }
                value = DbTypesCorrector.DateTime(value);
                
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? value : (DateTime?)null;
                }
                else
                {
                    return value;
                }
            }

            if (typeof(DateTimeOffset) == type)
            {
                // Same rule of up to about 24.8 days ahead of now. DbTypesCorrector.DateTimeOffset
                // also drops any seconds from the offset.
                return DbTypesCorrector.DateTimeOffset(DateTimeOffset.Now.AddMilliseconds(Random.Value.Next()));
            }
            if (typeof(DateTimeOffset?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? DbTypesCorrector.DateTimeOffset(DateTimeOffset.Now.AddMilliseconds(Random.Value.Next())) : (DateTimeOffset?)null;
                }
                else
                {
                    return DbTypesCorrector.DateTimeOffset(DateTimeOffset.Now.AddMilliseconds(Random.Value.Next()));
                }
            }

            if (typeof(Guid) == type)
            {
                return Guid.NewGuid();
            }
            else if (typeof(Guid?) == type)
            {
                if (isNull)
                {
                    return Random.Value.Next() % 2 != 1 ? Guid.NewGuid() : (Guid?)null;
                }
                else
                {
                    return Guid.NewGuid();
                }
            }

            // Reached for any type not matched above, such as enums or arrays other than Byte[].
            throw new InvalidOperationException($"Тип '{type.AssemblyQualifiedName}' не поддерживается.");
        }

        /// <summary>
        /// Typed wrapper that unboxes the result to T. For a nullable T, a null result becomes an
        /// empty value.
        /// </summary>
        public static T GetRandomValue<T>(NpgsqlDbType dbType,
            Boolean isNull = false,
            Int32? size = null)
        {
            return (T) GetRandomValue(dbType, typeof(T), isNull: isNull, size: size);
        }

        /// <summary>
        /// Serialized by its single public field, so the JSON text holds one "Text" property.
        /// </summary>
        private class JsonStub
        {
            public string Text;
        }
    }
}
