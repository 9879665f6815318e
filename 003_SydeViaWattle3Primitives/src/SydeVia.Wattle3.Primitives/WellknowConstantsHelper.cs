/*
 * Builds lookup tables from a type's public static fields, mapping each field's value to text
 * taken from an attribute on that field: the Description of DescriptionAttribute for display
 * names, the Remark of RemarkAttribute for remarks. Each attribute has three overloads: one that
 * returns a new Dictionary, one that hands that result out as a read-only view, and one that fills
 * a caller-supplied dictionary and does the reflection work the other two delegate to. Fields
 * without the attribute are skipped. A value already present in the target is passed to
 * ThrowsHelper before Add is reached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Получение значений константных полей.
    /// </summary>
    public static class WellknowConstantsHelper
    {
        /// <summary>
        /// Собирает все значения полей, что очеркнуты аттрибутом <see cref="DescriptionAttribute"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Dictionary<TValue, string> CollectDisplayNames<TValue>(Type type)
        {
            // The null check runs here before the dictionary is allocated; the filling overload
            // checks again, so a null type is caught on both paths.
            if (type == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(type));
            }

            Dictionary<TValue, string> displayNames = new Dictionary<TValue, string>();
            CollectDisplayNames(displayNames, type);
            return displayNames;
        }

        /// <summary>
        /// Собирает все значения полей, что очеркнуты аттрибутом <see cref="DescriptionAttribute"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CollectDisplayNames<TValue>(out IReadOnlyDictionary<TValue, string> displayNames, Type type)
        {
            // The out parameter gets the concrete Dictionary typed as IReadOnlyDictionary, a
            // read-only view of that same instance.
            displayNames = CollectDisplayNames<TValue>(type);
        }

        /// <summary>
        /// Собирает все значения полей, что очеркнуты аттрибутом <see cref="DescriptionAttribute"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CollectDisplayNames<TValue>(IDictionary<TValue, string> displayNames, Type type)
        {
            if (displayNames == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(displayNames));
                return;
            }

            if (type == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(type));
                return;
            }

            // FlattenHierarchy adds public static fields declared on base types, so constants
            // inherited from a parent class land in the same dictionary; const fields are static
            // and are included.
            FieldInfo[] fieldInfos = type
                .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                if (fieldInfo.IsDefined(typeof(DescriptionAttribute)))
                {
                    // GetValue(null) reads a static field with no instance; the cast unboxes, so a
                    // field whose type differs from TValue, such as an int field read with TValue
                    // long, fails with InvalidCastException.
                    TValue key = (TValue)fieldInfo.GetValue(null);
                    // Entries already in a caller-supplied dictionary count as well; with marked
                    // fields A = 1 and B = 1, whichever comes second reaches the helper, and the
                    // message names the key, the type and that field.
                    if (displayNames.ContainsKey(key))
                    {
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Такое значение уже существует '{key}' ({type.AssemblyQualifiedName}) [{fieldInfo.Name}].");
                    }

                    // The attribute is fetched again to read its text: [Description("One")] const
                    // int A = 1 yields the entry 1 -> "One".
                    DescriptionAttribute descriptionAttribute = fieldInfo.GetCustomAttribute<DescriptionAttribute>();
                    displayNames.Add(key, descriptionAttribute.Description);
                }
            }
        }

        /// <summary>
        /// Собирает все значения полей, что очеркнуты аттрибутом <see cref="RemarkAttribute"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Dictionary<TValue, string> CollectRemarks<TValue>(Type type)
        {
            // Mirrors the display-name overload, checking the type before allocating the
            // dictionary.
            if (type == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(type));
            }

            Dictionary<TValue, string> remarks = new Dictionary<TValue, string>();
            CollectRemarks(remarks, type);
            return remarks;
        }

        /// <summary>
        /// Собирает все значения полей, что очеркнуты аттрибутом <see cref="RemarkAttribute"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CollectRemarks<TValue>(out IReadOnlyDictionary<TValue, string> displayNames, Type type)
        {
            displayNames = CollectRemarks<TValue>(type);
        }

        /// <summary>
        /// Собирает все значения полей, что очеркнуты аттрибутом <see cref="RemarkAttribute"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CollectRemarks<TValue>(IDictionary<TValue, string> displayNames, Type type)
        {
            if (displayNames == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(displayNames));
                return;
            }

            if (type == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(type));
                return;
            }

            // Same scan as the display-name path, with RemarkAttribute as the marker.
            FieldInfo[] fieldInfos = type
                .GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            foreach (FieldInfo fieldInfo in fieldInfos)
            {
                if (fieldInfo.IsDefined(typeof(RemarkAttribute)))
                {
                    TValue key = (TValue)fieldInfo.GetValue(null);
                    if (displayNames.ContainsKey(key))
                    {
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Такое значение уже существует '{key}' ({type.AssemblyQualifiedName}) [{fieldInfo.Name}].");
                    }

                    // The parameter named displayNames receives remark text here, not display
                    // names.
                    RemarkAttribute remarkAttribute = fieldInfo.GetCustomAttribute<RemarkAttribute>();
                    displayNames.Add(key, remarkAttribute.Remark);
                }
            }
        }
    }
}
