#nullable enable
#pragma warning disable CA1062

using System;
using System.Collections.Generic;
using System.Text;

using SydeVia.Wattle3.CodeGeneration.Generators.Schem;
using SydeVia.Wattle3.CodeGeneration.Common;


namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
	/// <summary>
	/// Генератор кода класса <see cref="SqlServerMappersBase"/>.
	/// </summary>
	public partial class SqlServerMappersImplementsCodeGenerator
	{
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

			codeText
				.Line("public virtual bool " + methodName + "(", false)
				.MethodParameters(methodParametersForCallCatch.ToArray())
				.BeginMethod();

			#endregion

			#region Scope: method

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
					"using (var reader = command.ExecuteReader(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult)) "
				})
				.BeginScope()
				.Line("var result = reader.Read();", false);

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

			codeText
				.Line("var typedSession = (ISqlServerMappersSession)session;", false)
				.Line()
				.Line("// ReSharper disable once ConvertToUsingDeclaration", false)
				.Line("var command = await typedSession.CreateCommandAsync(cancellationToken).ConfigureAwait(false);", false)
				.Line("await using (command.ConfigureAwait(false))", false)
				.BeginScope()
				.Line("command.CommandType = CommandType.Text;", false);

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
	}
}
#pragma warning restore CA1062
