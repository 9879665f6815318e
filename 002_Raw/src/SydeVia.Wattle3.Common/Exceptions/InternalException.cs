using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SydeVia.Wattle3.Common.Exceptions
{
    /// <summary>
    /// Внутреннее исключение.
    /// </summary>
    /// <remarks>Запрещено сериализовать и передавать в WCF.</remarks>
    [Serializable]
    public class InternalException
        : WattleException
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public InternalException(string message)
            : base(message)
        {
        }

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public InternalException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Initializes a new instance of the System.Runtime.Serialization.SerializationInfo class with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="info"/> parameter is <see langword= "null"/>.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is <see langword= "null"/> or <see cref="SerializationInfo.ObjectType"/> returns 0 (zero).</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected InternalException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Бросить <see cref="InternalException"/>.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Throw(string message)
        {
            throw new InternalException(message);
        }

        /// <summary>
        /// Бросить <see cref="InternalException"/>.
        /// </summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Throw(string message, Exception innerException)
        {
            throw new InternalException(message, innerException);
        }
    }
}
