/*
 * Turns an XML text into a Query object. It parses the document and checks the root element's
 * version attribute against the single supported version constant. It then takes the object type
 * id, an optional predicate tree and a list of sort fields. The predicate tree is built by two
 * mutually recursive methods. ReadExpression steps from a wrapper element (such as Left, Right,
 * Value, Min or Predicate) down to its Expression child, and DoReadExpression reads that
 * Expression element's type attribute, dispatches on it and calls back into ReadExpression for
 * each operand. The class holds no fields, and every element and attribute name comes from
 * QueryXmlElements.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
	/// <summary>
	/// Класс, предназначенный для чтения <see cref="Query" /> из XML-файла.
	/// </summary>
	public class QueryXmlReader
    {
        /// <summary>
        /// Прочитать <see cref="Query" /> из XML-файла.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Query Read(string queryXmlText)
        {
	        // A null text is rejected before parsing. Any other text goes to XDocument.Parse,
	        // which throws XmlException when the text isn't well-formed XML.
	        if (queryXmlText is null)
		        ThrowsHelper.ThrowArgumentNullException(nameof(queryXmlText));

	        // The whole text is loaded into memory as an XDocument, and every later step works
	        // only on this tree.
	        var document = XDocument.Parse(queryXmlText);

	        // The result is filled step by step below. If any step throws, the partly built Query
	        // is never returned.
	        var result = new Query();

	        // The version attribute must hold a Version string of two to four numeric parts, or
	        // the Version constructor throws.
	        XElement queryElement = document.ReadElement(QueryXmlElements.Nodes.Query);
	        Version version = new Version(queryElement.ReadAttribute(QueryXmlElements.Attributes.Version).Value);
	        // Version equality compares every component, so "1.0" and "1.0.0" differ: the missing
	        // Build part of "1.0" is -1, not 0, and such a document is rejected.
	        if (QueryXmlElements.Constants.Version != version)
		        ThrowsHelper.ThrowInvalidOperationException($"Версия '{version}' не поддерживаеться.");

	        // The type attribute must be a Guid in a form the Guid(string) constructor accepts,
	        // for example 32 hex digits with or without hyphens or braces. Otherwise it throws
	        // FormatException.
	        XAttribute typeAttribute = queryElement.ReadAttribute(QueryXmlElements.Attributes.Type);
	        result.ObjectTypeId = new Guid(typeAttribute.Value);

	        // The predicate is optional. When it is absent, PredicateExpression keeps whatever the
	        // new Query starts with. When it is present, ReadExpression descends from the
	        // Predicate wrapper to its Expression child.
	        if (queryElement.TryReadElement(QueryXmlElements.Nodes.Predicate, out var rootPredicateExpression))
		        result.PredicateExpression = ReadExpression(rootPredicateExpression);

	        // Unlike the predicate, Sort is read through ReadElement rather than TryReadElement,
	        // so the reader expects it in every query. A Sort element with no Field children
	        // simply adds no sort options.
	        XElement rootSortElements = queryElement.ReadElement(QueryXmlElements.Nodes.Sort);
	        // Only direct children named Field are taken, in document order, and other children
	        // are ignored. Two entries for the same field id are both added, not merged.
	        foreach (var fieldElement in rootSortElements.Elements().Where(e => e.Name == QueryXmlElements.Nodes.Field))
	        {
		        XAttribute idAttribute = fieldElement.ReadAttribute(QueryXmlElements.Attributes.Id);
		        // Enum.Parse with ignoreCase true accepts a FieldSortOrder member name in any
		        // letter case, and also a plain numeric string.
		        XAttribute sortAttribute = fieldElement.ReadAttribute(QueryXmlElements.Attributes.Sort);

		        result.FieldsSortOptions.Add(
			        new FieldSortOptions
			        {
				        FieldId = new Guid(idAttribute.Value),
				        SortOrder = (FieldSortOrder)Enum.Parse(typeof (FieldSortOrder), sortAttribute.Value, true)
			        });
	        }

	        return result;
        }

        /// <summary>
        /// Takes a wrapper element and reads the single Expression inside it. A tree therefore
        /// alternates wrapper and Expression levels, e.g. Expression &gt; Left &gt; Expression &gt;
        /// Right &gt; Expression, with each operand slot adding one wrapper level.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private QueryExpression ReadExpression(XElement rootExpression)
        {
            XElement nodeExpression = rootExpression.ReadElement(QueryXmlElements.Nodes.Expression);
            return DoReadExpression(nodeExpression);
        }

        /// <summary>
        /// Reads one Expression element. Its type attribute selects a branch, and each branch reads
        /// exactly the operands that kind needs and builds the matching node. Operand slots are
        /// wrappers read through ReadExpression; only the items of an In list are passed here
        /// directly. Kinds without a branch end at ThrowsHelper.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private QueryExpression DoReadExpression(XElement nodeExpression)
        {
            XAttribute typeAttribute = nodeExpression.ReadAttribute(QueryXmlElements.Attributes.Type);
            // This is a case-insensitive parse of the node kind. A name not in
            // QueryExpressionTypes makes Enum.Parse throw ArgumentException before any branch
            // runs.
            var expressionType = (QueryExpressionTypes) Enum.Parse(typeof (QueryExpressionTypes), typeAttribute.Value, true);


            // Binary operators share one layout: Left and Right are both required. The whole Left
            // subtree is read before Right is looked at.
            if (expressionType == QueryExpressionTypes.ArithmeticOperatorAddition)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewArithmeticOperatorAddition(left, right);
            }

            if (expressionType == QueryExpressionTypes.ArithmeticOperatorSubtraction)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewArithmeticOperatorSubtraction(left, right);
            }

            if (expressionType == QueryExpressionTypes.ArithmeticOperatorMultiplication)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewArithmeticOperatorMultiplication(left, right);
            }

            if (expressionType == QueryExpressionTypes.ArithmeticOperatorDivision)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewArithmeticOperatorDivision(left, right);
            }

            if (expressionType == QueryExpressionTypes.ArithmeticOperatorModulo)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewArithmeticOperatorModulo(left, right);
            }


            // Bitwise And and Or use the same Left/Right layout as the arithmetic operators.
            if (expressionType == QueryExpressionTypes.BitwiseOperatorAnd)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewBitwiseOperatorAnd(left, right);
            }

            if (expressionType == QueryExpressionTypes.BitwiseOperatorOr)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewBitwiseOperatorOr(left, right);
            }

            // Exclusive-or is built as a unary node. There are no Left/Right wrappers; its single
            // operand is the Expression child nested directly inside this Expression element.
            if (expressionType == QueryExpressionTypes.BitwiseOperatorExclusiveOr)
            {
                QueryExpression value = ReadExpression(nodeExpression);
                return QueryExpressionUnary.NewBitwiseOperatorExclusiveOr(value);
            }


            // Logical And keeps the same Left/Right layout, so either side can itself be any
            // expression kind.
            if (expressionType == QueryExpressionTypes.LogicalOperatorAnd)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewLogicalOperatorAnd(left, right);
            }

            // UseNot is required and is parsed by bool.Parse, which accepts "true" or "false" in
            // any letter case. Its value is handed to the node unchanged.
            if (expressionType == QueryExpressionTypes.LogicalOperatorBetween)
            {
                var useNot = bool.Parse(nodeExpression.ReadAttribute(QueryXmlElements.Attributes.UseNot).Value);

                // Value, Min and Max are three separate required wrappers, read in that order and
                // passed to the constructor as value, useNot, min, max.
                XElement rootValueExpression = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                QueryExpression value = ReadExpression(rootValueExpression);

                XElement rootMinExpression = nodeExpression.ReadElement(QueryXmlElements.Nodes.Min);
                QueryExpression min = ReadExpression(rootMinExpression);

                XElement rootMaxExpression = nodeExpression.ReadElement(QueryXmlElements.Nodes.Max);
                QueryExpression max = ReadExpression(rootMaxExpression);

                return new QueryExpressionLogicalOperatorBetween(value, useNot, min, max);
            }

            // An In node needs UseNot, a tested value and a list of candidate expressions.
            if (expressionType == QueryExpressionTypes.LogicalOperatorIn)
            {
                var useNot = bool.Parse(nodeExpression.ReadAttribute(QueryXmlElements.Attributes.UseNot).Value);

                XElement rootValueExpression = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                QueryExpression value = ReadExpression(rootValueExpression);


                // The list starts empty, so an In with no item Expressions yields a node with an
                // empty list rather than an error.
                var values = new List<QueryExpression>();
                // Values is looked up inside the Value wrapper just read, not directly under this
                // Expression. So the list sits beside the tested value's own Expression child.
                XElement rootValuesExpression = rootValueExpression.ReadElement(QueryXmlElements.Nodes.Values);
                // Each list item is an Expression element directly under Values, with no wrapper,
                // so DoReadExpression is called instead of ReadExpression. Items keep document
                // order.
                foreach (XElement nodeExpressionItem in rootValuesExpression.Elements().Where(e=>e.Name == QueryXmlElements.Nodes.Expression))
                {
                    QueryExpression expressionItem = DoReadExpression(nodeExpressionItem);
                    values.Add(expressionItem);
                }
                return new QueryExpressionLogicalOperatorIn(value, useNot, values);
            }

            if (expressionType == QueryExpressionTypes.LogicalOperatorLike)
            {
                // Like reads UseNot the same way as Between and In: the attribute is required and
                // must be a bool.Parse literal.
                XAttribute useNotAttribute = nodeExpression.ReadAttribute(QueryXmlElements.Attributes.UseNot);
                var useNot = bool.Parse(useNotAttribute.Value);

                XElement rootValueExpression = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                QueryExpression value = ReadExpression(rootValueExpression);

                XElement rootMaskExpression = nodeExpression.ReadElement(QueryXmlElements.Nodes.Mask);
                QueryExpression mask = ReadExpression(rootMaskExpression);

                // Escape is optional. When its wrapper is missing, the node is built with a null
                // escape expression.
                QueryExpression escape = null;
                if (nodeExpression.TryReadElement(QueryXmlElements.Nodes.Escape, out var rootEscapeExpression))
	                escape = ReadExpression(rootEscapeExpression);

                return new QueryExpressionLogicalOperatorLike(value, useNot, mask, escape);
            }

            // Not has the same nested shape as exclusive-or: its operand is the Expression
            // directly inside this element.
            if (expressionType == QueryExpressionTypes.LogicalOperatorNot)
            {
                QueryExpression value = ReadExpression(nodeExpression);
                return QueryExpressionUnary.NewLogicalOperatorNot(value);
            }

            if (expressionType == QueryExpressionTypes.LogicalOperatorOr)
            {
                // Or, like And, needs both the Left and the Right wrapper.
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewLogicalOperatorOr(left, right);
            }

            // Comparison operators keep Left and Right exactly as written. For greater-than and
            // less-than, swapping them changes the meaning.
            if (expressionType == QueryExpressionTypes.ComparisonOperatorEqual)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewComparisonOperatorEqual(left, right);
            }

            if (expressionType == QueryExpressionTypes.ComparisonOperatorGreaterThan)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewComparisonOperatorGreaterThan(left, right);
            }

            if (expressionType == QueryExpressionTypes.ComparisonOperatorLessThan)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewComparisonOperatorLessThan(left, right);
            }

            if (expressionType == QueryExpressionTypes.ComparisonOperatorGreaterThanOrEqual)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewComparisonOperatorGreaterThanOrEqual(left, right);
            }

            if (expressionType == QueryExpressionTypes.ComparisonOperatorLessThanOrEqual)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewComparisonOperatorLessThanOrEqual(left, right);
            }

            if (expressionType == QueryExpressionTypes.ComparisonOperatorNotEqual)
            {
                XElement rootLeft = nodeExpression.ReadElement(QueryXmlElements.Nodes.Left);
                QueryExpression left = ReadExpression(rootLeft);
                XElement rootRight = nodeExpression.ReadElement(QueryXmlElements.Nodes.Right);
                QueryExpression right = ReadExpression(rootRight);
                return QueryExpressionBinary.NewComparisonOperatorNotEqual(left, right);
            }

            // UseNot is read first. The operand is then the Expression nested directly in this
            // element, as with the unary operators.
            if (expressionType == QueryExpressionTypes.PredicateIs)
            {
                var useNot = bool.Parse(nodeExpression.ReadAttribute(QueryXmlElements.Attributes.UseNot).Value);
                QueryExpression expression = ReadExpression(nodeExpression);
                return new QueryExpressionPredicateIs(expression, useNot);
            }


            if (expressionType == QueryExpressionTypes.FunctionCall)
            {
                // The function type is parsed only so the error message can name it; no node is
                // built for a function call. A name outside QueryFunctionTypes already fails in
                // Enum.Parse.
                XAttribute typeAttributeFunction = nodeExpression.ReadAttribute(QueryXmlElements.Attributes.FunctionType);
                var type = (QueryFunctionTypes) Enum.Parse(typeof (QueryFunctionTypes), typeAttributeFunction.Value, true);
                ThrowsHelper.ThrowInvalidOperationException($"Не известный тип '{type}' функции.");
            }


            // A field reference is a leaf: only its Guid id attribute is read, and no child
            // elements are visited.
            if (expressionType == QueryExpressionTypes.Field)
            {
                XAttribute idAttribute = nodeExpression.ReadAttribute(QueryXmlElements.Attributes.Id);
                Guid id = new Guid(idAttribute.Value);
                return new QueryExpressionField(id);
            }

            // A parameter is also a leaf. It carries its declared constant type and a Guid id but
            // no value, so no Value element is read.
            if (expressionType == QueryExpressionTypes.Parameter)
            {
                XAttribute constantTypeAttribute = nodeExpression.ReadAttribute(QueryXmlElements.Attributes.ConstantType);
                var constantType =
                    (QueryConstantTypes) Enum.Parse(typeof (QueryConstantTypes), constantTypeAttribute.Value, true);

                XAttribute idAttribute = nodeExpression.ReadAttribute(QueryXmlElements.Attributes.Id);

                var id = new Guid(idAttribute.Value);
                return new QueryExpressionParameter(id, constantType);
            }

            // Constants are leaves whose text lives in a Value element, and ConstantType chooses
            // how that text is parsed. Numbers use the invariant culture, so the decimal point is
            // always '.' whatever the current culture.
            if (expressionType == QueryExpressionTypes.Constant)
            {
                XAttribute constantTypeAttribute = nodeExpression.ReadAttribute(QueryXmlElements.Attributes.ConstantType);
                var constantType =
                    (QueryConstantTypes) Enum.Parse(typeof (QueryConstantTypes), constantTypeAttribute.Value, true);
                if (constantType == QueryConstantTypes.Int64)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    // long.Parse with the integer style allows a leading sign and surrounding
                    // white space, but no decimal point. Text outside the long range throws
                    // OverflowException.
                    return BaseQueryExpressionConstant.NewInt64(long.Parse(nodeValue.Value, CultureInfo.InvariantCulture));
                }
                if (constantType == QueryConstantTypes.Boolean)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    return BaseQueryExpressionConstant.NewBoolean(bool.Parse(nodeValue.Value));
                }
                if (constantType == QueryConstantTypes.Decimal)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    // For example, "1234.5" becomes 1234.5m.
                    return BaseQueryExpressionConstant.NewDecimal(decimal.Parse(nodeValue.Value, CultureInfo.InvariantCulture));
                }
                if (constantType == QueryConstantTypes.Int32)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    return BaseQueryExpressionConstant.NewInt32(int.Parse(nodeValue.Value, CultureInfo.InvariantCulture));
                }
                if (constantType == QueryConstantTypes.Int16)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    // Out-of-range text throws OverflowException instead of wrapping; for example,
                    // "40000" fails for Int16.
                    return BaseQueryExpressionConstant.NewInt16(short.Parse(nodeValue.Value, CultureInfo.InvariantCulture));
                }
                if (constantType == QueryConstantTypes.Byte)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    // A byte accepts 0 through 255, so "300" or "-1" throws OverflowException.
                    return BaseQueryExpressionConstant.NewByte(byte.Parse(nodeValue.Value, CultureInfo.InvariantCulture));
                }
                if (constantType == QueryConstantTypes.Binary)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    // Binary text is Base64; for example, "AQI=" becomes the two bytes 1 and 2.
                    // Invalid Base64 throws FormatException.
                    return BaseQueryExpressionConstant.NewBinary(Convert.FromBase64String(nodeValue.Value));
                }
                if (constantType == QueryConstantTypes.Datetime)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    // A Datetime is not a formatted date but the 64-bit value that
                    // DateTime.FromBinary expects. That value packs the tick count with the Kind
                    // in its top two bits, so the Kind is restored too.
                    return BaseQueryExpressionConstant.NewDatetime(
                        DateTime.FromBinary(long.Parse(nodeValue.Value, CultureInfo.InvariantCulture)));
                }
                if (constantType == QueryConstantTypes.Guid)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    return BaseQueryExpressionConstant.NewGuid(Guid.Parse(nodeValue.Value));
                }
                if (constantType == QueryConstantTypes.DatetimeOffset)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    // The date part uses the same 64-bit encoding as a plain Datetime constant.
                    DateTime dateTime = DateTime.FromBinary(long.Parse(nodeValue.Value, CultureInfo.InvariantCulture));

                    // The offset lives in an Offset attribute on the Value element itself, as a
                    // TimeSpan tick count. One tick is 100 ns, so +03:00 is written as
                    // 108000000000.
                    XAttribute attributeOffset = nodeValue.ReadAttribute(QueryXmlElements.Attributes.Offset);
                    var timeSpan = new TimeSpan(long.Parse(attributeOffset.Value, CultureInfo.InvariantCulture));
                    // DateTimeOffset throws ArgumentException if the offset isn't a whole number
                    // of minutes or lies beyond ±14 hours. It also throws if the offset disagrees
                    // with the DateTime's Kind, for instance a Utc Kind with a non-zero offset.
                    return BaseQueryExpressionConstant.NewDatetimeOffset(new DateTimeOffset(dateTime, timeSpan));
                }
                if (constantType == QueryConstantTypes.Char)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    // A char is stored as its numeric UTF-16 code unit; for example, "65" gives
                    // 'A'. int.Parse reads the number and the cast keeps its low 16 bits.
                    return BaseQueryExpressionConstant.NewChar((char) int.Parse(nodeValue.Value, CultureInfo.InvariantCulture));
                }
                if (constantType == QueryConstantTypes.String)
                {
                    XElement nodeValue = nodeExpression.ReadElement(QueryXmlElements.Nodes.Value);
                    // String text is taken from XElement.Value, which joins all descendant text
                    // with XML entities already decoded and applies no trimming.
                    return BaseQueryExpressionConstant.NewString(nodeValue.Value);
                }
                // Reached only for a ConstantType that parses but has no branch above.
                ThrowsHelper.ThrowInvalidOperationException($"Не известный тип '{constantType}' константы.");
            }


            if (expressionType == QueryExpressionTypes.BuiltInFunctionCall)
            {
                // Built-in calls name their function in the FunctionType attribute, parsed
                // case-insensitively against QueryBuiltInFunctionTypes.
                XAttribute typeAttributeFunction = nodeExpression.ReadAttribute(QueryXmlElements.Attributes.FunctionType);
                var type =
                    (QueryBuiltInFunctionTypes) Enum.Parse(typeof (QueryBuiltInFunctionTypes), typeAttributeFunction.Value,
                        true);
                if (type == QueryBuiltInFunctionTypes.Dateadd)
                {
                    // The Datepart attribute here holds an AddDatepartOptions name.
                    XAttribute attribute = nodeExpression.ReadAttribute(QueryXmlElements.Attributes.Datepart);
                    var part = (AddDatepartOptions) Enum.Parse(typeof (AddDatepartOptions), attribute.Value, true);

                    // Date is read before Number, but the constructor takes the number before the
                    // date, so both orders must be kept as they are.
                    XElement argumentDateElement = nodeExpression.ReadElement(QueryXmlElements.Nodes.Date);
                    QueryExpression argumentDate = ReadExpression(argumentDateElement);

                    XElement argumentNumberElement = nodeExpression.ReadElement(QueryXmlElements.Nodes.Number);
                    QueryExpression argumentNumber = ReadExpression(argumentNumberElement);

                    return new QueryExpressionBuiltInFunctionCallDateadd(part, argumentNumber, argumentDate);
                }
                if (type == QueryBuiltInFunctionTypes.Getdate)
                {
                    // Getdate has no arguments, so nothing past the function type is read.
                    return new QueryExpressionBuiltInFunctionCallGetdate();
                }
                if (type == QueryBuiltInFunctionTypes.Datepart)
                {
                    // Datepart parses its attribute into GetDatepartOptions, a different enum from
                    // the one Dateadd uses.
                    XAttribute attribute = nodeExpression.ReadAttribute(QueryXmlElements.Attributes.Datepart);
                    var part = (GetDatepartOptions) Enum.Parse(typeof (GetDatepartOptions), attribute.Value, true);

                    // The single argument is the Expression nested directly in this element, with
                    // no Date or Number wrapper.
                    QueryExpression argument = ReadExpression(nodeExpression);

                    return new QueryExpressionBuiltInFunctionCallDatepart(part, argument);
                }
                // Only a built-in function type that parses but has no branch above reaches this
                // call.
                ThrowsHelper.ThrowInvalidOperationException($"Не известный тип '{type}' встроенной функции.");
            }

            // Every supported kind returns from its own branch, so only a parsed expression type
            // without one gets here.
            ThrowsHelper.ThrowInvalidOperationException($"Не известный тип '{expressionType}' выражения.");
	        return null;
        }
    }
}
