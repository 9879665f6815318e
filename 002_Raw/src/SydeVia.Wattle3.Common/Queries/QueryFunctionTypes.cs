namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Типы функций (пользовательские функции пока не определены).
    /// </summary>
    public enum QueryFunctionTypes
    {
    }
}
