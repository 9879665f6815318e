using System;
using System.Linq;
using System.Text;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schem;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор реализаций мапперов PostgreSQL.
    /// </summary>
    public partial class PostgreSqlMappersImplementsCodeGenerator
    {
        #region Fields
        private StringBuilder m_text;
        #endregion Fields

        #region Public: Methods

        /// <summary>
        /// Генерация.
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
            m_text.AppendLine("#pragma warning disable 1591");
            m_text.AppendLine("");
            m_text.AppendLine("// ReSharper disable once CheckNamespace");
            m_text.AppendLine("namespace " + schemaMappers.CodeGeneration.MappersImplementsNamespaceName);
            m_text.AppendLine("{");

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
            var storage = (SchemaMapperStoragePostgreSql)schemaMapper.Storage;
            return CodeGeneratorHelpers.GetPostgreSqlTableName(SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, storage.Name), storage.IsQuotedName, asCodeLiteral);
        }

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
                m_text.AppendLine(schemaMapper.IdentityField.Query != null
                    ? "                schemaObjectQuey.IdentityFieldId = new Guid(\"" + schemaMapper.IdentityField.Query.Id + "\");"
                    : "                schemaObjectQuey.IdentityFieldId = null;");
                m_text.AppendLine("");

                var tableName = GetTableName(schemaMapper, false);
                foreach (var schemaField in schemaMapper.Fields)
                {
                    WriteSchemaObjectFieldQuey(schemaField.Name, schemaField.Description, schemaField.Query, new FieldNamesPoint(schemaField).ColumnName, tableName);
                }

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
            m_text.AppendLine("                    schemaObjectFieldQuey.Order = " + CodeGeneratorHelpers.AsLiteral(query.Order) + ";");
            m_text.AppendLine("                    schemaObjectFieldQuey.Where = " + CodeGeneratorHelpers.AsLiteral(query.Where) + ";");
            m_text.AppendLine("                    schemaObjectFieldQuey.Name = " + CodeGeneratorHelpers.AsLiteral(columnName) + ";");
            var evaluatedValue = ((SchemaMapperFieldQueryStoragePostgreSql)query.Storage)?.EvaluatedValue;
            m_text.AppendLine("                    schemaObjectFieldQuey.EvaluatedValue = " + (evaluatedValue != null
                ? CodeGeneratorHelpers.AsLiteral(evaluatedValue.Replace("%TableName%", tableName).Replace("%ColumnName%", columnName))
                : "null") + ";");
            m_text.AppendLine("                }");
            m_text.AppendLine("");
            m_text.AppendLine("                #endregion Поле " + name);
            m_text.AppendLine("");
        }

        private void GenerateMappers(SchemaMappers schemaMappers)
        {
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialTypeWithSinglePart\")]");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialMethodWithSinglePart\")]");
            m_text.AppendLine("    public partial class Mappers : BasePostgreSqlMappers");
            m_text.AppendLine("    {");
            m_text.AppendLine("        private readonly IPostgreSqlMapperSelectFilterFactory m_selectFilterFactory;");
            m_text.AppendLine("");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"RedundantCast\")]");
            m_text.AppendLine("        public Mappers(IMappersExceptionPolicy exceptionPolicy, string connectionString, ITimeService timeService, Guid id, string name, string description, int commandTimeout = CommandTimeoutInfinity, object context = null)");
            m_text.AppendLine("            : base(exceptionPolicy, connectionString, timeService, id, name, description, commandTimeout)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            OnEnterConstructor(context);");
            m_text.AppendLine("");
            m_text.AppendLine("            if (m_selectFilterFactory == null)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                var selectFilterContext = new PostgreSqlMapperSelectFilterContext(PostgreSqlSchemaQueriesProvider.Schema);");
            m_text.AppendLine("                m_selectFilterFactory = new PostgreSqlMapperSelectFilterFactory(selectFilterContext);");
            m_text.AppendLine("            }");
            m_text.AppendLine("");
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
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
            var typeName = CodeGeneratorHelpers.GetMapperImplementTypeName(schemaMapper.Name);
            const string codeTextTableNameAsInnerText = "\" + m_tableName + @\"";
            var pointIdentity = new FieldNamesPoint(schemaMapper.IdentityField);
            var fieldStorageIdentity = (SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage;
            var pointRevision = schemaMapper.RevisionField != null ? new FieldNamesPoint(schemaMapper.RevisionField) : null;
            var pointAvailable = schemaMapper.AvailableField != null ? new FieldNamesPoint(schemaMapper.AvailableField) : null;
            var fieldStorageAvailable = (SchemaMapperAvailableFieldStoragePostgreSql)schemaMapper.AvailableField?.Storage;
            var identityParameters = new (string methodParameterType, string methodParameterName, string methodParameterDescription, SchemaMapperField field, bool ignoreDbSize)[]
            {
                ("long", "id", "Идентити записи.", null, false),
            };

            m_text.AppendLine("    /// <summary>");
            m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
            m_text.AppendLine("    /// </summary>");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialTypeWithSinglePart\")]");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"PartialMethodWithSinglePart\")]");
            m_text.AppendLine("    public partial class " + typeName + " : BasePostgreSqlMapper, " + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name));
            m_text.AppendLine("    {");

            var mct = new MapperCodeText(m_text);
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

            WriteColumnIndexesAndRead(mct, schemaMapper, pointIdentity, fieldStorageIdentity, pointRevision);

            WriteExists(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity,
                "id", "Exists", "Проверка существования записи с указаным идентити.", identityParameters);
            WriteExistsAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity,
                "id", "ExistsAsync", "Exists", "Проверка существования записи с указаным идентити.", identityParameters);
            WriteGet(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                "id", "Get", "Получить запись с указаным идентити.", identityParameters);
            WriteGetAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                "id", "GetAsync", "Get", "Получить запись с указаным идентити.", identityParameters);

            foreach (var (key, fields) in MappersInterfacesCodeGenerator.GetAlternateKeys(schemaMapper).Values)
            {
                var parameters = GetMethodParameters(fields.Select(item => (item.Item2, item.Item1.IgnoreDbSize)));
                var description = "по альтернативному ключу '" + key.Description + "'.";
                WriteExists(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, null, fieldStorageIdentity,
                    null, "ExistsBy" + key.Name, "Проверка существования записи " + description, parameters);
                WriteExistsAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, null, fieldStorageIdentity,
                    null, "ExistsBy" + key.Name + "Async", "ExistsBy" + key.Name, "Проверка существования записи " + description, parameters);
                WriteGet(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                    null, "GetBy" + key.Name, "Получить запись " + description, parameters);
                WriteGetAsync(mct, schemaMapper, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable, pointIdentity, fieldStorageIdentity, pointRevision,
                    null, "GetBy" + key.Name + "Async", "GetBy" + key.Name, "Получить запись " + description, parameters);
            }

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
            var points = new[] { pointIdentity, pointRevision }.Where(item => item != null)
                .Concat(schemaMapper.Fields.Select(field => new FieldNamesPoint(field)))
                .ToList();
            var actualTypeName = CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name);

            mct.SummarySimple("Получить индексы колонок записи.")
                .Line("[MethodImpl(MethodImplOptions.AggressiveInlining)]")
                .Line("private static void GetColumnIndexes(")
                .MethodParameters(new[] { "NpgsqlDataReader reader" }.Concat(points.Select(item => "out int " + item.IndexReaderName)).ToArray())
                .OpenScopeLine(() =>
                {
                    foreach (var point in points)
                    {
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

                    foreach (var field in schemaMapper.Fields)
                    {
                        var point = new FieldNamesPoint(field);
                        var storage = (SchemaMapperFieldStoragePostgreSql)field.Storage;
                        var valueText = "result." + point.PublicFieldName + " = " +
                                        CodeGeneratorHelpers.GetValueFromNpgsqlDataReader("reader", storage.Type, point.IndexReaderName, field.Type) + ";";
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
            public PostgreSqlMembersWriter(MapperCodeText mct, SchemaMapper schemaMapper)
                : base(
                    mct,
                    schemaMapper,
                    ToColumn(new FieldNamesPoint(schemaMapper.IdentityField), ((SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage).Type),
                    schemaMapper.RevisionField == null ? null : ToColumn(new FieldNamesPoint(schemaMapper.RevisionField), ((SchemaMapperRevisionFieldStoragePostgreSql)schemaMapper.RevisionField.Storage).Type),
                    schemaMapper.AvailableField == null ? null : ToColumn(new FieldNamesPoint(schemaMapper.AvailableField), ((SchemaMapperAvailableFieldStoragePostgreSql)schemaMapper.AvailableField.Storage).Type))
            {
                var storage = (SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage;
                SequenceName = storage.SequenceName != null
                    ? CodeGeneratorHelpers.GetPostgreSqlTableName(SchemaMapperBuilder.BuildDbSequenceName(schemaMapper.Name, storage.SequenceName), storage.IsQuotedName)
                    : null;
            }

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

            protected override string CreateCommand(bool isAsync)
            {
                return isAsync ? "await typedSession.CreateCommandAsync(false, cancellationToken).ConfigureAwait(false)" : "typedSession.CreateCommand(false)";
            }

            protected override Column FieldColumn(SchemaMapperField field)
            {
                return ToColumn(new FieldNamesPoint(field), ((SchemaMapperFieldStoragePostgreSql)field.Storage).Type);
            }

            protected override void WriteFieldParameter(SchemaMapperField field, string valueCode)
            {
                WriteCommandParameter(m_codeText, field, valueCode, valueCode, true);
            }

            protected override void WriteParameter(string name, string typeName, string dbType, string valueCode)
            {
                m_codeText.Line("command.Parameters.Add(new NpgsqlParameter<" + typeName + ">(\"" + name + "\", " + dbType + ") { TypedValue = " + valueCode + " });");
            }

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
                    m_codeText.Line("SeedRevision(result." + points[1].PublicFieldName + ");");
                }
            }

            protected override string UpdateText(string setText, string whereText, System.Collections.Generic.IEnumerable<string> columns)
            {
                return "UPDATE " + Table + " SET " + setText + " WHERE " + whereText + " RETURNING " + string.Join(", ", columns);
            }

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
                return GetDtoValueText(varNameDto, fieldName, fieldValueAccess);
            }
        }

        #endregion Nested types
    }
}
