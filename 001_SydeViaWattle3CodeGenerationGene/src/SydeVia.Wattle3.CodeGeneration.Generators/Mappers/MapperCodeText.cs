using System;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Text;

namespace SydeVia.Wattle3.CodeGeneration.Generators.Mappers
{
    /// <summary>
    /// Класс управления текстом кода.
    /// </summary>
    public class MapperCodeText
    {
        /// <summary>
        /// Code text.
        /// </summary>
        private readonly StringBuilder m_text;

        /// <summary>
        /// Counting indents.
        /// </summary>
        private int m_indent;

        /// <summary>
        /// Text to initialize indent code.
        /// </summary>
        private readonly string m_startIdnetText;

        /// <summary>
        /// Initializes the object.
        /// </summary>
        /// <param name="text">Code text.</param>
        /// <param name="indent">Indent required for the first code line.</param>
        /// <exception cref="ArgumentNullException">The argument is defined as null.</exception>
        public MapperCodeText(StringBuilder text, int indent = 0)
        {
            m_text = text ?? throw new ArgumentNullException(nameof(text));
            m_indent = indent;
        }

        /// <summary>
        /// Initializes the object.
        /// </summary>
        /// <param name="text">Code text.</param>
        /// <param name="startIdnetText">Text to initialize indent code.</param>
        /// <exception cref="ArgumentNullException">The argument is defined as null.</exception>
        public MapperCodeText(StringBuilder text, string startIdnetText)
        {
            m_text = text ?? throw new ArgumentNullException(nameof(text));
            m_startIdnetText = startIdnetText ?? throw new ArgumentNullException(nameof(startIdnetText));
        }

        /// <summary>
        /// Adds the code that opens the method.
        /// </summary>
        public MapperCodeText BeginMethod()
        {
            BeginScope();
            return this;
        }

        /// <summary>
        /// Adds the code that closes the method.
        /// </summary>
        public MapperCodeText EndMethod()
        {
            EndScope();
            Line();
            return this;
        }

        /// <summary>
        /// Adds the code to assert whether an argument is not null.
        /// </summary>
        /// <param name="name">Argument name.</param>
        public MapperCodeText AssertArgementNotNull(string name)
        {
            Line($"if ({name} == null)");
            BeginScope();
            Line($"throw new ArgumentNullException(nameof({name}));");
            EndScope();
            return this;
        }

        public MapperCodeText AssertArgumentNotOutOfRange(string name, string condition)
        {
            Line($"if ({condition})");
            BeginScope();
            Line($"throw new ArgumentOutOfRangeException(nameof({name}));");
            EndScope();
            return this;
        }

        /// <summary>
        /// Adds code lines.
        /// </summary>
        /// <param name="text">Code lines.</param>
        /// <param name="noParseLines">False - to search for new line characters in the text and break up the methods internally. True - to leave the text as is without breaking it.</param>
        public MapperCodeText Line(string text, bool noParseLines = false)
        {
            if (noParseLines)
            {
                m_text.AppendLine(GetCodeLineIdent() + text);
                return this;
            }

            if (text == "")
            {
                m_text.AppendLine(GetCodeLineIdent());
                return this;
            }

            using (var stringReader = new StringReader(text))
            {
                while (stringReader.ReadLine() is string line)
                {
                    m_text.AppendLine(GetCodeLineIdent() + line);
                }
            }

            return this;
        }

        public MapperCodeText MethodParameters(params string[] texts)
        {
            m_indent += 1;
            for (int i = 0; i < texts.Length; i++)
            {
                if (i == texts.Length - 1)
                {
                    Line($"{texts[i]})");
                }
                else
                {
                    Line($"{texts[i]},");
                }
            }

            m_indent -= 1;
            return this;
        }

        public MapperCodeText Line(params string[] texts)
        {
            foreach (string text in texts)
            {
                Line(text);
            }

            return this;
        }

        /// <summary>
        /// Adds the raw lines of code.
        /// </summary>
        /// <param name="texts">Code lines.</param>
        public MapperCodeText RawLine(params string[] texts)
        {
            foreach (string text in texts)
            {
                m_text.AppendLine(text);
            }

            return this;
        }

        /// <summary>
        /// Adds the empty line.
        /// </summary>
        public MapperCodeText Line()
        {
            m_text.AppendLine("");
            return this;
        }

        public MapperCodeText SummarySimple(string text)
        {
            Line("/// <summary>");
            using (var stringReader = new StringReader(text))
            {
                while (stringReader.ReadLine() is string line)
                {
                    if (line.TrimStart().StartsWith("///"))
                    {
                        Line(line.TrimStart(), true);
                    }
                    else
                    {
                        Line("/// " + line, true);
                    }
                }
            }

            Line("/// </summary>");
            return this;
        }

        public MapperCodeText PragmaWarningDisableBegin(string what, string comment)
        {
            RawLine($"#pragma warning disable {what} // {comment}");
            return this;
        }

        public MapperCodeText PragmaWarningDisableEnd(string what, string comment)
        {
            RawLine($"#pragma warning restore {what} // {comment}");
            return this;
        }

        public MapperCodeText IncIndent()
        {
            m_indent++;
            return this;
        }

        public MapperCodeText DecIndent()
        {
            m_indent--;
            return this;
        }

        public ScopeVisitor OpenScope(string suffix = null)
        {
            return new ScopeVisitor(this, suffix);
        }

        public class ScopeVisitor : IDisposable
        {
            private bool m_isDisposed = false;
            private readonly MapperCodeText m_owner;
            private readonly string m_suffix;

            public ScopeVisitor(MapperCodeText owner, string suffix)
            {
                m_owner = owner;
                m_suffix = suffix;
                m_owner.BeginScope();
            }

            public void Dispose()
            {
                if (m_isDisposed)
                {
                    return;
                }

                if (m_suffix != null)
                {
                    m_owner.EndScope(m_suffix);
                }
                else
                {
                    m_owner.EndScope();
                }

                m_isDisposed = true;
            }
        }

        /// <summary>
        /// Открыть блок кода, записать его содержимое и закрыть блок.
        /// </summary>
        /// <param name="action">Запись содержимого блока.</param>
        public MapperCodeText OpenScopeLine(Action action)
        {
            BeginScope();
            action?.Invoke();
            EndScope();
            return this;
        }

        /// <summary>
        /// Adds the code that opens the scope.
        /// </summary>
        public MapperCodeText BeginScope()
        {
            m_text.AppendLine(GetCodeLineIdent() + "{");
            m_indent++;
            return this;
        }

        /// <summary>
        /// Adds the code that closes the scope.
        /// </summary>
        /// <param name="size">Number of parentheses to close.</param>
        public MapperCodeText EndScope(int size = 1)
        {
            for (int i = 0; i < size; i++)
            {
                m_indent--;
                m_text.AppendLine(GetCodeLineIdent() + "}");
            }

            return this;
        }

        /// <summary>
        /// Adds the code that closes the scope.
        /// </summary>
        /// <param name="suffix">Text added after the closing parentheses.</param>
        public MapperCodeText EndScope(string suffix)
        {
            m_indent--;
            m_text.AppendLine(GetCodeLineIdent() + "}" + suffix);
            return this;
        }

        /// <summary>
        /// Adds code after which the method body opens.
        /// </summary>
        public MapperCodeText BeginMethodBody()
        {
            Line();
            BeginCriticalSection();
            return this;
        }

        /// <summary>
        /// Adds the code to complete the method body.
        /// </summary>
        public MapperCodeText EndMethodBody(Action action, string sessionName = "session")
        {
            EndCriticalSection(action, sessionName);
            return this;
        }

        /// <summary>
        /// Adds the code to complete the method body.
        /// </summary>
        public MapperCodeText EndMethodBodyAsync(Action action, string sessionName = "session")
        {
            EndCriticalSectionAsync(action, sessionName);
            return this;
        }

        /// <summary>
        /// Adds code after which the critical section opens.
        /// </summary>
        public MapperCodeText BeginCriticalSection()
        {
            Line("try");
            BeginScope();
            return this;
        }

        /// <summary>
        /// Adds code to exit the critical section.
        /// </summary>
        public MapperCodeText EndCriticalSection(Action action, string sessionName = "session")
        {
            EndScope();
            Line("catch (Exception exception)");
            BeginScope();
            action?.Invoke();
            Line("CatchException(" + sessionName + ", exception);");
            Line();
            Line("var targetException = m_exceptionPolicy.Apply(exception);");
            Line("if (ReferenceEquals(targetException, exception))");
            BeginScope();
            Line("ExceptionDispatchInfo.Capture(exception).Throw();");
            EndScope();
            Line();
            Line("throw targetException;");
            EndScope();
            return this;
        }

        /// <summary>
        /// Adds code to exit the critical section.
        /// </summary>
        public MapperCodeText EndCriticalSectionAsync(Action action, string sessionName = "session")
        {
            EndScope();
            Line("catch (Exception exception)");
            BeginScope();
            action?.Invoke();
            Line("CatchException(" + sessionName + ", exception);");
            Line();
            Line("var targetException = await m_exceptionPolicy.ApplyAsync(exception, cancellationToken).ConfigureAwait(false);");
            Line("if (ReferenceEquals(targetException, exception))");
            BeginScope();
            Line("ExceptionDispatchInfo.Capture(exception).Throw();");
            EndScope();
            Line();
            Line("throw targetException;");
            EndScope();
            return this;
        }

        private string GetCodeLineIdent()
        {
            return CodeGeneratorHelpers.GetCodeLineIndent(m_indent, m_startIdnetText);
        }
    }
}
