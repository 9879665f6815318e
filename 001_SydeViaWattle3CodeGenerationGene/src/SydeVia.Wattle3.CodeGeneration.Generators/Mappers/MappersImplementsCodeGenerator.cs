/*
 * Picks the generator that matches the schema's storage and returns the implementation code it
 * produces. SqlServer and PostgreSql each get a new generator instance per call, and any other
 * Storage value raises InvalidOperationException naming that value.
 */
using System;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор кода имплементации.
    /// </summary>
    public class MappersImplementsCodeGenerator
    {
        public string Generate(SchemaMappers schemaMappers)
        {
            if (schemaMappers == null)
            {
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            if (schemaMappers.Storage == SchemaMapperStorage.SqlServer)
            {
                var generator = new SqlServerMappersImplementsCodeGenerator();
                return generator.Generate(schemaMappers);
            }

            if (schemaMappers.Storage == SchemaMapperStorage.PostgreSql)
            {
                var generator = new PostgreSqlMappersImplementsCodeGenerator();
                return generator.Generate(schemaMappers);
            }

            // Reached for any Storage value other than the two handled above.
            throw new InvalidOperationException($"Хранилище '{schemaMappers.Storage}' не поддерживается.");
        }
    }
}
