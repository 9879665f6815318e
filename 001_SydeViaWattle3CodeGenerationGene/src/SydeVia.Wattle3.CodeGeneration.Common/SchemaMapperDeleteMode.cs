namespace SydeVia.Wattle3.CodeGeneration.Common
{
    /// <summary>
    /// Режим удаления записей.
    /// </summary>
    public enum SchemaMapperDeleteMode
    {
        /// <summary>
        /// Физическое удаление (методы Delete).
        /// </summary>
        AllowHard,

        /// <summary>
        /// Логическое удаление: скрытие записей (методы Hide), скрытые записи не выбираются.
        /// </summary>
        AllowSoft,

        /// <summary>
        /// Признак доступности задается при создании (New), скрытые записи не выбираются.
        /// </summary>
        Available,
    }
}
