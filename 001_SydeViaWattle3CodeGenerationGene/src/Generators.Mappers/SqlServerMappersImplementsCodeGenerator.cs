#region

using System;
using System.Text;
using SydeVia.Wattle3.CodeGeneration.Generators.Schem;

#endregion

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{

    /// <summary>
    ///     Генератор реализаций мапперов SqlServer.
    /// </summary>
    public partial class SqlServerMappersImplementsCodeGenerator
    {

        #region Fields
        private StringBuilder m_text;
        #endregion Fields

        #region Public: Methods
        /// <summary>
        ///     Генерация.
        /// </summary>
        public string Generate(SchemaMappers schemaMappers)
        {
            if (schemaMappers == null)
            {
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            m_text = new StringBuilder();

            m_text.AppendLine("/*");
            m_text.AppendLine("* Файл создан автоматически. Не редактировать вручную.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Реализации мапперов.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Генератор - " + GetType().FullName);
            m_text.AppendLine("*/");
            m_text.Append(new UsingBuilder()
                .Add("System")
                .Add("System.Collections.Generic")
                .Add("System.Data")
                .Add("System.Text")
                .Add("System.Threading")
                .Add("System.Threading.Tasks")
                .Add("System.Runtime.ExceptionServices")
                .Add("System.Diagnostics.CodeAnalysis")
                .Add("System.Runtime.CompilerServices")
                .Add("Microsoft.Data.SqlClient")
                .Add("SydeVia.Wattle3.DomainObjects.Interfaces")
                .Add("SydeVia.Wattle3.Mappers")
                .Add("SydeVia.Wattle3.Mappers.SqlServer")
                .Add("SydeVia.Wattle3.Mappers.SqlServer.Schema")
                .Add("SydeVia.Wattle3.Utils")
                .Add("SydeVia.Wattle3.Infrastructures.Interfaces.Monitors")
                .Add("SydeVia.Wattle3.Mappers.Interfaces")
                .Add("SydeVia.Wattle3.Caching.Interfaces")
                .Add("SydeVia.Wattle3.Primitives")
                .Add("SydeVia.Wattle3.Mappers.Primitives")
                .Add("Constants = SydeVia.Wattle3.Mappers.Constants")
                .Add(schemaMappers.CodeGeneration.MappersIntefacesNamespaceName)
                .Release());
            m_text.AppendLine("");
            m_text.AppendLine("#pragma warning disable 1591");
            m_text.AppendLine("");
            m_text.AppendLine("// ReSharper disable once CheckNamespace");
            m_text.AppendLine("namespace " + schemaMappers.CodeGeneration.MappersImplementsNamespaceName);
            m_text.AppendLine("{");

            /*
             * Провайдера схемы.
             */
            GenerateSqlServerSchemaQueriesProvider(schemaMappers);

            /*
             * Маппер.
             */
            GenerateMappers(schemaMappers);

            /*
             * Мапперы.
             */
            foreach (var schMapper in schemaMappers.Mappers)
            {
                GenerateMapperImplement(schMapper);
            }

            m_text.AppendLine("}");

            var result = m_text.ToString();

            m_text = null;

            return (result);
        }
        #endregion Public: Methods

        #region Private: Methods

        private void GenerateSqlServerSchemaQueriesProvider(SchemaMappers schemaMappers)
        {
            m_text.AppendLine("    public static class SqlServerSchemaQueriesProvider");
            m_text.AppendLine("    {");
            m_text.AppendLine("        public static readonly SqlServerSchemaQueries Schema;");
            m_text.AppendLine("");
            m_text.AppendLine("        static SqlServerSchemaQueriesProvider()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            Schema = new SqlServerSchemaQueries();");
            m_text.AppendLine("");

            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                m_text.AppendLine("            #region Объект " + schemaMapper.Name);
                m_text.AppendLine("");
                m_text.AppendLine("            {");
                m_text.AppendLine("                var schemaObjectQuey = new SqlServerSchemaObjectQuey();");
                m_text.AppendLine("                Schema.Objects.Add(schemaObjectQuey);");
                m_text.AppendLine("");
                m_text.AppendLine("                schemaObjectQuey.Description = " + CodeGeneratorHelpers.AsLiteral(schemaMapper.Description) + ";");
                m_text.AppendLine("                schemaObjectQuey.Id = new Guid(\"" + schemaMapper.Id + "\");");

                if (schemaMapper.IdentityField.Query != null)
                {
                    m_text.AppendLine("                schemaObjectQuey.IdentityFieldId = new Guid(\"" + schemaMapper.IdentityField.Query.Id + "\");");
                }
                else
                {
                    m_text.AppendLine("                schemaObjectQuey.IdentityFieldId = null;");
                }

                m_text.AppendLine("");

                foreach (var schemaField in schemaMapper.Fields)
                {
                    if (schemaField.Query != null)
                    {
                        m_text.AppendLine("                #region Поле " + schemaField.Name);
                        m_text.AppendLine("");
                        m_text.AppendLine("                {");
                        m_text.AppendLine("                    var schemaObjectFieldQuey = new SqlServerSchemaObjectFieldQuey();");
                        m_text.AppendLine("                    schemaObjectQuey.Fields.Add(schemaObjectFieldQuey);");
                        m_text.AppendLine("");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Description = " + CodeGeneratorHelpers.AsLiteral(schemaField.Description) + ";");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Id = new Guid(\"" + schemaField.Query.Id + "\");");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Order = " + CodeGeneratorHelpers.AsLiteral(schemaField.Query.Order) + ";");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Where = " + CodeGeneratorHelpers.AsLiteral(schemaField.Query.Where) + ";");

                        var schemaFieldStorage = (SchemaMapperFieldStorageSqlServer)schemaField.Storage;
                        // ReSharper disable once PossibleNullReferenceException
                        var dbColumnName = CodeGeneratorHelpers.GetDbColumnName(SchemaMapperBuilder.BuildDbColumnName(schemaField.Name, schemaFieldStorage.Name));
                        m_text.AppendLine("                    schemaObjectFieldQuey.Name = " + CodeGeneratorHelpers.AsLiteral(dbColumnName) + ";");

                        if (schemaField.Query.Storage != null)
                        {
                            var schemaFieldQueryStorage = (SchemaMapperFieldQueryStorageSqlServer)schemaField.Query.Storage;

                            var schemaObjectFieldStorage = (SchemaMapperStorageSqlServer)schemaMapper.Storage;
                            var dbTableName = CodeGeneratorHelpers.GetDbTableName(SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, schemaObjectFieldStorage.Name), false);

                            var fieldStorageSqlServer = (SchemaMapperFieldStorageSqlServer)schemaField.Storage;
                            var dbColumnNameField = CodeGeneratorHelpers.GetDbColumnName(SchemaMapperBuilder.BuildDbColumnName(schemaField.Name, fieldStorageSqlServer.Name));

                            if (schemaFieldQueryStorage.EvaluatedValue != null)
                            {
                                var value = schemaFieldQueryStorage.EvaluatedValue.Replace("%TableName%", dbTableName);
                                value = value.Replace("%ColumnName%", dbColumnNameField);

                                m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = " + CodeGeneratorHelpers.AsLiteral(value) + ";");
                            }
                        }
                        else
                        {
                            m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = null;");
                        }

                        m_text.AppendLine("                }");
                        m_text.AppendLine("");
                        m_text.AppendLine("                #endregion Поле " + schemaField.Name);
                        m_text.AppendLine("");
                    }
                }

                if (schemaMapper.IdentityField.Query != null)
                {
                    {
                        m_text.AppendLine("                #region Поле " + schemaMapper.IdentityField.Name);
                        m_text.AppendLine("");
                        m_text.AppendLine("                {");
                        m_text.AppendLine("                    var schemaObjectFieldQuey = new SqlServerSchemaObjectFieldQuey();");
                        m_text.AppendLine("                    schemaObjectQuey.Fields.Add(schemaObjectFieldQuey);");
                        m_text.AppendLine("");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Description = " + CodeGeneratorHelpers.AsLiteral(schemaMapper.Description) + ";");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Id = new Guid(\"" + schemaMapper.IdentityField.Query.Id + "\");");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Order = " + CodeGeneratorHelpers.AsLiteral(schemaMapper.IdentityField.Query.Order) + ";");
                        m_text.AppendLine("                    schemaObjectFieldQuey.Where = " + CodeGeneratorHelpers.AsLiteral(schemaMapper.IdentityField.Query.Where) + ";");

                        var schemaFieldStorage = (SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage;
                        var dbColumnName = CodeGeneratorHelpers.GetDbColumnName(SchemaMapperBuilder.BuildDbColumnName(schemaMapper.IdentityField.Name, schemaFieldStorage.Name));
                        m_text.AppendLine("                    schemaObjectFieldQuey.Name = " + CodeGeneratorHelpers.AsLiteral(dbColumnName) + ";");

                        if (schemaMapper.IdentityField.Query.Storage != null)
                        {
                            var schemaFieldQueryStorage = (SchemaMapperFieldQueryStorageSqlServer)schemaMapper.IdentityField.Query.Storage;

                            var schemaObjectFieldStorage = (SchemaMapperStorageSqlServer)schemaMapper.Storage;
                            var dbTableName = CodeGeneratorHelpers.GetDbTableName(SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, schemaObjectFieldStorage.Name), false);

                            var fieldStorageSqlServer = (SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage;
                            var dbColumnNameField = CodeGeneratorHelpers.GetDbColumnName(SchemaMapperBuilder.BuildDbColumnName(schemaMapper.IdentityField.Name, fieldStorageSqlServer.Name));

                            if (schemaFieldQueryStorage.EvaluatedValue != null)
                            {
                                var value = schemaFieldQueryStorage.EvaluatedValue.Replace("%TableName%", dbTableName);
                                value = value.Replace("%ColumnName%", dbColumnNameField);

                                m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = " + CodeGeneratorHelpers.AsLiteral(value) + ";");
                            }
                        }
                        else
                        {
                            m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = null;");
                        }

                        m_text.AppendLine("                }");
                        m_text.AppendLine("");
                        m_text.AppendLine("                #endregion Поле " + schemaMapper.IdentityField.Name);
                        m_text.AppendLine("");
                    }
                }

                m_text.AppendLine("            }");
                m_text.AppendLine("");
                m_text.AppendLine("            #endregion Объект " + schemaMapper.Name);
                m_text.AppendLine("");
            }

            m_text.AppendLine("        }");
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        private void GenerateMappers(SchemaMappers schemaMappers)
        {
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialTypeWithSinglePart\")]");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialMethodWithSinglePart\")]");
            m_text.AppendLine("    public partial class Mappers : BaseSqlServerMappers");
            m_text.AppendLine("    {");
            m_text.AppendLine("        private readonly ISqlServerMapperSelectFilterFactory m_selectFilterFactory;");
            m_text.AppendLine("        private readonly Func<Guid, string> m_getMapperDisplayName;");
            m_text.AppendLine();
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"RedundantCast\")]");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"RedundantArgumentDefaultValue\")]");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"InvocationIsSkipped\")]");
            m_text.AppendLine("        public Mappers(IMappersExceptionPolicy exceptionPolicy, string connectionString, ITimeService timeService, Guid id, string name, string description, int commandTimeout = CommandTimeoutInfinity, object context = null)");
            m_text.AppendLine("            : base(exceptionPolicy, connectionString, timeService, id, name, description, commandTimeout)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            m_getMapperDisplayName = null;");
            m_text.AppendLine("");
            m_text.AppendLine("            OnEnterConstructor(context);");
            m_text.AppendLine("");
            m_text.AppendLine("            if (m_selectFilterFactory == null)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                var selectFilterContext = new SqlServerMapperSelectFilterContext(SqlServerSchemaQueriesProvider.Schema);");
            m_text.AppendLine("                m_selectFilterFactory = new SqlServerMapperSelectFilterFactory(selectFilterContext);");
            m_text.AppendLine("            }");
            m_text.AppendLine("");

            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                if (schemaMapper.IsOverrideTableName)
                {
                    m_text.AppendLine("            AddMapper(new " + CodeGeneratorHelpers.GetMapperImplementTypeName(schemaMapper.Name) + "(exceptionPolicy, m_selectFilterFactory, (string)null, (Guid?)null));");
                }
                else
                {
                    m_text.AppendLine("            AddMapper(new " + CodeGeneratorHelpers.GetMapperImplementTypeName(schemaMapper.Name) + "(exceptionPolicy, m_selectFilterFactory));");
                }

                m_text.AppendLine("");
            }

            m_text.AppendLine("            OnExitConstructor(context);");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"InvertIf\")]");
            m_text.AppendLine("        protected override string GetMapperDisplayName(Guid mapperId)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            var result = m_getMapperDisplayName?.Invoke(mapperId);");
            m_text.AppendLine("");
            m_text.AppendLine("            if (result == null)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                result = WellknownMappers.GetDisplayName(mapperId);");
            m_text.AppendLine("");
            m_text.AppendLine("                return (result);");
            m_text.AppendLine("            }");
            m_text.AppendLine("");
            m_text.AppendLine("            return (result);");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Начало конструктора реестра маппперов.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        partial void OnEnterConstructor(object context);");
            m_text.AppendLine("");
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Конец конструктора реестра маппперов.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        partial void OnExitConstructor(object context);");
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }
        #endregion Private: Methods
    }
}
