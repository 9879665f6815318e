/*
 * Builds the text of a generated C# source file that holds the shared mapper code for a schema.
 * Generate writes a header comment, the using directives and the namespace line, then calls two
 * private writers. Both writers append into the same StringBuilder field, so they only work while
 * Generate has that field set. The first writer emits Guid constants that identify objects and
 * their queryable fields. The second emits a static class whose static constructor builds a
 * SchemaQueries description of every mapper, plus one query-builder factory method per mapper, and
 * Generate returns all of it as one string.
 */
using System;
using System.Linq;
using System.Text;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;
using SydeVia.Wattle3.Common.Queries;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор общего кода.
    /// </summary>
    public class MappersCommonCodeGenerator
    {
        /// <summary>
        /// Output buffer shared by Generate and its private writers; it holds a builder only during
        /// a Generate call and is set back to null before the result is returned.
        /// </summary>
        private StringBuilder m_text = null;

        public string Generate(SchemaMappers schemaMappers)
        {
            // Checked before the buffer is created, so a null argument produces no partial text.
            if (schemaMappers == null)
            {
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            // A fresh buffer on every call, so repeated calls on one instance never carry over
            // text from an earlier schema.
            m_text = new StringBuilder();
            m_text.AppendLine("/*");
            m_text.AppendLine("* Файл создан автоматически. Не редактировать вручную.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Общий код мапперов.");
            m_text.AppendLine("*");
            // The header names the generator by its full type name, so the generated file records
            // which class produced it.
            m_text.AppendLine("* Генератор - " + GetType().FullName);
            m_text.AppendLine("*");
            m_text.AppendLine("*/");

            m_text.Append(new UsingBuilder()
                          .Add("System")
                          .Add("SydeVia.Wattle3.Common.Queries")
                          .Add("SydeVia.Wattle3.Common.Queries.Schema")
                          .Add("System.Diagnostics.CodeAnalysis")
                          .Release());
            m_text.AppendLine("");
            // CS1591 is the compiler warning for public members without XML comments; it is
            // switched off for the whole generated file.
            m_text.AppendLine("#pragma warning disable 1591");
            m_text.AppendLine("");
            m_text.AppendLine("// ReSharper disable once CheckNamespace");
            // The target namespace comes from the schema's code-generation settings;
            // SchemaModel.FromType fills these by substituting the %Namespace% and %Storage%
            // placeholders.
            m_text.AppendLine("namespace " + schemaMappers.CodeGeneration.MappersCommonNamespaceName);
            m_text.AppendLine("{");

            // The identifier class is written before the provider class, and both go inside the
            // namespace brace opened above and closed below.
            GenerateWellknownSchemaQueriesFields(schemaMappers);

            GenerateSchemaQueriesProvider(schemaMappers);

            m_text.AppendLine("}");
            string result = m_text.ToString();
            // Clearing the field after ToString releases the builder and shows that no generation
            // is in progress.
            m_text = null;
            return result;
        }

        /// <summary>
        /// Emits the static class WellknownSchemaQueriesFields. Indentation is written as literal
        /// spaces, four per nesting level, and must match the braces emitted alongside it.
        /// </summary>
        private void GenerateWellknownSchemaQueriesFields(SchemaMappers schemaMappers)
        {
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"UnusedMember.Global\")]");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"UnusedType.Global\")]");
            m_text.AppendLine("    public static class WellknownSchemaQueriesFields");
            m_text.AppendLine("    {");
            foreach (SchemaMapper schemaMapper in schemaMappers.Mappers)
            {
                // A mapper gets a nested class only if it has something to filter on: a field with
                // a Query, or an identity field with a Query. For example, a mapper whose fields
                // all have a null Query and whose identity field's Query is null produces nothing
                // here.
                bool hasQueries = false;
                foreach (SchemaMapperField schemaMapperField in schemaMapper.Fields)
                {
                    if (schemaMapperField.Query != null)
                    {
                        hasQueries = true;
                        // One queryable field is enough, so the scan stops early. The identity
                        // field is still checked below because the loop may have found none.
                        break;
                    }
                }

                if (schemaMapper.IdentityField.Query != null)
                {
                    hasQueries = true;
                }

                if (hasQueries)
                {
                    m_text.AppendLine("        /// <summary>");
                    m_text.Append(CodeGeneratorHelpers
                                  .GetDocCommentBody("        ", schemaMapper.Description));
                    m_text.AppendLine("        /// </summary>");
                    m_text.AppendLine("        public static class " + CodeGeneratorHelpers
                                      .GetClassName(schemaMapper.Name));
                    m_text.AppendLine("        {");
                    m_text.AppendLine("            /// <summary>");
                    m_text.AppendLine("            /// Идентификатр объекта.");
                    m_text.AppendLine("            /// </summary>");
                    // ObjectId uses the same mapper Id that the provider class uses for its object
                    // entry and for QueryBuilder.New, so both generated classes refer to one
                    // object.
                    m_text.AppendLine($"            public static readonly Guid ObjectId = new Guid(\"{schemaMapper.Id}\");");
                    m_text.AppendLine("");

                    m_text.AppendLine("            /// <summary>");
                    m_text.AppendLine("            /// Идентификатр полей объекта доступные для формирования фильтра.");
                    m_text.AppendLine("            /// </summary>");
                    m_text.AppendLine("            public static class Fields");
                    m_text.AppendLine("            {");
                    // Only fields with a Query get a Guid constant. The constant is named by
                    // GetPublicFieldName and takes its value from the Query's Id, not from the
                    // field.
                    foreach (SchemaMapperField schemaMapperField in schemaMapper.Fields)
                    {
                        if (schemaMapperField.Query != null)
                        {
                            m_text.AppendLine("                /// <summary>");
                            m_text.Append(CodeGeneratorHelpers
                                          .GetDocCommentBody("                ", schemaMapperField.Description));
                            m_text.AppendLine("                /// </summary>");
                            m_text.AppendLine($"                public static readonly Guid {CodeGeneratorHelpers.GetPublicFieldName(schemaMapperField.Name)} = new Guid(\"{schemaMapperField.Query.Id}\");");
                            m_text.AppendLine("");
                        }
                    }

                    // The identity field is written after the ordinary fields, and again only when
                    // it has a Query.
                    if (schemaMapper.IdentityField.Query != null)
                    {
                        m_text.AppendLine("                /// <summary>");
                        m_text.Append(CodeGeneratorHelpers
                                      .GetDocCommentBody("                ", schemaMapper.IdentityField.Description));
                        m_text.AppendLine("                /// </summary>");
                        m_text.AppendLine($"                public static readonly Guid {CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.IdentityField.Name)} = new Guid(\"{schemaMapper.IdentityField.Query.Id}\");");
                        m_text.AppendLine("");
                    }

                    m_text.AppendLine("            }");
                    m_text.AppendLine("        }");
                    m_text.AppendLine("");
                }
            }
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Emits SchemaQueriesProvider: a public static Schema field, a static constructor that
        /// fills it, and one query-builder method per mapper.
        /// </summary>
        private void GenerateSchemaQueriesProvider(SchemaMappers schemaMappers)
        {
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"UnusedMember.Global\")]");
            m_text.AppendLine("    public static class SchemaQueriesProvider");
            m_text.AppendLine("    {");
            m_text.AppendLine("        // ReSharper disable once MemberCanBePrivate.Global");
            m_text.AppendLine("        // ReSharper disable once FieldCanBeMadeReadOnly.Global");
            m_text.AppendLine("        public static SchemaQueries Schema;");
            m_text.AppendLine("");

            m_text.AppendLine("        static SchemaQueriesProvider()");
            m_text.AppendLine("        {");
            // The generated static constructor runs before any static member of that class is
            // used, so the generated builder methods below always see a populated Schema.
            m_text.AppendLine("            Schema = new SchemaQueries();");
            m_text.AppendLine("");
            // Unlike the identifier class, every mapper gets an object entry here, even one with
            // no queryable fields; that entry's Fields list is simply left empty.
            foreach (SchemaMapper schemaMapper in schemaMappers.Mappers)
            {
                m_text.AppendLine("            #region Объект " + schemaMapper.Name);
                // Each object is written inside its own brace block. This lets the local name
                // schemaObjectQuey be declared again for the next mapper without a conflict, and
                // the per-field blocks do the same for schemaObjectFieldQuey.
                m_text.AppendLine("            {");
                m_text.AppendLine("                var schemaObjectQuey = new SchemaObjectQuey();");
                m_text.AppendLine("                Schema.Objects.Add(schemaObjectQuey);");
                m_text.AppendLine("");
                m_text.AppendLine("                schemaObjectQuey.Description = " + CodeGeneratorHelpers.GetStringLiteral(schemaMapper.Description) + ";");
                m_text.AppendLine($"                schemaObjectQuey.Id = new Guid(\"{schemaMapper.Id}\");");
                m_text.AppendLine("");

                foreach (SchemaMapperField schemaMapperField in schemaMapper.Fields)
                {
                    if (schemaMapperField.Query != null)
                    {
                        m_text.AppendLine("                #region Поле " + schemaMapperField.Name);
                        m_text.AppendLine("                {");
                        m_text.AppendLine("                    var schemaObjectFieldQuey = new SchemaObjectFieldQuey();");
                        m_text.AppendLine("                    schemaObjectQuey.Fields.Add(schemaObjectFieldQuey);");
                        m_text.AppendLine("");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Description = " + CodeGeneratorHelpers.GetStringLiteral(schemaMapperField.Description) + ";");
                        m_text.AppendLine($"                    schemaObjectFieldQuey.Id = new Guid(\"{schemaMapperField.Query.Id}\");");
                        // Order and Where are turned into C# literals by GetLiteral, while
                        // descriptions and names go through GetStringLiteral.
                        m_text.AppendLine("                    schemaObjectFieldQuey.Order = " + CodeGeneratorHelpers.GetLiteral(schemaMapperField.Query.Order) + ";");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Where = " + CodeGeneratorHelpers.GetLiteral(schemaMapperField.Query.Where) + ";");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Name = " + CodeGeneratorHelpers.GetStringLiteral(schemaMapperField.Name) + ";");
                        m_text.AppendLine("                }");
                        m_text.AppendLine("                #endregion Поле " + schemaMapperField.Name);
                        m_text.AppendLine("");
                    }
                }

                // When the identity field has a Query, it is added last to the object's field
                // list, after the ordinary fields in their listed order.
                if (schemaMapper.IdentityField.Query != null)
                {
                    m_text.AppendLine("                #region Поле " + schemaMapper.IdentityField.Name);
                    m_text.AppendLine("                {");
                    m_text.AppendLine("                    var schemaObjectFieldQuey = new SchemaObjectFieldQuey();");
                    m_text.AppendLine("                    schemaObjectQuey.Fields.Add(schemaObjectFieldQuey);");
                    m_text.AppendLine("");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Description = " + CodeGeneratorHelpers.GetStringLiteral(schemaMapper.Description) + ";");
                    m_text.AppendLine($"                    schemaObjectFieldQuey.Id = new Guid(\"{schemaMapper.IdentityField.Query.Id}\");");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Order = " + CodeGeneratorHelpers.GetLiteral(schemaMapper.IdentityField.Query.Order) + ";");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Where = " + CodeGeneratorHelpers.GetLiteral(schemaMapper.IdentityField.Query.Where) + ";");
                    m_text.AppendLine("                    schemaObjectFieldQuey.Name = " + CodeGeneratorHelpers.GetStringLiteral(schemaMapper.IdentityField.Name) + ";");
                    m_text.AppendLine("                }");
                    m_text.AppendLine("                #endregion Поле " + schemaMapper.IdentityField.Name);
                    m_text.AppendLine("");
                }

                m_text.AppendLine("            }");
                m_text.AppendLine("            #endregion Объект " + schemaMapper.Name);
                m_text.AppendLine("");
            }
            m_text.AppendLine("        }");

            // A second pass over the mappers writes the factory methods after the static
            // constructor is closed. Each method name comes from GetQueryBuilderMethodName, and
            // each call passes the mapper Id as the object identifier.
            foreach (SchemaMapper schemaMapper in schemaMappers.Mappers)
            {
                m_text.AppendLine("");
                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Создание конструктора текста запроса доменных объектов " + schemaMapper.Name + ".");
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        /// <param name=\"query\">Запрос.</param>");
                m_text.AppendLine("        public static QueryBuilder " + CodeGeneratorHelpers.GetQueryBuilderMethodName(schemaMapper.Name) + "(string query)");
                m_text.AppendLine("        {");
                // The generated method throws ArgumentNullException for a null query before it
                // builds anything.
                m_text.AppendLine("            if (query == null)");
                m_text.AppendLine("            {");
                m_text.AppendLine("                throw new ArgumentNullException(nameof(query));");
                m_text.AppendLine("            }");
                m_text.AppendLine("");
                m_text.AppendLine($"            return QueryBuilder.New(Schema, new Guid(\"{schemaMapper.Id}\"), query);");
                m_text.AppendLine("        }");
            }

            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }
    }
}
