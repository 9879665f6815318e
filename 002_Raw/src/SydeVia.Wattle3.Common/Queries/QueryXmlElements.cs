using System;

namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Элементы XML представления запроса к БД.
    /// </summary>
    public static class QueryXmlElements
    {
        /// <summary>
        /// Констатнты.
        /// </summary>
        public static class Constants
        {
            /// <summary>
            /// Текущая версия.
            /// </summary>
            public static readonly Version Version = new Version(1, 0, 0, 0);
        }

        /// <summary>
        /// Атрибуты.
        /// </summary>
        public static class Attributes
        {
            /// <summary>
            /// Версия.
            /// </summary>
            public static readonly string Version = nameof(Version);

            /// <summary>
            /// Идентификатор объекта.
            /// </summary>
            public static readonly string Id = nameof(Id);

            /// <summary>
            /// Сортировка по убыванию или возрастанию.
            /// </summary>
            public static readonly string Sort = nameof(Sort);

            /// <summary>
            /// Тип данных.
            /// </summary>
            public static readonly string Type = nameof(Type);

            /// <summary>
            /// Инверсия.
            /// </summary>
            public static readonly string UseNot = nameof(UseNot);

            /// <summary>
            /// Смещение.
            /// </summary>
            public static readonly string Offset = nameof(Offset);

            /// <summary>
            /// Часть даты.
            /// </summary>
            public static readonly string Datepart = nameof(Datepart);

            /// <summary>
            /// Тип функции.
            /// </summary>
            public static readonly string FunctionType = nameof(FunctionType);

            /// <summary>
            /// Тип константы.
            /// </summary>
            public static readonly string ConstantType = nameof(ConstantType);
        }

        /// <summary>
        /// Узлы.
        /// </summary>
        public static class Nodes
        {
            /// <summary>
            /// Дата.
            /// </summary>
            public static readonly string Date = nameof(Date);

            /// <summary>
            /// Числовое значение.
            /// </summary>
            public static readonly string Number = nameof(Number);

            /// <summary>
            /// Максимум.
            /// </summary>
            public static readonly string Max = nameof(Max);

            /// <summary>
            /// Минимум.
            /// </summary>
            public static readonly string Min = nameof(Min);

            /// <summary>
            /// Значение.
            /// </summary>
            public static readonly string Value = nameof(Value);

            /// <summary>
            /// Маска.
            /// </summary>
            public static readonly string Mask = nameof(Mask);

            /// <summary>
            /// Символьное экранирование.
            /// </summary>
            public static readonly string Escape = nameof(Escape);

            /// <summary>
            /// Список допустимых значений.
            /// </summary>
            public static readonly string Values = nameof(Values);

            /// <summary>
            /// Левый подзапрос.
            /// </summary>
            public static readonly string Left = nameof(Left);

            /// <summary>
            /// Правый подзапрос.
            /// </summary>
            public static readonly string Right = nameof(Right);

            /// <summary>
            /// Математическое выражение.
            /// </summary>
            public static readonly string Expression = nameof(Expression);

            /// <summary>
            /// Запрос.
            /// </summary>
            public static readonly string Query = nameof(Query);

            /// <summary>
            /// Сортировка.
            /// </summary>
            public static readonly string Sort = nameof(Sort);

            /// <summary>
            /// Поле.
            /// </summary>
            public static readonly string Field = nameof(Field);

            /// <summary>
            /// Предикат.
            /// </summary>
            public static readonly string Predicate = nameof(Predicate);
        }
    }
}
