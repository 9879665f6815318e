using System;
using SydeVia.Wattle3.CodeGeneration.Common;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
    /// <summary>
    /// Описание маппера во вложенном типе набора мапперов (см. <see cref="SchemaMappersAttribute"/>).
    /// Поля маппера - открытые свойства типа, описание - атрибут Description.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class SchemaMapperAttribute : Attribute
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="id">Идентификатор маппера.</param>
        public SchemaMapperAttribute(string id)
        {
            Id = Guid.Parse(id);
        }

        /// <summary>
        /// Идентификатор маппера.
        /// </summary>
        public Guid Id { get; }

        /// <summary>
        /// Имя маппера; по умолчанию - имя типа.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Режим удаления записей.
        /// </summary>
        public SchemaMapperDeleteMode DeleteMode { get; set; }
    }
}
