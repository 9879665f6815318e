/*
 * Exercises the query language against one fixed Client schema object with the fields Name, Age,
 * Born and Letter. Text is parsed by QueryParser into a Query and printed back with ToQueryText.
 * It is also written with ToXml and read again by QueryXmlReader, and these round trips must give
 * the same text or the same XML. QueryBuilder turns typed parameters into constants, and
 * DefineParameters replaces a parameter by a supplied value. The remaining cases check that the
 * lexer, the parser and both XML readers refuse malformed input.
 */
using System;
using System.Collections.Generic;
using SydeVia.Wattle3.Common.Queries;
using SydeVia.Wattle3.Common.Queries.Schema;
using Xunit;

namespace SydeVia.Wattle3.Tests
{
    public class QueryTests
    {
        /// <summary>
        /// Shared by every test; its ids are random on each run, so assertions compare against
        /// Client.Id rather than fixed values.
        /// </summary>
        private static readonly SchemaObjectQuey Client = NewClient();

        private static SchemaObjectQuey NewClient()
        {
            var result = new SchemaObjectQuey { Id = Guid.NewGuid(), Description = "Клиент" };
            foreach (string name in new[] { "Name", "Age", "Born", "Letter" })
            {
                // Each field allows Where, while Letter alone has Order false, which the schema
                // XML test later reads back at index 3.
                result.Fields.Add(new SchemaObjectFieldQuey { Id = Guid.NewGuid(), Name = name, Description = name, Where = true, Order = name != "Letter" });
            }

            return result;
        }

        /// <summary>
        /// No parameter dictionary is passed, so text containing @ parameters is refused by this
        /// helper.
        /// </summary>
        private static Query Parse(string text) => new QueryParser(Client).Parse(text);

        [Fact]
        public void ParsedQueryGivesBackItsText()
        {
            // The text is written with \r\n and converted to the platform newline, so the
            // comparison holds on any system.
            const string text = "WHERE ((Age BETWEEN 18 AND 65) AND ((Name NOT LIKE \"A%\") OR ((Letter IN ('x', 'y')) AND (Born IS NOT NULL))))\r\nORDER Name ASC, Age DESC";
            Query query = Parse(text.Replace("\r\n", Environment.NewLine));
            Assert.Equal(Client.Id, query.ObjectTypeId);
            Assert.Equal(FieldSortOrder.Descending, query.FieldsSortOptions[1].SortOrder);
            Assert.Equal(
                "WHERE ((Age BETWEEN 18 AND 65) AND ((Name NOT LIKE \"A%\") OR ((Letter IN ('\\u78', '\\u79')) AND (Born IS NOT NULL))))" + Environment.NewLine + "ORDER Name ASC, Age DESC",
                query.ToQueryText(Client));
            // Without brackets AND and OR share one rank and group to the right, so A AND B OR C
            // AND D prints as (A AND (B OR (C AND D))); the AND inside BETWEEN is not taken as a
            // logical AND.
            Assert.Equal(
                "WHERE ((Born IS NULL) AND ((Age BETWEEN 1 AND 2) OR ((Name NOT LIKE \"A%\") AND (Letter IN ('\\u78')))))",
                Parse("WHERE Born IS NULL AND Age BETWEEN 1 AND 2 OR Name NOT LIKE \"A%\" AND Letter IN ('x')").ToQueryText(Client));
        }

        [Fact]
        public void ParserRefusesUnknownFieldsAndUnexpectedTokens()
        {
            // Unknown fields fail in both WHERE and ORDER, and the message names the field.
            var unknown = Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Height > 2)"));
            Assert.Contains("Height", unknown.Message);
            var unknownSort = Assert.Throws<InvalidOperationException>(() => Parse("ORDER Height ASC"));
            Assert.Contains("Не найдено поле с именем 'Height'", unknownSort.Message);
            // Text must begin with a keyword such as WHERE; a bare bracketed condition is refused.
            Assert.Throws<InvalidOperationException>(() => Parse("(Age > 2)"));
            // Only ASC and DESC may follow a sort field.
            Assert.Throws<InvalidOperationException>(() => Parse("ORDER Age UP"));
            // A parameter is refused when the parser has no dictionary to resolve it.
            Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Age > @limit)"));
            // Tokens left over after a complete condition are refused rather than ignored.
            Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Age > 2) Name"));
        }

        [Fact]
        public void LexerReadsLiteralsAndEscapes()
        {
            Query query = Parse(
                "WHERE ((Name = \"q\\\"t\\\\b\\u41\\n\") AND ((Letter = '\\n') AND ((Born = #DATETIME[2020-01-02 03:04:05]) " +
                "AND ((Age = 0x1F) AND ((Age = 5000000000) AND (Age = 1.5))))))");
            Assert.Equal(
                "WHERE ((Name = \"q\\\"t\\\\bA\\n\") AND ((Letter = '\\uA') AND ((Born = #DATETIME[2020-01-02 03:04:05.0000000]) " +
                "AND ((Age = 31) AND ((Age = 5000000000) AND (Age = 1.5))))))",
                query.ToQueryText(Client));
            // Reparsing the printed text must yield identical XML, so printing loses nothing.
            Assert.Equal(query.ToXml(), Parse(query.ToQueryText(Client)).ToXml());

            // An unterminated string, a two-letter char, the unknown escape \q, an impossible date
            // and an unknown # literal kind are all refused.
            Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Name = \"open)"));
            Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Letter = 'ab')"));
            Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Name = \"\\q\")"));
            Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Born = #DATETIME[2020-13-40])"));
            Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Born = #WHEN[2020-01-01])"));

            Assert.Equal("WHERE ((Name = \"\U0001F600\") AND (Age = 4294967295))", Parse("WHERE ((Name = \"\\u1F600\") AND (Age = 0xFFFFFFFF))").ToQueryText(Client));
            // A lone surrogate is refused in strings and chars alike, and a char refuses a code
            // point above 0xFFFF, which UTF-16 can only hold as two units.
            Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Name = \"\\uD800\")"));
            Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Letter = '\\uD800')"));
            Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Letter = '\\u1F600')"));
            // Sixteen hex F digits exceed the accepted range and are refused.
            Assert.Throws<InvalidOperationException>(() => Parse("WHERE (Age = 0xFFFFFFFFFFFFFFFF)"));
        }

        [Fact]
        public void BuilderTurnsTypedParametersIntoConstants()
        {
            var schema = new SchemaQueries();
            schema.Objects.Add(Client);
            const string text = "WHERE ((Age BETWEEN @min AND @max) AND (Born < @born))";
            // Parameters are registered by name without the @; GetQuery returns the XML and passes
            // the resulting text back through the out parameter.
            string xml = QueryBuilder.New(schema, Client.Id, text)
                .AddParameterInt32("min", 18)
                .AddParameterInt64("max", 65)
                .AddParameterDateTime("born", new DateTime(2000, 1, 2))
                .GetQuery(out string queryText);
            // The Int32 and Int64 values print as plain numbers, and the date as a #DATETIME
            // literal with seven fraction digits.
            Assert.Equal("WHERE ((Age BETWEEN 18 AND 65) AND (Born < #DATETIME[2000-01-02 00:00:00.0000000]))", queryText);
            Assert.Equal(queryText, new QueryXmlReader().Read(xml).ToQueryText(Client));

            // New refuses an object id that is not in the schema, and registering the same
            // parameter name twice fails.
            Assert.Throws<InvalidOperationException>(() => QueryBuilder.New(schema, Guid.NewGuid(), text));
            Assert.Throws<InvalidOperationException>(() => QueryBuilder.New(schema, Client.Id, text).AddParameterInt32("min", 1).AddParameterInt32("min", 2));

            // Параметры, заданные вручную, и их значения.
            var parameter = new QueryExpressionParameter(Guid.NewGuid(), QueryConstantTypes.String);
            // A supplied dictionary lets @name through, bound to the parameter's Guid.
            Query query = new QueryParser(Client, new Dictionary<string, QueryExpressionParameter> { { "name", parameter } }).Parse("WHERE (Name = @name)");
            // To print a parameter back as @name, ToQueryText needs a map from the parameter Guid
            // to its name.
            Assert.Equal("WHERE (Name = @name)", query.ToQueryText(Client, new Dictionary<Guid, string> { { parameter.Id, "name" } }));
            var values = new QueryParameterValues();
            values.AddValue(parameter.Id, "Ann");
            Assert.Equal("WHERE (Name = \"Ann\")", query.DefineParameters(values).ToQueryText(Client));
            // DefineParameters throws when a parameter in the query has no value.
            Assert.Throws<InvalidOperationException>(() => query.DefineParameters(new QueryParameterValues()));
        }

        [Fact]
        public void QueryXmlGivesBackTheSameQuery()
        {
            // Arithmetic with % and + inside a comparison, together with a sort part, must survive
            // the XML round trip.
            Query query = Parse("WHERE (((Age % 7) + 1) >= 3) ORDER Born DESC");
            string xml = query.ToXml();
            Query read = new QueryXmlReader().Read(xml);
            Assert.Equal(query.ToQueryText(Client), read.ToQueryText(Client));
            // The XML itself must be stable, not just the printed text.
            Assert.Equal(xml, read.ToXml());
        }

        [Fact]
        public void QueryXmlReaderRefusesBadDocuments()
        {
            string xml = Parse("WHERE (Age > 3)").ToXml();
            var reader = new QueryXmlReader();
            Assert.Throws<InvalidOperationException>(() => reader.Read(xml.Replace("Version=\"1.0.0.0\"", "Version=\"2.0.0.0\"")));
            // Renaming the Right element is reported with a message that names Right.
            var missing = Assert.Throws<InvalidOperationException>(() => reader.Read(xml.Replace("<Right>", "<Other>").Replace("</Right>", "</Other>")));
            Assert.Contains("Right", missing.Message);
            // A document without the expected content is refused.
            Assert.Throws<InvalidOperationException>(() => reader.Read("<Queries />"));
            // An unknown operator name fails with ArgumentException or a type derived from it,
            // which ThrowsAny accepts.
            Assert.ThrowsAny<ArgumentException>(() => reader.Read(xml.Replace("ComparisonOperatorGreaterThan", "Greater")));
        }

        [Fact]
        public void SchemaXmlGivesBackTheSameSchema()
        {
            var schema = new SchemaQueries();
            schema.Objects.Add(Client);
            string xml = schema.ToXml();
            SchemaQueries read = SchemaQueries.FromXml(xml);
            Assert.Equal(Client.Id, read.Objects[0].Id);
            Assert.Equal(4, read.Objects[0].Fields.Count);
            // Letter's Order false survives the schema round trip.
            Assert.False(read.Objects[0].Fields[3].Order);
            Assert.Equal(xml, read.ToXml());

            Assert.Throws<InvalidOperationException>(() => SchemaQueries.FromXml(xml.Replace("Version=\"1.0.0.0\"", "Version=\"1.1.0.0\"")));
            Assert.Throws<InvalidOperationException>(() => SchemaQueries.FromXml(xml.Replace("Order=\"false\"", "Order=\"no\"")));
        }
    }
}
