/*
 * Checks three pieces of the common library using small private fixture types further down. A
 * WorkflowException is thrown and given extra Data. It is then turned into WorkflowExceptionData,
 * passed through Json.NET and rebuilt with Create, and each checked field must come back. Monitor
 * value descriptions are collected by reflection from a fixture class, where the class attributes
 * combine with member attributes and a nested class can set its own group. Alternative key members
 * are read from field and property attributes and must come out ordered by index, with a derived
 * key extending its base key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using SydeVia.Wattle3.Common.DomainObjects;
using SydeVia.Wattle3.Common.Exceptions;
using SydeVia.Wattle3.Common.Interfaces;
using Xunit;

namespace SydeVia.Wattle3.Tests
{
    public class CommonTests
    {
        [Fact]
        public void WorkflowExceptionTravelsThroughJson()
        {
            // Capturing through Assert.Throws proves that Throw raises rather than returns, and
            // gives the instance that the rest of the test serializes.
            var thrown = Assert.Throws<WorkflowException>(() => WorkflowException.Throw(
                "Нет связи", CommonWorkflowExceptionErrorCodes.ServiceTemporarilyUnavailable,
                CommonWorkflowExceptionErrorCodes.GetSeverity(CommonWorkflowExceptionErrorCodes.ServiceTemporarilyUnavailable), "детали"));
            // Data is filled after the throw, so the round trip below also proves that entries
            // added later reach GetData.
            thrown.Data.Add("host", "db");

            // Only the data object is serialized, not the exception; Create on the deserialized
            // copy builds a new WorkflowException.
            string json = JsonConvert.SerializeObject(thrown.GetData());
            WorkflowException created = JsonConvert.DeserializeObject<WorkflowExceptionData>(json).Create();
            Assert.Equal(thrown.Message, created.Message);
            Assert.Equal(-101, created.Code);
            Assert.Equal(CommonWorkflowExceptionErrorSeverities.ServiceTemporarilyUnavailable, created.Severity);
            Assert.Equal("детали", created.Details);
            // The Data entry added before serialization must be readable by the same key after
            // Create.
            Assert.Equal("db", created.Data["host"]);
            // A JSON object carrying only Message is rejected by the deserializer rather than
            // filled with defaults for the other members.
            Assert.Throws<JsonSerializationException>(() => JsonConvert.DeserializeObject<WorkflowExceptionData>("{\"Message\":\"m\"}"));

            // GetSeverity must throw for code 5 instead of returning a default severity.
            Assert.Throws<InvalidOperationException>(() => CommonWorkflowExceptionErrorCodes.GetSeverity(5));
            // CollectSeverities builds the whole code-to-severity map in one pass over the
            // constants of the given type; -102 mapping to -201 is one entry of it.
            WorkflowExceptionErrorSeverityAttribute.CollectSeverities(out IReadOnlyDictionary<int, int> severities, typeof(CommonWorkflowExceptionErrorCodes));
            Assert.Equal(-201, severities[-102]);
            // CodesWithoutSeverity has a constant carrying only a Description, so collection must
            // fail rather than skip it.
            Assert.Throws<InvalidOperationException>(() => WorkflowExceptionErrorSeverityAttribute.CollectSeverities(out _, typeof(CodesWithoutSeverity)));
        }

        [Fact]
        public void MonitorValuesAreDescribedWithGroupsAndTags()
        {
            // Keys are the Guid values found on the fixture, from static readonly fields and
            // static properties alike, including those of the nested class.
            Dictionary<Guid, SnapShotInfrastructureMonitorValueDescription> descriptions =
                WellknownSnapShotInfrastructureMonitorValuesHelpers.CollectDescriptions(typeof(MonitorValues));
            Assert.Equal(3, descriptions.Count);
            SnapShotInfrastructureMonitorValueDescription queue = descriptions[MonitorValues.Queue];
            Assert.Equal("Очередь", queue.Name);
            // The attribute gives "queues" in lower case but it is read back as "QUEUES", so
            // identities are upper-cased while being collected.
            Assert.Equal("QUEUES", queue.Group.Identity);
            // Tags merge the class tags a and b with the field's own c, all upper-cased; the
            // SortedSet makes the check independent of their order.
            Assert.Equal(new[] { "A", "B", "C" }, new SortedSet<string>(queue.Tags));
            Assert.Equal("Слоты", descriptions[MonitorValues.Nested.Slots].Group.Name);
            // Slots takes its group from the nested class, and its Tags is null rather than empty,
            // so the outer class tags do not reach members of the nested class.
            Assert.Null(descriptions[MonitorValues.Nested.Slots].Tags);

            // By default a Guid without a DisplayDescription is an error; passing false skips such
            // values instead, leaving an empty result here.
            Assert.Throws<InvalidOperationException>(() => WellknownSnapShotInfrastructureMonitorValuesHelpers.CollectDescriptions(typeof(UndescribedMonitorValues)));
            Assert.Empty(WellknownSnapShotInfrastructureMonitorValuesHelpers.CollectDescriptions(typeof(UndescribedMonitorValues), false));

            Assert.Equal("Служба отправки SMS", WellknownInfrastructureMonitors.GetDisplayName(WellknownInfrastructureMonitors.SmsService));
            Guid unknown = Guid.NewGuid();
            // For a Guid it does not know, GetDisplayName falls back to the Guid's own string.
            Assert.Equal(unknown.ToString(), WellknownInfrastructureMonitors.GetDisplayName(unknown));
        }

        [Fact]
        public void AlternativeKeyIsDecodedInIndexOrder()
        {
            (Type[] types, Func<ClientKey, object[]> decode) = AlternativeKeyIndex.GetDecode<ClientKey>().Value;
            // The order follows the index numbers 0, 1, 2 and not declaration order, where Id
            // comes first; Ignored has no attribute and is left out.
            Assert.Equal(new[] { typeof(string), typeof(int), typeof(Guid) }, types);
            var id = Guid.NewGuid();
            Assert.Equal(new object[] { "Ann", 7, id }, decode(new ClientKey { Name = "Ann", Number = 7, Id = id, Ignored = 1 }));
            // The derived key appends Shard with index 3 after the three inherited members, so
            // short comes last.
            Assert.Equal(new[] { typeof(string), typeof(int), typeof(Guid), typeof(short) }, AlternativeKeyIndex.GetDecode<RegionalClientKey>().Value.Item1);
        }

        private static class CodesWithoutSeverity
        {
            [Description("Без уровня")]
            public const int Code = 1;
        }

        [DisplayGroup("queues", "Очереди")]
        [Tags("a", "b")]
        private static class MonitorValues
        {
            [DisplayDescription("Очередь", "Длина очереди")]
            [Tags("c")]
            public static readonly Guid Queue = Guid.NewGuid();

            [DisplayDescription("Ошибки")]
            public static Guid Errors { get; } = Guid.NewGuid();

            [DisplayGroup("slots", "Слоты")]
            public static class Nested
            {
                [DisplayDescription("Слоты")]
                public static readonly Guid Slots = Guid.NewGuid();
            }
        }

        private static class UndescribedMonitorValues
        {
            public static readonly Guid Value = Guid.NewGuid();
        }

        private class ClientKey
        {
            [AlternativeKeyIndex(2)]
            public Guid Id;

            public int Ignored;

            [AlternativeKeyIndex(0)]
            public string Name { get; set; }

            [AlternativeKeyIndex(1)]
            public int Number { get; set; }
        }

        private sealed class RegionalClientKey : ClientKey
        {
            [AlternativeKeyIndex(3)]
            public short Shard;
        }
    }
}
