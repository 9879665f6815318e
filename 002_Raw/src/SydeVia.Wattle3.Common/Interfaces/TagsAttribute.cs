/*
 * Collects tag names from one or more strings. Each string is split on semicolons, and every piece
 * is upper-cased and trimmed of surrounding whitespace.
 */
namespace SydeVia.Wattle3.Common.Interfaces
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Атрибут тегов для отображения.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class TagsAttribute : Attribute
    {
        /// <summary>
        /// Символ разделения.
        /// </summary>
        public const char SplitSymbol = ';';
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="names">Имена.</param>
        public TagsAttribute(params string[] names)
        {
            if (names == null)
            {
                throw new ArgumentNullException(nameof(names));
            }

            this.Names = new HashSet<string>();
            // Each argument may hold several tags. For example, ("a; b", "B") yields the set {A,
            // B}, because the HashSet drops the duplicate.
            foreach (var itemArray in names)
            {
                var splited = itemArray.Split(new[] { SplitSymbol });
                foreach (var item in splited)
                {
                    var itemUp = item.ToUpper().Trim();
                    this.Names.Add(itemUp);
                }
            }

            // Split always returns at least one piece, so the count is zero only when the names
            // array itself is empty.
            if (this.Names.Count == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(names), names, "Нет ни одного тега.");
            }
        }

        /// <summary>
        /// Имена тегов.
        /// </summary>
        public HashSet<string> Names { get; }
    }
}
