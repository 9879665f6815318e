namespace SydeVia.Wattle3.CodeGeneration.Common
{
    /// <summary>
    /// Режим обновления поля.
    /// </summary>
    public enum SchemaMapperFieldUpdateMode
    {
        /// <summary>
        /// Обновляется командой Update.
        /// </summary>
        Default,

        /// <summary>
        /// Никогда не обновляется.
        /// </summary>
        NeverUpdate,

        /// <summary>
        /// Ключевое поле: как NeverUpdate, не изменяется командой Update.
        /// </summary>
        Key,
    }
}
