using System;
using System.Runtime.Serialization;

namespace SydeVia.Wattle3.Common.Exceptions
{
    /// <summary>
    /// Базовое исключение системы.
    /// </summary>
    [Serializable]
    public class WattleException
        : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the System.Exception class with a specified error message.
        /// </summary>
        /// <param name="message">The message that describes the error.</param>
        public WattleException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the System.Exception class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public WattleException(string message, Exception innerException)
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
        protected WattleException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
