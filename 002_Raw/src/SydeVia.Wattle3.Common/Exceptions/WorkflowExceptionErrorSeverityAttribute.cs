using SydeVia.Wattle3.Primitives;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.Common.Exceptions
{
    /// <summary>
    /// Уровень серьезности ошибки.
    /// </summary>
    /// <remarks>Под капотом храниться как int, удобно т.к. type code не нужно создавать.</remarks>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class WorkflowExceptionErrorSeverityAttribute
        : Attribute
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="severity">Уровень серьезности ошибки.</param>
        public WorkflowExceptionErrorSeverityAttribute(int severity)
        {
            Severity = severity;
        }

        /// <summary>
        /// Уровень серьезности ошибки.
        /// </summary>
        public int Severity { get; }

        /// <summary>
        /// Собрать уровней серьезности ошибки типа - все константы.
        /// </summary>
        /// <param name="severities">Коллекция уровней серьезности ошибки, где ключ - идентификатор.</param>
        /// <param name="type">Тип, где искать константы.</param>
        /// <param name="throwIfNotFoundAttribute">Признак необходимости генерации исключения в случае ошибки.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CollectSeverities(
            out IReadOnlyDictionary<int, int> severities,
            Type type,
            bool throwIfNotFoundAttribute = true)
        {
            severities = null;

            if (type == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(type));
                return;
            }

            var result = new Dictionary<int, int>();

            var constants = type.GetFields(
                BindingFlags.FlattenHierarchy | BindingFlags.Public | BindingFlags.Static);
            foreach (var constant in constants)
            {
                if (constant.IsDefined(typeof(DescriptionAttribute)) == false)
                {
                    continue;
                }

                if (constant.IsDefined(typeof(WorkflowExceptionErrorSeverityAttribute)) == false)
                {
                    if (throwIfNotFoundAttribute == true)
                    {
                        ThrowsHelper.ThrowInvalidOperationException(
                            $"Поле '{constant.Name}' типа '{type.AssemblyQualifiedName}' не помечено аттрибутом '{typeof(WorkflowExceptionErrorSeverityAttribute).AssemblyQualifiedName}'.");
                    }

                    continue;
                }

                var value = (int)constant.GetValue(null);
                if (result.ContainsKey(value))
                {
                    ThrowsHelper.ThrowInvalidOperationException(
                        $"Такое значение уже существует '{value}'. Поле '{constant.Name}' типа '{type.AssemblyQualifiedName}'.");
                }

                var attribute = constant.GetCustomAttribute<WorkflowExceptionErrorSeverityAttribute>();
                result.Add(value, attribute.Severity);
            }

            severities = result;
        }
    }
}
