using System;
using System.Reflection;

namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Расширения для <see cref="Type"/>.
    /// </summary>
    public static class TypeExtensions
    {
        /// <summary>
        /// Флаги по умолчанию: открытые члены экземпляра, включая унаследованные.
        /// </summary>
        private const BindingFlags DefaultBindingFlags = BindingFlags.Public | BindingFlags.Instance;

        /// <summary>
        /// Открытые свойства экземпляра.
        /// </summary>
        public static PropertyInfo[] GetObjectProperties(this Type type)
        {
            return type.GetObjectProperties(DefaultBindingFlags);
        }

        /// <summary>
        /// Свойства с заданными флагами.
        /// </summary>
        public static PropertyInfo[] GetObjectProperties(this Type type, BindingFlags bindingFlags)
        {
            if (type == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(type));
            }

            return type.GetProperties(bindingFlags);
        }

        /// <summary>
        /// Открытые поля экземпляра.
        /// </summary>
        public static FieldInfo[] GetObjectFields(this Type type)
        {
            if (type == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(type));
            }

            return type.GetFields(DefaultBindingFlags);
        }
    }
}
