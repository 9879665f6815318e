using System;

namespace SydeVia.Wattle3.Common.Queries.Schema
{
    /// <summary>
    /// Элементы XML класса XmlElementsSchemaQueries.
    /// </summary>
    public static class XmlElementsSchemaQueries
    {
        /// <summary>
        /// Константы.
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
            /// Идентификатор.
            /// </summary>
            public static readonly string Id = nameof(Id);

            /// <summary>
            /// Краткое описание.
            /// </summary>
            public static readonly string Description = nameof(Description);

            /// <summary>
            /// Выражение выборки.
            /// </summary>
            public static readonly string Where = nameof(Where);

            /// <summary>
            /// Выражение сортировки.
            /// </summary>
            public static readonly string Order = nameof(Order);

            /// <summary>
            /// Наименование поля.
            /// </summary>
            public static readonly string Name = nameof(Name);
        }

        /// <summary>
        /// Узлы.
        /// </summary>
        public static class Nodes
        {
            /// <summary>
            /// Корневой элемент.
            /// </summary>
            public static readonly string Queries = nameof(Queries);

            /// <summary>
            /// Объекты.
            /// </summary>
            public static readonly string Objects = nameof(Objects);

            /// <summary>
            /// Объект.
            /// </summary>
            public static readonly string Object = nameof(Object);

            /// <summary>
            /// Поля объекта.
            /// </summary>
            public static readonly string Fields = nameof(Fields);

            /// <summary>
            /// Поле объекта.
            /// </summary>
            public static readonly string Field = nameof(Field);
        }
    }
}
