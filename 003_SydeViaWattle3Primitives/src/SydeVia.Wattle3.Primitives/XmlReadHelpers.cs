/*
 * Extension methods that fetch elements and attributes from LINQ to XML trees and parse attribute
 * text into enums, booleans, integers and GUIDs. Required lookups call the Try methods and turn a
 * miss into InvalidOperationException whose message carries the slash-joined element path from
 * GetPath. The parse methods read text through ReadValue and report bad text through
 * ThrowIncorrectValue. A null node or attribute raises ArgumentNullException instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SydeVia.Wattle3.Primitives
{
    /// <summary>
    /// Чтение элементов и атрибутов XML.
    /// </summary>
    public static class XmlReadHelpers
    {
        /// <summary>
        /// Возвращает корневой элемент документа с заданным именем.
        /// </summary>
        public static XElement ReadElement(this XDocument document, string name)
        {
            if (document == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(document));
            }

            XElement element = document.Root;
            // The name is compared as an XName with no namespace, so a root element in any
            // namespace fails here, just as a document with no root does.
            if (element == null || element.Name != name)
            {
                ThrowsHelper.ThrowInvalidOperationException($"Не найден корневой элемент '{name}'.");
            }

            return element;
        }

        /// <summary>
        /// Возвращает дочерний элемент с заданным именем.
        /// </summary>
        public static XElement ReadElement(this XElement node, string name)
        {
            // Only a missing child reaches this throw; a null node has already thrown
            // ArgumentNullException inside TryReadElement.
            if (!TryReadElement(node, name, out XElement element))
            {
                ThrowsHelper.ThrowInvalidOperationException($"Не найден элемент '{name}' в элементе '{GetPath(node)}'.");
            }

            return element;
        }

        /// <summary>
        /// Пытается найти дочерний элемент с заданным именем.
        /// </summary>
        public static bool TryReadElement(this XElement node, string name, out XElement element)
        {
            if (node == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(node));
            }

            // Element returns the first matching direct child only; deeper descendants and later
            // children with the same name are not seen.
            element = node.Element(name);
            return element != null;
        }

        /// <summary>
        /// Возвращает все дочерние элементы с заданным именем.
        /// </summary>
        public static IEnumerable<XElement> ReadElements(this XElement node, string name)
        {
            if (node == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(node));
            }

            // The sequence is lazy and holds direct children only; an absent name gives an empty
            // sequence, not an error.
            return node.Elements(name);
        }

        /// <summary>
        /// Возвращает атрибут с заданным именем.
        /// </summary>
        public static XAttribute ReadAttribute(this XElement node, string name)
        {
            if (!TryReadAttribute(node, name, out XAttribute attribute))
            {
                ThrowsHelper.ThrowInvalidOperationException($"Не найден атрибут '{name}' в элементе '{GetPath(node)}'.");
            }

            return attribute;
        }

        /// <summary>
        /// Пытается найти атрибут с заданным именем.
        /// </summary>
        public static bool TryReadAttribute(this XElement node, string name, out XAttribute attribute)
        {
            if (node == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(node));
            }

            attribute = node.Attribute(name);
            return attribute != null;
        }

        /// <summary>
        /// Читает значение перечисления по его имени.
        /// </summary>
        public static T ReadEnum<T>(this XAttribute attribute)
            where T : struct, Enum
        {
            // TryParse is case-sensitive and also accepts numeric text, so IsDefined rejects a
            // number that matches no member: a member name passes, the same name in other letter
            // case fails TryParse, and 42 fails IsDefined unless some member has that value.
            if (!Enum.TryParse(ReadValue(attribute), false, out T value) || !Enum.IsDefined(value))
            {
                ThrowIncorrectValue(attribute);
            }

            return value;
        }

        /// <summary>
        /// Читает логическое значение.
        /// </summary>
        public static bool ReadBool(this XAttribute attribute)
        {
            // bool.TryParse accepts True or False in any letter case with surrounding whitespace;
            // text such as 1 or yes is rejected.
            if (!bool.TryParse(ReadValue(attribute), out bool value))
            {
                ThrowIncorrectValue(attribute);
            }

            return value;
        }

        /// <summary>
        /// Читает целое значение.
        /// </summary>
        public static int ReadInt32(this XAttribute attribute)
        {
            // The Integer style allows a leading sign and surrounding whitespace but no group
            // separators, so ' -5 ' reads as -5, while '1,000' and values outside the Int32 range
            // throw.
            if (!int.TryParse(ReadValue(attribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out int value))
            {
                ThrowIncorrectValue(attribute);
            }

            return value;
        }

        /// <summary>
        /// Читает идентификатор.
        /// </summary>
        public static Guid ReadGuid(this XAttribute attribute)
        {
            if (!Guid.TryParse(ReadValue(attribute), out Guid value))
            {
                ThrowIncorrectValue(attribute);
            }

            return value;
        }

        /// <summary>
        /// Путь к элементу от корня документа.
        /// </summary>
        public static string GetPath(this XElement node)
        {
            // AncestorsAndSelf yields the node first and the root last, and Reverse puts the root
            // first: a Mapper inside Mappers inside Model gives Model/Mappers/Mapper, with
            // namespaces dropped.
            return node == null
                ? string.Empty
                : string.Join("/", node.AncestorsAndSelf().Reverse().Select(item => item.Name.LocalName));
        }

        /// <summary>
        /// Значение атрибута.
        /// </summary>
        private static string ReadValue(XAttribute attribute)
        {
            if (attribute == null)
            {
                ThrowsHelper.ThrowArgumentNullException(nameof(attribute));
            }

            return attribute.Value;
        }

        /// <summary>
        /// Генерирует исключение о некорректном значении атрибута.
        /// </summary>
        private static void ThrowIncorrectValue(XAttribute attribute)
        {
            // A detached attribute has a null Parent, which GetPath turns into an empty path; the
            // raw value is quoted so the bad text appears in the message.
            ThrowsHelper.ThrowInvalidOperationException(
                $"Значение '{attribute.Value}' атрибута '{attribute.Name}' элемента '{GetPath(attribute.Parent)}' не корректно.");
        }
    }
}
