using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Linq;
using Npgsql;
using NpgsqlTypes;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.CodeGeneration.Generators
{
    /// <summary>
    /// Провайдер вспомогательных методов для генераторов кода для решение отдельных задач.
    /// </summary>
    public static class CodeGeneratorHelpers
    {
        #region public

        #region methods

        #region GetValueFromNpgsqlDataReader function

        /// <summary>
        /// Создать код для получения значения из <see cref="NpgsqlDataReader"/>
        /// по типу <see cref="NpgsqlDbType"/> его данных.
        /// </summary>
        /// <param name="readerCode">Код, возвращающий объект <see cref="NpgsqlDataReader"/>.</param>
        /// <param name="type">Тип <see cref="NpgsqlDbType"/> .</param>
        /// <param name="indexCode">Код, возвращающий индекс поля в <see cref="NpgsqlDataReader"/>.</param>
        /// <param name="valueType">
        /// Искомый тип, который ожидается от строки кода, чтобы не требовалось приведение типа.
        /// Приведение производится только для недопустимой комбинации входных данных.
        /// </param>
        /// <returns>Код для получения значения.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="readerCode"/> равен null. <br/>
        /// Или аргумент <paramref name="indexCode"/> равен null. <br/>
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Тип поля базы данных не поддеживается.
        /// </exception>
        /// <example>
        /// <code>
        ///    reader.GetInt32(3)
        ///    (decimal?)(reader.GetValue(0))
        /// </code>
        /// </example>
        public static string GetValueFromNpgsqlDataReader(
            string readerCode,
            NpgsqlDbType type,
            string indexCode,
            Type valueType)
        {
            if (readerCode == null)
                throw new ArgumentNullException(nameof(readerCode));
            if (indexCode == null)
                throw new ArgumentNullException(nameof(indexCode));

            string code = readerCode + "." + DoGetValueFromNpgsqlDataReader(type, indexCode, valueType, out var codeValueType);
            if (valueType == codeValueType)
                return code;
            if (IsNullableType(valueType))
            {
                if (Nullable.GetUnderlyingType(valueType) == codeValueType)
                    return code;
            }
            {
                code = "(" + GetTypeName(valueType) + ")(" + code + ")";
            }
            return code;
        }

        #endregion

        #region GetValueFromSqlDataReader function

        /// <summary>
        /// Создать код для получения значения из <see cref="SqlDataReader"/>
        /// по типу <see cref="SqlDbType"/> его данных.
        /// </summary>
        /// <param name="readerCode">Код, возвращающий объект <see cref="SqlDataReader"/>.</param>
        /// <param name="type">Тип <see cref="SqlDbType"/> .</param>
        /// <param name="indexCode">Код, возвращающий индекс поля в <see cref="SqlDataReader"/>.</param>
        /// <param name="valueType">
        /// Искомый тип, который ожидается от строки кода, чтобы не требовалось приведение типа.
        /// Приведение производится только для недопустимой комбинации входных данных.
        /// </param>
        /// <returns>Код для получения значения.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="readerCode"/> равен null. <br/>
        /// Или аргумент <paramref name="indexCode"/> равен null. <br/>
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Тип поля базы данных не поддеживается.
        /// </exception>
        /// <example>
        /// <code>
        ///    reader.GetInt32(3)
        /// </code>
        /// </example>
        public static string GetValueFromSqlDataReader(
            string readerCode,
            SqlDbType type,
            string indexCode,
            Type valueType)
        {
            if (readerCode == null)
                throw new ArgumentNullException(nameof(readerCode));
            if (indexCode == null)
                throw new ArgumentNullException(nameof(indexCode));

            string code = readerCode + "." + DoGetValueFromSqlDataReader(type, indexCode, valueType, out var codeValueType);
            if (valueType == codeValueType)
                return code;
            if (IsNullableType(valueType))
            {
                if (Nullable.GetUnderlyingType(valueType) == codeValueType)
                    return code;
            }
            {
                code = "(" + GetTypeName(valueType) + ")(" + code + ")";
            }
            return code;
        }

        #endregion

        #region GetCodeLineIndent function

        /// <summary>
        /// Создать возможно пустую текстовую строку для установки отступа кода.
        /// </summary>
        /// <param name="level">Количество уровней отступов логической вложенности кода.</param>
        /// <param name="startIdnetText">
        /// Текст для отступа, соответствующий уровню вложенности 0. <br/>
        /// Если текст равен null, то равен "        ".
        /// </param>
        /// <returns>Текстовая строка для установки отступа кода</returns>
        public static string GetCodeLineIndent(
            int level,
            string startIdnetText = null)
        {
            var text = startIdnetText ?? "        ";
            for (int i = 0; i < level; ++i)
            {
                text += "    ";
            }
            return text;
        }

        #endregion

        #region GetNpgsqlDbTypeTypeLiteral and ToLiteral functions

        /// <summary>
        /// Создать литерал значения типа <see cref="NpgsqlDbType"/>.
        /// </summary>
        /// <param name="type">Тип <see cref="NpgsqlDbType"/> .</param>
        /// <returns>Литерал типа</returns>
        public static string GetNpgsqlDbTypeTypeLiteral(NpgsqlDbType type)
        {
            return "NpgsqlDbType." + CodeGeneratorHelpers.EnumToString(type);
        }

        /// <summary>
        /// Создать литерал значения типа <see cref="NpgsqlDbType"/>.
        /// </summary>
        /// <param name="type">Тип <see cref="NpgsqlDbType"/> .</param>
        /// <returns>Литерал типа</returns>
        public static string ToLiteral(this NpgsqlDbType type)
        {
            return GetNpgsqlDbTypeTypeLiteral(type);
        }

        #endregion

        #region AsPrivateFieldName function

        /// <summary>
        /// Создать имя закрытого поля из указанного текста.
        /// </summary>
        /// <param name="text">Текст.</param>
        /// <returns>Имя закрытого поля.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="text"/> равен null. <br/>
        /// </exception>
        public static string AsPrivateFieldName(this string text)
        {
            return GetPrivateFieldName(text);
        }

        #endregion

        #region AsPublicFieldName function

        /// <summary>
        /// Создать имя открытого поля из указанного текста.
        /// </summary>
        /// <param name="text">Текст.</param>
        /// <returns>Имя открытого поля.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="text"/> равен null. <br/>
        /// </exception>
        public static string AsPublicFieldName(this string text)
        {
            return GetPublicFieldName(text);
        }

        #endregion

        #region AsLiteral function

        /// <summary>
        /// Создать строковый литерал.
        /// </summary>
        /// <param name="text">Описание</param>
        /// <returns>Строковый литерал.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="text"/> равен null. <br/>
        /// </exception>
        public static string AsLiteral(this string text)
        {
            return GetStringLiteral(text);
        }

        /// <summary>
        /// Создать литерал.
        /// </summary>
        /// <param name="type">Тип SQL параметра <see cref="NpgsqlDbType"/>.</param>
        /// <returns>Литерал.</returns>
        public static string AsLiteral(this NpgsqlDbType type)
        {
            return "NpgsqlDbType." + CodeGeneratorHelpers.EnumToString(type);
        }

        /// <summary>
        /// Создать литерал.
        /// </summary>
        /// <param name="type">Тип SQL параметра <see cref="SqlDbType"/>.</param>
        /// <returns>Литерал.</returns>
        public static string AsLiteral(this SqlDbType type)
        {
            return $"SqlDbType.{type}";
        }

        #endregion

        #region EnumToString function

        /// <summary>
        /// Создать имя константы из значения перечислителя.
        /// </summary>
        /// <param name="value">Значение перечислителя.</param>
        /// <returns>Имя константы.</returns>
        /// <remarks>
        /// Если константа не найдена, то используется вызов <see cref="Enum.ToString()"/>.
        /// </remarks>
        public static string EnumToString(this Enum value)
        {
            foreach (FieldInfo fi in value.GetType().GetFields())
            {
                if (fi.IsSpecialName
                    || fi.IsDefined(typeof(ObsoleteAttribute), false)
                    || ((Enum)fi.GetValue(null)).CompareTo(value) != 0)
                    continue;

                return fi.Name;
            }

            return value.ToString();
        }

        #endregion

        #region GetSqlDbTypeLiteral function

        /// <summary>
        /// Создать литерал для <see cref="SqlDbType"/>.
        /// </summary>
        /// <param name="type">Тип <see cref="SqlDbType"/>.</param>
        /// <returns>Литерал</returns>
        public static string GetSqlDbTypeLiteral(SqlDbType type)
        {
            return $"SqlDbType.{type}";
        }

        #endregion

        #region GetPostgreSqlTableName function

        /// <summary>
        /// Создать имя таблицы для операторов SQL для PostgreSQL.
        /// </summary>
        /// <param name="tableName">Простое имя без схемы таблицы.</param>
        /// <param name="isQuotedName">Указывает, что имя таблицы нужно заключить в кавычки.</param>
        /// <param name="asCodeLiteral">Создавать ли код-литерал.</param>
        /// <returns>Имя таблицы с учетом требования контекста и возможно кавычек для sql-команды.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="tableName"/> равен null. <br/>
        /// </exception>
        public static string GetPostgreSqlTableName(
            string tableName,
            bool isQuotedName,
            bool asCodeLiteral = false)
        {
            if (tableName == null)
                throw new ArgumentNullException(nameof(tableName));

            if (!isQuotedName)
            {
                if (asCodeLiteral)
                {
                    return "@\"" + tableName + "\"";
                }

                return tableName;
            }

            if (asCodeLiteral)
            {
                return "@\"\"\"" + tableName + "\"\"\"";
            }

            return
                CodeGeneratorHelpers.PostgreSqlDelimitedIdentifierPreGeneration +
                tableName +
                CodeGeneratorHelpers.PostgreSqlDelimitedIdentifierPreGeneration;
        }

        #endregion

        #region GetDbTableName function

        /// <summary>
        /// Создать имя таблицы для операторов SQL для SQL Server.
        /// </summary>
        /// <param name="tableName">Простое имя без схемы таблицы.</param>
        /// <param name="asCodeLiteral">Создавать ли код-литерал.</param>
        /// <returns>Имя таблицы с учетом требования контекста и возможно кавычек для sql-команды.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="tableName"/> равен null. <br/>
        /// </exception>
        public static string GetDbTableName(
            string tableName,
            bool asCodeLiteral = false)
        {
            if (tableName == null)
                throw new ArgumentNullException(nameof(tableName));

            if (asCodeLiteral)
            {
                return "@\"[" + tableName + "]\"";
            }

            return "[" + tableName + "]";
        }

        #endregion

        #region GetPostgreSqlColumnName function

        /// <summary>
        /// Создать имя колонки для операторов SQL для PostgreSQL.
        /// </summary>
        /// <param name="columnName">Имя колонки.</param>
        /// <returns>Имя колонки.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="columnName"/> равен null. <br/>
        /// </exception>
        public static string GetPostgreSqlColumnName(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException(nameof(columnName));

            return
                CodeGeneratorHelpers.PostgreSqlDelimitedIdentifierPreGeneration +
                columnName +
                CodeGeneratorHelpers.PostgreSqlDelimitedIdentifierPreGeneration;
        }

        #endregion

        #region GetDbColumntName function

        /// <summary>
        /// Создать имя колонки для операторов SQL для SQL Server.
        /// </summary>
        /// <param name="columnName">Имя колонки.</param>
        /// <returns>Имя колонки.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="columnName"/> равен null. <br/>
        /// </exception>
        public static string GetDbColumnName(string columnName)
        {
            if (columnName == null)
                throw new ArgumentNullException(nameof(columnName));

            return "[" + columnName + "]";
        }

        #endregion

        #region GetPrivateFieldName function

        /// <summary>
        /// Создать имя закрытого поля из указанного текста.
        /// </summary>
        /// <param name="text">Текст.</param>
        /// <returns>Имя закрытого поля.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="text"/> равен null. <br/>
        /// </exception>
        public static string GetPrivateFieldName(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            return $"m_{char.ToLower(text[0])}{text.Substring(1, text.Length - 1)}";
        }

        #endregion

        #region GetPublicFieldName function

        /// <summary>
        /// Создать имя открытого поля из указанного текста.
        /// </summary>
        /// <param name="text">Текст.</param>
        /// <returns>Имя открытого поля.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="text"/> равен null. <br/>
        /// </exception>
        public static string GetPublicFieldName(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            return $"{char.ToUpper(text[0])}{text.Substring(1, text.Length - 1)}";
        }

        #endregion

        #region GetTypeName function

        /// <summary>
        /// Получить имя типа языка C#.
        /// </summary>
        /// <param name="type">Тип.</param>
        /// <returns>Имя типа.</returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="type"/> == null.
        /// </exception>
        public static string GetTypeName(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (typeof(byte) == type)
            {
                return "byte";
            }
            if (typeof(byte?) == type)
            {
                return "byte?";
            }
            if (typeof(sbyte) == type)
            {
                return "sbyte";
            }
            if (typeof(sbyte?) == type)
            {
                return "sbyte?";
            }
            if (typeof(short) == type)
            {
                return "short";
            }
            if (typeof(short?) == type)
            {
                return "short?";
            }
            if (typeof(ushort) == type)
            {
                return "ushort";
            }
            if (typeof(ushort?) == type)
            {
                return "ushort?";
            }
            if (typeof(int) == type)
            {
                return "int";
            }
            if (typeof(int?) == type)
            {
                return "int?";
            }
            if (typeof(uint) == type)
            {
                return "uint";
            }
            if (typeof(uint?) == type)
            {
                return "uint?";
            }
            if (typeof(long) == type)
            {
                return "long";
            }
            if (typeof(long?) == type)
            {
                return "long?";
            }
            if (typeof(ulong) == type)
            {
                return "ulong";
            }
            if (typeof(ulong?) == type)
            {
                return "ulong?";
            }
            if (typeof(float) == type)
            {
                return "float";
            }
            if (typeof(float?) == type)
            {
                return "float?";
            }
            if (typeof(double) == type)
            {
                return "double";
            }
            if (typeof(double?) == type)
            {
                return "double?";
            }
            if (typeof(decimal) == type)
            {
                return "decimal";
            }
            if (typeof(decimal?) == type)
            {
                return "decimal?";
            }
            if (typeof(char) == type)
            {
                return "char";
            }
            if (typeof(char?) == type)
            {
                return "char?";
            }
            if (typeof(bool) == type)
            {
                return "bool";
            }
            if (typeof(bool?) == type)
            {
                return "bool?";
            }
            if (typeof(string) == type)
            {
                return "string";
            }
            if (typeof(byte[]) == type)
            {
                return "byte[]";
            }
            if (typeof(TimeSpan) == type)
            {
                return "TimeSpan";
            }
            if (typeof(TimeSpan?) == type)
            {
                return "TimeSpan?";
            }
            if (typeof(DateTime) == type)
            {
                return "DateTime";
            }
            if (typeof(DateTime?) == type)
            {
                return "DateTime?";
            }
            if (typeof(DateTimeOffset) == type)
            {
                return "DateTimeOffset";
            }
            if (typeof(DateTimeOffset?) == type)
            {
                return "DateTimeOffset?";
            }
            if (typeof(Guid) == type)
            {
                return "Guid";
            }
            if (typeof(Guid?) == type)
            {
                return "Guid?";
            }
            return type.Name;
        }

        #endregion

        #region AsLiteral function

        /// <summary>
        /// Преобразовать в текстовый код.
        /// </summary>
        /// <param name="value">Целочисленное значение.</param>
        /// <returns>Текстовый код.</returns>
        public static string AsLiteral(this int value)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Преобразовать в текстовый код.
        /// </summary>
        /// <param name="value">Преобразуемое в код.</param>
        /// <returns>Код.</returns>
        public static string AsLiteral(this bool value)
        {
            return GetLiteral(value);
        }

        /// <summary>
        /// Создать литерал значения <see cref="bool"/>.
        /// </summary>
        /// <param name="value">Логическое значение.</param>
        /// <returns>Литерал значения</returns>
        public static string GetLiteral(bool value)
        {
            return value ? "true" : "false";
        }

        /// <summary>
        /// Создать строковый литерал.
        /// </summary>
        /// <param name="text">Текст.</param>
        /// <returns><paramref name="text"/> as string literal.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="text"/> равен null. <br/>
        /// </exception>
        public static string GetStringLiteral(string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            var builder = new StringBuilder();
            builder.Append('@');
            builder.Append('"');
            foreach (char ch in text)
            {
                builder.Append(ch);
                if (ch == '"')
                {
                    builder.Append('"');
                }
            }
            builder.Append('"');

            return builder.ToString();
        }

        #endregion

        #region GetDocCommentBody function

        /// <summary>
        /// Создать тело документирующего комментария из указанного текста.
        /// </summary>
        /// <param name="prefix">Префикс каждой строки комментария.</param>
        /// <param name="text">Текст.</param>
        /// <returns>Строки документирующего комментария.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="text"/> равен null. <br/>
        /// </exception>
        public static string GetDocCommentBody(string prefix, string text)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            var builder = new StringBuilder();
            using (var reader = new StringReader(text))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    builder.AppendLine(prefix + "/// " + line);
                }
            }

            return builder.ToString();
        }

        #endregion

        #region Mapper type name functions

        /// <summary>
        /// Создать имя интерфейса маппера.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns>Имя интерфейса маппера.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="name"/> равен null. <br/>
        /// </exception>
        public static string GetMapperIntefaceTypeName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return "IMapper" + GetPublicFieldName(name);
        }

        /// <summary>
        /// Создать имя класса реализации маппера.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns>Имя класса реализации маппера.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="name"/> равен null. <br/>
        /// </exception>
        public static string GetMapperImplementTypeName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return "Mapper" + GetPublicFieldName(name);
        }

        /// <summary>
        /// Создать имя метода построителя запроса.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns>Имя метода построителя запроса.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="name"/> равен null. <br/>
        /// </exception>
        public static string GetQueryBuilderMethodName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return "QueryFor" + GetPublicFieldName(name);
        }

        /// <summary>
        /// Создать имя класса автотестов маппера.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns>Имя класса автотестов маппера.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="name"/> равен null. <br/>
        /// </exception>
        public static string GetMapperTestTypeName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return "AutoTestsMapper" + GetPublicFieldName(name);
        }

        /// <summary>
        /// Создать имя класса.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns>Имя класса.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="name"/> равен null. <br/>
        /// </exception>
        public static string GetClassName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return GetPublicFieldName(name);
        }

        /// <summary>
        /// Создать имя класса чтения данных для массовой вставки.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns>Имя класса чтения данных для массовой вставки.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="name"/> равен null. <br/>
        /// </exception>
        public static string GetMapperBulkInsertDataReaderTypeName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return "BulkInsertDataReader" + GetPublicFieldName(name);
        }

        /// <summary>
        /// Создать имя класса DTO новой записи.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns>Имя класса DTO.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="name"/> равен null. <br/>
        /// </exception>
        public static string GetMapperNewDtoTypeName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return GetPublicFieldName(name) + "DtoNew";
        }

        /// <summary>
        /// Создать имя класса DTO актуальной записи.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns>Имя класса DTO.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="name"/> равен null. <br/>
        /// </exception>
        public static string GetMapperActualDtoTypeName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return GetPublicFieldName(name) + "DtoActual";
        }

        /// <summary>
        /// Создать имя класса DTO измененной записи.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns>Имя класса DTO.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="name"/> равен null. <br/>
        /// </exception>
        public static string GetMapperChangedDtoTypeName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return GetPublicFieldName(name) + "DtoChanged";
        }

        /// <summary>
        /// Создать имя класса DTO удаленной записи.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <returns>Имя класса DTO.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="name"/> равен null. <br/>
        /// </exception>
        public static string GetMapperDeletedDtoTypeName(string name)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            return GetPublicFieldName(name) + "DtoDeleted";
        }

        #endregion

        #region GetTypeNameString function

        /// <summary>
        /// Получить имя типа языка C#.
        /// </summary>
        /// <param name="type">Тип.</param>
        /// <returns>Имя типа.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string GetTypeNameString(Type type)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            if (typeof(byte) == type)
            {
                return "byte";
            }
            if (typeof(byte?) == type)
            {
                return "byte?";
            }
            if (typeof(sbyte) == type)
            {
                return "sbyte";
            }
            if (typeof(sbyte?) == type)
            {
                return "sbyte?";
            }
            if (typeof(short) == type)
            {
                return "short";
            }
            if (typeof(short?) == type)
            {
                return "short?";
            }
            if (typeof(ushort) == type)
            {
                return "ushort";
            }
            if (typeof(ushort?) == type)
            {
                return "ushort?";
            }
            if (typeof(int) == type)
            {
                return "int";
            }
            if (typeof(int?) == type)
            {
                return "int?";
            }
            if (typeof(uint) == type)
            {
                return "uint";
            }
            if (typeof(uint?) == type)
            {
                return "uint?";
            }
            if (typeof(long) == type)
            {
                return "long";
            }
            if (typeof(long?) == type)
            {
                return "long?";
            }
            if (typeof(ulong) == type)
            {
                return "ulong";
            }
            if (typeof(ulong?) == type)
            {
                return "ulong?";
            }
            if (typeof(float) == type)
            {
                return "float";
            }
            if (typeof(float?) == type)
            {
                return "float?";
            }
            if (typeof(double) == type)
            {
                return "double";
            }
            if (typeof(double?) == type)
            {
                return "double?";
            }
            if (typeof(decimal) == type)
            {
                return "decimal";
            }
            if (typeof(decimal?) == type)
            {
                return "decimal?";
            }
            if (typeof(char) == type)
            {
                return "char";
            }
            if (typeof(char?) == type)
            {
                return "char?";
            }
            if (typeof(bool) == type)
            {
                return "bool";
            }
            if (typeof(bool?) == type)
            {
                return "bool?";
            }
            if (typeof(string) == type)
            {
                return "string";
            }
            if (typeof(byte[]) == type)
            {
                return "byte[]";
            }
            if (typeof(TimeSpan) == type)
            {
                return "TimeSpan";
            }
            if (typeof(TimeSpan?) == type)
            {
                return "TimeSpan?";
            }
            if (typeof(DateTime) == type)
            {
                return "DateTime";
            }
            if (typeof(DateTime?) == type)
            {
                return "DateTime?";
            }
            if (typeof(DateTimeOffset) == type)
            {
                return "DateTimeOffset";
            }
            if (typeof(DateTimeOffset?) == type)
            {
                return "DateTimeOffset?";
            }
            if (typeof(Guid) == type)
            {
                return "Guid";
            }
            if (typeof(Guid?) == type)
            {
                return "Guid?";
            }
            return type.Name;
        }

        #endregion

        #region GetTypeFromString function

        /// <summary>
        /// Получить тип по его строковому имени.
        /// </summary>
        /// <param name="typeName">Имя типа.</param>
        /// <returns>Тип.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="typeName"/> равен null.
        /// </exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Type GetTypeFromString(string typeName)
        {
            if (typeName == null)
                throw new ArgumentNullException(nameof(typeName));

            if ("byte" == typeName)
            {
                return typeof(byte);
            }
            if ("byte?" == typeName)
            {
                return typeof(byte?);
            }
            if ("sbyte" == typeName)
            {
                return typeof(sbyte);
            }
            if ("sbyte?" == typeName)
            {
                return typeof(sbyte?);
            }
            if ("short" == typeName)
            {
                return typeof(short);
            }
            if ("short?" == typeName)
            {
                return typeof(short?);
            }
            if ("ushort" == typeName)
            {
                return typeof(ushort);
            }
            if ("ushort?" == typeName)
            {
                return typeof(ushort?);
            }
            if ("int" == typeName)
            {
                return typeof(int);
            }
            if ("int?" == typeName)
            {
                return typeof(int?);
            }
            if ("uint" == typeName)
            {
                return typeof(uint);
            }
            if ("uint?" == typeName)
            {
                return typeof(uint?);
            }
            if ("long" == typeName)
            {
                return typeof(long);
            }
            if ("long?" == typeName)
            {
                return typeof(long?);
            }
            if ("ulong" == typeName)
            {
                return typeof(ulong);
            }
            if ("ulong?" == typeName)
            {
                return typeof(ulong?);
            }
            if ("float" == typeName)
            {
                return typeof(float);
            }
            if ("float?" == typeName)
            {
                return typeof(float?);
            }
            if ("double" == typeName)
            {
                return typeof(double);
            }
            if ("double?" == typeName)
            {
                return typeof(double?);
            }
            if ("decimal" == typeName)
            {
                return typeof(decimal);
            }
            if ("decimal?" == typeName)
            {
                return typeof(decimal?);
            }
            if ("char" == typeName)
            {
                return typeof(char);
            }
            if ("char?" == typeName)
            {
                return typeof(char?);
            }
            if ("bool" == typeName)
            {
                return typeof(bool);
            }
            if ("bool?" == typeName)
            {
                return typeof(bool?);
            }
            if ("string" == typeName)
            {
                return typeof(string);
            }
            if ("byte[]" == typeName)
            {
                return typeof(byte[]);
            }
            if ("TimeSpan" == typeName)
            {
                return typeof(TimeSpan);
            }
            if ("TimeSpan?" == typeName)
            {
                return typeof(TimeSpan?);
            }
            if ("DateTime" == typeName)
            {
                return typeof(DateTime);
            }
            if ("DateTime?" == typeName)
            {
                return typeof(DateTime?);
            }
            if ("DateTimeOffset" == typeName)
            {
                return typeof(DateTimeOffset);
            }
            if ("DateTimeOffset?" == typeName)
            {
                return typeof(DateTimeOffset?);
            }
            if ("Guid" == typeName)
            {
                return typeof(Guid);
            }
            if ("Guid?" == typeName)
            {
                return typeof(Guid?);
            }
            return Type.GetType(typeName);
        }

        #endregion

        #region ReadType function

        /// <summary>
        /// Прочитать элемент описания типа.
        /// </summary>
        /// <param name="attribute">Атрибут содержащий описание типа.</param>
        /// <returns>Тип.</returns>
        /// <exception cref="ArgumentNullException">
        /// Аргумент <paramref name="attribute"/> равен null. <br/>
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Ошибка в описании атрибута <paramref name="attribute"/>.
        /// </exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Type ReadType(this XAttribute attribute)
        {
            if (attribute == null)
                throw new ArgumentNullException(nameof(attribute));

            var type = GetTypeFromString(attribute.Value);
            if (type != null)
            {
                return type;
            }

            throw new InvalidOperationException(
                $"Значение '{attribute.Value}' атрибута '{attribute.Name}' элемента '{XmlReadHelpers.GetPath(attribute.Parent)}' не корректно.");
        }

        #endregion

        #endregion

        #region properties

        /// <summary>
        /// Все типы полей базы данных PostgreSQL, которые поддерживает кодогенератор.
        /// </summary>
        public static readonly List<NpgsqlDbType> SupportedPostgreSqlDbTypes =
            new List<NpgsqlDbType>()
            {
                NpgsqlDbType.Bigint,
                NpgsqlDbType.Boolean,
                NpgsqlDbType.Smallint,
                NpgsqlDbType.Integer,
                NpgsqlDbType.Real,
                NpgsqlDbType.Numeric,
                NpgsqlDbType.Money,
                NpgsqlDbType.Text,
                NpgsqlDbType.Varchar,
                NpgsqlDbType.Char,
                NpgsqlDbType.Xml,
                NpgsqlDbType.Json,
                NpgsqlDbType.Jsonb,
                NpgsqlDbType.Uuid,
                NpgsqlDbType.Date,
                NpgsqlDbType.Timestamp,
                NpgsqlDbType.TimestampTz,
                NpgsqlDbType.Time,
                NpgsqlDbType.TimeTz,
                NpgsqlDbType.Bytea,
                NpgsqlDbType.InternalChar,
                NpgsqlDbType.Double,
            };

        /// <summary>
        /// Все типы SQL параметров SQL Server, которые поддерживает кодогенератор.
        /// </summary>
        public static readonly List<SqlDbType> SupportedSqlDbTypes =
            new List<SqlDbType>()
            {
                SqlDbType.BigInt,
                SqlDbType.Binary,
                SqlDbType.Bit,
                SqlDbType.Char,
                SqlDbType.DateTime,
                SqlDbType.Decimal,
                SqlDbType.Float,
                SqlDbType.Image,
                SqlDbType.Int,
                SqlDbType.Money,
                SqlDbType.NChar,
                SqlDbType.NText,
                SqlDbType.NVarChar,
                SqlDbType.Real,
                SqlDbType.UniqueIdentifier,
                SqlDbType.SmallDateTime,
                SqlDbType.SmallInt,
                SqlDbType.SmallMoney,
                SqlDbType.Text,
                SqlDbType.Timestamp,
                SqlDbType.TinyInt,
                SqlDbType.VarBinary,
                SqlDbType.VarChar,
                SqlDbType.Xml,
                SqlDbType.Date,
                SqlDbType.Time,
                SqlDbType.DateTime2,
                SqlDbType.DateTimeOffset,
            };
        #endregion

        #endregion

        #region private

        #region methods

        #region GetValueFromNpgsqlDataReader function

        /// <summary>
        /// Добавить код для получения значения из <see cref="NpgsqlDataReader"/>
        /// по типу <see cref="NpgsqlDbType"/> его данных.
        /// </summary>
        /// <param name="type">Тип <see cref="NpgsqlDbType"/> .</param>
        /// <param name="indexCode">Код, возвращающий индекс поля в <see cref="NpgsqlDataReader"/>.</param>
        /// <param name="expectedType">
        /// Искомый тип, который ожидается от строки кода, чтобы не требовалось приведение типа.
        /// </param>
        /// <param name="valueType">
        /// Тип значения, возвращаемого кодом.
        /// </param>
        /// <returns>Код для получения значения.</returns>
        /// <exception cref="InvalidOperationException">
        /// Тип поля базы данных не поддеживается.
        /// </exception>
        /// <example>
        /// <code>
        ///    GetInt32(3)
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string DoGetValueFromNpgsqlDataReader(
            NpgsqlDbType type,
            string indexCode,
            Type expectedType,
            out Type valueType)
        {
            if (NpgsqlDbType.Bigint == type)
            {
                valueType = typeof(long);
                return $"GetInt64({indexCode})";
            }
            if (NpgsqlDbType.Boolean == type)
            {
                valueType = typeof(bool);
                return $"GetBoolean({indexCode})";
            }
            if (NpgsqlDbType.Smallint == type)
            {
                valueType = typeof(short);
                return $"GetInt16({indexCode})";
            }
            if (NpgsqlDbType.Integer == type)
            {
                valueType = typeof(int);
                return $"GetInt32({indexCode})";
            }
            if (NpgsqlDbType.Real == type)
            {
                valueType = typeof(double);
                return $"GetDouble({indexCode})";
            }
            if (NpgsqlDbType.Double == type)
            {
                valueType = typeof(double);
                return $"GetDouble({indexCode})";
            }
            if (NpgsqlDbType.Numeric == type)
            {
                valueType = typeof(decimal);
                return $"GetDecimal({indexCode})";
            }
            if (NpgsqlDbType.Money == type)
            {
                valueType = typeof(decimal);
                return $"GetDecimal({indexCode})";
            }
            if (NpgsqlDbType.Text == type)
            {
                valueType = typeof(string);
                return $"GetString({indexCode})";
            }
            if (NpgsqlDbType.Varchar == type)
            {
                valueType = typeof(string);
                return $"GetString({indexCode})";
            }
            if (NpgsqlDbType.Char == type)
            {
                if (expectedType == typeof(string))
                {
                    valueType = typeof(string);
                    return $"GetString({indexCode})";
                }
                valueType = typeof(char);
                return $"GetString({indexCode})[0]";
            }
            if (NpgsqlDbType.Xml == type)
            {
                valueType = typeof(string);
                return $"GetString({indexCode})";
            }
            if (NpgsqlDbType.Json == type)
            {
                valueType = typeof(string);
                return $"GetString({indexCode})";
            }
            if (NpgsqlDbType.Jsonb == type)
            {
                valueType = typeof(string);
                return $"GetString({indexCode})";
            }
            if (NpgsqlDbType.Uuid == type)
            {
                valueType = typeof(Guid);
                return $"GetGuid({indexCode})";
            }
            if (NpgsqlDbType.Date == type)
            {
                valueType = typeof(DateTime);
                return $"GetDateTime({indexCode})";
            }
            if (NpgsqlDbType.Timestamp == type)
            {
                valueType = typeof(DateTime);
                return $"GetDateTime({indexCode})";
            }
            if (NpgsqlDbType.TimestampTz == type)
            {
                valueType = typeof(DateTimeOffset);
                return $"GetFieldValue<DateTimeOffset>({indexCode})";
            }
            if (NpgsqlDbType.Time == type)
            {
                valueType = typeof(TimeSpan);
                return $"GetTimeSpan({indexCode})";
            }
            if (NpgsqlDbType.TimeTz == type)
            {
                valueType = typeof(DateTimeOffset);
                return $"GetFieldValue<DateTimeOffset>({indexCode})";
            }
            if (NpgsqlDbType.Bytea == type)
            {
                valueType = typeof(object);
                return $"GetValue({indexCode})";
            }
            if (NpgsqlDbType.InternalChar == type)
            {
                if (expectedType == typeof(string))
                {
                    valueType = typeof(string);
                    return $"GetString({indexCode})";
                }
                if (
                    expectedType == typeof(byte) ||
                    (
                        IsNullableType(expectedType) &&
                        Nullable.GetUnderlyingType(expectedType) == typeof(byte)
                    ))
                {
                    valueType = typeof(byte);
                    return $"GetByte({indexCode})";
                }
                valueType = typeof(char);
                return $"GetString({indexCode})[0]";
            }
            throw new InvalidOperationException($"Тип '{type}' не поддерживается.");
        }

        #endregion

        #region GetValueFromSqlDataReader function

        /// <summary>
        /// Добавить код для получения значения из <see cref="SqlDataReader"/>
        /// по типу <see cref="SqlDbType"/> его данных.
        /// </summary>
        /// <param name="type">Тип <see cref="SqlDbType"/> .</param>
        /// <param name="indexCode">Код, возвращающий индекс поля в <see cref="SqlDataReader"/>.</param>
        /// <param name="expectedType">
        /// Искомый тип, который ожидается от строки кода, чтобы не требовалось приведение типа.
        /// </param>
        /// <param name="valueType">Тип значения, возвращаемого кодом.</param>
        /// <returns>Код для получения значения.</returns>
        /// <exception cref="InvalidOperationException">
        /// Тип поля базы данных не поддеживается.
        /// </exception>
        /// <example>
        /// <code>
        ///    GetInt32(3)
        /// </code>
        /// </example>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string DoGetValueFromSqlDataReader(
            SqlDbType type,
            string indexCode,
            Type expectedType,
            out Type valueType)
        {
            if (SqlDbType.BigInt == type)
            {
                valueType = typeof(long);
                return $"GetInt64({indexCode})";
            }
            if (SqlDbType.Binary == type)
            {
                valueType = typeof(Byte[]);
                return $"GetSqlBinary({indexCode}).Value";
            }
            if (SqlDbType.Bit == type)
            {
                valueType = typeof(bool);
                return $"GetBoolean({indexCode})";
            }
            if (SqlDbType.Char == type)
            {
                if (expectedType == typeof(string))
                {
                    valueType = typeof(string);
                    return $"GetString({indexCode})";
                }
                valueType = typeof(char);
                return $"GetSqlChars({indexCode}).Value[0]";
            }
            if (SqlDbType.DateTime == type)
            {
                valueType = typeof(DateTime);
                return $"GetDateTime({indexCode})";
            }
            if (SqlDbType.Decimal == type)
            {
                valueType = typeof(decimal);
                return $"GetDecimal({indexCode})";
            }
            if (SqlDbType.Float == type)
            {
                valueType = typeof(double);
                return $"GetDouble({indexCode})";
            }
            if (SqlDbType.Image == type)
            {
                valueType = typeof(Byte[]);
                return $"GetSqlBinary({indexCode}).Value";
            }
            if (SqlDbType.Int == type)
            {
                valueType = typeof(int);
                return $"GetInt32({indexCode})";
            }
            if (SqlDbType.Money == type)
            {
                valueType = typeof(decimal);
                return $"GetDecimal({indexCode})";
            }
            if (SqlDbType.NChar == type)
            {
                valueType = typeof(string);
                return $"GetString({indexCode})";
            }
            if (SqlDbType.NText == type)
            {
                valueType = typeof(string);
                return $"GetString({indexCode})";
            }
            if (SqlDbType.NVarChar == type)
            {
                valueType = typeof(string);
                return $"GetString({indexCode})";
            }
            if (SqlDbType.Real == type)
            {
                valueType = typeof(Single);
                return $"GetFloat({indexCode})";
            }
            if (SqlDbType.UniqueIdentifier == type)
            {
                valueType = typeof(Guid);
                return $"GetGuid({indexCode})";
            }
            if (SqlDbType.SmallDateTime == type)
            {
                valueType = typeof(DateTime);
                return $"GetDateTime({indexCode})";
            }
            if (SqlDbType.SmallInt == type)
            {
                valueType = typeof(short);
                return $"GetInt16({indexCode})";
            }
            if (SqlDbType.SmallMoney == type)
            {
                valueType = typeof(decimal);
                return $"GetDecimal({indexCode})";
            }
            if (SqlDbType.Text == type)
            {
                valueType = typeof(string);
                return $"GetString({indexCode})";
            }
            if (SqlDbType.Timestamp == type)
            {
                valueType = typeof(Byte[]);
                return $"GetSqlBytes({indexCode}).Value";
            }
            if (SqlDbType.TinyInt == type)
            {
                valueType = typeof(byte);
                return $"GetByte({indexCode})";
            }
            if (SqlDbType.VarBinary == type)
            {
                valueType = typeof(Byte[]);
                return $"GetSqlBinary({indexCode}).Value";
            }
            if (SqlDbType.VarChar == type)
            {
                valueType = typeof(string);
                return $"GetString({indexCode})";
            }
            if (SqlDbType.Xml == type)
            {
                valueType = typeof(string);
                return $"GetString({indexCode})";
            }
            if (SqlDbType.Date == type)
            {
                valueType = typeof(DateTime);
                return $"GetDateTime({indexCode})";
            }
            if (SqlDbType.Time == type)
            {
                valueType = typeof(TimeSpan);
                return $"GetTimeSpan({indexCode})";
            }
            if (SqlDbType.DateTime2 == type)
            {
                valueType = typeof(DateTime);
                return $"GetDateTime({indexCode})";
            }
            if (SqlDbType.DateTimeOffset == type)
            {
                valueType = typeof(DateTimeOffset);
                return $"GetDateTimeOffset({indexCode})";
            }

            throw new InvalidOperationException($"Тип '{type}' не поддерживается.");
        }

        #endregion

        #region IsNullableType function

        /// <summary>
        /// Указывает, что тип <paramref name="valueType"/> является <see cref="Nullable"/>.
        /// </summary>
        /// <param name="valueType">Тип.</param>
        /// <returns>
        /// <see langword="true"/> - тип <paramref name="valueType"/> является <see cref="Nullable"/>, <br/>
        /// <see langword="false"/> - в противном случае.
        /// </returns>
        private static bool IsNullableType(Type valueType)
        {
            return valueType.IsGenericType &&
                valueType.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        #endregion

        #endregion

        #region consts

        /// <summary>
        /// Префикс закавычивания SQL идентификаторов PostgreSQL
        /// при генерации. И которая будет заменена на двойную кавычку
        /// <see cref="PostgreSqlDelimitedIdentifierSqlCode"/>
        /// в образующейся строке SQL кода.
        /// </summary>
        public static readonly string PostgreSqlDelimitedIdentifierPreGeneration = $"_{Guid.NewGuid():N}_";

        /// <summary>
        /// Строка, соответствующая для закавычивания SQL идентификаторов в SQL коде.
        /// Согласно <see cref="PostgreSqlDelimitedIdentifierPreGeneration"/>.
        /// Тот вариант, который будет в скомпилированное сборке.
        /// </summary>
        public static readonly string PostgreSqlDelimitedIdentifierSqlCode = "\"\"";

        #endregion

        #endregion
    }
}
