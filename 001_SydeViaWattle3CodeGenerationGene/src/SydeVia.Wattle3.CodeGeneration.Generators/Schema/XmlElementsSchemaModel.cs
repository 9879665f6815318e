using System;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
    /// <summary>
    /// Элементы XML модели мапперов.
    /// </summary>
    public static class XmlElementsSchemaModel
    {
        /// <summary>
        /// Константы.
        /// </summary>
        public static class Constants
        {
            /// <summary>
            /// Текущая версия.
            /// </summary>
            public static readonly Version Version = new Version(1, 0, 0, 0);
        }

        /// <summary>
        /// Атрибуты.
        /// </summary>
        public static class Attributes
        {
            /// <summary>
            /// Version.
            /// </summary>
            public static readonly string Version = nameof(Version);

            /// <summary>
            /// Description.
            /// </summary>
            public static readonly string Description = nameof(Description);

            /// <summary>
            /// Storage.
            /// </summary>
            public static readonly string Storage = nameof(Storage);

            /// <summary>
            /// Id.
            /// </summary>
            public static readonly string Id = nameof(Id);

            /// <summary>
            /// Name.
            /// </summary>
            public static readonly string Name = nameof(Name);

            /// <summary>
            /// DeleteMode.
            /// </summary>
            public static readonly string DeleteMode = nameof(DeleteMode);

            /// <summary>
            /// MaxPageSize.
            /// </summary>
            public static readonly string MaxPageSize = nameof(MaxPageSize);

            /// <summary>
            /// IsCached.
            /// </summary>
            public static readonly string IsCached = nameof(IsCached);

            /// <summary>
            /// UpdateCacheOnEnumerator.
            /// </summary>
            public static readonly string UpdateCacheOnEnumerator = nameof(UpdateCacheOnEnumerator);

            /// <summary>
            /// IsPrepared.
            /// </summary>
            public static readonly string IsPrepared = nameof(IsPrepared);

            /// <summary>
            /// IsOverrideTableName.
            /// </summary>
            public static readonly string IsOverrideTableName = nameof(IsOverrideTableName);

            /// <summary>
            /// Type.
            /// </summary>
            public static readonly string Type = nameof(Type);

            /// <summary>
            /// IsVersion.
            /// </summary>
            public static readonly string IsVersion = nameof(IsVersion);

            /// <summary>
            /// IsQuotedName.
            /// </summary>
            public static readonly string IsQuotedName = nameof(IsQuotedName);

            /// <summary>
            /// IsGenerateMapperTestsNewGet.
            /// </summary>
            public static readonly string IsGenerateMapperTestsNewGet = nameof(IsGenerateMapperTestsNewGet);

            /// <summary>
            /// IsGenerateMapperTestsGetNextId.
            /// </summary>
            public static readonly string IsGenerateMapperTestsGetNextId = nameof(IsGenerateMapperTestsGetNextId);

            /// <summary>
            /// IsGenerateMapperTestsBulkInsert.
            /// </summary>
            public static readonly string IsGenerateMapperTestsBulkInsert = nameof(IsGenerateMapperTestsBulkInsert);

            /// <summary>
            /// SequenceName.
            /// </summary>
            public static readonly string SequenceName = nameof(SequenceName);

            /// <summary>
            /// Level.
            /// </summary>
            public static readonly string Level = nameof(Level);

            /// <summary>
            /// PartitionsExpandInterface.
            /// </summary>
            public static readonly string PartitionsExpandInterface = nameof(PartitionsExpandInterface);

            /// <summary>
            /// IsNull.
            /// </summary>
            public static readonly string IsNull = nameof(IsNull);

            /// <summary>
            /// Size.
            /// </summary>
            public static readonly string Size = nameof(Size);

            /// <summary>
            /// UseHide.
            /// </summary>
            public static readonly string UseHide = nameof(UseHide);

            /// <summary>
            /// UpdateKey.
            /// </summary>
            public static readonly string UpdateKey = nameof(UpdateKey);

            /// <summary>
            /// UpdateMode.
            /// </summary>
            public static readonly string UpdateMode = nameof(UpdateMode);

            /// <summary>
            /// NotUseNew.
            /// </summary>
            public static readonly string NotUseNew = nameof(NotUseNew);

            /// <summary>
            /// Index.
            /// </summary>
            public static readonly string Index = nameof(Index);

            /// <summary>
            /// IgnoreDbSize.
            /// </summary>
            public static readonly string IgnoreDbSize = nameof(IgnoreDbSize);

            /// <summary>
            /// Where.
            /// </summary>
            public static readonly string Where = nameof(Where);

            /// <summary>
            /// Order.
            /// </summary>
            public static readonly string Order = nameof(Order);

            /// <summary>
            /// EvaluatedValue.
            /// </summary>
            public static readonly string EvaluatedValue = nameof(EvaluatedValue);

            /// <summary>
            /// IntefacesNamespaceName.
            /// </summary>
            public static readonly string IntefacesNamespaceName = nameof(IntefacesNamespaceName);

            /// <summary>
            /// ImplementsNamespaceName.
            /// </summary>
            public static readonly string ImplementsNamespaceName = nameof(ImplementsNamespaceName);

            /// <summary>
            /// CommonNamespaceName.
            /// </summary>
            public static readonly string CommonNamespaceName = nameof(CommonNamespaceName);

            /// <summary>
            /// TestsNamespaceName.
            /// </summary>
            public static readonly string TestsNamespaceName = nameof(TestsNamespaceName);

            /// <summary>
            /// UnitTestCategory.
            /// </summary>
            public static readonly string UnitTestCategory = nameof(UnitTestCategory);

            /// <summary>
            /// UnitTestTimeout.
            /// </summary>
            public static readonly string UnitTestTimeout = nameof(UnitTestTimeout);
        }

        /// <summary>
        /// Узлы.
        /// </summary>
        public static class Nodes
        {
            /// <summary>
            /// Model.
            /// </summary>
            public static readonly string Model = nameof(Model);

            /// <summary>
            /// Mappers.
            /// </summary>
            public static readonly string Mappers = nameof(Mappers);

            /// <summary>
            /// Mapper.
            /// </summary>
            public static readonly string Mapper = nameof(Mapper);

            /// <summary>
            /// CodeGeneration.
            /// </summary>
            public static readonly string CodeGeneration = nameof(CodeGeneration);

            /// <summary>
            /// Storage.
            /// </summary>
            public static readonly string Storage = nameof(Storage);

            /// <summary>
            /// Identity.
            /// </summary>
            public static readonly string Identity = nameof(Identity);

            /// <summary>
            /// Revision.
            /// </summary>
            public static readonly string Revision = nameof(Revision);

            /// <summary>
            /// Available.
            /// </summary>
            public static readonly string Available = nameof(Available);

            /// <summary>
            /// Fields.
            /// </summary>
            public static readonly string Fields = nameof(Fields);

            /// <summary>
            /// Field.
            /// </summary>
            public static readonly string Field = nameof(Field);

            /// <summary>
            /// Query.
            /// </summary>
            public static readonly string Query = nameof(Query);

            /// <summary>
            /// AlternateKeys.
            /// </summary>
            public static readonly string AlternateKeys = nameof(AlternateKeys);

            /// <summary>
            /// AlternateKey.
            /// </summary>
            public static readonly string AlternateKey = nameof(AlternateKey);

            /// <summary>
            /// Collections.
            /// </summary>
            public static readonly string Collections = nameof(Collections);

            /// <summary>
            /// Collection.
            /// </summary>
            public static readonly string Collection = nameof(Collection);

            /// <summary>
            /// Partitions.
            /// </summary>
            public static readonly string Partitions = nameof(Partitions);
        }
    }
}
