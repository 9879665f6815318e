#region Using

using System;
using System.Text;

using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schem;

#endregion

#region SuppressMessages

// ReSharper disable RedundantStringInterpolation
#pragma warning disable 168
#pragma warning disable 219
#pragma warning disable 414
#pragma warning disable 1591

#endregion

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    public partial class PostgreSqlMappersImplementsCodeGenerator
    {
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
							mct.Line("return (null);", false);
					        
					    });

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
			var methodParametersText = "";
			var methodParametersNamesText = "";
            foreach (var t in methodParameters)
            {
				methodParametersText += $", {t.TypeNameMapper} {t.ParameterName}";
				methodParametersNamesText += $", {t.ParameterName}";
            }
			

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

							WriteGetQuery(mct, codeTextTableNameAsInnerText, pointAvailable, fieldStorageAvailable,
								pointIdentity, fieldStorageIdentity, methodParameters, isDeleted, commandText, null);
							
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
										mct.Line("reader = await command.ExecuteReaderAsync(CommandBehavior.SequentialAccess | CommandBehavior.SingleResult, cancellationToken).ConfigureAwait(false);", false)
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
                                    
									mct.EndCriticalSectionAsync(() =>
										{
											mct.Line($"CatchExceptionOn{methodNameNotAsync}(session, exception{methodParametersNamesText});", false);
										}, "session")
										.Line();
							                  
									mct
                                        .Line("while (true)", false)
                                        .OpenScopeLine(() =>
                                        {
											mct.Line($"{CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)} result;", false);
                                            
                                            mct.BeginCriticalSection();
                                            mct
                                                .Line("var hasRecord = await reader.ReadAsync(cancellationToken).ConfigureAwait(false);", false);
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
    }
}
