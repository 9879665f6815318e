/*
 * Builds, as one C# source string, an NUnit test suite for SQL Server mapper implementations
 * described by a SchemaMappers model. Generate first writes a shared AutoTestsMappersContext that
 * holds one lazily created, persisted test object per mapper. It then writes an abstract
 * BaseAutoTestsMapper fixture that owns the mappers and their dependencies, and one derived
 * fixture per mapper through GenerateMapperTests. Each per-mapper fixture gets bulk-insert,
 * create-and-read, optional sequence and column-schema tests, followed by its random-DTO factory
 * and equality asserts. All writers append to the m_text builder, which exists only during one
 * Generate call, so the private methods work only when called from inside it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор кода тестов реализаций мапперов.
    /// </summary>
    public class SqlServerMappersTestsCodeGenerator
    {
        /// <summary>
        /// Output buffer shared by Generate and every private writer. Generate creates it and sets
        /// it back to null when done, so two Generate calls running at once on the same instance
        /// would write into one buffer.
        /// </summary>
        private StringBuilder m_text;

        /// <summary>
        /// Генерация кода тестов.
        /// </summary>
        public string Generate(SchemaMappers schemaMappers)
        {
            if (schemaMappers == null) throw new ArgumentNullException(nameof(schemaMappers));

            // A fresh builder per call means each returned string contains only this call's
            // output.
            m_text = new StringBuilder();

            // The emitted header records this generator's full type name, so a reader of the
            // generated file can find the code that writes it.
            m_text.AppendLine("/*");
            m_text.AppendLine("* Файл создан автоматически. Не редактировать вручную.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Тесты реализаций мапперов.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Генератор - " + GetType().FullName);
            m_text.AppendLine("*");
            m_text.AppendLine("*/");

            // The last entry is an alias, so the generated Base_SetUp can write new __Mappers(...)
            // and reach the Mappers class in whatever implementation namespace the schema
            // configures. The interfaces namespace is likewise taken from the schema settings.
            m_text.Append(new UsingBuilder()
                               .Add("System")
                               .Add("System.Collections.Generic")
                               .Add("System.Data")
                               .Add("System.Linq")
                               .Add("System.Threading")
                               .Add("NUnit.Framework")
                               .Add("System.Diagnostics.CodeAnalysis")
                               .Add("SydeVia.Wattle3.Utils")
                               .Add("SydeVia.Wattle3.DomainObjects.Common")
                               .Add("SydeVia.Wattle3.DomainObjects.Interfaces")
                               .Add("SydeVia.Wattle3.Mappers")
                               .Add("SydeVia.Wattle3.Mappers.SqlServer")
                               .Add("SydeVia.Wattle3.Testing")
                               .Add("SydeVia.Wattle3.Mappers.Interfaces")
                               .Add("SydeVia.Wattle3.CodeGeneration.Generators")
                               .Add("SydeVia.Wattle3.Common.Interfaces")
                               .Add(schemaMappers.CodeGeneration.MappersIntefacesNamespaceName)
                               .Add("__Mappers = " + schemaMappers.CodeGeneration.MappersImplementsNamespaceName + ".Mappers")
                               .Release());

            m_text.AppendLine("");
            // CS1591 is the compiler's missing-XML-comment warning. Disabling it lets the
            // generated public members build without documentation.
            m_text.AppendLine("#pragma warning disable 1591");
            m_text.AppendLine("");
            m_text.AppendLine("// ReSharper disable once CheckNamespace");
            // The namespace for the generated tests comes from the schema settings, and every
            // class written below goes inside it.
            m_text.AppendLine("namespace " + schemaMappers.CodeGeneration.MappersTestsNamespaceName);
            m_text.AppendLine("{");
            m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
            // The class is emitted partial, as are the hooks inside it, so hand-written companion
            // files can add behaviour without editing this generated output.
            m_text.AppendLine("    public partial class AutoTestsMappersContext : BaseAutoTestsMappersContext");
            m_text.AppendLine("    {");

            // The builder handed over here is m_text itself. The lines written through codeText
            // therefore fall between the class opening written just above and the closing brace
            // appended after both loops.
            var codeText = new MapperCodeText(m_text, 0);

            // First pass: for each mapper, a protected field that caches its persisted test object
            // and a flag that is true only while that object is being built.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // Both members are named from the mapper's actual DTO type name: the cache field
                // through AsPrivateFieldName, and the flag as m_init plus that name. The property
                // getter written in the second pass refers to them by the same rule, so the two
                // must stay in step.
                codeText
                    .Line("/// <summary>", false)
                    .Line("/// Объект тестовой среды.", false)
                    .Line(CodeGeneratorHelpers.GetDocCommentBody(string.Empty, schemaMapper.Description), false)
                    .Line("/// </summary>", false)
                    .Line("// ReSharper disable once InconsistentNaming", false)
                    .Line("protected " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " " + CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + ";", false)
                    .Line()
                    .Line("/// <summary>", false)
                    .Line("/// Признак процесса создания объекта тестовой среды.", false)
                    .Line(CodeGeneratorHelpers.GetDocCommentBody(string.Empty, schemaMapper.Description), false)
                    .Line("/// </summary>", false)
                    .Line("// ReSharper disable once InconsistentNaming", false)
                    .Line("protected bool m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + ";", false)
                    .Line();
            }

            // The constructor only forwards the mappers to the base class. Test objects are
            // created lazily by the properties written next, not here.
            codeText
                .Line("public AutoTestsMappersContext(IMappers mappers) : base(mappers)", false)
                .BeginScope()
                .Line("/* NONE */", false)
                .EndScope(1)
                .Line();

            // Second pass: for each mapper, a static partial hook for adjusting the random new DTO
            // and a public property that persists one test object on its first read and returns
            // the cached one afterwards.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // The generated getter runs under lock (m_lockObject). C# locks are re-entrant on
                // the same thread, so the lock alone cannot stop the getter being re-entered while
                // GetRandomNew or DoGetRandomNew builds the DTO; the m_init flag does that and
                // throws instead of recursing. The finally block clears the flag even when
                // creation fails. The field then stays null, so a later read tries again. The
                // object is inserted with mapper.New in its own session, and that session is
                // committed before the object is returned.
                codeText
                    .Line("/// <summary>", false)
                    .Line("/// Cтратегия обработки параметров создания объекта тестовой среды.", false)
                    .Line(CodeGeneratorHelpers.GetDocCommentBody(string.Empty, schemaMapper.Description), false)
                    .Line("/// </summary>", false)
                    .Line("// ReSharper disable once PartialMethodWithSinglePart", false)
                    .Line("static partial void DoGetRandomNew" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " dto, AutoTestsMappersContext context);", false)
                    .Line()
                    .Line("/// <summary>", false)
                    .Line("/// Получение/Установка объекта тестовой среды.", false)
                    .Line(CodeGeneratorHelpers.GetDocCommentBody(string.Empty, schemaMapper.Description), false)
                    .Line("/// </summary>", false)
                    .Line("// ReSharper disable once UnusedMember.Global", false)
                    .Line("public virtual " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " " + CodeGeneratorHelpers.AsPublicFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)), false)
                    .BeginScope()
                    .Line("get", false)
                    .BeginScope()
                    .Line("lock (m_lockObject)", false)
                    .BeginScope()
                    .Line("if (m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + ")", false)
                    .BeginScope()
                    .Line("throw new InvalidOperationException(\"Рекуcия для '" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "'.\");", false)
                    .EndScope(1)
                    .Line()
                    .Line("m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " = true;", false)
                    .Line("try", false)
                    .BeginScope()
                    .Line("if (" + CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + " == null)", false)
                    .BeginScope()
                    .Line("var dtoNew = " + CodeGeneratorHelpers.GetMapperTestTypeName(schemaMapper.Name) + ".GetRandomNew(this);", false)
                    .Line("DoGetRandomNew" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "(dtoNew, this);", false)
                    .Line("// ReSharper disable once ConvertToUsingDeclaration", false)
                    .Line("using (var session = Mappers.OpenSession())", false)
                    .BeginScope()
                    .Line("var mapper = Mappers.GetMapper<" + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + ">();", false)
                    .Line(CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + " = mapper.New(session, dtoNew);", false)
                    .Line(string.Empty, false)
                    .Line("session.Commit();", false)
                    .EndScope(2)
                    .Line()
                    .Line("return (" + CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + ");", false)
                    .EndScope(1)
                    .Line("finally", false)
                    .BeginScope()
                    .Line("m_init" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " = false;", false)
                    .EndScope(3)
                    .Line("set", false)
                    .BeginScope()
                    .Line("lock (m_lockObject)", false)
                    .BeginScope()
                    .Line(CodeGeneratorHelpers.AsPrivateFieldName(CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name)) + " = value;", false)
                    .EndScope(3)
                    .Line();
            }

            // This closes AutoTestsMappersContext. Everything after this is written straight to
            // m_text at fixed indentation.
            m_text.AppendLine("    }");
            m_text.AppendLine("");
            m_text.AppendLine("    [TestFixture]");
            m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
            m_text.AppendLine("    public abstract partial class BaseAutoTestsMapper");
            m_text.AppendLine("    {");
            m_text.AppendLine("        // ReSharper disable once UnusedMember.Global");
            // The emitted Random is per thread and seeded from a new Guid's hash. Tests running on
            // different threads therefore neither share one instance nor start from the same seed.
            m_text.AppendLine("        public static readonly ThreadLocal<Random> Random = new ThreadLocal<Random>(() => new Random(Guid.NewGuid().GetHashCode()));");
            m_text.AppendLine("");
            m_text.AppendLine("        protected IMappers m_mappers;");
            m_text.AppendLine("        protected string m_dbConnectionString;");
            m_text.AppendLine("        protected IMappersExceptionPolicy m_mappersExceptionPolicy;");
            m_text.AppendLine("        protected ITimeService m_timeService;");
            m_text.AppendLine("        protected object m_context;");
            m_text.AppendLine("        protected object m_contextMappers;");
            m_text.AppendLine("");
            // Base_SetUp builds each dependency only while its field is still null, so
            // DoBase_BeginSetUp can assign its own time service, exception policy, mappers or
            // context before the defaults apply. The order matters: the mappers take the policy
            // and time service, and the context takes the mappers. Initialize is called only if
            // the mappers implement IMappersInitializer. DoBase_EndSetUp runs last, with
            // everything in place.
            m_text.AppendLine("        [SetUp]");
            m_text.AppendLine("        [SuppressMessage(\"ReSharper\", \"ConvertIfStatementToNullCoalescingAssignment\")]");
            m_text.AppendLine("        public void Base_SetUp()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            DoBase_BeginSetUp();");
            m_text.AppendLine("            if (m_timeService == null)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                m_timeService = new TimeService();");
            m_text.AppendLine("            }");
            m_text.AppendLine("            if (m_mappersExceptionPolicy == null)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                m_mappersExceptionPolicy = new MappersExceptionPolicy();");
            m_text.AppendLine("            }");
            m_text.AppendLine("            if (m_mappers == null)");
            m_text.AppendLine("            {");
            // m_dbConnectionString and m_contextMappers are not assigned anywhere in this emitted
            // class. Whatever a derived class or DoBase_BeginSetUp stores in them is what the
            // mappers receive.
            m_text.AppendLine("                m_mappers = new __Mappers(m_mappersExceptionPolicy, m_dbConnectionString, m_timeService, WellknownInfrastructureMonitors.Mappers, WellknownInfrastructureMonitors.GetDisplayName(WellknownInfrastructureMonitors.Mappers), WellknownInfrastructureMonitors.GetDisplayName(WellknownInfrastructureMonitors.Mappers), context: m_contextMappers);");
            m_text.AppendLine("            }");
            m_text.AppendLine("            (m_mappers as IMappersInitializer)?.Initialize();");
            m_text.AppendLine("            if (m_context == null)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                m_context = new AutoTestsMappersContext(m_mappers);");
            m_text.AppendLine("            }");
            m_text.AppendLine("            DoBase_EndSetUp();");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            // Base_TearDown releases in the reverse order of construction: context, mappers,
            // policy, then time service. It nulls each field, so the next Base_SetUp builds fresh
            // instances instead of reusing disposed ones. DoBase_TearDown runs first, while all of
            // them are still alive.
            m_text.AppendLine("        [TearDown]");
            m_text.AppendLine("        public void Base_TearDown()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            DoBase_TearDown();");
            m_text.AppendLine("            (m_context as IDisposable).SilentDispose();");
            m_text.AppendLine("            m_context = null;");
            m_text.AppendLine("            m_mappers.SilentDispose();");
            m_text.AppendLine("            m_mappers = null;");
            m_text.AppendLine("            m_mappersExceptionPolicy.SilentDispose();");
            m_text.AppendLine("            m_mappersExceptionPolicy = null;");
            m_text.AppendLine("            m_timeService.SilentDispose();");
            m_text.AppendLine("            m_timeService = null;");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        partial void DoBase_BeginSetUp();");
            m_text.AppendLine("");
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        partial void DoBase_EndSetUp();");
            m_text.AppendLine("");
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        partial void DoBase_TearDown();");
            m_text.AppendLine("    }");
            m_text.AppendLine("");

            // Each mapper gets its own fixture class, appended inside the same namespace before
            // the namespace brace is closed.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                GenerateMapperTests(schemaMappers, schemaMapper);
            }

            m_text.AppendLine("}");

            // The builder is released, so the instance holds no output between calls.
            var text = m_text.ToString();
            m_text = null;

            return (text);
        }

        /// <summary>
        /// Writes one fixture class, derived from BaseAutoTestsMapper, for a single mapper. NUnit
        /// runs the base class's SetUp before the derived one, so m_mappers already exists when
        /// this fixture's SetUp asks it for the mapper. The test methods come from four helper
        /// writers in a fixed order. They are followed by the static GetRandomNew factory and two
        /// AssertAreEqual overloads that those tests call.
        /// </summary>
        private void GenerateMapperTests(SchemaMappers schemaMappers, SchemaMapper schemaMapper)
        {
            m_text.AppendLine("    /// <summary>");
            m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
            m_text.AppendLine("    /// </summary>");
            m_text.AppendLine("    [TestFixture]");
            m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
            m_text.AppendLine("    public partial class " + CodeGeneratorHelpers.GetMapperTestTypeName(schemaMapper.Name) + " : BaseAutoTestsMapper");
            m_text.AppendLine("    {");
            m_text.AppendLine("        #region Private Class SqlServerColumnInfo");
            m_text.AppendLine("");
            // SqlServerColumnInfo carries the three INFORMATION_SCHEMA values the column test
            // compares: name, nullability and character maximum length.
            m_text.AppendLine("        private class SqlServerColumnInfo");
            m_text.AppendLine("        {");
            m_text.AppendLine("            public string ColumnName;");
            m_text.AppendLine("            public bool IsNullable;");
            m_text.AppendLine("            public int? MaxLength;");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            m_text.AppendLine("        #endregion");
            m_text.AppendLine("");
            // m_mapper and m_tableName are per-fixture state that SetUp fills and the generated
            // tests read.
            m_text.AppendLine("        protected " + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + " m_mapper;");
            m_text.AppendLine("        protected string m_tableName;");
            m_text.AppendLine("");
            m_text.AppendLine("        [SetUp]");
            m_text.AppendLine("        public void SetUp()");
            m_text.AppendLine("        {");
            // The mapper is fetched through its WellknownMappers entry and cast to its interface
            // type. A registry entry of another type therefore fails at SetUp rather than inside a
            // test.
            m_text.AppendLine("            m_mapper = (" + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + ") m_mappers.GetMapper(WellknownMappers." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ");");
            // This cast requires SQL Server storage on the mapper. Any other storage type throws
            // InvalidCastException here, and Generate stops with a partly written buffer.
            var mapperStorage = (SchemaMapperStorageSqlServer)schemaMapper.Storage;
            // The table name is resolved now, at generation time, from the mapper name and storage
            // name. It is baked into the test as a string literal that Test_Validate_Columns later
            // queries.
            m_text.AppendLine("            m_tableName = \"" + SchemaMapperBuilder.BuildDbTableName(schemaMapper.Name, mapperStorage.Name) + "\";");
            m_text.AppendLine("            DoSetUp();");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            m_text.AppendLine("        [TearDown]");
            m_text.AppendLine("        public void TearDown()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            DoTearDown();");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            // These partial hooks have no body in the generated file. If no other part of the
            // class supplies one, the compiler removes the calls, so the tests run with the
            // default behaviour.
            m_text.AppendLine("        static partial void DoGetRandomNew(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " dto, object context);");
            m_text.AppendLine("");
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        static partial void DoBulkInsert(List<" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "> dtos, object context);");
            m_text.AppendLine("");
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        static partial void DoAssertAreEqual(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " actual, object context);");
            m_text.AppendLine("");
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        static partial void DoAssertAreEqual(" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " actual, object context);");
            m_text.AppendLine("");
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        partial void DoSetUp();");
            m_text.AppendLine("");
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        partial void DoTearDown();");
            m_text.AppendLine("");
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        partial void DoTest_New_Get();");
            m_text.AppendLine("");
            m_text.AppendLine("        // ReSharper disable once PartialMethodWithSinglePart");
            m_text.AppendLine("        partial void DoValidate_Columns(Dictionary<string, SqlServerColumnInfo> columns);");
            m_text.AppendLine("");

            // The test methods appear in the class in this order. GenerateMapperTestsGetNextId may
            // write nothing.
            GenerateMapperTestsBulkInsert(schemaMappers, schemaMapper);
            GenerateMapperTestsNewGet(schemaMappers, schemaMapper);
            GenerateMapperTestsGetNextId(schemaMappers, schemaMapper);
            GenerateMapperTestsColumns(schemaMappers, schemaMapper);

            // GetRandomNew is public and static, so AutoTestsMappersContext can call it through
            // the fixture type name when it persists a test object.
            m_text.AppendLine("        public static " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " GetRandomNew(object context)");
            m_text.AppendLine("        {");
            m_text.AppendLine("#pragma warning disable IDE0017 // Simplify object initialization");
            m_text.AppendLine("            // ReSharper disable once UseObjectOrCollectionInitializer");
            m_text.AppendLine("            var result = new " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "();");
            m_text.AppendLine("#pragma warning restore IDE0017 // Simplify object initialization");
            m_text.AppendLine("");

            // Each field set through New gets a random value from SqlServerRandomValuesProvider.
            // The value is typed with the field's CLR type and constrained by its SQL Server type,
            // nullability and size. Fields flagged NotUseNew are left at their defaults.
            foreach (var schemaMapperField in schemaMapper.Fields)
            {
                if (schemaMapperField.NotUseNew)
                {
                    continue;
                }

                var storage = (SchemaMapperFieldStorageSqlServer)schemaMapperField.Storage;

                // The argument list is the type literal, then ", true" when the column is
                // nullable, then the size. For an NVarChar of size 50 this gives the literal,
                // true, 50 when nullable, and the literal, size: 50 when not. Without a size it is
                // just the literal plus the optional true.
                var args = CodeGeneratorHelpers.GetSqlDbTypeLiteral(storage.Type);
                args += storage.IsNull ? ", true" : string.Empty;

                if (storage.Size.HasValue)
                {
                    if (storage.IsNull)
                    {
                        args += ", ";
                    }
                    else
                    {
                        args += ", size: ";
                    }

                    // Invariant culture keeps the emitted number free of locale-specific
                    // formatting, so the generated source is the same on any machine.
                    args += storage.Size.Value.ToString(CultureInfo.InvariantCulture);
                }

                m_text.AppendLine("            result." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapperField.Name) + " = SqlServerRandomValuesProvider.GetRandomValue<" + CodeGeneratorHelpers.GetTypeName(schemaMapperField.Type) + ">(" + args + ");");
            }

            // When DeleteMode is Available, AvailableField is set to true on every random DTO. The
            // asserts below compare that field as well.
            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
            {
                m_text.AppendLine("            result." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + " = true;");
            }

            m_text.AppendLine("");
            // The per-fixture DoGetRandomNew hook runs after all random values are assigned, so it
            // can override any of them.
            m_text.AppendLine("            DoGetRandomNew(result, context);");
            m_text.AppendLine("");
            m_text.AppendLine("            return (result);");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            // This overload compares a new DTO with a stored object, so it skips NotUseNew fields,
            // which GetRandomNew leaves unset.
            m_text.AppendLine("        public static void AssertAreEqual(" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " actual, object context)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            Assert.IsNotNull(expected);");
            m_text.AppendLine("            Assert.IsNotNull(actual);");
            m_text.AppendLine("");

            foreach (var schemaMapperField in schemaMapper.Fields)
            {
                if (schemaMapperField.NotUseNew)
                {
                    continue;
                }

                m_text.AppendLine("            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapperField.Name) + ", actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapperField.Name) + ");");
            }

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
            {
                m_text.AppendLine("            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ", actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ");");
            }

            m_text.AppendLine("");
            m_text.AppendLine("            DoAssertAreEqual(expected, actual, context);");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
            // This actual-to-actual overload compares every field, including NotUseNew ones. It is
            // used to check that an object read back matches the one New returned.
            m_text.AppendLine("        public static void AssertAreEqual(" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " expected, " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " actual, object context)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            Assert.IsNotNull(expected);");
            m_text.AppendLine("            Assert.IsNotNull(actual);");
            m_text.AppendLine("");

            foreach (var schemaMapperField in schemaMapper.Fields)
            {
                m_text.AppendLine("            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapperField.Name) + ", actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapperField.Name) + ");");
            }

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
            {
                m_text.AppendLine("            Assert.AreEqual(expected." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ", actual." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ");");
            }

            m_text.AppendLine("");
            m_text.AppendLine("            DoAssertAreEqual(expected, actual, context);");
            m_text.AppendLine("        }");
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Emits a parameterised test that inserts 0, 1, 3 or 20 random records in one committed
        /// session, then reads each back by Id in a second session. Ids are assigned as i + 1, so a
        /// size of 3 inserts Ids 1, 2 and 3. The zero case runs BulkInsert on an empty list and
        /// reads nothing back. DoBulkInsert sees the full list before insertion.
        /// </summary>
        private void GenerateMapperTestsBulkInsert(SchemaMappers schemaMappers, SchemaMapper schemaMapper)
        {
            m_text.AppendLine("        [Test]");
            // Category and timeout come from the schema's code-generation settings. The category
            // is written through GetStringLiteral and the timeout as invariant digits.
            m_text.AppendLine("        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + ")]");
            m_text.AppendLine("        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + ")]");
            m_text.AppendLine("        [TestCase(0)]");
            m_text.AppendLine("        [TestCase(1)]");
            m_text.AppendLine("        [TestCase(3)]");
            m_text.AppendLine("        [TestCase(20)]");
            m_text.AppendLine("        [Description(\"Массовая вставка записей\")]");
            m_text.AppendLine("        public void Test_BulkInsert(int size)");
            m_text.AppendLine("        {");
            m_text.AppendLine("            var templates = new List<" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + ">();");
            m_text.AppendLine("            for (var i = 0; i < size; i++)");
            m_text.AppendLine("            {");
            // Every record comes from the same GetRandomNew the other tests use, with m_context
            // passed through for the hooks.
            m_text.AppendLine("                var template = GetRandomNew(m_context);");
            m_text.AppendLine("                template.Id = i + 1;");
            m_text.AppendLine("                templates.Add(template);");
            m_text.AppendLine("            }");
            m_text.AppendLine("");
            m_text.AppendLine("            DoBulkInsert(templates, m_context);");
            m_text.AppendLine("");
            m_text.AppendLine("            // ReSharper disable once ConvertToUsingDeclaration");
            m_text.AppendLine("            using (var session = m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            m_text.AppendLine("                m_mapper.BulkInsert(session, templates);");
            m_text.AppendLine("");
            m_text.AppendLine("                session.Commit();");
            m_text.AppendLine("            }");
            m_text.AppendLine("");
            m_text.AppendLine("            // ReSharper disable once ConvertToUsingDeclaration");
            m_text.AppendLine("            using (var mappersSession = m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            m_text.AppendLine("                foreach (var template in templates)");
            m_text.AppendLine("                {");
            m_text.AppendLine("                    var data = m_mapper.Get(mappersSession, template.Id);");
            m_text.AppendLine("                    AssertAreEqual(template, data, m_context);");
            m_text.AppendLine("                }");
            m_text.AppendLine("            }");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Emits a sequence test only when the identity field's SQL Server storage names a
        /// sequence; otherwise nothing is written. The test takes a base value, then for i from 0
        /// to 2 draws two values in a session disposed without Commit and two in a committed
        /// session. It expects consecutive numbers throughout: with base 100 it expects 101 to 104,
        /// then 105 to 108, then 109 to 112. So values drawn in an uncommitted session are expected
        /// to stay consumed.
        /// </summary>
        private void GenerateMapperTestsGetNextId(SchemaMappers schemaMappers, SchemaMapper schemaMapper)
        {
            // The identity storage is cast to the SQL Server type before its SequenceName is read.
            if (((SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage).SequenceName == null)
            {
                return;
            }

            m_text.AppendLine("        [Test]");
            m_text.AppendLine("        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + ")]");
            m_text.AppendLine("        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + ")]");
            m_text.AppendLine("        [Description(\"Получение следующего значения идентити из последовательности\")]");
            m_text.AppendLine("        public void Test_GetNextId()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            long baseValue;");
            m_text.AppendLine("            using (var session = m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            m_text.AppendLine("                baseValue = m_mapper.GetNextId(session);");
            m_text.AppendLine("            }");
            m_text.AppendLine("");
            m_text.AppendLine("            for (var i = 0; i < 3; i++)");
            m_text.AppendLine("            {");
            m_text.AppendLine("                using (var session = m_mappers.OpenSession())");
            m_text.AppendLine("                {");
            // Each outer iteration draws four values, which gives the i * 4 step in every expected
            // number.
            m_text.AppendLine("                    Assert.AreEqual(baseValue + 1 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine("                    Assert.AreEqual(baseValue + 2 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine("                }");
            m_text.AppendLine("");
            m_text.AppendLine("                using (var session = m_mappers.OpenSession())");
            m_text.AppendLine("                {");
            m_text.AppendLine("                    Assert.AreEqual(baseValue + 3 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine("                    Assert.AreEqual(baseValue + 4 + i * 4, m_mapper.GetNextId(session));");
            m_text.AppendLine("");
            m_text.AppendLine("                    session.Commit();");
            m_text.AppendLine("                }");
            m_text.AppendLine("            }");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Emits the create-and-read test. A random DTO is passed to New and compared with the
        /// returned object in the same session before Commit. A second session then reads it by
        /// template.Id and compares it with both the template and the object New returned.
        /// DoTest_New_Get runs first, before any data is generated.
        /// </summary>
        private void GenerateMapperTestsNewGet(SchemaMappers schemaMappers, SchemaMapper schemaMapper)
        {
            m_text.AppendLine("        [Test]");
            m_text.AppendLine("        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + ")]");
            m_text.AppendLine("        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + ")]");
            m_text.AppendLine("        [Description(\"Создание и Получение\")]");
            m_text.AppendLine("        public void Test_New_Get()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            DoTest_New_Get();");
            m_text.AppendLine("");
            m_text.AppendLine("            var template = GetRandomNew(m_context);");
            m_text.AppendLine("            " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " dataNew;");
            m_text.AppendLine("            // ReSharper disable once ConvertToUsingDeclaration");
            m_text.AppendLine("            using (var session = m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            m_text.AppendLine("                dataNew = m_mapper.New(session, template);");
            m_text.AppendLine("                AssertAreEqual(template, dataNew, m_context);");
            m_text.AppendLine("");
            m_text.AppendLine("                session.Commit();");
            m_text.AppendLine("            }");
            m_text.AppendLine("");
            m_text.AppendLine("            // ReSharper disable once ConvertToUsingDeclaration");
            m_text.AppendLine("            using (var mappersSession = m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            m_text.AppendLine("                var data = m_mapper.Get(mappersSession, template.Id);");
            m_text.AppendLine("                AssertAreEqual(template, data, m_context);");
            m_text.AppendLine("                AssertAreEqual(dataNew, data, m_context);");
            m_text.AppendLine("            }");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Emits a test that reads the real table's columns from INFORMATION_SCHEMA.COLUMNS into a
        /// dictionary keyed by column name. For each expected column it asserts the column exists,
        /// removes it, and checks its nullability and maximum length. Removing entries as it goes
        /// lets the final assert require an empty dictionary, so a table column that no field
        /// accounts for fails the test. Ordinary fields are checked first, then the identity,
        /// availability and revision columns.
        /// </summary>
        private void GenerateMapperTestsColumns(SchemaMappers schemaMappers, SchemaMapper schemaMapper)
        {
            m_text.AppendLine("        [Test]");
            m_text.AppendLine("        [Category(" + CodeGeneratorHelpers.GetStringLiteral(schemaMappers.CodeGeneration.UnitTestCategoryName) + ")]");
            m_text.AppendLine("        [Timeout(" + schemaMappers.CodeGeneration.UnitTestTimeout.ToString(CultureInfo.InvariantCulture) + ")]");
            m_text.AppendLine("        [Description(\"Проверка совпадения колонок маппера с реальной БД\")]");
            m_text.AppendLine("        public void Test_Validate_Columns()");
            m_text.AppendLine("        {");
            m_text.AppendLine("            var columns = new Dictionary<string, SqlServerColumnInfo>();");
            m_text.AppendLine("            // ReSharper disable once ConvertToUsingDeclaration");
            m_text.AppendLine("            using (var session = (ISqlServerMappersSession) m_mappers.OpenSession())");
            m_text.AppendLine("            {");
            m_text.AppendLine("                using (var command = session.CreateCommand())");
            m_text.AppendLine("                {");
            m_text.AppendLine("                    command.CommandType = CommandType.Text;");
            // The query filters by TABLE_NAME only, using the name SetUp assigned.
            m_text.AppendLine("                    command.CommandText = $@\"SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = N'{m_tableName}'\";");
            m_text.AppendLine("");
            m_text.AppendLine("                    using (var reader = command.ExecuteReader())");
            m_text.AppendLine("                    {");
            m_text.AppendLine("                        while (reader.Read())");
            m_text.AppendLine("                        {");
            m_text.AppendLine("                            var indexMaxLength = reader.GetOrdinal(@\"CHARACTER_MAXIMUM_LENGTH\");");
            m_text.AppendLine("                            var columnInfo =");
            m_text.AppendLine("                                new SqlServerColumnInfo");
            m_text.AppendLine("                                {");
            m_text.AppendLine("                                    ColumnName = reader.GetString(reader.GetOrdinal(@\"COLUMN_NAME\")),");
            m_text.AppendLine("                                    IsNullable = (reader.GetString(reader.GetOrdinal(@\"IS_NULLABLE\")) == @\"YES\"),");
            // CHARACTER_MAXIMUM_LENGTH is NULL for types without a character length, so MaxLength
            // stays null for them.
            m_text.AppendLine("                                    MaxLength = reader.IsDBNull(indexMaxLength) ? (int?) null : reader.GetInt32(indexMaxLength),");
            m_text.AppendLine("                                };");
            // Dictionary.Add throws if the same column name is read twice.
            m_text.AppendLine("                            columns.Add(columnInfo.ColumnName, columnInfo);");
            m_text.AppendLine("                        }");
            m_text.AppendLine("                    }");
            m_text.AppendLine("                }");
            m_text.AppendLine("            }");
            m_text.AppendLine("");
            // DoValidate_Columns sees the whole column set before any check. Anything it adds or
            // removes changes what the later asserts and the final emptiness check see.
            m_text.AppendLine("            DoValidate_Columns(columns);");
            m_text.AppendLine("");
            // columnsText lists every column read, with the count first. It is passed as the
            // message to each assert, so a failure shows the whole table layout.
            m_text.AppendLine("            var columnsText = \"{\" + Environment.NewLine + columns.Count + Environment.NewLine + columns.Aggregate(\"\", (current, entry) => current + ($\"[{entry.Key}] = [{entry.Value.ColumnName} , {entry.Value.IsNullable} , ({entry.Value.MaxLength})]\" + Environment.NewLine)) + \"}\";");
            m_text.AppendLine("");

            foreach (var schemaMapperField in schemaMapper.Fields)
            {
                var storage = (SchemaMapperFieldStorageSqlServer)schemaMapperField.Storage;

                // The expected column name is computed at generation time from the field name and
                // its storage name. It is written into the test as a verbatim string literal.
                var columnName = SchemaMapperBuilder.BuildDbColumnName(schemaMapperField.Name, storage.Name);

                m_text.AppendLine("            #region " + columnName);
                m_text.AppendLine("");
                m_text.AppendLine("            {");
                m_text.AppendLine("                Assert.IsTrue(columns.ContainsKey(@\"" + columnName + "\"), @\"" + columnName + "\" + Environment.NewLine + columnsText);");
                m_text.AppendLine("                var columnInfo = columns[@\"" + columnName + "\"];");
                m_text.AppendLine("                columns.Remove(@\"" + columnName + "\");");

                // The nullability expected in the database follows the field's storage IsNull
                // flag.
                if (storage.IsNull)
                {
                    m_text.AppendLine("                Assert.IsTrue(columnInfo.IsNullable, columnsText);");
                }
                else
                {
                    m_text.AppendLine("                Assert.IsFalse(columnInfo.IsNullable, columnsText);");
                }

                // The size check has three outcomes. If a size is known, explicitly or from
                // GetColumnMaxSize, the column length must equal it: NVarChar(100) expects 100,
                // and Char without a size expects 1. Otherwise VarBinary, VarChar and NVarChar
                // expect -1, the length SQL Server reports for MAX types. Any other type, such as
                // Int, expects no length.
                var size = GetColumnMaxSize(storage.Size, storage.Type);

                if (size.HasValue)
                {
                    m_text.AppendLine("                Assert.IsNotNull(columnInfo.MaxLength, columnsText);");
                    m_text.AppendLine("                Assert.AreEqual(" + size.Value.ToString(CultureInfo.InvariantCulture) + ", columnInfo.MaxLength, columnsText);");
                }
                else if (storage.Type == SqlDbType.VarBinary || storage.Type == SqlDbType.VarChar || storage.Type == SqlDbType.NVarChar)
                {
                    m_text.AppendLine("                Assert.IsNotNull(columnInfo.MaxLength, columnsText);");
                    m_text.AppendLine("                Assert.AreEqual(-1, columnInfo.MaxLength, columnsText);");
                }
                else
                {
                    m_text.AppendLine("                Assert.IsNull(columnInfo.MaxLength, columnsText);");
                }

                m_text.AppendLine("            }");
                m_text.AppendLine("");
                m_text.AppendLine("            #endregion");
                m_text.AppendLine("");
            }

            // Identity, availability and revision columns are checked apart from the Fields list.
            // Each must be present, non-nullable and without a character length.
            if (schemaMapper.IdentityField != null)
            {
                var storage = (SchemaMapperIdentityFieldStorageSqlServer)schemaMapper.IdentityField.Storage;

                var columnName = SchemaMapperBuilder.BuildDbColumnName(schemaMapper.IdentityField.Name, storage.Name);

                m_text.AppendLine("            #region " + columnName);
                m_text.AppendLine("");
                m_text.AppendLine("            {");
                m_text.AppendLine("                Assert.IsTrue(columns.ContainsKey(@\"" + columnName + "\"), @\"" + columnName + "\" + Environment.NewLine + columnsText);");
                m_text.AppendLine("                var columnInfo = columns[@\"" + columnName + "\"];");
                m_text.AppendLine("                columns.Remove(@\"" + columnName + "\");");
                m_text.AppendLine("                Assert.IsFalse(columnInfo.IsNullable, columnsText);");
                m_text.AppendLine("                Assert.IsNull(columnInfo.MaxLength, columnsText);");
                m_text.AppendLine("            }");
                m_text.AppendLine("");
                m_text.AppendLine("            #endregion");
                m_text.AppendLine("");
            }

            if (schemaMapper.AvailableField != null)
            {
                var storage = (SchemaMapperAvailableFieldStorageSqlServer)schemaMapper.AvailableField.Storage;

                var columnName = SchemaMapperBuilder.BuildDbColumnName(schemaMapper.AvailableField.Name, storage.Name);

                m_text.AppendLine("            #region " + columnName);
                m_text.AppendLine("");
                m_text.AppendLine("            {");
                m_text.AppendLine("                Assert.IsTrue(columns.ContainsKey(@\"" + columnName + "\"), @\"" + columnName + "\" + Environment.NewLine + columnsText);");
                m_text.AppendLine("                var columnInfo = columns[@\"" + columnName + "\"];");
                m_text.AppendLine("                columns.Remove(@\"" + columnName + "\");");
                m_text.AppendLine("                Assert.IsFalse(columnInfo.IsNullable, columnsText);");
                m_text.AppendLine("                Assert.IsNull(columnInfo.MaxLength, columnsText);");
                m_text.AppendLine("            }");
                m_text.AppendLine("");
                m_text.AppendLine("            #endregion");
                m_text.AppendLine("");
            }

            if (schemaMapper.RevisionField != null)
            {
                var storage = (SchemaMapperRevisionFieldStorageSqlServer)schemaMapper.RevisionField.Storage;

                var columnName = SchemaMapperBuilder.BuildDbColumnName(schemaMapper.RevisionField.Name, storage.Name);

                m_text.AppendLine("            #region " + columnName);
                m_text.AppendLine("");
                m_text.AppendLine("            {");
                m_text.AppendLine("                Assert.IsTrue(columns.ContainsKey(@\"" + columnName + "\"), @\"" + columnName + "\" + Environment.NewLine + columnsText);");
                m_text.AppendLine("                var columnInfo = columns[@\"" + columnName + "\"];");
                m_text.AppendLine("                columns.Remove(@\"" + columnName + "\");");
                m_text.AppendLine("                Assert.IsFalse(columnInfo.IsNullable, columnsText, columnsText);");
                m_text.AppendLine("                Assert.IsNull(columnInfo.MaxLength, columnsText, columnsText);");
                m_text.AppendLine("            }");
                m_text.AppendLine("");
                m_text.AppendLine("            #endregion");
                m_text.AppendLine("");
            }

            // Rebuilt after all removals, so this message lists only the columns the table has
            // beyond the mapper's fields.
            m_text.AppendLine("            columnsText = \"{\" + Environment.NewLine + columns.Count + Environment.NewLine + columns.Aggregate(\"\", (current, entry) => current + ($\"[{entry.Key}] = [{entry.Value.ColumnName} , {entry.Value.IsNullable} , ({entry.Value.MaxLength})]\" + Environment.NewLine)) + \"}\";");
            m_text.AppendLine("            Assert.AreEqual(0, columns.Count, columnsText);");
            m_text.AppendLine("        }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Supplies the length INFORMATION_SCHEMA is expected to report when the storage gives no
        /// size. An explicit size is always returned unchanged, because every branch first checks
        /// HasValue. Image and Text map to int.MaxValue (2147483647), NText to 1024 * 1024 * 1024 -
        /// 1 = 1073741823, Char to 1, and Xml to -1. Any other type without a size returns null,
        /// which the column test then handles by type.
        /// </summary>
        private int? GetColumnMaxSize(int? size, SqlDbType type)
        {
            var result = size;

            if (!result.HasValue && type == SqlDbType.Image)
            {
                result = int.MaxValue;
            }

            if (!result.HasValue && type == SqlDbType.NText)
            {
                result = 1024 * 1024 * 1024 - 1;
            }

            if (!result.HasValue && type == SqlDbType.Text)
            {
                result = int.MaxValue;
            }

            if (!result.HasValue && type == SqlDbType.Char)
            {
                result = 1;
            }

            if (!result.HasValue && type == SqlDbType.Xml)
            {
                result = -1;
            }

            return (result);
        }
    }
}
