/*
 * Static methods that each throw one standard argument or state exception and never return. The
 * DoesNotReturn attribute tells nullable flow analysis that code after a call is unreachable, so a
 * caller that throws on null, as the XML readers do, can use the value afterwards without
 * warnings.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Генерация исключений.
    /// </summary>
    public static class ThrowsHelper
    {
        /// <summary>
        /// Генерирует <see cref="ArgumentNullException"/>.
        /// </summary>
        [DoesNotReturn]
        public static void ThrowArgumentNullException(string paramName)
        {
            throw new ArgumentNullException(paramName);
        }

        /// <summary>
        /// Генерирует <see cref="InvalidOperationException"/>.
        /// </summary>
        [DoesNotReturn]
        public static void ThrowInvalidOperationException(string message)
        {
            throw new InvalidOperationException(message);
        }

        /// <summary>
        /// Генерирует <see cref="ArgumentOutOfRangeException"/>.
        /// </summary>
        [DoesNotReturn]
        public static void ThrowArgumentOutOfRangeException(string paramName)
        {
            throw new ArgumentOutOfRangeException(paramName);
        }

        /// <summary>
        /// Генерирует <see cref="ArgumentOutOfRangeException"/>.
        /// </summary>
        [DoesNotReturn]
        public static void ThrowArgumentOutOfRangeException(string paramName, object actualValue, string message)
        {
            // The offending value and the message are passed through, so the exception text shows
            // the parameter name and the actual value together.
            throw new ArgumentOutOfRangeException(paramName, actualValue, message);
        }
    }
}
