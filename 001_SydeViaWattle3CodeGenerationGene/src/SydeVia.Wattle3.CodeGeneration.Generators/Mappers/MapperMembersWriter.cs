/*
 * Emits, as C# source text, the mapper-class members whose logic does not depend on the storage:
 * identity sequence or maximum lookup, raw existence and read, update, insert, bulk insert, delete
 * or hide, count, and filtered or paged iterators. WriteMembers picks which members to emit from
 * the schema mapper's delete mode, its revision field and the presence of a sequence, and emits
 * each method in a sync form followed, for most, by an async form. Abstract members supplied by a
 * derived writer give the storage-specific pieces: type names, SQL fragments, parameter creation,
 * record reading and the bulk-insert body. Every command method goes through BeginMethod and
 * WriteCommandMethod, which emit the exception hook, XML docs, signature, argument checks and the
 * command scope around a body callback. SQL is written with marker characters that Sql turns into
 * concatenations with runtime values, so the generated code must already have the variables those
 * values come from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Запись членов класса маппера, логика которых не зависит от хранилища:
    /// последовательность, Raw-методы, ревизии, создание, изменение, удаление, сокрытие,
    /// выборки с фильтром и постранично. Особенности хранилища задают наследники.
    /// </summary>
    internal abstract class MapperMembersWriter
    {
        #region Nested types

        /// <summary>
        /// Колонка таблицы маппера.
        /// </summary>
        protected sealed class Column
        {
            /// <summary>
            /// Имя колонки в тексте SQL.
            /// </summary>
            public string Sql;

            /// <summary>
            /// Имя колонки в результате запроса.
            /// </summary>
            public string Name;

            /// <summary>
            /// Имя параметра SQL.
            /// </summary>
            public string Parameter;

            /// <summary>
            /// Литерал типа параметра в БД.
            /// </summary>
            public string DbType;
        }

        #endregion

        #region Fields

        /// <summary>
        /// Места в тексте SQL: имя таблицы, изменяемые колонки, условие и порядок фильтра выборки.
        /// </summary>
        protected const string Table = "\u0001";
        /// <summary>
        /// Marker for the runtime SET list of Update; Sql replaces it with the generated variable
        /// setText, so it may only be used where that StringBuilder is declared.
        /// </summary>
        private const string SetText = "\u0002";
        /// <summary>
        /// Marker for the filter condition; Sql replaces it with the generated filter's WhereText,
        /// or 1 = 1 when that is null, so WriteFilter must run before any SQL that contains it.
        /// </summary>
        private const string FilterWhere = "\u0003";
        /// <summary>
        /// Marker for the ORDER BY expression; Sql replaces it with the filter's OrderText, falling
        /// back to the identity column when that is null, so pages keep a fixed order.
        /// </summary>
        private const string FilterOrder = "\u0004";

        /// <summary>
        /// Output buffer shared by all Write methods; generated code is appended in call order, so
        /// the order of Line and scope calls is the order of the generated source.
        /// </summary>
        protected readonly MapperCodeText m_codeText;
        protected readonly SchemaMapper m_schemaMapper;
        /// <summary>
        /// Identity, revision and availability columns given by the derived writer; revision and
        /// availability may be null, and every use of them below is guarded by a null check or by
        /// the delete mode.
        /// </summary>
        private readonly Column m_identity;
        private readonly Column m_revision;
        private readonly Column m_available;
        private readonly bool m_isHidden;
        /// <summary>
        /// DTO type name of the record's actual state, used as the return type of GetRaw, Update
        /// and New and as the element type of the record iterators.
        /// </summary>
        private readonly string m_actualTypeName;

        #endregion

        #region Constructor

        /// <summary>
        /// Takes the column descriptions from the derived writer and computes the hidden-mode flag
        /// and the DTO type name once, so the Write methods only read fields.
        /// </summary>
        protected MapperMembersWriter(MapperCodeText codeText, SchemaMapper schemaMapper, Column identity, Column revision, Column available)
        {
            m_codeText = codeText;
            m_schemaMapper = schemaMapper;
            m_identity = identity;
            m_revision = revision;
            m_available = available;
            // Hard delete leaves the flag false, so no visibility condition or parameter is ever
            // emitted for AllowHard mappers.
            m_isHidden = schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft || schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;
            m_actualTypeName = CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name);
        }

        #endregion

        #region Storage

        /// <summary>
        /// Тип сессии БД хранилища.
        /// </summary>
        protected abstract string SessionType { get; }

        /// <summary>
        /// Тип команды хранилища.
        /// </summary>
        protected abstract string CommandType { get; }

        /// <summary>
        /// Тип reader хранилища.
        /// </summary>
        protected abstract string ReaderType { get; }

        /// <summary>
        /// Литерал целого типа параметра в БД.
        /// </summary>
        protected abstract string Int32DbType { get; }

        /// <summary>
        /// Выражение количества записей.
        /// </summary>
        protected abstract string CountText { get; }

        /// <summary>
        /// Окончание запроса страницы (параметры @Offset, @PageSize).
        /// </summary>
        protected abstract string PageText { get; }

        /// <summary>
        /// Имя последовательности идентити или null.
        /// </summary>
        protected abstract string SequenceName { get; }

        /// <summary>
        /// Выражение следующего значения последовательности.
        /// </summary>
        protected abstract string NextValueText { get; }

        /// <summary>
        /// Запрос @Count следующих значений последовательности.
        /// </summary>
        protected abstract string NextValuesText { get; }

        /// <summary>
        /// Код создания команды.
        /// </summary>
        protected abstract string CreateCommand(bool isAsync);

        /// <summary>
        /// Колонка поля.
        /// </summary>
        protected abstract Column FieldColumn(SchemaMapperField field);

        /// <summary>
        /// Код параметра команды со значением поля.
        /// </summary>
        protected abstract void WriteFieldParameter(SchemaMapperField field, string valueCode);

        /// <summary>
        /// Код параметра команды.
        /// </summary>
        protected abstract void WriteParameter(string name, string typeName, string dbType, string valueCode);

        /// <summary>
        /// Код чтения записи из reader в объявленную переменную result.
        /// </summary>
        protected abstract void WriteReadResult();

        /// <summary>
        /// Текст запроса изменения, возвращающего колонки изменённой записи.
        /// </summary>
        protected abstract string UpdateText(string setText, string whereText, IEnumerable<string> columns);

        /// <summary>
        /// Тело массового создания записей из data.
        /// </summary>
        protected abstract void WriteBulkInsertBody(bool isAsync, IList<(Column Column, string TypeName, string ValueCode, SchemaMapperField Field, string Name)> columns);

        /// <summary>
        /// Значение поля объекта DTO.
        /// </summary>
        protected abstract string DtoValue(string varNameDto, string fieldName, string fieldValueAccess = null);

        #endregion

        #region Public

        /// <summary>
        /// Записать члены маппера.
        /// </summary>
        public void WriteMembers()
        {
            // A storage with a sequence gets GetNextId and GetNextIds; without one only GetMaxId
            // is emitted, so callers then derive new identities from the current maximum.
            if (SequenceName != null)
            {
                // The sync GetNextId is written before the async one because only the sync pass of
                // BeginMethod declares the CatchExceptionOnGetNextId partial method that both
                // forms call.
                WriteGetNextId(false);
                WriteGetNextIds();
                WriteGetNextId(true);
            }
            else
            {
                WriteGetMaxId();
            }

            // Each method below is emitted sync first, then async, for the same reason: the async
            // form relies on the sync form to declare the shared exception hook.
            foreach (var isAsync in new[] { false, true })
            {
                WriteExistsRaw(isAsync);
                // ExistsRevision needs a revision that works as a version, since it compares the
                // stored revision to the caller's value.
                if (m_schemaMapper.RevisionField?.IsVersion == true)
                {
                    WriteExistsRevision(isAsync);
                }

                WriteGetRaw(isAsync);
                // Update is emitted only when a revision field exists, because the generated SET
                // text always starts by incrementing the revision column.
                if (m_schemaMapper.RevisionField != null)
                {
                    WriteUpdate(isAsync);
                }

                WriteBulkInsert(isAsync);
                WriteNew(isAsync);
                // AllowHard gets Delete and AllowSoft gets Hide; the Available mode gets neither,
                // and visibility there is changed through New and Update.
                if (m_schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowHard)
                {
                    WriteDelete(isAsync, false);
                }

                if (m_schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft)
                {
                    WriteDelete(isAsync, true);
                }

                WriteGetCount(isAsync);
            }

            // Only GetEnumerator has an async form; the Raw, Page and IdentitiesPage iterators are
            // sync only, each with its own hook declared by its sync pass.
            WriteIterator("GetEnumerator", false, false, false, "Получить итератор всех записей выбранных с учётом фильтра.");
            WriteIterator("GetEnumerator", true, false, false, "Получить итератор всех записей выбранных с учётом фильтра.");
            WriteIterator("GetEnumeratorRaw", false, true, false, "Получить итератор всех записей выбранных с учётом фильтра, включая скрытые.");
            WriteIterator("GetEnumeratorPage", false, false, true, "Получить итератор записей выбранных с учётом фильтра для заданной страницы указанного размера.");
            WriteIterator("GetEnumeratorIdentitiesPage", false, false, true, "Получить итератор идентити записей выбранных с учётом фильтра для заданной страницы указанного размера.");
        }

        #endregion

        #region Private: code parts

        /// <summary>
        /// Single long id parameter shared by ExistsRaw, ExistsRevision and GetRaw; the description
        /// text is copied into the generated XML docs.
        /// </summary>
        private static readonly (string type, string name, string description)[] IdentityParameters = { ("long", "id", "Идентити записи.") };

        /// <summary>
        /// Filter parameter of GetCount and the iterators; BeginMethod finds it by its exact type
        /// and name text to add the = null default, so both strings must stay in step with that
        /// replace.
        /// </summary>
        private static readonly (string type, string name, string description) FilterParameter =
            ("IMapperSelectFilter", "selectFilter", "Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.");

        /// <summary>
        /// Литерал текста SQL с подстановкой имени таблицы.
        /// </summary>
        protected string Sql(string text)
        {
            // Breaks the literal at each marker, closing it, concatenating the runtime expression
            // and reopening a verbatim literal; for example a text of SELECT 1 FROM plus the table
            // marker yields a literal ending in " + m_tableName + @"" followed by an empty
            // verbatim tail. Markers that do not occur are left alone, so one call handles every
            // kind of SQL.
            return CodeGeneratorHelpers.AsLiteral(text)
                .Replace(Table, "\" + m_tableName + @\"")
                .Replace(SetText, "\" + setText + @\"")
                .Replace(FilterWhere, "\" + (filter.WhereText ?? @\"1 = 1\") + @\"")
                .Replace(FilterOrder, "\" + (filter.OrderText ?? " + CodeGeneratorHelpers.AsLiteral(m_identity.Sql) + ") + @\"");
        }

        /// <summary>
        /// Вызов метода команды или reader, синхронный или асинхронный.
        /// </summary>
        protected static string Call(bool isAsync, string method, string arguments = "")
        {
            // Sync call with no arguments gives command.ExecuteScalar(); the async form gives
            // await command.ExecuteReaderAsync(CommandBehavior.SingleResult,
            // cancellationToken).ConfigureAwait(false), the token always going last and the comma
            // only added when other arguments exist.
            return isAsync
                ? "await " + method + "Async(" + arguments + (arguments.Length > 0 ? ", " : "") + "cancellationToken).ConfigureAwait(false)"
                : method + "(" + arguments + ")";
        }

        /// <summary>
        /// Условие отбора по идентити, а для скрытия записей - и по видимости.
        /// </summary>
        private string WhereIdentity(bool withHidden)
        {
            // With an identity column Id and parameter @Id, false gives (Id = @Id); true also
            // appends the visibility condition, which is empty unless the mapper hides records.
            return "(" + m_identity.Sql + " = " + m_identity.Parameter + ")" + (withHidden ? HiddenText() : "");
        }

        /// <summary>
        /// Условие видимости записи.
        /// </summary>
        private string HiddenText()
        {
            // Hidden rows are excluded by requiring the availability column to equal
            // @Old_Available, which WriteHiddenParameter always binds to true.
            return m_isHidden ? " AND (" + m_available.Sql + " = @Old_Available)" : "";
        }

        /// <summary>
        /// Must be paired with every SQL text that includes HiddenText, or the generated command
        /// refers to an unbound parameter; both check m_isHidden, so they agree.
        /// </summary>
        private void WriteHiddenParameter()
        {
            if (m_isHidden)
            {
                WriteParameter("@Old_Available", "bool", m_available.DbType, "true");
            }
        }

        /// <summary>
        /// Column list in the order identity, revision if present, each field's column, then
        /// availability when asked for and present; GetRaw asks for it, the iterators do not.
        /// </summary>
        private IEnumerable<string> SelectColumns(bool withAvailable)
        {
            var columns = new List<string> { m_identity.Sql };
            if (m_revision != null)
            {
                columns.Add(m_revision.Sql);
            }

            columns.AddRange(m_schemaMapper.Fields.Select(field => FieldColumn(field).Sql));
            if (withAvailable && m_available != null)
            {
                columns.Add(m_available.Sql);
            }

            return columns;
        }

        /// <summary>
        /// Объявление обработчика исключения, документация и заголовок метода; проверка аргументов и начало тела.
        /// </summary>
        private string BeginMethod(
            string methodName,
            bool isAsync,
            string returnType,
            string description,
            string returns,
            IList<(string type, string name, string description)> parameters,
            bool isIterator = false)
        {
            // Both strings begin with a comma so they can be appended directly after the session
            // parameter, and after session in the hook call; an empty parameter list yields empty
            // strings.
            var parametersText = string.Concat(parameters.Select(item => ", " + item.type + " " + item.name));
            var namesText = string.Concat(parameters.Select(item => ", " + item.name));
            // The exception hook is declared only in the sync pass; the async method with the same
            // name reuses it, since the hook name has no Async suffix.
            if (!isAsync)
            {
                m_codeText
                    .SummarySimple("Обработка исключения мапппера в методе <see cref=\"" + methodName + "\"/>.")
                    .Line("/// <param name=\"session\">Сессия БД.</param>", true)
                    .Line("/// <param name=\"exception\">Исключение мапппера.</param>", true);
                foreach (var parameter in parameters)
                {
                    m_codeText.Line("/// <param name=\"" + parameter.name + "\">" + parameter.description + "</param>", true);
                }

                m_codeText
                    .Line("partial void CatchExceptionOn" + methodName + "(IMappersSession session, Exception exception" + parametersText + ");", true)
                    .Line();
            }

            m_codeText
                .SummarySimple(description)
                .Line("/// <param name=\"session\">Сессия БД.</param>", true);
            foreach (var parameter in parameters)
            {
                m_codeText.Line("/// <param name=\"" + parameter.name + "\">" + parameter.description + "</param>", true);
            }

            if (isAsync)
            {
                m_codeText.Line("/// <param name=\"cancellationToken\">Токен отмены.</param>", true);
            }

            if (returns != null)
            {
                m_codeText.Line("/// <returns>" + returns + "</returns>", true);
            }

            // The signature adds the Async suffix and async modifier, defaults the filter to null
            // and, for async methods, appends a default cancellation token, marked with
            // EnumeratorCancellation for iterators so WithCancellation reaches it.
            m_codeText
                .Line("[SuppressMessage(\"ReSharper\", \"RedundantCast\")]")
                .Line("public virtual " + (isAsync ? "async " : "") + returnType + " " + methodName + (isAsync ? "Async" : "") + "(IMappersSession session" +
                      parametersText.Replace(FilterParameter.type + " " + FilterParameter.name, FilterParameter.type + " " + FilterParameter.name + " = null") +
                      (isAsync ? ", " + (isIterator ? "[EnumeratorCancellation] " : "") + "CancellationToken cancellationToken = default" : "") + ")")
                .BeginMethod()
                .AssertArgementNotNull("session");
            // Only a parameter named data gets a null check here; other arguments rely on the
            // checkArguments callback or the page checks in WriteIterator.
            foreach (var parameter in parameters.Where(item => item.name == "data"))
            {
                m_codeText.AssertArgementNotNull(parameter.name);
            }

            // Returns the hook call as text, passing session, exception and each argument in
            // declaration order; the caller writes it inside the generated exception handler.
            return "CatchExceptionOn" + methodName + "(session, exception" + namesText + ");";
        }

        /// <summary>
        /// Метод с одной командой: критическая секция, сессия, команда; тело пишет содержимое using команды.
        /// </summary>
        private void WriteCommandMethod(
            string methodName,
            bool isAsync,
            string returnType,
            string description,
            string returns,
            IList<(string type, string name, string description)> parameters,
            Action body,
            Action checkArguments = null,
            bool withCommand = true)
        {
            // Steps run in a fixed order: signature and standard checks, extra argument checks,
            // method body start, the session cast, then the command scope and the caller's body.
            var catchLine = BeginMethod(methodName, isAsync, returnType, description, returns, parameters);
            checkArguments?.Invoke();
            m_codeText
                .BeginMethodBody()
                .Line("var typedSession = (" + SessionType + ")session;")
                .Line();
            // BulkInsert passes false, so its body gets no command from here and must create
            // whatever it needs itself.
            if (withCommand)
            {
                m_codeText.Line("// ReSharper disable once ConvertToUsingDeclaration");
                if (isAsync)
                {
                    // The async form declares the command first and then uses await using on its
                    // ConfigureAwait wrapper, since the configured wrapper cannot itself be
                    // declared in the using statement and still be used as a command.
                    m_codeText
                        .Line("var command = " + CreateCommand(true) + ";")
                        .Line("await using (command.ConfigureAwait(false))");
                }
                else
                {
                    m_codeText.Line("using (var command = " + CreateCommand(false) + ")");
                }

                m_codeText
                    .BeginScope()
                    .Line("command.CommandType = CommandType.Text;");
            }

            // The body writes the contents of the command scope; it must close every scope it
            // opens, because the scope opened above is closed right after it.
            body();
            if (withCommand)
            {
                m_codeText.EndScope();
            }

            if (isAsync)
            {
                // The catch line is written through a callback so the end-of-body helper can place
                // the hook call inside the handler it emits for the session.
                m_codeText.EndMethodBodyAsync(() => m_codeText.Line(catchLine), "session");
            }
            else
            {
                m_codeText.EndMethodBody(() => m_codeText.Line(catchLine), "session");
            }

            m_codeText.EndMethod();
        }

        /// <summary>
        /// Открыть reader одной записи.
        /// </summary>
        private void OpenReader(bool isAsync)
        {
            // Writes only the using header; the caller must follow with BeginScope and close that
            // scope itself.
            if (isAsync)
            {
                m_codeText
                    .Line("var reader = " + Call(true, "command.ExecuteReader", "CommandBehavior.SingleResult") + ";")
                    .Line("await using (reader.ConfigureAwait(false))");
            }
            else
            {
                m_codeText.Line("using (var reader = command.ExecuteReader(CommandBehavior.SingleResult))");
            }
        }

        /// <summary>
        /// Emitted after the not-found check in Delete and Hide, so cached entries are removed only
        /// when a row was actually affected.
        /// </summary>
        private void WriteCacheRemove()
        {
            if (m_schemaMapper.IsCached)
            {
                m_codeText
                    .Line("Remove(data.Id);")
                    .Line("RemoveActualState(typedSession, data.Id);");
            }
        }

        /// <summary>
        /// Reads the availability flag by column name rather than position, and assigns it to the
        /// DTO field named after the mapper's availability field.
        /// </summary>
        private void WriteReadAvailable()
        {
            m_codeText.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(m_schemaMapper.AvailableField.Name) + " = reader.GetBoolean(reader.GetOrdinal(" + CodeGeneratorHelpers.AsLiteral(m_available.Name) + "));");
        }

        /// <summary>
        /// One exception covers both a missing row and a revision or visibility mismatch, since the
        /// generated SQL cannot tell them apart.
        /// </summary>
        private void WriteNotFound()
        {
            m_codeText.Line("throw new DBConcurrencyException($\"Запись '{data.Id}' маппера '" + m_schemaMapper.Name + "' не найдена или изменена.\");");
        }

        #endregion

        #region Private: members

        /// <summary>
        /// The scalar from the sequence is cast straight to long; the generated code expects the
        /// storage to return an Int64 value.
        /// </summary>
        private void WriteGetNextId(bool isAsync)
        {
            WriteCommandMethod("GetNextId", isAsync, isAsync ? "ValueTask<long>" : "long",
                "Получение следующего значения идентити из последовательности \"" + SequenceName + "\".", "Возвращает следующего значение идентити.",
                Array.Empty<(string, string, string)>(),
                () => m_codeText
                    .Line("command.CommandText = " + Sql("SELECT " + NextValueText) + ";", true)
                    .Line()
                    .Line("return ((long)" + Call(isAsync, "command.ExecuteScalar") + ");"));
        }

        /// <summary>
        /// Sync only; the cancellation token is listed as an ordinary parameter so it appears in
        /// the signature and docs and can be checked between rows.
        /// </summary>
        private void WriteGetNextIds()
        {
            WriteCommandMethod("GetNextIds", false, "IList<long>",
                "Получение следующих значений идентити из последовательности \"" + SequenceName + "\".", "Возвращает коллекцию следующих значений идентити.",
                new[] { ("int", "count", "Количество следующийх значений идентити из последовательности."), ("CancellationToken", "cancellationToken", "Токен отмены.") },
                () =>
                {
                    // The sequence query is expected to return @Count rows, each with the next
                    // identity in column zero.
                    m_codeText.Line("command.CommandText = " + Sql(NextValuesText) + ";", true);
                    WriteParameter("@Count", "int", Int32DbType, "count");
                    m_codeText
                        .Line()
                        .Line("var result = new List<long>(count);");
                    OpenReader(false);
                    m_codeText
                        .BeginScope()
                        .Line("while (reader.Read())")
                        .BeginScope()
                        .Line("cancellationToken.ThrowIfCancellationRequested();")
                        .Line("result.Add(reader.GetInt64(0));")
                        .EndScope()
                        .EndScope()
                        .Line()
                        .Line("return (result);");
                },
                () => m_codeText.AssertArgumentNotOutOfRange("count", "count < 1"));
        }

        /// <summary>
        /// MAX over an empty table gives SQL NULL, which arrives as DBNull, and a null scalar is
        /// also mapped to a null result, so callers can tell no rows from identity 0.
        /// </summary>
        private void WriteGetMaxId()
        {
            WriteCommandMethod("GetMaxId", false, "long?", "Получение максимального значение существующего идентити.",
                "Возвращает максимальное значение идентити или <see langword=\"null\" /> если нет ни одной записи.",
                Array.Empty<(string, string, string)>(),
                () => m_codeText
                    .Line("command.CommandText = " + Sql("SELECT MAX(" + m_identity.Sql + ") FROM " + Table) + ";", true)
                    .Line()
                    .Line("var temp = command.ExecuteScalar();")
                    .Line("return ((temp == null) || (temp is DBNull) ? (long?)null : (long)temp);"));
        }

        /// <summary>
        /// Existence is checked with SELECT 1 and no visibility condition; ExecuteScalar yields
        /// null when no row matches, which becomes false.
        /// </summary>
        private void WriteExistsRaw(bool isAsync)
        {
            WriteCommandMethod("ExistsRaw", isAsync, isAsync ? "ValueTask<bool>" : "bool",
                "Проверка существования записи с указаным идентити, включая скрытые записи.",
                "Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" />.",
                IdentityParameters,
                () =>
                {
                    m_codeText.Line("command.CommandText = " + Sql("SELECT 1 FROM " + Table + " WHERE " + WhereIdentity(false)) + ";", true);
                    WriteParameter(m_identity.Parameter, "long", m_identity.DbType, "id");
                    m_codeText
                        .Line()
                        .Line("return (" + Call(isAsync, "command.ExecuteScalar") + " != null);");
                });
        }

        /// <summary>
        /// The where clause requires id, revision and, for hidden modes, visibility to match, so a
        /// hidden record reports false even when its revision matches.
        /// </summary>
        private void WriteExistsRevision(bool isAsync)
        {
            WriteCommandMethod("ExistsRevision", isAsync, isAsync ? "ValueTask<bool>" : "bool",
                "Проверка существования записи с указаным идентити и указаной версией данных." + (m_isHidden ? Environment.NewLine + "ВАЖНО : Проверка не учитывает скрытые записи." : ""),
                "Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" />.",
                new[] { IdentityParameters[0], ("long", "revision", "Ожидаемая версия данных записи.") },
                () =>
                {
                    m_codeText.Line("command.CommandText = " + Sql("SELECT 1 FROM " + Table + " WHERE (" + m_revision.Sql + " = " + m_revision.Parameter + ") AND " + WhereIdentity(true)) + ";", true);
                    WriteParameter(m_identity.Parameter, "long", m_identity.DbType, "id");
                    WriteParameter(m_revision.Parameter, "long", m_revision.DbType, "revision");
                    WriteHiddenParameter();
                    m_codeText
                        .Line()
                        .Line("return (" + Call(isAsync, "command.ExecuteScalar") + " != null);");
                });
        }

        /// <summary>
        /// Reads by identity only, so hidden records are returned too; the availability column is
        /// selected and copied to the result so callers can see the record's state.
        /// </summary>
        private void WriteGetRaw(bool isAsync)
        {
            WriteCommandMethod("GetRaw", isAsync, isAsync ? "ValueTask<" + m_actualTypeName + ">" : m_actualTypeName,
                "Получить запись с указаным идентити, включая скрытые записи, без кеша.",
                "Возвращает значение если запись существует иначе возвращает <see langword=\"null\" />.",
                IdentityParameters,
                () =>
                {
                    m_codeText.Line("command.CommandText = " + Sql("SELECT " + string.Join(", ", SelectColumns(true)) + " FROM " + Table + " WHERE " + WhereIdentity(false)) + ";", true);
                    WriteParameter(m_identity.Parameter, "long", m_identity.DbType, "id");
                    m_codeText.Line();
                    // OpenReader is followed by a scope for the using; on no row the method falls
                    // through to return null.
                    OpenReader(isAsync);
                    m_codeText
                        .BeginScope()
                        .Line("if (" + Call(isAsync, "reader.Read") + ")")
                        .BeginScope()
                        .Line(m_actualTypeName + " result;");
                    WriteReadResult();
                    if (m_available != null)
                    {
                        WriteReadAvailable();
                    }

                    m_codeText
                        .Line("return (result);")
                        .EndScope()
                        .EndScope()
                        .Line()
                        .Line("return (null);");
                });
        }

        /// <summary>
        /// The revision field is non-null here, since WriteMembers emits Update only when it
        /// exists.
        /// </summary>
        private void WriteUpdate(bool isAsync)
        {
            var isVersion = m_schemaMapper.RevisionField.IsVersion;
            var isAvailableMode = m_schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available;
            WriteCommandMethod("Update", isAsync, isAsync ? "ValueTask<IMapperDto>" : m_actualTypeName,
                "Обновить запись." + (m_isHidden ? Environment.NewLine + "ВАЖНО : Обновление не учитывает скрытые записи." : ""),
                "Возвращает актуальное состояние записи.",
                new[] { (CodeGeneratorHelpers.GetMapperChangedDtoTypeName(m_schemaMapper.Name), "data", "Измененная запись.") },
                () =>
                {
                    // The generated SET list always starts by incrementing the revision, so each
                    // update bumps it even when no other column changes; later columns are
                    // appended with a leading comma.
                    m_codeText.Line("var setText = new StringBuilder(" + CodeGeneratorHelpers.AsLiteral(m_revision.Sql + " = " + m_revision.Sql + " + 1") + ");");
                    var updated = new List<(string Sql, string Parameter, Action<string> Write, string Name)>();
                    // In Available mode the availability flag is updatable through the changed
                    // DTO; in other modes visibility is not changed by Update.
                    if (isAvailableMode)
                    {
                        updated.Add((m_available.Sql, m_available.Parameter, value => WriteParameter(m_available.Parameter, "bool", m_available.DbType, value), m_schemaMapper.AvailableField.Name));
                    }

                    // Only Default fields go into the SET list; NeverUpdate and Key fields are
                    // skipped.
                    foreach (var field in m_schemaMapper.Fields.Where(item => item.UpdateMode == SchemaMapperFieldUpdateMode.Default))
                    {
                        var column = FieldColumn(field);
                        updated.Add((column.Sql, column.Parameter, value => WriteFieldParameter(field, value), field.Name));
                    }

                    // In version mode each column is added and its parameter bound only when the
                    // DTO reports it changed; for example, with fields A and B and only A changed,
                    // setText becomes the revision increment followed by , A = @A.
                    foreach (var (sql, parameter, write, name) in updated)
                    {
                        if (isVersion)
                        {
                            m_codeText.Line("if (" + DtoValue("data", name, "IsChanged") + ")").BeginScope();
                        }

                        m_codeText.Line("setText.Append(" + CodeGeneratorHelpers.AsLiteral(", " + sql + " = " + parameter) + ");");
                        write(isVersion ? DtoValue("data", name, "Value") : DtoValue("data", name));
                        if (isVersion)
                        {
                            m_codeText.EndScope();
                        }
                    }

                    // The row must be visible in hidden modes, and in version mode its revision
                    // must still equal data.Revision; otherwise no row comes back and the
                    // generated code throws.
                    var whereText = WhereIdentity(true) + (isVersion ? " AND (" + m_revision.Sql + " = " + m_revision.Parameter + ")" : "");
                    // The set text is passed as the SetText marker, so UpdateText builds the
                    // statement around it and Sql splices in the runtime StringBuilder; the
                    // returned columns include availability only in Available mode.
                    m_codeText.Line("command.CommandText = " + Sql(UpdateText(SetText, whereText, SelectColumns(isAvailableMode))) + ";", true);
                    WriteParameter(m_identity.Parameter, "long", m_identity.DbType, "data.Id");
                    if (isVersion)
                    {
                        WriteParameter(m_revision.Parameter, "long", m_revision.DbType, "data.Revision");
                    }

                    WriteHiddenParameter();
                    m_codeText.Line();
                    // The update statement returns the changed row; a missing row means no match,
                    // which ends in the concurrency exception.
                    OpenReader(isAsync);
                    m_codeText
                        .BeginScope()
                        .Line("if (!" + Call(isAsync, "reader.Read") + ")")
                        .BeginScope();
                    WriteNotFound();
                    m_codeText
                        .EndScope()
                        .Line()
                        .Line(m_actualTypeName + " result;");
                    WriteReadResult();
                    if (isAvailableMode)
                    {
                        WriteReadAvailable();
                    }

                    if (m_schemaMapper.IsCached)
                    {
                        m_codeText.Line("AddActualState(typedSession, result);");
                    }

                    // The async method returns ValueTask<IMapperDto>, so the concrete result is
                    // cast to that interface there.
                    m_codeText
                        .Line("return (" + (isAsync ? "(IMapperDto)" : "") + "result);")
                        .EndScope();
                });
        }

        /// <summary>
        /// Колонки новой записи и значения для них из объекта <paramref name="varNameDto"/>.
        /// </summary>
        private List<(Column Column, string TypeName, string ValueCode, SchemaMapperField Field, string Name)> GetNewColumns(string varNameDto)
        {
            // Element 0 is always the identity, taken from the DTO's Id; revision and availability
            // follow when present, then the fields, and a null Field marks a column bound by
            // WriteParameter.
            var columns = new List<(Column Column, string TypeName, string ValueCode, SchemaMapperField Field, string Name)> { (m_identity, "long", varNameDto + ".Id", null, "Id") };
            if (m_revision != null)
            {
                // New records always start with revision 1.
                columns.Add((m_revision, "long", "1L", null, "Revision"));
            }

            if (m_available != null)
            {
                var name = m_schemaMapper.AvailableField.Name;
                // In Available mode the caller sets visibility on creation; otherwise new records
                // are visible.
                columns.Add((m_available, "bool", m_schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available ? DtoValue(varNameDto, name) : "true", null, name));
            }

            // Fields marked NotUseNew are left out of the insert, so their columns get whatever
            // the storage supplies.
            columns.AddRange(m_schemaMapper.Fields.Where(field => !field.NotUseNew)
                .Select(field => (FieldColumn(field), CodeGeneratorHelpers.GetTypeName(field.Type), DtoValue(varNameDto, field.Name), field, field.Name)));
            return columns;
        }

        /// <summary>
        /// No command is created here; the derived writer's body receives the new-record columns
        /// built against the loop variable item of data.
        /// </summary>
        private void WriteBulkInsert(bool isAsync)
        {
            WriteCommandMethod("BulkInsert", isAsync, isAsync ? "ValueTask" : "void", "Массовое создание записей.", null,
                new[] { ("IEnumerable<" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(m_schemaMapper.Name) + ">", "data", "Записи.") },
                () => WriteBulkInsertBody(isAsync, GetNewColumns("item")),
                withCommand: false);
        }

        private void WriteNew(bool isAsync)
        {
            WriteCommandMethod("New", isAsync, isAsync ? "ValueTask<IMapperDto>" : m_actualTypeName, "Создать запись.", "Возвращает актуальное состояние записи.",
                new[] { (CodeGeneratorHelpers.GetMapperNewDtoTypeName(m_schemaMapper.Name), "data", "Новая запись.") },
                () =>
                {
                    // Column names and parameter names are joined from the same list, so their
                    // order matches in the INSERT text.
                    var columns = GetNewColumns("data");
                    m_codeText.Line("command.CommandText = " + Sql("INSERT INTO " + Table + " (" + string.Join(", ", columns.Select(item => item.Column.Sql)) +
                                                                   ") VALUES (" + string.Join(", ", columns.Select(item => item.Column.Parameter)) + ")") + ";", true);
                    foreach (var (column, typeName, valueCode, field, _) in columns)
                    {
                        if (field != null)
                        {
                            WriteFieldParameter(field, valueCode);
                        }
                        else
                        {
                            WriteParameter(column.Parameter, typeName, column.DbType, valueCode);
                        }
                    }

                    // The affected row count is not checked, and the result is built from the same
                    // value expressions that were bound, not read back from the storage.
                    m_codeText
                        .Line()
                        .Line(Call(isAsync, "command.ExecuteNonQuery") + ";")
                        .Line()
                        .PragmaWarningDisableBegin("IDE0017", "Simplify object initialization")
                        .Line("var result = new " + m_actualTypeName + "();")
                        .PragmaWarningDisableEnd("IDE0017", "Simplify object initialization");
                    // Each result field is set from its value code, so the returned state has
                    // revision 1 and the availability value that was inserted.
                    foreach (var (_, _, valueCode, _, name) in columns)
                    {
                        m_codeText.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(name) + " = " + valueCode + ";");
                    }

                    if (m_schemaMapper.IsCached)
                    {
                        m_codeText.Line("AddActualState(typedSession, result);");
                    }

                    m_codeText.Line("return (" + (isAsync ? "(IMapperDto)" : "") + "result);");
                });
        }

        /// <summary>
        /// Hide applies the visibility condition to its where clause, so hiding an already hidden
        /// record affects no rows and throws; Delete matches by identity and, in version mode,
        /// revision only.
        /// </summary>
        private void WriteDelete(bool isAsync, bool isHide)
        {
            var isVersion = m_schemaMapper.RevisionField?.IsVersion == true;
            WriteCommandMethod(isHide ? "Hide" : "Delete", isAsync, isAsync ? "ValueTask" : "void", isHide ? "Сокрытие записи." : "Удаление записи.", null,
                new[] { (CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(m_schemaMapper.Name), "data", isHide ? "Данные достаточные для сокрытия записи." : "Данные достаточные для удаления записи.") },
                () =>
                {
                    var whereText = WhereIdentity(isHide) + (isVersion ? " AND (" + m_revision.Sql + " = " + m_revision.Parameter + ")" : "");
                    if (isHide)
                    {
                        // Sets availability to false, bumps the revision when it exists and writes
                        // every UseHide field from the DTO; the new value uses the availability
                        // parameter, not @Old_Available, so the two never clash.
                        var setText = m_available.Sql + " = " + m_available.Parameter +
                                      (m_revision != null ? ", " + m_revision.Sql + " = " + m_revision.Sql + " + 1" : "") +
                                      string.Concat(m_schemaMapper.Fields.Where(field => field.UseHide).Select(field => ", " + FieldColumn(field).Sql + " = " + FieldColumn(field).Parameter));
                        m_codeText.Line("command.CommandText = " + Sql("UPDATE " + Table + " SET " + setText + " WHERE " + whereText) + ";", true);
                        WriteParameter(m_available.Parameter, "bool", m_available.DbType, "false");
                        foreach (var field in m_schemaMapper.Fields.Where(item => item.UseHide))
                        {
                            WriteFieldParameter(field, DtoValue("data", field.Name));
                        }

                        WriteHiddenParameter();
                    }
                    else
                    {
                        m_codeText.Line("command.CommandText = " + Sql("DELETE FROM " + Table + " WHERE " + whereText) + ";", true);
                    }

                    // Identity and revision parameters are bound after the statement-specific
                    // ones; the revision is bound only in version mode, matching the where clause.
                    WriteParameter(m_identity.Parameter, "long", m_identity.DbType, "data.Id");
                    if (isVersion)
                    {
                        WriteParameter(m_revision.Parameter, "long", m_revision.DbType, "data.Revision");
                    }

                    // ExecuteNonQuery returning 0 means the record is gone, hidden or changed, and
                    // the generated code throws before touching the cache.
                    m_codeText
                        .Line()
                        .Line("if (" + Call(isAsync, "command.ExecuteNonQuery") + " == 0)")
                        .BeginScope();
                    WriteNotFound();
                    m_codeText.EndScope();
                    WriteCacheRemove();
                });
        }

        /// <summary>
        /// Builds the runtime filter from the select-filter factory for this mapper's well-known
        /// key and binds its parameters to the command; any SQL that uses the filter markers must
        /// come after it.
        /// </summary>
        private void WriteFilter()
        {
            m_codeText
                .Line("var filter = m_selectFilterFactory.Create(WellknownMappers." + CodeGeneratorHelpers.GetPublicFieldName(m_schemaMapper.Name) + ", selectFilter);")
                .Line("filter.AddParameters(command);");
        }

        private void WriteGetCount(bool isAsync)
        {
            WriteCommandMethod("GetCount", isAsync, isAsync ? "ValueTask<long>" : "long",
                "Получить количество записей удовлетворяющих фильтру выборки." + (m_isHidden ? Environment.NewLine + "ВАЖНО : Выбор не учитывает скрытые записи." : ""),
                "Возвращает количество записей удовлетворяющих фильтру выборки.",
                new[] { FilterParameter },
                () =>
                {
                    WriteFilter();
                    // With no filter condition the text reads WHERE (1 = 1), and hidden modes
                    // append the visibility check, so hidden records are never counted.
                    m_codeText.Line("command.CommandText = " + Sql("SELECT " + CountText + " FROM " + Table + " WHERE (" + FilterWhere + ")" + HiddenText()) + ";", true);
                    WriteHiddenParameter();
                    m_codeText
                        .Line()
                        .Line("return ((long)" + Call(isAsync, "command.ExecuteScalar") + ");");
                });
        }

        /// <summary>
        /// Итератор записей (или идентити) по фильтру выборки.
        /// </summary>
        private void WriteIterator(string methodName, bool isAsync, bool isRaw, bool isPage, string description)
        {
            // The identities iterator is chosen by method name and yields only the identity column
            // as long instead of full records.
            var isIdentities = methodName == "GetEnumeratorIdentitiesPage";
            var itemType = isIdentities ? "long" : m_actualTypeName;
            var parameters = new List<(string type, string name, string description)>();
            if (isPage)
            {
                parameters.Add(("int", "pageIndex", "Индекс выбираемой страницы. Первая страница имеет индекс 1."));
                // The maximum page size is formatted with the invariant culture so the docs and
                // the range check read the same whatever the generator's locale.
                parameters.Add(("int", "pageSize", "Размер страницы. Минимальный размер страницы 1. Максимальный размер страницы " + m_schemaMapper.MaxPageSize.ToString(CultureInfo.InvariantCulture) + "."));
            }

            parameters.Add(FilterParameter);
            // Raw iterators skip the visibility condition and so include hidden records.
            var hidden = !isRaw && m_isHidden;
            var catchLine = BeginMethod(methodName, isAsync, (isAsync ? "IAsyncEnumerable<" : "IEnumerable<") + itemType + ">",
                description + (hidden ? Environment.NewLine + "ВАЖНО : Выбор не учитывает скрытые записи." : ""), "Возвращает итератор всех выбраных записей.", parameters, true);
            if (isPage)
            {
                m_codeText
                    .AssertArgumentNotOutOfRange("pageIndex", "pageIndex < 1")
                    .AssertArgumentNotOutOfRange("pageSize", "(pageSize < 1) || (pageSize > " + m_schemaMapper.MaxPageSize.ToString(CultureInfo.InvariantCulture) + ")");
            }

            // The same hook call is used for both critical sections: the one around executing the
            // query and the one around each read.
            Action catchAction = () => m_codeText.Line(catchLine);
            var columns = isIdentities ? new[] { m_identity.Sql } : SelectColumns(false);
            // Command and reader are held in variables with a try and finally rather than using
            // blocks, so they stay open across yield return and are released when enumeration ends
            // or stops early.
            m_codeText
                .Line()
                .Line("var typedSession = (" + SessionType + ")session;")
                .Line(CommandType + " command = null;")
                .Line(ReaderType + " reader = null;")
                .Line("try")
                .BeginScope()
                .BeginCriticalSection()
                .Line("command = " + CreateCommand(isAsync) + ";")
                .Line("command.CommandType = CommandType.Text;");
            WriteFilter();
            m_codeText.Line("command.CommandText = " + Sql("SELECT " + string.Join(", ", columns) + " FROM " + Table + " WHERE (" + FilterWhere + ")" + (hidden ? HiddenText() : "") +
                                                           " ORDER BY " + FilterOrder + (isPage ? PageText : "")) + ";", true);
            if (hidden)
            {
                WriteHiddenParameter();
            }

            if (isPage)
            {
                // The offset is counted from page 1; for example page 3 of size 20 skips 40 rows,
                // and the order from the filter or the identity keeps pages stable.
                WriteParameter("@Offset", "int", Int32DbType, "(pageIndex - 1) * pageSize");
                WriteParameter("@PageSize", "int", Int32DbType, "pageSize");
            }

            m_codeText
                .Line("reader = " + Call(isAsync, "command.ExecuteReader", "CommandBehavior.SingleResult") + ";")
                .EndCriticalSection(catchAction, "session")
                .Line()
                .Line("while (true)")
                .BeginScope()
                .Line(itemType + " result;")
                .BeginCriticalSection()
                .Line("if (!" + Call(isAsync, "reader.Read") + ")")
                .BeginScope()
                .Line("break;")
                .EndScope();
            if (isIdentities)
            {
                m_codeText.Line("result = reader.GetInt64(0);");
            }
            else
            {
                WriteReadResult();
            }

            m_codeText.EndCriticalSection(catchAction, "session");
            // Enumerated records update the cached actual state only for full, non-raw records
            // when caching and UpdateCacheOnEnumerator are both set.
            if (!isIdentities && !isRaw && m_schemaMapper.IsCached && m_schemaMapper.UpdateCacheOnEnumerator)
            {
                m_codeText.Line("AddActualState(typedSession, result);");
            }

            m_codeText
                .Line("yield return (result);")
                .EndScope()
                .EndScope()
                .Line("finally")
                .BeginScope();
            // The reader is disposed before the command; either may still be null when an
            // exception came before it was assigned.
            if (isAsync)
            {
                m_codeText
                    .Line("if (reader != null)")
                    .BeginScope()
                    .Line("await reader.DisposeAsync().ConfigureAwait(false);")
                    .EndScope()
                    .Line("if (command != null)")
                    .BeginScope()
                    .Line("await command.DisposeAsync().ConfigureAwait(false);")
                    .EndScope();
            }
            else
            {
                m_codeText
                    .Line("reader?.Dispose();")
                    .Line("command?.Dispose();");
            }

            m_codeText
                .EndScope()
                .EndMethod();
        }

        #endregion
    }
}
