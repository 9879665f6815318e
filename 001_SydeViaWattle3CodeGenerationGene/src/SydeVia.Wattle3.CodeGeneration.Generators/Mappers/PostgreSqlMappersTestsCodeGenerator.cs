/*
 * Builds, as one string, the C# source of an NUnit test file for PostgreSQL-backed mappers
 * described by a SchemaMappers model. Generate writes a header, the using list and one namespace.
 * Inside it come a shared AutoTestsMappersContext that lazily creates one stored object per
 * mapper, an abstract BaseAutoTestsMapper fixture that sets up and tears down the mappers, and one
 * fixture per mapper from GenerateMapperTests. That fixture holds the optional bulk-insert,
 * new/get and sequence tests and an always-present column check against INFORMATION_SCHEMA. Every
 * emitter appends to the shared m_text buffer, which exists only while Generate runs.
 */
using System;
using System.Globalization;
using System.Text;

using JetBrains.Annotations;

using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;

// ReSharper disable CommentTypo

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор исходного кода тестов PostgreSql мапперов данных.
    /// </summary>
    public class PostgreSqlMappersTestsCodeGenerator
    {
        /// <summary>
        /// Output buffer shared by Generate and all private emitters. Generate creates it and sets
        /// it to null on return, so the private methods work only when called from inside Generate,
        /// and one instance can run only one Generate at a time.
        /// </summary>
        [NotNull]
        private StringBuilder m_text;

        /// <summary>
        /// Генерация исходного кода тестов мапперов данных.
        /// </summary>
        /// <param name="schemaMappers">Описание схемы мапперов данных.</param>
        /// <returns>Исходный код.</returns>
        public string Generate([NotNull] SchemaMappers schemaMappers)
        {
            // Rejects a null model before anything is written, so a failed call leaves no partial
            // buffer.
            if (schemaMappers == null) { throw new ArgumentNullException(nameof(schemaMappers)); }

            // Each call starts from an empty buffer, so text from an earlier call never leaks into
            // this result.
            m_text = new StringBuilder();

            // Header

            m_text.AppendLine(@"/*");
            // The header tells readers the generated file is produced automatically and must not
            // be edited by hand; changes belong in this generator.
            m_text.AppendLine(@"* Файл создан автоматически. Не редактировать вручную.");
            m_text.AppendLine(@"*");
            m_text.AppendLine(@"* Тесты реализаций мапперов.");
            m_text.AppendLine(@"*");
            // GetType() is the runtime type, so a subclass of this generator would print its own
            // full name here.
            m_text.AppendLine(@"* Генератор - " + GetType().FullName);
            m_text.AppendLine(@"*");
            m_text.AppendLine(@"*/");

            // Using namespaces

            var builderUsing =
                new UsingBuilder()
                    .Add(@"System")
                    .Add(@"System.Data")
                    .Add(@"System.Threading")
                    .Add(@"System.Collections.Generic")
                    .Add(@"System.Linq")
                    .Add(@"NpgsqlTypes")
                    .Add(@"Newtonsoft.Json")
                    .Add(@"NUnit.Framework")
                    .Add(@"SydeVia.Wattle3.DomainObjects.Interfaces")
                    .Add(@"SydeVia.Wattle3.Utils")
                    .Add(@"SydeVia.Wattle3.DomainObjects.Common")
                    .Add(@"SydeVia.Wattle3.Mappers")
                    .Add(@"SydeVia.Wattle3.Mappers.PostgreSql")
                    .Add(@"SydeVia.Wattle3.Testing")
                    .Add(@"SydeVia.Wattle3.Mappers.Interfaces")
                    .Add(@"SydeVia.Wattle3.CodeGeneration.Generators")
                    .Add(@"SydeVia.Wattle3.Common.Interfaces")
                    .Add(schemaMappers.CodeGeneration.MappersIntefacesNamespaceName)
                    .Add(@"__Mappers = " + schemaMappers.CodeGeneration.MappersImplementsNamespaceName + ".Mappers");
            // The alias __Mappers added last in the list is the name the generated
            // BaseAutoTestsMapper uses to construct the concrete mappers implementation, so it
            // must stay in this list.
            m_text.Append(builderUsing.Release());

            m_text.AppendLine(@"");
            // CS1591 is the missing XML comment warning; the generated members largely lack doc
            // comments, so it is switched off for the whole generated file.
            m_text.AppendLine(@"#pragma warning disable 1591");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"// ReSharper disable once CheckNamespace");
            // The test namespace comes from the model's code generation settings, and everything
            // emitted from here to the final closing brace sits inside it.
            m_text.AppendLine(@"namespace " + schemaMappers.CodeGeneration.MappersTestsNamespaceName);
            m_text.AppendLine(@"{");

            m_text.AppendLine(@"    // ReSharper disable once PartialTypeWithSinglePart");
            // The context class is partial so hand-written code in another part can add members
            // next to the generated ones.
            m_text.AppendLine(@"    public partial class AutoTestsMappersContext : BaseAutoTestsMappersContext");
            m_text.AppendLine(@"    {");

            // The helper writes into the same m_text buffer, so its lines interleave in call order
            // with the direct AppendLine calls around it.
            var c = new MapperCodeText(m_text, 0);

            // First pass over the mappers: each one gets two protected fields in the context, the
            // cached stored object and a flag that marks when that object is being created.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // GetDocCommentBody turns the mapper description into doc comment lines; the empty
                // prefix matches the helper's own indentation.
                c
                    .Line(@"/// <summary>", noParseLines: false)
                    .Line(@"/// Объект тестовой среды.", noParseLines: false)
                    .Line(CodeGeneratorHelpers.GetDocCommentBody(prefix: "", text: schemaMapper.Description), noParseLines: false)
                    .Line(@"/// </summary>", noParseLines: false)
                    .Line(@"// ReSharper disable once InconsistentNaming", noParseLines: false)
                    .Line(@"protected " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " " + CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + ";", noParseLines: false)
                    .Line()
                    .Line(@"/// <summary>", noParseLines: false)
                    .Line(@"/// Признак процесса создания объекта тестовой среды.", noParseLines: false)
                    .Line(CodeGeneratorHelpers.GetDocCommentBody(prefix: "", text: schemaMapper.Description), noParseLines: false)
                    .Line(@"/// </summary>", noParseLines: false)
                    .Line(@"// ReSharper disable once InconsistentNaming", noParseLines: false)
                    .Line(@"protected bool m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + ";", noParseLines: false)
                    .Line();
            }

            // The constructor only forwards the mappers to the base context; its body is just a
            // marker comment.
            c
                .Line(@"public AutoTestsMappersContext(IMappers mappers) : base(mappers)", noParseLines: false)
                .BeginScope()
                    .Line(@"/* NONE */", noParseLines: false)
                .EndScope(1)
                .Line();

            // Second pass over the mappers: for each one, a static partial hook and a virtual
            // property that returns that mapper's stored object, creating it on first use.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                c
                    .Line(@"/// <summary>", noParseLines: false)
                    .Line(@"/// Cтратегия обработки параметров создания объекта тестовой среды.", noParseLines: false)
                    .Line(CodeGeneratorHelpers.GetDocCommentBody(prefix: "", text: schemaMapper.Description), noParseLines: false)
                    .Line(@"/// </summary>", noParseLines: false)
                    .Line(@"// ReSharper disable once PartialMethodWithSinglePart", noParseLines: false)
                    .Line(@"static partial void DoGetRandomNew" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " dto, AutoTestsMappersContext context);", noParseLines: false)
                    .Line()
                    .Line(@"/// <summary>", noParseLines: false)
                    .Line(@"/// Получение/Установка объекта тестовой среды.", noParseLines: false)
                    .Line(CodeGeneratorHelpers.GetDocCommentBody(prefix: "", text: schemaMapper.Description), noParseLines: false)
                    .Line(@"/// </summary>", noParseLines: false)
                    .Line(@"// ReSharper disable once UnusedMember.Global", noParseLines: false)
                    .Line(@"public virtual " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " " + CodeGeneratorHelpers.AsPublicFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)), noParseLines: false)
                    .BeginScope()
                        .Line(@"get", noParseLines: false)
                        .BeginScope()
                            .Line(@"lock (m_lockObject)", noParseLines: false)
                            .BeginScope()
                                .Line(@"if (m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + @")", noParseLines: false)
                                .BeginScope()
                                    .Line(@"throw new InvalidOperationException(""Рекуcия для '" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + @"'."");", noParseLines: false)
                                .EndScope(1)
                                .Line()
                                .Line(@"m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " = true;", noParseLines: false)
                                .Line(@"try", noParseLines: false)
                                .BeginScope()
                                    .Line(@"if (" + CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + @" == null)", noParseLines: false)
                                    .BeginScope()
                                        .Line(@"var dtoNew = " + CodeGeneratorHelpers.GetMapperTestTypeName(schemaMapper.Name) + ".GetRandomNew(this);", noParseLines: false)
                                        .Line(@"DoGetRandomNew" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + @"(dtoNew, this);", noParseLines: false)
                                        .Line(@"// ReSharper disable once ConvertToUsingDeclaration", noParseLines: false)
                                        .Line(@"using (var session = Mappers.OpenSession())", noParseLines: false)
                                        .BeginScope()
                                            .Line("var mapper = Mappers.GetMapper<" + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + ">();", noParseLines: false)
                                            .Line(CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + " = mapper.New(session, dtoNew);", noParseLines: false)
                                            .Line(@"", noParseLines: false)
                                            .Line(@"session.Commit();", noParseLines: false)
                                        .EndScope(2)
                                        .Line()
                                        .Line("return (" + CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + ");", noParseLines: false)
                                    .EndScope(1)
                                .Line(@"finally", noParseLines: false)
                                .BeginScope()
                                    .Line(@"m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + @" = false;", noParseLines: false)
                                .EndScope(3)
                        .Line(@"set", noParseLines: false)
                        .BeginScope()
                            .Line(@"lock (m_lockObject)", noParseLines: false)
                            .BeginScope()
                                .Line(CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + @" = value;", noParseLines: false)
                            .EndScope(3)
                    .Line();
            }

            // Class End

            m_text.AppendLine(@"    }");

            m_text.AppendLine(@"");
            // Abstract NUnit base fixture that every generated per-mapper fixture derives from.
            // NUnit runs base [SetUp] methods before derived ones, so m_mappers and m_context
            // already exist when a derived SetUp runs.
            m_text.AppendLine(@"    [TestFixture]");
            m_text.AppendLine(@"    // ReSharper disable once PartialTypeWithSinglePart");
            m_text.AppendLine(@"    public abstract partial class BaseAutoTestsMapper");
            m_text.AppendLine(@"    {");
            m_text.AppendLine(@"        // ReSharper disable once UnusedMember.Global");
            // Each thread gets its own Random seeded from a new Guid's hash, so parallel test
            // threads neither share an instance nor start from the same seed.
            m_text.AppendLine(@"        public static readonly ThreadLocal<Random> Random = new ThreadLocal<Random>(() => new Random(Guid.NewGuid().GetHashCode()));");
            m_text.AppendLine(@"");
            // These fields are protected and created in Base_SetUp only when null, so code in
            // DoBase_BeginSetUp can supply its own instances first.
            m_text.AppendLine(@"        protected IMappers m_mappers;");
            // The generated text never assigns the connection string; whatever value it holds is
            // passed unchanged to the __Mappers constructor.
            m_text.AppendLine(@"        protected string m_dbConnectionString;");
            m_text.AppendLine(@"        protected IMappersExceptionPolicy m_mappersExceptionPolicy;");
            m_text.AppendLine(@"        protected ITimeService m_timeService;");
            m_text.AppendLine(@"        protected object m_context;");
            m_text.AppendLine(@"        protected object m_contextMappers;");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        [SetUp]");
            m_text.AppendLine(@"        public void Base_SetUp()");
            m_text.AppendLine(@"        {");
            // The start hook runs before any defaults are created, so values it assigns take
            // precedence over the defaults below.
            m_text.AppendLine(@"            DoBase_BeginSetUp();");
            m_text.AppendLine(@"            if (m_timeService == null)");
            m_text.AppendLine(@"            {");
            // The time service and exception policy are created before the mappers because the
            // __Mappers constructor takes both.
            m_text.AppendLine(@"                m_timeService = new TimeService();");
            m_text.AppendLine(@"            }");
            m_text.AppendLine(@"            if (m_mappersExceptionPolicy == null)");
            m_text.AppendLine(@"            {");
            m_text.AppendLine(@"                m_mappersExceptionPolicy = new MappersExceptionPolicy();");
            m_text.AppendLine(@"            }");
            m_text.AppendLine(@"            if (m_mappers == null)");
            m_text.AppendLine(@"            {");
            // The mappers are built from the policy, the connection string, the time service,
            // monitor identifiers and the optional m_contextMappers object passed as a named
            // argument.
            m_text.AppendLine(@"                m_mappers = new __Mappers(m_mappersExceptionPolicy, m_dbConnectionString, m_timeService, WellknownInfrastructureMonitors.Mappers, WellknownInfrastructureMonitors.GetDisplayName(WellknownInfrastructureMonitors.Mappers), WellknownInfrastructureMonitors.GetDisplayName(WellknownInfrastructureMonitors.Mappers), context: m_contextMappers);");
            m_text.AppendLine(@"            }");
            // Initialize is called only when the mappers object implements IMappersInitializer;
            // otherwise the null-conditional call does nothing.
            m_text.AppendLine(@"            (m_mappers as IMappersInitializer)?.Initialize();");
            m_text.AppendLine(@"            if (m_context == null)");
            m_text.AppendLine(@"            {");
            // The context is created last because its constructor needs the mappers just set up.
            m_text.AppendLine(@"                m_context = new AutoTestsMappersContext(m_mappers);");
            m_text.AppendLine(@"            }");
            // The end hook runs once every object exists, so it can use m_mappers and m_context.
            m_text.AppendLine(@"            DoBase_EndSetUp();");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        [TearDown]");
            m_text.AppendLine(@"        public void Base_TearDown()");
            m_text.AppendLine(@"        {");
            // The teardown hook runs first, while the mappers and context are still alive.
            m_text.AppendLine(@"            DoBase_TearDown();");
            // Objects are disposed in reverse creation order and each field is then nulled.
            // Because Base_SetUp creates only missing objects, the next test gets new instances
            // unless DoBase_BeginSetUp assigns them again.
            m_text.AppendLine(@"            (m_context as IDisposable).SilentDispose();");
            m_text.AppendLine(@"            m_context = null;");
            m_text.AppendLine(@"            m_mappers.SilentDispose();");
            m_text.AppendLine(@"            m_mappers = null;");
            m_text.AppendLine(@"            m_mappersExceptionPolicy.SilentDispose();");
            m_text.AppendLine(@"            m_mappersExceptionPolicy = null;");
            m_text.AppendLine(@"            m_timeService.SilentDispose();");
            m_text.AppendLine(@"            m_timeService = null;");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        // ReSharper disable once PartialMethodWithSinglePart");
            // Partial methods with no implementing part are removed by the compiler together with
            // their calls, so these hooks cost nothing when unused.
            m_text.AppendLine(@"        partial void DoBase_BeginSetUp();");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine(@"        partial void DoBase_EndSetUp();");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine(@"        partial void DoBase_TearDown();");
            m_text.AppendLine(@"    }");
            m_text.AppendLine(@"");

            // One fixture per mapper, written after the shared classes and in the model's mapper
            // order.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                GenerateMapperTests(schemaMappers: schemaMappers, schemaMapper: schemaMapper);
            }

            // Closes the namespace opened earlier; every per-mapper fixture must be written before
            // this line.
            m_text.AppendLine(@"}");

            var result = m_text.ToString();
            // The buffer is dropped so the instance holds no output between calls; the private
            // emitters cannot be used after this point.
            m_text = null;

            return (result);
        }

        /// <summary>
        /// Writes one NUnit fixture for a mapper: its SetUp with mapper lookup and table name, the
        /// partial hook declarations, whichever optional tests the storage settings enable, the
        /// column check, and the static GetRandomNew and AssertAreEqual helpers that tests and the
        /// shared context call.
        /// </summary>
        private void GenerateMapperTests(
            [NotNull] SchemaMappers schemaMappers,
            [NotNull] SchemaMapper schemaMapper)
        {
            m_text.AppendLine(@"    /// <summary>");
            // The description is turned into doc comment lines indented by four spaces to match
            // the class declaration.
            m_text.Append(CodeGeneratorHelpers.GetDocCommentBody(prefix: @"    ", text: schemaMapper.Description));
            m_text.AppendLine(@"    /// </summary>");
            m_text.AppendLine(@"    [TestFixture]");
            m_text.AppendLine(@"    // ReSharper disable once PartialTypeWithSinglePart");
            // The fixture class name comes from GetMapperTestTypeName, the same name the context
            // getter uses to call GetRandomNew, so both must stay in step.
            m_text.AppendLine(@"    public partial class " + CodeGeneratorHelpers.GetMapperTestTypeName(schemaMapper.Name) + @" : BaseAutoTestsMapper");
            m_text.AppendLine(@"    {");
            m_text.AppendLine(@"        #region Private Class PostgreSqlColumnInfo");
            m_text.AppendLine(@"");
            // Holds one row read from INFORMATION_SCHEMA.COLUMNS: name, whether the column is
            // nullable, and the character maximum length, which is null when the database reports
            // none.
            m_text.AppendLine(@"        private class PostgreSqlColumnInfo");
            m_text.AppendLine(@"        {");
            m_text.AppendLine(@"            public string ColumnName;");
            m_text.AppendLine(@"            public bool IsNullable;");
            m_text.AppendLine(@"            public int? MaxLength;");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        #endregion");
            m_text.AppendLine(@"");

            // m_tableName is set in SetUp and used by the column query; m_mapper is the typed
            // mapper all generated tests call.
            m_text.AppendLine(@"        protected string m_tableName;");
            m_text.AppendLine(@"        protected " + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + " m_mapper;");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        [SetUp]");
            m_text.AppendLine(@"        public void SetUp()");
            m_text.AppendLine(@"        {");
            // The mapper is looked up through a WellknownMappers member named after the mapper and
            // cast to its generated interface.
            m_text.AppendLine(@"            m_mapper = (" + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + @") m_mappers.GetMapper(WellknownMappers." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ");");

            // Storage is cast to the PostgreSQL storage type; a mapper with any other storage kind
            // makes this cast throw InvalidCastException.
            var storage = (SchemaMapperStoragePostgreSql)schemaMapper.Storage;

            // PostgreSQL folds unquoted identifiers to lower case, and INFORMATION_SCHEMA holds
            // the folded name. The name is lowercased only when unquoted; quoted names keep their
            // case. Example: an unquoted built name of "UserAccounts" becomes "useraccounts".
            if (storage.IsQuotedName)
            {
                m_text.AppendLine(@"            m_tableName = """ + SchemaMapperBuilder.BuildDbTableName(schemaMapperName: schemaMapper.Name, nameDefault: storage.Name) + @""";");
            }
            else
            {
                m_text.AppendLine(@"            m_tableName = """ + SchemaMapperBuilder.BuildDbTableName(schemaMapperName: schemaMapper.Name, nameDefault: storage.Name).ToLower() + @""";");
            }

            // DoSetUp runs after m_mapper and m_tableName are set, so a partial part can use or
            // override both.
            m_text.AppendLine(@"            DoSetUp();");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        [TearDown]");
            m_text.AppendLine(@"        public void TearDown()");
            m_text.AppendLine(@"        {");
            m_text.AppendLine(@"            DoTearDown();");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        // ReSharper disable once PartialMethodWithSinglePart");
            // This static hook takes an object context and is separate from the context class's
            // typed DoGetRandomNew hook; the fixture's GetRandomNew calls this one.
            m_text.AppendLine(@"        static partial void DoGetRandomNew(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + @" dto, object context);");
            m_text.AppendLine(@"");

            // The bulk insert hook is declared only when the bulk insert test is generated, since
            // that test is its only caller.
            if (storage.IsGenerateMapperTestsBulkInsert)
            {
                m_text.AppendLine(@"        // ReSharper disable once PartialMethodWithSinglePart");
                m_text.AppendLine(@"        static partial void DoBulkInsert(List<" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + @"> dtos, object context);");
                m_text.AppendLine(@"");
            }

            m_text.AppendLine(@"        // ReSharper disable once PartialMethodWithSinglePart");
            // Two hook overloads, one per AssertAreEqual overload, so custom comparisons can be
            // added for new-versus-stored and stored-versus-stored checks.
            m_text.AppendLine(@"        static partial void DoAssertAreEqual(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + @" expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + @" actual, object context);");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine(@"        static partial void DoAssertAreEqual(" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + @" expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + @" actual, object context);");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine(@"        partial void DoSetUp();");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine(@"        partial void DoTearDown();");
            m_text.AppendLine(@"");

            // The New/Get hook is declared under the same flag that emits Test_New_Get, its only
            // caller.
            if (storage.IsGenerateMapperTestsNewGet)
            {
                m_text.AppendLine(@"        // ReSharper disable once PartialMethodWithSinglePart");
                m_text.AppendLine(@"        partial void DoTest_New_Get();");
                m_text.AppendLine(@"");
            }

            m_text.AppendLine(@"        // ReSharper disable once PartialMethodWithSinglePart");
            // The column hook is always declared because the column test below is always
            // generated.
            m_text.AppendLine(@"        partial void DoValidate_Columns(Dictionary<string, PostgreSqlColumnInfo> columns);");
            m_text.AppendLine(@"");

            // Optional tests are emitted in a fixed order: bulk insert, then new/get, then the
            // sequence test, and the column test last.
            if (storage.IsGenerateMapperTestsBulkInsert)
            {
                GenerateMapperTestsBulkInsert(schemaMappers: schemaMappers, schemaMapper: schemaMapper);
            }

            if (storage.IsGenerateMapperTestsNewGet)
            {
                GenerateMapperTestsNewGet(schemaMappers: schemaMappers, schemaMapper: schemaMapper);
            }

            if (storage.IsGenerateMapperTestsGetNextId)
            {
                GenerateMapperTestsGetNextId(schemaMappers: schemaMappers, schemaMapper: schemaMapper);
            }

            GenerateMapperTestsColumns(schemaMappers: schemaMappers, schemaMapper: schemaMapper);

            // GetRandomNew builds a new-DTO template with a random value per field; the tests and
            // the context getter all create their records from it.
            m_text.AppendLine(@"        public static " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + @" GetRandomNew(object context)");
            m_text.AppendLine(@"        {");
            // The warning and inspection are suppressed so the generated code can keep one
            // assignment statement per field.
            m_text.AppendLine(@"#pragma warning disable IDE0017 // Simplify object initialization");
            m_text.AppendLine(@"            // ReSharper disable once UseObjectOrCollectionInitializer");
            m_text.AppendLine(@"            var result = new " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + @"();");
            m_text.AppendLine(@"#pragma warning restore IDE0017 // Simplify object initialization");
            m_text.AppendLine(@"");

            // Only fields not marked NotUseNew receive a value; the others keep their default in
            // the template.
            foreach (var schemaField in schemaMapper.Fields)
            {
                if (!schemaField.NotUseNew)
                {
                    var storageField = (SchemaMapperFieldStoragePostgreSql)schemaField.Storage;
                    // Argument text for GetRandomValue: the Npgsql type literal, then ", true" for
                    // nullable fields, then the size if any. A nullable size-50 field gives "T,
                    // true, 50". A non-null size-50 field gives "T, size: 50", since without the
                    // nullable argument a plain 50 would bind to the second parameter.
                    var npgsqlValueType = CodeGeneratorHelpers.GetNpgsqlDbTypeTypeLiteral(storageField.Type);
                    npgsqlValueType += storageField.IsNull ? ", true" : "";

                    if (storageField.Size.HasValue)
                    {
                        if (storageField.IsNull)
                        {
                            npgsqlValueType += ", ";
                        }
                        else
                        {
                            npgsqlValueType += ", size: ";
                        }

                        // The invariant culture keeps the emitted number free of culture-specific
                        // formatting.
                        npgsqlValueType += storageField.Size.Value.ToString(CultureInfo.InvariantCulture);
                    }

                    // The generic type argument is the field's CLR type name and the arguments are
                    // the storage type, nullability and size built above.
                    m_text.AppendLine(@"            result." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @" = PostgreSqlRandomValuesProvider.GetRandomValue<" + CodeGeneratorHelpers.GetTypeName(schemaField.Type) + @">(" + npgsqlValueType + @");");
                }
            }

            // IIF

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
            {
            // With the Available delete mode the availability field is set to true in every
            // template, so records created by the tests have it set.
            m_text.AppendLine(@"            result." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + @" = true;");
            }

            m_text.AppendLine(@"");
            // The hook runs after all random values are assigned, so it can overwrite any of them,
            // for example to set foreign keys.
            m_text.AppendLine(@"            DoGetRandomNew(result, context);");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"            return (result);");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"");
            // Compares a new-DTO template with a stored object. Only fields used in New are
            // compared, because the others were never filled in the template.
            m_text.AppendLine(@"        public static void AssertAreEqual(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + @" expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + @" actual, object context)");
            m_text.AppendLine(@"        {");
            m_text.AppendLine(@"            Assert.IsNotNull(expected);");
            m_text.AppendLine(@"            Assert.IsNotNull(actual);");
            m_text.AppendLine(@"");

            // The field list is walked in model order, and the NotUseNew filter here must match
            // the one in GetRandomNew so compared fields are the ones that got values.
            foreach (var schemaField in schemaMapper.Fields)
            {
                if ((!schemaField.NotUseNew))
                {
                    var schemaFieldStorageName = ((SchemaMapperFieldStoragePostgreSql)schemaField.Storage).Type;

                    // PostgreSQL jsonb does not keep the input text layout, so raw strings can
                    // differ. Both sides are parsed with Json.NET and serialized again, which
                    // removes differences in whitespace and formatting before comparing. A null
                    // expected value requires a null actual value.
                    if (schemaFieldStorageName == NpgsqlTypes.NpgsqlDbType.Jsonb)
                    {
                        m_text.AppendLine(@"            if (expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @" != null)");
                        m_text.AppendLine(@"            {");
                        m_text.AppendLine(@"                Assert.IsNotNull(actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + ");");
                        m_text.AppendLine(@"");
                        m_text.AppendLine(@"                var expectedJsonObject = JsonConvert.DeserializeObject<dynamic>(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @");");
                        m_text.AppendLine(@"                var actualJsonObject = JsonConvert.DeserializeObject<dynamic>(actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @");");
                        m_text.AppendLine(@"                var expectedJsonText = JsonConvert.SerializeObject(expectedJsonObject);");
                        m_text.AppendLine(@"                var actualJsonText = JsonConvert.SerializeObject(actualJsonObject);");
                        m_text.AppendLine(@"                Assert.AreEqual(expectedJsonText, actualJsonText);");
                        m_text.AppendLine(@"            }");
                        m_text.AppendLine(@"            else");
                        m_text.AppendLine(@"            {");
                        m_text.AppendLine(@"                Assert.IsNull(actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @");");
                        m_text.AppendLine(@"            }");
                    }
                    else
                    {
                        // Every non-jsonb field is compared with plain Assert.AreEqual on the two
                        // property values.
                        m_text.AppendLine(@"            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @", actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @");");
                    }
                }
            }

            // IIF

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
            {
            // The availability field is compared only under the Available delete mode, matching
            // the value GetRandomNew assigned.
            m_text.AppendLine(@"            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + @", actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + @");");
            }

            m_text.AppendLine(@"");
            // The custom comparison hook runs after the generated asserts, so it only adds checks.
            m_text.AppendLine(@"            DoAssertAreEqual(expected, actual, context);");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"");
            // Compares two stored objects, for example the result of New and the result of a later
            // Get.
            m_text.AppendLine(@"        public static void AssertAreEqual(" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + @" expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + @" actual, object context)");
            m_text.AppendLine(@"        {");
            m_text.AppendLine(@"            Assert.IsNotNull(expected);");
            m_text.AppendLine(@"            Assert.IsNotNull(actual);");
            m_text.AppendLine(@"");

            // No NotUseNew filter here: both objects come from the mapper, so every field is
            // compared, including those New does not set.
            foreach (var schemaField in schemaMapper.Fields)
            {

                var schemaFieldStorageName = ((SchemaMapperFieldStoragePostgreSql)schemaField.Storage).Type;

                if (schemaFieldStorageName == NpgsqlTypes.NpgsqlDbType.Jsonb)
                {
                    m_text.AppendLine(@"            if (expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @" != null)");
                    m_text.AppendLine(@"            {");
                    m_text.AppendLine(@"                Assert.IsNotNull(actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + ");");
                    m_text.AppendLine(@"");
                    m_text.AppendLine(@"                var expectedJsonObject = JsonConvert.DeserializeObject<dynamic>(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @");");
                    m_text.AppendLine(@"                var actualJsonObject = JsonConvert.DeserializeObject<dynamic>(actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @");");
                    m_text.AppendLine(@"                var expectedJsonText = JsonConvert.SerializeObject(expectedJsonObject);");
                    m_text.AppendLine(@"                var actualJsonText = JsonConvert.SerializeObject(actualJsonObject);");
                    m_text.AppendLine(@"                Assert.AreEqual(expectedJsonText, actualJsonText);");
                    m_text.AppendLine(@"            }");
                    m_text.AppendLine(@"            else");
                    m_text.AppendLine(@"            {");
                    m_text.AppendLine(@"                Assert.IsNull(actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @");");
                    m_text.AppendLine(@"            }");
                }
                else
                {
                    m_text.AppendLine(@"            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @", actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaField.Name) + @");");
                }
            }

            // IIF

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
            {
            m_text.AppendLine(@"            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + @", actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + @");");
            }

            m_text.AppendLine(@"");
            // The same hook name is used, but overload resolution picks the stored-versus-stored
            // overload declared earlier.
            m_text.AppendLine(@"            DoAssertAreEqual(expected, actual, context);");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"    }");
            m_text.AppendLine(@"");
        }

        /// <summary>
        /// Emits Test_BulkInsert. It builds N random templates with Id set to 1..N, runs the hook,
        /// inserts them all in one committed session, then reads each back by Id in a new session
        /// and compares it with its template.
        /// </summary>
        private void GenerateMapperTestsBulkInsert(
            [NotNull] SchemaMappers schemaMappers,
            [NotNull] SchemaMapper schemaMapper)
        {
            m_text.AppendLine(@"        [Test]");
            // The category and timeout come from the model's code generation settings;
            // GetStringLiteral turns the category into a C# string literal.
            m_text.AppendLine(@"        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + @")]");
            m_text.AppendLine(@"        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + @")]");
            // The sizes 0, 1, 3 and 20 cover the empty list, one row and several rows. With 0, no
            // rows are read back and the test checks only that BulkInsert accepts an empty list.
            m_text.AppendLine(@"        [TestCase(0)]");
            m_text.AppendLine(@"        [TestCase(1)]");
            m_text.AppendLine(@"        [TestCase(3)]");
            m_text.AppendLine(@"        [TestCase(20)]");
            m_text.AppendLine(@"        [Description(""Массовая вставка записей"")]");
            m_text.AppendLine(@"        public void Test_BulkInsert(int size)");
            m_text.AppendLine(@"        {");
            m_text.AppendLine(@"            var templates = new List<" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + ">();");
            m_text.AppendLine(@"            for (var i = 0; i < size; i++)");
            m_text.AppendLine(@"            {");
            m_text.AppendLine(@"                var template = GetRandomNew(m_context);");
            // Ids are set to 1..N, overwriting any random value, so each row can be fetched by a
            // known key after the insert.
            m_text.AppendLine(@"                template.Id = i + 1;");
            m_text.AppendLine(@"                templates.Add(template);");
            m_text.AppendLine(@"            }");
            m_text.AppendLine(@"");
            // The hook sees the complete list before the insert and can adjust it.
            m_text.AppendLine(@"            DoBulkInsert(templates, m_context);");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"            // ReSharper disable once ConvertToUsingDeclaration");
            // The insert is committed in its own session, and reading back uses a second session,
            // so the test checks committed data.
            m_text.AppendLine(@"            using (var session = m_mappers.OpenSession())");
            m_text.AppendLine(@"            {");
            m_text.AppendLine(@"                m_mapper.BulkInsert(session, templates);");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"                session.Commit();");
            m_text.AppendLine(@"            }");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"            // ReSharper disable once ConvertToUsingDeclaration");
            m_text.AppendLine(@"            using (var mappersSession = m_mappers.OpenSession())");
            m_text.AppendLine(@"            {");
            m_text.AppendLine(@"                foreach (var template in templates)");
            m_text.AppendLine(@"                {");
            m_text.AppendLine(@"                    var data = m_mapper.Get(mappersSession, template.Id);");
            m_text.AppendLine(@"                    AssertAreEqual(template, data, m_context);");
            m_text.AppendLine(@"                }");
            m_text.AppendLine(@"            }");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"");
        }

        /// <summary>
        /// Emits Test_GetNextId for the identity sequence. IdentityField is read without a null
        /// check, so this path requires an identity field whenever the sequence test flag is set.
        /// </summary>
        private void GenerateMapperTestsGetNextId(
            [NotNull] SchemaMappers schemaMappers,
            [NotNull] SchemaMapper schemaMapper)
        {
            var schemaFieldStorage = (SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage;

            // Without a sequence name there is nothing to test, so no test is emitted.
            if (schemaFieldStorage.SequenceName == null)
            {
                return;
            }

            m_text.AppendLine(@"        [Test]");
            m_text.AppendLine(@"        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + @")]");
            m_text.AppendLine(@"        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + @")]");
            m_text.AppendLine(@"        [Description(""Получение следующего значения идентити из последовательности"")]");
            m_text.AppendLine(@"        public void Test_GetNextId()");
            m_text.AppendLine(@"        {");
            // A base value b is taken first. Each of three rounds then draws four values across
            // two sessions, the first uncommitted and the second committed. Round i expects b+1+4i
            // through b+4+4i, so round 0 expects b+1..b+4 and round 2 expects b+9..b+12.
            m_text.AppendLine(@"            long baseValue;");
            m_text.AppendLine(@"            using (var session = m_mappers.OpenSession())");
            m_text.AppendLine(@"            {");
            m_text.AppendLine(@"                baseValue = m_mapper.GetNextId(session);");
            m_text.AppendLine(@"            }");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"            for (var i = 0; i < 3; i++)");
            m_text.AppendLine(@"            {");
            // PostgreSQL sequence values are not returned on rollback, so the first session in
            // each round is left uncommitted and its two values must still count. The asserts also
            // need the sequence to step by one with no other users during the test.
            m_text.AppendLine(@"                using (var session = m_mappers.OpenSession())");
            m_text.AppendLine(@"                {");
            m_text.AppendLine(@"                    Assert.AreEqual(baseValue + 1 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine(@"                    Assert.AreEqual(baseValue + 2 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine(@"                }");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"                using (var session = m_mappers.OpenSession())");
            m_text.AppendLine(@"                {");
            m_text.AppendLine(@"                    Assert.AreEqual(baseValue + 3 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine(@"                    Assert.AreEqual(baseValue + 4 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"                    session.Commit();");
            m_text.AppendLine(@"                }");
            m_text.AppendLine(@"            }");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"");
        }

        /// <summary>
        /// Emits Test_New_Get. It runs the hook, creates a random template, stores it with New and
        /// compares the result before committing. A second session then reads it by the template's
        /// Id and compares it with both the template and the object New returned.
        /// </summary>
        private void GenerateMapperTestsNewGet(
            [NotNull] SchemaMappers schemaMappers,
            [NotNull] SchemaMapper schemaMapper)
        {
            m_text.AppendLine(@"        [Test]");
            m_text.AppendLine(@"        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + @")]");
            m_text.AppendLine(@"        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + @")]");
            m_text.AppendLine(@"        [Description(""Создание и Получение"")]");
            m_text.AppendLine(@"        public void Test_New_Get()");
            m_text.AppendLine(@"        {");
            // The hook runs before the template is built, so it can prepare state that
            // GetRandomNew or New relies on.
            m_text.AppendLine(@"            DoTest_New_Get();");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"            var template = GetRandomNew(m_context);");
            m_text.AppendLine(@"            " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " dataNew;");
            m_text.AppendLine(@"            // ReSharper disable once ConvertToUsingDeclaration");
            m_text.AppendLine(@"            using (var session = m_mappers.OpenSession())");
            m_text.AppendLine(@"            {");
            m_text.AppendLine(@"                dataNew = m_mapper.New(session, template);");
            // This comparison happens inside the creating session, before commit, so it checks
            // what New returns rather than what the database stores.
            m_text.AppendLine(@"                AssertAreEqual(template, dataNew, m_context);");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"                session.Commit();");
            m_text.AppendLine(@"            }");
            m_text.AppendLine(@"");
            m_text.AppendLine(@"            // ReSharper disable once ConvertToUsingDeclaration");
            m_text.AppendLine(@"            using (var mappersSession = m_mappers.OpenSession())");
            m_text.AppendLine(@"            {");
            // Reading in a new session after the commit checks the stored row; comparing with
            // dataNew also covers fields that the template does not fill.
            m_text.AppendLine(@"                var data = m_mapper.Get(mappersSession, template.Id);");
            m_text.AppendLine(@"                AssertAreEqual(template, data, m_context);");
            m_text.AppendLine(@"                AssertAreEqual(dataNew, data, m_context);");
            m_text.AppendLine(@"            }");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"");
        }

        /// <summary>
        /// Emits Test_Validate_Columns. It reads the table's columns from INFORMATION_SCHEMA into a
        /// dictionary, then for each described field checks nullability and length and removes the
        /// entry. It finally asserts that nothing is left, so any column the model lacks fails the
        /// test.
        /// </summary>
        private void GenerateMapperTestsColumns(
            [NotNull] SchemaMappers schemaMappers,
            [NotNull] SchemaMapper schemaMapper)
        {
            // Storage is cast to the PostgreSQL type; this throws for any other storage kind, as
            // in GenerateMapperTests.
            var storage = (SchemaMapperStoragePostgreSql)schemaMapper.Storage;

            // Начало метода

            m_text.AppendLine(@"        [Test]");
            m_text.AppendLine(@"        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + @")]");
            m_text.AppendLine(@"        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + @")]");
            m_text.AppendLine(@"        [Description(""Проверка совпадения колонок маппера с реальной БД"")]");
            m_text.AppendLine(@"        public void Test_Validate_Columns()");
            m_text.AppendLine(@"        {");
            m_text.AppendLine(@"            var columns = new Dictionary<string, PostgreSqlColumnInfo>();");
            m_text.AppendLine(@"            // ReSharper disable once ConvertToUsingDeclaration");
            // The session is cast to IPostgreSqlMappersSession to reach CreateCommand, so the test
            // needs PostgreSQL mappers.
            m_text.AppendLine(@"            using (var session = (IPostgreSqlMappersSession) m_mappers.OpenSession())");
            m_text.AppendLine(@"            {");
            m_text.AppendLine(@"                using (var command = session.CreateCommand(false))");
            m_text.AppendLine(@"                {");
            m_text.AppendLine(@"                    command.CommandType = CommandType.Text;");

            // Both branches emit the same query; case handling was already done when SetUp
            // assigned m_tableName.
            if (storage.IsQuotedName)
            {
                m_text.AppendLine(@"                    command.CommandText = $@""SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '{m_tableName}'"";");
            }
            else
            {
                m_text.AppendLine(@"                    command.CommandText = $@""SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = '{m_tableName}'"";");
            }


            m_text.AppendLine(@"");
            m_text.AppendLine(@"                    using (var reader = command.ExecuteReader())");
            m_text.AppendLine(@"                    {");
            m_text.AppendLine(@"                        while (reader.Read())");
            m_text.AppendLine(@"                        {");
            // character_maximum_length is NULL for columns without a character length, which
            // becomes a null MaxLength.
            m_text.AppendLine(@"                            var indexMaxLength = reader.GetOrdinal(@""character_maximum_length"");");
            m_text.AppendLine(@"                            var columnInfo =");
            m_text.AppendLine(@"                                new PostgreSqlColumnInfo");
            m_text.AppendLine(@"                                {");
            m_text.AppendLine(@"                                    ColumnName = reader.GetString(reader.GetOrdinal(@""column_name"")),");
            // INFORMATION_SCHEMA reports is_nullable as the text YES or NO, so only an exact "YES"
            // counts as nullable.
            m_text.AppendLine(@"                                    IsNullable = (reader.GetString(reader.GetOrdinal(@""is_nullable"")) == @""YES""),");
            m_text.AppendLine(@"                                    MaxLength = reader.IsDBNull(indexMaxLength) ? (int?) null : reader.GetInt32(indexMaxLength),");
            m_text.AppendLine(@"                                };");
            // Dictionary.Add throws ArgumentException if the query returns the same column name
            // twice.
            m_text.AppendLine(@"                            columns.Add(columnInfo.ColumnName, columnInfo);");
            m_text.AppendLine(@"                        }");
            m_text.AppendLine(@"                    }");
            m_text.AppendLine(@"                }");
            m_text.AppendLine(@"            }");
            m_text.AppendLine(@"");
            // The hook may inspect or change the column dictionary before any generated assert
            // runs.
            m_text.AppendLine(@"            DoValidate_Columns(columns);");
            m_text.AppendLine(@"");
            // Snapshot of every column for assert messages: "{", the count, one line per column as
            // "[key] = [name , nullable , (length)]", then "}". It is built once, before entries
            // are removed, so failure messages show the full table.
            m_text.AppendLine(@"            var columnsText = ""{"" + Environment.NewLine + columns.Count + Environment.NewLine + columns.Aggregate("""", (current, entry) => current + ($""[{entry.Key}] = [{entry.Value.ColumnName} , {entry.Value.IsNullable} , ({entry.Value.MaxLength})]"" + Environment.NewLine)) + ""}"";");
            m_text.AppendLine(@"");

            // All mapper fields are checked here, including NotUseNew fields, because each must
            // exist as a column.
            foreach (var schemaField in schemaMapper.Fields)
            {
                var storageField = (SchemaMapperFieldStoragePostgreSql)schemaField.Storage;

                // The expected column name comes from the field name and its storage name. For
                // lookup it is lowercased unless quoted, while messages and the region name keep
                // the original spelling.
                var columnExpected = SchemaMapperBuilder.BuildDbColumnName(schemaField.Name, storageField.Name);
                var columnActual = columnExpected;

                if (!storageField.IsQuotedName)
                {
                    columnActual = columnActual.ToLower();
                }

                m_text.AppendLine(@"            #region " + columnExpected);
                m_text.AppendLine(@"");
                m_text.AppendLine(@"            {");
                // A missing column fails with the expected name followed by the column dump.
                m_text.AppendLine(@"                Assert.IsTrue(columns.ContainsKey(@""" + columnActual + @"""), @""" + columnExpected + @""" + Environment.NewLine + columnsText);");
                m_text.AppendLine(@"                var columnInfo = columns[@""" + columnActual + @"""];");
                // Each matched column is removed, so what remains at the end is the set of columns
                // with no mapper field.
                m_text.AppendLine(@"                columns.Remove(@""" + columnActual + @""");");

                // The column's nullability must match the field's IsNull flag exactly, in both
                // directions.
                if (storageField.IsNull)
                {
                    m_text.AppendLine(@"                Assert.IsTrue(columnInfo.IsNullable, columnsText);");
                }
                else
                {
                    m_text.AppendLine(@"                Assert.IsFalse(columnInfo.IsNullable, columnsText);");
                }

                // The expected length is the storage size adjusted by GetColumnMaxSize; when it is
                // null the column must report no character length.
                var maxLength = GetColumnMaxSize(size: storageField.Size, type: storageField.Type);

                if (maxLength.HasValue)
                {
                    m_text.AppendLine(@"                Assert.IsNotNull(columnInfo.MaxLength, columnsText);");
                    // The expected length is written as a literal in invariant culture and
                    // compared with the reported length.
                    m_text.AppendLine(@"                Assert.AreEqual(" + maxLength.Value.ToString(CultureInfo.InvariantCulture) + @", columnInfo.MaxLength, columnsText);");
                }
                else
                {
                    m_text.AppendLine(@"                Assert.IsNull(columnInfo.MaxLength, columnsText);");
                }

                m_text.AppendLine(@"            }");
                m_text.AppendLine(@"");
                m_text.AppendLine(@"            #endregion");
                m_text.AppendLine(@"");
            }

            // The identity column must exist, be NOT NULL and report no character length.
            if (schemaMapper.IdentityField != null)
            {
                var storageField = (SchemaMapperIdentityFieldStoragePostgreSql)schemaMapper.IdentityField.Storage;

                var columnExpected = SchemaMapperBuilder.BuildDbColumnName(schemaMapper.IdentityField.Name, storageField.Name);
                var columnActual = columnExpected;

                if (!storageField.IsQuotedName)
                {
                    columnActual = columnActual.ToLower();
                }

                m_text.AppendLine(@"            #region " + columnExpected);
                m_text.AppendLine(@"");
                m_text.AppendLine(@"            {");
                m_text.AppendLine(@"                Assert.IsTrue(columns.ContainsKey(@""" + columnActual + @"""), @""" + columnExpected + @""" + Environment.NewLine + columnsText);");
                m_text.AppendLine(@"                var columnInfo = columns[@""" + columnActual + @"""];");
                m_text.AppendLine(@"                columns.Remove(@""" + columnActual + @""");");
                m_text.AppendLine(@"                Assert.IsFalse(columnInfo.IsNullable, columnsText);");
                m_text.AppendLine(@"                Assert.IsNull(columnInfo.MaxLength, columnsText);");
                m_text.AppendLine(@"            }");
                m_text.AppendLine(@"");
                m_text.AppendLine(@"            #endregion");
                m_text.AppendLine(@"");
            }

            // IIF

            if (schemaMapper.AvailableField != null)
            {
                // The availability column is checked whenever an AvailableField exists, regardless
                // of delete mode, while GetRandomNew sets it only in the Available delete mode.
                var storageField = (SchemaMapperAvailableFieldStoragePostgreSql)schemaMapper.AvailableField.Storage;

                var columnExpected = SchemaMapperBuilder.BuildDbColumnName(schemaMapper.AvailableField.Name, storageField.Name);
                var columnActual = columnExpected;

                if (!storageField.IsQuotedName)
                {
                    columnActual = columnActual.ToLower();
                }

                // The availability column gets the same checks as the identity column: it must
                // exist, be NOT NULL and have no character length.
                m_text.AppendLine(@"            #region " + columnExpected);
            m_text.AppendLine(@"");
            m_text.AppendLine(@"            {");
            m_text.AppendLine(@"                Assert.IsTrue(columns.ContainsKey(@""" + columnActual + @"""), @""" + columnExpected + @""" + Environment.NewLine + columnsText);");
            m_text.AppendLine(@"                var columnInfo = columns[@""" + columnActual + @"""];");
            m_text.AppendLine(@"                columns.Remove(@""" + columnActual + @""");");
            m_text.AppendLine(@"                Assert.IsFalse(columnInfo.IsNullable, columnsText);");
            m_text.AppendLine(@"                Assert.IsNull(columnInfo.MaxLength, columnsText);");
            m_text.AppendLine(@"            }");
            m_text.AppendLine(@"");
                m_text.AppendLine(@"            #endregion");
                m_text.AppendLine(@"");
            }

            if (schemaMapper.RevisionField != null)
            {
                // The revision column is checked the same way: it must exist, be NOT NULL and have
                // no character length.
                var storageField = (SchemaMapperRevisionFieldStoragePostgreSql)schemaMapper.RevisionField.Storage;

                var columnExpected = SchemaMapperBuilder.BuildDbColumnName(schemaMapper.RevisionField.Name, storageField.Name);
                var columnActual = columnExpected;

                if (!storageField.IsQuotedName)
                {
                    columnActual = columnActual.ToLower();
                }

                // The region name uses the unlowered column name, as for the other columns.
                m_text.AppendLine(@"            #region " + columnExpected);
                m_text.AppendLine(@"");
                m_text.AppendLine(@"            {");
                m_text.AppendLine(@"                Assert.IsTrue(columns.ContainsKey(@""" + columnActual + @"""), @""" + columnExpected + @""" + Environment.NewLine + columnsText);");
                m_text.AppendLine(@"                var columnInfo = columns[@""" + columnActual + @"""];");
                m_text.AppendLine(@"                columns.Remove(@""" + columnActual + @""");");
                m_text.AppendLine(@"                Assert.IsFalse(columnInfo.IsNullable, columnsText);");
                m_text.AppendLine(@"                Assert.IsNull(columnInfo.MaxLength, columnsText);");
                m_text.AppendLine(@"            }");
                m_text.AppendLine(@"");
                m_text.AppendLine(@"            #endregion");
                m_text.AppendLine(@"");
            }

            // The text is rebuilt from the remaining entries, so a failure lists only the columns
            // the model does not describe.
            m_text.AppendLine(@"            columnsText = ""{"" + Environment.NewLine + columns.Count + Environment.NewLine + columns.Aggregate("""", (current, entry) => current + ($""[{entry.Key}] = [{entry.Value.ColumnName} , {entry.Value.IsNullable} , ({entry.Value.MaxLength})]"" + Environment.NewLine)) + ""}"";");
            // Zero remaining columns means each database column matched a field, the identity,
            // availability or revision column.
            m_text.AppendLine(@"            Assert.AreEqual(0, columns.Count, columnsText);");
            m_text.AppendLine(@"        }");
            m_text.AppendLine(@"");
        }

        /// <summary>
        /// Expected character_maximum_length for a column. bytea reports none, so any size is
        /// dropped, and char without a size means char(1) in PostgreSQL, so it becomes 1. Examples:
        /// (50, Varchar) gives 50, (10, Bytea) gives null, (null, Char) gives 1, (null, Text) gives
        /// null.
        /// </summary>
        [CanBeNull]
        private int? GetColumnMaxSize([CanBeNull] int? size, NpgsqlTypes.NpgsqlDbType type)
        {
            var result = size;

            if (type == NpgsqlTypes.NpgsqlDbType.Bytea)
            {
                result = null;
            }

            // The Char default applies only when the result is still null, so an explicit char
            // size such as 3 stays 3.
            if ((result == null) && (type == NpgsqlTypes.NpgsqlDbType.Char))
            {
                result = 1;
            }

            return (result);
        }
    }
}
