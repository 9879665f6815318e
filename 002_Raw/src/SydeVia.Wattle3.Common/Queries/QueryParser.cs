/*
 * Turns a query string into a Query object made of a field filter and a sort order, using the
 * fields of one object schema and a set of named parameters. Parse lexes the whole string into a
 * token list first. It then walks that list with a shared index through a recursive-descent chain:
 * ParsePredicateExpression, then ParseExpression, then ParseExpressionOperator, then
 * ParseExpressionTerminal. The same list and index are then used by ParseFieldsSortOptions.
 * GetToken and PeekToken are the only readers of the list. The token list and index are per-call
 * state, so one instance parses one string at a time.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Common.Queries.Schema;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
	/// <summary>
	/// Парсер запросов.
	/// </summary>
	public class QueryParser
	{
		/// <summary>
		/// Словарь параметров запроса.
		/// </summary>
		private readonly IDictionary<string, QueryExpressionParameter> m_parameters;

		/// <summary>
		/// Идентификатор схемы объектов.
		/// </summary>
		private readonly Guid m_objectTypeId;

		/// <summary>
		/// Полный список полей, по которым определяется запрос.
		/// </summary>
		private readonly Dictionary<string, SchemaObjectFieldQuey> m_fields;

		/// <summary>
		/// Список лексем, получаемых в результате лексического анализа строкового текста.
		/// Используется для парсинга.
		/// </summary>
		private List<QueryLexer.TokenInfo> m_tokens;

		/// <summary>
		/// Текущий индекс лексемы списка <see cref="m_tokens"/>.
		/// Используется для парсинга.
		/// </summary>
		private int m_tokenIndex;

		/// <summary>
		/// Конструктор. Создаёт парсер запросов.
		/// </summary>
		/// <param name="schema">Схема запроса.</param>
		/// <param name="parameters">Словарь параметров запроса.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryParser(SchemaObjectQuey schema, IDictionary<string, QueryExpressionParameter> parameters = null)
		{
			// Checked before any field is set, so a parser is never built without a schema id and
			// field map.
			if (schema == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(schema));
				return;
			}
			// The caller's dictionary is kept by reference, so entries the caller adds later are
			// seen by later Parse calls. With the default empty dictionary, any parameter
			// reference in the text fails in ParseExpressionTerminal.
			m_parameters = parameters ?? new Dictionary<string, QueryExpressionParameter>();
			m_objectTypeId = schema.Id;
			// Keys use the default string comparer, so field names in the query must match schema
			// names exactly, including case.
			m_fields = new Dictionary<string, SchemaObjectFieldQuey>();
			foreach (SchemaObjectFieldQuey item in schema.Fields)
			{
				// A duplicate name is rejected so that each name in the query resolves to exactly
				// one schema field id.
				if (m_fields.ContainsKey(item.Name))
				{
					ThrowsHelper.ThrowInvalidOperationException("Поле с именем '" + item.Name + "' уже существуе.");
				}
				m_fields.Add(item.Name, item);
			}
		}

		/// <summary>
		/// Выполняет парсинг запроса из строки.
		/// </summary>
		/// <param name="text">Строка, содержащая запрос.</param>
		/// <returns>Запрос.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public Query Parse(string text)
		{
			// A null string is rejected before lexing; an empty string still goes to the lexer.
			if (text == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(text));
			}
			try
			{
				QueryLexer queryLexer = new QueryLexer(text);
				// Both the token list and the index are reset on every call, so a parser instance
				// can be reused for several strings one after another.
				m_tokens = new List<QueryLexer.TokenInfo>();
				m_tokenIndex = 0;
				QueryLexer.TokenInfo token;
				// The whole string is lexed up front, and the end token is stored too. The list
				// therefore always ends with an IsEnd token, which GetToken and PeekToken rely on
				// to stay in range.
				do
				{
					token = queryLexer.GetToken();
					m_tokens.Add(token);
				} while (!token.IsEnd);
				// A query either starts with ORDER and has no predicate, as in "ORDER a ASC", or
				// must start with WHERE, as in "WHERE a = 1 ORDER a DESC".
				if (PeekToken().Token == QueryLexer.Tokens.KeywordOrder)
				{
					return new Query { ObjectTypeId = m_objectTypeId, PredicateExpression = null, FieldsSortOptions = ParseFieldsSortOptions() };
				}
				// Object initializers run in source order, so the predicate consumes its tokens
				// before the sort options read what is left of the same stream. Reversing the two
				// would make the sort parser see WHERE.
				return new Query { ObjectTypeId = m_objectTypeId, PredicateExpression = ParsePredicateExpression(), FieldsSortOptions = ParseFieldsSortOptions() };
			}
			finally
			{
				// The token list is dropped even when parsing throws. The index is left as it is,
				// but the next Parse call resets it.
				m_tokens = null;
			}
		}

		/// <summary>
		/// Получает из списка лексем <see cref="m_tokens"/> текущий элемент лексемы и перемещается 
		/// на следующий элемент списка <see cref="m_tokens"/>.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private QueryLexer.TokenInfo GetToken()
		{
			// At the end token the index is not advanced, so any number of extra reads past the
			// end keep returning the end token instead of running off the list.
			if (m_tokens[m_tokenIndex].IsEnd)
			{
				return m_tokens[m_tokenIndex];
			}
			QueryLexer.TokenInfo result = m_tokens[m_tokenIndex];
			m_tokenIndex++;
			return result;
		}

		/// <summary>
		/// Получает из списка лексем <see cref="m_tokens"/> текущий элемент лексемы.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private QueryLexer.TokenInfo PeekToken()
		{
			// Both branches return the current token without moving the index, so callers can look
			// ahead and leave the token for the next GetToken.
			if (m_tokens[m_tokenIndex].IsEnd)
			{
				return m_tokens[m_tokenIndex];
			}
			return m_tokens[m_tokenIndex];
		}

		/// <summary>
		/// Проверяет, что лексема <paramref name="tokenInfo"/> является лексемой <paramref name="token"/>. 
		/// Если не является, выбрасывает исключение с сообщением.
		/// </summary>
		/// <param name="tokenInfo">Лексема-кандидат на совпадение проверяемой лексемы.</param>
		/// <param name="token">Лексема, с которой проверяем на совпадение.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void ValidateExpectedToken(QueryLexer.TokenInfo tokenInfo, QueryLexer.Tokens token)
		{
			// Line and column values are shown plus one, turning the token's zero-based positions
			// into one-based ones in the message.
			if (tokenInfo.Token != token)
			{
				ThrowsHelper.ThrowInvalidOperationException($"Строка '{tokenInfo.Line + 1}', Колонка (начало) '{tokenInfo.StartIndex + 1}', Колонка (конец) '{tokenInfo.EndIndex + 1}': Неожиданный элемент '{tokenInfo.Text}' ({tokenInfo.Token}). Ожидается '{token}'.");
			}
		}

		/// <summary>
		/// Парсит выражение параметров сортировки полей запроса.
		/// </summary>
		/// <returns>Коллекция параметров сортировки полей запроса.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private IList<FieldSortOptions> ParseFieldsSortOptions()
		{
			List<FieldSortOptions> result = new List<FieldSortOptions>();
			// If the predicate used up everything, the first read is the end token, and the result
			// is an empty list. For example, "WHERE a = 1" yields no sort entries.
			QueryLexer.TokenInfo token = GetToken();
			if (token.Token == QueryLexer.Tokens.End)
			{
				return result;
			}
			// After ORDER, the next token must already be a field identifier. Each entry then
			// needs an explicit ASC or DESC, because there is no default order.
			ValidateExpectedToken(token, QueryLexer.Tokens.KeywordOrder);
			while (true)
			{
				token = GetToken();
				ValidateExpectedToken(token, QueryLexer.Tokens.Identifier);
				string identifier = (string)token.Value;
				// The sort entry stores the schema field's id, not the name written in the text.
				if (!m_fields.TryGetValue(identifier, out SchemaObjectFieldQuey fieldSchema))
				{
					ThrowsHelper.ThrowInvalidOperationException($"Строка '{token.Line + 1}', Колонка (начало) '{token.StartIndex + 1}', Колонка (конец) '{token.EndIndex + 1}': Не найдено поле с именем '{identifier}'.");
				}
				token = GetToken();
				FieldSortOrder fieldSortOrder;
				if (token.Token == QueryLexer.Tokens.KeywordDesc)
				{
					fieldSortOrder = FieldSortOrder.Descending;
				}
				else if (token.Token == QueryLexer.Tokens.KeywordAsc)
				{
					fieldSortOrder = FieldSortOrder.Ascending;
				}
				else
				{
					ThrowsHelper.ThrowInvalidOperationException($"Строка '{token.Line + 1}', Колонка (начало) '{token.StartIndex + 1}', Колонка (конец) '{token.EndIndex + 1}': Неожиданный элемент '{token.Text}' ({token.Token}).");
					return null;
				}
				result.Add(new FieldSortOptions { FieldId = fieldSchema.Id, SortOrder = fieldSortOrder });
				// After each entry, the end token finishes the list and a comma starts the next
				// entry. "ORDER a ASC, b DESC" yields [a Ascending, b Descending]. A trailing
				// comma fails, because the next read returns the end token where an identifier is
				// required.
				token = GetToken();
				if (token.Token == QueryLexer.Tokens.End)
				{
					break;
				}
				if (token.Token != QueryLexer.Tokens.Comma)
				{
					ThrowsHelper.ThrowInvalidOperationException($"Строка '{token.Line + 1}', Колонка (начало) '{token.StartIndex + 1}', Колонка (конец) '{token.EndIndex + 1}': Неожиданный элемент '{token.Text}' ({token.Token}).");
				}
			}
			return result;
		}

		/// <summary>
		/// Парсит выражение предиката запроса.
		/// </summary>
		/// <returns>Выражение предиката запроса.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private QueryExpression ParsePredicateExpression()
		{
			QueryLexer.TokenInfo token = GetToken();
			// A predicate is only reached when the first token is not ORDER, so it must begin with
			// WHERE.
			ValidateExpectedToken(token, QueryLexer.Tokens.KeywordWhere);
			return ParseExpression();
		}

		/// <summary>
		/// Парсит выражение предиката запроса.
		/// </summary>
		/// <returns>Выражение предиката запроса.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private QueryExpression ParseExpression()
		{
			QueryExpression expression = ParseExpressionOperator();
			// The token after the expression is only peeked, so ORDER stays in the stream for
			// ParseFieldsSortOptions. Any other leftover token, such as a stray ")", is reported
			// as unexpected.
			QueryLexer.TokenInfo token = PeekToken();
			if (token.Token == QueryLexer.Tokens.End)
			{
				return expression;
			}
			if (token.Token != QueryLexer.Tokens.KeywordOrder)
			{
				ThrowsHelper.ThrowInvalidOperationException($"Строка '{token.Line + 1}', Колонка (начало) '{token.StartIndex + 1}', Колонка (конец) '{token.EndIndex + 1}': Неожиданный элемент '{token.Text}' ({token.Token}).");
			}
			return expression;
		}

		/// <summary>
		/// Парсит выражение оператора предиката запроса.
		/// </summary>
		/// <param name="left">Уже прочитанный левый операнд (предикат IS, BETWEEN, IN, LIKE), после которого цепочка операторов продолжается.</param>
		/// <returns>Выражение оператора предиката запроса.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private QueryExpression ParseExpressionOperator(QueryExpression left = null)
		{
			// On a fresh call the left operand is a terminal. When called with a finished IS, IN,
			// BETWEEN or LIKE node, that node is the left operand instead.
			left = left ?? ParseExpressionTerminal();
			QueryLexer.TokenInfo token = PeekToken();
			// Every binary operator is handled the same way: consume it, then parse the entire
			// rest of the chain as the right operand. There is no precedence, and chains nest to
			// the right. "a = 1 AND b = 2" becomes Equal(a, And(1, Equal(b, 2))), so brackets are
			// the way to group.
			if (token.Token == QueryLexer.Tokens.ArithmeticOperatorMultiplication)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewArithmeticOperatorMultiplication(left, right);
			}
			if (token.Token == QueryLexer.Tokens.ArithmeticOperatorDivision)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewArithmeticOperatorDivision(left, right);
			}
			if (token.Token == QueryLexer.Tokens.ArithmeticOperatorAddition)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewArithmeticOperatorAddition(left, right);
			}
			if (token.Token == QueryLexer.Tokens.ArithmeticOperatorSubtraction)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewArithmeticOperatorSubtraction(left, right);
			}
			if (token.Token == QueryLexer.Tokens.ArithmeticOperatorModulo)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewArithmeticOperatorModulo(left, right);
			}
			if (token.Token == QueryLexer.Tokens.BitwiseOperatorAnd)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewBitwiseOperatorAnd(left, right);
			}
			if (token.Token == QueryLexer.Tokens.BitwiseOperatorOr)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewBitwiseOperatorOr(left, right);
			}
			if (token.Token == QueryLexer.Tokens.ComparisonOperatorEqual)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewComparisonOperatorEqual(left, right);
			}
			if (token.Token == QueryLexer.Tokens.ComparisonOperatorGreaterThan)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewComparisonOperatorGreaterThan(left, right);
			}
			if (token.Token == QueryLexer.Tokens.ComparisonOperatorLessThan)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewComparisonOperatorLessThan(left, right);
			}
			if (token.Token == QueryLexer.Tokens.ComparisonOperatorGreaterThanOrEqual)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewComparisonOperatorGreaterThanOrEqual(left, right);
			}
			if (token.Token == QueryLexer.Tokens.ComparisonOperatorLessThanOrEqual)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewComparisonOperatorLessThanOrEqual(left, right);
			}
			if (token.Token == QueryLexer.Tokens.ComparisonOperatorNotEqual)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewComparisonOperatorNotEqual(left, right);
			}
			if (token.Token == QueryLexer.Tokens.KeywordAnd)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewLogicalOperatorAnd(left, right);
			}
			if (token.Token == QueryLexer.Tokens.KeywordOr)
			{
				GetToken();
				QueryExpression right = ParseExpressionOperator();
				return QueryExpressionBinary.NewLogicalOperatorOr(left, right);
			}
			// IS must be followed by NULL, with an optional NOT in between. isNot records which
			// form was read.
			if (token.Token == QueryLexer.Tokens.KeywordIs)
			{
				GetToken();
				token = GetToken();
				bool isNot = token.Token == QueryLexer.Tokens.KeywordNot;
				if (isNot)
				{
					token = GetToken();
					ValidateExpectedToken(token, QueryLexer.Tokens.KeywordNull);
				}
				else
				{
					ValidateExpectedToken(token, QueryLexer.Tokens.KeywordNull);
				}
				// The finished predicate becomes the new left operand, so the chain goes on after
				// it. "a IS NULL AND b = 1" becomes And(Is(a), Equal(b, 1)).
				return ParseExpressionOperator(new QueryExpressionPredicateIs(left, isNot));
			}
			// After an operand, NOT is only accepted as part of NOT BETWEEN, NOT IN or NOT LIKE. A
			// NOT that starts an operand is handled in ParseExpressionTerminal.
			if (token.Token == QueryLexer.Tokens.KeywordNot)
			{
				GetToken();
				token = GetToken();
				if (token.Token == QueryLexer.Tokens.KeywordBetween)
				{
					// Both bounds are single terminals. "a NOT BETWEEN 1 + 1 AND 5" fails at "+",
					// where AND is expected; a computed bound needs brackets.
					QueryExpression expressionLowerBound = ParseExpressionTerminal();
					token = GetToken();
					ValidateExpectedToken(token, QueryLexer.Tokens.KeywordAnd);
					QueryExpression expressionUpperBound = ParseExpressionTerminal();
					return ParseExpressionOperator(new QueryExpressionLogicalOperatorBetween(left, useNot: true, expressionLowerBound, expressionUpperBound));
				}
				if (token.Token == QueryLexer.Tokens.KeywordIn)
				{
					// The list needs "(" and at least one item. "()" fails because the terminal
					// parser meets ")" as an unexpected element.
					token = GetToken();
					ValidateExpectedToken(token, QueryLexer.Tokens.OpenBracket);
					List<QueryExpression> expressionParams = new List<QueryExpression>();
					while (true)
					{
						QueryExpression item = ParseExpressionTerminal();
						expressionParams.Add(item);
						token = GetToken();
						if (token.Token == QueryLexer.Tokens.CloseBracket)
						{
							break;
						}
						if (token.Token != QueryLexer.Tokens.Comma)
						{
							ThrowsHelper.ThrowInvalidOperationException($"Строка '{token.Line + 1}', Колонка (начало) '{token.StartIndex + 1}', Колонка (конец) '{token.EndIndex + 1}': Неожиданный элемент '{token.Text}' ({token.Token}).");
						}
					}
					return ParseExpressionOperator(new QueryExpressionLogicalOperatorIn(left, useNot: true, expressionParams));
				}
				if (token.Token == QueryLexer.Tokens.KeywordLike)
				{
					// The pattern is one terminal. ESCAPE is only peeked for, so a LIKE without it
					// leaves the next token for the chain.
					QueryExpression expressionPattern = ParseExpressionTerminal();
					token = PeekToken();
					if (token.Token == QueryLexer.Tokens.KeywordEscape)
					{
						GetToken();
						QueryExpression expressionEscape = ParseExpressionTerminal();
						return ParseExpressionOperator(new QueryExpressionLogicalOperatorLike(left, useNot: true, expressionPattern, expressionEscape));
					}
					return ParseExpressionOperator(new QueryExpressionLogicalOperatorLike(left, useNot: true, expressionPattern, null));
				}
				// Any other word after this NOT, such as NOT NULL, is reported at that word's
				// position.
				ThrowsHelper.ThrowInvalidOperationException($"Строка '{token.Line + 1}', Колонка (начало) '{token.StartIndex + 1}', Колонка (конец) '{token.EndIndex + 1}': Неожиданный элемент '{token.Text}' ({token.Token}).");
			}
			// Same list rules as NOT IN: items are terminals separated by commas and closed by
			// ")".
			if (token.Token == QueryLexer.Tokens.KeywordIn)
			{
				GetToken();
				token = GetToken();
				ValidateExpectedToken(token, QueryLexer.Tokens.OpenBracket);
				List<QueryExpression> expressionParams = new List<QueryExpression>();
				while (true)
				{
					QueryExpression item = ParseExpressionTerminal();
					expressionParams.Add(item);
					token = GetToken();
					if (token.Token == QueryLexer.Tokens.CloseBracket)
					{
						break;
					}
					if (token.Token != QueryLexer.Tokens.Comma)
					{
						ThrowsHelper.ThrowInvalidOperationException($"Строка '{token.Line + 1}', Колонка (начало) '{token.StartIndex + 1}', Колонка (конец) '{token.EndIndex + 1}': Неожиданный элемент '{token.Text}' ({token.Token}).");
					}
				}
				return ParseExpressionOperator(new QueryExpressionLogicalOperatorIn(left, useNot: false, expressionParams));
			}
			if (token.Token == QueryLexer.Tokens.KeywordBetween)
			{
				GetToken();
				QueryExpression expressionLowerBound = ParseExpressionTerminal();
				token = GetToken();
				// This AND is consumed as the BETWEEN separator, not as a logical operator. "a
				// BETWEEN 1 AND 5 AND b = 2" becomes And(Between(a, 1, 5), Equal(b, 2)).
				ValidateExpectedToken(token, QueryLexer.Tokens.KeywordAnd);
				QueryExpression expressionUpperBound = ParseExpressionTerminal();
				return ParseExpressionOperator(new QueryExpressionLogicalOperatorBetween(left, useNot: false, expressionLowerBound, expressionUpperBound));
			}
			if (token.Token == QueryLexer.Tokens.KeywordLike)
			{
				GetToken();
				QueryExpression expressionPattern = ParseExpressionTerminal();
				token = PeekToken();
				// As with NOT LIKE, ESCAPE is optional, and a missing escape expression is passed
				// as null.
				if (token.Token == QueryLexer.Tokens.KeywordEscape)
				{
					GetToken();
					QueryExpression expressionEscape = ParseExpressionTerminal();
					return ParseExpressionOperator(new QueryExpressionLogicalOperatorLike(left, useNot: false, expressionPattern, expressionEscape));
				}
				return ParseExpressionOperator(new QueryExpressionLogicalOperatorLike(left, useNot: false, expressionPattern, null));
			}
			// No operator follows, so the operand is returned and the peeked token stays unread
			// for the caller, for example a ")" or ORDER.
			return left;
		}

		/// <summary>
		/// Парсит выбражение терминала предиката запроса.
		/// </summary>
		/// <returns>Выражение терминала предиката запроса.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private QueryExpression ParseExpressionTerminal()
		{
			// Unlike the operator parser, this always consumes the token it inspects.
			QueryLexer.TokenInfo token = GetToken();
			if (token.Token == QueryLexer.Tokens.KeywordNot)
			{
				// Prefix NOT covers the whole rest of the chain. "NOT a = 1 AND b = 2" becomes
				// Not(Equal(a, And(1, Equal(b, 2)))), so brackets are needed to narrow it.
				return QueryExpressionUnary.NewLogicalOperatorNot(ParseExpressionOperator());
			}
			if (token.Token == QueryLexer.Tokens.BitwiseOperatorExclusiveOr)
			{
				// The unary bitwise exclusive-or takes the rest of the chain as its operand, the
				// same way prefix NOT does.
				return QueryExpressionUnary.NewBitwiseOperatorExclusiveOr(ParseExpressionOperator());
			}
			if (token.Token == QueryLexer.Tokens.OpenBracket)
			{
				// The inner chain stops at ")", because ")" is not an operator. The bracket is
				// then required and consumed, so "(a = 1" fails at the end token.
				QueryExpression expressionNested = ParseExpressionOperator();
				token = GetToken();
				ValidateExpectedToken(token, QueryLexer.Tokens.CloseBracket);
				return expressionNested;
			}
			QueryExpression result;
			if (token.Token == QueryLexer.Tokens.Constant)
			{
				// For a constant, the lexer has already built the expression object and carries it
				// as the token value.
				result = (QueryExpression)token.Value;
			}
			else if (token.Token == QueryLexer.Tokens.Identifier)
			{
				// The identifier is resolved against the schema, and the resulting expression
				// holds the field id.
				string fieldName = (string)token.Value;
				if (!m_fields.TryGetValue(fieldName, out SchemaObjectFieldQuey fieldSchema))
				{
					ThrowsHelper.ThrowInvalidOperationException($"Строка '{token.Line + 1}', Колонка (начало) '{token.StartIndex + 1}', Колонка (конец) '{token.EndIndex + 1}': Не найдено поле с именем '{fieldName}'.");
					return null;
				}
				result = new QueryExpressionField(fieldSchema.Id);
			}
			else
			{
				// Anything other than a constant, identifier, parameter, bracket or prefix
				// operator is rejected here. This includes a comma, a keyword or the end token.
				if (token.Token != QueryLexer.Tokens.Parameter)
				{
					ThrowsHelper.ThrowInvalidOperationException($"Строка '{token.Line + 1}', Колонка (начало) '{token.StartIndex + 1}', Колонка (конец) '{token.EndIndex + 1}': Неожиданный элемент '{token.Text}' ({token.Token}).");
					return null;
				}
				string parameterName = (string)token.Value;
				// The object from the parameter dictionary itself is used, so a parameter named
				// twice in a query appears as the same instance both times.
				if (!m_parameters.TryGetValue(parameterName, out QueryExpressionParameter expression))
				{
					ThrowsHelper.ThrowInvalidOperationException($"Строка '{token.Line + 1}', Колонка (начало) '{token.StartIndex + 1}', Колонка (конец) '{token.EndIndex + 1}': Не найден параметр с именем '{parameterName}'.");
				}
				result = expression;
			}
			return result;
		}
	}
}
