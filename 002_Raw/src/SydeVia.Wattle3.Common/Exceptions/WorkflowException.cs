using System;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;

namespace SydeVia.Wattle3.Common.Exceptions
{
    /// <summary>
    /// Базовое исключение поведения доменных объектов.
    /// </summary>
    [Serializable]
    public class WorkflowException
        : WattleException
    {
        private const string KeyDetails = nameof(Details);
        private const string KeyCode = nameof(Code);
        private const string KeySeverity = nameof(Severity);

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="message">Сообщение.</param>
        /// <param name="code">Код ошибки.</param>
        /// <param name="severity">Уровень серьезности ошибки.</param>
        /// <param name="details">Детали ошибки.</param>
        public WorkflowException(string message, int code, int severity, string details)
            : base(message)
        {
            Code = code;
            Severity = severity;
            Details = details ?? throw new ArgumentNullException(nameof(details));
        }

        /// <summary>
        /// Initializes a new instance of the System.Runtime.Serialization.SerializationInfo class with serialized data.
        /// </summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        /// <exception cref="System.ArgumentNullException">The <paramref name="info"/> parameter is <see langword= "null"/>.</exception>
        /// <exception cref="System.Runtime.Serialization.SerializationException">The class name is <see langword= "null"/> or <see cref="SerializationInfo.ObjectType"/> returns 0 (zero).</exception>
        protected WorkflowException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            Details = info.GetString(KeyDetails);
            Code = info.GetInt32(KeyCode);
            Severity = info.GetInt32(KeySeverity);
        }

        /// <summary>
        /// Детали ошибки.
        /// </summary>
        public string Details { get; }

        /// <summary>
        /// Код ошибки.
        /// </summary>
        public int Code { get; }

        /// <summary>
        /// Уровень серьезности ошибки.
        /// </summary>
        public int Severity { get; }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Message - [" + Message + "]");
            sb.AppendLine($"Code - [{Code}]");
            sb.AppendLine($"Severity - [{Severity}]");
            sb.AppendLine("Details - [" + Details + "]");

            if (Data.Count > 0)
            {
                foreach (System.Collections.DictionaryEntry iterator in Data)
                {
                    sb.AppendLine($"[{iterator.Key}] - [{iterator.Value}]");
                }
            }

            sb.AppendLine(base.ToString());
            return sb.ToString();
        }

        /// <inheritdoc/>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue(KeyDetails, Details);
            info.AddValue(KeyCode, Code);
            info.AddValue(KeySeverity, Severity);
            base.GetObjectData(info, context);
        }

        /// <summary>
        /// Получить данные исключения.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WorkflowExceptionData GetData()
        {
            return new WorkflowExceptionData(this);
        }

        /// <summary>Бросить <see cref="WorkflowException"/></summary>
        /// <param name="message">A message that describes the error.</param>
        /// <param name="code">Код ошибки.</param>
        /// <param name="severity">Уровень серьезности ошибки.</param>
        /// <param name="details">Детали ошибки.</param>
        public static void Throw(string message, int code, int severity, string details)
        {
            throw new WorkflowException(message, code, severity, details);
        }
    }
}
