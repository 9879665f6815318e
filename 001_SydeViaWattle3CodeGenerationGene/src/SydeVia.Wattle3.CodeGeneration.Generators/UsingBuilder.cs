using System.Collections.Generic;
using System.Text;

namespace SydeVia.Wattle3.CodeGeneration.Generators
{
    /// <summary>
    /// Построитель блока директив using генерируемого кода.
    /// </summary>
    public sealed class UsingBuilder
    {
        /// <summary>
        /// Пространства имён в порядке добавления.
        /// </summary>
        private readonly List<string> m_namespaces = new List<string>();

        /// <summary>
        /// Добавить пространство имён (или псевдоним "Имя = Тип"); повторное добавление не учитывается.
        /// </summary>
        /// <param name="name">Пространство имён.</param>
        public UsingBuilder Add(string name)
        {
            return Add(name, true);
        }

        /// <summary>
        /// Добавить пространство имён, если выполнено условие.
        /// </summary>
        /// <param name="name">Пространство имён.</param>
        /// <param name="include">Добавлять ли пространство имён.</param>
        public UsingBuilder Add(string name, bool include)
        {
            if (include && !m_namespaces.Contains(name))
            {
                m_namespaces.Add(name);
            }

            return this;
        }

        /// <summary>
        /// Получить текст директив using.
        /// </summary>
        public string Release()
        {
            var text = new StringBuilder();
            foreach (string name in m_namespaces)
            {
                text.AppendLine("using " + name + ";");
            }

            return text.ToString();
        }
    }
}
