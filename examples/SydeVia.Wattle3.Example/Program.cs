/*
 * Builds an in-memory query schema of one object whose Name and Age fields are both allowed in
 * WHERE and ORDER, then parses a query against it and sends it to XML and back. It also builds a
 * parameterised query with QueryBuilder and feeds the same three millisecond samples to a time
 * collector and a value collector before printing both.
 */
using System;
using SydeVia.Wattle3.Common.Queries;
using SydeVia.Wattle3.Common.Queries.Schema;
using SydeVia.Wattle3.Primitives;

// Пример библиотек Primitives и Common: запросы и статистика.
var schemaObject = new SchemaObjectQuey { Id = Guid.NewGuid(), Description = "Клиент" };
schemaObject.Fields.Add(new SchemaObjectFieldQuey { Id = Guid.NewGuid(), Name = "Name", Description = "Имя", Where = true, Order = true });
schemaObject.Fields.Add(new SchemaObjectFieldQuey { Id = Guid.NewGuid(), Name = "Age", Description = "Возраст", Where = true, Order = true });
var schema = new SchemaQueries();
schema.Objects.Add(schemaObject);

// Разбор текста запроса, запись в XML и чтение обратно.
Query query = new QueryParser(schemaObject).Parse("WHERE ((Age > 18) AND (Name LIKE \"A%\")) ORDER Name ASC, Age DESC");
string xml = query.ToXml();
Console.WriteLine(xml);
// A separate reader parses the printed XML, and turning the result back into query text takes the
// same schema object again.
Query readQuery = new QueryXmlReader().Read(xml);
Console.WriteLine(readQuery.ToQueryText(schemaObject));

// Построение запроса с параметрами.
QueryBuilder.New(schema, schemaObject.Id, "WHERE (Age BETWEEN @min AND @max)")
    .AddParameterInt32("min", 20)
    .AddParameterInt32("max", 30)
    .GetQuery(out string queryText);
// queryText is filled through the out parameter of GetQuery, after both named parameters have been
// added to the builder.
Console.WriteLine(queryText);

// Статистика по времени и по значениям.
var timeCollector = new TimeStatisticsCollector(TimeSpan.FromMinutes(1));
var valueCollector = new ValueStatisticsCollector(TimeSpan.FromMinutes(1));
foreach (int milliseconds in new[] { 10, 20, 60 })
{
    timeCollector.AddTime(TimeSpan.FromMilliseconds(milliseconds));
    // Each sample goes to both collectors, as a TimeSpan to one and as a plain number to the
    // other.
    valueCollector.AddValue(milliseconds);
}

Console.WriteLine("Time: " + timeCollector.GetStatistics());
Console.WriteLine("Value: " + valueCollector.GetStatistics());
