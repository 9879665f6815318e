using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Security.Cryptography;
using System.Text;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schem;
using SydeVia.Wattle3.Common;
using SydeVia.Wattle3.Common.Exceptions;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
	public partial class PostgreSqlMappersImplementsCodeGenerator
	{
		private static readonly string PlaceHolder = string.Format("_{0:N}_", Guid.NewGuid());

		private class FieldNamesPoint
		{
			public readonly string ColumnName;
			public readonly string UnescapedColumnName;
			public readonly string IndexReaderName;
			public readonly string SqlParamName;
			public readonly string PublicFieldName;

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
