/*
 * Generates, as one C# source string, the SQL Server implementation of every mapper described by a
 * SchemaMappers model. Generate writes a header, the using list and the namespace, then three
 * kinds of output in order: a static SqlServerSchemaQueriesProvider with query metadata, a Mappers
 * registry class that builds each mapper, and one partial mapper class per schema mapper. All
 * writers append to the shared m_text buffer, which exists only while Generate runs, so the
 * private methods can only be used from inside that call. SQL text is first built with the
 * PlaceHolder marker for the table name, and the marker is replaced with a reference to the
 * generated m_tableName field once the SQL has been turned into a C# literal. Each emitted
 * data-access method routes its exceptions to a partial CatchExceptionOn handler that the
 * synchronous variant declares and the asynchronous variant reuses.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    /// <summary>
    ///     Генератор реализаций мапперов SqlServer.
    /// </summary>
    public class SqlServerMappersImplementsCodeGenerator
    {
        #region Fields
        /// <summary>
        /// Output buffer shared by every writer method for the duration of one Generate call. It is
        /// created at the start and set to null at the end. GenerateMapperImplement wraps it in a
        /// MapperCodeText, so builder-based and direct AppendLine writes land in the same stream in
        /// call order. One instance can run only one Generate at a time, because a second call
        /// would replace the buffer the first is still writing to.
        /// </summary>
        private StringBuilder m_text;
        #endregion Fields

        #region Public: Methods
        /// <summary>
        ///     Генерация.
        /// </summary>
        public string Generate(SchemaMappers schemaMappers)
        {
            // The argument is checked before the buffer is created, so a null model leaves no
            // half-written state behind.
            if (schemaMappers == null)
            {
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            // A fresh buffer on every call keeps text from an earlier run from leaking into this
            // one.
            m_text = new StringBuilder();

            // The generated file opens with a block comment that marks it as machine-written and
            // embeds this generator's full type name, so a reader of the output can find its
            // source.
            m_text.AppendLine("/*");
            m_text.AppendLine("* Файл создан автоматически. Не редактировать вручную.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Реализации мапперов.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Генератор - " + GetType().FullName);
            m_text.AppendLine("*/");
            // The using list covers every namespace the emitted code refers to: ADO.NET and
            // SqlClient types, threading and async types, the mapper runtime, and the alias
            // Constants. The last entry is the interfaces namespace taken from the model, which
            // lets the generated classes name the mapper interfaces they implement without
            // qualification.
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
            // Suppresses the compiler warning for public members that lack XML documentation
            // (CS1591), since not every generated member gets a doc comment.
            m_text.AppendLine("#pragma warning disable 1591");
            m_text.AppendLine("");
            m_text.AppendLine("// ReSharper disable once CheckNamespace");
            // The target namespace comes from the model's code-generation settings. Every type
            // emitted below sits inside this one namespace block, which is closed after all
            // mappers are written.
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
                // The mapper classes come last. The registry emitted just before them refers to
                // these class names, and the provider refers to nothing else, so the three parts
                // compile together whatever order they appear in the file.
                GenerateMapperImplement(schMapper);
            }

            // Closes the namespace block opened before the provider was written.
            m_text.AppendLine("}");

            // The text is captured before the buffer is released, because the buffer cannot be
            // read after that point.
            var result = m_text.ToString();

            // Releasing the buffer frees the generated text held in the StringBuilder. Any private
            // writer called after this point would fail with a NullReferenceException, which is
            // why all of them run inside Generate.
            m_text = null;

            // The caller receives the complete source for the namespace, ready to be written to
            // disk.
            return (result);
        }
        #endregion Public: Methods

        #region Private: Methods

        /// <summary>
        /// Emits a static class whose static constructor fills one SqlServerSchemaQueries instance
        /// named Schema. It adds one object entry per mapper and, inside each entry, one field
        /// entry per field that has query settings, plus the identity field when it has them. The
        /// generated Mappers constructor hands this Schema to SqlServerMapperSelectFilterContext,
        /// so the metadata written here is what select filters see at run time.
        /// </summary>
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
                // Each object is wrapped in a named #region and its own brace block. The local
                // name schemaObjectQuey can therefore repeat for every mapper without a name clash
                // in the generated static constructor.
                m_text.AppendLine("            #region Объект " + schemaMapper.Name);
                m_text.AppendLine("");
                m_text.AppendLine("            {");
                m_text.AppendLine("                var schemaObjectQuey = new SqlServerSchemaObjectQuey();");
                m_text.AppendLine("                Schema.Objects.Add(schemaObjectQuey);");
                m_text.AppendLine("");
                // The description goes through AsLiteral so that quotes and line breaks in free
                // text become a valid C# string. The mapper Id is written in its text form inside
                // new Guid("..."), so it must be a string the Guid constructor can parse.
                m_text.AppendLine("                schemaObjectQuey.Description = " + CodeGeneratorHelpers.AsLiteral(schemaMapper.Description) + ";");
                m_text.AppendLine("                schemaObjectQuey.Id = new Guid(\"" + schemaMapper.Id + "\");");

                // The object's IdentityFieldId points at the identity field's query Id only when
                // that field has query settings. Otherwise null is written explicitly.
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
                    // Fields without a Query are skipped entirely, so they have no entry in the
                    // runtime schema and cannot be used by select filters.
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

                        // The storage must be a SchemaMapperFieldStorageSqlServer, or the cast
                        // throws InvalidCastException during generation. The column name is built
                        // from the field name and its storage name, and the quoted form from
                        // GetDbColumnName becomes the entry's Name.
                        var schemaFieldStorage = (SchemaMapperFieldStorageSqlServer)schemaField.Storage;
                        // ReSharper disable once PossibleNullReferenceException
                        var dbColumnName = CodeGeneratorHelpers.GetDbColumnName(SchemaMapperBuilder.BuildDbColumnName(schemaField.Name, schemaFieldStorage.Name));
                        m_text.AppendLine("                    schemaObjectFieldQuey.Name = " + CodeGeneratorHelpers.AsLiteral(dbColumnName) + ";");

                        // A query storage carries an EvaluatedValue template in which %TableName%
                        // and %ColumnName% are replaced with this mapper's table name and this
                        // field's column name. For example, the template "%TableName%.%ColumnName%
                        // + 1" with table name T and column name C yields "T.C + 1".
                        if (schemaField.Query.Storage != null)
                        {
                            var schemaFieldQueryStorage = (SchemaMapperFieldQueryStorageSqlServer)schemaField.Query.Storage;

                            var schemaObjectFieldStorage = (SchemaMapperStorageSqlServer)schemaMapper.Storage;
                            var dbTableName = CodeGeneratorHelpers.GetDbTableName(SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, schemaObjectFieldStorage.Name), false);

                            var fieldStorageSqlServer = (SchemaMapperFieldStorageSqlServer)schemaField.Storage;
                            var dbColumnNameField = CodeGeneratorHelpers.GetDbColumnName(SchemaMapperBuilder.BuildDbColumnName(schemaField.Name, fieldStorageSqlServer.Name));

                            // When query storage exists but its EvaluatedValue is null, no
                            // assignment line is emitted, so the runtime property keeps its
                            // default. Only a missing query storage writes an explicit null.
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

                // The identity field is described after the ordinary fields and takes the same
                // steps, but reads everything from IdentityField and its identity-specific storage
                // type. Its Description comes from the mapper rather than from the field.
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

                        // This cast requires the identity field's storage to be a
                        // SchemaMapperIdentityFieldStorageSqlServer. It is not the ordinary field
                        // storage type cast above.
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

                // Closes the object's brace block and its #region, so the next mapper starts a new
                // block.
                m_text.AppendLine("            }");
                m_text.AppendLine("");
                m_text.AppendLine("            #endregion Объект " + schemaMapper.Name);
                m_text.AppendLine("");
            }

            // Ends the static constructor and the provider class once every mapper has been
            // described.
            m_text.AppendLine("        }");
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Emits the partial Mappers registry deriving from BaseSqlServerMappers. Its constructor
        /// forwards connection settings to the base class, runs the OnEnterConstructor hook, builds
        /// a shared select filter factory from the provider's Schema, registers one instance of
        /// each generated mapper class and then runs OnExitConstructor. Every mapper therefore
        /// shares the same factory and exception policy.
        /// </summary>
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
            // The display-name delegate starts as null. GetMapperDisplayName uses ?.Invoke, so a
            // null delegate falls through to WellknownMappers.
            m_text.AppendLine("            m_getMapperDisplayName = null;");
            m_text.AppendLine("");
            m_text.AppendLine("            OnEnterConstructor(context);");
            m_text.AppendLine("");
            // The factory is created only if it is still null after the enter hook. It is built
            // over SqlServerSchemaQueriesProvider.Schema, which ties the registry to the metadata
            // emitted above.
            m_text.AppendLine("            if (m_selectFilterFactory == null)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                var selectFilterContext = new SqlServerMapperSelectFilterContext(SqlServerSchemaQueriesProvider.Schema);");
            m_text.AppendLine("                m_selectFilterFactory = new SqlServerMapperSelectFilterFactory(selectFilterContext);");
            m_text.AppendLine("            }");
            m_text.AppendLine("");

            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // Mappers whose table name can be overridden are created through the four-argument
                // constructor. The (string)null and (Guid?)null casts pick that overload
                // explicitly. Both branches end with a null table name and id, because the
                // two-argument constructor chains to the same overload with the same nulls.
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

            // The exit hook runs after every AddMapper call, so a partial implementation can
            // inspect or adjust the full set of mappers.
            m_text.AppendLine("            OnExitConstructor(context);");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"InvertIf\")]");
            // Display-name lookup tries the optional delegate first. When that yields null, for
            // example because the delegate is unset or does not know the id, it returns whatever
            // WellknownMappers.GetDisplayName gives for the id.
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
            // The two hooks are partial methods without a body here. If no other part of the class
            // implements them, the C# compiler removes both the declarations and their calls from
            // the constructor.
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

        #region Private

        /// <summary>
        /// Builds the C# expression that reads a DTO member: the variable name, a dot and the
        /// public field name, with an optional trailing member access. With varNameDto "item" and
        /// fieldValueAccess "Value", the result is "item.", then the public name, then ".Value". It
        /// is the only instance helper the nested writer needs, which is why that writer keeps a
        /// reference to the generator.
        /// </summary>
        private string GetDtoValueText(string varNameDto, string fieldName, string fieldValueAccess = null)
        {
            fieldValueAccess = fieldValueAccess != null ? "." + fieldValueAccess : "";
            return varNameDto + "." + CodeGeneratorHelpers.GetPublicFieldName(fieldName) + fieldValueAccess;
        }

        /// <summary>
        /// Completes a SELECT or COUNT whose text already ends in "WHERE": it appends the filter,
        /// turns the SQL into a C# literal, splices in the table name and emits the code that sets
        /// CommandText and adds the parameters. A non-null methodParameterNameIdentity selects the
        /// identity mode, with a single key comparison in which methodParameters are ignored.
        /// Otherwise every method parameter is ANDed as a field comparison. Each parameter name
        /// written into the SQL has to match a Parameters.Add call emitted below.
        /// </summary>
        private static void WriteGetQuery(
            MapperCodeText codeText,
            string codeTextTableNameAsInnerText, 
            string columnNameAvailable, 
            string dbColumnNameAvailable,
            SchemaMapperAvailableFieldStorageSqlServer fieldStorageAvailable,
            string dbColumnNameIdentity,
            SchemaMapperIdentityFieldStorageSqlServer fieldStorageIdentity,
            string parameterNameIdentity,
            (string Type, string ParameterName, string Description, SchemaMapperField field, bool isParameterOrNeedCompare)[] methodParameters,
            bool isHideDeleteMode,
            StringBuilder sqlText,
            string methodParameterNameIdentity)
        {
            // Identity mode compares the key column with parameterNameIdentity. The runtime value
            // comes from the method argument named by methodParameterNameIdentity, added further
            // down.
            if (methodParameterNameIdentity != null)
            {
                // Запрос по идентификатору записи.
                sqlText.Append("(" + dbColumnNameIdentity + " = " + parameterNameIdentity + ")");
            }
            else
            {
                // Запрос по списку значений полей.
                for (var j = 0; j < methodParameters.Length; ++j)
                {
                    // Conditions after the first start on a new line with "AND ". A single
                    // parameter produces just one bracketed condition.
                    if (j > 0)
                    {
                        sqlText.AppendLine();
                        sqlText.Append("AND ");
                    }
                    var methodParameter = methodParameters[j];
                    // Field-list mode needs a real field with SqlServer storage on every
                    // parameter. The identity tuple has a null field, so it must only ever reach
                    // this method in identity mode.
                    var fieldStorage = (SchemaMapperFieldStorageSqlServer) methodParameter.field.Storage;

                    // Текст условия.
                    var fieldDbColumnName = SchemaMapperBuilder.BuildDbColumnName(methodParameter.field.Name, fieldStorage.Name);
                    var placeholder = CodeGeneratorHelpers.GetDbColumnName(fieldDbColumnName);
                    // The SQL parameter name is "@" plus the public form of the column name, built
                    // the same way as GetColumnNames.Parameter. That is the name
                    // WriteCommandParameter later registers, so the two must stay in step.
                    var parameterName = "@" + CodeGeneratorHelpers.AsPublicFieldName(fieldDbColumnName);
                    // For nullable columns a plain "=" is never true when either side is NULL, so
                    // a CASE expression is used. It makes a NULL argument match only NULL rows and
                    // a non-NULL argument match equal values. If the parameter is NULL and the
                    // column is NULL, the inner CASE gives 1 and the condition holds. If the
                    // parameter is 5 and the column is NULL, the comparison is unknown, the ELSE
                    // gives 0 and the row is excluded.
                    if (fieldStorage.IsNull)
                    {
                        sqlText.Append(
                            "(" +
                            "CASE WHEN (" + parameterName + " IS NULL) THEN (CASE WHEN (" + placeholder + " IS NULL) THEN 1 ELSE 0 END) " + 
                            "ELSE (CASE WHEN (" + placeholder + " = " + parameterName + ") THEN 1 ELSE 0 END) END = 1" +
                            ")");
                    }
                    else
                    {
                        // Columns declared NOT NULL take a plain equality, which lets SQL Server
                        // use an index on the column directly.
                        sqlText.Append("(" + placeholder + " = " + parameterName + ")");
                    }
                }
            }

            // Видимость.
            string parameterNameAvailable = null;
            // Under AllowSoft or Available delete modes the query also requires the availability
            // column to equal the @Old_ parameter. That parameter is set to true further down, so
            // hidden rows are filtered out.
            if (isHideDeleteMode)
            {
                parameterNameAvailable = "@Old_" + CodeGeneratorHelpers.AsPublicFieldName(columnNameAvailable);
                sqlText.AppendLine();
                sqlText.Append("AND (" + dbColumnNameAvailable + " = " + parameterNameAvailable + ")");
            }

            // Текст запроса.
            var sqlTextAsLiteral =  CodeGeneratorHelpers.AsLiteral(sqlText.ToString());
            // The table name is substituted only after AsLiteral. PlaceHolder consists solely of
            // hex digits and underscores, so it survives literal escaping unchanged. Its
            // replacement closes the literal, concatenates m_tableName and opens a new verbatim
            // literal, so the emitted CommandText reads the table name from the mapper instance at
            // run time.
            sqlTextAsLiteral = sqlTextAsLiteral.Replace(PlaceHolder, codeTextTableNameAsInnerText);
            codeText.Line("command.CommandText = " + sqlTextAsLiteral + ";", true);

            // Параметры.
            if (methodParameterNameIdentity != null)
            {
                // The identity parameter is typed with the identity storage's SqlDbType and takes
                // the method argument directly, with no NULL handling.
                codeText.Line("command.Parameters.Add(\"" + 
                    parameterNameIdentity + 
                    "\", " + 
                    CodeGeneratorHelpers.AsLiteral(fieldStorageIdentity.Type) +
                    ").Value = " + 
                    methodParameterNameIdentity + ";", false);
            }
            else
            {
                // Each field parameter is preceded by a blank line. The tuple's fifth element
                // reaches WriteCommandParameter as its ignoreDbSize flag. Tuple names do not
                // affect conversion, and the callers fill that position with ignoreDbSize, so the
                // flag arrives here under the name isParameterOrNeedCompare.
                foreach (var methodParameter in methodParameters)
                {
                    codeText.Line("", false);
                    WriteCommandParameter(codeText, methodParameter.field, methodParameter.ParameterName, methodParameter.isParameterOrNeedCompare);
                }
            }
            if (isHideDeleteMode)
            {
                // The visibility parameter is always bound to true, which restricts every
                // generated read to rows flagged as available.
                codeText.Line(
                    "command.Parameters.Add(\"" +
                    parameterNameAvailable +
                    "\", " +
                    CodeGeneratorHelpers.AsLiteral(fieldStorageAvailable.Type) +
                    ").Value = true;", false);
            }
        }
        
        /// <summary>
        /// Emits the async single-record getter, returning ValueTask of IMapperDto. The generated
        /// body checks the session, optionally returns a cached hit, opens a command, runs the
        /// SELECT built here plus the WHERE from WriteGetQuery, reads at most one row into a new
        /// DTO, seeds the revision, records cache state and returns the DTO, or null when no row
        /// matched. Exceptions go to CatchExceptionOn with the sync method's name; that handler is
        /// declared by WriteGet, so both must be emitted for the same key.
        /// </summary>
        private static void WriteGetAsync(
            MapperCodeText codeText,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            string columnNameAvailable,
            string dbColumnNameAvailable,
            SchemaMapperAvailableFieldStorageSqlServer fieldStorageAvailable,
            string columnNameIdentity,
            string dbColumnNameIdentity,
            string indexNameIdentity,
            SchemaMapperIdentityFieldStorageSqlServer fieldStorageIdentity,
            string columnNameRevision,
            string dbColumnNameRevision,
            string indexNameRevision,
            SchemaMapperRevisionFieldStorageSqlServer fieldStorageRevision,
            string parameterNameIdentity,
            string methodParameterNameIdentity,
            string methodName, 
            string methodNameNotAsync,
            string methodDescription,
            (string Type, string ParameterName, string Description, SchemaMapperField field, bool isParameterOrNeedCompare)[] methodParameters)
        {
            // Two lists are built from the method parameters. The first is a text such as ", argA,
            // argB" that forwards arguments to the exception handler. The second holds the typed
            // declarations for the signature, headed by the session parameter.
            var methodParametersNamesText = "";
            var methodParameterList = new List<string>
            {
                "IMappersSession session"
            };
            foreach (var methodParameter in methodParameters)
            {
                methodParametersNamesText = methodParametersNamesText + ", " + methodParameter.ParameterName;
                methodParameterList.Add(methodParameter.Type + " " + methodParameter.ParameterName);
            }
            // The cancellation token is always the last parameter and defaults to none, so callers
            // may omit it.
            methodParameterList.Add("CancellationToken cancellationToken = default");
            
            // Документация метода.
            codeText.Line(
                "/// <summary>" + "\r\n" + 
                "/// " + methodDescription);
                
            
            // Both AllowSoft and Available count as hiding modes. The flag drives the doc remark,
            // the extra WHERE condition and the fixed true value assigned to the DTO's
            // availability member.
            var isHideDeleteMode = schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;
            if (isHideDeleteMode)
            {
                codeText.Line("/// ВАЖНО : Получение не учитывает скрытые записи.");
            }
            
            codeText.Line(
                "/// </summary>" + "\r\n" + 
                "/// <param name=\"session\">Сессия БД.</param>");
            
            foreach (var methodParameter in methodParameters)
            {
                codeText.Line("/// <param name=\"" + methodParameter.ParameterName + "\">" + methodParameter.Description + "</param>");
            }
            
            codeText.Line("/// <param name=\"cancellationToken\">Токен отмены.</param>");
            if (isHideDeleteMode)
            {
                codeText.Line("/// <returns>Возвращает <see langword=\"true\" /> если записи существует иначе возвращает <see langword=\"null\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                codeText.Line("/// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует.</returns>");
            }
            codeText
                .Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]")
                .Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]")
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]")
                .Line("public virtual async ValueTask<IMapperDto> " + methodName + "(")
                .MethodParameters(methodParameterList.ToArray())
                .BeginMethod()

                // Проверка параметров.
                .AssertArgementNotNull("session")
                
                .BeginMethodBody();
                
                // Кеширование.
                if (methodParameterNameIdentity != null && schemaMapper.IsCached)
                {
                    // The cache is consulted only for identity lookups on cached mappers.
                    // Alternate-key lookups always reach the database.
                    codeText.Line("if (TryGetFromCache(" + methodParameterNameIdentity + ", out var cacheResult))")
                        .BeginScope()
                        .Line("return (cacheResult);")
                        .EndScope()
                        .Line();
                }
                
                // Текст запроса.
                codeText.Line("var typedSession = (ISqlServerMappersSession)session;")
                    .Line()
                    .Line("// ReSharper disable once ConvertToUsingDeclaration")
                    .Line("var command = await typedSession.CreateCommandAsync(cancellationToken).ConfigureAwait(false);")
                    .Line("await using (command.ConfigureAwait(false))")
                    .BeginScope()
                    .Line("command.CommandType = CommandType.Text;");
                
                // Текст запроса.
                var sqlText = new StringBuilder();
                // The column list is identity, then revision if present, then each field in schema
                // order. The reader code below reads columns in that same order, which
                // CommandBehavior.SequentialAccess requires, since it only allows increasing
                // column ordinals. Reordering either list alone would break reads.
                sqlText.AppendLine("SELECT");
                sqlText.Append(dbColumnNameIdentity);
                if (schemaMapper.RevisionField != null)
                {
                    sqlText.AppendLine(",");
                    sqlText.Append(dbColumnNameRevision);
                }
                foreach (var field in schemaMapper.Fields)
                {
                    var fieldStorage = (SchemaMapperFieldStorageSqlServer) field.Storage;
                    var fieldDbColumnName = SchemaMapperBuilder.BuildDbColumnName(field.Name, fieldStorage.Name);
                    var placeholder = CodeGeneratorHelpers.GetDbColumnName(fieldDbColumnName);
                    sqlText.AppendLine(",");
                    sqlText.Append(placeholder);
                }
                sqlText.AppendLine("");
                // PlaceHolder stands in for the table name until WriteGetQuery has turned the SQL
                // into a literal and spliced in the m_tableName reference.
                sqlText.AppendLine("FROM " + PlaceHolder + " WHERE");
                WriteGetQuery(
                    codeText,
                    codeTextTableNameAsInnerText,
                    columnNameAvailable, 
                    dbColumnNameAvailable,
                    fieldStorageAvailable,
                    dbColumnNameIdentity,
                    fieldStorageIdentity,
                    parameterNameIdentity,
                    methodParameters,
                    isHideDeleteMode,
                    sqlText,
                    methodParameterNameIdentity);
                
                // Получение данных.
                codeText.Line()
                    .Line("var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult, cancellationToken).ConfigureAwait(false);")
                    .Line("await using (reader.ConfigureAwait(false))")
                    .BeginScope()
                    .Line("if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))")
                    .BeginScope();
                
                // Индексы колонок запроса.
                codeText.Line("var " + indexNameIdentity + " = reader.GetOrdinal(\"" + columnNameIdentity + "\");");
                // Ordinals are looked up by the unquoted column names that SqlDataReader reports.
                // The index variables follow the "index" plus public field name pattern that the
                // value reads below rely on.
                if (schemaMapper.RevisionField != null)
                {
                    codeText.Line("var " + indexNameRevision + " = reader.GetOrdinal(\"" + columnNameRevision + "\");");
                }
                
                foreach (var field in schemaMapper.Fields)
                {
                    var fieldStorage = (SchemaMapperFieldStorageSqlServer) field.Storage;
                    var fieldDbColumnName = SchemaMapperBuilder.BuildDbColumnName(field.Name, fieldStorage.Name);
                    // The raw column name from BuildDbColumnName is used, not the quoted form,
                    // because GetOrdinal matches the result-set column name and not SQL syntax.
                    codeText.Line("var index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = reader.GetOrdinal(\"" + fieldDbColumnName + "\");");
                }
                
                codeText.Line()
                    .PragmaWarningDisableBegin("IDE0017", "Simplify object initialization")
                    .Line("var result = new " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "();")
                    .PragmaWarningDisableEnd("IDE0017", "Simplify object initialization")
                    .Line()
                    .Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.IdentityField.Name) + " = " +
                        CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorageIdentity.Type, indexNameIdentity, schemaMapper.IdentityField.Type) + ";");
                // The availability column is not selected. In hiding mode the WHERE clause already
                // guarantees it is true, so the DTO member is set to true directly.
                if (isHideDeleteMode)
                {
                    codeText.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.AvailableField.Name) + " = true;");
                }
                if (schemaMapper.RevisionField != null)
                {
                    codeText.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.RevisionField.Name) + " = " +
                        CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorageRevision.Type, indexNameRevision, schemaMapper.RevisionField.Type) + ";");
                }
                foreach (var field in schemaMapper.Fields)
                {
                    var fieldStorage = (SchemaMapperFieldStorageSqlServer) field.Storage;

                    // Nullable columns are checked with IsDBNull first and get the member type's
                    // default on NULL, because reading a NULL through a typed getter throws.
                    if (fieldStorage.IsNull)
                    {
                        codeText.Line("if (reader.IsDBNull(index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + "))")
                            .BeginScope()
                            .Line("result." + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = default;")
                            .EndScope()
                            .Line("else")
                            .BeginScope()
                            .Line("result." + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = " +
                                  CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorage.Type, "index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name), field.Type) + ";")
                            .EndScope();
                    }
                    else
                    {
                        codeText.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = " +
                                      CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorage.Type, "index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name), field.Type) + ";");
                    }
                }
                    
                // SeedRevision runs after all fields are read and receives the revision value just
                // stored in the DTO.
                if (schemaMapper.RevisionField != null)
                {
                    codeText.Line()
                        .Line("SeedRevision(result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.RevisionField.Name) + ");");
                }
                
                // For cached mappers the freshly read DTO is registered with AddActualState
                // through the typed session before it is returned.
                if (schemaMapper.IsCached)
                {
                    codeText.Line()
                        .Line("AddActualState(typedSession, result);");
                }
                
                // The first return sits inside the row-found branch. Closing the two scopes leaves
                // the reader block, so the following null return runs only when ReadAsync found no
                // row.
                codeText.Line()
                    .Line("return ((IMapperDto)result);")
                    .EndScope()
                    .EndScope();

                codeText.Line()
                    .Line("return ((IMapperDto)null);")
                    .EndScope();

                // The async body wrapper calls the sync method's CatchExceptionOn handler with the
                // session, the exception and the forwarded argument names.
                codeText.EndMethodBodyAsync(() =>
                {
                    codeText.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");");
                }, "session");
                codeText.EndMethod();
        }

        /// <summary>
        /// Emits an async iterator returning IAsyncEnumerable of the actual DTO type. Command
        /// creation, reader opening with ordinal lookup, and each row read are each wrapped in a
        /// critical section that reports failures through CatchExceptionOn. The yield return sits
        /// outside those sections, inside only try/finally blocks, which is where C# allows yield
        /// return. The finally blocks dispose the reader and then the command.
        /// </summary>
        private static void WriteGetEnumeratorAsync(
            MapperCodeText codeText,
            SchemaMapper schemaMapper, 
            string codeTextTableNameAsInnerText,
            string columnNameAvailable,
            string dbColumnNameAvailable,
            SchemaMapperAvailableFieldStorageSqlServer fieldStorageAvailable,
            string columnNameIdentity,
            string dbColumnNameIdentity,
            string indexNameIdentity,
            SchemaMapperIdentityFieldStorageSqlServer fieldStorageIdentity,
            string columnNameRevision,
            string dbColumnNameRevision,
            string indexNameRevision,
            SchemaMapperRevisionFieldStorageSqlServer fieldStorageRevision,
            string parameterNameIdentity,
            string methodName, 
            string methodNameNotAsync, 
            string methodDescription, 
            (string Type, string ParameterName, string Description, SchemaMapperField field, bool isParameterOrNeedCompare)[] methodParameters)
        {
            var methodParametersNamesText = "";
            var methodParameterList = new List<string>
            {
                "IMappersSession session"
            };
            foreach (var methodParameter in methodParameters)
            {
                methodParametersNamesText = methodParametersNamesText + ", " + methodParameter.ParameterName;
                methodParameterList.Add(methodParameter.Type + " " + methodParameter.ParameterName);
            }
            // EnumeratorCancellation lets a token passed through WithCancellation on the returned
            // sequence reach this parameter.
            methodParameterList.Add("[EnumeratorCancellation] CancellationToken cancellationToken = default");
            
            // Документация метода.
            codeText.Line(
                "/// <summary>" + "\r\n" + 
                "/// " + methodDescription);
                
            
            var isHideDeleteMode = schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;
            if (isHideDeleteMode)
            {
                codeText.Line("/// ВАЖНО : Выбор не учитывает скрытые записи.");
            }
            
            codeText.Line(
                "/// </summary>" + "\r\n" + 
                "/// <param name=\"session\">Сессия БД.</param>");
            
            foreach (var methodParameter in methodParameters)
            {
                codeText.Line("/// <param name=\"" + methodParameter.ParameterName + "\">" + methodParameter.Description + "</param>");
            }
            
            codeText.Line("/// <param name=\"cancellationToken\">Токен отмены.</param>");
            if (isHideDeleteMode)
            {
                codeText.Line("/// <returns>Возвращает итератор всех выбраных записей кроме скрытых записей.</returns>");
            }
            else
            {
                codeText.Line("/// <returns>Возвращает итератор всех выбраных записей.</returns>");
            }

            codeText.Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]")
                .Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]")
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]")
                .Line("public virtual async IAsyncEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> " + methodName + "(")
                .MethodParameters(methodParameterList.ToArray())
                .BeginMethod()

                // Проверка параметров.
                .AssertArgementNotNull("session");

                // The command variable is declared before the try so the outer finally can dispose
                // it even after the iterator has yielded.
                codeText
                    .Line()
                    .Line("SqlCommand command = null;")
                    .Line("try")
                    .BeginScope()
                    .BeginCriticalSection()
                    .Line("var typedSession = (ISqlServerMappersSession) session;")
                    .Line()
                    .Line("// ReSharper disable once PossibleNullReferenceException")
                    .Line("command = await typedSession.CreateCommandAsync(cancellationToken).ConfigureAwait(false);")
                    .Line("command.CommandType = CommandType.Text;");
                
                // Текст запроса.
                var sqlText = new StringBuilder();
                sqlText.AppendLine("SELECT");
                sqlText.Append(dbColumnNameIdentity);
                if (schemaMapper.RevisionField != null)
                {
                    sqlText.AppendLine(",");
                    sqlText.Append(dbColumnNameRevision);
                }
                foreach (var field in schemaMapper.Fields)
                {
                    var fieldStorage = (SchemaMapperFieldStorageSqlServer) field.Storage;
                    var fieldDbColumnName = SchemaMapperBuilder.BuildDbColumnName(field.Name, fieldStorage.Name);
                    var placeholder = CodeGeneratorHelpers.GetDbColumnName(fieldDbColumnName);
                    sqlText.AppendLine(",");
                    sqlText.Append(placeholder);
                }
                sqlText.AppendLine("");
                sqlText.AppendLine("FROM " + PlaceHolder + " WHERE");
                // Passing null for the identity parameter name forces field-list mode, so
                // collection iterators always filter by their parameter fields.
                WriteGetQuery(
                    codeText,
                    codeTextTableNameAsInnerText,
                    columnNameAvailable, 
                    dbColumnNameAvailable,
                    fieldStorageAvailable,
                    dbColumnNameIdentity,
                    fieldStorageIdentity,
                    parameterNameIdentity,
                    methodParameters,
                    isHideDeleteMode,
                    sqlText, 
                    null);
                codeText
                    .EndCriticalSectionAsync(() =>
                    {
                        codeText.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");");
                    }, "session")
                    
                    .Line()
                    .Line("SqlDataReader reader = null;")
                    .Line("try")
                    .BeginScope()
                    .Line("int " + indexNameIdentity + ";");
                if (schemaMapper.RevisionField != null)
                {
                    codeText.Line("int " + indexNameRevision + ";");
                }
                foreach (var field in schemaMapper.Fields)
                {
                    codeText.Line("int index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + ";");
                }
                // When the iterator must update the cache, a separate typedSession variable is
                // declared here for the AddActualState call inside the loop.
                if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                {
                    codeText.Line("ISqlServerMappersSession typedSession;");
                }
                codeText.BeginCriticalSection();
                    if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                    {
                        codeText.Line("typedSession = (ISqlServerMappersSession) session;");
                    }
                    // Ordinals are resolved once, right after the reader opens, and reused for
                    // every row.
                    codeText.Line("reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult, cancellationToken).ConfigureAwait(false);")
                        .Line(indexNameIdentity + " = reader.GetOrdinal(\"" + columnNameIdentity + "\");");
                    if (schemaMapper.RevisionField != null)
                    {
                        codeText.Line(indexNameRevision + " = reader.GetOrdinal(\"" + columnNameRevision + "\");");
                    }
                    foreach (var field in schemaMapper.Fields)
                    {
                        var fieldStorage = (SchemaMapperFieldStorageSqlServer) field.Storage;
                        var fieldDbColumnName = SchemaMapperBuilder.BuildDbColumnName(field.Name, fieldStorage.Name);
                        codeText.Line("index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = reader.GetOrdinal(\"" + fieldDbColumnName + "\");");
                    }
                codeText.EndCriticalSectionAsync(() =>
                {
                    codeText.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");");
                }, "session")
                    .Line()
                    .Line("while (true)")
                    .BeginScope()
                    .Line(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " result;")
                    .BeginCriticalSection()
                    .Line("var hasRecord = await reader.ReadAsync(cancellationToken).ConfigureAwait(false);")
                    .Line("if (hasRecord == false)")
                    .BeginScope()
                    .Line("break;")
                    .EndScope()
                    .PragmaWarningDisableBegin("IDE0017", "Simplify object initialization")
                    .Line("result = new " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "();")
                    .PragmaWarningDisableEnd("IDE0017", "Simplify object initialization")
                    .Line()
                    .Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.IdentityField.Name) + " = " +
                        CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorageIdentity.Type, indexNameIdentity, schemaMapper.IdentityField.Type) + ";");

                    // Видимость.
                    if (isHideDeleteMode)
                    {
                        // The availability member is set to true without reading the column, for
                        // the same reason as in the single-record getter.
                        codeText.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.AvailableField.Name) + " = true;");
                    }
                    
                    // Доп. поля.
                    if (schemaMapper.RevisionField != null)
                    {
                        // In the iterator, SeedRevision follows each row's revision read directly,
                        // before the ordinary fields are read.
                        codeText.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.RevisionField.Name) + " = " +
                                      CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorageRevision.Type, indexNameRevision, schemaMapper.RevisionField.Type) + ";")
                            .Line("SeedRevision(result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.RevisionField.Name) + ");");
                    }
                    
                    // Поля.
                    foreach (var field in schemaMapper.Fields)
                    {
                        var fieldStorage = (SchemaMapperFieldStorageSqlServer) field.Storage;

                        if (fieldStorage.IsNull)
                        {
                            codeText.Line("if (reader.IsDBNull(index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + "))")
                                .BeginScope()
                                .Line("result." + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = default;")
                                .EndScope()
                                .Line("else")
                                .BeginScope()
                                .Line("result." + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = " +
                                    CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorage.Type, "index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name), field.Type) + ";")
                                .EndScope();
                        }
                        else
                        {
                            codeText.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = " +
                                          CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorage.Type, "index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name), field.Type) + ";");
                        }
                    }
                codeText.EndCriticalSectionAsync(() =>
                {
                    codeText.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");");
                }, "session");
                // Cache updates from iteration are opt-in through UpdateCacheOnEnumerator on top
                // of IsCached, and run outside the critical section, just before the yield.
                if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                {
                    codeText
                        .Line()
                        .Line("AddActualState(typedSession, result);");
                }
                // Disposal order is reader first, then command. Both use SilentDisposeAsync inside
                // finally blocks, so disposal also runs when the consumer stops early.
                codeText
                    .Line()
                    .Line("yield return (result);")
                    .EndScope()
                    .EndScope()
                    .Line("finally")
                    .BeginScope()
                    .Line("await reader.SilentDisposeAsync().ConfigureAwait(false);")
                    .EndScope()
                    .EndScope()
                    .Line("finally")
                    .BeginScope()
                    .Line("await command.SilentDisposeAsync().ConfigureAwait(false);")
                    .EndScope()
                    .EndMethod();
        }

        #endregion

#nullable enable
#pragma warning disable CA1062
		/// <summary>
		/// Заглушка для подстановки имени таблицы.
		/// </summary>
		private static readonly string PlaceHolder = $"_{Guid.NewGuid():N}_";

		/// <summary>
		/// [Признак существования объектов мапперов в базе данных] - КЭШ.<br />
		/// Записывает метод проверки существования записи в таблице.
		/// </summary>
		/// <param name="codeText">Генератор кода.</param>
		/// <param name="schemaMapper">Элемент схемы.</param>
		/// <param name="codeTextTableNameAsInnerText">Полное не обрамлённое имя таблицы.</param>
		/// <param name="columnNameAvailable">Имя столбца признака существования записи в таблице.</param>
		/// <param name="dbColumnNameAvailable">Квалифицированно имя БД столбца признака существования записи в таблице.</param>
		/// <param name="fieldStorageAvailable">Признак поля типа [bool?] используемого для хранения признака существования в таблице.</param>
		/// <param name="dbColumnNameIdentity">Квалифицированно имя БД столбца первичного ключа таблицы.</param>
		/// <param name="fieldStorageIdentity">Поле типа первичный ключ для хранения его в БД.</param>
		/// <param name="parameterNameIdentity">Имя параметра/переменной первичного ключа.</param>
		/// <param name="methodParameterNameIdentity">Имя входного параметра метода с первичным ключом.</param>
		/// <param name="methodName">Название метода.</param>
		/// <param name="methodDescription">Описание метода.</param>
		/// <param name="methodParameters">Ручные параметры метода.</param>
		private static void WriteExists(
			MapperCodeText codeText,
			SchemaMapper schemaMapper,
			in string codeTextTableNameAsInnerText,
			in string columnNameAvailable,
			in string dbColumnNameAvailable,
			SchemaMapperAvailableFieldStorageSqlServer fieldStorageAvailable,
			in string dbColumnNameIdentity,
			SchemaMapperIdentityFieldStorageSqlServer fieldStorageIdentity,
			in string parameterNameIdentity /*Не проверять на null!*/,
			string? methodParameterNameIdentity /*Не проверять на null!*/,
			string methodName,
			string methodDescription,
			params (/* Тип.           */string type,
			        /* Наименование.  */string name,
			        /* Описание.      */string description,
			        /* В таблице.     */SchemaMapperField field,
			        /* Над таблицей.  */bool overTable)[] methodParameters)
		{
			#region Params: methodParameters

			// Three parameter forms are built: typed text such as ", long id" for the partial
			// handler's signature, plain names such as ", id" for the call into the handler, and a
			// declaration list headed by the session for the public method.
			var methodParametersText = "";
			var methodParametersNamesText = "";
			var methodParametersForCallCatch = new List<string>
			{
				"IMappersSession session"
			};

			foreach (var (type, name, description, field, overTable) in methodParameters)
			{
				methodParametersText += ", " + type + " " + name;
				methodParametersNamesText += ", " + name;
				methodParametersForCallCatch.Add(type + " " + name);
			}

			#endregion

			#region Declarations: catch handler

			// The sync Exists writer declares the partial CatchExceptionOn handler for its method
			// name. WriteExistsAsync emits no declaration and calls this one through
			// methodNameNotAsync, so the sync variant must be generated for every async one.
			codeText
				.Line("/// <summary>", false)
				.Line("/// Обработка исключения мапппера в методе <see cref=\"" + methodName + "\"/>.", false)
				.Line("/// </summary>", false)
				.Line("/// <param name=\"session\">Сессия БД.</param>", false)
				.Line("/// <param name=\"exception\">Исключение мапппера.</param>", false);

			foreach (var (type, name, description, field, overTable) in methodParameters)
			{
				codeText
					.Line("/// <param name=\"" + name + "\">" + description + "</param>", false);
			}

			codeText
				.Line("partial void CatchExceptionOn" + methodName + "(IMappersSession session, Exception exception" + methodParametersText + ");", false)
				.Line();

			#endregion

			#region Declaration: method head

			codeText
				.Line("/// <summary>\r\n" + // [TAGSDOCOPEN]
				      "/// " + methodDescription, false);

			// Under the hiding delete modes the doc warns that hidden records count as absent.
			if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft ||
				schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
			{
				codeText
					.Line("/// ВАЖНО : Проверка не учитывает скрытые записи.", false);
			}

			codeText
				.Line("/// </summary>\r\n" +
				      "/// <param name=\"session\">Сессия БД.</param>", false);

			foreach (var (type, name, description, field, overTable) in methodParameters)
			{
				codeText
					.Line("/// <param name=\"" + name + "\">" + description + "</param>", false);
			}

			if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft ||
			    schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
			{
				codeText
					.Line(
						"/// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует или скрыта.</returns>",
						false); // [TAGSDOCCLOSE]
			}
			else
			{
				codeText
					.Line(
						"/// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует.</returns>",
						false); // [TAGSDOCCLOSE]
			}

			// The generated method is public virtual and returns bool. Its parameters are the
			// session followed by the key parameters.
			codeText
				.Line("public virtual bool " + methodName + "(", false)
				.MethodParameters(methodParametersForCallCatch.ToArray())
				.BeginMethod();

			#endregion

			#region Scope: method

			// The command is created synchronously and disposed by the using block. The generated
			// code relies on the session implementing ISqlServerMappersSession.
			codeText
				.AssertArgementNotNull("session")
				.BeginMethodBody()
				.Line(new[]
				{
					"var typedSession = (ISqlServerMappersSession) session;",
					"",
					"// ReSharper disable once ConvertToUsingDeclaration",
					"using (var command = typedSession.CreateCommand()) "
				})
				.BeginScope()
				.Line("command.CommandType = CommandType.Text;", false);

			// WriteExistsQuery writes the SELECT TOP (1) query together with its parameters into
			// the open command scope.
			WriteExistsQuery(
				codeText,
				schemaMapper,
				codeTextTableNameAsInnerText,
				columnNameAvailable,
				dbColumnNameAvailable,
				fieldStorageAvailable,
				dbColumnNameIdentity,
				fieldStorageIdentity,
				parameterNameIdentity,
				methodParameters);

			// Existence is simply whether Read returns a row. The query selects at most one
			// constant row, so no column is read.
			codeText
				.Line(new[]
				{
					"",
					"using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult)) "
				})
				.BeginScope()
				.Line("var result = reader.Read();", false);

			// For identity checks on cached mappers, a miss evicts the id from the cache and from
			// the session's actual state, so a later Get cannot return a record the database no
			// longer shows, including one that is now hidden.
			if (methodParameterNameIdentity is not null &&
			    schemaMapper.IsCached)
			{
				codeText
					.Line()
					.Line("if (false == result)", false)
					.BeginScope()
					.Line("Remove(" + methodParameterNameIdentity + ");", false)
					.Line("RemoveActualState(typedSession, " + methodParameterNameIdentity + ");", false)
					.EndScope(1);
			}

			// EndScope(2) closes the reader and the command blocks before the method body wrapper
			// adds the exception handling that calls CatchExceptionOn.
			codeText
				.Line(new[]
				{
					"",
					"return (result);"
				})
				.EndScope(2) //Scope: using command, using reader.
				.EndMethodBody(() => codeText
					.Line("CatchExceptionOn" + methodName + "(session, exception" + methodParametersNamesText + ");", false)
				, "session")
				.EndMethod();

			#endregion
		}

		/// <summary>
		/// [Признак существования объектов мапперов в базе данных] - КЭШ.<br />
		/// Записывает метод проверки существования записи в таблице.
		/// </summary>
		/// <param name="codeText">Генератор кода.</param>
		/// <param name="schemaMapper">Элемент схемы.</param>
		/// <param name="codeTextTableNameAsInnerText">Полное не обрамлённое имя таблицы.</param>
		/// <param name="columnNameAvailable">Имя столбца признака существования записи в таблице.</param>
		/// <param name="dbColumnNameAvailable">Квалифицированно имя БД столбца признака существования записи в таблице.</param>
		/// <param name="fieldStorageAvailable">Признак поля типа [bool?] используемого для хранения признака существования в таблице.</param>
		/// <param name="dbColumnNameIdentity">Квалифицированно имя БД столбца первичного ключа таблицы.</param>
		/// <param name="fieldStorageIdentity">Поле типа первичный ключ для хранения его в БД.</param>
		/// <param name="parameterNameIdentity">Имя параметра/переменной первичного ключа.</param>
		/// <param name="methodParameterNameIdentity">Имя входного параметра метода с первичным ключом.</param>
		/// <param name="methodName">Название метода.</param>
		/// <param name="methodNameNotAsync">Название метода НЕ асинхронного аналога.</param>
		/// <param name="methodDescription">Описание метода.</param>
		/// <param name="methodParameters">Ручные параметры метода.</param>
		private static void WriteExistsAsync(
			MapperCodeText codeText,
			SchemaMapper schemaMapper,
			in string codeTextTableNameAsInnerText,
			in string columnNameAvailable,
			in string dbColumnNameAvailable,
			SchemaMapperAvailableFieldStorageSqlServer fieldStorageAvailable,
			in string dbColumnNameIdentity,
			SchemaMapperIdentityFieldStorageSqlServer fieldStorageIdentity,
			in string parameterNameIdentity /*Не проверять на null!*/,
			string? methodParameterNameIdentity /*Не проверять на null!*/,
			string methodName,
			string methodNameNotAsync,
			string methodDescription,
			params (/* Тип.           */string type,
			        /* Наименование.  */string name,
			        /* Описание.      */string description,
			        /* В таблице.     */SchemaMapperField field,
			        /* Над таблицей.  */bool overTable)[] methodParameters)
		{
			#region Params: methodParameters

			// Unlike the sync writer, no typed parameter text is built, because this variant
			// declares no exception handler of its own.
			var methodParametersNamesText = "";
			var methodParametersForCallCatch = new List<string>
			{
				"IMappersSession session"
			};

			foreach (var (type, name, description, field, overTable) in methodParameters)
			{
				methodParametersNamesText += ", " + name;
				methodParametersForCallCatch.Add(type + " " + name);
			}

			// The token goes last, after the key parameters, with a default value.
			methodParametersForCallCatch
				.Add("CancellationToken cancellationToken = default");

			#endregion

			#region Declaration: method head

			codeText
				.Line("/// <summary>\r\n" + // [TAGSDOCOPEN]
				"/// " + methodDescription, false);

			if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft ||
				schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
			{
				codeText
					.Line("/// ВАЖНО : Проверка не учитывает скрытые записи.", false);
			}

			codeText
				.Line("/// </summary>\r\n" +
					  "/// <param name=\"session\">Сессия БД.</param>", false);

			foreach (var (type, name, description, field, overTable) in methodParameters)
			{
				codeText
					.Line("/// <param name=\"" + name + "\">" + description + "</param>", false);
			}

			codeText
				.Line("/// <param name=\"cancellationToken\">Токен отмены.</param>", false);

			if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft ||
			    schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
			{
				codeText
					.Line(
						"/// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует или скрыта.</returns>",
						false); // [TAGSDOCCLOSE]
			}
			else
			{
				codeText
					.Line(
						"/// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует.</returns>",
						false); // [TAGSDOCCLOSE]
			}

			codeText
				.Line("public virtual async ValueTask<bool> " + methodName + "(", false)
				.MethodParameters(methodParametersForCallCatch.ToArray())
				.BeginMethod();

			#endregion

			#region Scope: method

			// The same steps as the sync Exists, using CreateCommandAsync and await using so
			// command disposal is asynchronous.
			codeText
				.AssertArgementNotNull("session")
				.BeginMethodBody()
				.Line(new[]
				{
					"var typedSession = (ISqlServerMappersSession) session;",
					"",
					"var command = await typedSession.CreateCommandAsync(cancellationToken).ConfigureAwait(false);",
					"// ReSharper disable once ConvertToUsingDeclaration",
					"await using (command.ConfigureAwait(false))"
				})
				.BeginScope()
				.Line("command.CommandType = CommandType.Text;", false);

			WriteExistsQuery(
				codeText,
				schemaMapper,
				codeTextTableNameAsInnerText,
				columnNameAvailable,
				dbColumnNameAvailable,
				fieldStorageAvailable,
				dbColumnNameIdentity,
				fieldStorageIdentity,
				parameterNameIdentity,
				methodParameters);

			codeText
				.Line(new[]
				{
					"",
					"var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult, cancellationToken).ConfigureAwait(false);",
					"await using (reader.ConfigureAwait(false))"
				})
				.BeginScope()
				.Line("var result = await reader.ReadAsync(cancellationToken).ConfigureAwait(false);", false);

			// Same cache eviction rule as the sync variant: only for identity checks on cached
			// mappers, and only when no row was found.
			if (methodParameterNameIdentity is not null &&
			    schemaMapper.IsCached)
			{
				codeText
					.Line()
					.Line("if (false == result)", false)
					.BeginScope()
					.Line("Remove(" + methodParameterNameIdentity + ");", false)
					.Line("RemoveActualState(typedSession, " + methodParameterNameIdentity + ");", false)
					.EndScope(1);
			}

			// Exceptions are passed to the handler named after the sync method, which WriteExists
			// has declared.
			codeText
				.Line(new[]
				{
					"",
					"return (result);"
				})
				.EndScope(2) //Scope: using command, using reader.
				.EndMethodBodyAsync(() => codeText
					.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");", false)
				, "session")
				.EndMethod();

			#endregion
		}

		/// <summary>
		/// Записывает метод получения количества записей.
		/// </summary>
		/// <param name="codeText">Генератор кода.</param>
		/// <param name="schemaMapper">Элемент схемы.</param>
		/// <param name="codeTextTableNameAsInnerText">Полное не обрамлённое имя таблицы.</param>
		/// <param name="columnNameAvailable">Имя столбца признака существования записи в таблице.</param>
		/// <param name="dbColumnNameAvailable">Квалифицированно имя БД столбца признака существования записи в таблице.</param>
		/// <param name="fieldStorageAvailable">Признак поля типа [bool?] используемого для хранения признака существования в таблице.</param>
		/// <param name="dbColumnNameIdentity">Квалифицированно имя БД столбца первичного ключа таблицы.</param>
		/// <param name="fieldStorageIdentity">Поле типа первичный ключ для хранения его в БД.</param>
		/// <param name="parameterNameIdentity">Имя параметра/переменной первичного ключа.</param>
		/// <param name="methodParameterNameIdentity">Имя входного параметра метода с первичным ключом.</param>
		/// <param name="methodName">Название метода.</param>
		/// <param name="methodDescription">Описание метода.</param>
		/// <param name="methodParameters">Ручные параметры метода.</param>
		private static void WriteGetCount(
			MapperCodeText codeText,
			SchemaMapper schemaMapper,
			in string codeTextTableNameAsInnerText,
			in string columnNameAvailable,
			in string dbColumnNameAvailable,
			SchemaMapperAvailableFieldStorageSqlServer fieldStorageAvailable,
			in string dbColumnNameIdentity,
			SchemaMapperIdentityFieldStorageSqlServer fieldStorageIdentity,
			in string parameterNameIdentity /*Не проверять на null!*/,
			string? methodParameterNameIdentity /*Не проверять на null!*/,
			string methodName,
			string methodDescription,
			params (/* Тип.           */string type,
			/* Наименование.  */string name,
			/* Описание.      */string description,
			/* В таблице.     */SchemaMapperField field,
			/* Над таблицей.  */bool overTable)[] methodParameters)
		{
			#region Params: methodParameters

			// Builds the same three parameter forms as WriteExists. The typed form feeds the
			// handler declaration below, which WriteGetCountAsync later calls.
			var methodParametersText = "";
			var methodParametersNamesText = "";
			var methodParametersForCallCatch = new List<string>
			{
				"IMappersSession session"
			};

			foreach (var (type, name, description, field, overTable) in methodParameters)
			{
				methodParametersText += ", " + type + " " + name;
				methodParametersNamesText += ", " + name;
				methodParametersForCallCatch.Add(type + " " + name);
			}

			#endregion

			#region Declarations: catch handler

			// Declares the partial exception handler for the count method, with the session, the
			// exception and each key parameter.
			codeText
				.Line("/// <summary>", false)
				.Line("/// Обработка исключения мапппера в методе <see cref=\"" + methodName + "\"/>.", false)
				.Line("/// </summary>", false)
				.Line("/// <param name=\"session\">Сессия БД.</param>", false)
				.Line("/// <param name=\"exception\">Исключение мапппера.</param>", false);

			foreach (var (type, name, description, field, overTable) in methodParameters)
			{
				codeText
					.Line("/// <param name=\"" + name + "\">" + description + "</param>", false);
			}

			codeText
				.Line("partial void CatchExceptionOn" + methodName + "(IMappersSession session, Exception exception" + methodParametersText + ");", false)
				.Line();

			#endregion

			#region Declaration: method

			codeText
				.Line("/// <summary>\r\n/// " + methodDescription, false);

			// The same hiding rule as the getters: AllowSoft or Available excludes unavailable
			// rows from the count.
			var deletingOnlyActual =
				schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft ||
				schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;

			if (deletingOnlyActual)
			{
				codeText.Line("/// ВАЖНО : Получение не учитывает скрытые записи.", false);
			}

			codeText
				.Line("/// </summary>\r\n" +
					  "/// <param name=\"session\">Сессия БД.</param>", false);

			foreach (var (type, name, description, field, overTable) in methodParameters)
			{
				codeText
					.Line("/// <param name=\"" + name + "\">" + description + "</param>", false);
			}

			codeText
				.Line("/// <returns>Возвращает количество записей коллекции.</returns>", false)

				.Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]", false)
				.Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]", false)
				.Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]", false)
				.Line("public virtual long " + methodName + "(", false)
				.MethodParameters(methodParametersForCallCatch.ToArray())
				.BeginMethod();

			#endregion

			#region Scope: method

			codeText
				.AssertArgementNotNull("session")
				.BeginMethodBody();

			codeText
				.Line("var typedSession = (ISqlServerMappersSession)session;", false)
				.Line()
				.Line("// ReSharper disable once ConvertToUsingDeclaration", false)
				.Line("using (var command = typedSession.CreateCommand())", false)
				.BeginScope()
				.Line("command.CommandType = CommandType.Text;", false);

			// The count query starts with COUNT(*) and its WHERE clause comes from WriteGetQuery.
			// The callers shown pass null for the identity name, so the field-list mode applies.
			var sb = new StringBuilder();
			sb.AppendLine("SELECT COUNT(*) FROM " + PlaceHolder + " WHERE");

			WriteGetQuery(
				codeText,
				codeTextTableNameAsInnerText,
				columnNameAvailable,
				dbColumnNameAvailable,
				fieldStorageAvailable,
				dbColumnNameIdentity,
				fieldStorageIdentity,
				parameterNameIdentity,
				methodParameters,
				deletingOnlyActual,
				sb,
				methodParameterNameIdentity);

			// In SQL Server COUNT(*) returns int, so the scalar is unboxed as int and then widened
			// to the method's long return type.
			codeText
				.Line()
				.Line("var temp = command.ExecuteScalar();", false)
				.Line()
				.Line("// ReSharper disable once PossibleNullReferenceException", false)
				.Line("var result = (int)temp;", false)
				.Line()
				.Line("return (result);", false)
				.EndScope(1) // Scope: using command
				.EndMethodBody(() => codeText
					.Line("CatchExceptionOn" + methodName + "(session, exception" + methodParametersNamesText + ");", false)
				, "session")
				.EndMethod();
			#endregion
		}

		/// <summary>
		/// Записывает метод получения количества записей асинхронно.
		/// </summary>
		/// <param name="codeText">Генератор кода.</param>
		/// <param name="schemaMapper">Элемент схемы.</param>
		/// <param name="codeTextTableNameAsInnerText">Полное не обрамлённое имя таблицы.</param>
		/// <param name="columnNameAvailable">Имя столбца признака существования записи в таблице.</param>
		/// <param name="dbColumnNameAvailable">Квалифицированно имя БД столбца признака существования записи в таблице.</param>
		/// <param name="fieldStorageAvailable">Признак поля типа [bool?] используемого для хранения признака существования в таблице.</param>
		/// <param name="dbColumnNameIdentity">Квалифицированно имя БД столбца первичного ключа таблицы.</param>
		/// <param name="fieldStorageIdentity">Поле типа первичный ключ для хранения его в БД.</param>
		/// <param name="parameterNameIdentity">Имя параметра/переменной первичного ключа.</param>
		/// <param name="methodParameterNameIdentity">Имя входного параметра метода с первичным ключом.</param>
		/// <param name="methodName">Название метода.</param>
		/// <param name="methodNameNotAsync">Название метода НЕ асинхронного аналога.</param>
		/// <param name="methodDescription">Описание метода.</param>
		/// <param name="methodParameters">Ручные параметры метода.</param>
		private static void WriteGetCountAsync(
			MapperCodeText codeText,
			SchemaMapper schemaMapper,
			in string codeTextTableNameAsInnerText,
			in string columnNameAvailable,
			in string dbColumnNameAvailable,
			SchemaMapperAvailableFieldStorageSqlServer fieldStorageAvailable,
			in string dbColumnNameIdentity,
			SchemaMapperIdentityFieldStorageSqlServer fieldStorageIdentity,
			in string parameterNameIdentity /*Не проверять на null!*/,
			string? methodParameterNameIdentity /*Не проверять на null!*/,
			string methodName,
			string methodNameNotAsync,
			string methodDescription,
			params (/* Тип.           */string type,
			        /* Наименование.  */string name,
			        /* Описание.      */string description,
			        /* В таблице.     */SchemaMapperField field,
			        /* Над таблицей.  */bool overTable)[] methodParameters)
		{
			#region Params: methodParameters

			// Only the names text is needed, for forwarding to the sync method's handler. The
			// signature list also gets a trailing cancellation token.
			var methodParametersNamesText = "";
			var methodParametersForCallCatch = new List<string>
			{
				"IMappersSession session"
			};

			foreach (var (type, name, description, field, overTable) in methodParameters)
			{
				methodParametersNamesText += ", " + name;
				methodParametersForCallCatch.Add(type + " " + name);
			}

			methodParametersForCallCatch
				.Add("CancellationToken cancellationToken = default");

			#endregion

			#region Declaration: method

			// The doc block follows the sync count: summary, optional hiding remark, parameter
			// list and returns.
			codeText
				.Line("/// <summary>\r\n/// " + methodDescription, false);

			var deletingOnlyActual =
				schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft ||
				schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;
			
			if (deletingOnlyActual)
			{
				codeText.Line("/// ВАЖНО : Получение не учитывает скрытые записи.", false);
			}

			codeText
				.Line("/// </summary>\r\n" +
					  "/// <param name=\"session\">Сессия БД.</param>", false);

			foreach (var (type, name, description, field, overTable) in methodParameters)
			{
				codeText
					.Line("/// <param name=\"" + name + "\">" + description + "</param>", false);
			}

			codeText
				.Line("/// <param name=\"cancellationToken\">Токен отмены.</param>", false)
				.Line("/// <returns>Возвращает количество записей коллекции.</returns>", false)

				.Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]", false)
				.Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]", false)
				.Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]", false)
				.Line("public virtual async ValueTask<long> " + methodName + "(", false)
				.MethodParameters(methodParametersForCallCatch.ToArray())
				.BeginMethod();

			#endregion

			#region Scope: method

			codeText
				.AssertArgementNotNull("session")
				.BeginMethodBody();

			// The command is created asynchronously and disposed by await using, as in the other
			// async writers.
			codeText
				.Line("var typedSession = (ISqlServerMappersSession)session;", false)
				.Line()
				.Line("// ReSharper disable once ConvertToUsingDeclaration", false)
				.Line("var command = await typedSession.CreateCommandAsync(cancellationToken).ConfigureAwait(false);", false)
				.Line("await using (command.ConfigureAwait(false))", false)
				.BeginScope()
				.Line("command.CommandType = CommandType.Text;", false);

			// The query text is built the same way as in the sync count.
			var sb = new StringBuilder();
			sb.AppendLine("SELECT COUNT(*) FROM " + PlaceHolder + " WHERE");

			WriteGetQuery(
				codeText,
				codeTextTableNameAsInnerText,
				columnNameAvailable,
				dbColumnNameAvailable,
				fieldStorageAvailable,
				dbColumnNameIdentity,
				fieldStorageIdentity,
				parameterNameIdentity,
				methodParameters,
				deletingOnlyActual,
				sb,
				methodParameterNameIdentity);

			// ExecuteScalarAsync gets the cancellation token. Its int result is unboxed and
			// widened the same way as in the sync count.
			codeText
				.Line()
				.Line("var temp = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);", false)
				.Line()
				.Line("// ReSharper disable once PossibleNullReferenceException", false)
				.Line("var result = (int)temp;", false)
				.Line()
				.Line("return (result);", false)
				.EndScope(1) // Scope: using command
				.EndMethodBodyAsync(() => codeText
					.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");", false)
				, "session")
				.EndMethod();

			#endregion
		}
#pragma warning restore CA1062
#nullable restore

        #region Private: Methods

        /// <summary>
        /// Имена колонки в запросах.
        /// </summary>
        /// <param name="name">Имя поля схемы.</param>
        /// <param name="storageName">Имя колонки в хранилище.</param>
        /// <returns>Имя колонки, имя колонки для SQL и имя параметра SQL.</returns>
        private static (string Column, string DbColumn, string Parameter) GetColumnNames(string name, string storageName)
        {
            // Single source for the three name forms of a column: the raw name for GetOrdinal and
            // bulk-copy mappings, the quoted form for SQL text, and "@" plus the public name for
            // the command parameter. Keeping them together keeps the SQL text and the
            // Parameters.Add calls consistent.
            var column = SchemaMapperBuilder.BuildDbColumnName(name, storageName);
            return (column, CodeGeneratorHelpers.GetDbColumnName(column), "@" + CodeGeneratorHelpers.AsPublicFieldName(column));
        }

        /// <summary>
        /// Параметры метода по полям альтернативного ключа или коллекции.
        /// </summary>
        private static (string type, string name, string description, SchemaMapperField field, bool ignoreDbSize)[] GetMethodParameters(
            IEnumerable<(SchemaMapperField Field, bool IgnoreDbSize)> fields)
        {
            // Turns each key or collection field into a method parameter tuple: its C# type name,
            // "arg" followed by its public field name, its description, the field itself and its
            // ignoreDbSize flag. Because the field is set, these tuples always use the field-list
            // query mode.
            return fields
                .Select(item => (CodeGeneratorHelpers.GetTypeName(item.Field.Type), "arg" + CodeGeneratorHelpers.AsPublicFieldName(item.Field.Name), item.Field.Description, item.Field, item.IgnoreDbSize))
                .ToArray();
        }

        /// <summary>
        /// Формирование класса маппера.
        /// </summary>
        /// <param name="schemaMapper">Схема маппера.</param>
        private void GenerateMapperImplement(SchemaMapper schemaMapper)
        {
            // Emits one mapper class: fields and constructors, Exists/Get methods for the identity
            // and for each alternate key, iterator and count methods for each collection, then the
            // storage-independent members written by SqlServerMembersWriter.
            var typeName = CodeGeneratorHelpers.GetMapperImplementTypeName(schemaMapper.Name);
            var mapperStorage = (SchemaMapperStorageSqlServer)schemaMapper.Storage;
            // The default table name is produced as C# code, because it is placed after "??" in
            // the generated constructor.
            var tableName = CodeGeneratorHelpers.GetDbTableName(SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, mapperStorage.Name), true);
            // This constant is the text that replaces PlaceHolder in SQL literals: it closes the
            // current literal, appends the m_tableName field and reopens a verbatim literal. A
            // table name passed at run time therefore applies to every query.
            const string codeTextTableNameAsInnerText = "\" + m_tableName + @\"";

            var fieldStorageIdentity = (SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage;
            var identity = GetColumnNames(schemaMapper.IdentityField.Name, fieldStorageIdentity.Name);
            var indexNameIdentity = "index" + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.IdentityField.Name);

            // Without a revision field, the storage, the name tuple and the index name stay null
            // or default. Every writer checks RevisionField before using them.
            var fieldStorageRevision = (SchemaMapperRevisionFieldStorageSqlServer)schemaMapper.RevisionField?.Storage;
            var revision = schemaMapper.RevisionField != null ? GetColumnNames(schemaMapper.RevisionField.Name, fieldStorageRevision.Name) : default;
            var indexNameRevision = schemaMapper.RevisionField != null ? "index" + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.RevisionField.Name) : null;

            // Without an availability field, the storage and column names stay null. They are only
            // read when the hiding delete mode adds the availability condition.
            var fieldStorageAvailable = (SchemaMapperAvailableFieldStorageSqlServer)schemaMapper.AvailableField?.Storage;
            var available = schemaMapper.AvailableField != null ? GetColumnNames(schemaMapper.AvailableField.Name, fieldStorageAvailable.Name) : default;

            // The identity lookup takes one long argument named id with a null field.
            // WriteExistsQuery recognises that null field and switches to the key comparison.
            var identityParameters = new (string type, string name, string description, SchemaMapperField field, bool ignoreDbSize)[]
            {
                ("long", "id", "Идентити записи.", null, false),
            };
            // Alternate keys and collections come from MappersInterfacesCodeGenerator, so the
            // method names built here match the interface members the class implements.
            var alternateKeys = MappersInterfacesCodeGenerator.GetAlternateKeys(schemaMapper).Values
                .Select(item => (Key: item.Item1, Parameters: GetMethodParameters(item.Item2.Select(field => (field.Item2, field.Item1.IgnoreDbSize)))))
                .ToList();
            var collections = MappersInterfacesCodeGenerator.GetCollections(schemaMapper).Values
                .Select(item => (Collection: item.Item1, Parameters: GetMethodParameters(item.Item2.Select(field => (field.Item2, field.Item1.IgnoreDbSize)))))
                .ToList();

            m_text.AppendLine("    /// <summary>");
            m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
            m_text.AppendLine("    /// </summary>");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialTypeWithSinglePart\")]");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialMethodWithSinglePart\")]");
            // The class is partial, derives from BaseSqlServerMapper and implements the generated
            // mapper interface for this schema mapper.
            m_text.AppendLine("    public partial class " + typeName + " : BaseSqlServerMapper, " + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name));
            m_text.AppendLine("    {");

            // The wrapper writes into the same m_text buffer, so its output follows the class
            // header written directly above.
            var codeText = new MapperCodeText(m_text);
            // The two-argument constructor chains to the four-argument one with nulls. That one
            // falls back to the WellknownMappers id and the default table name, and throws
            // ArgumentNullException when no select filter factory is given.
            codeText
                .Line("private readonly ISqlServerMapperSelectFilterFactory m_selectFilterFactory;")
                .Line("private readonly string m_tableName;")
                .Line()
                .Line("public " + typeName + "(IMappersExceptionPolicy exceptionPolicy, ISqlServerMapperSelectFilterFactory selectFilterFactory)")
                .Line("    : this(exceptionPolicy, selectFilterFactory, (string)null, (Guid?)null)")
                .BeginScope()
                .EndScope()
                .Line()
                .SummarySimple("Конструктор с переопределением имени таблицы и идентификатора маппера.")
                .Line("public " + typeName + "(IMappersExceptionPolicy exceptionPolicy, ISqlServerMapperSelectFilterFactory selectFilterFactory, string tableName, Guid? id)")
                .Line("    : base(exceptionPolicy, id ?? WellknownMappers." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ")")
                .BeginScope()
                .Line("m_selectFilterFactory = selectFilterFactory ?? throw new ArgumentNullException(nameof(selectFilterFactory));")
                .Line("m_tableName = tableName ?? " + tableName + ";")
                .EndScope()
                .Line()
                .SummarySimple("Имя таблицы БД.")
                .Line("public string TableName { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_tableName; }")
                .Line();

            // The sync Exists and Get writers declare the exception handlers that their async
            // variants call through the "Exists" and "Get" names.
            WriteExists(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                identity.DbColumn, fieldStorageIdentity, identity.Parameter, "id", "Exists", "Проверка существования записи с указаным идентити.", identityParameters);
            WriteExistsAsync(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                identity.DbColumn, fieldStorageIdentity, identity.Parameter, "id", "ExistsAsync", "Exists", "Проверка существования записи с указаным идентити.", identityParameters);
            WriteGet(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                identity.Column, identity.DbColumn, indexNameIdentity, fieldStorageIdentity, revision.Column, revision.DbColumn, indexNameRevision, fieldStorageRevision,
                identity.Parameter, "id", "Get", "Получить запись с указаным идентити.", identityParameters);
            WriteGetAsync(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                identity.Column, identity.DbColumn, indexNameIdentity, fieldStorageIdentity, revision.Column, revision.DbColumn, indexNameRevision, fieldStorageRevision,
                identity.Parameter, "id", "GetAsync", "Get", "Получить запись с указаным идентити.", identityParameters);

            // Alternate-key methods pass null for the identity argument name, so they query by all
            // key fields, never use the cache lookup and never evict on a miss.
            foreach (var (key, parameters) in alternateKeys)
            {
                // The key description is appended to each method summary; for a key described as
                // Code, a getter's summary ends with "по альтернативному ключу 'Code'.".
                var description = "по альтернативному ключу '" + key.Description + "'.";
                WriteExists(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                    identity.DbColumn, fieldStorageIdentity, identity.Parameter, null, "ExistsBy" + key.Name, "Проверка существования записи " + description, parameters);
                WriteExistsAsync(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                    identity.DbColumn, fieldStorageIdentity, identity.Parameter, null, "ExistsBy" + key.Name + "Async", "ExistsBy" + key.Name, "Проверка существования записи " + description, parameters);
                WriteGet(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                    identity.Column, identity.DbColumn, indexNameIdentity, fieldStorageIdentity, revision.Column, revision.DbColumn, indexNameRevision, fieldStorageRevision,
                    identity.Parameter, null, "GetBy" + key.Name, "Получить запись " + description, parameters);
                WriteGetAsync(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                    identity.Column, identity.DbColumn, indexNameIdentity, fieldStorageIdentity, revision.Column, revision.DbColumn, indexNameRevision, fieldStorageRevision,
                    identity.Parameter, null, "GetBy" + key.Name + "Async", "GetBy" + key.Name, "Получить запись " + description, parameters);
            }

            // Each collection gets sync and async iterators plus sync and async counts, all
            // filtered by the collection's parameter fields.
            foreach (var (collection, parameters) in collections)
            {
                var description = "коллекции '" + collection.Description + "'.";
                WriteGetEnumerator(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                    identity.Column, identity.DbColumn, indexNameIdentity, fieldStorageIdentity, revision.Column, revision.DbColumn, indexNameRevision, fieldStorageRevision,
                    identity.Parameter, "GetEnumeratorAs" + collection.Name, "Получить итератор всех записей " + description, parameters);
                WriteGetEnumeratorAsync(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                    identity.Column, identity.DbColumn, indexNameIdentity, fieldStorageIdentity, revision.Column, revision.DbColumn, indexNameRevision, fieldStorageRevision,
                    identity.Parameter, "GetEnumeratorAs" + collection.Name + "Async", "GetEnumeratorAs" + collection.Name, "Получить итератор всех записей " + description, parameters);
                WriteGetCount(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                    identity.DbColumn, fieldStorageIdentity, identity.Parameter, null, "GetCountBy" + collection.Name, "Получить количество записей " + description, parameters);
                WriteGetCountAsync(codeText, schemaMapper, codeTextTableNameAsInnerText, available.Column, available.DbColumn, fieldStorageAvailable,
                    identity.DbColumn, fieldStorageIdentity, identity.Parameter, null, "GetCountBy" + collection.Name + "Async", "GetCountBy" + collection.Name, "Получить количество записей " + description, parameters);
            }

            // Members that do not depend on the storage are written last by the SqlServer-specific
            // writer, inside the same class body.
            new SqlServerMembersWriter(this, codeText, schemaMapper).WriteMembers();

            // Closes the mapper class and leaves a blank line before the next one.
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Записывает текст запроса проверки существования записи и его параметры.
        /// </summary>
        private static void WriteExistsQuery(
            MapperCodeText codeText,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            string columnNameAvailable,
            string dbColumnNameAvailable,
            SchemaMapperAvailableFieldStorageSqlServer fieldStorageAvailable,
            string dbColumnNameIdentity,
            SchemaMapperIdentityFieldStorageSqlServer fieldStorageIdentity,
            string parameterNameIdentity,
            (string type, string name, string description, SchemaMapperField field, bool ignoreDbSize)[] methodParameters)
        {
            // Identity mode is chosen when the first parameter carries no field, and that
            // parameter's name then becomes the argument bound to the key; for identityParameters
            // that name is "id". methodParameters must hold at least one entry, because element 0
            // is read unconditionally.
            var sqlText = new StringBuilder();
            sqlText.AppendLine("SELECT TOP (1) 1 FROM " + PlaceHolder + " WHERE");
            WriteGetQuery(
                codeText,
                codeTextTableNameAsInnerText,
                columnNameAvailable,
                dbColumnNameAvailable,
                fieldStorageAvailable,
                dbColumnNameIdentity,
                fieldStorageIdentity,
                parameterNameIdentity,
                methodParameters,
                schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available,
                sqlText,
                methodParameters[0].field == null ? methodParameters[0].name : null);
        }

        /// <summary>
        /// Записывает код добавления параметра команды со значением поля.
        /// </summary>
        /// <param name="codeText">Генератор кода.</param>
        /// <param name="field">Поле.</param>
        /// <param name="valueCode">Код значения поля.</param>
        /// <param name="ignoreDbSize">Не указывать размер поля в БД.</param>
        private static void WriteCommandParameter(MapperCodeText codeText, SchemaMapperField field, string valueCode, bool ignoreDbSize)
        {
            // The size is passed to Parameters.Add only when it is defined and not suppressed.
            // With Size 50, sizeText becomes ", " followed by the literal for 50. Nullable
            // storages bind "(object)value ?? DBNull.Value", because ADO.NET represents SQL NULL
            // with DBNull, not with a null reference.
            var fieldStorage = (SchemaMapperFieldStorageSqlServer)field.Storage;
            var sizeText = !ignoreDbSize && fieldStorage.Size.HasValue ? ", " + fieldStorage.Size.Value.AsLiteral() : "";
            codeText.Line(
                "command.Parameters.Add(\"" + GetColumnNames(field.Name, fieldStorage.Name).Parameter + "\", " +
                CodeGeneratorHelpers.AsLiteral(fieldStorage.Type) + sizeText + ").Value = " +
                (fieldStorage.IsNull ? "(object)" + valueCode + " ?? DBNull.Value" : valueCode) + ";", true);
        }

        /// <summary>
        /// Записывает текст запроса выборки записей.
        /// </summary>
        private static StringBuilder GetSelectText(SchemaMapper schemaMapper, string dbColumnNameIdentity, string dbColumnNameRevision)
        {
            // Produces the same SELECT list as the async writers build inline: identity, revision
            // if present, then every field, ending in "FROM", PlaceHolder and "WHERE" for
            // WriteGetQuery to complete.
            var sqlText = new StringBuilder();
            sqlText.AppendLine("SELECT");
            sqlText.Append(dbColumnNameIdentity);
            if (schemaMapper.RevisionField != null)
            {
                sqlText.AppendLine(",");
                sqlText.Append(dbColumnNameRevision);
            }

            foreach (var field in schemaMapper.Fields)
            {
                sqlText.AppendLine(",");
                sqlText.Append(GetColumnNames(field.Name, ((SchemaMapperFieldStorageSqlServer)field.Storage).Name).DbColumn);
            }

            sqlText.AppendLine("");
            sqlText.AppendLine("FROM " + PlaceHolder + " WHERE");
            return sqlText;
        }

        /// <summary>
        /// Записывает код получения индексов колонок из reader.
        /// </summary>
        private static void WriteColumnIndexes(MapperCodeText codeText, SchemaMapper schemaMapper, string declaration, string columnNameIdentity, string indexNameIdentity, string columnNameRevision, string indexNameRevision)
        {
            // The declaration prefix is "var " when ordinals become new locals and empty when they
            // are assigned to variables declared earlier, as the iterator needs across its try
            // blocks.
            codeText.Line(declaration + indexNameIdentity + " = reader.GetOrdinal(\"" + columnNameIdentity + "\");");
            if (schemaMapper.RevisionField != null)
            {
                codeText.Line(declaration + indexNameRevision + " = reader.GetOrdinal(\"" + columnNameRevision + "\");");
            }

            foreach (var field in schemaMapper.Fields)
            {
                // Fields are looked up by their raw column name, the Column element of
                // GetColumnNames.
                codeText.Line(declaration + "index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = reader.GetOrdinal(\"" + GetColumnNames(field.Name, ((SchemaMapperFieldStorageSqlServer)field.Storage).Name).Column + "\");");
            }
        }

        /// <summary>
        /// Записывает код чтения записи из reader в переменную result.
        /// </summary>
        private static void WriteReadRecord(
            MapperCodeText codeText,
            SchemaMapper schemaMapper,
            string indexNameIdentity,
            SchemaMapperIdentityFieldStorageSqlServer fieldStorageIdentity,
            string indexNameRevision,
            SchemaMapperRevisionFieldStorageSqlServer fieldStorageRevision,
            bool isHideDeleteMode)
        {
            // The generated code assigns to an existing variable named result, which the caller
            // must declare. The reads follow the SELECT column order, as SequentialAccess
            // requires.
            codeText
                .PragmaWarningDisableBegin("IDE0017", "Simplify object initialization")
                .Line("result = new " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "();")
                .PragmaWarningDisableEnd("IDE0017", "Simplify object initialization")
                .Line()
                .Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.IdentityField.Name) + " = " +
                      CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorageIdentity.Type, indexNameIdentity, schemaMapper.IdentityField.Type) + ";");
            // In hiding mode the availability member is set to true rather than read, matching the
            // WHERE filter.
            if (isHideDeleteMode)
            {
                codeText.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.AvailableField.Name) + " = true;");
            }

            if (schemaMapper.RevisionField != null)
            {
                codeText
                    .Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.RevisionField.Name) + " = " +
                          CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorageRevision.Type, indexNameRevision, schemaMapper.RevisionField.Type) + ";")
                    .Line("SeedRevision(result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.RevisionField.Name) + ");");
            }

            // Each field line is built once as valueText and either emitted directly or placed in
            // the else branch after an IsDBNull check.
            foreach (var field in schemaMapper.Fields)
            {
                var fieldStorage = (SchemaMapperFieldStorageSqlServer)field.Storage;
                var indexName = "index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name);
                var valueText = "result." + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = " +
                                CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorage.Type, indexName, field.Type) + ";";
                if (fieldStorage.IsNull)
                {
                    codeText.Line("if (reader.IsDBNull(" + indexName + "))")
                        .BeginScope()
                        .Line("result." + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = default;")
                        .EndScope()
                        .Line("else")
                        .BeginScope()
                        .Line(valueText)
                        .EndScope();
                }
                else
                {
                    codeText.Line(valueText);
                }
            }
        }

        /// <summary>
        /// Записывает объявление обработчика исключения метода и начало документации метода.
        /// </summary>
        private static string WriteCatchHandlerAndSummary(
            MapperCodeText codeText,
            string methodName,
            string methodDescription,
            string hiddenRemark,
            (string type, string name, string description, SchemaMapperField field, bool ignoreDbSize)[] methodParameters,
            out string methodParametersText)
        {
            // Builds the typed parameter text for signatures (returned through out) and the plain
            // names text (the return value) used when calling the handler.
            methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var methodParameter in methodParameters)
            {
                methodParametersText += ", " + methodParameter.type + " " + methodParameter.name;
                methodParametersNamesText += ", " + methodParameter.name;
            }

            // Declares the partial CatchExceptionOn handler for methodName, then starts the
            // method's own doc. A non-null hiddenRemark is added to the summary on its own line.
            codeText
                .SummarySimple("Обработка исключения мапппера в методе <see cref=\"" + methodName + "\"/>.")
                .Line("/// <param name=\"session\">Сессия БД.</param>", true)
                .Line("/// <param name=\"exception\">Исключение мапппера.</param>", true);
            foreach (var methodParameter in methodParameters)
            {
                codeText.Line("/// <param name=\"" + methodParameter.name + "\">" + methodParameter.description + "</param>", true);
            }

            codeText
                .Line("partial void CatchExceptionOn" + methodName + "(IMappersSession session, Exception exception" + methodParametersText + ");", true)
                .Line()
                .SummarySimple(methodDescription + (hiddenRemark != null ? Environment.NewLine + hiddenRemark : ""))
                .Line("/// <param name=\"session\">Сессия БД.</param>", true);
            foreach (var methodParameter in methodParameters)
            {
                codeText.Line("/// <param name=\"" + methodParameter.name + "\">" + methodParameter.description + "</param>", true);
            }

            return methodParametersNamesText;
        }

        /// <summary>
        /// Записывает метод получения записи.
        /// </summary>
        private static void WriteGet(
            MapperCodeText codeText,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            string columnNameAvailable,
            string dbColumnNameAvailable,
            SchemaMapperAvailableFieldStorageSqlServer fieldStorageAvailable,
            string columnNameIdentity,
            string dbColumnNameIdentity,
            string indexNameIdentity,
            SchemaMapperIdentityFieldStorageSqlServer fieldStorageIdentity,
            string columnNameRevision,
            string dbColumnNameRevision,
            string indexNameRevision,
            SchemaMapperRevisionFieldStorageSqlServer fieldStorageRevision,
            string parameterNameIdentity,
            string methodParameterNameIdentity,
            string methodName,
            string methodDescription,
            (string type, string name, string description, SchemaMapperField field, bool ignoreDbSize)[] methodParameters)
        {
            // Emits the sync single-record getter; it also declares the handler that WriteGetAsync
            // calls. The method is typed to the actual DTO class and returns null when no row
            // matches.
            var isHideDeleteMode = schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;
            var methodParametersNamesText = WriteCatchHandlerAndSummary(codeText, methodName, methodDescription,
                isHideDeleteMode ? "ВАЖНО : Получение не учитывает скрытые записи." : null, methodParameters, out var methodParametersText);
            codeText
                .Line("/// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" />.</returns>", true)
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]")
                .Line("public virtual " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " " + methodName + "(IMappersSession session" + methodParametersText + ")")
                .BeginMethod()
                .AssertArgementNotNull("session")
                .BeginMethodBody();

            // Same cache rule as the async getter: identity lookups on cached mappers return a
            // cached DTO before any command is created.
            if (methodParameterNameIdentity != null && schemaMapper.IsCached)
            {
                codeText.Line("if (TryGetFromCache(" + methodParameterNameIdentity + ", out var cacheResult))")
                    .BeginScope()
                    .Line("return (cacheResult);")
                    .EndScope()
                    .Line();
            }

            codeText
                .Line("var typedSession = (ISqlServerMappersSession)session;")
                .Line()
                .Line("// ReSharper disable once ConvertToUsingDeclaration")
                .Line("using (var command = typedSession.CreateCommand())")
                .BeginScope()
                .Line("command.CommandType = CommandType.Text;");
            // GetSelectText supplies the column list and WriteGetQuery appends the WHERE clause.
            WriteGetQuery(codeText, codeTextTableNameAsInnerText, columnNameAvailable, dbColumnNameAvailable, fieldStorageAvailable,
                dbColumnNameIdentity, fieldStorageIdentity, parameterNameIdentity, methodParameters, isHideDeleteMode,
                GetSelectText(schemaMapper, dbColumnNameIdentity, dbColumnNameRevision), methodParameterNameIdentity);
            codeText
                .Line()
                .Line("using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult))")
                .BeginScope()
                .Line("if (reader.Read())")
                .BeginScope();
            // Ordinals are looked up only after Read confirms a row, so an empty result never
            // calls GetOrdinal.
            WriteColumnIndexes(codeText, schemaMapper, "var ", columnNameIdentity, indexNameIdentity, columnNameRevision, indexNameRevision);
            codeText.Line(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " result;");
            WriteReadRecord(codeText, schemaMapper, indexNameIdentity, fieldStorageIdentity, indexNameRevision, fieldStorageRevision, isHideDeleteMode);
            if (schemaMapper.IsCached)
            {
                codeText.Line()
                    .Line("AddActualState(typedSession, result);");
            }

            // The three EndScope calls close the row branch, the reader block and the command
            // block. The trailing null return is reached only when no row was read.
            codeText
                .Line()
                .Line("return (result);")
                .EndScope()
                .EndScope()
                .EndScope()
                .Line()
                .Line("return (null);")
                .EndMethodBody(() => codeText.Line("CatchExceptionOn" + methodName + "(session, exception" + methodParametersNamesText + ");"), "session")
                .EndMethod();
        }

        /// <summary>
        /// Записывает метод получения итератора записей.
        /// </summary>
        private static void WriteGetEnumerator(
            MapperCodeText codeText,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            string columnNameAvailable,
            string dbColumnNameAvailable,
            SchemaMapperAvailableFieldStorageSqlServer fieldStorageAvailable,
            string columnNameIdentity,
            string dbColumnNameIdentity,
            string indexNameIdentity,
            SchemaMapperIdentityFieldStorageSqlServer fieldStorageIdentity,
            string columnNameRevision,
            string dbColumnNameRevision,
            string indexNameRevision,
            SchemaMapperRevisionFieldStorageSqlServer fieldStorageRevision,
            string parameterNameIdentity,
            string methodName,
            string methodDescription,
            (string type, string name, string description, SchemaMapperField field, bool ignoreDbSize)[] methodParameters)
        {
            // Emits the sync iterator, with the same layout as WriteGetEnumeratorAsync: critical
            // sections around command setup, reader opening and each row read, a yield outside
            // them, and finally blocks that dispose the reader and then the command.
            var isHideDeleteMode = schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;
            var methodParametersNamesText = WriteCatchHandlerAndSummary(codeText, methodName, methodDescription,
                isHideDeleteMode ? "ВАЖНО : Выбор не учитывает скрытые записи." : null, methodParameters, out var methodParametersText);
            // One callback writes the handler call for all three critical sections, so they report
            // through the same CatchExceptionOn handler.
            Action catchAction = () => codeText.Line("CatchExceptionOn" + methodName + "(session, exception" + methodParametersNamesText + ");");
            // Cache updates during iteration need both IsCached and UpdateCacheOnEnumerator.
            var updateCache = schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator;
            codeText
                .Line("/// <returns>Возвращает итератор всех выбраных записей.</returns>", true)
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]")
                .Line("public virtual IEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> " + methodName + "(IMappersSession session" + methodParametersText + ")")
                .BeginMethod()
                .AssertArgementNotNull("session")
                .Line()
                .Line("var typedSession = (ISqlServerMappersSession)session;")
                .Line("SqlCommand command = null;")
                .Line("try")
                .BeginScope()
                .BeginCriticalSection()
                .Line("command = typedSession.CreateCommand();")
                .Line("command.CommandType = CommandType.Text;");
            WriteGetQuery(codeText, codeTextTableNameAsInnerText, columnNameAvailable, dbColumnNameAvailable, fieldStorageAvailable,
                dbColumnNameIdentity, fieldStorageIdentity, parameterNameIdentity, methodParameters, isHideDeleteMode,
                GetSelectText(schemaMapper, dbColumnNameIdentity, dbColumnNameRevision), null);
            codeText
                .EndCriticalSection(catchAction, "session")
                .Line()
                .Line("SqlDataReader reader = null;")
                .Line("try")
                .BeginScope()
                .Line("int " + indexNameIdentity + ";");
            // Index variables are declared uninitialised and assigned in the next critical
            // section, so they remain in scope for the read loop.
            if (schemaMapper.RevisionField != null)
            {
                codeText.Line("int " + indexNameRevision + ";");
            }

            foreach (var field in schemaMapper.Fields)
            {
                codeText.Line("int index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + ";");
            }

            codeText
                .BeginCriticalSection()
                .Line("reader = command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult);");
            // The empty prefix makes WriteColumnIndexes assign to the variables just declared
            // instead of declaring new ones.
            WriteColumnIndexes(codeText, schemaMapper, "", columnNameIdentity, indexNameIdentity, columnNameRevision, indexNameRevision);
            codeText
                .EndCriticalSection(catchAction, "session")
                .Line()
                .Line("while (true)")
                .BeginScope()
                .Line(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " result;")
                .BeginCriticalSection()
                .Line("if (reader.Read() == false)")
                .BeginScope()
                .Line("break;")
                .EndScope();
            WriteReadRecord(codeText, schemaMapper, indexNameIdentity, fieldStorageIdentity, indexNameRevision, fieldStorageRevision, isHideDeleteMode);
            codeText.EndCriticalSection(catchAction, "session");
            if (updateCache)
            {
                codeText.Line()
                    .Line("AddActualState(typedSession, result);");
            }

            // The two finally blocks dispose synchronously with SilentDispose, in the order
            // reader, then command.
            codeText
                .Line()
                .Line("yield return (result);")
                .EndScope()
                .EndScope()
                .Line("finally")
                .BeginScope()
                .Line("reader.SilentDispose();")
                .EndScope()
                .EndScope()
                .Line("finally")
                .BeginScope()
                .Line("command.SilentDispose();")
                .EndScope()
                .EndMethod();
        }

        #endregion Private: Methods

        #region Nested types

        /// <summary>
        /// Запись членов маппера, не зависящих от хранилища, для SQL Server.
        /// </summary>
        private sealed class SqlServerMembersWriter : MapperMembersWriter
        {
            /// <summary>
            /// The generator reference exists only so DtoValue can call the instance helper
            /// GetDtoValueText.
            /// </summary>
            private readonly SqlServerMappersImplementsCodeGenerator m_generator;

            /// <summary>
            /// Builds Column descriptions for the identity, revision and availability fields from
            /// their SqlServer storages. Revision and availability pass null when the schema lacks
            /// them.
            /// </summary>
            public SqlServerMembersWriter(SqlServerMappersImplementsCodeGenerator generator, MapperCodeText codeText, SchemaMapper schemaMapper)
                : base(
                    codeText,
                    schemaMapper,
                    ToColumn(schemaMapper.IdentityField.Name, ((SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage).Name, ((SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage).Type),
                    schemaMapper.RevisionField == null ? null : ToColumn(schemaMapper.RevisionField.Name, ((SchemaMapperRevisionFieldStorageSqlServer)schemaMapper.RevisionField.Storage).Name, ((SchemaMapperRevisionFieldStorageSqlServer)schemaMapper.RevisionField.Storage).Type),
                    schemaMapper.AvailableField == null ? null : ToColumn(schemaMapper.AvailableField.Name, ((SchemaMapperAvailableFieldStorageSqlServer)schemaMapper.AvailableField.Storage).Name, ((SchemaMapperAvailableFieldStorageSqlServer)schemaMapper.AvailableField.Storage).Type))
            {
                m_generator = generator;
                var sequenceName = ((SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage).SequenceName;
                // A sequence name is resolved only when the identity storage defines one. It feeds
                // the NEXT VALUE FOR texts below.
                SequenceName = sequenceName != null ? CodeGeneratorHelpers.GetDbColumnName(SchemaMapperBuilder.BuildDbSequenceName(schemaMapper.Name, sequenceName)) : null;
            }

            /// <summary>
            /// Packs the three name forms from GetColumnNames and the literal form of the SqlDbType
            /// into one Column description.
            /// </summary>
            private static Column ToColumn(string name, string storageName, SqlDbType type)
            {
                var names = GetColumnNames(name, storageName);
                return new Column { Sql = names.DbColumn, Name = names.Column, Parameter = names.Parameter, DbType = CodeGeneratorHelpers.AsLiteral(type) };
            }

            protected override string SessionType => "ISqlServerMappersSession";

            protected override string CommandType => "SqlCommand";

            protected override string ReaderType => "SqlDataReader";

            protected override string Int32DbType => "SqlDbType.Int";

            /// <summary>
            /// COUNT_BIG returns bigint, so counts written by the base writer are not limited to
            /// the int range.
            /// </summary>
            protected override string CountText => "COUNT_BIG(*)";

            protected override string PageText => " OFFSET @Offset ROWS FETCH NEXT @PageSize ROWS ONLY";

            protected override string SequenceName { get; }

            protected override string NextValueText => "NEXT VALUE FOR " + SequenceName;

            protected override string NextValuesText => "SET NOCOUNT ON; DECLARE @Ids TABLE ([Number] int IDENTITY(1, 1) NOT NULL, [Id] bigint NOT NULL); WHILE (SELECT COUNT(*) FROM @Ids) < @Count INSERT INTO @Ids ([Id]) VALUES (NEXT VALUE FOR " + SequenceName + "); SELECT [Id] FROM @Ids ORDER BY [Number]";

            protected override string CreateCommand(bool isAsync)
            {
                // The async form awaits CreateCommandAsync with the method's cancellation token,
                // so it only fits inside async methods that have that parameter.
                return isAsync ? "await typedSession.CreateCommandAsync(cancellationToken).ConfigureAwait(false)" : "typedSession.CreateCommand()";
            }

            protected override Column FieldColumn(SchemaMapperField field)
            {
                var storage = (SchemaMapperFieldStorageSqlServer)field.Storage;
                return ToColumn(field.Name, storage.Name, storage.Type);
            }

            protected override void WriteFieldParameter(SchemaMapperField field, string valueCode)
            {
                // Field parameters from the base writer always include the column size when the
                // storage defines one.
                WriteCommandParameter(m_codeText, field, valueCode, false);
            }

            protected override void WriteParameter(string name, string typeName, string dbType, string valueCode)
            {
                // Non-field parameters take an already formatted SqlDbType expression and their
                // value code as given, with no DBNull conversion.
                m_codeText.Line("command.Parameters.Add(\"" + name + "\", " + dbType + ").Value = " + valueCode + ";");
            }

            protected override void WriteReadResult()
            {
                // Recomputes the identity and revision names because this writer does not receive
                // them. It then uses the same ordinal and record-reading helpers as the getters,
                // so all read paths map columns the same way.
                var identity = GetColumnNames(m_schemaMapper.IdentityField.Name, ((SchemaMapperIdentityFieldStorageSqlServer)m_schemaMapper.IdentityField.Storage).Name);
                var revisionStorage = (SchemaMapperRevisionFieldStorageSqlServer)m_schemaMapper.RevisionField?.Storage;
                var revision = m_schemaMapper.RevisionField != null ? GetColumnNames(m_schemaMapper.RevisionField.Name, revisionStorage.Name).Column : null;
                var indexNameIdentity = "index" + CodeGeneratorHelpers.AsPublicFieldName(m_schemaMapper.IdentityField.Name);
                var indexNameRevision = m_schemaMapper.RevisionField != null ? "index" + CodeGeneratorHelpers.AsPublicFieldName(m_schemaMapper.RevisionField.Name) : null;
                WriteColumnIndexes(m_codeText, m_schemaMapper, "var ", identity.Column, indexNameIdentity, revision, indexNameRevision);
                WriteReadRecord(m_codeText, m_schemaMapper, indexNameIdentity, (SchemaMapperIdentityFieldStorageSqlServer)m_schemaMapper.IdentityField.Storage,
                    indexNameRevision, revisionStorage, m_schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft || m_schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available);
            }

            protected override string UpdateText(string setText, string whereText, IEnumerable<string> columns)
            {
                // OUTPUT INSERTED returns the listed columns as they are after the update. For
                // columns A and B the clause reads "OUTPUT INSERTED.A, INSERTED.B", placed between
                // SET and WHERE as SQL Server requires.
                return "UPDATE " + Table + " SET " + setText + " OUTPUT " + string.Join(", ", columns.Select(item => "INSERTED." + item)) + " WHERE " + whereText;
            }

            protected override void WriteBulkInsertBody(bool isAsync, IList<(Column Column, string TypeName, string ValueCode, SchemaMapperField Field, string Name)> columns)
            {
                // Bulk insert stages rows in a DataTable. Nullable field types are unwrapped to
                // their underlying type, because DataTable columns cannot be typed as Nullable;
                // columns without a field use their given type name.
                m_codeText.Line("var table = new DataTable();");
                foreach (var item in columns)
                {
                    var type = item.Field != null ? Nullable.GetUnderlyingType(item.Field.Type) ?? item.Field.Type : null;
                    m_codeText.Line("table.Columns.Add(" + CodeGeneratorHelpers.AsLiteral(item.Column.Name) + ", typeof(" + (type != null ? CodeGeneratorHelpers.GetTypeName(type) : item.TypeName) + "));");
                }

                m_codeText
                    .Line()
                    .Line("foreach (var item in data)")
                    .BeginScope()
                    .Line("table.Rows.Add(" + string.Join(", ", columns.Select(item =>
                        item.Field != null && (!item.Field.Type.IsValueType || Nullable.GetUnderlyingType(item.Field.Type) != null)
                            ? "(object)" + item.ValueCode + " ?? DBNull.Value"
                            : item.ValueCode)) + ");")
                    .EndScope()
                    .Line()
                    .Line("using (var bulkCopy = new SqlBulkCopy(typedSession.Connection, SqlBulkCopyOptions.KeepIdentity, typedSession.Transaction))")
                    .BeginScope()
                    .Line("bulkCopy.DestinationTableName = m_tableName;")
                    .Line("foreach (DataColumn column in table.Columns)")
                    .BeginScope()
                    .Line("bulkCopy.ColumnMappings.Add(column.ColumnName, column.ColumnName);")
                    .EndScope()
                    .Line()
                    .Line(Call(isAsync, "bulkCopy.WriteToServer", "table") + ";")
                    .EndScope();
            }

            /// <summary>
            /// Delegates to the generator's GetDtoValueText so the base writer and the generator
            /// form DTO member access the same way.
            /// </summary>
            protected override string DtoValue(string varNameDto, string fieldName, string fieldValueAccess = null)
            {
                return m_generator.GetDtoValueText(varNameDto, fieldName, fieldValueAccess);
            }
        }

        #endregion Nested types
    }
}
