namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Порядок сортировки поля.
    /// </summary>
    public enum FieldSortOrder
    {
        /// <summary>
        /// По возрастанию.
        /// </summary>
        Ascending,

        /// <summary>
        /// По убыванию.
        /// </summary>
        Descending,
    }
}
