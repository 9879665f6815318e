using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators;
using SydeVia.Wattle3.CodeGeneration.Generators.Mappers;
using SydeVia.Wattle3.CodeGeneration.Generators.Schem;
using Xunit;

namespace SydeVia.Wattle3.Tests
{
    public class ImplementsGenerationTests
    {
        private static string Signature(MethodDeclarationSyntax method)
        {
            return method.ReturnType + " " + method.Identifier + "(" + string.Join(", ", method.ParameterList.Parameters.Select(item => item.Type.ToString())) + ")";
        }

        private static bool IsCoveredByWriters(string name)
        {
            return name is "Exists" or "ExistsAsync" or "Get" or "GetAsync" ||
                   (name != "GetEnumeratorAsync" && new[] { "ExistsBy", "GetBy", "GetEnumeratorAs", "GetCountBy" }.Any(name.StartsWith));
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
            Assert.DoesNotContain(CodeGeneratorHelpers.PostgreSqlDelimitedIdentifierPreGeneration, code);
            Assert.Contains("Mappers", CodeGenerationTests.TypeNames<ClassDeclarationSyntax>(implements));

            foreach (InterfaceDeclarationSyntax mapperInterface in interfaces.DescendantNodes().OfType<InterfaceDeclarationSyntax>())
            {
                ClassDeclarationSyntax mapperClass = implements.DescendantNodes().OfType<ClassDeclarationSyntax>()
                    .Single(item => item.BaseList != null && item.BaseList.Types.Any(type => type.ToString() == mapperInterface.Identifier.Text));
                List<string> expected = mapperInterface.Members.OfType<MethodDeclarationSyntax>().Select(Signature).ToList();
                List<string> actual = mapperClass.Members.OfType<MethodDeclarationSyntax>()
                    .Where(item => item.Modifiers.Any(modifier => modifier.Text == "public")).Select(Signature).ToList();
                Assert.Equal(actual.Distinct().Count(), actual.Count);
                Assert.Empty(actual.Except(expected));
                Assert.Empty(mapperInterface.Members.OfType<MethodDeclarationSyntax>()
                    .Where(item => IsCoveredByWriters(item.Identifier.Text)).Select(Signature).Except(actual));
                Assert.Contains(mapperClass.Members.OfType<PropertyDeclarationSyntax>(), item => item.Identifier.Text == "TableName");
            }
        }
    }
}
