namespace SydeVia.Wattle3.Common.Interfaces
{
    using System;

    /// <summary>
    /// Атрибут описание объекта для отображения.
    /// </summary>
    public sealed class DisplayDescriptionAttribute : Attribute
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Имя.</param>
        public DisplayDescriptionAttribute(string name)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Description = name;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Имя.</param>
        /// <param name="description">Описание.</param>
        public DisplayDescriptionAttribute(string name, string description)
        {
            this.Name = name ?? throw new ArgumentNullException(nameof(name));
            this.Description = description ?? throw new ArgumentNullException(nameof(description));
        }

        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Описание.
        /// </summary>
        public string Description { get; set; }
    }
}
