using System;
using System.Globalization;
using System.Linq;
using System.Text;
using JetBrains.Annotations;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schem;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    public partial class PostgreSqlMappersImplementsCodeGenerator
    {
        /// <summary>
        /// Получить текстовое представление значения.
        /// </summary>
        /// <param name="varNameDto">Наименование переменной DTO.</param>
        /// <param name="filedName">Имя поля.</param>
        /// <param name="filedValueAccess">Вложенное поле.</param>
        /// <returns>Возвращает текстовое представление значения.</returns>
        private static string GetDtoValueText(string varNameDto, string filedName, string filedValueAccess = null)
        {
            filedValueAccess = filedValueAccess != null ? ("." + filedValueAccess) : "";
            return varNameDto + "." + CodeGeneratorHelpers.GetPublicFieldName(filedName) + filedValueAccess;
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
            var point = new FieldNamesPoint(schemaMapperField);
            var storage = (SchemaMapperFieldStoragePostgreSql)schemaMapperField.Storage;
            var sqlParamName = point.SqlParamName;
            var sizeValue = "";
            if (!ignoreDbSize)
            {
                sizeValue = (storage.Size.HasValue) ? (", " + storage.Size.Value.ToString(CultureInfo.InvariantCulture)) : "";
            }
            if (storage.IsNull)
            {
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
            var methodParametersText = "";
            var methodParametersNamesText = "";
            foreach (var methodParameter in methodParameters)
            {
                methodParametersText += ", " + methodParameter.methodParameterType + " " + methodParameter.methodParameterName;
                methodParametersNamesText += ", " + methodParameter.methodParameterName;
            }

            mct.SummarySimple("Обработка исключения мапппера в методе <see cref=\"" + methodName + "\"/>.");
            mct.Line("/// <param name=\"session\">Сессия БД.</param>");
            mct.Line("/// <param name=\"exception\">Исключение мапппера.</param>");
            foreach (var methodParameter in methodParameters)
            {
                mct.Line("/// <param name=\"" + methodParameter.methodParameterName + "\">" + methodParameter.methodParameterDescription + "</param>");
            }

            mct.Line("partial void CatchExceptionOn" + methodName + "(IMappersSession session, Exception exception" + methodParametersText + ");");
            mct.Line();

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
                mct.AssertArgementNotNull("session");
                mct.Line().BeginCriticalSection();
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
                    if (schemaMapper.IsPrepared)
                    {
                        mct.Line("command.Prepare();");
                        mct.Line();
                    }
                    mct.Line("using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult)) ");
                    using (mct.OpenScope())
                    {
                        mct.Line("var result = reader.Read();");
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
                availableParameterName = "@Old_" + pointAvailable.PublicFieldName;
                sqlText.AppendLine("");
                sqlText.Append("AND (" + pointAvailable.ColumnName + " = " + availableParameterName + ")");
            }

            var commandText = CodeGeneratorHelpers.AsLiteral(sqlText.ToString());
            commandText = commandText.Replace(PlaceHolder, codeTextTableNameAsInnerText);
            mct.Line("command.CommandText = " + commandText + ";", true);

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
                    mct.Line("return ((IMapperDto)null);");
                }
                mct.EndCriticalSectionAsync(() => mct.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");"), "session");
            }
            mct.Line();
        }
    }
}
