/*
 * Turns a Query object into an XML string. The public Write builds an XDocument whose root element
 * holds the format version and the object type id. It then adds an optional predicate subtree and
 * a sort element listing field ids with their sort order, and saves everything into a
 * StringBuilder. The private Write overload walks the expression tree recursively. Each node
 * becomes an element tagged with its expression type, with operands nested either inside named
 * wrapper elements or directly inside the node. All element and attribute names come from the
 * QueryXmlElements constants, so any reader of this format must use the same names.
 */
using System;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Linq;
using SydeVia.Wattle3.Primitives;
using Constants = SydeVia.Wattle3.Common.Queries.QueryXmlElements.Constants;
using Attributes = SydeVia.Wattle3.Common.Queries.QueryXmlElements.Attributes;
using Nodes = SydeVia.Wattle3.Common.Queries.QueryXmlElements.Nodes;
namespace SydeVia.Wattle3.Common.Queries
{
	/// <summary>
	/// Класс для записи запроса в XML.
	/// </summary>
	public class QueryXmlWriter
	{
		/// <summary>
		/// Записать запрос в XML.
		/// </summary>
		/// <param name="query">Запрос.</param>
		/// <returns>XML.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public string Write(Query query)
		{
			// A null query is rejected through ThrowsHelper with the parameter name before any XML
			// is built.
			if (query == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(query));
			}

			XDocument document = new XDocument(
				new XDeclaration("1.0", "utf-8", standalone: "yes"));
			XElement fileElement = new XElement(Nodes.Query);
			document.Add(fileElement);
			// The root carries the format version from Constants, so the output records which
			// layout it was written with; the value is written with default ToString formatting.
			fileElement.Add(new XAttribute(Attributes.Version, Constants.Version.ToString()));
			fileElement.Add(new XAttribute(Attributes.Type, query.ObjectTypeId.ToString()));

			// The predicate element is left out entirely when the query has no predicate
			// expression, so a missing predicate element stands for a query without a filter.
			if (query.PredicateExpression != null)
			{
				XElement nodePredicate = new XElement(Nodes.Predicate);
				fileElement.Add(nodePredicate);
				nodePredicate.Add(this.Write(query.PredicateExpression));
			}

			// Unlike the predicate, the sort element is always created and appended, so an empty
			// FieldsSortOptions collection yields an empty sort element rather than none.
			XElement nodeSort = new XElement(Nodes.Sort);
			// Fields are written in the order the collection enumerates them. Each one becomes a
			// field element holding only the field id and the sort order as attributes.
			foreach (FieldSortOptions fieldSortOptions in query.FieldsSortOptions)
			{
				XElement nodeField = new XElement(Nodes.Field);
				nodeSort.Add(nodeField);
				nodeField.Add(new XAttribute(Attributes.Id, fieldSortOptions.FieldId.ToString()));
				nodeField.Add(new XAttribute(Attributes.Sort, fieldSortOptions.SortOrder.ToString()));
			}
			// The sort element is appended after the optional predicate, so the root's children
			// always come in the order predicate, then sort.
			fileElement.Add(nodeSort);
			// When the document is saved to a StringWriter, the encoding written into the
			// declaration comes from the writer, which for StringWriter is UTF-16, not the utf-8
			// given when the declaration was created.
			StringBuilder stringBuilder = new StringBuilder();
			TextWriter textWriter = new StringWriter(stringBuilder);
			// SaveOptions.None lets Save indent the output, so the returned string contains line
			// breaks and indentation between elements.
			document.Save(textWriter, SaveOptions.None);
			return stringBuilder.ToString();
		}

		/// <summary>
		/// Builds one element for an expression and recurses into its operands, so the depth of the
		/// XML follows the depth of the expression tree. Example: a field equal to the Int32
		/// constant 1 becomes an expression element typed ComparisonOperatorEqual. Its Left wrapper
		/// holds a Field expression element with an Id attribute. Its Right wrapper holds a
		/// Constant expression element with ConstantType Int32 and a value child containing "1".
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private XElement Write(QueryExpression expression)
		{
			// Every expression element starts with a Type attribute holding the expression type
			// name, and the rest of the element's shape depends on that type. Operands are not
			// null-checked here: a null operand fails with NullReferenceException when the
			// recursive call reads its ExpressionType. The only exception is the Like escape,
			// which is checked before use.
			XElement element = new XElement(Nodes.Expression);
			element.Add(new XAttribute(Attributes.Type, expression.ExpressionType.ToString()));

			// Binary operators all share one shape: the node is cast to QueryExpressionBinary,
			// then the left operand goes into a Left wrapper and the right operand into a Right
			// wrapper, in that order. If the object is not of the expected class, the cast throws
			// InvalidCastException.
			if (expression.ExpressionType == QueryExpressionTypes.ArithmeticOperatorAddition)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.ArithmeticOperatorSubtraction)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.ArithmeticOperatorMultiplication)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.ArithmeticOperatorDivision)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.ArithmeticOperatorModulo)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.BitwiseOperatorAnd)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.BitwiseOperatorOr)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.BitwiseOperatorExclusiveOr)
			{
				QueryExpressionUnary expressionUnary = (QueryExpressionUnary)expression;
				element.Add(this.Write(expressionUnary.Expression));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.LogicalOperatorAnd)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.LogicalOperatorBetween)
			{
				// Between writes its UseNot flag as an attribute, then the tested value, the lower
				// bound and the upper bound inside Value, Min and Max wrappers, in that order.
				QueryExpressionLogicalOperatorBetween expressionBetween = (QueryExpressionLogicalOperatorBetween)expression;
				element.Add(new XAttribute(Attributes.UseNot, expressionBetween.UseNot.ToString()));
				XElement nodeValue = new XElement(Nodes.Value);
				element.Add(nodeValue);
				nodeValue.Add(this.Write(expressionBetween.ExpressionValue));
				XElement nodeMin = new XElement(Nodes.Min);
				element.Add(nodeMin);
				nodeMin.Add(this.Write(expressionBetween.ExpressionMin));
				XElement nodeMax = new XElement(Nodes.Max);
				element.Add(nodeMax);
				nodeMax.Add(this.Write(expressionBetween.ExpressionMax));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.LogicalOperatorIn)
			{
				// In writes UseNot as an attribute and the tested expression inside a Value
				// wrapper, followed by a Values element for the candidate list.
				QueryExpressionLogicalOperatorIn expressionIn = (QueryExpressionLogicalOperatorIn)expression;
				element.Add(new XAttribute(Attributes.UseNot, expressionIn.UseNot.ToString()));
				XElement nodeValue = new XElement(Nodes.Value);
				element.Add(nodeValue);
				nodeValue.Add(this.Write(expressionIn.Expression));
				XElement nodeValues = new XElement(Nodes.Values);
				nodeValue.Add(nodeValues);

				// Each candidate becomes its own expression element, in enumeration order. An
				// empty candidate list leaves the Values element with no children.
				foreach (QueryExpression item in expressionIn.ExpressionValues)
				{
					nodeValues.Add(this.Write(item));
				}
			}
			else if (expression.ExpressionType == QueryExpressionTypes.LogicalOperatorLike)
			{
				// Like always writes the text operand in a Value wrapper and the mask in a Mask
				// wrapper, along with its UseNot flag.
				QueryExpressionLogicalOperatorLike expressionLike = (QueryExpressionLogicalOperatorLike)expression;
				element.Add(new XAttribute(Attributes.UseNot, expressionLike.UseNot.ToString()));
				XElement nodeValue = new XElement(Nodes.Value);
				element.Add(nodeValue);
				nodeValue.Add(this.Write(expressionLike.ExpressionText));
				XElement nodeMask = new XElement(Nodes.Mask);
				element.Add(nodeMask);
				nodeMask.Add(this.Write(expressionLike.ExpressionMask));

				// The escape expression is optional. When it is null, no Escape element is
				// written, so a missing Escape element stands for a Like without an escape
				// expression.
				if (expressionLike.ExpressionEscape != null)
				{
					XElement nodeEscape = new XElement(Nodes.Escape);
					element.Add(nodeEscape);
					nodeEscape.Add(this.Write(expressionLike.ExpressionEscape));
				}
			}
			else if (expression.ExpressionType == QueryExpressionTypes.LogicalOperatorNot)
			{
				// Not has a single operand, which is nested directly inside the expression element
				// without any wrapper.
				QueryExpressionUnary expressionUnary = (QueryExpressionUnary)expression;
				element.Add(this.Write(expressionUnary.Expression));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.LogicalOperatorOr)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.ComparisonOperatorEqual)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.ComparisonOperatorGreaterThan)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.ComparisonOperatorLessThan)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.ComparisonOperatorGreaterThanOrEqual)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.ComparisonOperatorLessThanOrEqual)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.ComparisonOperatorNotEqual)
			{
				QueryExpressionBinary expressionBinary = (QueryExpressionBinary)expression;
				XElement nodeLeft = new XElement(Nodes.Left);
				element.Add(nodeLeft);
				nodeLeft.Add(this.Write(expressionBinary.ExpressionLeft));
				XElement nodeRight = new XElement(Nodes.Right);
				element.Add(nodeRight);
				nodeRight.Add(this.Write(expressionBinary.ExpressionRight));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.PredicateIs)
			{
				// Is writes its UseNot flag and nests its single operand directly, the same way as
				// Not.
				QueryExpressionPredicateIs expressionIs = (QueryExpressionPredicateIs)expression;
				element.Add(new XAttribute(Attributes.UseNot, expressionIs.UseNot.ToString()));
				element.Add(this.Write(expressionIs.Expression));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.FunctionCall)
			{
				QueryExpressionFunctionCall expressionFunctionCall = (QueryExpressionFunctionCall)expression;
				element.Add(new XAttribute(Attributes.FunctionType, expressionFunctionCall.FunctionType.ToString()));
				ThrowsHelper.ThrowInvalidOperationException(string.Format("Не известный тип '{0}' функции.", expressionFunctionCall.FunctionType));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.Field)
			{
				// A field reference is a leaf: it holds only the Id attribute and has no child
				// elements.
				QueryExpressionField expressionField = (QueryExpressionField)expression;
				element.Add(new XAttribute(Attributes.Id, expressionField.FieldId.ToString()));
			}
			else if (expression.ExpressionType == QueryExpressionTypes.Constant)
			{
				// A constant records its ConstantType as an attribute and puts its value as text
				// in a value child. The text format depends on the constant type, so a reader must
				// look at ConstantType before parsing the text.
				BaseQueryExpressionConstant expressionConstant = (BaseQueryExpressionConstant)expression;
				element.Add(new XAttribute(Attributes.ConstantType, expressionConstant.ConstantType.ToString()));

				if (expressionConstant.ConstantType == QueryConstantTypes.Int64)
				{
					QueryExpressionConstant<long> expressionValueLong = (QueryExpressionConstant<long>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					// Invariant culture keeps the text independent of the current culture: -5 is
					// written as "-5", whatever the thread's number settings are.
					nodeValue.Value = expressionValueLong.Value.ToString(CultureInfo.InvariantCulture);
				}
				else if (expressionConstant.ConstantType == QueryConstantTypes.Boolean)
				{
					QueryExpressionConstant<bool> expressionValueBoolean = (QueryExpressionConstant<bool>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					// Boolean.ToString gives "True" or "False", so the text does not depend on
					// culture here either.
					nodeValue.Value = expressionValueBoolean.Value.ToString();
				}
				else if (expressionConstant.ConstantType == QueryConstantTypes.Decimal)
				{
					QueryExpressionConstant<decimal> expressionValueDecimal = (QueryExpressionConstant<decimal>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					// With invariant culture, a decimal such as 1234.5 is written as "1234.5",
					// with a dot and no group separators.
					nodeValue.Value = expressionValueDecimal.Value.ToString(CultureInfo.InvariantCulture);
				}
				else if (expressionConstant.ConstantType == QueryConstantTypes.Int32)
				{
					QueryExpressionConstant<int> expressionValueInt32 = (QueryExpressionConstant<int>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					nodeValue.Value = expressionValueInt32.Value.ToString(CultureInfo.InvariantCulture);
				}
				else if (expressionConstant.ConstantType == QueryConstantTypes.Int16)
				{
					QueryExpressionConstant<short> expressionValueInt16 = (QueryExpressionConstant<short>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					nodeValue.Value = expressionValueInt16.Value.ToString(CultureInfo.InvariantCulture);
				}
				else if (expressionConstant.ConstantType == QueryConstantTypes.Byte)
				{
					QueryExpressionConstant<byte> expressionValueByte = (QueryExpressionConstant<byte>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					nodeValue.Value = expressionValueByte.Value.ToString(CultureInfo.InvariantCulture);
				}
				else if (expressionConstant.ConstantType == QueryConstantTypes.Binary)
				{
					QueryExpressionConstant<byte[]> expressionValueBinary = (QueryExpressionConstant<byte[]>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					// Bytes are stored as Base64 text: the array {1, 2, 3} becomes "AQID". A null
					// array makes Convert.ToBase64String throw ArgumentNullException.
					nodeValue.Value = Convert.ToBase64String(expressionValueBinary.Value);
				}
				else if (expressionConstant.ConstantType == QueryConstantTypes.Datetime)
				{
					QueryExpressionConstant<DateTime> expressionValueDatetime = (QueryExpressionConstant<DateTime>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					// ToBinary packs the ticks and the DateTime Kind into one long, so
					// DateTime.FromBinary can restore both. For Local values, the packed form is
					// based on the UTC time.
					nodeValue.Value = expressionValueDatetime.Value.ToBinary().ToString(CultureInfo.InvariantCulture);
				}
				else if (expressionConstant.ConstantType == QueryConstantTypes.Guid)
				{
					QueryExpressionConstant<Guid> expressionValueGuid = (QueryExpressionConstant<Guid>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					nodeValue.Value = expressionValueGuid.Value.ToString();
				}
				else if (expressionConstant.ConstantType == QueryConstantTypes.DatetimeOffset)
				{
					QueryExpressionConstant<DateTimeOffset> expressionValueDatetimeOffset = (QueryExpressionConstant<DateTimeOffset>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					// The offset is split in two. The clock time, whose Kind is Unspecified, is
					// packed with ToBinary as the text, and the offset goes into an Offset
					// attribute as ticks. For example, an offset of +03:00 is written as
					// 108000000000.
					nodeValue.Value = expressionValueDatetimeOffset.Value.DateTime.ToBinary().ToString(CultureInfo.InvariantCulture);
					nodeValue.Add(new XAttribute(Attributes.Offset, expressionValueDatetimeOffset.Value.Offset.Ticks.ToString(CultureInfo.InvariantCulture)));
				}
				else if (expressionConstant.ConstantType == QueryConstantTypes.Char)
				{
					QueryExpressionConstant<char> expressionValueChar = (QueryExpressionConstant<char>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					// A char is written as its numeric code, so 'A' becomes "65". This also covers
					// characters such as '\0', which XML text cannot hold.
					nodeValue.Value = ((int)expressionValueChar.Value).ToString(CultureInfo.InvariantCulture);
				}
				else if (expressionConstant.ConstantType == QueryConstantTypes.String)
				{
					QueryExpressionConstant<string> expressionValueString = (QueryExpressionConstant<string>)expressionConstant;
					XElement nodeValue = new XElement(Nodes.Value);
					element.Add(nodeValue);
					// String text is escaped by XElement when saved, so markup characters in the
					// value are safe to include. Assigning null to XElement.Value throws
					// ArgumentNullException.
					nodeValue.Value = expressionValueString.Value;
				}
				else
				{
					// Any constant type without a branch above stops the whole serialization with
					// an InvalidOperationException that includes the type name.
					ThrowsHelper.ThrowInvalidOperationException(string.Format("Не известный тип '{0}' константы.", expressionConstant.ConstantType));
				}
			}
			else if (expression.ExpressionType == QueryExpressionTypes.BuiltInFunctionCall)
			{
				QueryExpressionBuiltInFunctionCall expressionBuiltInFunctionCall = (QueryExpressionBuiltInFunctionCall)expression;
				// A built-in function call records its function type. The function type then
				// decides which arguments follow.
				element.Add(new XAttribute(Attributes.FunctionType, expressionBuiltInFunctionCall.FunctionType.ToString()));

				if (expressionBuiltInFunctionCall.FunctionType == QueryBuiltInFunctionTypes.Dateadd)
				{
					QueryExpressionBuiltInFunctionCallDateadd expressionDateadd = (QueryExpressionBuiltInFunctionCallDateadd)expressionBuiltInFunctionCall;
					// Dateadd adds its Datepart as an attribute, then writes the date operand
					// inside a Date wrapper and the amount inside a Number wrapper, in that order.
					element.Add(new XAttribute(Attributes.Datepart, expressionDateadd.Datepart.ToString()));

					XElement nodeDate = new XElement(Nodes.Date);
					element.Add(nodeDate);
					nodeDate.Add(this.Write(expressionDateadd.ExpressionDate));

					XElement nodeNumber = new XElement(Nodes.Number);
					element.Add(nodeNumber);
					nodeNumber.Add(this.Write(expressionDateadd.ExpressionNumber));
				}
				else if (expressionBuiltInFunctionCall.FunctionType == QueryBuiltInFunctionTypes.Getdate)
				{
					// У GETDATE нет аргументов.
				}
				else if (expressionBuiltInFunctionCall.FunctionType == QueryBuiltInFunctionTypes.Datepart)
				{
					// Datepart stores its Datepart as an attribute and nests its single operand
					// directly, with no wrapper.
					QueryExpressionBuiltInFunctionCallDatepart expressionDatepart = (QueryExpressionBuiltInFunctionCallDatepart)expressionBuiltInFunctionCall;
					element.Add(new XAttribute(Attributes.Datepart, expressionDatepart.Datepart.ToString()));
					element.Add(this.Write(expressionDatepart.Expression));
				}
				else
				{
					// Any built-in function type without a branch above throws, so the output
					// never contains a function element with arguments missing.
					ThrowsHelper.ThrowInvalidOperationException(string.Format("Не известный тип '{0}' встроенной функции.", expressionBuiltInFunctionCall.FunctionType));
				}
			}
			else if (expression.ExpressionType == QueryExpressionTypes.Parameter)
			{
				// For a parameter, only its declared ConstantType and its Id are written; no value
				// appears in the XML.
				QueryExpressionParameter expressionParameter = (QueryExpressionParameter)expression;
				element.Add(new XAttribute(Attributes.ConstantType, expressionParameter.ConstantType.ToString()));
				element.Add(new XAttribute(Attributes.Id, expressionParameter.Id.ToString()));
			}
			else
			{
				// An expression type without a branch above throws InvalidOperationException with
				// its name. Any new expression type must get a branch here, or serialization will
				// fail.
				ThrowsHelper.ThrowInvalidOperationException(string.Format("Не известный тип '{0}' выражения.", expression.ExpressionType));
			}

			// The element is returned detached, and the caller attaches it to its own wrapper or
			// parent element.
			return element;
		}
	}
}
