using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using NpgsqlTypes;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Schema
{
    /// <summary>
    /// Построитель схемы маппера и имён объектов базы данных.
    /// </summary>
    public sealed class SchemaMapperBuilder
    {
        #region fields

        /// <summary>
        /// Типы колонок SQL Server по типам полей.
        /// </summary>
        private static readonly Dictionary<Type, SqlDbType> SqlServerTypes = new Dictionary<Type, SqlDbType>
        {
            { typeof(long), SqlDbType.BigInt },
            { typeof(int), SqlDbType.Int },
            { typeof(short), SqlDbType.SmallInt },
            { typeof(byte), SqlDbType.TinyInt },
            { typeof(bool), SqlDbType.Bit },
            { typeof(decimal), SqlDbType.Decimal },
            { typeof(double), SqlDbType.Float },
            { typeof(float), SqlDbType.Real },
            { typeof(string), SqlDbType.NVarChar },
            { typeof(Guid), SqlDbType.UniqueIdentifier },
            { typeof(DateTime), SqlDbType.DateTime2 },
            { typeof(DateTimeOffset), SqlDbType.DateTimeOffset },
            { typeof(TimeSpan), SqlDbType.Time },
            { typeof(byte[]), SqlDbType.VarBinary },
        };

        /// <summary>
        /// Типы колонок PostgreSQL по типам полей.
        /// </summary>
        private static readonly Dictionary<Type, NpgsqlDbType> PostgreSqlTypes = new Dictionary<Type, NpgsqlDbType>
        {
            { typeof(long), NpgsqlDbType.Bigint },
            { typeof(int), NpgsqlDbType.Integer },
            { typeof(short), NpgsqlDbType.Smallint },
            { typeof(bool), NpgsqlDbType.Boolean },
            { typeof(decimal), NpgsqlDbType.Numeric },
            { typeof(double), NpgsqlDbType.Double },
            { typeof(float), NpgsqlDbType.Real },
            { typeof(string), NpgsqlDbType.Text },
            { typeof(Guid), NpgsqlDbType.Uuid },
            { typeof(DateTime), NpgsqlDbType.Timestamp },
            { typeof(DateTimeOffset), NpgsqlDbType.TimestampTz },
            { typeof(TimeSpan), NpgsqlDbType.Time },
            { typeof(byte[]), NpgsqlDbType.Bytea },
        };

        /// <summary>
        /// Хранилище, для которого строится схема.
        /// </summary>
        private SchemaMapperStorage? m_storage;

        /// <summary>
        /// Строящаяся схема маппера.
        /// </summary>
        private SchemaMapper m_schema;

        #endregion

        #region constructor

        /// <summary>
        /// Конструктор.
        /// </summary>
        private SchemaMapperBuilder()
        {
        }

        #endregion

        #region public

        /// <summary>
        /// Создать построитель.
        /// </summary>
        public static SchemaMapperBuilder New()
        {
            return new SchemaMapperBuilder();
        }

        /// <summary>
        /// Задать хранилище, по которому типизируются колонки.
        /// </summary>
        /// <param name="storage">Хранилище.</param>
        public SchemaMapperBuilder SetSchema(SchemaMapperStorage storage)
        {
            m_storage = storage;
            return this;
        }

        /// <summary>
        /// Прочитать описание маппера из типа: атрибуты <see cref="SchemaMapperAttribute"/> и Description, поля - открытые свойства.
        /// </summary>
        /// <param name="type">Тип описания маппера.</param>
        public SchemaMapperBuilder Configure(Type type)
        {
            if (type == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(type));
            }

            if (m_storage == null)
            {
                ThrowsHelper.ThrowInvalidOperationException("Не задано хранилище схемы.");
            }

            SchemaMapperAttribute mapperAttribute = type.GetCustomAttribute<SchemaMapperAttribute>(false);
            if (mapperAttribute == null)
            {
                ThrowsHelper.ThrowInvalidOperationException(
                    $"Для типа '{type.AssemblyQualifiedName}' не определён атрибут '{typeof(SchemaMapperAttribute).AssemblyQualifiedName}'.");
            }

            m_schema = new SchemaMapper
            {
                Id = mapperAttribute.Id,
                Name = mapperAttribute.Name ?? type.Name,
                Description = GetDescription(type),
                DeleteMode = mapperAttribute.DeleteMode,
            };

            foreach (PropertyInfo property in type.GetObjectProperties())
            {
                m_schema.Fields.Add(new SchemaMapperField
                {
                    Name = property.Name,
                    Type = property.PropertyType,
                    Description = GetDescription(property),
                    Storage = CreateFieldStorage(property.Name, property.PropertyType),
                });
            }

            return this;
        }

        /// <summary>
        /// Создать схему маппера для хранилища.
        /// </summary>
        /// <param name="storage">Хранилище.</param>
        public SchemaMapper CreateSchema(SchemaMapperStorage storage)
        {
            if (m_schema == null || m_storage != storage)
            {
                ThrowsHelper.ThrowInvalidOperationException($"Схема маппера для хранилища '{storage}' не сконфигурирована.");
            }

            if (storage == SchemaMapperStorage.SqlServer)
            {
                m_schema.Storage = new SchemaMapperStorageSqlServer { Name = m_schema.Name };
                m_schema.IdentityField.Storage = new SchemaMapperIdentityFieldStorageSqlServer { Name = m_schema.IdentityField.Name };
            }
            else
            {
                m_schema.Storage = new SchemaMapperStoragePostgreSql { Name = m_schema.Name };
                m_schema.IdentityField.Storage = new SchemaMapperIdentityFieldStoragePostgreSql { Name = m_schema.IdentityField.Name };
            }

            return m_schema;
        }

        /// <summary>
        /// Имя таблицы: имя хранилища, если задано, иначе имя маппера.
        /// </summary>
        /// <param name="schemaMapperName">Имя маппера.</param>
        /// <param name="nameDefault">Имя таблицы, заданное в хранилище.</param>
        public static string BuildDbTableName(string schemaMapperName, string nameDefault)
        {
            return BuildDbName(schemaMapperName, nameDefault);
        }

        /// <summary>
        /// Имя колонки: имя хранилища, если задано, иначе имя поля.
        /// </summary>
        /// <param name="fieldName">Имя поля.</param>
        /// <param name="storageName">Имя колонки, заданное в хранилище.</param>
        public static string BuildDbColumnName(string fieldName, string storageName)
        {
            return BuildDbName(fieldName, storageName);
        }

        /// <summary>
        /// Имя последовательности: заданное имя, если не пустое, иначе имя маппера с суффиксом Sequence.
        /// </summary>
        /// <param name="mapperName">Имя маппера.</param>
        /// <param name="sequenceName">Имя последовательности, заданное в хранилище.</param>
        public static string BuildDbSequenceName(string mapperName, string sequenceName)
        {
            return BuildDbName(mapperName + "Sequence", sequenceName);
        }

        #endregion

        #region private

        /// <summary>
        /// Имя объекта базы данных: заданное имя, если не пустое, иначе имя схемы.
        /// </summary>
        private static string BuildDbName(string schemaName, string storageName)
        {
            if (!string.IsNullOrEmpty(storageName))
            {
                return storageName;
            }

            if (string.IsNullOrEmpty(schemaName))
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(schemaName));
            }

            return schemaName;
        }

        /// <summary>
        /// Описание из атрибута Description или имя.
        /// </summary>
        private static string GetDescription(MemberInfo member)
        {
            return member.GetCustomAttribute<DescriptionAttribute>(false)?.Description ?? member.Name;
        }

        /// <summary>
        /// Создать хранилище колонки по типу поля.
        /// </summary>
        private BaseSchemaMapperFieldStorage CreateFieldStorage(string name, Type type)
        {
            Type valueType = Nullable.GetUnderlyingType(type) ?? type;
            bool isNull = !type.IsValueType || valueType != type;
            if (m_storage == SchemaMapperStorage.SqlServer && SqlServerTypes.TryGetValue(valueType, out SqlDbType sqlDbType))
            {
                return new SchemaMapperFieldStorageSqlServer { Name = name, Type = sqlDbType, IsNull = isNull };
            }

            if (m_storage == SchemaMapperStorage.PostgreSql && PostgreSqlTypes.TryGetValue(valueType, out NpgsqlDbType npgsqlDbType))
            {
                return new SchemaMapperFieldStoragePostgreSql { Name = name, Type = npgsqlDbType, IsNull = isNull };
            }

            ThrowsHelper.ThrowInvalidOperationException($"Тип '{type}' поля '{name}' не поддерживается хранилищем '{m_storage}'.");
            return null;
        }

        #endregion
    }
}
