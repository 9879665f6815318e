/*
 * Tests the mapper code generators against a sample model file copied next to the test assembly,
 * and against models built from attributed nested classes. Generated code is checked only at the
 * syntax level with Roslyn, by looking for type and method names or exact text fragments. The last
 * test runs the command-line program through its entry point in a temporary folder and checks its
 * files and exit codes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using NpgsqlTypes;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators;
using SydeVia.Wattle3.CodeGeneration.Generators.Mappers;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;
using Xunit;

namespace SydeVia.Wattle3.Tests
{
    public class CodeGenerationTests
    {
        /// <summary>
        /// The sample file must be copied to the test output folder; every helper and the
        /// command-line test read it from there.
        /// </summary>
        internal static readonly string SampleModelPath = Path.Combine(AppContext.BaseDirectory, "sample-model.xml");

        /// <summary>
        /// Each call reads and parses the file again, so every test gets its own model and changes
        /// in one test cannot leak into another.
        /// </summary>
        internal static SchemaModel LoadSample() => SchemaModel.FromXml(File.ReadAllText(SampleModelPath));

        /// <summary>
        /// Single throws if the sample holds no group, or more than one group, for the given
        /// storage.
        /// </summary>
        internal static SchemaMappers Sample(SchemaMapperStorage storage) => LoadSample().Mappers.Single(item => item.Storage == storage);

        /// <summary>
        /// Разбирает сгенерированный код: синтаксических ошибок быть не должно.
        /// </summary>
        internal static CompilationUnitSyntax Parse(string code)
        {
            // Only syntax is checked: unresolved types or members in the generated code pass, and
            // only error-severity diagnostics fail the assertion.
            SyntaxTree tree = CSharpSyntaxTree.ParseText(code);
            Assert.Empty(tree.GetDiagnostics().Where(item => item.Severity == DiagnosticSeverity.Error).Select(item => item.ToString()));
            return tree.GetCompilationUnitRoot();
        }

        internal static List<string> TypeNames<T>(SyntaxNode root)
            where T : BaseTypeDeclarationSyntax
        {
            // DescendantNodes includes nested types, and the list keeps document order, which lets
            // later tests compare names in sequence.
            return root.DescendantNodes().OfType<T>().Select(item => item.Identifier.Text).ToList();
        }

        [Fact]
        public void ModelXmlGivesBackTheSameModel()
        {
            SchemaModel model = LoadSample();
            // The indices below assume this layout: group 0 is SqlServer with Client first, and
            // group 1 is PostgreSql.
            Assert.Equal(2, model.Mappers.Count);
            SchemaMapper client = model.Mappers[0].Mappers[0];
            Assert.Equal("ClientSequence", ((SchemaMapperIdentityFieldStorageSqlServer)client.IdentityField.Storage).SequenceName);
            Assert.True(client.RevisionField.IsVersion);
            Assert.Equal(SchemaMapperDeleteMode.AllowSoft, client.DeleteMode);
            Assert.Equal(SchemaMapperFieldUpdateMode.NeverUpdate, model.Mappers[0].Mappers[1].Fields[0].UpdateMode);
            Assert.True(((SchemaMapperFieldStoragePostgreSql)model.Mappers[1].Mappers[0].Fields[0].Storage).IsQuotedName);

            string xml = model.ToXml();
            SchemaModel read = SchemaModel.FromXml(xml);
            // Round trip is checked as exact text equality, so write, read and write again, and
            // the same for a clone, must give identical XML.
            Assert.Equal(xml, read.ToXml());
            Assert.Equal(xml, read.Clone().ToXml());

            // Each case edits the XML text, so it relies on the exact attribute text being
            // present; if a Replace matched nothing, no exception would be thrown and the test
            // would fail.
            Assert.Throws<InvalidOperationException>(() => SchemaModel.FromXml(xml.Replace("Version=\"1.0.0.0\"", "Version=\"2.0.0.0\"")));
            Assert.Throws<InvalidOperationException>(() => SchemaModel.FromXml(xml.Replace("DeleteMode=\"AllowHard\"", "DeleteMode=\"Hard\"")));
            Assert.Throws<InvalidOperationException>(() => SchemaModel.FromXml(xml.Replace("Storage=\"PostgreSql\"", "Storage=\"Oracle\"")));
        }

        [Fact]
        public void ModelFromTypeIsTakenByTheGenerators()
        {
            SchemaModel model = SchemaModel.FromType(typeof(ShopModel));
            SchemaMappers schemaMappers = model.Mappers.Single();
            Assert.Equal("Магазин", model.Description);
            // The expected namespace combines the name given in the class attribute with the
            // storage kind.
            Assert.Equal("Shop.Mappers.PostgreSql", schemaMappers.CodeGeneration.MappersImplementsNamespaceName);
            SchemaMapper customer = schemaMappers.Mappers.Single();
            Assert.Equal("Customer", customer.Name);
            Assert.Equal(SchemaMapperDeleteMode.AllowHard, customer.DeleteMode);
            // Fields are expected in the order the properties are declared.
            Assert.Equal(new[] { "Name", "Discount" }, customer.Fields.Select(item => item.Name));
            var discount = (SchemaMapperFieldStoragePostgreSql)customer.Fields[1].Storage;
            // A nullable decimal property is expected to become a nullable Numeric column.
            Assert.Equal(NpgsqlDbType.Numeric, discount.Type);
            Assert.True(discount.IsNull);
            Assert.Equal("Скидка", customer.Fields[1].Description);

            Assert.Contains("IMapperCustomer", TypeNames<InterfaceDeclarationSyntax>(Parse(new MappersInterfacesCodeGenerator().Generate(schemaMappers))));
            Parse(new MappersCommonCodeGenerator().Generate(schemaMappers));
            Assert.Equal(model.ToXml(), SchemaModel.FromXml(model.ToXml()).ToXml());

            // The outer Customer carries no model attributes, and BadModel has a Uri property;
            // both are expected to be rejected.
            Assert.Throws<InvalidOperationException>(() => SchemaModel.FromType(typeof(Customer)));
            Assert.Throws<InvalidOperationException>(() => SchemaModel.FromType(typeof(BadModel)));
        }

        [Fact]
        public void InterfacesGeneratorWritesDtosRegistryAndInterfaces()
        {
            CompilationUnitSyntax root = Parse(new MappersInterfacesCodeGenerator().Generate(Sample(SchemaMapperStorage.SqlServer)));
            List<string> classes = TypeNames<ClassDeclarationSyntax>(root);
            // Each mapper is expected to produce New, Actual, Changed and Deleted DTO classes,
            // plus one registry class for the whole group.
            foreach (string name in new[] { "ClientDtoNew", "ClientDtoActual", "ClientDtoChanged", "ClientDtoDeleted", "OrderDtoNew", "WellknownMappers" })
            {
                Assert.Contains(name, classes);
            }

            // Equal compares the names in order, so the interfaces must appear in the same order
            // as the mappers.
            Assert.Equal(new[] { "IMapperClient", "IMapperOrder" }, TypeNames<InterfaceDeclarationSyntax>(root));
            List<string> client = Members(root, "IMapperClient");
            // Client was read with DeleteMode AllowSoft and a sequence name in the first test; its
            // interface is expected to have Hide and GetNextId but no Delete.
            Assert.Contains("Hide", client);
            Assert.Contains("GetNextId", client);
            Assert.DoesNotContain("Delete", client);
            List<string> order = Members(root, "IMapperOrder");
            Assert.Contains("Delete", order);
            Assert.Contains("GetMaxId", order);
            Assert.DoesNotContain("ExistsRevision", order);
            Assert.Contains("ExistsByClientNumber", order);
        }

        internal static List<string> Members(SyntaxNode root, string typeName)
        {
            // Single fails if the type is missing or declared twice; only methods are listed, not
            // properties.
            return root.DescendantNodes().OfType<TypeDeclarationSyntax>().Single(item => item.Identifier.Text == typeName)
                .Members.OfType<MethodDeclarationSyntax>().Select(item => item.Identifier.Text).ToList();
        }

        [Fact]
        public void CommonGeneratorWritesQueryFieldsAndSchemaProvider()
        {
            string code = new MappersCommonCodeGenerator().Generate(Sample(SchemaMapperStorage.PostgreSql));
            CompilationUnitSyntax root = Parse(code);
            List<string> classes = TypeNames<ClassDeclarationSyntax>(root);
            Assert.Contains("WellknownSchemaQueriesFields", classes);
            Assert.Contains("SchemaQueriesProvider", classes);
            // These checks match exact generated text, so a change of spacing or formatting in the
            // generator breaks them even when the code stays equivalent.
            Assert.Contains("public static readonly Guid Code = new Guid(\"5d2c6a3b-8f4e-4b1a-a7c9-2e6d8f0b3003\");", code);
            Assert.Contains("public static QueryBuilder", code);
            Assert.Contains("schemaObjectFieldQuey.Order = true;", code);
        }

        [Fact]
        public void CommonGeneratorTakesWhereFromTheQueryWhere()
        {
            SchemaMappers schemaMappers = Sample(SchemaMapperStorage.SqlServer);
            // Field index 3 of the first SqlServer mapper is Born in the sample; the region search
            // below depends on that name.
            SchemaMapperFieldQuery born = schemaMappers.Mappers[0].Fields[3].Query;
            Assert.True(born.Where);
            Assert.False(born.Order);
            string code = new MappersCommonCodeGenerator().Generate(schemaMappers);
            // IndexOf returns -1 when the region is absent, and Substring(-1) then throws, which
            // also fails the test.
            string region = code.Substring(code.IndexOf("#region Поле Born", StringComparison.Ordinal));
            // The expected text joins two lines with Environment.NewLine and a fixed indentation,
            // so the generator must emit both exactly that way.
            Assert.Contains("schemaObjectFieldQuey.Order = false;" + Environment.NewLine + "                    schemaObjectFieldQuey.Where = true;", region);
        }

        [Theory]
        [InlineData(SchemaMapperStorage.SqlServer, "AutoTestsMapperClient")]
        [InlineData(SchemaMapperStorage.PostgreSql, "AutoTestsMapperPrice")]
        public void TestsGeneratorWritesATestClassPerMapper(SchemaMapperStorage storage, string testClass)
        {
            string code = new MappersTestsCodeGenerator().Generate(Sample(storage));
            CompilationUnitSyntax root = Parse(code);
            Assert.Contains(testClass, TypeNames<ClassDeclarationSyntax>(root));
            // The generated tests carry an NUnit fixture attribute; here it is found only as text,
            // not compiled or run.
            Assert.Contains("[TestFixture", code);
        }

        [Fact]
        public void RandomValuesFollowTheDbTypes()
        {
            var text = (string)SqlServerRandomValuesProvider.GetRandomValue(SqlDbType.NVarChar, typeof(string), false, 10);
            // With a length of 10 the random string may be anywhere from empty up to ten
            // characters long.
            Assert.InRange(text.Length, 0, 10);
            Assert.IsType<long>(SqlServerRandomValuesProvider.GetRandomValue(SqlDbType.BigInt, typeof(long)));
            Assert.IsType<Guid>(PostgreSqlRandomValuesProvider.GetRandomValue(NpgsqlDbType.Uuid, typeof(Guid)));
            Assert.IsType<decimal>(PostgreSqlRandomValuesProvider.GetRandomValue<decimal>(NpgsqlDbType.Numeric));
            // A CLR type that neither provider supports, such as Uri, is expected to throw rather
            // than return a value.
            Assert.Throws<InvalidOperationException>(() => SqlServerRandomValuesProvider.GetRandomValue(SqlDbType.Udt, typeof(Uri)));
            Assert.Throws<InvalidOperationException>(() => PostgreSqlRandomValuesProvider.GetRandomValue(NpgsqlDbType.Inet, typeof(Uri)));

            // DateTime.MinValue is expected to be raised to 1753-01-01, and a time of 5.127
            // seconds to come back as 5.120.
            Assert.Equal(new DateTime(1753, 1, 1), DbTypesCorrector.DateTime(DateTime.MinValue));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, 120), DbTypesCorrector.DateTime(new DateTime(2020, 1, 2, 3, 4, 5, 127)));
            Assert.Null(DbTypesCorrector.DateTimeOffset((DateTimeOffset?)null));
        }

        [Fact]
        public void StartWritesTheGeneratedFiles()
        {
            // A unique temporary folder keeps repeated or parallel runs apart, and the finally
            // block removes it even when an assertion fails.
            string output = Path.Combine(Path.GetTempPath(), "wattle3-" + Guid.NewGuid().ToString("N"));
            // Loading by name needs the Start assembly next to the tests; EntryPoint is the method
            // generated for its top-level statements.
            MethodInfo main = Assembly.Load("SydeVia.Wattle3.CodeGeneration.Start").EntryPoint;
            try
            {
                // The argument array is wrapped in an object array as the single parameter, and
                // the int result comes back boxed.
                Assert.Equal(0, main.Invoke(null, new object[] { new[] { SampleModelPath, output } }));
                string[] files = Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(item => item).ToArray();
                Assert.Contains("0.SqlServer.Interfaces.cs", files);
                Assert.Contains("1.PostgreSql.Tests.cs", files);
                Assert.Contains("0.SqlServer.Implements.cs", files);
                foreach (string file in Directory.GetFiles(output))
                {
                    Parse(File.ReadAllText(file));
                }

                // A missing model raises FileNotFoundException, an IOException, so the program
                // returns 1; passing a generated C# file as the model is also expected to return
                // 1.
                Assert.Equal(1, main.Invoke(null, new object[] { new[] { Path.Combine(output, "missing.xml"), output } }));
                Assert.Equal(1, main.Invoke(null, new object[] { new[] { Path.Combine(output, "0.SqlServer.Common.cs"), output } }));
                // A single argument fails the argument-count check before any file is touched, so
                // the program returns 2.
                Assert.Equal(2, main.Invoke(null, new object[] { new[] { SampleModelPath } }));
            }
            finally
            {
                if (Directory.Exists(output))
                {
                    Directory.Delete(output, true);
                }
            }
        }

        [SchemaMappers(SchemaMapperStorage.PostgreSql, "Shop")]
        [Description("Магазин")]
        public static class ShopModel
        {
            /// <summary>
            /// The identifier is given as a GUID string, and DeleteMode is set as a named argument.
            /// </summary>
            [SchemaMapper("8a6f3a2e-0d8c-4f3e-9b55-6c1f2a7d5e01", DeleteMode = SchemaMapperDeleteMode.AllowHard)]
            [Description("Покупатель")]
            public sealed class Customer
            {
                public string Name { get; set; }

                [Description("Скидка")]
                public decimal? Discount { get; set; }
            }
        }

        public sealed class Customer
        {
        }

        [SchemaMappers(SchemaMapperStorage.SqlServer, "Bad")]
        public static class BadModel
        {
            [SchemaMapper("8a6f3a2e-0d8c-4f3e-9b55-6c1f2a7d5e02")]
            public sealed class Item
            {
                /// <summary>
                /// Uri has no column type mapping, which makes FromType reject this model.
                /// </summary>
                public Uri Link { get; set; }
            }
        }
    }
}
