/*
 * Marks fields and properties of an alternative key type with an ordering index, and builds from
 * them, by reflection, the ordered member types and a function that reads those members from a key
 * instance. GetDecode runs two independent scans of TAlternativeKey. Each scan takes properties
 * first and then fields, keeps the members carrying the attribute (inherited attributes included),
 * sorts them by Index and returns null when none are marked. Position i of the type array
 * therefore matches position i of the object[] the decoder produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.DomainObjects
{
    /// <summary>
    /// Аттрибут пометки индексов альтернативного ключа поиска.
    /// Для данного типа запрещены и игнорируются вложенные примитивы. Только конктретно свойства и поля заданного типа(<see cref="AlternativeKeyIndex"></see>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class AlternativeKeyIndex
        : Attribute
    {
        /// <summary>
        /// Default конструктор.
        /// </summary>
        /// <param name="index">Индекс (необходим чтобы контроллировать порядок аргуметов перебором свойств через reflection).</param>
        public AlternativeKeyIndex(int index)
        {
            // Any int is accepted. Nothing here rejects duplicate or negative indexes across the
            // members of one type.
            Index = index;
        }

        /// <summary>
        /// Индекс (необходим чтобы контроллировать порядок аргуметов перебором свойств через reflection).
        /// </summary>
        public int Index { get; }

        /// <summary>
        /// Кеш перечисление свойств и полей, помеченных AlternativeKeyIndex в порядке индексов.
        /// </summary>
        /// <typeparam name="TAlternativeKey">Тип альтернативного ключа.</typeparam>
        /// <returns>Кеш.</returns>
        public static (Type[], Func<TAlternativeKey, object[]>)? GetDecode<TAlternativeKey>()
        {
            // If the type scan finds no marked member, null is returned at once and the value scan
            // is never run.
            var typeArguments = GetTypeArguments<TAlternativeKey>();
            if (typeArguments == null)
            {
                return null;
            }

            // This builds the value readers with the same scan and the same stable OrderBy as the
            // types. Tied indexes keep their discovery order, properties before fields, so the two
            // arrays stay aligned.
            var decodeArguments = GetDecodeArguments<TAlternativeKey>();
            if (decodeArguments == null)
            {
                return null;
            }

            return (typeArguments, decodeArguments);
        }

        private static Type[] GetTypeArguments<TAlternativeKey>()
        {
            var type = typeof(TAlternativeKey);
            var values = new List<(int, Type)>();
            foreach (var property in type.GetObjectProperties())
            {
                if (property.IsDefined(typeof(AlternativeKeyIndex), true))
                {
                    var attribute = property.GetCustomAttribute<AlternativeKeyIndex>(true);
                    values.Add((attribute.Index, property.PropertyType));
                }
            }

            foreach (var field in type.GetObjectFields())
            {
                if (field.IsDefined(typeof(AlternativeKeyIndex), true))
                {
                    var attribute = field.GetCustomAttribute<AlternativeKeyIndex>(true);
                    values.Add((attribute.Index, field.FieldType));
                }
            }

            // Example: field Id of type int marked with index 1 and property Name of type string
            // marked with index 2 give [int, string], whatever order they were declared in.
            var result = values
                .OrderBy(item => item.Item1)
                .Select(item => item.Item2)
                .ToArray();
            // An empty result is turned into null so that callers can test for a missing key shape
            // with a single null check.
            if (result.Length == 0)
            {
                return null;
            }

            return result;
        }

        private static Func<TAlternativeKey, object[]> GetDecodeArguments<TAlternativeKey>()
        {
            var type = typeof(TAlternativeKey);
            var values = new List<(int, Func<TAlternativeKey, object>)>();

            foreach (var property in type.GetObjectProperties())
            {
                if (property.IsDefined(typeof(AlternativeKeyIndex), true))
                {
                    var attribute = property.GetCustomAttribute<AlternativeKeyIndex>(true);
                    // The lambda captures the foreach variable. Since C# 5 each iteration gets its
                    // own variable, so every reader reads its own member rather than the last one
                    // scanned.
                    values.Add((attribute.Index, alternativeKey => property.GetValue(alternativeKey)));
                }
            }

            foreach (var field in type.GetObjectFields())
            {
                if (field.IsDefined(typeof(AlternativeKeyIndex), true))
                {
                    var attribute = field.GetCustomAttribute<AlternativeKeyIndex>(true);
                    values.Add((attribute.Index, alternativeKey => field.GetValue(alternativeKey)));
                }
            }

            var result = values
                .OrderBy(item => item.Item1)
                .Select(item => item.Item2)
                .ToArray();
            if (result.Length == 0)
            {
                return null;
            }

            // Every call to the returned delegate allocates a new array, and value-type members
            // arrive boxed. For the example above, a key with Id 7 and Name "a" yields [7, "a"].
            return alternativeKey =>
            {
                var args = new object[result.Length];

                for (var i = 0; i < args.Length; i++)
                {
                    args[i] = result[i].Invoke(alternativeKey);
                }

                return args;
            };
        }
    }
}
