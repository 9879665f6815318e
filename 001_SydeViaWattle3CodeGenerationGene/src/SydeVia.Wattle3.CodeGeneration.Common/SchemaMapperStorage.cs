namespace SydeVia.Wattle3.CodeGeneration.Common
{
    /// <summary>
    /// Хранилище мапперов.
    /// </summary>
    public enum SchemaMapperStorage
    {
        /// <summary>
        /// Microsoft SQL Server.
        /// </summary>
        SqlServer,

        /// <summary>
        /// PostgreSQL.
        /// </summary>
        PostgreSql,
    }
}
