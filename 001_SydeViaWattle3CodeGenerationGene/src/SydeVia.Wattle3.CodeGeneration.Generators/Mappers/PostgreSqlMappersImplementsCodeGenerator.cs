/*
 * Turns a SchemaMappers description into the C# source text of PostgreSQL mapper classes, written
 * into one StringBuilder that Generate returns as a string. Generate writes a header and usings,
 * then three parts in order: a static provider class listing the queryable objects and fields, a
 * Mappers registry that creates every mapper, and one mapper class per schema mapper. Each mapper
 * class is written through a MapperCodeText wrapper over the same builder. The static Write*
 * helpers here emit the read, exists, get, enumerator and count methods with their SQL, and the
 * nested PostgreSqlMembersWriter supplies PostgreSQL specifics for the members its base writer
 * emits. Table names reach the SQL through a random placeholder token, and identifier quoting
 * marks are swapped in one final pass over the whole text.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор реализаций мапперов PostgreSQL.
    /// </summary>
    public class PostgreSqlMappersImplementsCodeGenerator
    {
        #region Fields
        /// <summary>
        /// Output buffer shared by every instance method. It exists only while Generate runs and is
        /// set back to null at the end, so two Generate calls on one instance must not overlap, and
        /// the private writers cannot be called on their own.
        /// </summary>
        private StringBuilder m_text;
        #endregion Fields

        #region Public: Methods

        /// <summary>
        /// Генерация.
        /// </summary>
        public string Generate(SchemaMappers schemaMappers)
        {
            // A null schema fails at once, before any text is written.
            if (schemaMappers == null)
            {
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            // A fresh builder for each call means text from an earlier run never appears in this
            // one.
            m_text = new StringBuilder();

            // The header comment names the generator type by GetType().FullName, so the generated
            // file records which class produced it.
            m_text.AppendLine("/*");
            m_text.AppendLine("* Файл создан автоматически. Не редактировать вручную.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Реализации мапперов.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Генератор - " + GetType().FullName);
            m_text.AppendLine("*/");
            // The using list covers what the emitted code calls: Npgsql and NpgsqlTypes, threading
            // and tasks, and the mapper base types, with Constants as an alias. The schema's
            // interfaces namespace is added last, so the emitted classes can name their mapper
            // interfaces without qualification.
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
                .Add("Npgsql")
                .Add("NpgsqlTypes")
                .Add("SydeVia.Wattle3.DomainObjects.Interfaces")
                .Add("SydeVia.Wattle3.Mappers")
                .Add("SydeVia.Wattle3.Mappers.PostgreSql")
                .Add("SydeVia.Wattle3.Mappers.PostgreSql.Schema")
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
            // Warning 1591 is disabled in the output, so public generated members without XML
            // comments raise no compiler warnings.
            m_text.AppendLine("#pragma warning disable 1591");
            m_text.AppendLine("");
            m_text.AppendLine("// ReSharper disable once CheckNamespace");
            // All emitted types go into the namespace the schema names for implementations. The
            // closing brace written just before the final replace matches this opening one.
            m_text.AppendLine("namespace " + schemaMappers.CodeGeneration.MappersImplementsNamespaceName);
            m_text.AppendLine("{");

            // Output order is provider class, registry class, then one class per mapper in the
            // order of schemaMappers.Mappers. The registry constructor refers to the provider's
            // Schema field and to each mapper class written after it.
            GeneratePostgreSqlSchemaQueriesProvider(schemaMappers);
            GenerateMappers(schemaMappers);
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                GenerateMapperImplement(schemaMapper);
            }

            m_text.AppendLine("}");

            // Закавычивание идентификаторов в тексте SQL.
            var result = m_text
                .Replace(CodeGeneratorHelpers.PostgreSqlDelimitedIdentifierPreGeneration, CodeGeneratorHelpers.PostgreSqlDelimitedIdentifierSqlCode)
                .ToString();

            // Releasing the builder lets the text be collected. After this, a private writer
            // called outside Generate would find a null buffer.
            m_text = null;

            return (result);
        }

        #endregion Public: Methods

        #region Private: Methods

        /// <summary>
        /// Имя таблицы маппера для SQL.
        /// </summary>
        private static string GetTableName(SchemaMapper schemaMapper, bool asCodeLiteral)
        {
            // The hard cast makes a mapper whose storage is not the PostgreSQL kind throw
            // InvalidCastException here. The name is built from the mapper name and the storage
            // name, and it is quoted when IsQuotedName is set. With asCodeLiteral true the result
            // is used as a C# expression in the emitted constructor; with false it is plain text
            // that is substituted into evaluated values.
            var storage = (SchemaMapperStoragePostgreSql)schemaMapper.Storage;
            return CodeGeneratorHelpers.GetPostgreSqlTableName(SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, storage.Name), storage.IsQuotedName, asCodeLiteral);
        }

        /// <summary>
        /// Emits PostgreSqlSchemaQueriesProvider, whose static constructor fills Schema once in the
        /// generated program. Each mapper gets its own brace block, so the local schemaObjectQuey
        /// can be declared again for the next mapper without a name clash.
        /// </summary>
        private void GeneratePostgreSqlSchemaQueriesProvider(SchemaMappers schemaMappers)
        {
            m_text.AppendLine("    public static class PostgreSqlSchemaQueriesProvider");
            m_text.AppendLine("    {");
            m_text.AppendLine("        public static readonly PostgreSqlSchemaQueries Schema;");
            m_text.AppendLine("");
            m_text.AppendLine("        static PostgreSqlSchemaQueriesProvider()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            Schema = new PostgreSqlSchemaQueries();");
            m_text.AppendLine("");

            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                m_text.AppendLine("            #region Объект " + schemaMapper.Name);
                m_text.AppendLine("");
                m_text.AppendLine("            {");
                m_text.AppendLine("                var schemaObjectQuey = new PostgreSqlSchemaObjectQuey();");
                m_text.AppendLine("                Schema.Objects.Add(schemaObjectQuey);");
                m_text.AppendLine("");
                m_text.AppendLine("                schemaObjectQuey.Description = " + CodeGeneratorHelpers.AsLiteral(schemaMapper.Description) + ";");
                m_text.AppendLine("                schemaObjectQuey.Id = new Guid(\"" + schemaMapper.Id + "\");");
                // A mapper whose identity field has no query settings gets IdentityFieldId = null.
                // Otherwise IdentityFieldId points at the identity query id, and the identity also
                // becomes a field entry below.
                m_text.AppendLine(schemaMapper.IdentityField.Query != null
                    ? "                schemaObjectQuey.IdentityFieldId = new Guid(\"" + schemaMapper.IdentityField.Query.Id + "\");"
                    : "                schemaObjectQuey.IdentityFieldId = null;");
                m_text.AppendLine("");

                // The plain-text table name is computed once per mapper. It fills the %TableName%
                // token in the evaluated values of all that mapper's fields.
                var tableName = GetTableName(schemaMapper, false);
                foreach (var schemaField in schemaMapper.Fields)
                {
                    // Fields without query settings are dropped inside WriteSchemaObjectFieldQuey,
                    // so only fields that declare a query reach the generated Fields list.
                    WriteSchemaObjectFieldQuey(schemaField.Name, schemaField.Description, schemaField.Query, new FieldNamesPoint(schemaField).ColumnName, tableName);
                }

                // The identity field goes through the same writer after the ordinary fields, so it
                // appears last in the list. It receives the mapper's description as its
                // description.
                WriteSchemaObjectFieldQuey(schemaMapper.IdentityField.Name, schemaMapper.Description, schemaMapper.IdentityField.Query,
                    new FieldNamesPoint(schemaMapper.IdentityField).ColumnName, tableName);

                m_text.AppendLine("            }");
                m_text.AppendLine("");
                m_text.AppendLine("            #endregion Объект " + schemaMapper.Name);
                m_text.AppendLine("");
            }

            m_text.AppendLine("        }");
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Описание поля, доступного для запросов.
        /// </summary>
        private void WriteSchemaObjectFieldQuey(string name, string description, SchemaMapperFieldQuery query, string columnName, string tableName)
        {
            // A null query means the field is not queryable. Nothing is written for it, not even
            // the region markers.
            if (query == null)
            {
                return;
            }

            m_text.AppendLine("                #region Поле " + name);
            m_text.AppendLine("");
            m_text.AppendLine("                {");
            m_text.AppendLine("                    var schemaObjectFieldQuey = new PostgreSqlSchemaObjectFieldQuey();");
            m_text.AppendLine("                    schemaObjectQuey.Fields.Add(schemaObjectFieldQuey);");
            m_text.AppendLine("");
            m_text.AppendLine("                    schemaObjectFieldQuey.Description = " + CodeGeneratorHelpers.AsLiteral(description) + ";");
            m_text.AppendLine("                    schemaObjectFieldQuey.Id = new Guid(\"" + query.Id + "\");");
            // Order, Where and the column name go through AsLiteral, so they appear in the
            // generated code as C# literals.
            m_text.AppendLine("                    schemaObjectFieldQuey.Order = " + CodeGeneratorHelpers.AsLiteral(query.Order) + ";");
            m_text.AppendLine("                    schemaObjectFieldQuey.Where = " + CodeGeneratorHelpers.AsLiteral(query.Where) + ";");
            m_text.AppendLine("                    schemaObjectFieldQuey.Name = " + CodeGeneratorHelpers.AsLiteral(columnName) + ";");
            // Casting a null Storage yields null, and the ?. then yields null, so a missing
            // storage and a missing EvaluatedValue both emit EvaluatedValue = null. Otherwise the
            // %TableName% and %ColumnName% tokens are replaced before literal conversion. For
            // example, "lower(%ColumnName%)" on an unquoted column code becomes "lower(code)".
            var evaluatedValue = ((SchemaMapperFieldQueryStoragePostgreSql)query.Storage)?.EvaluatedValue;
            m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = " + (evaluatedValue != null
                ? CodeGeneratorHelpers.AsLiteral(evaluatedValue.Replace("%TableName%", tableName).Replace("%ColumnName%", columnName))
                : "null") + ";");
            m_text.AppendLine("                }");
            m_text.AppendLine("");
            m_text.AppendLine("                #endregion Поле " + name);
            m_text.AppendLine("");
        }

        /// <summary>
        /// Emits the partial Mappers registry. Its constructor passes the connection settings to
        /// BasePostgreSqlMappers, builds one select-filter factory from the provider's Schema, and
        /// registers one instance of every mapper class with AddMapper. All of this runs between
        /// the OnEnterConstructor and OnExitConstructor partial hooks, which receive the context
        /// argument.
        /// </summary>
        private void GenerateMappers(SchemaMappers schemaMappers)
        {
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialTypeWithSinglePart\")]");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialMethodWithSinglePart\")]");
            m_text.AppendLine("    public partial class Mappers : BasePostgreSqlMappers");
            m_text.AppendLine("    {");
            m_text.AppendLine("        private readonly IPostgreSqlMapperSelectFilterFactory m_selectFilterFactory;");
            m_text.AppendLine("");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"RedundantCast\")]");
            // commandTimeout defaults to CommandTimeoutInfinity and is the only optional setting
            // passed on to the base constructor. context is given only to the two hooks.
            m_text.AppendLine("        public Mappers(IMappersExceptionPolicy exceptionPolicy, string connectionString, ITimeService timeService, Guid id, string name, string description, int commandTimeout = CommandTimeoutInfinity, object context = null)");
            m_text.AppendLine("            : base(exceptionPolicy, connectionString, timeService, id, name, description, commandTimeout)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            OnEnterConstructor(context);");
            m_text.AppendLine("");
            // The factory is created only if the field is still null after OnEnterConstructor, so
            // a value already present at that point is kept. Every registered mapper then shares
            // this one factory instance.
            m_text.AppendLine("            if (m_selectFilterFactory == null)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                var selectFilterContext = new PostgreSqlMapperSelectFilterContext(PostgreSqlSchemaQueriesProvider.Schema);");
            m_text.AppendLine("                m_selectFilterFactory = new PostgreSqlMapperSelectFilterFactory(selectFilterContext);");
            m_text.AppendLine("            }");
            m_text.AppendLine("");
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // Mappers flagged IsOverrideTableName are built through the four-argument
                // constructor with explicit null table name and id. The casts select that
                // overload, and inside it the nulls fall back to the default table name and the
                // well-known mapper id.
                m_text.AppendLine("            AddMapper(new " + CodeGeneratorHelpers.GetMapperImplementTypeName(schemaMapper.Name) + "(exceptionPolicy, m_selectFilterFactory" +
                                  (schemaMapper.IsOverrideTableName ? ", (string)null, (Guid?)null" : "") + "));");
            }

            m_text.AppendLine("");
            m_text.AppendLine("            OnExitConstructor(context);");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            m_text.AppendLine("        protected override string GetMapperDisplayName(Guid mapperId)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            return (WellknownMappers.GetDisplayName(mapperId));");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Начало конструктора реестра маппперов.");
            m_text.AppendLine("        /// </summary>");
            // Partial methods with no implementing part are removed by the compiler together with
            // their calls, so these hooks cost nothing unless another part of the partial class
            // defines them.
            m_text.AppendLine("        partial void OnEnterConstructor(object context);");
            m_text.AppendLine("");
            m_text.AppendLine("        /// <summary>");
            m_text.AppendLine("        /// Конец конструктора реестра маппперов.");
            m_text.AppendLine("        /// </summary>");
            m_text.AppendLine("        partial void OnExitConstructor(object context);");
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Параметры метода по полям альтернативного ключа или коллекции.
        /// </summary>
        private static (string methodParameterType, string methodParameterName, string methodParameterDescription, SchemaMapperField field, bool ignoreDbSize)[] GetMethodParameters(
            System.Collections.Generic.IEnumerable<(SchemaMapperField Field, bool IgnoreDbSize)> fields)
        {
            // Each field becomes a parameter tuple: the C# type name of the field, "arg" plus the
            // public field name, the field's description, the field itself and its IgnoreDbSize
            // flag. For a field whose public name is Code, the emitted parameter is argCode.
            // WriteCommandParameter later reads the flag to leave out the size argument.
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
            // This is the same name GenerateMappers passes to AddMapper, which keeps the registry
            // and the classes in step.
            var typeName = CodeGeneratorHelpers.GetMapperImplementTypeName(schemaMapper.Name);
            // This fragment ends the current string literal, concatenates the runtime field
            // m_tableName and opens a new verbatim string. SQL written as @"...FROM " +
            // m_tableName + @" WHERE..." therefore takes the table name from the instance, which
            // may be an override given to the constructor.
            const string codeTextTableNameAsInnerText = "\" + m_tableName + @\"";
            var pointIdentity = new FieldNamesPoint(schemaMapper.IdentityField);
            // The identity storage cast is required, so every mapper needs an identity field with
            // PostgreSQL storage. The revision and available fields are optional, and their points
            // and storage stay null when a mapper lacks them.
            var fieldStorageIdentity = (SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage;
            var pointRevision = schemaMapper.RevisionField != null ? new FieldNamesPoint(schemaMapper.RevisionField) : null;
            var pointAvailable = schemaMapper.AvailableField != null ? new FieldNamesPoint(schemaMapper.AvailableField) : null;
            var fieldStorageAvailable = (SchemaMapperAvailableFieldStoragePostgreSql)schemaMapper.AvailableField?.Storage;
            // Id-based methods get one long parameter named id. Its field element is null, so
            // these tuples reach only code paths that use pointIdentity and the name id rather
            // than the field.
            var identityParameters = new (string methodParameterType, string methodParameterName, string methodParameterDescription, SchemaMapperField field, bool ignoreDbSize)[]
            {
                ("long", "id", "Идентити записи.", null, false),
            };

            m_text.AppendLine("    /// <summary>");
            m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
            m_text.AppendLine("    /// </summary>");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialTypeWithSinglePart\")]");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialMethodWithSinglePart\")]");
            // The class derives from BasePostgreSqlMapper and implements the interface generated
            // for the same mapper name.
            m_text.AppendLine("    public partial class " + typeName + " : BasePostgreSqlMapper, " + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name));
            m_text.AppendLine("    {");

            // MapperCodeText writes into the same m_text builder. Text written through mct and
            // text written directly to m_text interleave in call order.
            var mct = new MapperCodeText(m_text);
            // The two-argument constructor forwards to the four-argument one with nulls. In that
            // constructor a null selectFilterFactory throws ArgumentNullException, a null
            // tableName falls back to the default table name literal, and a null id falls back to
            // this mapper's well-known id.
            mct
                .Line("private readonly IPostgreSqlMapperSelectFilterFactory m_selectFilterFactory;")
                .Line("private readonly string m_tableName;")
                .Line()
                .Line("public " + typeName + "(IMappersExceptionPolicy exceptionPolicy, IPostgreSqlMapperSelectFilterFactory selectFilterFactory)")
                .Line("    : this(exceptionPolicy, selectFilterFactory, (string)null, (Guid?)null)")
                .BeginScope()
                .EndScope()
                .Line()
                .SummarySimple("Конструктор с переопределением имени таблицы и идентификатора маппера.")
                .Line("public " + typeName + "(IMappersExceptionPolicy exceptionPolicy, IPostgreSqlMapperSelectFilterFactory selectFilterFactory, string tableName, Guid? id)")
                .Line("    : base(exceptionPolicy, id ?? WellknownMappers." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ")")
                .BeginScope()
                .Line("m_selectFilterFactory = selectFilterFactory ?? throw new ArgumentNullException(nameof(selectFilterFactory));")
                .Line("m_tableName = tableName ?? " + GetTableName(schemaMapper, true) + ";")
                .EndScope()
                .Line()
                .SummarySimple("Имя таблицы БД.")
                .Line("public string TableName { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => m_tableName; }")
                .Line();

            // GetColumnIndexes and Read are written first. The Get, enumerator and members-writer
            // code below emits calls to them with arguments in one order: identity, revision if
            // present, then fields.
            WriteColumnIndexesAndRead(mct, schemaMapper, pointIdentity, fieldStorageIdentity, pointRevision);

            // For the id-based Exists and Get, pointIdentity is passed together with the parameter
            // name "id". This marks them as id lookups, which turns on the cache handling in the
            // emitted code.
            WriteExists(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity,
                "id", "Exists", "Проверка существования записи с указаным идентити.", identityParameters);
            WriteExistsAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity,
                "id", "ExistsAsync", "Exists", "Проверка существования записи с указаным идентити.", identityParameters);
            WriteGet(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                "id", "Get", "Получить запись с указаным идентити.", identityParameters);
            WriteGetAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                "id", "GetAsync", "Get", "Получить запись с указаным идентити.", identityParameters);

            // Each alternate key yields ExistsBy, ExistsBy…Async, GetBy and GetBy…Async methods.
            // The key's fields become method parameters: Item2 is the field and Item1 carries
            // IgnoreDbSize.
            foreach (var (key, fields) in MappersInterfacesCodeGenerator.GetAlternateKeys(schemaMapper).Values)
            {
                var parameters = GetMethodParameters(fields.Select(item => (item.Item2, item.Item1.IgnoreDbSize)));
                var description = "по альтернативному ключу '" + key.Description + "'.";
                // Exists gets a null pointIdentity, which WriteExistsQuery takes as the signal to
                // build the WHERE from the key fields. Get keeps pointIdentity because its SELECT
                // list needs the identity column, while its null identity parameter name switches
                // the WHERE to the key fields. With that name null, none of these methods touches
                // the cache.
                WriteExists(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, null, fieldStorageIdentity,
                    null, "ExistsBy" + key.Name, "Проверка существования записи " + description, parameters);
                WriteExistsAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, null, fieldStorageIdentity,
                    null, "ExistsBy" + key.Name + "Async", "ExistsBy" + key.Name, "Проверка существования записи " + description, parameters);
                WriteGet(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                    null, "GetBy" + key.Name, "Получить запись " + description, parameters);
                WriteGetAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                    null, "GetBy" + key.Name + "Async", "GetBy" + key.Name, "Получить запись " + description, parameters);
            }

            // Each collection yields synchronous and asynchronous enumerators and count methods
            // filtered by the collection's fields.
            foreach (var (collection, fields) in MappersInterfacesCodeGenerator.GetCollections(schemaMapper).Values)
            {
                var parameters = GetMethodParameters(fields.Select(item => (item.Item2, item.Item1.IgnoreDbSize)));
                var description = "коллекции '" + collection.Description + "'.";
                WriteGetEnumerator(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                    "GetEnumeratorAs" + collection.Name, "Получить итератор всех записей " + description, parameters);
                WriteGetEnumeratorAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                    "GetEnumeratorAs" + collection.Name + "Async", "GetEnumeratorAs" + collection.Name, "Получить итератор всех записей " + description, parameters);
                WriteGetCount(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity,
                    null, "GetCountBy" + collection.Name, "Получить количество записей " + description, parameters);
                WriteGetCountAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity,
                    null, "GetCountBy" + collection.Name + "Async", "GetCountBy" + collection.Name, "Получить количество записей " + description, parameters);
            }

            // The members writer adds the remaining members after all the methods above and before
            // the class brace is closed.
            new PostgreSqlMembersWriter(mct, schemaMapper).WriteMembers();

            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Записывает методы GetColumnIndexes (индексы колонок в reader) и Read (чтение записи из reader).
        /// </summary>
        private static void WriteColumnIndexesAndRead(
            MapperCodeText mct,
            SchemaMapper schemaMapper,
            FieldNamesPoint pointIdentity,
            SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            FieldNamesPoint pointRevision)
        {
            // The point list holds identity, revision when present, then fields. This one order
            // defines the parameters of both emitted methods, and every call site written
            // elsewhere in this class must repeat it.
            var points = new[] { pointIdentity, pointRevision }.Where(item => item != null)
                .Concat(schemaMapper.Fields.Select(field => new FieldNamesPoint(field)))
                .ToList();
            var actualTypeName = CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name);

            // GetColumnIndexes resolves each column position by name once per result set, so Read
            // can fetch values by ordinal for every row.
            mct.SummarySimple("Получить индексы колонок записи.")
                .Line("[MethodImpl(MethodImplOptions.AggressiveInlining)]")
                .Line("private static void GetColumnIndexes(")
                .MethodParameters(new[] { "NpgsqlDataReader reader" }.Concat(points.Select(item => "out int " + item.IndexReaderName)).ToArray())
                .OpenScopeLine(() =>
                {
                    foreach (var point in points)
                    {
                        // GetOrdinal gets the unescaped name because the reader reports column
                        // names without identifier quotes. The quoted ColumnName would not match.
                        mct.Line(point.IndexReaderName + " = reader.GetOrdinal(" + CodeGeneratorHelpers.AsLiteral(point.UnescapedColumnName) + ");");
                    }
                })
                .Line()
                .SummarySimple("Прочитать запись.")
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]")
                .Line("private static " + actualTypeName + " Read(")
                .MethodParameters(new[] { "NpgsqlDataReader reader" }.Concat(points.Select(item => "int " + item.IndexReaderName)).ToArray())
                .OpenScopeLine(() =>
                {
                    mct.PragmaWarningDisableBegin("IDE0017", "Simplify object initialization")
                        .Line("var result = new " + actualTypeName + "();")
                        .PragmaWarningDisableEnd("IDE0017", "Simplify object initialization")
                        .Line("result." + pointIdentity.PublicFieldName + " = " +
                              CodeGeneratorHelpers.GetValueFromNpgsqlDataReader("reader", fieldStorageIdentity.Type, pointIdentity.IndexReaderName, schemaMapper.IdentityField.Type) + ";");
                    // In the AllowSoft and Available modes the select queries written in this
                    // class return only rows whose available column equals true, so Read sets the
                    // available field to true instead of reading it. These modes require
                    // AvailableField to be set, or this line throws NullReferenceException during
                    // generation.
                    if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
                    {
                        mct.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.AvailableField.Name) + " = true;");
                    }

                    if (pointRevision != null)
                    {
                        mct.Line("result." + pointRevision.PublicFieldName + " = " +
                                 CodeGeneratorHelpers.GetValueFromNpgsqlDataReader("reader", ((SchemaMapperRevisionFieldStoragePostgreSql)schemaMapper.RevisionField.Storage).Type,
                                     pointRevision.IndexReaderName, schemaMapper.RevisionField.Type) + ";");
                    }

                    // Fields are assigned in the same order as the SELECT lists written below:
                    // identity, revision, then fields. This matters because the emitted queries
                    // run with CommandBehavior.SequentialAccess, under which columns must be read
                    // in increasing ordinal order.
                    foreach (var field in schemaMapper.Fields)
                    {
                        var point = new FieldNamesPoint(field);
                        var storage = (SchemaMapperFieldStoragePostgreSql)field.Storage;
                        var valueText = "result." + point.PublicFieldName + " = " +
                                        CodeGeneratorHelpers.GetValueFromNpgsqlDataReader("reader", storage.Type, point.IndexReaderName, field.Type) + ";";
                        // Columns whose storage allows NULL are tested with IsDBNull first and get
                        // default when null. Columns with non-null storage are read directly,
                        // without that test.
                        if (storage.IsNull)
                        {
                            mct.Line("if (reader.IsDBNull(" + point.IndexReaderName + "))")
                                .OpenScopeLine(() => mct.Line("result." + point.PublicFieldName + " = default;"))
                                .Line("else")
                                .OpenScopeLine(() => mct.Line(valueText));
                        }
                        else
                        {
                            mct.Line(valueText);
                        }
                    }

                    mct.Line()
                        .Line("return (result);");
                })
                .Line();
        }

        #endregion Private: Methods

        #region Nested types

        /// <summary>
        /// Запись членов маппера, не зависящих от хранилища, для PostgreSQL.
        /// </summary>
        private sealed class PostgreSqlMembersWriter : MapperMembersWriter
        {
            /// <summary>
            /// The base writer receives the identity, revision and available columns already mapped
            /// to Column descriptions. Revision and available are null when the mapper has no such
            /// field.
            /// </summary>
            public PostgreSqlMembersWriter(MapperCodeText mct, SchemaMapper schemaMapper)
                : base(
                    mct,
                    schemaMapper,
                    ToColumn(new FieldNamesPoint(schemaMapper.IdentityField), ((SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage).Type),
                    schemaMapper.RevisionField == null ? null : ToColumn(new FieldNamesPoint(schemaMapper.RevisionField), ((SchemaMapperRevisionFieldStoragePostgreSql)schemaMapper.RevisionField.Storage).Type),
                    schemaMapper.AvailableField == null ? null : ToColumn(new FieldNamesPoint(schemaMapper.AvailableField), ((SchemaMapperAvailableFieldStoragePostgreSql)schemaMapper.AvailableField.Storage).Type))
            {
                // SequenceName stays null when the identity storage names no sequence. Otherwise
                // it is built from the mapper name and the storage sequence name, and it is quoted
                // like a table name when IsQuotedName is set.
                var storage = (SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage;
                SequenceName = storage.SequenceName != null
                    ? CodeGeneratorHelpers.GetPostgreSqlTableName(SchemaMapperBuilder.BuildDbSequenceName(schemaMapper.Name, storage.SequenceName), storage.IsQuotedName)
                    : null;
            }

            /// <summary>
            /// A Column carries four things: the SQL form of the column (quoted when configured),
            /// the plain name, the parameter name with its @ prefix, and the NpgsqlDbType literal
            /// text used in emitted parameters.
            /// </summary>
            private static Column ToColumn(FieldNamesPoint point, NpgsqlTypes.NpgsqlDbType type)
            {
                return new Column { Sql = point.ColumnName, Name = point.UnescapedColumnName, Parameter = point.SqlParamName, DbType = CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(type) };
            }

            protected override string SessionType => "IPostgreSqlMappersSession";

            protected override string CommandType => "NpgsqlCommand";

            protected override string ReaderType => "NpgsqlDataReader";

            protected override string Int32DbType => "NpgsqlDbType.Integer";

            protected override string CountText => "COUNT(*)";

            protected override string PageText => " LIMIT @PageSize OFFSET @Offset";

            protected override string SequenceName { get; }

            protected override string NextValueText => "nextval('" + SequenceName + "')";

            protected override string NextValuesText => "SELECT nextval('" + SequenceName + "') FROM generate_series(1, @Count)";

            /// <summary>
            /// Commands come from the typed session. The async form awaits CreateCommandAsync with
            /// the caller's cancellationToken and ConfigureAwait(false), matching the other awaits
            /// in the emitted code.
            /// </summary>
            protected override string CreateCommand(bool isAsync)
            {
                return isAsync ? "await typedSession.CreateCommandAsync(false, cancellationToken).ConfigureAwait(false)" : "typedSession.CreateCommand(false)";
            }

            protected override Column FieldColumn(SchemaMapperField field)
            {
                return ToColumn(new FieldNamesPoint(field), ((SchemaMapperFieldStoragePostgreSql)field.Storage).Type);
            }

            /// <summary>
            /// Field parameters are always written inside their own scope, with the database size
            /// kept. The same value code is used as both the raw and the converted value.
            /// </summary>
            protected override void WriteFieldParameter(SchemaMapperField field, string valueCode)
            {
                WriteCommandParameter(m_codeText, field, valueCode, valueCode, true);
            }

            /// <summary>
            /// The generic NpgsqlParameter&lt;T&gt; with TypedValue passes the value without boxing
            /// it to object.
            /// </summary>
            protected override void WriteParameter(string name, string typeName, string dbType, string valueCode)
            {
                m_codeText.Line("command.Parameters.Add(new NpgsqlParameter<" + typeName + ">(\"" + name + "\", " + dbType + ") { TypedValue = " + valueCode + " });");
            }

            /// <summary>
            /// Emits the same GetColumnIndexes and Read pair as the Get methods, with out var
            /// declarations inline. The point list repeats the identity, revision, fields order, so
            /// the arguments line up with the signatures written by WriteColumnIndexesAndRead.
            /// </summary>
            protected override void WriteReadResult()
            {
                var points = new[] { new FieldNamesPoint(m_schemaMapper.IdentityField) }
                    .Concat(m_schemaMapper.RevisionField != null ? new[] { new FieldNamesPoint(m_schemaMapper.RevisionField) } : Array.Empty<FieldNamesPoint>())
                    .Concat(m_schemaMapper.Fields.Select(field => new FieldNamesPoint(field)))
                    .ToList();
                m_codeText
                    .Line("GetColumnIndexes(reader" + string.Concat(points.Select(point => ", out var " + point.IndexReaderName)) + ");")
                    .Line("result = Read(reader" + string.Concat(points.Select(point => ", " + point.IndexReaderName)) + ");");
                if (m_schemaMapper.RevisionField != null)
                {
                    // points[1] is the revision point only because it is added right after
                    // identity when RevisionField is set. SeedRevision then receives the revision
                    // just read.
                    m_codeText.Line("SeedRevision(result." + points[1].PublicFieldName + ");");
                }
            }

            protected override string UpdateText(string setText, string whereText, System.Collections.Generic.IEnumerable<string> columns)
            {
                // RETURNING hands the listed columns back from the same UPDATE statement, so
                // updated values can be read without a second query.
                return "UPDATE " + Table + " SET " + setText + " WHERE " + whereText + " RETURNING " + string.Join(", ", columns);
            }

            /// <summary>
            /// Bulk insert uses PostgreSQL COPY in binary format through Npgsql's binary importer.
            /// Each item gets one StartRow, then one Write or WriteNull per column in the same
            /// order as the COPY column list, and Complete follows the loop.
            /// </summary>
            protected override void WriteBulkInsertBody(bool isAsync, System.Collections.Generic.IList<(Column Column, string TypeName, string ValueCode, SchemaMapperField Field, string Name)> columns)
            {
                var copyText = Sql("COPY " + Table + " (" + string.Join(", ", columns.Select(item => item.Column.Sql)) + ") FROM STDIN (FORMAT BINARY)");
                if (isAsync)
                {
                    m_codeText
                        .Line("var importer = await typedSession.Connection.BeginBinaryImportAsync(" + copyText + ", cancellationToken).ConfigureAwait(false);", true)
                        .Line("await using (importer.ConfigureAwait(false))");
                }
                else
                {
                    m_codeText.Line("using (var importer = typedSession.Connection.BeginBinaryImport(" + copyText + "))", true);
                }

                m_codeText
                    .BeginScope()
                    .Line("foreach (var item in data)")
                    .OpenScopeLine(() =>
                    {
                        m_codeText.Line(Call(isAsync, "importer.StartRow") + ";");
                        foreach (var item in columns)
                        {
                            // A column may be null when its field type is a reference type or
                            // Nullable<T>. Columns without a field are always written as non-null.
                            // Nullable<T> values are unwrapped with .Value so the importer gets
                            // the underlying type: for value code v of type int?, the emitted
                            // branch tests v == null and otherwise writes v.Value.
                            var isNull = item.Field != null && (!item.Field.Type.IsValueType || Nullable.GetUnderlyingType(item.Field.Type) != null);
                            var valueCode = item.Field != null && Nullable.GetUnderlyingType(item.Field.Type) != null ? item.ValueCode + ".Value" : item.ValueCode;
                            var write = Call(isAsync, "importer.Write", valueCode + ", " + item.Column.DbType) + ";";
                            if (isNull)
                            {
                                m_codeText
                                    .Line("if (" + item.ValueCode + " == null)")
                                    .OpenScopeLine(() => m_codeText.Line(Call(isAsync, "importer.WriteNull") + ";"))
                                    .Line("else")
                                    .OpenScopeLine(() => m_codeText.Line(write));
                            }
                            else
                            {
                                m_codeText.Line(write);
                            }
                        }
                    })
                    .Line()
                    .Line(Call(isAsync, "importer.Complete") + ";")
                    .EndScope();
            }

            protected override string DtoValue(string varNameDto, string fieldName, string fieldValueAccess = null)
            {
                // DTO member access is built by the shared GetDtoValueText helper.
                return GetDtoValueText(varNameDto, fieldName, fieldValueAccess);
            }
        }

        #endregion Nested types

        /// <summary>
        /// Получить текстовое представление значения.
        /// </summary>
        /// <param name="varNameDto">Наименование переменной DTO.</param>
        /// <param name="fieldName">Имя поля.</param>
        /// <param name="fieldValueAccess">Вложенное поле.</param>
        /// <returns>Возвращает текстовое представление значения.</returns>
        private static string GetDtoValueText(string varNameDto, string fieldName, string fieldValueAccess = null)
        {
            // An optional nested member is appended after a dot. GetDtoValueText("item", f,
            // "Value") yields item, a dot, the public name of f, then .Value; with null for the
            // third argument the .Value part is absent.
            fieldValueAccess = fieldValueAccess != null ? ("." + fieldValueAccess) : "";
            return varNameDto + "." + CodeGeneratorHelpers.GetPublicFieldName(fieldName) + fieldValueAccess;
        }

        /// <summary>
        /// Запись кода комманды для указания параметра.
        /// </summary>
        /// <param name="mct">Обработчик генерации текста кода.</param>
        /// <param name="schemaMapperField"><see cref="SchemaMapperField"/>Поле.</param>
        /// <param name="fieldRawValue">Текст кода для чтения значения поля без конвертации содержимого коллекции.</param>
        /// <param name="fieldResultValue">Текст кода для чтения значения поля с конвертацией содержимого коллекции.</param>
        /// <param name="useScope">Флаг использования блока кода.</param>
        /// <param name="ignoreDbSize">Игнорировать размер поля в БД.</param>
        private static void WriteCommandParameter(
            [NotNull] MapperCodeText mct,
            [NotNull] SchemaMapperField schemaMapperField,
            [NotNull] string fieldRawValue,
            [NotNull] string fieldResultValue,
            bool useScope,
            bool ignoreDbSize = false)
        {
            // Four shapes are emitted. Nullable storage gets an if/else that sends DBNull.Value
            // for null and the converted value otherwise. Non-null value types use a generic
            // parameter, optionally wrapped in braces. Non-null reference types use the untyped
            // Add(...).Value form.
            var point = new FieldNamesPoint(schemaMapperField);
            var storage = (SchemaMapperFieldStoragePostgreSql)schemaMapperField.Storage;
            var sqlParamName = point.SqlParamName;
            var sizeValue = "";
            // The size argument is added only when the storage has a Size and ignoreDbSize is
            // false. A Size of 50 appends ", 50", formatted with the invariant culture so the
            // emitted number carries no locale-specific formatting.
            if (!ignoreDbSize)
            {
                sizeValue = (storage.Size.HasValue) ? (", " + storage.Size.Value.ToString(CultureInfo.InvariantCulture)) : "";
            }
            if (storage.IsNull)
            {
                // The null test uses the raw value, while the else branch assigns the converted
                // result, so the check happens on the value as passed before any collection
                // conversion.
                mct.Line("if (" + fieldRawValue + " == null)");
                using (mct.OpenScope())
                {
                    mct.Line("command.Parameters.Add(\"" + sqlParamName + "\", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(storage.Type) + sizeValue + ").Value = DBNull.Value;");
                }
                mct.Line("else");
                using (mct.OpenScope())
                {
                    mct.Line("command.Parameters.Add(\"" + sqlParamName + "\", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(storage.Type) + sizeValue + ").Value = " + fieldResultValue + ";");
                }
            }
            else
            {
                if (schemaMapperField.Type.IsValueType)
                {
                    // The braces let several generated parameters in one method each declare a
                    // local named parameter without a clash. Without useScope, the enclosing block
                    // may hold only one such declaration.
                    if (useScope)
                    {
                        mct.BeginScope()
                           .Line("var parameter = new NpgsqlParameter<" + CodeGeneratorHelpers.GetTypeName(schemaMapperField.Type) + ">(\"" + sqlParamName + "\", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(storage.Type) + sizeValue + ") { TypedValue = " + fieldResultValue + " };")
                           .Line("command.Parameters.Add(parameter);")
                           .EndScope();
                    }
                    else
                    {
                        mct.Line("var parameter = new NpgsqlParameter<" + CodeGeneratorHelpers.GetTypeName(schemaMapperField.Type) + ">(\"" + sqlParamName + "\", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(storage.Type) + sizeValue + ") { TypedValue = " + fieldResultValue + " };");
                        mct.Line("command.Parameters.Add(parameter);");
                    }
                }
                else
                {
                    mct.Line("command.Parameters.Add(\"" + sqlParamName + "\", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(storage.Type) + sizeValue + ").Value = " + fieldResultValue + ";");
                }
            }
        }

        /// <summary>
        /// Текст комманды SQL.
        /// </summary>
        /// <param name="mct">Обработчик генерации текста кода.</param>
        /// <param name="schemaMapper">Схема мапппера.</param>
        /// <param name="codeTextTableNameAsInnerText">Текст кода для обращения к колонке.</param>
        /// <param name="pointAvailable"><see cref="SchemaMapperField"/>Поле скрытия.</param>
        /// <param name="fieldStorageAvailable"><see cref="SchemaMapperFieldStoragePostgreSql"/>Место хранения поля Available.</param>
        /// <param name="pointIdentity"><see cref="SchemaMapperField"/>Поле идентификации.</param>
        /// <param name="fieldStorageIdentity"><see cref="SchemaMapperIdentityFieldStoragePostgreSql"/>Место хранения поля Identity.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private static void WriteExistsQuery(
            MapperCodeText mct,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            FieldNamesPoint pointAvailable,
            SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            FieldNamesPoint pointIdentity,
            SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            params (string methodParameterType, string methodParameterName, string methodParameterDescription, SchemaMapperField field, bool ignoreDbSize)[] methodParameters)
        {
            // A non-null pointIdentity selects the lookup by id. Each variant emits SELECT 1 ...
            // LIMIT 1, so the server stops at the first match and only existence is tested.
            if (pointIdentity != null)
            {
                if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                    (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
                {
                    mct.Line("command.CommandText = @\"SELECT 1 FROM " + codeTextTableNameAsInnerText + " " +
                             "WHERE " +
                             "(" + pointIdentity.ColumnName + " = " + pointIdentity.SqlParamName + ") " +
                             "AND " +
                             "(" + pointAvailable.ColumnName + " = " + pointAvailable.SqlParamName + ") " +
                             "LIMIT 1\";");
                    // In the hide modes the available column is compared with a bool parameter
                    // fixed to true, so hidden rows count as absent.
                    mct.Line().BeginScope()
                      .Line("var parameter = new NpgsqlParameter<bool>(\"" + pointAvailable.SqlParamName + "\", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(fieldStorageAvailable.Type) + ") { TypedValue = true };")
                      .Line("command.Parameters.Add(parameter);")
                      .EndScope();
                }
                else
                {
                    mct.Line("command.CommandText = @\"SELECT 1 FROM " + codeTextTableNameAsInnerText + " " +
                             "WHERE " +
                             "(" + pointIdentity.ColumnName + " = " + pointIdentity.SqlParamName + ") " +
                             "LIMIT 1\";");
                }
                // The id parameter always reads the C# variable id, which matches the single
                // parameter declared by identityParameters.
                mct.Line().BeginScope()
                  .Line("var parameter = new NpgsqlParameter<long>(\"" + pointIdentity.SqlParamName + "\", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(fieldStorageIdentity.Type) + ") { TypedValue = id };")
                  .Line("command.Parameters.Add(parameter);")
                  .EndScope();
            }
            else
            {
                if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                    (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
                {
                    // In the hide modes every key condition is followed by AND, and the available
                    // condition closes the chain, so no trailing AND remains. Key columns stored
                    // as nullable use CASE WHEN @p IS NULL THEN col IS NULL ELSE col = @p END,
                    // which lets a null argument match a NULL column; a plain col = @p never does.
                    var methodParametersText = methodParameters
                                              .Aggregate("",
                                                         (current, methodParameter) =>
                                                         {
                                                             var point = new FieldNamesPoint(methodParameter.field);
                                                             return (((SchemaMapperFieldStoragePostgreSql) methodParameter.field.Storage).IsNull)
                                                                 ? (current + "(CASE WHEN (" + point.SqlParamName + " IS NULL) THEN (" + point.ColumnName + " IS NULL) ELSE (" + point.ColumnName + " = " + point.SqlParamName + ") END) AND ")
                                                                 : (current + "(" + point.ColumnName + " = " + point.SqlParamName + ") AND ");
                                                         });
                    mct.Line("command.CommandText = @\"SELECT 1 FROM " + codeTextTableNameAsInnerText + " " +
                             "WHERE " +
                             methodParametersText +
                             "(" + pointAvailable.ColumnName + " = " + pointAvailable.SqlParamName + ") " +
                             "LIMIT 1\";");
                    mct.Line().BeginScope()
                      .Line("var parameter = new NpgsqlParameter<bool>(\"" + pointAvailable.SqlParamName + "\", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(fieldStorageAvailable.Type) + ") { TypedValue = true };")
                      .Line("command.Parameters.Add(parameter);")
                      .EndScope();
                }
                else
                {
                    // Without hiding, AND is placed only between items, so keys on colA and colB
                    // give (colA = @A) AND (colB = @B).
                    var queryText = "";
                    for (var i = 0; i < methodParameters.Length; i++)
                    {
                        if (i > 0)
                        {
                            queryText += " AND ";
                        }
                        var methodParameter = methodParameters[i];
                        var point = new FieldNamesPoint(methodParameter.field);
                        if (((SchemaMapperFieldStoragePostgreSql) methodParameter.field.Storage).IsNull)
                        {
                            queryText += "(CASE WHEN (" + point.SqlParamName + " IS NULL) THEN (" + point.ColumnName + " IS NULL) ELSE (" + point.ColumnName + " = " + point.SqlParamName + ") END)";
                        }
                        else
                        {
                            queryText += "(" + point.ColumnName + " = " + point.SqlParamName + ")";
                        }
                    }
                    mct.Line("command.CommandText = @\"SELECT 1 FROM " + codeTextTableNameAsInnerText + " " +
                             "WHERE " +
                             queryText +
                             " LIMIT 1\";");
                }
                // Key parameters are added after the command text, in the order of
                // methodParameters, each inside its own scope.
                foreach (var item in methodParameters)
                {
                    mct.Line();
                    WriteCommandParameter(mct, item.field, item.methodParameterName, item.methodParameterName, true, item.ignoreDbSize);
                }
            }
        }

        /// <summary>
        /// Запись кода для синхронной проверки записи.
        /// </summary>
        /// <param name="mct">Обработчик генерации текста кода.</param>
        /// <param name="schemaMapper">Схема мапппера.</param>
        /// <param name="codeTextTableNameAsInnerText">Текст кода для обращения к колонке.</param>
        /// <param name="pointAvailable"><see cref="SchemaMapperField"/>Поле скрытия.</param>
        /// <param name="fieldStorageAvailable"><see cref="SchemaMapperFieldStoragePostgreSql"/>Место хранения поля Available.</param>
        /// <param name="pointIdentity"><see cref="SchemaMapperField"/>Поле идентификации.</param>
        /// <param name="fieldStorageIdentity"><see cref="SchemaMapperIdentityFieldStoragePostgreSql"/>Место хранения поля Identity.</param>
        /// <param name="methodParameterNameIdentity">Название параметра идентификации в методе.</param>
        /// <param name="methodName">Название метода.</param>
        /// <param name="methodDescription">Описание метода.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private static void WriteExists(
            MapperCodeText mct,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            FieldNamesPoint pointAvailable,
            SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            FieldNamesPoint pointIdentity,
            SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            string methodParameterNameIdentity,
            string methodName,
            string methodDescription,
            params (string methodParameterType, string methodParameterName, string methodParameterDescription, SchemaMapperField field, bool ignoreDbSize)[] methodParameters)
        {
            // The declaration text and the argument text are built together, and each piece starts
            // with a comma so it can follow session or exception directly. Two string parameters
            // argCode and argKind give ", string argCode, string argKind" and ", argCode,
            // argKind".
            var methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var methodParameter in methodParameters)
            {
                methodParametersText += ", " + methodParameter.methodParameterType + " " + methodParameter.methodParameterName;
                methodParametersNamesText += ", " + methodParameter.methodParameterName;
            }

            // Only the synchronous writer declares the CatchExceptionOn partial hook. The async
            // variant calls the hook named after this method, so each ExistsAsync depends on the
            // declaration written here.
            mct.SummarySimple("Обработка исключения мапппера в методе <see cref=\"" + methodName + "\"/>.");
            mct.Line("/// <param name=\"session\">Сессия БД.</param>");
            mct.Line("/// <param name=\"exception\">Исключение мапппера.</param>");
            foreach (var methodParameter in methodParameters)
            {
                mct.Line("/// <param name=\"" + methodParameter.methodParameterName + "\">" + methodParameter.methodParameterDescription + "</param>");
            }

            mct.Line("partial void CatchExceptionOn" + methodName + "(IMappersSession session, Exception exception" + methodParametersText + ");");
            mct.Line();

            // In the hide modes the summary gains a second line warning that hidden records are
            // not taken into account, and the returns text below says the same.
            mct.SummarySimple(methodDescription + ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                                                   (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
                                                       ? (Environment.NewLine + "ВАЖНО : Проверка не учитывает скрытые записи.")
                                                       : ""));
            mct.Line("/// <param name=\"session\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                mct.Line("/// <param name=\"" + methodParameter.methodParameterName + "\">" + methodParameter.methodParameterDescription + "</param>");
            }

            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                mct.Line("/// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                mct.Line("/// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует.</returns>");
            }
            mct.Line("public virtual bool " + methodName + "(IMappersSession session" + methodParametersText + ")");
            using (mct.OpenScope())
            {
                // The session argument is checked first. The body then runs inside a critical
                // section, and its closing call at the end receives a writer for the hook call.
                mct.AssertArgementNotNull("session");
                mct.Line().BeginCriticalSection();
                // The emitted cast to IPostgreSqlMappersSession is a hard cast, so any other
                // session kind throws InvalidCastException at runtime, inside the critical
                // section.
                mct.Line("var typedSession = (IPostgreSqlMappersSession) session;");
                mct.Line();
                mct.Line("// ReSharper disable once ConvertToUsingDeclaration");
                mct.Line("using (var command = typedSession.CreateCommand(false)) ");
                using (mct.OpenScope())
                {
                    mct.Line("command.CommandType = CommandType.Text;");
                    WriteExistsQuery(
                        mct,
                        schemaMapper,
                        codeTextTableNameAsInnerText,
                        pointAvailable,
                        fieldStorageAvailable,
                        pointIdentity,
                        fieldStorageIdentity,
                        methodParameters);
                    mct.Line();
                    // With IsPrepared, Prepare is called after the parameters are added, so the
                    // statement is prepared with their types known.
                    if (schemaMapper.IsPrepared)
                    {
                        mct.Line("command.Prepare();");
                        mct.Line();
                    }
                    // SequentialAccess and SingleResult make the reader stream a single result
                    // set. Exists needs only the return value of Read.
                    mct.Line("using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult)) ");
                    using (mct.OpenScope())
                    {
                        mct.Line("var result = reader.Read();");
                        // For cached mappers, an id lookup that finds no row removes the id from
                        // the cache and from the session's actual state, so a later Get cannot
                        // return a stale entry. Alternate-key checks pass a null identity name and
                        // skip this step.
                        if ((methodParameterNameIdentity != null) && (schemaMapper.IsCached))
                        {
                            mct.Line();
                            mct.Line("if (false == result)");
                            mct.BeginScope()
                               .Line("Remove(" + methodParameterNameIdentity + ");")
                               .Line("RemoveActualState(typedSession, " + methodParameterNameIdentity + ");")
                               .EndScope();
                        }
                        mct.Line();
                        mct.Line("return (result);");
                    }
                }
                // The hook call passes the session, the caught exception and the same arguments
                // the method received, in declaration order.
                mct.EndCriticalSection(() => mct.Line("CatchExceptionOn" + methodName + "(session, exception" + methodParametersNamesText + ");"), "session");
            }
            mct.Line();
        }

        /// <summary>
        /// Запись кода для асинхронной проверки записи.
        /// </summary>
        /// <param name="mct">Обработчик генерации текста кода.</param>
        /// <param name="schemaMapper">Схема мапппера.</param>
        /// <param name="codeTextTableNameAsInnerText">Текст кода для обращения к колонке.</param>
        /// <param name="pointAvailable"><see cref="SchemaMapperField"/>Поле скрытия.</param>
        /// <param name="fieldStorageAvailable"><see cref="SchemaMapperFieldStoragePostgreSql"/>Место хранения поля Available.</param>
        /// <param name="pointIdentity"><see cref="SchemaMapperField"/>Поле идентификации.</param>
        /// <param name="fieldStorageIdentity"><see cref="SchemaMapperIdentityFieldStoragePostgreSql"/>Место хранения поля Identity.</param>
        /// <param name="methodParameterNameIdentity">Название параметра идентификации в методе.</param>
        /// <param name="methodName">Название метода.</param>
        /// <param name="methodNameNotAsync">Название метода не асинхронного.</param>
        /// <param name="methodDescription">Описание метода.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private static void WriteExistsAsync(
            MapperCodeText mct,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            FieldNamesPoint pointAvailable,
            SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            FieldNamesPoint pointIdentity,
            SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            string methodParameterNameIdentity,
            string methodName,
            string methodNameNotAsync,
            string methodDescription,
            params (string methodParameterType, string methodParameterName, string methodParameterDescription, SchemaMapperField field, bool ignoreDbSize)[] methodParameters)
        {
            // Mirrors WriteExists with awaited calls and a CancellationToken parameter, but writes
            // no hook declaration. It calls CatchExceptionOn plus methodNameNotAsync, so it must
            // be paired with a WriteExists call for that name.
            var methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var methodParameter in methodParameters)
            {
                methodParametersText += ", " + methodParameter.methodParameterType + " " + methodParameter.methodParameterName;
                methodParametersNamesText += ", " + methodParameter.methodParameterName;
            }

            mct.SummarySimple(methodDescription + ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                                                   (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
                                                       ? (Environment.NewLine + "ВАЖНО : Проверка не учитывает скрытые записи.")
                                                       : ""));
            mct.Line("/// <param name=\"session\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                mct.Line("/// <param name=\"" + methodParameter.methodParameterName + "\">" + methodParameter.methodParameterDescription + "</param>");
            }
            mct.Line("/// <param name=\"cancellationToken\">Токен отмены.</param>");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                mct.Line("/// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                mct.Line("/// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует.</returns>");
            }
            mct.Line("public virtual async ValueTask<bool> " + methodName + "(IMappersSession session" + methodParametersText + ", CancellationToken cancellationToken = default)");
            using (mct.OpenScope())
            {
                mct.AssertArgementNotNull("session");
                mct.Line().BeginCriticalSection();
                mct.Line("var typedSession = (IPostgreSqlMappersSession) session;");
                mct.Line();
                // The command is created by an awaited call and disposed with await using.
                // ConfigureAwait(false) on the disposal keeps the continuation off any captured
                // context, like the other awaits here.
                mct.Line("var command = await typedSession.CreateCommandAsync(false, cancellationToken).ConfigureAwait(false);");
                mct.Line("// ReSharper disable once ConvertToUsingDeclaration");
                mct.Line("await using (command.ConfigureAwait(false))");
                using (mct.OpenScope())
                {
                    mct.Line("command.CommandType = CommandType.Text;");
                    WriteExistsQuery(
                        mct,
                        schemaMapper,
                        codeTextTableNameAsInnerText,
                        pointAvailable,
                        fieldStorageAvailable,
                        pointIdentity,
                        fieldStorageIdentity,
                        methodParameters);
                    mct.Line();
                    if (schemaMapper.IsPrepared)
                    {
                        mct.Line("await command.PrepareAsync(cancellationToken).ConfigureAwait(false);");
                        mct.Line();
                    }
                    mct.Line("var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult, cancellationToken).ConfigureAwait(false);");
                    mct.Line("await using (reader.ConfigureAwait(false))");
                    using (mct.OpenScope())
                    {
                        // ReadAsync reports whether a row exists. As in the synchronous form, a
                        // miss on a cached id lookup clears the cache entry and the actual state
                        // before returning.
                        mct.Line("var result = await reader.ReadAsync(cancellationToken).ConfigureAwait(false);");
                        if ((methodParameterNameIdentity != null) && (schemaMapper.IsCached))
                        {
                            mct.Line();
                            mct.Line("if (false == result)");
                            mct.BeginScope()
                               .Line("Remove(" + methodParameterNameIdentity + ");")
                               .Line("RemoveActualState(typedSession, " + methodParameterNameIdentity + ");")
                               .EndScope();
                        }
                        mct.Line();
                        mct.Line("return (result);");
                    }
                }
                mct.EndCriticalSectionAsync(() => mct.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");"), "session");
            }
            mct.Line();
        }

        /// <summary>
        /// Текст комманды SQL.
        /// </summary>
        /// <param name="mct">Обработчик генерации текста кода.</param>
        /// <param name="codeTextTableNameAsInnerText">Текст кода для обращения к колонке.</param>
        /// <param name="pointAvailable"><see cref="SchemaMapperField"/>Поле скрытия.</param>
        /// <param name="fieldStorageAvailable"><see cref="SchemaMapperFieldStoragePostgreSql"/>Место хранения поля Available.</param>
        /// <param name="pointIdentity"><see cref="SchemaMapperField"/>Поле идентификации.</param>
        /// <param name="fieldStorageIdentity"><see cref="SchemaMapperIdentityFieldStoragePostgreSql"/>Место хранения поля Identity.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        /// <param name="isHideDeleteMode">Режим скрытия записей.</param>
        /// <param name="sqlText">Текст SQL-комманды.</param>
        /// <param name="methodParameterNameIdentity">Название параметра идентификации в методе.</param>
        private static void WriteGetQuery(
            MapperCodeText mct,
            string codeTextTableNameAsInnerText,
            FieldNamesPoint pointAvailable,
            SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            FieldNamesPoint pointIdentity,
            SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            (string methodParameterType, string methodParameterName, string methodParameterDescription, SchemaMapperField field, bool ignoreDbSize)[] methodParameters,
            bool isHideDeleteMode,
            StringBuilder sqlText,
            string methodParameterNameIdentity)
        {
            // Appends the WHERE conditions to sqlText, which the caller has already filled with
            // the SELECT list or COUNT(*) and a FROM clause naming the placeholder. A non-null
            // identity parameter name gives the single id condition. Otherwise the key or
            // collection fields are joined with AND on new lines, and nullable columns use the
            // CASE form that lets a null argument match NULL.
            if (methodParameterNameIdentity != null)
            {
                sqlText.Append("(" + pointIdentity.ColumnName + " = " + pointIdentity.SqlParamName + ")");
            }
            else
            {
                for (var i = 0; i < methodParameters.Length; i++)
                {
                    if (i > 0)
                    {
                        sqlText.AppendLine();
                        sqlText.Append("AND ");
                    }

                    var methodParameter = methodParameters[i];
                    var point = new FieldNamesPoint(methodParameter.field);
                    if (((SchemaMapperFieldStoragePostgreSql)methodParameter.field.Storage).IsNull)
                    {
                        sqlText.Append("(CASE WHEN (" + point.SqlParamName + " IS NULL) THEN (" + point.ColumnName + " IS NULL) ELSE (" + point.ColumnName + " = " + point.SqlParamName + ") END)");
                    }
                    else
                    {
                        sqlText.Append("(" + point.ColumnName + " = " + point.SqlParamName + ")");
                    }
                }
            }
            string availableParameterName = null;
            if (isHideDeleteMode)
            {
                // Here the available parameter is named @Old_ plus the field's public name. For a
                // field whose public name is Available, the SQL reads AND (col = @Old_Available),
                // and the bool parameter below is bound under the same name with the value true.
                availableParameterName = "@Old_" + pointAvailable.PublicFieldName;
                sqlText.AppendLine("");
                sqlText.Append("AND (" + pointAvailable.ColumnName + " = " + availableParameterName + ")");
            }

            // The whole SQL is converted to a C# literal first. The placeholder is then replaced
            // by the fragment that ends the current string, adds m_tableName and opens a new one.
            // The placeholder is only underscores and hex digits, so the literal conversion leaves
            // it intact and the replacement finds it.
            var commandText = CodeGeneratorHelpers.AsLiteral(sqlText.ToString());
            commandText = commandText.Replace(PlaceHolder, codeTextTableNameAsInnerText);
            mct.Line("command.CommandText = " + commandText + ";", true);

            // Parameters follow the text in WHERE order: the id or the key fields first, and the
            // available flag last when hiding is on.
            if (methodParameterNameIdentity != null)
            {
                mct.Line().BeginScope()
                   .Line("var parameter = new NpgsqlParameter<long>(\"" + pointIdentity.SqlParamName + "\", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(fieldStorageIdentity.Type) + ") { TypedValue = " + methodParameterNameIdentity + " };")
                   .Line("command.Parameters.Add(parameter);")
                   .EndScope();
            }
            else
            {
                foreach (var item in methodParameters)
                {
                    mct.Line();
                    WriteCommandParameter(mct, item.field, item.methodParameterName, item.methodParameterName, true, item.ignoreDbSize);
                }
            }

            if (isHideDeleteMode)
            {
                mct.Line().BeginScope()
                   .Line("var parameter = new NpgsqlParameter<bool>(\"" + availableParameterName + "\", " + CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(fieldStorageAvailable.Type) + ") { TypedValue = true };")
                   .Line("command.Parameters.Add(parameter);")
                   .EndScope();
            }
        }

        /// <summary>
        /// Запись кода для асинхронного чтения записи.
        /// </summary>
        /// <param name="mct">Обработчик генерации текста кода.</param>
        /// <param name="schemaMapper">Схема мапппера.</param>
        /// <param name="codeTextTableNameAsInnerText">Текст кода для обращения к колонке.</param>
        /// <param name="pointAvailable"><see cref="SchemaMapperField"/>Поле скрытия.</param>
        /// <param name="fieldStorageAvailable"><see cref="SchemaMapperFieldStoragePostgreSql"/>Место хранения поля Available.</param>
        /// <param name="pointIdentity"><see cref="SchemaMapperField"/>Поле идентификации.</param>
        /// <param name="fieldStorageIdentity"><see cref="SchemaMapperIdentityFieldStoragePostgreSql"/>Место хранения поля Identity.</param>
        /// <param name="pointRevision"><see cref="SchemaMapperField"/>Поле ревизии.</param>
        /// <param name="methodParameterNameIdentity">Название параметра идентификации в методе.</param>
        /// <param name="methodName">Название метода.</param>
        /// <param name="methodNameNotAsync">Название не асинхронного метода.</param>
        /// <param name="methodDescription">Описание метода.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private static void WriteGetAsync(
            MapperCodeText mct,
            SchemaMapper schemaMapper,
            string codeTextTableNameAsInnerText,
            FieldNamesPoint pointAvailable,
            SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
            FieldNamesPoint pointIdentity,
            SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
            FieldNamesPoint pointRevision,
            string methodParameterNameIdentity,
            string methodName,
            string methodNameNotAsync,
            string methodDescription,
            params (string methodParameterType, string methodParameterName, string methodParameterDescription, SchemaMapperField field, bool ignoreDbSize)[] methodParameters)
        {
            // Emits the async Get, in this order: an optional cache lookup, a SELECT of identity,
            // revision and all fields, the WHERE from WriteGetQuery, then at most one row read
            // through GetColumnIndexes and Read. The result is returned as IMapperDto, or null
            // when no row matches. The exception hook is the one WriteGet declares for
            // methodNameNotAsync.
            var methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var methodParameter in methodParameters)
            {
                methodParametersText += ", " + methodParameter.methodParameterType + " " + methodParameter.methodParameterName;
                methodParametersNamesText += ", " + methodParameter.methodParameterName;
            }
            var isHideDeleteMode = (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                                   (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available);
            mct.SummarySimple(methodDescription + (isHideDeleteMode ? (Environment.NewLine + "ВАЖНО : Получение не учитывает скрытые записи.") : ""));
            mct.Line("/// <param name=\"session\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                mct.Line("/// <param name=\"" + methodParameter.methodParameterName + "\">" + methodParameter.methodParameterDescription + "</param>");
            }
            mct.Line("/// <param name=\"cancellationToken\">Токен отмены.</param>");
            if (isHideDeleteMode)
            {
                mct.Line("/// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                mct.Line("/// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует.</returns>");
            }
            mct.Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]");
            mct.Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]");
            mct.Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]");
            mct.Line("public virtual async ValueTask<IMapperDto> " + methodName + "(IMappersSession session" + methodParametersText + ", CancellationToken cancellationToken = default)");
            using (mct.OpenScope())
            {
                mct.AssertArgementNotNull("session");
                mct.Line().BeginCriticalSection();
                // Only id lookups on cached mappers try the cache first. A hit returns before any
                // command is created.
                if ((methodParameterNameIdentity != null) && (schemaMapper.IsCached))
                {
                    mct.Line("if (TryGetFromCache(" + methodParameterNameIdentity + ", out var cacheResult))");
                    mct.BeginScope().Line("return (cacheResult);").EndScope();
                    mct.Line();
                }
                mct.Line("var typedSession = (IPostgreSqlMappersSession)session;");
                mct.Line();
                mct.Line("// ReSharper disable once ConvertToUsingDeclaration");
                mct.Line("var command = await typedSession.CreateCommandAsync(false, cancellationToken).ConfigureAwait(false);");
                mct.Line("await using (command.ConfigureAwait(false))");
                using (mct.OpenScope())
                {
                    mct.Line("command.CommandType = CommandType.Text;");
                    var queryBuilder = new StringBuilder();
                    queryBuilder.AppendLine("SELECT");

                    // The SELECT list order of identity, revision, then fields is the order in
                    // which Read consumes values, which SequentialAccess requires.
                    queryBuilder.Append(pointIdentity.ColumnName);
                    if (schemaMapper.RevisionField != null)
                    {
                        queryBuilder.AppendLine(",");
                        queryBuilder.Append(pointRevision.ColumnName);
                    }
                    foreach (var fieldItem in schemaMapper.Fields)
                    {
                        queryBuilder.AppendLine(",");
                        var pointField = new FieldNamesPoint(fieldItem);
                        queryBuilder.Append(pointField.ColumnName);
                    }
                    queryBuilder.AppendLine("");
                    // FROM names the placeholder rather than the table. The text becomes a literal
                    // later, and the table name has to come from m_tableName at runtime.
                    queryBuilder.AppendLine("FROM " + PlaceHolder + " WHERE");

                    WriteGetQuery(mct, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, methodParameters, isHideDeleteMode, queryBuilder, methodParameterNameIdentity);
                    mct.Line();
                    if (schemaMapper.IsPrepared)
                    {
                        mct.Line("await command.PrepareAsync(cancellationToken).ConfigureAwait(false);");
                        mct.Line();
                    }
                    mct.Line("var reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult, cancellationToken).ConfigureAwait(false);");
                    mct.Line("await using (reader.ConfigureAwait(false))");
                    using (mct.OpenScope())
                    {
                        mct.Line("if (await reader.ReadAsync(cancellationToken).ConfigureAwait(false))");
                        using (mct.OpenScope())
                        {
                            // i counts the arguments still to write, so the last argument closes
                            // the call with ); instead of a comma. With a revision field and three
                            // fields, i starts at 5 and reaches 0 on the last field. With no
                            // revision and no fields, i is 1 and the identity argument closes the
                            // call.
                            var i = 1;
                            i += schemaMapper.RevisionField != null ? 1 : 0;
                            i = i + schemaMapper.Fields.Count;

                            mct.Line("GetColumnIndexes(");
                            mct.Line("    reader,");
                            mct.Line("    out var " + pointIdentity.IndexReaderName + (--i == 0 ? ");" : ","));

                            if (schemaMapper.RevisionField != null)
                            {
                                mct.Line("    out var " + pointRevision.IndexReaderName + (--i == 0 ? ");" : ","));
                            }

                            foreach (var fieldItem in schemaMapper.Fields)
                            {
                                var pointField = new FieldNamesPoint(fieldItem);
                                mct.Line("    out var " + pointField.IndexReaderName + ((--i == 0) ? ");" : ","));
                            }
                            mct.Line();
                            {
                                // The counter is reset because the first list used it up. Read
                                // takes the same arguments, without out.
                                i = 1;
                                i += schemaMapper.RevisionField != null ? 1 : 0;
                                i = i + schemaMapper.Fields.Count;

                                mct.Line("var result = Read(");
                                mct.Line("    reader,");
                                mct.Line("    " + pointIdentity.IndexReaderName + (--i == 0 ? ");" : ","));
                                if (schemaMapper.RevisionField != null)
                                {
                                    mct.Line("    " + pointRevision.IndexReaderName + (--i == 0 ? ");" : ","));
                                }
                                foreach (var fieldItem in schemaMapper.Fields)
                                {
                                    var pointField = new FieldNamesPoint(fieldItem);
                                    mct.Line("    " + pointField.IndexReaderName + (--i == 0 ? ");" : ","));
                                }

                                // SeedRevision receives the revision just read. Cached mappers
                                // then record the row in the session's actual state with
                                // AddActualState before returning it.
                                if (schemaMapper.RevisionField != null)
                                {
                                    mct.Line();
                                    mct.Line("SeedRevision(result." + pointRevision.PublicFieldName + ");");
                                }
                                if (schemaMapper.IsCached)
                                {
                                    mct.Line();
                                    mct.Line("AddActualState(typedSession, result);");
                                }
                                mct.Line();
                                mct.Line("return ((IMapperDto)result);");
                            }
                        }
                    }
                    mct.Line();
                    // This is reached only when ReadAsync returned false: no row matched, so null
                    // is returned.
                    mct.Line("return ((IMapperDto)null);");
                }
                mct.EndCriticalSectionAsync(() => mct.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");"), "session");
            }
            mct.Line();
        }

// ReSharper disable RedundantStringInterpolation
#pragma warning disable 168
#pragma warning disable 219
#pragma warning disable 414
#pragma warning disable 1591
		private static void WriteGet(
            MapperCodeText mct,
            SchemaMapper schemaMapper,
			string codeTextTableNameAsInnerText,
			FieldNamesPoint pointAvailable,
			SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
			FieldNamesPoint pointIdentity,
			SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
			FieldNamesPoint pointRevision,
            string methodParameterNameIdentity,
			string methodName,
            string methodDescription,
            (
                string TypeNameMapper,
                string ParameterName,
                string ParameterMeaning,
                SchemaMapperField SchemaMapperField,
                bool Deleted
            )[] methodParameters)
        {
			// Synchronous Get. It writes the CatchExceptionOn hook declaration, which GetAsync
			// shares, and a method returning the mapper's actual DTO type. The method follows the
			// same cache check, SELECT and Read sequence as WriteGetAsync, with blocking calls.
			var methodParametersText = "";
			var methodParametersNamesText = "";
            foreach (var t in methodParameters)
            {
				// The tuple element names here differ from the other writers, but the positions
				// match: type, name, description, field, and the flag that reaches
				// WriteCommandParameter as ignoreDbSize through WriteGetQuery.
				methodParametersText += $", {t.TypeNameMapper} {t.ParameterName}";
				methodParametersNamesText += $", {t.ParameterName}";
            }
			
			mct
				.SummarySimple($"Обработка исключения мапппера в методе <see cref=\"{methodName}\"/>.")
				.Line("/// <param name=\"session\">Сессия БД.</param>", false)
				.Line("/// <param name=\"exception\">Исключение мапппера.</param>", false);
            foreach (var t in methodParameters)
            {
				mct.Line($"/// <param name=\"{t.ParameterName}\">{t.ParameterMeaning}</param>", false);
            }
			mct
				.Line($"partial void CatchExceptionOn{methodName}(IMappersSession session, Exception exception{methodParametersText});", false)
				.Line();
							

			// isDeleted is true in the AllowSoft and Available modes. It adds the warning line to
			// the summary and makes WriteGetQuery filter on the available column.
			var isDeleted = schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft
                    || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;
			
			mct.SummarySimple($"{methodDescription}{(isDeleted ? Environment.NewLine+"ВАЖНО : Получение не учитывает скрытые записи." : "")}");
			mct.Line("/// <param name=\"session\">Сессия БД.</param>", false);
            foreach (var t in methodParameters)
            {
				mct.Line($"/// <param name=\"{t.ParameterName}\">{t.ParameterMeaning}</param>", false);
            }
			if (isDeleted)
			{
			mct.Line("/// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует или скрыта.</returns>", false);
			}
			else
			{
			mct.Line("/// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует.</returns>", false);
			}
			
			mct
                .Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]", false)
                .Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]", false)
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]", false)
				.Line($"public virtual {CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)} {methodName}(IMappersSession session{methodParametersText})", false)
				.OpenScopeLine(() =>
				{
					mct
					    .AssertArgementNotNull("session")
					    .Line()
					    .BeginCriticalSection();
					// As in the async form, the cache is consulted only for id lookups on cached
					// mappers, and a hit returns the cached DTO at once.
					if (methodParameterNameIdentity != null && schemaMapper.IsCached)
					{
						mct
							.Line($"if (TryGetFromCache({methodParameterNameIdentity}, out var cacheResult))", false)
							.OpenScopeLine(() =>
							{
								mct.Line("return (cacheResult);", false);
							})
							.Line();
					}
					
					mct.Line("var typedSession = (IPostgreSqlMappersSession)session;", false);
					
					mct.Line();
				    mct.Line("// ReSharper disable once ConvertToUsingDeclaration", false);
				    mct
				        .Line("using (var command = typedSession.CreateCommand(false))", false)
					    .OpenScopeLine(() =>
					    {
							mct.Line("command.CommandType = CommandType.Text;", false);
							
							var commandText = new StringBuilder();
							commandText.AppendLine($"SELECT");
							commandText.Append($"{pointIdentity.ColumnName}");
							if (schemaMapper.RevisionField != null)
							{
								commandText.AppendLine($",");
								commandText.Append($"{pointRevision.ColumnName}");
							}
							foreach (var field in schemaMapper.Fields)
							{
								var point = new FieldNamesPoint(field);
								commandText.AppendLine($",");
								commandText.Append($"{point.ColumnName}");
							}
							commandText.AppendLine($"");
							commandText.AppendLine($"FROM {PlaceHolder} WHERE");
							
							// A null identity parameter name here means a key lookup.
							// pointIdentity is still passed because the SELECT list above already
							// used it.
							WriteGetQuery(mct, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable,
								pointIdentity, fieldStorageIdentity, methodParameters, isDeleted, commandText, methodParameterNameIdentity);

							
							mct.Line();
							
							if (schemaMapper.IsPrepared)
							{
								mct.Line("command.Prepare();", false);
								mct.Line();
							}
							
							mct.Line("using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult))", false)
							.OpenScopeLine(() =>
							{
								mct.Line("if (reader.Read())", false)
								.OpenScopeLine(() =>
								{
									// n counts down the arguments exactly as i does in
									// WriteGetAsync. For identity only, n is 1 and the first
									// argument ends the call.
									var n = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
							        
									mct.Line($"GetColumnIndexes(", false).Line("    reader,", false)
									    .Line($"    out var {pointIdentity.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
							        if (schemaMapper.RevisionField != null)
							        {
								        mct.Line($"    out var {pointRevision.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
							        }
							        foreach(var field in schemaMapper.Fields)
							        {
								        var point = new FieldNamesPoint(field);
								        mct.Line($"    out var {point.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
							        }
							        
									mct.Line();
									
									
									n = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
							        mct.Line("var result = Read(", false).Line("    reader,", false)
							            .Line($"    {pointIdentity.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
							        if (schemaMapper.RevisionField != null)
							        {
								        mct.Line($"    {pointRevision.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
							        }
							        foreach(var field in schemaMapper.Fields)
							        {
								        var point = new FieldNamesPoint(field);
								        mct.Line($"    {point.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
							        }
							        
							        if (schemaMapper.RevisionField != null)
									{
										mct.Line();
										mct.Line("SeedRevision(result." + pointRevision.PublicFieldName + ");", false);
									}
							        
							        if (schemaMapper.IsCached)
							        {
										mct
											.Line()
											.Line("AddActualState(typedSession, result);", false);
							        }
									mct.Line();
									mct.Line("return (result);", false);
								});
							});
							
							
							mct.Line();
							// Reached when Read found no row, after the reader has been disposed.
							mct.Line("return (null);", false);
					        
					    });

				// The critical section wraps everything after the session check. Its handler calls
				// the hook with the caught exception and the method's arguments.
				mct.EndCriticalSection(() =>
				    {
						mct.Line($"CatchExceptionOn{methodName}(session, exception{methodParametersNamesText});", false);
					}, "session");
				});
				
			mct.Line();
		}
		
		private static void WriteGetEnumeratorAsync(
            MapperCodeText mct,
            SchemaMapper schemaMapper,
			string codeTextTableNameAsInnerText,
			FieldNamesPoint pointAvailable,
			SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
			
			FieldNamesPoint pointIdentity,
			SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
			FieldNamesPoint pointRevision,
			
			string methodName,
			string methodNameNotAsync,
            string methodDescription,
            (
                string TypeNameMapper,
                string ParameterName,
                string ParameterMeaning,
                SchemaMapperField SchemaMapperField,
                bool Deleted
            )[] methodParameters)
		{
			// Emits an async iterator over all rows that match the collection fields. Command and
			// reader are declared null before nested try/finally blocks so the finally parts can
			// dispose them. Separate critical sections wrap command setup, execution with index
			// lookup, and each row read, and yield return comes only after the row section is
			// closed.
			var methodParametersText = "";
			var methodParametersNamesText = "";
            foreach (var t in methodParameters)
            {
				methodParametersText += $", {t.TypeNameMapper} {t.ParameterName}";
				methodParametersNamesText += $", {t.ParameterName}";
            }
			

			// In the hide modes the emitted query also filters on the available column, and the
			// docs say hidden records are left out.
			var isDeleted = schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft
                    || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;
			
			mct.SummarySimple($"{methodDescription}{(isDeleted ? Environment.NewLine+"ВАЖНО : Выбор не учитывает скрытые записи." : "")}");
			mct.Line("/// <param name=\"session\">Сессия БД.</param>", false);
            foreach (var t in methodParameters)
            {
				mct.Line($"/// <param name=\"{t.ParameterName}\">{t.ParameterMeaning}</param>", false);
            }
			mct.Line("/// <param name=\"cancellationToken\">Токен отмены.</param>", false);
			if (isDeleted)
			{
			mct.Line("/// <returns>Возвращает итератор всех выбраных записей кроме скрытых записей.</returns>", false);
			}
			else
			{
			mct.Line("/// <returns>Возвращает итератор всех выбраных записей.</returns>", false);
			}
			
			
			mct
                .Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]", false)
                .Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]", false)
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]", false)
				.Line($"public virtual async IAsyncEnumerable<{CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)}> {methodName}(IMappersSession session{methodParametersText}, [EnumeratorCancellation] CancellationToken cancellationToken = default)", false)
				.OpenScopeLine(() =>
				{
					// The command variable lives outside the try, so the outer finally can dispose
					// it when iteration ends, throws, or is stopped early by the consumer
					// disposing the enumerator.
					mct.AssertArgementNotNull("session").Line().Line("NpgsqlCommand command = null;", false).Line("try", false)
                        .OpenScopeLine(() =>
                        {
                            mct
                                .BeginCriticalSection();
                            mct
                                .Line("var typedSession = (IPostgreSqlMappersSession) session;", false)
                                .Line().Line("// ReSharper disable once PossibleNullReferenceException", false)
                                .Line("command = await typedSession.CreateCommandAsync(false, cancellationToken).ConfigureAwait(false);", false)
                                .Line("command.CommandType = CommandType.Text;", false);
							
							var commandText = new StringBuilder();
							commandText.AppendLine($"SELECT");
							commandText.Append($"{pointIdentity.ColumnName}");
							if (schemaMapper.RevisionField != null)
							{
								commandText.AppendLine($",");
								commandText.Append($"{pointRevision.ColumnName}");
							}
							foreach (var field in schemaMapper.Fields)
							{
								var point = new FieldNamesPoint(field);
								commandText.AppendLine($",");
								commandText.Append($"{point.ColumnName}");
							}
							commandText.AppendLine($"");
							commandText.AppendLine($"FROM {PlaceHolder} WHERE");

							// The identity parameter name is always null here, so the WHERE always
							// comes from the collection fields.
							WriteGetQuery(mct, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable,
								pointIdentity, fieldStorageIdentity, methodParameters, isDeleted, commandText, null);
							
							// The first critical section closes after the command text and
							// parameters are set. An exception there goes to the hook named after
							// the synchronous enumerator.
							mct.EndCriticalSectionAsync(() =>
							    {
									mct.Line($"CatchExceptionOn{methodNameNotAsync}(session, exception{methodParametersNamesText});", false);
								}, "session")
							    .Line();

							mct
                                .Line("NpgsqlDataReader reader = null;", false)
                                .Line("try", false)
                                .OpenScopeLine(() =>
                                {
                                    // The index variables, and typedSession when the cache is
                                    // updated, are declared before the next critical section and
                                    // assigned with plain out. That keeps them in scope for the
                                    // loop written after that section closes.
                                    mct.Line($"int {pointIdentity.IndexReaderName};", false);
                                    if (schemaMapper.RevisionField != null)
                                    {
										mct.Line($"int {pointRevision.IndexReaderName};", false);
                                    }
                                    foreach(var field in schemaMapper.Fields)
                                    {
                                        var point = new FieldNamesPoint(field);
										mct.Line($"int {point.IndexReaderName};", false);
                                    }
                                    // typedSession is declared again only when enumerated rows
                                    // update the cache, because AddActualState is its only later
                                    // use.
                                    if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                                    {
										mct.Line($"IPostgreSqlMappersSession typedSession;", false);
                                    }

                                    mct.BeginCriticalSection();
                                    if (schemaMapper.IsPrepared)
                                    {
                                        mct.Line("command.Prepare();", false);
										mct.Line();
                                    }
                                    if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                                    {
										mct.Line("typedSession = (IPostgreSqlMappersSession) session;", false);
                                    }
										mct.Line("reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult, cancellationToken).ConfigureAwait(false);", false)
                                        .Line();
                                    

                                        
                                    // The same countdown as in the Get writers closes the
                                    // GetColumnIndexes call after the last out argument.
                                    var n = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
								            
                                    mct.Line($"GetColumnIndexes(", false).Line("    reader,", false)
                                        .Line($"    out {pointIdentity.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                    if (schemaMapper.RevisionField != null)
                                    {
                                        mct.Line($"    out {pointRevision.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                    }
                                    foreach(var field in schemaMapper.Fields)
                                    {
                                        var point = new FieldNamesPoint(field);
                                        mct.Line($"    out {point.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                    }
                                    
									mct.EndCriticalSectionAsync(() =>
										{
											mct.Line($"CatchExceptionOn{methodNameNotAsync}(session, exception{methodParametersNamesText});", false);
										}, "session")
										.Line();
							                  
									mct
                                        .Line("while (true)", false)
                                        .OpenScopeLine(() =>
                                        {
											// result is declared before the per-row section so it
											// is still in scope after that section ends, where it
											// is cached and yielded.
											mct.Line($"{CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)} result;", false);
                                            
                                            mct.BeginCriticalSection();
                                            mct
                                                .Line("var hasRecord = await reader.ReadAsync(cancellationToken).ConfigureAwait(false);", false);
                                            // A false ReadAsync ends the loop with break. An empty
                                            // result set therefore yields nothing, and the finally
                                            // blocks then dispose the reader and the command.
                                            mct
                                                .Line("if (hasRecord == false)", false)
                                                .OpenScopeLine(() =>
                                                {
                                                    mct.Line("break;", false);
                                                })
                                                .Line();
                                            
                                            
                                            n = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
                                            mct.Line("result = Read(", false).Line("    reader,", false)
                                                .Line($"    {pointIdentity.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                            if (schemaMapper.RevisionField != null)
                                            {
                                                mct.Line($"    {pointRevision.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                            }
                                            foreach(var field in schemaMapper.Fields)
                                            {
                                                var point = new FieldNamesPoint(field);
                                                mct.Line($"    {point.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                            }

		                                    if (schemaMapper.RevisionField != null)
		                                    {
			                                    mct.Line();
			                                    mct.Line("SeedRevision(result." + pointRevision.PublicFieldName + ");", false);
		                                    }
		                                    
                                            // The per-row section ends before AddActualState and
                                            // yield return, so only reading and mapping a row pass
                                            // through the exception hook.
                                            mct.EndCriticalSectionAsync(() =>
                                                {
													mct.Line($"CatchExceptionOn{methodNameNotAsync}(session, exception{methodParametersNamesText});", false);
                                                }, "session");
                                            
                                            if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                                            {
												mct
													.Line()
													.Line("AddActualState(typedSession, result);", false);
                                            }

											mct.Line().Line("yield return (result);", false);
                                        });
                                    })
                                .Line("finally", false)
                                .OpenScopeLine(() =>
                                {
                                    // The reader is disposed in the inner finally and the command
                                    // in the outer one, so both are released whether enumeration
                                    // completes, throws, or is abandoned.
                                    mct.Line("await reader.SilentDisposeAsync().ConfigureAwait(false);", false);
                                })
                                ;
						});
							mct
                                .Line("finally", false)
                                .OpenScopeLine(() =>
                                {
                                    mct.Line("await command.SilentDisposeAsync().ConfigureAwait(false);", false);
                                })
                                ;

				});
				
			mct.Line();
		}
		
		private static void WriteGetEnumerator(
            MapperCodeText mct,
            SchemaMapper schemaMapper,
			string codeTextTableNameAsInnerText,
			FieldNamesPoint pointAvailable,
			SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
			
			FieldNamesPoint pointIdentity,
			SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
			FieldNamesPoint pointRevision,
			
			string methodName,
            string methodDescription,
            (
                string TypeNameMapper,
                string ParameterName,
                string ParameterMeaning,
                SchemaMapperField SchemaMapperField,
                bool Deleted
            )[] methodParameters)
		{
			// Synchronous counterpart of WriteGetEnumeratorAsync with the same block structure. It
			// also writes the CatchExceptionOn hook declaration that the async enumerator calls.
			var methodParametersText = "";
			var methodParametersNamesText = "";
            foreach (var t in methodParameters)
            {
				methodParametersText += $", {t.TypeNameMapper} {t.ParameterName}";
				methodParametersNamesText += $", {t.ParameterName}";
            }
			
			mct
				.SummarySimple($"Обработка исключения мапппера в методе <see cref=\"{methodName}\"/>.")
				.Line("/// <param name=\"session\">Сессия БД.</param>", false)
				.Line("/// <param name=\"exception\">Исключение мапппера.</param>", false);
            foreach (var t in methodParameters)
            {
				mct.Line($"/// <param name=\"{t.ParameterName}\">{t.ParameterMeaning}</param>", false);
            }
            
			mct
				.Line($"partial void CatchExceptionOn{methodName}(IMappersSession session, Exception exception{methodParametersText});", false)
				.Line();

			var isDeleted = schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft
                    || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;
			
			mct.SummarySimple($"{methodDescription}{(isDeleted ? Environment.NewLine+"ВАЖНО : Выбор не учитывает скрытые записи." : "")}");
			mct.Line("/// <param name=\"session\">Сессия БД.</param>", false);
            foreach (var t in methodParameters)
            {
				mct.Line($"/// <param name=\"{t.ParameterName}\">{t.ParameterMeaning}</param>", false);
            }
			if (isDeleted)
			{
			mct.Line("/// <returns>Возвращает итератор всех выбраных записей кроме скрытых записей.</returns>", false);
			}
			else
			{
			mct.Line("/// <returns>Возвращает итератор всех выбраных записей.</returns>", false);
			}
			
			
			mct
                .Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]", false)
                .Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]", false)
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]", false)
				.Line($"public virtual IEnumerable<{CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)}> {methodName}(IMappersSession session{methodParametersText})", false)
				.OpenScopeLine(() =>
				{
					mct.AssertArgementNotNull("session").Line().Line("NpgsqlCommand command = null;", false).Line("try", false)
                        .OpenScopeLine(() =>
                        {
                            mct
                                .BeginCriticalSection();
                            mct
                                .Line("var typedSession = (IPostgreSqlMappersSession) session;", false)
                                .Line().Line("// ReSharper disable once PossibleNullReferenceException", false)
                                .Line("command = typedSession.CreateCommand(false);", false)
                                .Line("command.CommandType = CommandType.Text;", false);
							
							var commandText = new StringBuilder();
							commandText.AppendLine($"SELECT");
							commandText.Append($"{pointIdentity.ColumnName}");
							if (schemaMapper.RevisionField != null)
							{
								commandText.AppendLine($",");
								commandText.Append($"{pointRevision.ColumnName}");
							}
							foreach (var field in schemaMapper.Fields)
							{
								var point = new FieldNamesPoint(field);
								commandText.AppendLine($",");
								commandText.Append($"{point.ColumnName}");
							}
							commandText.AppendLine($"");
							commandText.AppendLine($"FROM {PlaceHolder} WHERE");
							
							WriteGetQuery(mct, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable,
								pointIdentity, fieldStorageIdentity, methodParameters, isDeleted, commandText, null);
							
							mct.EndCriticalSection(() =>
							    {
									mct.Line($"CatchExceptionOn{methodName}(session, exception{methodParametersNamesText});", false);
								}, "session")
							    .Line();

							mct
                                .Line("NpgsqlDataReader reader = null;", false)
                                .Line("try", false)
                                .OpenScopeLine(() =>
                                {
                                    mct.Line($"int {pointIdentity.IndexReaderName};", false);
                                    if (schemaMapper.RevisionField != null)
                                    {
										mct.Line($"int {pointRevision.IndexReaderName};", false);
                                    }
                                    foreach(var field in schemaMapper.Fields)
                                    {
                                        var point = new FieldNamesPoint(field);
										mct.Line($"int {point.IndexReaderName};", false);
                                    }
                                    if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                                    {
										mct.Line($"IPostgreSqlMappersSession typedSession;", false);
                                    }

                                    mct.BeginCriticalSection();
                                    if (schemaMapper.IsPrepared)
                                    {
                                        mct.Line("command.Prepare();", false);
										mct.Line();
                                    }
                                    if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                                    {
										mct.Line("typedSession = (IPostgreSqlMappersSession) session;", false);
                                    }
										// The reader is opened inside the second critical section,
										// and the column indexes are resolved right after, once
										// for the whole result set.
										mct.Line("reader = command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult);", false)
                                        .Line();
                                    

                                        
                                    var n = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
								            
                                    mct.Line($"GetColumnIndexes(", false).Line("    reader,", false)
                                        .Line($"    out {pointIdentity.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                    if (schemaMapper.RevisionField != null)
                                    {
                                        mct.Line($"    out {pointRevision.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                    }
                                    foreach(var field in schemaMapper.Fields)
                                    {
                                        var point = new FieldNamesPoint(field);
                                        mct.Line($"    out {point.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                    }
                                    
									mct.EndCriticalSection(() =>
										{
											mct.Line($"CatchExceptionOn{methodName}(session, exception{methodParametersNamesText});", false);
										}, "session")
										.Line();
							                  
									mct
                                        .Line("while (true)", false)
                                        .OpenScopeLine(() =>
                                        {
											mct.Line($"{CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)} result;", false);
                                            
                                            mct.BeginCriticalSection();
                                            mct
                                                .Line("var hasRecord = reader.Read();", false);
                                            mct
                                                .Line("if (hasRecord == false)", false)
                                                .OpenScopeLine(() =>
                                                {
                                                    mct.Line("break;", false);
                                                })
                                                .Line();
                                            
                                            
                                            n = 1 + (schemaMapper.RevisionField != null ? 1 : 0) + schemaMapper.Fields.Count;
                                            mct.Line("result = Read(", false).Line("    reader,", false)
                                                .Line($"    {pointIdentity.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                            if (schemaMapper.RevisionField != null)
                                            {
                                                mct.Line($"    {pointRevision.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                            }
                                            foreach(var field in schemaMapper.Fields)
                                            {
                                                var point = new FieldNamesPoint(field);
                                                mct.Line($"    {point.IndexReaderName}" + ((--n == 0) ? ");" : ","), false);
                                            }

		                                    if (schemaMapper.RevisionField != null)
		                                    {
			                                    mct.Line();
			                                    mct.Line("SeedRevision(result." + pointRevision.PublicFieldName + ");", false);
		                                    }
		                                    
                                            mct.EndCriticalSection(() =>
                                                {
													mct.Line($"CatchExceptionOn{methodName}(session, exception{methodParametersNamesText});", false);
                                                }, "session");
                                            
                                            if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                                            {
												mct
													.Line()
													.Line("AddActualState(typedSession, result);", false);
                                            }

											// yield return sits outside the per-row critical
											// section and inside the try that has only a finally,
											// so each row is handed out after it has been fully
											// read and mapped.
											mct.Line().Line("yield return (result);", false);
                                        });
                                    })
                                .Line("finally", false)
                                .OpenScopeLine(() =>
                                {
                                    mct.Line("reader.SilentDispose();", false);
                                })
                                ;
						});
							mct
                                .Line("finally", false)
                                .OpenScopeLine(() =>
                                {
                                    mct.Line("command.SilentDispose();", false);
                                })
                                ;

				});
				
			mct.Line();
		}
#pragma warning restore 1591
#pragma warning restore 414
#pragma warning restore 219
#pragma warning restore 168

		/// <summary>
		/// A random token of the form underscore, 32 hex digits, underscore, fixed once per
		/// process. The Get, enumerator and count writers put it in the FROM clause, and
		/// WriteGetQuery replaces it after literal conversion. Its randomness makes an accidental
		/// match with column names or other SQL text unlikely.
		/// </summary>
		private static readonly string PlaceHolder = string.Format("_{0:N}_", Guid.NewGuid());

		private class FieldNamesPoint
		{
			public readonly string ColumnName;
			public readonly string UnescapedColumnName;
			public readonly string IndexReaderName;
			public readonly string SqlParamName;
			public readonly string PublicFieldName;

			/// <summary>
			/// The four constructors differ only in the field and storage types they cast. Each
			/// throws InvalidCastException when the storage is not the PostgreSQL kind it expects.
			/// </summary>
			public FieldNamesPoint(SchemaMapperIdentityField identityField)
			{
				var storage = (SchemaMapperIdentityFieldStoragePostgreSql)identityField.Storage;
				UnescapedColumnName = SchemaMapperBuilder.BuildDbColumnName(identityField.Name, storage.Name);
				ColumnName = storage.IsQuotedName ? CodeGeneratorHelpers.GetPostgreSqlColumnName(UnescapedColumnName) : UnescapedColumnName;
				PublicFieldName = CodeGeneratorHelpers.AsPublicFieldName(identityField.Name);
				IndexReaderName = $"index{PublicFieldName}";
				SqlParamName = $"@{PublicFieldName}";
			}

			public FieldNamesPoint(SchemaMapperRevisionField identityField)
			{
				var storage = (SchemaMapperRevisionFieldStoragePostgreSql)identityField.Storage;
				UnescapedColumnName = SchemaMapperBuilder.BuildDbColumnName(identityField.Name, storage.Name);
				ColumnName = storage.IsQuotedName ? CodeGeneratorHelpers.GetPostgreSqlColumnName(UnescapedColumnName) : UnescapedColumnName;
				PublicFieldName = CodeGeneratorHelpers.AsPublicFieldName(identityField.Name);
				IndexReaderName = $"index{PublicFieldName}";
				SqlParamName = $"@{PublicFieldName}";
			}

			public FieldNamesPoint(SchemaMapperAvailableField identityField)
			{
				var storage = (SchemaMapperAvailableFieldStoragePostgreSql)identityField.Storage;
				UnescapedColumnName = SchemaMapperBuilder.BuildDbColumnName(identityField.Name, storage.Name);
				ColumnName = storage.IsQuotedName ? CodeGeneratorHelpers.GetPostgreSqlColumnName(UnescapedColumnName) : UnescapedColumnName;
				PublicFieldName = CodeGeneratorHelpers.AsPublicFieldName(identityField.Name);
				IndexReaderName = $"index{PublicFieldName}";
				SqlParamName = $"@{PublicFieldName}";
			}

			public FieldNamesPoint(SchemaMapperField identityField)
			{
				var storage = (SchemaMapperFieldStoragePostgreSql)identityField.Storage;
				UnescapedColumnName = SchemaMapperBuilder.BuildDbColumnName(identityField.Name, storage.Name);
				ColumnName = storage.IsQuotedName ? CodeGeneratorHelpers.GetPostgreSqlColumnName(UnescapedColumnName) : UnescapedColumnName;
				PublicFieldName = CodeGeneratorHelpers.AsPublicFieldName(identityField.Name);
				IndexReaderName = $"index{PublicFieldName}";
				SqlParamName = $"@{PublicFieldName}";
			}
		}

		/// <summary>
		/// Emits a count returning long over rows that match the collection fields, with hidden
		/// rows excluded in the hide modes. It writes its own CatchExceptionOn hook declaration,
		/// which the async count reuses.
		/// </summary>
		private static void WriteGetCount(
			MapperCodeText mct,
			SchemaMapper schemaMapper,
			string codeTextTableNameAsInnerText,
			FieldNamesPoint pointAvailable,
			SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
			FieldNamesPoint pointIdentity,
			SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
			string methodParameterNameIdentity,
			string methodName,
			string methodDescription,
			(string Type, string Name, string Description, SchemaMapperField MapperField, bool IsRequired)[] methodParameters)
		{
			var methodParametersText = "";
			var methodParametersNamesText = "";
			foreach (var methodParameter in methodParameters)
			{
				methodParametersText += $", {methodParameter.Type} {methodParameter.Name}";
				methodParametersNamesText += $", {methodParameter.Name}";
			}

			mct.
				SummarySimple($"Обработка исключения мапппера в методе <see cref=\"{methodName}\"/>.").
				Line("/// <param name=\"session\">Сессия БД.</param>", false).
				Line("/// <param name=\"exception\">Исключение мапппера.</param>", false);
			foreach (var methodParameter in methodParameters)
			{
				mct.Line($"/// <param name=\"{methodParameter.Name}\">{methodParameter.Description}</param>", false);
			}

			mct.
				Line($"partial void CatchExceptionOn{methodName}(IMappersSession session, Exception exception{methodParametersText});", false).
				Line();

			var isDeleteModeHide = (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft)
			||
			(schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
			;

			mct.
				SummarySimple(
					$"{methodDescription}{(isDeleteModeHide ? $"{Environment.NewLine}ВАЖНО : Получение не учитывает скрытые записи." : "")}");

			mct.
				Line(
					"/// <param name=\"session\">Сессия БД.</param>",
					false);
			foreach (var methodParameter in methodParameters)
			{
				mct.Line($"/// <param name=\"{methodParameter.Name}\">{methodParameter.Description}</param>", false);
			}
			mct.Line("/// <returns>Возвращает количество записей коллекции.</returns>", false);
			mct.
				Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]", false).
				Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]", false).
				Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]", false).
				Line(
					$"public virtual long {methodName}(IMappersSession session{methodParametersText})",
					false);
			using (mct.OpenScope())
			{
				mct.
					AssertArgementNotNull("session").
					Line().
					BeginCriticalSection();
				mct.
					Line("var typedSession = (IPostgreSqlMappersSession)session;", false);

				mct.
					Line().
					Line("// ReSharper disable once ConvertToUsingDeclaration", false).
					Line("using (var command = typedSession.CreateCommand(false))", false);
				using (mct.OpenScope())
				{
					mct.Line("command.CommandType = CommandType.Text;", false);

					var queryText = new StringBuilder();
					// Only COUNT(*) is selected, so no GetColumnIndexes or Read call is needed.
					// WriteGetQuery appends the WHERE by the same rules as for Get.
					queryText.AppendLine($"SELECT COUNT(*) FROM {PlaceHolder} WHERE");
					
					WriteGetQuery(
						mct,
						codeTextTableNameAsInnerText,
						pointAvailable,
						fieldStorageAvailable,
						pointIdentity,
						fieldStorageIdentity,
						methodParameters,
						isDeleteModeHide,
						queryText,
						methodParameterNameIdentity);

					mct.Line();

					if (schemaMapper.IsPrepared)
					{
						mct.Line("command.Prepare();", false);
						mct.Line();
					}

					mct.Line("var temp = command.ExecuteScalar();", false);
					mct.Line();

					mct.Line("// ReSharper disable once PossibleNullReferenceException", false);
					// PostgreSQL returns COUNT(*) as bigint, which Npgsql hands back as a boxed
					// long, so the unboxing cast to long matches. A query with no matching rows
					// still returns one row holding 0.
					mct.Line("var result = (long)temp;", false);
					mct.Line();

					mct.Line("return (result);", false);
				}

				mct.
					EndCriticalSection(
						() =>
						{
							mct.Line(
								$"CatchExceptionOn{methodName}(session, exception{methodParametersNamesText});",
								false);
						},
						"session");
			}

			mct.Line();
		}

		/// <summary>
		/// Async counterpart of WriteGetCount with awaited command creation, preparation and scalar
		/// execution. It calls the hook declared for methodNameNotAsync.
		/// </summary>
		private static void WriteGetCountAsync(
			MapperCodeText mct,
			SchemaMapper schemaMapper,
			string codeTextTableNameAsInnerText,
			FieldNamesPoint pointAvailable,
			SchemaMapperAvailableFieldStoragePostgreSql fieldStorageAvailable,
			FieldNamesPoint pointIdentity,
			SchemaMapperIdentityFieldStoragePostgreSql fieldStorageIdentity,
			string methodParameterNameIdentity,
			string methodName,
			string methodNameNotAsync,
			string methodDescription,
			(string Type, string Name, string Description, SchemaMapperField MapperField, bool IsRequired)[] methodParameters)
		{
			var methodParametersText = "";
			var methodParametersNamesText = "";
			foreach (var methodParameter in methodParameters)
			{
				methodParametersText += $", {methodParameter.Type} {methodParameter.Name}";
				methodParametersNamesText += $", {methodParameter.Name}";
			}

			var isDeleteModeHide = (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft)
			||
			(schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
			;

			mct.
				SummarySimple(
					$"{methodDescription}{(isDeleteModeHide ? $"{Environment.NewLine}ВАЖНО : Получение не учитывает скрытые записи." : "")}");

			mct.
				Line(
					"/// <param name=\"session\">Сессия БД.</param>",
					false);
			foreach (var methodParameter in methodParameters)
			{
				mct.Line($"/// <param name=\"{methodParameter.Name}\">{methodParameter.Description}</param>", false);
			}
			mct.Line("/// <param name=\"cancellationToken\">Токен отмены.</param>", false);
			mct.Line("/// <returns>Возвращает количество записей коллекции.</returns>", false);
			mct.
				Line("[SuppressMessage(\"ReSharper\", \"UseObjectOrCollectionInitializer\")]", false).
				Line("[SuppressMessage(\"ReSharper\", \"ConvertIfStatementToConditionalTernaryExpression\")]", false).
				Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]", false).
				Line(
					$"public virtual async ValueTask<long> {methodName}(IMappersSession session{methodParametersText}, CancellationToken cancellationToken = default)",
					false);
			using (mct.OpenScope())
			{
				mct.
					AssertArgementNotNull("session").
					Line().
					BeginCriticalSection();
				mct.
					Line("var typedSession = (IPostgreSqlMappersSession)session;", false);

				mct.
					Line().
					Line("// ReSharper disable once ConvertToUsingDeclaration", false).
					Line(
						"var command = await typedSession.CreateCommandAsync(false, cancellationToken).ConfigureAwait(false);",
						false).
					Line("await using (command.ConfigureAwait(false))", false);

				using (mct.OpenScope())
				{
					mct.Line("command.CommandType = CommandType.Text;", false);

					var queryText = new StringBuilder();
					queryText.AppendLine($"SELECT COUNT(*) FROM {PlaceHolder} WHERE");
					
					WriteGetQuery(
						mct,
						codeTextTableNameAsInnerText,
						pointAvailable,
						fieldStorageAvailable,
						pointIdentity,
						fieldStorageIdentity,
						methodParameters,
						isDeleteModeHide,
						queryText,
						methodParameterNameIdentity);

					mct.Line();

					if (schemaMapper.IsPrepared)
					{
						mct.Line("await command.PrepareAsync(cancellationToken).ConfigureAwait(false);", false);
						mct.Line();
					}

					// ExecuteScalarAsync returns the single COUNT(*) value, unboxed below in the
					// same way as in the synchronous count.
					mct.Line("var temp = await command.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false);",
						false);
					mct.Line();

					mct.Line("// ReSharper disable once PossibleNullReferenceException", false);
					mct.Line("var result = (long)temp;", false);
					mct.Line();

					mct.Line("return (result);", false);
				}

				mct.
					EndCriticalSectionAsync(
						() =>
						{
							mct.Line(
								$"CatchExceptionOn{methodNameNotAsync}(session, exception{methodParametersNamesText});",
								false);
						},
						"session");
			}

			mct.Line();
		}
    }
}
