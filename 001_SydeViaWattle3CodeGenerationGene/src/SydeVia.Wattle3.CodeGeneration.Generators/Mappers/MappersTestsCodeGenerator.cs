/*
 * Picks the storage-specific test code generator from the mappers schema's storage kind and
 * returns the text that generator produces, failing on null input or an unsupported storage kind.
 */
using System;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    public class MappersTestsCodeGenerator
    {
        /// <summary>
        /// Сгенерировать.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string Generate(SchemaMappers schemaMappers)
        {
            if (schemaMappers == null)
            {
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            if (schemaMappers.Storage == Common.SchemaMapperStorage.SqlServer)
            {
                // A fresh generator instance is created on each call.
                var generator = new SqlServerMappersTestsCodeGenerator();
                return generator.Generate(schemaMappers);
            }

            if (schemaMappers.Storage == Common.SchemaMapperStorage.PostgreSql)
            {
                var generator = new PostgreSqlMappersTestsCodeGenerator();
                return generator.Generate(schemaMappers);
            }
            
            // Any storage kind other than SQL Server or PostgreSQL reaches this throw, so
            // supporting another kind needs its own branch above.
            throw new InvalidOperationException($"Хранилище '{schemaMappers.Storage}' не поддерживается.");
        }
    }
}
