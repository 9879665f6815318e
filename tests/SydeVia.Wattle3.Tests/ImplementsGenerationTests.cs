/*
 * Checks the source produced by MappersImplementsCodeGenerator for the sample mapper schema, for
 * both SQL Server and PostgreSQL. The first test parses the generated interfaces and
 * implementations into Roslyn syntax trees. For each interface it finds the one class that lists
 * it as a base type and compares their sorted public method signatures. The second test looks for
 * exact SQL and C# fragments in the generated text, so any change to quoting, spacing or
 * indentation in the generator shows up there. Sample, Parse and TypeNames are shared helpers on
 * CodeGenerationTests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators;
using SydeVia.Wattle3.CodeGeneration.Generators.Mappers;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;
using Xunit;

namespace SydeVia.Wattle3.Tests
{
    public class ImplementsGenerationTests
    {
        /// <summary>
        /// Builds a comparable key from the return type, the name and the parameter types only, so
        /// parameter names and parameter modifiers are ignored; for example int Count(string name)
        /// becomes "int Count(string)".
        /// </summary>
        private static string Signature(MethodDeclarationSyntax method)
        {
            return method.ReturnType + " " + method.Identifier + "(" + string.Join(", ", method.ParameterList.Parameters.Select(item => item.Type.ToString())) + ")";
        }

        [Theory]
        [InlineData(SchemaMapperStorage.SqlServer)]
        [InlineData(SchemaMapperStorage.PostgreSql)]
        public void MapperClassesImplementTheInterfaceMembers(SchemaMapperStorage storage)
        {
            SchemaMappers schemaMappers = CodeGenerationTests.Sample(storage);
            CompilationUnitSyntax interfaces = CodeGenerationTests.Parse(new MappersInterfacesCodeGenerator().Generate(schemaMappers));
            string code = new MappersImplementsCodeGenerator().Generate(schemaMappers);
            CompilationUnitSyntax implements = CodeGenerationTests.Parse(code);
            // The placeholder for PostgreSQL delimited identifiers used before final generation
            // must not remain anywhere in the output, for either storage.
            Assert.DoesNotContain(CodeGeneratorHelpers.PostgreSqlDelimitedIdentifierPreGeneration, code);
            // A class named Mappers must exist besides the per-interface classes.
            Assert.Contains("Mappers", CodeGenerationTests.TypeNames<ClassDeclarationSyntax>(implements));

            foreach (InterfaceDeclarationSyntax mapperInterface in interfaces.DescendantNodes().OfType<InterfaceDeclarationSyntax>())
            {
                // Single fails the test when no class, or more than one class, lists the
                // interface; the base type is matched by its plain text, so a qualified name would
                // not match.
                ClassDeclarationSyntax mapperClass = implements.DescendantNodes().OfType<ClassDeclarationSyntax>()
                    .Single(item => item.BaseList != null && item.BaseList.Types.Any(type => type.ToString() == mapperInterface.Identifier.Text));
                List<string> expected = mapperInterface.Members.OfType<MethodDeclarationSyntax>().Select(Signature).ToList();
                // Only public methods are compared, so private helpers in a generated class do not
                // disturb the check, while each interface method must appear as often as it is
                // declared.
                List<string> actual = mapperClass.Members.OfType<MethodDeclarationSyntax>()
                    .Where(item => item.Modifiers.Any(modifier => modifier.Text == "public")).Select(Signature).ToList();
                // Both lists are sorted, since the generated members need not follow the
                // interface's member order.
                Assert.Equal(expected.OrderBy(item => item), actual.OrderBy(item => item));
                Assert.Contains(mapperClass.Members.OfType<PropertyDeclarationSyntax>(), item => item.Identifier.Text == "TableName");
            }
        }

        [Fact]
        public void GeneratedSqlFollowsTheMapperSchema()
        {
            // Fragments are matched as C# verbatim string source, so the @ prefixes, the doubled
            // quotes and the concatenation with m_tableName belong to the generated code, not to
            // the SQL.
            string sqlServer = new MappersImplementsCodeGenerator().Generate(CodeGenerationTests.Sample(SchemaMapperStorage.SqlServer));
            Assert.Contains("@\"SELECT NEXT VALUE FOR [ClientSequence]\"", sqlServer);
            // Reserving a batch of ids loops on NEXT VALUE FOR until @Ids holds @Count rows, then
            // returns them ordered by Number.
            Assert.Contains("WHILE (SELECT COUNT(*) FROM @Ids) < @Count INSERT INTO @Ids ([Id]) VALUES (NEXT VALUE FOR [ClientSequence]); SELECT [Id] FROM @Ids ORDER BY [Number]\"", sqlServer);
            Assert.Contains("@\"SELECT MAX([Id]) FROM \" + m_tableName + @\"\"", sqlServer);
            Assert.Contains("@\"INSERT INTO \" + m_tableName + @\" ([Id], [Revision], [ClientId], [Number], [Amount], [Created]) VALUES (@Id, @Revision, @ClientId, @Number, @Amount, @Created)\"", sqlServer);
            Assert.Contains("@\"DELETE FROM \" + m_tableName + @\" WHERE ([Id] = @Id)\"", sqlServer);
            // The update matches on the old Available value and on Revision and raises Revision by
            // one, so a stale revision makes the statement match no row.
            Assert.Contains("SET [Available] = @Available, [Revision] = [Revision] + 1 WHERE ([Id] = @Id) AND ([Available] = @Old_Available) AND ([Revision] = @Revision)", sqlServer);
            // This also pins the indentation: the two setup lines are separated by a newline and
            // twenty spaces.
            Assert.Contains("schemaObjectFieldQuey.Order = false;" + Environment.NewLine + "                    schemaObjectFieldQuey.Where = true;", sqlServer);

            string postgreSql = new MappersImplementsCodeGenerator().Generate(CodeGenerationTests.Sample(SchemaMapperStorage.PostgreSql));
            // The PostgreSQL default table name is a quoted identifier inside a verbatim string,
            // which is why the quotes are doubled.
            Assert.Contains("m_tableName = tableName ?? @\"\"\"Products\"\"\";", postgreSql);
            Assert.Contains("@\"SELECT nextval('ProductSequence')\"", postgreSql);
            // Only some columns, such as Code, come out quoted; others like id, product_id and
            // Revision are written bare.
            Assert.Contains("WHERE (\"\"Code\"\" = @Code)", postgreSql);
            Assert.Contains("LIMIT @PageSize OFFSET @Offset", postgreSql);
            // The PostgreSQL update builds its SET list at run time in a StringBuilder, which
            // starts with the revision increment.
            Assert.Contains("var setText = new StringBuilder(@\"revision = revision + 1\");" + Environment.NewLine + "                    setText.Append(@\", product_id = @ProductId\");", postgreSql);
            // RETURNING lists every column, so the updated row comes back from the same statement.
            Assert.Contains("WHERE (id = @Id) AND (available = @Old_Available) RETURNING id, revision, product_id, value, since\"", postgreSql);
            Assert.Contains("AND (Revision = @Revision) RETURNING Id, Revision, \"\"Code\"\", Title, Weight, Available\"", postgreSql);
            // SeedRevision is called with the row's revision before Available is read through its
            // ordinal.
            Assert.Contains("SeedRevision(result.Revision);" + Environment.NewLine + "                        result.Available = reader.GetBoolean(reader.GetOrdinal(@\"Available\"));", postgreSql);

            SchemaMappers availableMode = CodeGenerationTests.Sample(SchemaMapperStorage.SqlServer);
            // With the first sample mapper switched to the Available delete mode, the SQL Server
            // code must gain an OUTPUT INSERTED clause listing all its columns, Available
            // included.
            availableMode.Mappers[0].DeleteMode = SchemaMapperDeleteMode.Available;
            Assert.Contains("OUTPUT INSERTED.[Id], INSERTED.[Revision], INSERTED.[Name], INSERTED.[Email], INSERTED.[CityId], INSERTED.[Born], INSERTED.[Available] WHERE", new MappersImplementsCodeGenerator().Generate(availableMode));
        }
    }
}
