/*
 * Carries the message, details, code, severity and string data of a WorkflowException in a form
 * that DataContract and Json.NET can serialize, and turns it back into an exception. The exception
 * constructor copies an exception in. Create builds a new WorkflowException from the fields, and
 * Throw throws the result of Create. The first four members are required on deserialization, while
 * Data is optional and may be null.
 */
using Newtonsoft.Json;
using SydeVia.Wattle3.Primitives;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SydeVia.Wattle3.Common.Exceptions
{
    /// <summary>
    /// Данные исключения поведения доменных объектов.
    /// </summary>
    [Description("Данные исключения поведения доменных объектов")]
    [DataContract]
    public class WorkflowExceptionData
    {
        /// <summary>
        /// Сообщение.
        /// </summary>
        [Description("Сообщение")]
        [DataMember(IsRequired = true, Order = 1)]
        [JsonRequired]
        public string Message;

        /// <summary>
        /// Детали ошибки.
        /// </summary>
        [Description("Детали ошибки")]
        [DataMember(IsRequired = true, Order = 2)]
        [JsonRequired]
        public string Details;

        /// <summary>
        /// Код ошибки.
        /// </summary>
        [Description("Код ошибки")]
        [DataMember(IsRequired = true, Order = 3)]
        [JsonRequired]
        public int Code;

        /// <summary>
        /// Уровень серьезности ошибки.
        /// </summary>
        [Description("Уровень серьезности ошибки")]
        [DataMember(IsRequired = true, Order = 4)]
        [JsonRequired]
        public int Severity;

        /// <summary>
        /// Данные.
        /// </summary>
        [Description("Данные")]
        [DataMember(IsRequired = false, Order = 5)]
        public Dictionary<string, string> Data;

        /// <summary>
        /// Конструктор.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WorkflowExceptionData()
        {
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="exception">Исключение.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WorkflowExceptionData(WorkflowException exception)
        {
            // The null guard is handed to ThrowsHelper before any member of exception is read.
            if (exception == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(exception));
            }

            Message = exception.Message;
            Details = exception.Details;
            Code = exception.Code;
            Severity = exception.Severity;

            // When the exception has no data entries, Data is left null rather than empty. Create
            // then skips copying entries.
            if (exception.Data.Count <= 0)
            {
                return;
            }

            Data = new Dictionary<string, string>();
            // Exception.Data is a non-generic IDictionary, so its entries are read as
            // DictionaryEntry and both key and value are turned into strings.
            foreach (System.Collections.DictionaryEntry iterator in exception.Data)
            {
                // Keys whose strings collide, such as the int 1 and the string "1", keep only the
                // first entry seen. Entries with a null value are dropped, so they do not survive
                // a round trip.
                var key = iterator.Key.ToString();
                if (key != null && !Data.ContainsKey(key))
                {
                    if (iterator.Value != null)
                    {
                        var value = iterator.Value.ToString();
                        Data.Add(key, value);
                    }
                }
            }
        }

        /// <summary>
        /// Создать исключение.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WorkflowException Create()
        {
            // The arguments are passed in the order message, code, severity, details, which
            // differs from the order of the fields.
            var result = new WorkflowException(Message, Code, Severity, Details);
            if (Data == null)
            {
                return result;
            }

            foreach (var kvp in Data)
            {
                // The keys are already unique in the dictionary, so Add cannot meet a duplicate
                // among them on the new exception.
                result.Data.Add(kvp.Key, kvp.Value);
            }

            return result;
        }

        /// <summary>
        /// Бросить исключение.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Throw()
        {
            // Each call throws a newly created exception, so its stack trace begins here and not
            // where the original was thrown.
            throw Create();
        }
    }
}
