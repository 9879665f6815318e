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
        /// Ключ обновления: входит в условие команды Update.
        /// </summary>
        Key,
    }
}
