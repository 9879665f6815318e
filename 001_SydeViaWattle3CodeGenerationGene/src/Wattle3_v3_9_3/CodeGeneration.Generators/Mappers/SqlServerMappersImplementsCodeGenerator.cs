using System;
using System.Collections.Generic;
using System.Text;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schem;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
	public partial class SqlServerMappersImplementsCodeGenerator
	{
        #region Private

        private string GetDtoValueText(string varNameDto, string filedName, string filedValueAccess = null)
        {
            filedValueAccess = filedValueAccess != null ? "." + filedValueAccess : "";
            var result = varNameDto + "." + CodeGeneratorHelpers.GetPublicFieldName(filedName) + filedValueAccess;
            return result;
        }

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
                    if (j > 0)
                    {
                        sqlText.AppendLine();
                        sqlText.Append("AND ");
                    }
                    var methodParameter = methodParameters[j];
                    var fieldStorage = (SchemaMapperFieldStorageSqlServer) methodParameter.field.Storage;

                    // Текст условия.
                    var filedDbColumnName = SchemaMapperBuilder.BuildDbColumnName(methodParameter.field.Name, fieldStorage.Name);
                    var placeholder = CodeGeneratorHelpers.GetDbColumnName(filedDbColumnName);
                    var parameterName = "@" + CodeGeneratorHelpers.AsPublicFieldName(filedDbColumnName);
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
                        sqlText.Append("(" + placeholder + " = " + parameterName + ")");
                    }
                }
            }

            // Видимость.
            string parameterNameAvailable = null;
            if (isHideDeleteMode)
            {
                parameterNameAvailable = "@Old_" + CodeGeneratorHelpers.AsPublicFieldName(columnNameAvailable);
                sqlText.AppendLine();
                sqlText.Append("AND (" + dbColumnNameAvailable + " = " + parameterNameAvailable + ")");
            }

            // Текст запроса.
            var sqlTextAsLiteral =  CodeGeneratorHelpers.AsLiteral(sqlText.ToString());
            sqlTextAsLiteral = sqlTextAsLiteral.Replace(PlaceHolder, codeTextTableNameAsInnerText);
            codeText.Line("command.CommandText = " + sqlTextAsLiteral + ";", true);

            // Параметры.
            if (methodParameterNameIdentity != null)
            {
                codeText.Line("command.Parameters.Add(\"" + 
                    parameterNameIdentity + 
                    "\", " + 
                    CodeGeneratorHelpers.AsLiteral(fieldStorageIdentity.Type) +
                    ").Value = " + 
                    methodParameterNameIdentity + ";", false);
            }
            else
            {
                foreach (var methodParameter in methodParameters)
                {
                    codeText.Line("", false);
                    WriteCommandParameter(codeText, methodParameter.field, methodParameter.ParameterName, methodParameter.isParameterOrNeedCompare);
                }
            }
            if (isHideDeleteMode)
            {
                codeText.Line(
                    "command.Parameters.Add(\"" +
                    parameterNameAvailable +
                    "\", " +
                    CodeGeneratorHelpers.AsLiteral(fieldStorageAvailable.Type) +
                    ").Value = true;", false);
            }
        }
        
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
            methodParameterList.Add("CancellationToken cancellationToken = default");
            
            // Документация метода.
            codeText.Line(
                "/// <summary>" + "\r\n" + 
                "/// " + methodDescription);
                
            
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
                    var filedDbColumnName = SchemaMapperBuilder.BuildDbColumnName(field.Name, fieldStorage.Name);
                    var placeholder = CodeGeneratorHelpers.GetDbColumnName(filedDbColumnName);
                    sqlText.AppendLine(",");
                    sqlText.Append(placeholder);
                }
                sqlText.AppendLine("");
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
                if (schemaMapper.RevisionField != null)
                {
                    codeText.Line("var " + indexNameRevision + " = reader.GetOrdinal(\"" + columnNameRevision + "\");");
                }
                
                foreach (var field in schemaMapper.Fields)
                {
                    var fieldStorage = (SchemaMapperFieldStorageSqlServer) field.Storage;
                    var filedDbColumnName = SchemaMapperBuilder.BuildDbColumnName(field.Name, fieldStorage.Name);
                    codeText.Line("var index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = reader.GetOrdinal(\"" + filedDbColumnName + "\");");
                }
                
                codeText.Line()
                    .PragmaWarningDisableBegin("IDE0017", "Simplify object initialization")
                    .Line("var result = new " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "();")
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
                    codeText.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.RevisionField.Name) + " = " +
                        CodeGeneratorHelpers.GetValueFromSqlDataReader("reader", fieldStorageRevision.Type, indexNameRevision, schemaMapper.RevisionField.Type) + ";");
                }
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
                    
                if (schemaMapper.RevisionField != null)
                {
                    codeText.Line()
                        .Line("SeedRevision(result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.RevisionField.Name) + ");");
                }
                
                if (schemaMapper.IsCached)
                {
                    codeText.Line()
                        .Line("AddActualState(typedSession, result);");
                }
                
                codeText.Line()
                    .Line("return ((IMapperDto)result);")
                    .EndScope()
                    .EndScope();

                codeText.Line()
                    .Line("return ((IMapperDto)null);")
                    .EndScope();

                codeText.EndMethodBodyAsync(() =>
                {
                    codeText.Line("CatchExceptionOn" + methodNameNotAsync + "(session, exception" + methodParametersNamesText + ");");
                }, "session");
                codeText.EndMethod();
        }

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
                    var filedDbColumnName = SchemaMapperBuilder.BuildDbColumnName(field.Name, fieldStorage.Name);
                    var placeholder = CodeGeneratorHelpers.GetDbColumnName(filedDbColumnName);
                    sqlText.AppendLine(",");
                    sqlText.Append(placeholder);
                }
                sqlText.AppendLine("");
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
                if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                {
                    codeText.Line("ISqlServerMappersSession typedSession;");
                }
                codeText.BeginCriticalSection();
                    if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                    {
                        codeText.Line("typedSession = (ISqlServerMappersSession) session;");
                    }
                    codeText.Line("reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult, cancellationToken).ConfigureAwait(false);")
                        .Line(indexNameIdentity + " = reader.GetOrdinal(\"" + columnNameIdentity + "\");");
                    if (schemaMapper.RevisionField != null)
                    {
                        codeText.Line(indexNameRevision + " = reader.GetOrdinal(\"" + columnNameRevision + "\");");
                    }
                    foreach (var field in schemaMapper.Fields)
                    {
                        var fieldStorage = (SchemaMapperFieldStorageSqlServer) field.Storage;
                        var filedDbColumnName = SchemaMapperBuilder.BuildDbColumnName(field.Name, fieldStorage.Name);
                        codeText.Line("index" + CodeGeneratorHelpers.AsPublicFieldName(field.Name) + " = reader.GetOrdinal(\"" + filedDbColumnName + "\");");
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
                        codeText.Line("result." + CodeGeneratorHelpers.AsPublicFieldName(schemaMapper.AvailableField.Name) + " = true;");
                    }
                    
                    // Доп. поля.
                    if (schemaMapper.RevisionField != null)
                    {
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
                if (schemaMapper.IsCached && schemaMapper.UpdateCacheOnEnumerator)
                {
                    codeText
                        .Line()
                        .Line("AddActualState(typedSession, result);");
                }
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
    }
}
