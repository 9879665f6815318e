/*
 * Builds the C# source text of one generated file from a SchemaMappers description. The file holds
 * four kinds of data-transfer classes per mapper, two constant classes that identify mappers, and
 * one interface per mapper. Generate is the only public entry point that writes text. It creates
 * the StringBuilder field m_text, and every private writer appends to that builder, so the writers
 * work only while Generate is running and only in the order Generate calls them. The static
 * GetAlternateKeys and GetCollections methods check the key and collection definitions and group
 * their fields. The interface writer uses them to build the parameter lists of its lookup,
 * enumeration and count methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using SydeVia.Wattle3.CodeGeneration.Common;
using SydeVia.Wattle3.CodeGeneration.Generators.Schema;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Генератор кода.
    /// </summary>
    public class MappersInterfacesCodeGenerator
    {
        /*
         * Вспомогательные поля.
         */

        /// <summary>
        /// Формируемый текст.
        /// </summary>
        StringBuilder m_text;


        /// <summary>
        /// Генерация кода.
        /// </summary>
        /// <param name="schemaMappers">Схема реализации данных.</param>
        public string Generate(SchemaMappers schemaMappers)
        {
            // A null schema stops generation before the builder is created. No partial text is
            // produced in that case.
            if (schemaMappers == null)
            {
                // The argument name is given through nameof, so a rename of the parameter keeps
                // the exception message in step.
                throw new ArgumentNullException(nameof(schemaMappers));
            }

            // Сформированный текст.
            m_text = new StringBuilder();

            // The generated file opens with a block comment that marks it as produced
            // automatically. Each AppendLine adds one line of that block, and the order of these
            // calls is the order of the lines in the output.
            m_text.AppendLine("/*");
            m_text.AppendLine("* Файл создан автоматически. Не редактировать вручную.");
            m_text.AppendLine("*");
            m_text.AppendLine("* Интерфейсы мапперов.");
            m_text.AppendLine("*");
            // GetType() returns the runtime type, so a subclass of this generator would write its
            // own full type name here rather than this class's name.
            m_text.AppendLine("* Генератор - " + GetType().FullName);
            m_text.AppendLine("*");
            m_text.AppendLine("*/");

            // Checks every mapper before any text depends on the result. The flag decides whether
            // the PostgreSql mappers namespace is imported. Its condition matches the one that
            // adds IPartitionsMapper to an interface in GenerateMapperInterface, so the two checks
            // must change together.
            var usePostgreSql = false;
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // The type pattern fails for any storage that is not the PostgreSql variant. The
                // null-conditional on Partitions plus the comparison with true makes a missing
                // Partitions object count as false instead of throwing. For example, a PostgreSql
                // storage with Partitions null leaves usePostgreSql unchanged.
                if ((schemaMapper.IdentityField.Storage is SchemaMapperIdentityFieldStoragePostgreSql storagePostgreSql) &&
                    (storagePostgreSql.Partitions?.PartitionsExpandInterface == true))
                {
                    // One matching mapper is enough to need the import, so the flag is set here
                    // and never cleared.
                    usePostgreSql = true;
                    // Leaves the scan at the first match, because further mappers cannot change a
                    // flag that is already true.
                    break;
                }
            }

            // Пространства имён.
            m_text.Append(new UsingBuilder()
                .Add("System")
                .Add("System.Collections.Generic")
                .Add("System.Diagnostics.CodeAnalysis")
                .Add("System.Threading")
                .Add("System.Threading.Tasks")
                .Add("MessagePack")
                .Add("MessagePack.Formatters")
                .Add("SydeVia.Wattle3.Mappers.Interfaces")
                .Add("SydeVia.Wattle3.Mappers")
                .Add("SydeVia.Wattle3.Mappers.Primitives")
                .Add("SydeVia.Wattle3.Mappers.Primitives")
                .Add("SydeVia.Wattle3.DomainObjects.Interfaces")
                .Add("SydeVia.Wattle3.Mappers.PostgreSql", usePostgreSql)
                .Add("System.Runtime.Serialization")
                .Add("System.Runtime.CompilerServices")
                .Release());

            m_text.AppendLine("");
            // Turns off compiler warning 1591 (a publicly visible member without an XML comment)
            // for the rest of the generated file. Generated members that have no doc comment then
            // compile without that warning.
            m_text.AppendLine("#pragma warning disable 1591");
            m_text.AppendLine("");
            m_text.AppendLine("// ReSharper disable once CheckNamespace");
            // The namespace name comes from the schema's code generation settings. Everything
            // emitted between here and the closing brace at the end of Generate sits inside this
            // namespace.
            m_text.AppendLine("namespace " + schemaMappers.CodeGeneration.MappersIntefacesNamespaceName);
            m_text.AppendLine("{");

            // Формируем структуру классов.
            GenerateMappersDtos(schemaMappers);

            // Формируем константы.
            GenerateMappersConstants(schemaMappers);

            // Формируем интерфейсы мапперов.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // Interfaces are written one per mapper, after all DTO classes and the constant
                // classes. The first DTO pass has already checked every mapper's AvailableField,
                // and the interfaces refer to the DTO type names written earlier.
                GenerateMapperInterface(schemaMapper);
            }

            // Closes the namespace brace opened just after the namespace line. Every class and
            // interface written by the private methods must already be complete at this point.
            m_text.AppendLine("}");

            // The text is taken out before the field is cleared. Setting m_text to null releases
            // the builder, so each call to Generate starts from a new, empty builder.
            var result = m_text.ToString();
            m_text = null;
            return (result);
        }

        /// <summary>
        /// Получить задание на формирование сериализатора для типа.
        /// </summary>
        /// <param name="type">Тип.</param>
        /// <returns>Возвращает задание на формирование сериализатора для типа.</returns>
        private string GetMessagePackFormatter(Type type)
        {
            // Only the exact types DateTime and DateTime? get a formatter attribute. Other
            // date-like or custom types fall through to null.
            if (type == typeof(DateTime))
            {
                // Returns the full attribute text, ready to be written on its own line above a
                // generated field.
                return ("[MessagePackFormatter(typeof(MessagePackFormatterForDateTime))]");
            }
            if (type == typeof(DateTime?))
            {
                // The nullable form needs its own formatter type, separate from the plain DateTime
                // one.
                return ("[MessagePackFormatter(typeof(MessagePackFormatterForDateTimeNullable))]");
            }
            // Null tells the callers in the actual-state DTO pass to write no formatter line for
            // this field.
            return (null);
        }

        /// <summary>
        /// Генерация классов для передачи данных мапперам.
        /// </summary>
        /// <param name="schemaMappers">Схема дананных.</param>
        private void GenerateMappersDtos(SchemaMappers schemaMappers)
        {
            // Класс для передачи данных при создании записи маппером.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // First of four passes over the mappers, each of which writes one kind of DTO
                // class. This pass writes the creation DTO for every mapper, with a summary built
                // from the fixed text plus the mapper's description.
                m_text.AppendLine("    /// <summary>");
                m_text.AppendLine("    /// Класс данных состояния нового доменного объекта.");
                m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
                m_text.AppendLine("    /// </summary>");
                m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
                // The attribute refers to a constant in WellknownMappersAsText, which
                // GenerateMappersConstants writes later in the same namespace. C# does not depend
                // on declaration order, so the later position is fine.
                m_text.AppendLine("    [MapperDtoCreate(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ")]");
                // The creation DTO implements only IMapperDto. It never gets the revision or
                // update-key interfaces, unlike the actual-state DTO.
                m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " : IMapperDto");
                m_text.AppendLine("    {");

                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Идентити.");
                m_text.AppendLine("        /// </summary>");
                // The Id property here has no DataMember attribute. This DTO is not marked as a
                // data contract, unlike the actual-state DTO.
                m_text.AppendLine("        public long Id { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                m_text.AppendLine("");

                // Only the Available delete mode puts the availability field into the creation
                // DTO. The other modes leave it out of this class even when AvailableField is set.
                if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
                {
                    if (schemaMapper.AvailableField == null)
                    {
                        // This check runs in the first pass for every mapper. Later passes that
                        // read AvailableField.Description and Type in the Available mode rely on
                        // it having passed, so it must stay ahead of them.
                        throw new InvalidOperationException($"Для маппера '{schemaMapper.Description}' [{schemaMapper.Id}] не определено поле для сокрытия записей.");
                    }

                    m_text.AppendLine("        /// <summary>");
                    m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", schemaMapper.AvailableField.Description));
                    m_text.AppendLine("        /// </summary>");
                    // Schema fields become public fields, not properties. The type name and field
                    // name come from the helper methods.
                    m_text.AppendLine("        public " + CodeGeneratorHelpers.GetTypeName(schemaMapper.AvailableField.Type) + " " + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ";");
                    m_text.AppendLine("");
                }

                // Поля
                foreach (var mapperField in schemaMapper.Fields)
                {
                    // Fields flagged NotUseNew are left out of the creation DTO. They still appear
                    // in the actual-state and change DTOs.
                    if (!mapperField.NotUseNew)
                    {
                        m_text.AppendLine("        /// <summary>");
                        m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", mapperField.Description));
                        m_text.AppendLine("        /// </summary>");
                        m_text.AppendLine("        public " + CodeGeneratorHelpers.GetTypeName(mapperField.Type) + " " + CodeGeneratorHelpers.GetPublicFieldName(mapperField.Name) + ";");
                        m_text.AppendLine("");
                    }
                }

                // Closes the class and leaves an empty line before the next mapper's creation DTO.
                m_text.AppendLine("    }");
                m_text.AppendLine("");
            }

            // Класс для передачи актуальных данных состояния записи доменного объекта.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // Second pass: the actual-state DTO, which is written for every mapper without
                // conditions. Within this loop, the select attribute comes first and the
                // data-contract attribute follows.
                m_text.AppendLine("    /// <summary>");
                m_text.AppendLine("    /// Класс актуальных данных состояния доменного объекта в БД.");
                m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
                m_text.AppendLine("    /// </summary>");
                m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
                m_text.AppendLine("    [MapperDtoSelect(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ")]");
                
                // Only this DTO kind carries DataContract. Its members get DataMember orders,
                // counted up from 1 for Id.
                m_text.AppendLine("    [DataContract]");
                // Looks for the field marked UpdateKey. There may be none, but a second one fails,
                // and the one found must have the type byte[].
                SchemaMapperField fieldUpdateKey = null;
                foreach (var field in schemaMapper.Fields)
                {
                    if (field.UpdateKey)
                    {
                        if (fieldUpdateKey != null)
                        {
                            // The message names the field found first, not the current duplicate.
                            // Generation stops for the whole file.
                            throw new InvalidOperationException($"Для маппера '{schemaMapper.Description}' [{schemaMapper.Id}] уже определено поле для хранения данных ключа обновления ('{fieldUpdateKey.Description}' [{fieldUpdateKey.Name}]).");
                        }
                        fieldUpdateKey = field;
                        // The comparison is an exact type match. Any type other than byte[] fails,
                        // and the message gives both assembly-qualified names.
                        if (fieldUpdateKey.Type != typeof(byte[]))
                        {
                            throw new InvalidOperationException($"Для маппера '{schemaMapper.Description}' [{schemaMapper.Id}] определено поле для хранения данных ключа обновления ('{fieldUpdateKey.Description}' [{fieldUpdateKey.Name}]) с недопустимым типом '{fieldUpdateKey.Type.AssemblyQualifiedName}'. Ожидается тип '{typeof(byte[]).AssemblyQualifiedName}'.");
                        }
                    }
                }

                string interfaces;
                {
                    // Builds the base list of the class. For example, a mapper with a revision
                    // field and an update-key field gives "IMapperDtoVersion,
                    // IMapperDtoUpdateKey", and a mapper with neither gives just "IMapperDto".
                    interfaces = schemaMapper.RevisionField != null ? "IMapperDtoVersion" : "IMapperDto";
                    interfaces += fieldUpdateKey != null ? ", IMapperDtoUpdateKey" : string.Empty;
                }

                // The class line uses the list built just above. The same type name is the return
                // type of Get, GetRaw and the enumerators in the interface.
                m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " : " + interfaces);
                m_text.AppendLine("    {");

                if (fieldUpdateKey != null)
                {
                    m_text.AppendLine("        /// <summary>");
                    m_text.AppendLine("        /// Ключ котроля обновления.");
                    m_text.AppendLine("        /// </summary>");
                    // Explicit interface implementation, so UpdateKey can be reached only through
                    // IMapperDtoUpdateKey. Its getter returns the public field marked as the
                    // update key, so both always hold the same value.
                    m_text.AppendLine("        byte[]? IMapperDtoUpdateKey.UpdateKey { [MethodImpl(MethodImplOptions.AggressiveInlining)] get => " + CodeGeneratorHelpers.GetPublicFieldName(fieldUpdateKey.Name) + "; }");
                    m_text.AppendLine("");
                }

                // Id always takes order 1. This counter is the next free order: 2 when there is no
                // revision, and 3 after the Revision property is written below.
                var orderIndex = 2;

                m_text.AppendLine("        /// <summary>");
                m_text.AppendLine("        /// Идентити.");
                m_text.AppendLine("        /// </summary>");
                m_text.AppendLine("        [DataMember(Order = 1)]");
                m_text.AppendLine("        public long Id { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                m_text.AppendLine("");

                if (schemaMapper.RevisionField != null)
                {
                    m_text.AppendLine("        /// <summary>");
                    m_text.AppendLine("        /// Номер ревизии данных.");
                    m_text.AppendLine("        /// </summary>");
                    // Revision takes the fixed order 2. This is why the counter moves to 3 right
                    // after it.
                    m_text.AppendLine("        [DataMember(Order = 2)]");
                    m_text.AppendLine("        public long Revision { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                    m_text.AppendLine("");
                    orderIndex = 3;
                }

                // Unlike the creation DTO, the availability field is added whenever it is set,
                // whatever the delete mode. With a revision it takes order 3; without one it takes
                // order 2.
                if (schemaMapper.AvailableField != null)
                {
                    m_text.AppendLine("        /// <summary>");
                    m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", schemaMapper.AvailableField.Description));
                    m_text.AppendLine("        /// </summary>");
                    m_text.AppendLine($"        [DataMember(Order = {orderIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)})]");
                    // A DateTime or DateTime? availability field gets its MessagePack formatter
                    // attribute between DataMember and the field declaration.
                    var messagePackFormatter = GetMessagePackFormatter(schemaMapper.AvailableField.Type);
                    if (messagePackFormatter != null)
                    {
                        m_text.AppendLine($"        " + messagePackFormatter);
                    }
                    m_text.AppendLine("        public " + CodeGeneratorHelpers.GetTypeName(schemaMapper.AvailableField.Type) + " " + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ";");
                    m_text.AppendLine("");
                    // Moves the counter on, so the schema fields keep counting from the next
                    // number.
                    orderIndex++;
                }

                // Every schema field is written, including those flagged NotUseNew. For example,
                // with a revision, an availability field and two fields, the orders come out as 1,
                // 2, 3, 4 and 5.
                foreach (var mapperField in schemaMapper.Fields)
                {
                    m_text.AppendLine("        /// <summary>");
                    m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", mapperField.Description));
                    m_text.AppendLine("        /// </summary>");
                    m_text.AppendLine($"        [DataMember(Order = {orderIndex.ToString(System.Globalization.CultureInfo.InvariantCulture)})]");
                    // The same formatter rule as for the availability field. DateTime fields get
                    // the attribute line; other types get none.
                    var messagePackFormatter = GetMessagePackFormatter(mapperField.Type);
                    if (messagePackFormatter != null)
                    {
                        m_text.AppendLine($"        " + messagePackFormatter);
                    }
                    m_text.AppendLine("        public " + CodeGeneratorHelpers.GetTypeName(mapperField.Type) + " " + CodeGeneratorHelpers.GetPublicFieldName(mapperField.Name) + ";");
                    m_text.AppendLine("");
                    // Orders follow the order of schema.Fields, so reordering the fields in the
                    // schema changes the serialized order.
                    orderIndex++;
                }

                // Closes the actual-state class for this mapper.
                m_text.AppendLine("    }");
                m_text.AppendLine("");
            }

            // Класс для передачи данных при изменении записи маппером.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // Third pass: a change DTO is written only for mappers with a revision field.
                // Update and UpdateAsync are declared under the same condition in
                // GenerateMapperInterface, and they take this type.
                if (schemaMapper.RevisionField != null)
                {
                    m_text.AppendLine("    /// <summary>");
                    m_text.AppendLine("    /// Класс данных состояния изменённого доменного объекта.");
                    m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
                    m_text.AppendLine("    /// </summary>");
                    m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
                    // The update attribute points at the same WellknownMappersAsText constant as
                    // the other DTO kinds of this mapper.
                    m_text.AppendLine("    [MapperDtoUpdate(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ")]");

                    if (schemaMapper.RevisionField != null)
                    {
                        m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperChangedDtoTypeName(schemaMapper.Name) + " : IMapperDtoVersion");
                    }
                    else
                    {
                        m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperChangedDtoTypeName(schemaMapper.Name) + " : IMapperDto");
                    }

                    m_text.AppendLine("    {");

                    m_text.AppendLine("        /// <summary>");
                    m_text.AppendLine("        /// Идентити.");
                    m_text.AppendLine("        /// </summary>");
                    // Id and Revision get the same DataMember orders, 1 and 2, as in the
                    // actual-state DTO.
                    m_text.AppendLine("        [DataMember(Order = 1)]");
                    m_text.AppendLine("        public long Id { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                    m_text.AppendLine("");

                    if (schemaMapper.RevisionField != null)
                    {
                        m_text.AppendLine("        /// <summary>");
                        m_text.AppendLine("        /// Номер ревизии данных.");
                        m_text.AppendLine("        /// </summary>");
                        m_text.AppendLine("        [DataMember(Order = 2)]");
                        m_text.AppendLine("        public long Revision { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                        m_text.AppendLine("");
                    }

                    // AvailableField is read without a null check here. The first pass has already
                    // thrown for any Available mapper that lacks it.
                    if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available)
                    {
                        m_text.AppendLine("        /// <summary>");
                        m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", schemaMapper.AvailableField.Description));
                        m_text.AppendLine("        /// </summary>");
                        // RevisionField is not null inside this pass. When it is a version, a
                        // changeable member is wrapped in MapperChangedStateDtoField of its type;
                        // otherwise it is a plain field.
                        if (schemaMapper.RevisionField.IsVersion)
                        {
                            m_text.AppendLine("        public MapperChangedStateDtoField<" + CodeGeneratorHelpers.GetTypeName(schemaMapper.AvailableField.Type) + "> " + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ";");
                        }
                        else
                        {
                            m_text.AppendLine("        public " + CodeGeneratorHelpers.GetTypeName(schemaMapper.AvailableField.Type) + " " + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.AvailableField.Name) + ";");
                        }
                        m_text.AppendLine("");
                    }

                    foreach (var field in schemaMapper.Fields)
                    {
                        m_text.AppendLine("        /// <summary>");
                        m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", field.Description));
                        m_text.AppendLine("        /// </summary>");

                        // Fields that are never updated, or that form the key, keep their plain
                        // type whatever the revision kind. Only the other update modes can be
                        // wrapped.
                        if ((field.UpdateMode == SchemaMapperFieldUpdateMode.NeverUpdate) ||
                            (field.UpdateMode == SchemaMapperFieldUpdateMode.Key))
                        {
                            m_text.AppendLine("        public " + CodeGeneratorHelpers.GetTypeName(field.Type) + " " + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ";");
                        }
                        else
                        {
                            // Example: a string field with a normal update mode and a version
                            // revision becomes MapperChangedStateDtoField<string>. With a
                            // non-version revision it stays a plain string.
                            if (schemaMapper.RevisionField.IsVersion)
                            {
                                m_text.AppendLine("        public MapperChangedStateDtoField<" + CodeGeneratorHelpers.GetTypeName(field.Type) + "> " + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ";");
                            }
                            else
                            {
                                m_text.AppendLine("        public " + CodeGeneratorHelpers.GetTypeName(field.Type) + " " + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ";");
                            }
                        }

                        m_text.AppendLine("");
                    }

                    // Closes the change DTO. Mappers without a revision produce no text in this
                    // pass.
                    m_text.AppendLine("    }");
                    m_text.AppendLine("");
                }
            }

            // Класс для передачи идентификатора при удалении записи маппером.
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // Fourth pass: a deletion DTO is written only for the AllowHard and AllowSoft
                // modes. The interface declares Delete for AllowHard and Hide for AllowSoft, and
                // both take this type.
                if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowHard) ||
                    (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft))
                {
                    m_text.AppendLine("    /// <summary>");
                    m_text.AppendLine("    /// Класс данных состояния удалённого доменного объекта.");
                    m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
                    m_text.AppendLine("    /// </summary>");
                    m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
                    m_text.AppendLine("    [MapperDtoDelete(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ")]");
                    // The base interface depends on the revision field in the same way as for the
                    // actual-state DTO, but there is no update-key interface here.
                    if (schemaMapper.RevisionField != null)
                    {
                        m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(schemaMapper.Name) + " : IMapperDtoVersion");
                    }
                    else
                    {
                        m_text.AppendLine("    public sealed partial class " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(schemaMapper.Name) + " : IMapperDto");
                    }
                    m_text.AppendLine("    {");

                    m_text.AppendLine("        /// <summary>");
                    m_text.AppendLine("        /// Идентити.");
                    m_text.AppendLine("        /// </summary>");
                    m_text.AppendLine("        [DataMember(Order = 1)]");
                    m_text.AppendLine("        public long Id { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                    m_text.AppendLine("");

                    // Revision keeps order 2 here too. Id and Revision are the only members with a
                    // DataMember order in this class.
                    if (schemaMapper.RevisionField != null)
                    {
                        m_text.AppendLine("        /// <summary>");
                        m_text.AppendLine("        /// Номер ревизии данных.");
                        m_text.AppendLine("        /// </summary>");
                        m_text.AppendLine("        [DataMember(Order = 2)]");
                        m_text.AppendLine("        public long Revision { [MethodImpl(MethodImplOptions.AggressiveInlining)] get; [MethodImpl(MethodImplOptions.AggressiveInlining)] set; }");
                        m_text.AppendLine("");
                    }

                    foreach (var field in schemaMapper.Fields)
                    {
                        // Only fields flagged UseHide are carried in the deletion DTO, and they
                        // are written as plain fields with no order attribute.
                        if (field.UseHide)
                        {
                            m_text.AppendLine("        /// <summary>");
                            m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", field.Description));
                            m_text.AppendLine("        /// </summary>");
                            m_text.AppendLine("        public " + CodeGeneratorHelpers.GetTypeName(field.Type) + " " + CodeGeneratorHelpers.GetPublicFieldName(field.Name) + ";");
                            m_text.AppendLine("");
                        }
                    }

                    // Closes the deletion DTO. Mappers in the other delete modes produce no text
                    // in this pass.
                    m_text.AppendLine("    }");
                    m_text.AppendLine("");
                }
            }
        }

        /// <summary>
        /// Формирование констант.
        /// </summary>
        /// <param name="schemaMappers">Схема дананых.</param>
        private void GenerateMappersConstants(SchemaMappers schemaMappers)
        {
            // These strings are interpolated, so a doubled brace writes a single brace into the
            // output. Lines with no holes simply pass through unchanged.
            m_text.AppendLine($"    /// <summary>");
            m_text.AppendLine($"    /// Идентификаторы мапперов в тектовом виде.");
            m_text.AppendLine($"    /// </summary>");
            m_text.AppendLine($"    public static class WellknownMappersAsText");
            m_text.AppendLine($"    {{");
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", schemaMapper.Description));
                m_text.AppendLine($"        /// </summary>");
                // The mapper Id is written between quotes as it is, with no escaping. It must
                // therefore contain no character that would end or break a C# string literal.
                m_text.AppendLine($"        public const string {CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name)} = \"{schemaMapper.Id}\";");
                m_text.AppendLine($"");
            }
            m_text.AppendLine($"    }}");
            m_text.AppendLine($"");

            m_text.AppendLine($"    /// <summary>");
            m_text.AppendLine($"    /// Идентификаторы мапперов.");
            m_text.AppendLine($"    /// </summary>");
            m_text.AppendLine($"    public static class WellknownMappers");
            m_text.AppendLine($"    {{");

            // Формируем статические поля для идентификации.
            m_text.AppendLine($"        // ReSharper disable once MemberCanBePrivate.Global");
            // A name-to-text map keyed by Guid. The static constructor written below fills it.
            m_text.AppendLine($"        public static readonly Dictionary<Guid, string> DisplayNames;");
            m_text.AppendLine($"");
            // The map is filled in the static constructor, so it is built once, when the generated
            // class is first used.
            m_text.AppendLine($"        static WellknownMappers()");
            m_text.AppendLine($"        {{");
            m_text.AppendLine($"            DisplayNames = new Dictionary<Guid, string>");
            m_text.AppendLine($"            {{");
            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                // Each entry parses the text constant with new Guid(string). An Id that is not
                // valid Guid text, or two mappers with the same Id, would throw when the generated
                // type is first used, because a collection initializer calls Add. The description
                // goes through GetStringLiteral, unlike the raw Id above.
                m_text.AppendLine($"                {{new Guid(WellknownMappersAsText.{CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name)}), {CodeGeneratorHelpers.GetStringLiteral(schemaMapper.Description)}}},");
            }
            m_text.AppendLine($"            }};");
            m_text.AppendLine($"        }}");
            m_text.AppendLine($"");

            foreach (var schemaMapper in schemaMappers.Mappers)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("        ", schemaMapper.Description));
                m_text.AppendLine($"        /// </summary>");
                // One static Guid field per mapper, parsed from the same text constant that the
                // DTO attributes refer to. The Guid and the text form therefore cannot drift
                // apart.
                m_text.AppendLine($"        public static readonly Guid {CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name)} = new Guid(WellknownMappersAsText.{CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name)});");
                m_text.AppendLine($"");
            }
            // The generated lookup returns the description when the Guid is known. Otherwise it
            // falls back to the Guid's own string form, so it never returns null for a missing
            // key.
            m_text.AppendLine($"        public static string GetDisplayName(Guid id)");
            m_text.AppendLine($"        {{");
            m_text.AppendLine($"            if (DisplayNames.TryGetValue(id, out var result))");
            m_text.AppendLine($"            {{");
            m_text.AppendLine($"                return (result);");
            m_text.AppendLine($"            }}");
            m_text.AppendLine($"");
            m_text.AppendLine($"            return (id.ToString());");
            m_text.AppendLine($"        }}");
            m_text.AppendLine($"    }}");
            m_text.AppendLine($"");
        }

        /// <summary>
        /// Получить альтернативные ключи мапера.
        /// </summary>
        /// <param name="schemaMapper">Схема.</param>
        public static Dictionary<string, (SchemaMapper.AlternateKey, List<(SchemaMapperField.AlternateKey, SchemaMapperField)>)> GetAlternateKeys(SchemaMapper schemaMapper)
        {
            // Собираем информацию о полях таблиц для запросов по альтернативный ключам
            var alternateKeys = new Dictionary<string, (SchemaMapper.AlternateKey, List<(SchemaMapperField.AlternateKey, SchemaMapperField)>)>();
            // First pass: checks each field's own list of alternate-key entries before any
            // grouping. It rejects a repeated key name, a repeated index, or a key name that the
            // mapper does not declare.
            foreach (var mapperField in schemaMapper.Fields)
            {
                // Both sets are new for each field. Different fields may therefore belong to the
                // same key and use the same index without being rejected here.
                var fieldAlternateKeys = new HashSet<string>();
                var fieldAlternateKeyIndexs = new HashSet<int>();
                foreach (var fieldAlternateKey in mapperField.AlternateKeys)
                {
                    // For one field, each key name may appear once. The second pass depends on
                    // this, because its SingleOrDefault would throw on a duplicate.
                    if (fieldAlternateKeys.Contains(fieldAlternateKey.Name))
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Альтернативный ключ поля '{fieldAlternateKey.Name}' дублирован.");
                    }
                    fieldAlternateKeys.Add(fieldAlternateKey.Name);

                    // The index set spans all keys of this field. One field cannot use the same
                    // index number in two different keys.
                    if (fieldAlternateKeyIndexs.Contains(fieldAlternateKey.Index))
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Индекс поля в альтернативном ключе {fieldAlternateKey.Name}' дублирован.");
                    }
                    fieldAlternateKeyIndexs.Add(fieldAlternateKey.Index);

                    // List.Exists does a linear search of the mapper's declared keys by name. A
                    // field that refers to an undeclared key stops generation.
                    if (!schemaMapper.AlternateKeys.Exists(ak => (ak.Name == fieldAlternateKey.Name)))
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Альтернативный ключ поля '{fieldAlternateKey.Name}' не найден у маппера.");
                    }
                }
            }

            // Second pass: builds one entry per declared mapper key. Because the dictionary is
            // filled in this same loop, finding a name already in it means the mapper declares
            // that key twice.
            foreach (var alternateKey in schemaMapper.AlternateKeys)
            {
                if (alternateKeys.ContainsKey(alternateKey.Name))
                {
                    throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Альтернативный ключ маппера '{alternateKey.Description}' [{alternateKey.Name}] дублирован.");
                }

                var alternateKeyFields = new List<(SchemaMapperField.AlternateKey, SchemaMapperField)>();
                foreach (var field in schemaMapper.Fields)
                {
                    // Finds the field's entry for this key, if it has one. The first pass ensured
                    // at most one such entry per field, so SingleOrDefault yields either that
                    // entry or null.
                    var alternateKeyField = field.AlternateKeys.SingleOrDefault(ak => (ak.Name == alternateKey.Name));
                    if (alternateKeyField != null)
                    {
                        alternateKeyFields.Add((alternateKeyField, field));
                    }
                }

                // A declared key that no field belongs to is rejected. Every returned key
                // therefore has at least one field.
                if (alternateKeyFields.Count == 0)
                {
                    throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Альтернативный ключ маппера '{alternateKey.Description}' [{alternateKey.Name}] не содержит полей.");
                }

                // Sorts the fields by their index within the key. OrderBy is stable, so fields
                // with equal indexes keep their schema order. For example, fields A with index 2
                // and B with index 1 give B then A, and that becomes the parameter order of
                // ExistsBy and GetBy.
                alternateKeyFields = alternateKeyFields.OrderBy(f => f.Item1.Index).ToList();

                // The value pairs the mapper-level key with its ordered list of entry-and-field
                // tuples, keyed by the key name.
                alternateKeys.Add(alternateKey.Name, (alternateKey, alternateKeyFields));
            }

            // The result is keyed by key name. A mapper with no alternate keys gives an empty
            // dictionary, and then no ByKey methods are generated.
            return (alternateKeys);
        }

        /// <summary>
        /// Получить коллекции мапера.
        /// </summary>
        /// <param name="schemaMapper">Схема.</param>
        public static Dictionary<string, (SchemaMapper.Collection, List<(SchemaMapperField.Collection, SchemaMapperField)>)> GetCollections(SchemaMapper schemaMapper)
        {
            // Собираем информацию о полях таблиц для запросов по коллекциям
            var collections = new Dictionary<string, (SchemaMapper.Collection, List<(SchemaMapperField.Collection, SchemaMapperField)>)>();
            // Same two-pass check as GetAlternateKeys, applied to collections. Per field, it
            // rejects a repeated collection name, a repeated index, or a collection the mapper
            // does not declare.
            foreach (var mapperField in schemaMapper.Fields)
            {
                // The sets are new for each field, so different fields may share a collection name
                // and an index.
                var fieldCollections = new HashSet<string>();
                var fieldCollectionIndexs = new HashSet<int>();
                foreach (var fieldCollection in mapperField.Collections)
                {
                    if (fieldCollections.Contains(fieldCollection.Name))
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Коллекция поля '{fieldCollection.Name}' дублирована.");
                    }
                    fieldCollections.Add(fieldCollection.Name);

                    if (fieldCollectionIndexs.Contains(fieldCollection.Index))
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Индекс поля в коллекции {fieldCollection.Name}' дублирован.");
                    }
                    fieldCollectionIndexs.Add(fieldCollection.Index);

                    // The declared collections are searched by name. A field that refers to an
                    // undeclared collection stops generation.
                    if (!schemaMapper.Collections.Exists(ak => (ak.Name == fieldCollection.Name)))
                    {
                        throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Поле '{mapperField.Description}' [{mapperField.Name}, {mapperField.Query.Id}]. Коллекция поля '{fieldCollection.Name}' не найдена у маппера.");
                    }
                }
            }

            // The dictionary filled in this loop also detects a collection declared twice on the
            // mapper.
            foreach (var collection in schemaMapper.Collections)
            {
                if (collections.ContainsKey(collection.Name))
                {
                    throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Коллекция маппера '{collection.Description}' [{collection.Name}] дублирована.");
                }

                var collectionFields = new List<(SchemaMapperField.Collection, SchemaMapperField)>();
                foreach (var field in schemaMapper.Fields)
                {
                    // The first pass guarantees at most one entry per name on each field, so
                    // SingleOrDefault will not throw on a duplicate here.
                    var collectionField = field.Collections.SingleOrDefault(ak => (ak.Name == collection.Name));
                    if (collectionField != null)
                    {
                        collectionFields.Add((collectionField, field));
                    }
                }

                // A collection without fields would generate methods with no arguments, and it is
                // rejected instead.
                if (collectionFields.Count == 0)
                {
                    throw new InvalidOperationException($"Маппер '{schemaMapper.Description}' [{schemaMapper.Name}, {schemaMapper.Id}]. Коллекция маппера '{collection.Description}' [{collection.Name}] не содержит полей.");
                }

                // Fields are sorted by index, and ties keep their schema order. This order becomes
                // the argument order of GetEnumeratorAs, GetCountBy and their async forms.
                collectionFields = collectionFields.OrderBy(f => f.Item1.Index).ToList();

                collections.Add(collection.Name, (collection, collectionFields));
            }

            // Keyed by collection name. An empty result means that no collection-specific
            // enumerator or count methods are written.
            return (collections);
        }

        /// <summary>
        /// Формирование интерфейса маппера.
        /// </summary>
        /// <param name="schemaMapper">Схема маппера.</param>
        private void GenerateMapperInterface(SchemaMapper schemaMapper)
        {
            // Writes one interface per mapper: its summary, the MapperInterface attribute keyed by
            // the mapper's text constant, and a suppression for unused-member warnings.
            m_text.AppendLine("    /// <summary>");
            m_text.Append(CodeGeneratorHelpers.GetDocCommentBody("    ", schemaMapper.Description));
            m_text.AppendLine("    /// </summary>");
            m_text.AppendLine("    [MapperInterface(WellknownMappersAsText." + CodeGeneratorHelpers.GetPublicFieldName(schemaMapper.Name) + ")]");
            m_text.AppendLine("    [SuppressMessage(\"ReSharper\", \"UnusedMember.Global\")]");
            m_text.AppendLine("    // ReSharper disable once PartialTypeWithSinglePart");
            // The as cast gives null for any storage that is not PostgreSql. The partitions check
            // below then treats such mappers as having no partitions interface.
            var identityFieldStoragePostgreSql = schemaMapper.IdentityField.Storage as SchemaMapperIdentityFieldStoragePostgreSql;

            // Repeats the update-key checks from the actual-state DTO pass, so this method keeps
            // the rule on its own: at most one field marked UpdateKey, and that field of type
            // byte[].
            var updateKeyField = false;
            foreach (var field in schemaMapper.Fields)
            {
                if (field.UpdateKey)
                {
                    if (updateKeyField)
                    {
                        throw new InvalidOperationException($"Для маппера '{schemaMapper.Description}' [{schemaMapper.Id}] уже определено поле для хранения данных ключа обновления ('{field.Description}' [{field.Name}]).");
                    }

                    updateKeyField = true;

                    if (field.Type != typeof(byte[]))
                    {
                        throw new InvalidOperationException($"Для маппера '{schemaMapper.Description}' [{schemaMapper.Id}] определено поле для хранения данных ключа обновления ('{field.Description}' [{field.Name}]) с недопустимым типом '{field.Type.AssemblyQualifiedName}'. Ожидается тип '{typeof(byte[]).AssemblyQualifiedName}'.");
                    }
                }
            }

            // Builds the base list of the interface. For example, a PostgreSql mapper with an
            // update key and partitions that expand the interface gets "IMapper, IMapperUpdateKey,
            // IPartitionsMapper".
            var interfaces = "IMapper";
            interfaces += updateKeyField ? ", IMapperUpdateKey" : string.Empty;
            interfaces += ((identityFieldStoragePostgreSql != null) && (identityFieldStoragePostgreSql.Partitions?.PartitionsExpandInterface == true)) ? ", IPartitionsMapper" : string.Empty;

            // The interface is partial, so other code may add members to it in another file.
            m_text.AppendLine("    public partial interface " + CodeGeneratorHelpers.GetMapperIntefaceTypeName(schemaMapper.Name) + " : " + interfaces);
            m_text.AppendLine("    {");

            string sequenceName = null;
            // Only the SQL Server and PostgreSql storages are handled. Both derive the sequence
            // name the same way from the mapper name and the configured sequence; a storage with
            // no sequence name leaves it null.
            switch (schemaMapper.IdentityField.Storage)
            {
                case SchemaMapperIdentityFieldStorageSqlServer storageSqlServer:
                    if (storageSqlServer.SequenceName != null)
                    {
                        sequenceName = SchemaMapperBuilder.BuildDbSequenceName(schemaMapper.Name, storageSqlServer.SequenceName);
                    }
                    break;
                case SchemaMapperIdentityFieldStoragePostgreSql storagePostgreSql:
                    if (storagePostgreSql.SequenceName != null)
                    {
                        sequenceName = SchemaMapperBuilder.BuildDbSequenceName(schemaMapper.Name, storagePostgreSql.SequenceName);
                    }
                    break;
                default:
                    // Any other storage type stops generation, and the message is that type's
                    // assembly-qualified name.
                    throw new InvalidOperationException(schemaMapper.IdentityField.Storage.GetType().AssemblyQualifiedName) ;
            }

            // Both calls validate the schema and may throw here, before any member of this
            // interface is written. Their results are reused by every loop that writes
            // alternate-key and collection methods below.
            var alternateKeys = GetAlternateKeys(schemaMapper);
            var collections = GetCollections(schemaMapper);

            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Имя таблицы БД.");
            m_text.AppendLine($"        /// </summary>");
            // TableName is always declared, whatever the storage or delete mode.
            m_text.AppendLine($"        string TableName {{ [MethodImpl(MethodImplOptions.AggressiveInlining)] get; }}");
            m_text.AppendLine();

            // With a sequence, the interface gets GetNextId and GetNextIds, and the sequence name
            // appears inside their doc comments.
            if (sequenceName != null)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Получение следующего значения идентити из последовательности \"{sequenceName}\".");
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <returns>Возвращает следующего значение идентити.</returns>");
                m_text.AppendLine($"        long GetNextId(IMappersSession session);");
                m_text.AppendLine($"");
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Получение следующих значений идентити из последовательности \"{sequenceName}\".");
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <param name=\"count\">Количество следующийх значений идентити из последовательности.</param>");
                m_text.AppendLine($"        /// <param name=\"cancellationToken\">Кокен отмены.</param>");
                m_text.AppendLine($"        /// <returns>Возвращает коллекцию следующих значений идентити.</returns>");
                m_text.AppendLine($"        IList<long> GetNextIds(IMappersSession session, int count, CancellationToken cancellationToken);");
                m_text.AppendLine($"");
            }

            // The async form of GetNextId uses the same condition. There is no async form of
            // GetNextIds.
            if (sequenceName != null)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Получение следующего значения идентити из последовательности \"{sequenceName}\".");
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
                m_text.AppendLine($"        /// <returns>Возвращает следующего значение идентити.</returns>");
                m_text.AppendLine($"        ValueTask<long> GetNextIdAsync(IMappersSession session, CancellationToken cancellationToken = default);");
                m_text.AppendLine($"");
            }

            // Without a sequence, GetMaxId is declared instead. Each interface therefore gets
            // either the sequence methods or GetMaxId, never both.
            if (sequenceName == null)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Получение максимального значение существующего идентити.");
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <returns>Возвращает максимальное значение идентити или <see langword=\"null\" /> если нет ни одной записи.</returns>");
                m_text.AppendLine($"        long? GetMaxId(IMappersSession session);");
                m_text.AppendLine($"");
            }

            // The Exists method by identity is always written. The helper adds the note about
            // hidden records when the delete mode calls for it.
            WriteExists(
                schemaMapper,
                "Exists",
                "Проверка существования записи с указаным идентити.",
                new (string typeName, string name, string description)[]
                {
                    ("long", "id", "Идентити записи."),
                });

            // One ExistsBy method per alternate key. Its parameters are the key's fields in index
            // order, each named "arg" plus the helper-converted field name and typed from the
            // field's type.
            foreach (var schemaMapperAlternateKeyData in alternateKeys)
            {
                var typedParams = new List<(string typeName, string name, string description)>();
                foreach (var mapperField in schemaMapperAlternateKeyData.Value.Item2)
                {
                    typedParams.Add(
                        (
                            typeName: CodeGeneratorHelpers.GetTypeName(mapperField.Item2.Type),
                            name: "arg" + CodeGeneratorHelpers.AsPublicFieldName(mapperField.Item2.Name),
                            description: mapperField.Item2.Description
                            ));
                }

                // The method name is "ExistsBy" joined directly with the key name. For example, a
                // key named Code gives ExistsByCode.
                WriteExists(
                    schemaMapper,
                    "ExistsBy" + schemaMapperAlternateKeyData.Value.Item1.Name,
                    "Проверка существования записи по альтернативному ключу '" + schemaMapperAlternateKeyData.Value.Item1.Description + "'.",
                    typedParams.ToArray());
            }

            // The async identity check. Its parameter list ends with the cancellation token, which
            // is why a separate helper is used.
            WriteExistsAsync(
                schemaMapper,
                "ExistsAsync",
                "Проверка существования записи с указаным идентити.",
                new (string typeName, string name, string description)[]
                {
                    ("long", "id", "Идентити записи."),
                });

            foreach (var schemaMapperAlternateKeyData in alternateKeys)
            {
                var typedParams = new List<(string typeName, string name, string description)>();
                foreach (var mapperField in schemaMapperAlternateKeyData.Value.Item2)
                {
                    typedParams.Add(
                        (
                            typeName: CodeGeneratorHelpers.GetTypeName(mapperField.Item2.Type),
                            name: "arg" + CodeGeneratorHelpers.AsPublicFieldName(mapperField.Item2.Name),
                            description: mapperField.Item2.Description
                            ));
                }

                // The async name appends Async after the key name, as in ExistsByCodeAsync.
                WriteExistsAsync(
                    schemaMapper,
                    "ExistsBy" + schemaMapperAlternateKeyData.Value.Item1.Name + "Async",
                    "Проверка существования записи по альтернативному ключу '" + schemaMapperAlternateKeyData.Value.Item1.Description + "'.",
                    typedParams.ToArray());
            }

            // ExistsRaw and ExistsRawAsync are written inline and always present. Unlike the
            // helper-written checks, their comments carry no note about hidden records.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Проверка существования записис с указаным идентити.");
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"id\">Идентити записи.</param>");
            m_text.AppendLine($"        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует возвращает <see langword=\"false\" />.</returns>");
            m_text.AppendLine($"        bool ExistsRaw(IMappersSession session, long id);");
            m_text.AppendLine($"");
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Проверка существования записис с указаным идентити.");
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"id\">Идентити записи.</param>");
            m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            m_text.AppendLine($"        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует возвращает <see langword=\"false\" />.</returns>");
            m_text.AppendLine($"        ValueTask<bool> ExistsRawAsync(IMappersSession session, long id, CancellationToken cancellationToken = default);");
            m_text.AppendLine($"");

            // The null-conditional makes a missing revision field count as not a version.
            // ExistsRevision is declared only for version revisions.
            if (schemaMapper.RevisionField?.IsVersion == true)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Проверка существования записис с указаным идентити и указаной версией данных.");
                // The hidden-record note and the matching return text appear only for the
                // AllowSoft and Available modes. The same test is repeated for each doc line that
                // differs.
                if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                    (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
                {
                    m_text.AppendLine($"        /// ВАЖНО : Проверка не учитывает скрытые записи.");
                }
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <param name=\"id\">Идентити записи.</param>");
                m_text.AppendLine($"        /// <param name=\"revision\">Ожидаемая версия данных записи.</param>");
                if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                    (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
                {
                    m_text.AppendLine($"        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует или скрыта возвращает <see langword=\"false\" />.</returns>");
                }
                else
                {
                    m_text.AppendLine($"        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует возвращает <see langword=\"false\" />.</returns>");
                }
                m_text.AppendLine($"        bool ExistsRevision(IMappersSession session, long id, long revision);");
                m_text.AppendLine($"");
            }

            // The async form of ExistsRevision uses the same version condition and the same
            // delete-mode wording.
            if (schemaMapper.RevisionField?.IsVersion == true)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Проверка существования записис с указаным идентити и указаной версией данных.");
                if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                    (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
                {
                    m_text.AppendLine($"        /// ВАЖНО : Проверка не учитывает скрытые записи.");
                }
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <param name=\"id\">Идентити записи.</param>");
                m_text.AppendLine($"        /// <param name=\"revision\">Ожидаемая версия данных записи.</param>");
                m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
                if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                    (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
                {
                    m_text.AppendLine($"        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует или скрыта возвращает <see langword=\"false\" />.</returns>");
                }
                else
                {
                    m_text.AppendLine($"        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе если запись не существует возвращает <see langword=\"false\" />.</returns>");
                }
                m_text.AppendLine($"        ValueTask<bool> ExistsRevisionAsync(IMappersSession session, long id, long revision, CancellationToken cancellationToken = default);");
                m_text.AppendLine($"");
            }

            // Get by identity takes only the id, and it returns the actual-state DTO type.
            WriteGet(schemaMapper, "Get",
                     "Получить запись с указаным идентити.",
                     new (string typeName, string name, string description)[]
                     {
                         ("long", "id", "Идентити записи.")
                     });

            // Builds the GetBy methods from the same alternate keys and the same parameter shapes
            // as ExistsBy, so each key gets a matching check and fetch pair.
            foreach (var schemaMapperAlternateKeyData in alternateKeys)
            {
                var typedParams = new List<(string typeName, string name, string description)>();
                foreach (var mapperField in schemaMapperAlternateKeyData.Value.Item2)
                {
                    typedParams.Add(
                        (
                            typeName: CodeGeneratorHelpers.GetTypeName(mapperField.Item2.Type),
                            name: "arg" + CodeGeneratorHelpers.AsPublicFieldName(mapperField.Item2.Name),
                            description: mapperField.Item2.Description
                            ));
                }

                WriteGet(schemaMapper,
                    "GetBy" + schemaMapperAlternateKeyData.Value.Item1.Name,
                    "Получить запись записи по альтернативному ключу '" + schemaMapperAlternateKeyData.Value.Item1.Description + "'.",
                    typedParams.ToArray());
            }

            // The async fetch returns ValueTask of IMapperDto, not the mapper's own actual-state
            // type as the synchronous Get does.
            WriteGetAsync(schemaMapper, "GetAsync",
                "Получить запись с указаным идентити.",
                new (string typeName, string name, string description)[]
                {
                    ("long", "id", "Идентити записи.")
                });

            foreach (var schemaMapperAlternateKeyData in alternateKeys)
            {
                var typedParams = new List<(string typeName, string name, string description)>();
                foreach (var mapperField in schemaMapperAlternateKeyData.Value.Item2)
                {
                    typedParams.Add(
                        (
                            typeName: CodeGeneratorHelpers.GetTypeName(mapperField.Item2.Type),
                            name: "arg" + CodeGeneratorHelpers.AsPublicFieldName(mapperField.Item2.Name),
                            description: mapperField.Item2.Description
                            ));
                }

                // The name becomes "GetBy" plus the key name plus "Async".
                WriteGetAsync(schemaMapper,
                    "GetBy" + schemaMapperAlternateKeyData.Value.Item1.Name + "Async",
                    "Получить запись по альтернативному ключу '" + schemaMapperAlternateKeyData.Value.Item1.Description + "'.",
                    typedParams.ToArray());
            }

            // GetRaw and GetRawAsync are always written, with no hidden-record remark. The async
            // one returns the actual-state type directly.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Получить запись с указаным идентити.");
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"id\">Идентити записи.</param>");
            m_text.AppendLine($"        /// <returns>Возвращает значение если запись существует иначе если запись не существует возвращает <see langword=\"null\" />.</returns>");
            m_text.AppendLine($"        " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " GetRaw(IMappersSession session, long id);");
            m_text.AppendLine($"");
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Получить запись с указаным идентити.");
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"id\">Идентити записи.</param>");
            m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            m_text.AppendLine($"        /// <returns>Возвращает значение если запись существует иначе если запись не существует возвращает <see langword=\"null\" />.</returns>");
            m_text.AppendLine($"        ValueTask<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> GetRawAsync(IMappersSession session, long id, CancellationToken cancellationToken = default);");
            m_text.AppendLine($"");

            // Update is declared only with a revision field, the same condition under which the
            // change DTO class exists. The parameter type is therefore always defined.
            if (schemaMapper.RevisionField != null)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Обновить запись.");
                if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                    (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
                {
                    m_text.AppendLine($"        /// ВАЖНО : Обновление не учитывает скрытые записи.");
                }
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <param name=\"data\">Измененная запись.</param>");
                m_text.AppendLine($"        /// <returns>Возвращает актуальное состояние записи.</returns>");
                m_text.AppendLine($"        " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " Update(IMappersSession session, " + CodeGeneratorHelpers.GetMapperChangedDtoTypeName(schemaMapper.Name) + " data);");
                m_text.AppendLine($"");
            }

            if (schemaMapper.RevisionField != null)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Обновить запись.");
                if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                    (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
                {
                    m_text.AppendLine($"        /// ВАЖНО : Обновление не учитывает скрытые записи.");
                }
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <param name=\"data\">Измененная запись.</param>");
                m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
                m_text.AppendLine($"        /// <returns>Возвращает актуальное состояние записи.</returns>");
                // UpdateAsync takes the change DTO but returns ValueTask of IMapperDto.
                m_text.AppendLine($"        ValueTask<IMapperDto> UpdateAsync(IMappersSession session, " + CodeGeneratorHelpers.GetMapperChangedDtoTypeName(schemaMapper.Name) + " data, CancellationToken cancellationToken = default);");
                m_text.AppendLine($"");
            }

            // Bulk insert and New are declared for every mapper, because the creation DTO is
            // written unconditionally.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Массовое создание записей.");
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"data\">Записи.</param>");
            m_text.AppendLine($"        void BulkInsert(IMappersSession session, IEnumerable<" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "> data);");
            m_text.AppendLine($"");
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Массовое создание записей.");
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"data\">Записи.</param>");
            m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            m_text.AppendLine($"        ValueTask BulkInsertAsync(IMappersSession session, IEnumerable<" + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + "> data, CancellationToken cancellationToken = default);");
            m_text.AppendLine($"");
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Создать запись.");
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"data\">Новая запись.</param>");
            m_text.AppendLine($"        /// <returns>Возвращает актуальное состояние записи.</returns>");
            m_text.AppendLine($"        " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " New(IMappersSession session, " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " data);");
            m_text.AppendLine($"");
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Создать запись.");
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"data\">Новая запись.</param>");
            m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            m_text.AppendLine($"        /// <returns>Возвращает актуальное состояние записи.</returns>");
            // NewAsync returns ValueTask of IMapperDto, while New returns the actual-state type.
            m_text.AppendLine($"        ValueTask<IMapperDto> NewAsync(IMappersSession session, " + CodeGeneratorHelpers.GetMapperNewDtoTypeName(schemaMapper.Name) + " data, CancellationToken cancellationToken = default);");
            m_text.AppendLine($"");
            // Delete is declared only for AllowHard. It takes the deletion DTO, which the fourth
            // DTO pass writes for that mode.
            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowHard)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Удаление записи.");
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <param name=\"data\">Данные достаточные для удаления записи.</param>");
                m_text.AppendLine($"        void Delete(IMappersSession session, " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(schemaMapper.Name) + " data);");
                m_text.AppendLine($"");
            }

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowHard)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Удаление записи.");
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <param name=\"data\">Данные достаточные для удаления записи.</param>");
                m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
                m_text.AppendLine($"        ValueTask DeleteAsync(IMappersSession session, " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(schemaMapper.Name) + " data, CancellationToken cancellationToken = default);");
                m_text.AppendLine($"");
            }

            // Hide is declared only for AllowSoft. It also takes the deletion DTO, which is
            // written for this mode as well.
            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Сокрытие записи.");
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <param name=\"data\">Данные достаточные для сокрытия записи.</param>");
                m_text.AppendLine($"        void Hide(IMappersSession session, " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(schemaMapper.Name) + " data);");
                m_text.AppendLine($"");
            }

            if (schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft)
            {
                m_text.AppendLine($"        /// <summary>");
                m_text.AppendLine($"        /// Сокрытие записи.");
                m_text.AppendLine($"        /// </summary>");
                m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
                m_text.AppendLine($"        /// <param name=\"data\">Данные достаточные для сокрытия записи.</param>");
                m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
                m_text.AppendLine($"        ValueTask HideAsync(IMappersSession session, " + CodeGeneratorHelpers.GetMapperDeletedDtoTypeName(schemaMapper.Name) + " data, CancellationToken cancellationToken = default);");
                m_text.AppendLine($"");
            }

            // The general enumerator has one optional filter parameter. The fourth tuple element
            // is written as the default value, so the signature ends in "IMapperSelectFilter
            // selectFilter = null".
            WriteGetEnumerator(schemaMapper,
                "GetEnumerator",
                "Получить итератор всех записей выбранных с учётом фильтра.",
                new (string typeName, string name, string description, string defaultValue)[]
                {
                    ("IMapperSelectFilter", "selectFilter", "Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.", "null"),
                });
            // One enumerator per collection. Its parameters are the collection's fields in index
            // order, with a null default value so that no default is written for them.
            foreach (var schemaMapperCollectionData in collections)
            {
                var typedParams = new List<(string typeName, string name, string description, string defaultValue)>();
                foreach (var mapperField in schemaMapperCollectionData.Value.Item2)
                {
                    typedParams.Add(
                        (
                            typeName: CodeGeneratorHelpers.GetTypeName(mapperField.Item2.Type),
                            name: "arg" + CodeGeneratorHelpers.AsPublicFieldName(mapperField.Item2.Name),
                            description: mapperField.Item2.Description,
                            defaultValue: null
                            ));
                }

                // The method name joins "GetEnumeratorAs" and the collection name. The collection
                // description is quoted in the summary.
                WriteGetEnumerator(schemaMapper,
                    "GetEnumeratorAs" + schemaMapperCollectionData.Value.Item1.Name, "Получить итератор всех записей коллекции '" + schemaMapperCollectionData.Value.Item1.Description + "'.",
                    typedParams.ToArray());
            }

            // The async enumerator returns IAsyncEnumerable, and its helper adds the cancellation
            // token after the filter.
            WriteGetEnumeratorAsync(schemaMapper,
                "GetEnumeratorAsync",
                "Получить итератор всех записей выбранных с учётом фильтра.",
                new (string typeName, string name, string description, string defaultValue)[]
                {
                    ("IMapperSelectFilter", "selectFilter", "Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.", "null"),
                });
            foreach (var schemaMapperCollectionData in collections)
            {
                var typedParams = new List<(string typeName, string name, string description, string defaultValue)>();
                foreach (var mapperField in schemaMapperCollectionData.Value.Item2)
                {
                    typedParams.Add(
                        (
                            typeName: CodeGeneratorHelpers.GetTypeName(mapperField.Item2.Type),
                            name: "arg" + CodeGeneratorHelpers.AsPublicFieldName(mapperField.Item2.Name),
                            description: mapperField.Item2.Description,
                            defaultValue: null
                            ));
                }

                WriteGetEnumeratorAsync(schemaMapper,
                    "GetEnumeratorAs" + schemaMapperCollectionData.Value.Item1.Name + "Async", "Получить итератор всех записей коллекции '" + schemaMapperCollectionData.Value.Item1.Description + "'.",
                    typedParams.ToArray());
            }

            // GetEnumeratorRaw is always declared, and its comment has no hidden-record note.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Получить итератор всех записей выбранных с учётом фильтра.");
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"selectFilter\">Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.</param>");
            m_text.AppendLine($"        /// <returns>Возвращает итератор всех выбраных записей.</returns>");
            m_text.AppendLine($"        IEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> GetEnumeratorRaw(IMappersSession session, IMapperSelectFilter selectFilter = null);");
            m_text.AppendLine($"");

            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Получить итератор записей выбранных с учётом фильтра для заданной страницы указанного размера.");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"pageIndex\">Индекс выбираемой страницы. Первая страница имеет индекс 1.</param>");
            // The maximum page size is taken from the mapper and formatted with the invariant
            // culture, so the number is written without culture-specific separators.
            m_text.AppendLine($"        /// <param name=\"pageSize\">Размер страницы. Минимальный размер страницы 1. Максимальный размер страницы " + schemaMapper.MaxPageSize.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".</param>");
            m_text.AppendLine($"        /// <param name=\"selectFilter\">Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.</param>");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// <returns>Возвращает итератор всех выбраных записей кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine($"        /// <returns>Возвращает итератор всех выбраных записей.</returns>");
            }
            m_text.AppendLine($"        IEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> GetEnumeratorPage(IMappersSession session, int pageIndex, int pageSize, IMapperSelectFilter selectFilter = null);");
            m_text.AppendLine($"");

            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Получить итератор идентити записей выбранных с учётом фильтра для заданной страницы указанного размера.");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"pageIndex\">Индекс выбираемой страницы. Первая страница имеет индекс 1.</param>");
            m_text.AppendLine($"        /// <param name=\"pageSize\">Размер страницы. Минимальный размер страницы 1. Максимальный размер страницы " + schemaMapper.MaxPageSize.ToString(System.Globalization.CultureInfo.InvariantCulture) + ".</param>");
            m_text.AppendLine($"        /// <param name=\"selectFilter\">Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.</param>");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// <returns>Возвращает итератор всех выбраных идентити записей кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine($"        /// <returns>Возвращает итератор всех выбраных идентити записей.</returns>");
            }
            // The identity-page method has the same parameters as GetEnumeratorPage but yields
            // only the long identities.
            m_text.AppendLine($"        IEnumerable<long> GetEnumeratorIdentitiesPage(IMappersSession session, int pageIndex, int pageSize, IMapperSelectFilter selectFilter = null);");
            m_text.AppendLine($"");

            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Получить количество записей удовлетворяющих фильтру выборки.");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"selectFilter\">Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.</param>");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// <returns>Возвращает количество записей удовлетворяющих фильтру выборки кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine($"        /// <returns>Возвращает количество записей удовлетворяющих фильтру выборки.</returns>");
            }
            // This declaration is not followed by an empty line. The next member's doc comment
            // follows it directly.
            m_text.AppendLine($"        long GetCount(IMappersSession session, IMapperSelectFilter selectFilter = null);");

            // One synchronous count per collection, built with the same parameter shapes as the
            // collection enumerators.
            foreach (var schemaMapperCollectionData in collections)
            {
                var typedParams = new List<(string typeName, string name, string description)>();
                foreach (var mapperField in schemaMapperCollectionData.Value.Item2)
                {
                    typedParams.Add(
                        (
                            typeName: CodeGeneratorHelpers.GetTypeName(mapperField.Item2.Type),
                            name: "arg" + CodeGeneratorHelpers.AsPublicFieldName(mapperField.Item2.Name),
                            description: mapperField.Item2.Description
                            ));
                }

                WriteGetCount(schemaMapper,
                    "GetCountBy" + schemaMapperCollectionData.Value.Item1.Name,
                    "Получить количество записей коллекции '" + schemaMapperCollectionData.Value.Item1.Description + "'.",
                    typedParams.ToArray());
            }

            // The async count of records that match the filter. The filter defaults to null, and
            // the cancellation token comes last.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// Получить количество записей удовлетворяющих фильтру выборки.");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            m_text.AppendLine($"        /// <param name=\"selectFilter\">Фильтр выбора записий. Если указан <see langword=\"null\" /> то выбираются все записи.</param>");
            m_text.AppendLine($"        /// <param name=\"cancellationToken\">Кокен отмены.</param>");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// <returns>Возвращает количество записей удовлетворяющих фильтру выборки кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine($"        /// <returns>Возвращает количество записей удовлетворяющих фильтру выборки.</returns>");
            }
            m_text.AppendLine($"        ValueTask<long> GetCountAsync(IMappersSession session, IMapperSelectFilter selectFilter = null, CancellationToken cancellationToken = default);");

            foreach (var schemaMapperCollectionData in collections)
            {
                var typedParams = new List<(string typeName, string name, string description)>();
                foreach (var mapperField in schemaMapperCollectionData.Value.Item2)
                {
                    typedParams.Add(
                        (
                            typeName: CodeGeneratorHelpers.GetTypeName(mapperField.Item2.Type),
                            name: "arg" + CodeGeneratorHelpers.AsPublicFieldName(mapperField.Item2.Name),
                            description: mapperField.Item2.Description
                            ));
                }

                // The async collection count, named "GetCountBy" plus the collection name plus
                // "Async".
                WriteGetCountAsync(schemaMapper,
                    "GetCountBy" + schemaMapperCollectionData.Value.Item1.Name + "Async",
                    "Получить количество записей коллекции '" + schemaMapperCollectionData.Value.Item1.Description + "'.",
                    typedParams.ToArray());
            }

            // Closes the interface and leaves an empty line before the next mapper's interface.
            m_text.AppendLine("    }");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Сгенерировать код для method Exists().
        /// </summary>
        /// <param name="schemaMapper">Схема.</param>
        /// <param name="methodName">Имя метода.</param>
        /// <param name="methodDescription">Отображаемое имя метода.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private void WriteExists(SchemaMapper schemaMapper, string methodName, string methodDescription, (string typeName, string name, string description)[] methodParameters)
        {
            // The method description becomes the summary line as it is. The hidden-record note and
            // return text depend on the same AllowSoft or Available test used across the
            // interface.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// " + methodDescription);
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Проверка не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            // One param line for each tuple, in array order. The session parameter is always
            // documented first.
            foreach (var methodParameter in methodParameters)
            {
                m_text.AppendLine($"        /// <param name=\"{methodParameter.name}\">{methodParameter.description}</param>");
            }
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                m_text.AppendLine($"        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует.</returns>");
            }
            // Each parameter is written with a leading comma, so the list can follow
            // "IMappersSession session" directly. For ("long", "id"), the result is "bool
            // Exists(IMappersSession session, long id);".
            var parameterText = "";
            foreach (var methodParameter in methodParameters)
            {
                parameterText += ", " + methodParameter.typeName + " " + methodParameter.name;
            }
            m_text.AppendLine($"        bool " + methodName + "(IMappersSession session" + parameterText + ");");
            m_text.AppendLine($"");
        }


        /// <summary>
        /// Сгенерировать код для method ExistsAsync().
        /// </summary>
        /// <param name="schemaMapper">Схема.</param>
        /// <param name="methodName">Имя метода.</param>
        /// <param name="methodDescription">Отображаемое имя метода.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private void WriteExistsAsync(SchemaMapper schemaMapper, string methodName, string methodDescription, (string typeName, string name, string description)[] methodParameters)
        {
            // Here a period is added after the description, unlike the other helpers.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// " + methodDescription + ".");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Проверка не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                m_text.AppendLine($"        /// <param name=\"{methodParameter.name}\">{methodParameter.description}</param>");
            }
            m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                m_text.AppendLine($"        /// <returns>Возвращает <see langword=\"true\" /> если запись существует иначе возвращает <see langword=\"false\" /> если запись не существует.</returns>");
            }
            // Here each parameter is written with a trailing comma and space, so the cancellation
            // token can always come last. With an empty array the signature becomes
            // "(IMappersSession session, CancellationToken cancellationToken = default)".
            var parameterText = "";
            foreach (var methodParameter in methodParameters)
            {
                parameterText += methodParameter.typeName + " " + methodParameter.name + ", ";
            }
            m_text.AppendLine($"        ValueTask<bool> " + methodName + "(IMappersSession session, " + parameterText + "CancellationToken cancellationToken = default);");
            m_text.AppendLine($"");
        }

        /// <summary>
        /// Сгенерировать код для method GetAsync().
        /// </summary>
        /// <param name="schemaMapper">Схема.</param>
        /// <param name="methodName">Имя метода.</param>
        /// <param name="methodDescription">Описание метода.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private void WriteGetAsync(SchemaMapper schemaMapper, string methodName, string methodDescription, (string typeName, string name, string description)[] methodParameters)
        {
            // Writes the async fetch. Its session parameter is named mappersSession, both in the
            // doc comment and in the signature.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// " + methodDescription);
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Получение не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"mappersSession\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                m_text.AppendLine($"        /// <param name=\"{methodParameter.name}\">{methodParameter.description}</param>");
            }
            m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                m_text.AppendLine($"        /// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует.</returns>");
            }

            // Trailing separators again, so that the cancellation token closes the list. For
            // example, key fields of types int and string give "int argX, string argY, " before
            // the token.
            string parameterText = "";
            foreach (var methodParameter in methodParameters)
            {
                parameterText += methodParameter.typeName + " " + methodParameter.name + ", ";
            }
            m_text.AppendLine("        ValueTask<IMapperDto> " + methodName + "(IMappersSession mappersSession, " + parameterText + "CancellationToken cancellationToken = default);");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Сгенерировать код для method GetEnumeratorAsync().
        /// </summary>
        /// <param name="schemaMapper">Схема.</param>
        /// <param name="methodName">Имя метода.</param>
        /// <param name="methodDescription">Описание метода.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private void WriteGetEnumeratorAsync(SchemaMapper schemaMapper, string methodName, string methodDescription, (string typeName, string name, string description, string defaultValue)[] methodParameters)
        {
            // Writes an async enumerator. It uses the four-part tuples so that the filter
            // parameter can carry a default value.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// " + methodDescription);
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                m_text.AppendLine($"        /// <param name=\"{methodParameter.name}\">{methodParameter.description}</param>");
            }
            m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// <returns>Возвращает итератор всех выбраных записей кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine($"        /// <returns>Возвращает итератор всех выбраных записей.</returns>");
            }

            string parameterText = "";
            foreach (var methodParameter in methodParameters)
            {
                // A non-null default value is written as " = value". The collection enumerators
                // pass null, so their parameters are required.
                if (methodParameter.defaultValue != null)
                {
                    parameterText += ", " + methodParameter.typeName + " " + methodParameter.name + " = " + methodParameter.defaultValue;
                }
                else
                {
                    parameterText += ", " + methodParameter.typeName + " " + methodParameter.name;
                }
            }
            // The cancellation token follows the other parameters. For the general enumerator this
            // gives "IMappersSession session, IMapperSelectFilter selectFilter = null,
            // CancellationToken cancellationToken = default".
            m_text.AppendLine("        IAsyncEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> " + methodName + "(IMappersSession session" + parameterText + ", CancellationToken cancellationToken = default);");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Сгенерировать код для method GetEnumerator().
        /// </summary>
        /// <param name="schemaMapper">Схема.</param>
        /// <param name="methodName">Имя метода.</param>
        /// <param name="methodDescription">Описание метода.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private void WriteGetEnumerator(SchemaMapper schemaMapper, string methodName, string methodDescription, (string typeName, string name, string description, string defaultValue)[] methodParameters)
        {
            // The synchronous enumerator uses the same doc structure and parameter rules as the
            // async one, without the cancellation token.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// " + methodDescription);
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Выбор не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"session\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                m_text.AppendLine($"        /// <param name=\"{methodParameter.name}\">{methodParameter.description}</param>");
            }
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// <returns>Возвращает итератор всех выбраных записей кроме скрытых записей.</returns>");
            }
            else
            {
                m_text.AppendLine($"        /// <returns>Возвращает итератор всех выбраных записей.</returns>");
            }

            string parameterText = "";
            foreach (var methodParameter in methodParameters)
            {
                if (methodParameter.defaultValue != null)
                {
                    parameterText += ", " + methodParameter.typeName + " " + methodParameter.name + " = " + methodParameter.defaultValue;
                }
                else
                {
                    parameterText += ", " + methodParameter.typeName + " " + methodParameter.name;
                }
            }
            // The return type is IEnumerable of the mapper's actual-state DTO.
            m_text.AppendLine("        IEnumerable<" + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + "> " + methodName + "(IMappersSession session" + parameterText + ");");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Сгенерировать код для method Get().
        /// </summary>
        /// <param name="schemaMapper">Схема.</param>
        /// <param name="methodName">Имя метода.</param>
        /// <param name="methodDescription">Описание метода.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private void WriteGet(SchemaMapper schemaMapper, string methodName, string methodDescription, (string typeName, string name, string description)[] methodParameters)
        {
            // Writes the synchronous fetch. The session is named mappersSession, as in the async
            // fetch.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// " + methodDescription);
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Получение не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"mappersSession\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                m_text.AppendLine($"        /// <param name=\"{methodParameter.name}\">{methodParameter.description}</param>");
            }
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует или скрыта.</returns>");
            }
            else
            {
                m_text.AppendLine($"        /// <returns>Возвращает значение если запись существует иначе возвращает <see langword=\"null\" /> если запись не существует.</returns>");
            }

            string parameterText = "";
            foreach (var methodParameter in methodParameters)
            {
                parameterText += ", " + methodParameter.typeName + " " + methodParameter.name;
            }
            // Returns the actual-state DTO type. For the identity form this gives, for example,
            // "ActualType Get(IMappersSession mappersSession, long id);" with the helper-built
            // type name.
            m_text.AppendLine("        " + CodeGeneratorHelpers.GetMapperActualDtoTypeName(schemaMapper.Name) + " " + methodName + "(IMappersSession mappersSession" + parameterText + ");");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Сгенерировать код для method GetCount().
        /// </summary>
        /// <param name="schemaMapper">Схема.</param>
        /// <param name="methodName">Имя метода.</param>
        /// <param name="methodDescription">Описание метода.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private void WriteGetCount(SchemaMapper schemaMapper, string methodName, string methodDescription, (string typeName, string name, string description)[] methodParameters)
        {
            // The collection count carries the hidden-record note in its summary, but its return
            // text is the same for every delete mode.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// " + methodDescription);
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Получение не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"mappersSession\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                m_text.AppendLine($"        /// <param name=\"{methodParameter.name}\">{methodParameter.description}</param>");
            }
            m_text.AppendLine($"        /// <returns>Возвращает количество записей коллекции.</returns>");

            // Leading commas, as in the other synchronous helpers, so the parameters follow the
            // session directly.
            string parameterText = "";
            foreach (var methodParameter in methodParameters)
            {
                parameterText += ", " + methodParameter.typeName + " " + methodParameter.name;
            }
            m_text.AppendLine("        long " + methodName + "(IMappersSession mappersSession" + parameterText + ");");
            m_text.AppendLine("");
        }

        /// <summary>
        /// Сгенерировать код для method GetCountAsync().
        /// </summary>
        /// <param name="schemaMapper">Схема.</param>
        /// <param name="methodName">Имя метода.</param>
        /// <param name="methodDescription">Описание метода.</param>
        /// <param name="methodParameters">Параметры метода.</param>
        private void WriteGetCountAsync(SchemaMapper schemaMapper, string methodName, string methodDescription, (string typeName, string name, string description)[] methodParameters)
        {
            // The async collection count. It documents the cancellation token and, like the
            // synchronous one, uses one fixed return text.
            m_text.AppendLine($"        /// <summary>");
            m_text.AppendLine($"        /// " + methodDescription);
            if ((schemaMapper.DeleteMode == SchemaMapperDeleteMode.AllowSoft) ||
                (schemaMapper.DeleteMode == SchemaMapperDeleteMode.Available))
            {
                m_text.AppendLine($"        /// ВАЖНО : Получение не учитывает скрытые записи.");
            }
            m_text.AppendLine($"        /// </summary>");
            m_text.AppendLine($"        /// <param name=\"mappersSession\">Сессия БД.</param>");
            foreach (var methodParameter in methodParameters)
            {
                m_text.AppendLine($"        /// <param name=\"{methodParameter.name}\">{methodParameter.description}</param>");
            }
            m_text.AppendLine($"        /// <param name=\"cancellationToken\">Токен отмены.</param>");
            m_text.AppendLine($"        /// <returns>Возвращает количество записей коллекции.</returns>");

            // Trailing separators put the cancellation token last. With an empty list only the
            // session and the token remain.
            string parameterText = "";
            foreach (var methodParameter in methodParameters)
            {
                parameterText += methodParameter.typeName + " " + methodParameter.name + ", ";
            }
            m_text.AppendLine("        ValueTask<long> " + methodName + "(IMappersSession mappersSession, " + parameterText + "CancellationToken cancellationToken = default);");
            m_text.AppendLine("");
        }
    }
}
