using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schem;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор реализаций мапперов SqlServer: класс маппера.
    /// </summary>
    public partial class SqlServerMappersImplementsCodeGenerator
    {
        #region Private: Methods

        /// <summary>
        /// Имена колонки в запросах.
        /// </summary>
        /// <param name="name">Имя поля схемы.</param>
        /// <param name="storageName">Имя колонки в хранилище.</param>
        /// <returns>Имя колонки, имя колонки для SQL и имя параметра SQL.</returns>
        private static (string Column, string DbColumn, string Parameter) GetColumnNames(string name, string storageName)
        {
            var column = SchemaMapperBuilder.BuildDbColumnName(name, storageName);
            return (column, CodeGeneratorHelpers.GetDbColumnName(column), "@" + CodeGeneratorHelpers.AsPublicFieldName(column));
        }

        /// <summary>
        /// Параметры метода по полям альтернативного ключа или коллекции.
        /// </summary>
        private static (string type, string name, string description, SchemaMapperField field, bool ignoreDbSize)[] GetMethodParameters(
            IEnumerable<(SchemaMapperField Field, bool IgnoreDbSize)> fields)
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
            var mapperStorage = (SchemaMapperStorageSqlServer)schemaMapper.Storage;
            var tableName = CodeGeneratorHelpers.GetDbTableName(SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, mapperStorage.Name), true);
            const string codeTextTableNameAsInnerText = "\" + m_tableName + @\"";

            var fieldStorageIdentity = (SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage;
            var identity = GetColumnNames(schemaMapper.IdentityField.Name, fieldStorageIdentity.Name);
            var indexNameIdentity = "index" + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.IdentityField.Name);

            var fieldStorageRevision = (SchemaMapperRevisionFieldStorageSqlServer)schemaMapper.RevisionField?.Storage;
            var revision = schemaMapper.RevisionField != null ? GetColumnNames(schemaMapper.RevisionField.Name, fieldStorageRevision.Name) : default;
            var indexNameRevision = schemaMapper.RevisionField != null ? "index" + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.RevisionField.Name) : null;

            var fieldStorageAvailable = (SchemaMapperAvailableFieldStorageSqlServer)schemaMapper.AvailableField?.Storage;
            var available = schemaMapper.AvailableField != null ? GetColumnNames(schemaMapper.AvailableField.Name, fieldStorageAvailable.Name) : default;

            var identityParameters = new (string type, string name, string description, SchemaMapperField field, bool ignoreDbSize)[]
            {
                ("long", "id", "Идентити записи.", null, false),
            };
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
            m_text.AppendLine("    public partial class " + typeName + " : BaseSqlServerMapper, " + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name));
            m_text.AppendLine("    {");

            var codeText = new MapperCodeText(m_text);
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

            foreach (var (key, parameters) in alternateKeys)
            {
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

            new SqlServerMembersWriter(this, codeText, schemaMapper).WriteMembers();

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
            codeText.Line(declaration + indexNameIdentity + " = reader.GetOrdinal(\"" + columnNameIdentity + "\");");
            if (schemaMapper.RevisionField != null)
            {
                codeText.Line(declaration + indexNameRevision + " = reader.GetOrdinal(\"" + columnNameRevision + "\");");
            }

            foreach (var field in schemaMapper.Fields)
            {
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
            codeText
                .PragmaWarningDisableBegin("IDE0017", "Simplify object initialization")
                .Line("result = new " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "();")
                .PragmaWarningDisableEnd("IDE0017", "Simplify object initialization")
                .Line()
                .Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.IdentityField.Name) + " = " +
                      CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorageIdentity.Type, indexNameIdentity, schemaMapper.IdentityField.Type) + ";");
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
            methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var methodParameter in methodParameters)
            {
                methodParametersText += ", " + methodParameter.type + " " + methodParameter.name;
                methodParametersNamesText += ", " + methodParameter.name;
            }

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
            WriteGetQuery(codeText, codeTextTableNameAsInnerText, columnNameAvailable, dbColumnNameAvailable, fieldStorageAvailable,
                dbColumnNameIdentity, fieldStorageIdentity, parameterNameIdentity, methodParameters, isHideDeleteMode,
                GetSelectText(schemaMapper, dbColumnNameIdentity, dbColumnNameRevision), methodParameterNameIdentity);
            codeText
                .Line()
                .Line("using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult))")
                .BeginScope()
                .Line("if (reader.Read())")
                .BeginScope();
            WriteColumnIndexes(codeText, schemaMapper, "var ", columnNameIdentity, indexNameIdentity, columnNameRevision, indexNameRevision);
            codeText.Line(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " result;");
            WriteReadRecord(codeText, schemaMapper, indexNameIdentity, fieldStorageIdentity, indexNameRevision, fieldStorageRevision, isHideDeleteMode);
            if (schemaMapper.IsCached)
            {
                codeText.Line()
                    .Line("AddActualState(typedSession, result);");
            }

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
            var isHideDeleteMode = schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;
            var methodParametersNamesText = WriteCatchHandlerAndSummary(codeText, methodName, methodDescription,
                isHideDeleteMode ? "ВАЖНО : Выбор не учитывает скрытые записи." : null, methodParameters, out var methodParametersText);
            Action catchAction = () => codeText.Line("CatchExceptionOn" + methodName + "(session, exception" + methodParametersNamesText + ");");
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
            private readonly SqlServerMappersImplementsCodeGenerator m_generator;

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
                SequenceName = sequenceName != null ? CodeGeneratorHelpers.GetDbColumnName(SchemaMapperBuilder.BuildDbSequenceName(schemaMapper.Name, sequenceName)) : null;
            }

            private static Column ToColumn(string name, string storageName, SqlDbType type)
            {
                var names = GetColumnNames(name, storageName);
                return new Column { Sql = names.DbColumn, Name = names.Column, Parameter = names.Parameter, DbType = CodeGeneratorHelpers.AsLiteral(type) };
            }

            protected override string SessionType => "ISqlServerMappersSession";

            protected override string CommandType => "SqlCommand";

            protected override string ReaderType => "SqlDataReader";

            protected override string Int32DbType => "SqlDbType.Int";

            protected override string CountText => "COUNT_BIG(*)";

            protected override string PageText => " OFFSET @Offset ROWS FETCH NEXT @PageSize ROWS ONLY";

            protected override string SequenceName { get; }

            protected override string NextValueText => "NEXT VALUE FOR " + SequenceName;

            protected override string NextValuesText => "SET NOCOUNT ON; DECLARE @Ids TABLE ([Number] int IDENTITY(1, 1) NOT NULL, [Id] bigint NOT NULL); WHILE (SELECT COUNT(*) FROM @Ids) < @Count INSERT INTO @Ids ([Id]) VALUES (NEXT VALUE FOR " + SequenceName + "); SELECT [Id] FROM @Ids ORDER BY [Number]";

            protected override string CreateCommand(bool isAsync)
            {
                return isAsync ? "await typedSession.CreateCommandAsync(cancellationToken).ConfigureAwait(false)" : "typedSession.CreateCommand()";
            }

            protected override Column FieldColumn(SchemaMapperField field)
            {
                var storage = (SchemaMapperFieldStorageSqlServer)field.Storage;
                return ToColumn(field.Name, storage.Name, storage.Type);
            }

            protected override void WriteFieldParameter(SchemaMapperField field, string valueCode)
            {
                WriteCommandParameter(m_codeText, field, valueCode, false);
            }

            protected override void WriteParameter(string name, string typeName, string dbType, string valueCode)
            {
                m_codeText.Line("command.Parameters.Add(\"" + name + "\", " + dbType + ").Value = " + valueCode + ";");
            }

            protected override void WriteReadResult()
            {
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
                return "UPDATE " + Table + " SET " + setText + " OUTPUT " + string.Join(", ", columns.Select(item => "INSERTED." + item)) + " WHERE " + whereText;
            }

            protected override void WriteBulkInsertBody(bool isAsync, IList<(Column Column, string TypeName, string ValueCode, SchemaMapperField Field, string Name)> columns)
            {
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

            protected override string DtoValue(string varNameDto, string fieldName, string fieldValueAccess = null)
            {
                return m_generator.GetDtoValueText(varNameDto, fieldName, fieldValueAccess);
            }
        }

        #endregion Nested types
    }
}
