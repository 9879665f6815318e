using System;
using SydeVia.Wattle3.CodeGeneration.Common;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
    /// <summary>
    /// Описание набора мапперов в виде типа (см. <see cref="SchemaModel.FromType"/>).
    /// Имена пространств имён - шаблоны с подстановками %Namespace% и %Storage%.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class SchemaMappersAttribute : Attribute
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="storage">Хранилище.</param>
        /// <param name="namespace">Базовое пространство имён.</param>
        public SchemaMappersAttribute(SchemaMapperStorage storage, string @namespace)
        {
            Storage = storage;
            Namespace = @namespace ?? throw new ArgumentNullException(nameof(@namespace));
        }

        /// <summary>
        /// Хранилище.
        /// </summary>
        public SchemaMapperStorage Storage { get; }

        /// <summary>
        /// Базовое пространство имён.
        /// </summary>
        public string Namespace { get; }

        /// <summary>
        /// Пространство имён общего кода.
        /// </summary>
        public string MappersCommonNamespaceName { get; set; } = "%Namespace%.Mappers";

        /// <summary>
        /// Пространство имён интерфейсов мапперов.
        /// </summary>
        public string MappersIntefacesNamespaceName { get; set; } = "%Namespace%.Mappers.Interfaces";

        /// <summary>
        /// Пространство имён реализаций мапперов.
        /// </summary>
        public string MappersImplementsNamespaceName { get; set; } = "%Namespace%.Mappers.%Storage%";

        /// <summary>
        /// Пространство имён тестов мапперов.
        /// </summary>
        public string MappersTestsNamespaceName { get; set; } = "%Namespace%.Mappers.%Storage%.Tests";

        /// <summary>
        /// Категория модульных тестов.
        /// </summary>
        public string UnitTestCategoryName { get; set; } = "Mappers";

        /// <summary>
        /// Таймаут модульных тестов в миллисекундах.
        /// </summary>
        public int UnitTestTimeout { get; set; } = 60000;
    }
}
