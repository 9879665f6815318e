namespace SydeVia.Wattle3.Common.Interfaces
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;

    /// <summary>
    /// Публичное описание сервера
    /// </summary>
    [Description("Публичное описание сервера")]
    public class MetaServerDescription
    {
        /// <summary>
        /// Код продукта
        /// </summary>
        [Description("Код продукта")]
        public Guid ProductId;

        /// <summary>
        /// Версия продукта
        /// </summary>
        [Description("Версия продукта")]
        public Version ProductVersion;

        /// <summary>
        /// Версия сборки продукта
        /// </summary>
        [Description("Версия сборки продукта")]
        public Version ProductBuildVersion;

        /// <summary>
        /// Имя инсталляции
        /// </summary>
        [Description("Имя инсталляции")]
        public string InstallationName;

        /// <summary>
        /// Код инсталляции
        /// </summary>
        [Description("Код инсталляции")]
        public Guid InstallationId;

        /// <summary>
        /// Дата-время сервера
        /// </summary>
        [Description("Дата-время сервера")]
        public DateTimeOffset DateTime;

        /// <summary>
        /// Свойства
        /// </summary>
        [Description("Свойства")]
        public Dictionary<string, string> Properties;
    }
}
