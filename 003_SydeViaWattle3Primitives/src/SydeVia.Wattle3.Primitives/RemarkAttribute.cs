using System;

namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Примечание к полю.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class RemarkAttribute : Attribute
    {
        /// <summary>
        /// Примечание.
        /// </summary>
        public string Remark { get; }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public RemarkAttribute(string remark)
        {
            Remark = remark;
        }
    }
}
