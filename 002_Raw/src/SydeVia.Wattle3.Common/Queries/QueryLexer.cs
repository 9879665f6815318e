/*
 * Turns query text into tokens, one per GetToken call, for a caller that pulls until a token with
 * IsEnd set. The constructor splits the input into lines up front. After that, every reader method
 * advances one shared cursor: the current line and its text, a column index, the start column of
 * the token being read, and the last character read. GetToken skips white space and blank lines,
 * pins the token start, and offers the first character to each TryRead method in a fixed order;
 * the first method that claims it produces the token. Malformed input comes back as an
 * UnexpectedSysmbols token spanning the consumed characters, so lexing can continue after it.
 * Literal values are decoded here into BaseQueryExpressionConstant objects carried in
 * TokenInfo.Value, using the static tables for keywords, escapes and #NAME[...] literals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;

using static SydeVia.Wattle3.Primitives.ThrowsHelper;


namespace SydeVia.Wattle3.Common.Queries
{
	/// <summary>
	/// The cursor only moves forward between calls to GetToken, so one instance lexes one text
	/// once; no token ever spans two lines.
	/// </summary>
	public class QueryLexer
	{
		/// <summary>
		/// Kinds a TokenInfo can carry. UnexpectedSysmbols marks a lexing error. End is returned
		/// once the last line is exhausted, and again on every later call.
		/// </summary>
		public enum Tokens
		{
			UnexpectedSysmbols,
			End,
			Identifier,
			ArithmeticOperatorAddition,
			ArithmeticOperatorSubtraction,
			ArithmeticOperatorMultiplication,
			ArithmeticOperatorDivision,
			ArithmeticOperatorModulo,
			BitwiseOperatorAnd,
			BitwiseOperatorOr,
			BitwiseOperatorExclusiveOr,
			ComparisonOperatorEqual,
			ComparisonOperatorGreaterThan,
			ComparisonOperatorLessThan,
			ComparisonOperatorGreaterThanOrEqual,
			ComparisonOperatorLessThanOrEqual,
			ComparisonOperatorNotEqual,
			KeywordAnd,
			KeywordOr,
			KeywordNot,
			KeywordBetween,
			KeywordIn,
			KeywordLike,
			KeywordEscape,
			KeywordIs,
			KeywordWhere,
			KeywordOrder,
			KeywordAsc,
			KeywordDesc,
			KeywordNull,
			OpenBracket,
			CloseBracket,
			Comma,
			Parameter,
			Constant,
		}

		/// <summary>
		/// Extra characters allowed after the first letter of identifiers and parameter names. The
		/// first character must still be a letter, so a leading underscore does not start an
		/// identifier.
		/// </summary>
		public static readonly HashSet<Char> IdentifierSymbols = new HashSet<Char>
		{
			'_',
		};

		/// <summary>
		/// Holds only the letter digits of hexadecimal; wherever this set is used, decimal digits
		/// are checked separately with Char.IsDigit.
		/// </summary>
		public static readonly HashSet<Char> HexSymbols = new HashSet<Char>
		{
			'a', 'b', 'c', 'd', 'e', 'f',
			'A', 'B', 'C', 'D', 'E', 'F',
		};
			
		/// <summary>
		/// Keys are upper case because TryReadIdentifier upper-cases the scanned word before
		/// lookup. Keywords are therefore case-insensitive, while the token Text keeps the source
		/// spelling.
		/// </summary>
		public static readonly Dictionary<String, QueryLexer.Tokens> Keywords = new Dictionary<String, QueryLexer.Tokens>()
		{
			{ "WHERE", QueryLexer.Tokens.KeywordWhere },
			{ "ORDER", QueryLexer.Tokens.KeywordOrder },
			{ "DESC", QueryLexer.Tokens.KeywordDesc },
			{ "ASC", QueryLexer.Tokens.KeywordAsc },
			{ "AND", QueryLexer.Tokens.KeywordAnd },
			{ "OR", QueryLexer.Tokens.KeywordOr },
			{ "NOT", QueryLexer.Tokens.KeywordNot },
			{ "BETWEEN", QueryLexer.Tokens.KeywordBetween },
			{ "IN", QueryLexer.Tokens.KeywordIn },
			{ "LIKE", QueryLexer.Tokens.KeywordLike },
			{ "ESCAPE", QueryLexer.Tokens.KeywordEscape },
			{ "IS", QueryLexer.Tokens.KeywordIs },
			{ "NULL", QueryLexer.Tokens.KeywordNull },
		};

		public static readonly Dictionary<Char, Char> EscapedChars = new Dictionary<Char, Char>
		{
			{ '\\', '\\' },
			{ '\'', '\'' },
			{ 't', '\t' },
			{ 'n', '\n' },
			{ 'v', '\v' },
			{ 'f', '\f' },
			{ 'r', '\r' },
		};

		/// <summary>
		/// Same mapping for double-quoted strings, which escape the double quote instead of the
		/// single quote.
		/// </summary>
		public static readonly Dictionary<Char, Char> EscapedStringChars = new Dictionary<Char, Char>
		{
			{ '\\', '\\' },
			{ '"', '"' },
			{ 't', '\t' },
			{ 'n', '\n' },
			{ 'v', '\v' },
			{ 'f', '\f' },
			{ 'r', '\r' },
		};

		/// <summary>
		/// Words that lex as Constant tokens rather than identifiers; they are checked after
		/// Keywords, with the same upper-cased lookup.
		/// </summary>
		public static readonly Dictionary<String, BaseQueryExpressionConstant> ConstantKeywords = new Dictionary<String, BaseQueryExpressionConstant>
		{
			{ "TRUE", BaseQueryExpressionConstant.NewBoolean(true) },
			{ "FALSE", BaseQueryExpressionConstant.NewBoolean(false) },
		};

		/// <summary>
		/// Parsers for #NAME[text] literals, keyed by the upper-cased NAME. Each takes the text
		/// between the brackets and returns the constant with IsValid true. When the text doesn't
		/// parse it returns default, which is (null, false), and TryReadConstantComplexLiteral
		/// turns that into an UnexpectedSysmbols token.
		/// </summary>
		public static readonly Dictionary<String, Func<String, (Object Value, Boolean IsValid)>> ComplexLiteralConstants = new Dictionary<String, Func<String, (object Value, bool IsValid)>>
		{
			{
				"DATETIMEOFFSET",
				text =>
				{
					// Formats are exact, so a fraction must have exactly as many digits as its
					// pattern. The chain tries seven fractional digits down to one, then whole
					// seconds, minutes, hour only and date only, each ending with the K offset
					// specifier, and returns the first match.
					if (DateTimeOffset.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.fffffffK",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out var value))
					{
						return (BaseQueryExpressionConstant.NewDatetimeOffset(value), true);
					}

					if (DateTimeOffset.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.ffffffK",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetimeOffset(value), true);
					}

					if (DateTimeOffset.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.fffffK",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetimeOffset(value), true);
					}

					if (DateTimeOffset.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.ffffK",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetimeOffset(value), true);
					}

					if (DateTimeOffset.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.fffK",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetimeOffset(value), true);
					}

					if (DateTimeOffset.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.ffK",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetimeOffset(value), true);
					}

					if (DateTimeOffset.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.fK",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetimeOffset(value), true);
					}

					if (DateTimeOffset.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ssK",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetimeOffset(value), true);
					}

					if (DateTimeOffset.TryParseExact(
						text,
						"yyyy-MM-dd HH:mmK",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetimeOffset(value), true);
					}

					if (DateTimeOffset.TryParseExact(
						text,
						"yyyy-MM-dd HHK",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetimeOffset(value), true);
					}

					if (DateTimeOffset.TryParseExact(
						text,
						"yyyy-MM-dd K",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetimeOffset(value), true);
					}

					return default((Object Value, Boolean IsValid));
				}
			},

			{
				"DATETIME",
				text =>
				{
					// Same ladder as DATETIMEOFFSET but without K, so text that carries an offset
					// matches none of these patterns.
					if (DateTime.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.fffffff",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out var value))
					{
						return (BaseQueryExpressionConstant.NewDatetime(value), true);
					}

					if (DateTime.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.ffffff",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetime(value), true);
					}

					if (DateTime.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.fffff",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetime(value), true);
					}

					if (DateTime.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.ffff",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetime(value), true);
					}

					if (DateTime.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.fff",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetime(value), true);
					}

					if (DateTime.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.ff",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetime(value), true);
					}

					if (DateTime.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss.f",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetime(value), true);
					}

					if (DateTime.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm:ss",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetime(value), true);
					}

					if (DateTime.TryParseExact(
						text,
						"yyyy-MM-dd HH:mm",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetime(value), true);
					}

					if (DateTime.TryParseExact(
						text,
						"yyyy-MM-dd HH",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetime(value), true);
					}

					if (DateTime.TryParseExact(
						text,
						"yyyy-MM-dd",
						CultureInfo.InvariantCulture,
						DateTimeStyles.None,
						out value))
					{
						return (BaseQueryExpressionConstant.NewDatetime(value), true);
					}

					return default((Object Value, Boolean IsValid));
				}
			},

			{
				"GUID",
				text => Guid.TryParse(text, out var value)
					? (BaseQueryExpressionConstant.NewGuid(value), true)
					: default((Object Value, Boolean IsValid))
			},

			{
				"BINARY",
				text =>
				{
					// Each byte takes two hex characters, so odd lengths are rejected at once;
					// empty brackets pass this check and give an empty array. Example: 0AFF gives
					// the bytes 0x0A and 0xFF.
					if (0 == (text.Length % 2))
					{
						var bytes = new Byte[text.Length / 2];

						for (var i = 0; i < text.Length; i += 2)
						{
							// NumberStyles.HexNumber also allows leading and trailing white space,
							// so a pair such as " A" parses as 0x0A.
							if (Byte.TryParse(
								text.Substring(i, 2),
								NumberStyles.HexNumber,
								CultureInfo.InvariantCulture,
								out var value))
							{
								bytes[i / 2] = value;
							}
							else
							{
								return default((Object Value, Boolean IsValid));
							}
						}

						return (BaseQueryExpressionConstant.NewBinary(bytes), true);
					}

					return default((Object Value, Boolean IsValid));
				}
			},
		};
		
		/// <summary>
		/// Immutable description of one token. Line is the zero-based index into the split input
		/// lines, StartIndex and EndIndex are inclusive columns within that line, and Text is the
		/// raw source slice.
		/// </summary>
		public class TokenInfo
		{
			public readonly Tokens Token;
			public readonly Int32 Line;
			public readonly Int32 StartIndex;
			public readonly Int32 EndIndex;
			public readonly String Text;
			/// <summary>
			/// Null for keywords, operators, brackets, commas, errors and End. For Constant it is a
			/// constant object, for Parameter the name without '@', and for Identifier the source
			/// text.
			/// </summary>
			public readonly Object Value;
			/// <summary>
			/// Computed from Token in both constructors; it is true only for the End token.
			/// </summary>
			public readonly Boolean IsEnd;
			
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public TokenInfo(
				Tokens token,
				Int32  line,
				Int32  startIndex,
				Int32  endIndex,
				String text)
			{
				// Text may be empty, as it is for End, but not null.
				if (null == text)
				{
					ThrowArgumentNullException(nameof(text));
				}

				Line       = line;
				Token      = token;
				StartIndex = startIndex;
				EndIndex   = endIndex;
				Text       = text;
				Value      = null;
				IsEnd      = (token == Tokens.End);
			}

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public TokenInfo(
				Tokens token,
				Int32  line,
				Int32  startIndex,
				Int32  endIndex,
				String text,
				Object value)
			{
				if (null == text)
				{
					ThrowArgumentNullException(nameof(text));
				}

				Line       = line;
				Token      = token;
				StartIndex = startIndex;
				EndIndex   = endIndex;
				Text       = text;
				Value      = value;
				IsEnd      = (token == Tokens.End);
			}
		}

		/// <summary>
		/// Text of the current line; every column index in this class refers to it, not to the
		/// whole input.
		/// </summary>
		private String         m_text;
		/// <summary>
		/// Input split by StringReader.ReadLine, so line terminators are dropped and act only as
		/// separators between tokens.
		/// </summary>
		private readonly List<String> m_lines;
		/// <summary>
		/// Column of the next character not yet consumed in m_text; it equals the line length at
		/// end of line.
		/// </summary>
		private Int32          m_index;
		/// <summary>
		/// Zero-based index of m_text in m_lines, reported as TokenInfo.Line.
		/// </summary>
		private Int32          m_line;
		/// <summary>
		/// Column where the current token began. GetToken fixes it after skipping white space, and
		/// GetText and the error tokens measure from here.
		/// </summary>
		private Int32          m_startIndex;
		/// <summary>
		/// Last character loaded by ReadSymbol. The TryRead methods inspect it without reading
		/// again, and TryReadConstantString also overwrites it with decoded characters.
		/// </summary>
		private Char           m_symbol;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public QueryLexer(String text)
		{
			if (null == text)
			{
				ThrowArgumentNullException(nameof(text));
				return;
			}

			m_index     = 0;
			m_line      = 0;
			m_lines     = new List<String>();
			// ReadLine splits on \r, \n and \r\n. An empty input yields no lines, and a trailing
			// newline adds no extra empty line.
			using (var reader = new StringReader(text))
			{
				for (; ; )
				{
					var readText = reader.ReadLine();
					if (null == readText)
						break;

					m_lines.Add(readText);
				}
			}

			// With no lines at all, m_text becomes empty, so the first GetToken finds end of line
			// on the last line and returns End straight away.
			if (m_line < m_lines.Count)
			{
				m_text  = m_lines[m_line];
			}
			else
			{
				m_text = "";
			}
		}

		/// <summary>
		/// Advances past white space and across line ends, crossing blank and all-white lines in
		/// the same loop. Returns false with an End token when the cursor sits at the end of the
		/// last line. Otherwise it returns true with m_symbol already holding the first non-white
		/// character, which the TryRead methods rely on.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Boolean SkipWhiteSpace(out TokenInfo token)
		{
			for (;;)
			{
				if (IsEndLine())
				{
					// The End token is placed at the column just past the last character of the
					// final line, with empty Text.
					if ((m_line + 1) >= m_lines.Count)
					{
						token = new TokenInfo(Tokens.End, m_line, m_index, m_index, String.Empty);
						return false;
					}

					Move();
					// Switching lines resets the column, so a line break ends any token just as
					// white space would.
					m_line++;
					m_text  = m_lines[m_line];
					m_index = 0;
				}
				else
				{
					ReadSymbol();
					if (Char.IsWhiteSpace(m_symbol))
					{
						Move();
					}
					else
					{
						token = null;
						return true;
					}
				}
			}
		}

		/// <summary>
		/// Indexes m_text with no bound check, so callers test IsEndLine first.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void ReadSymbol()
		{
			m_symbol = m_text[m_index];
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void MoveBack()
		{
			m_index--;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private void Move()
		{
			m_index++;
		}

		/// <summary>
		/// Raw source from the token start up to, but not including, the current column.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private String GetText()
		{
			return m_text.Substring(m_startIndex, m_index - m_startIndex);
		}

		/// <summary>
		/// Error token covering everything consumed since the token start. Callers that stop on an
		/// offending character usually Move first, so that character is included in Text.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private TokenInfo NewUnexpectedSysmbols()
		{
			return new TokenInfo(Tokens.UnexpectedSysmbols, m_line, m_startIndex, m_index - 1, GetText());
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Boolean IsEndLine()
		{
			return (m_index >= m_text.Length);
		}

		/// <summary>
		/// Reads a double-quoted string whose closing quote must be on the same line. Returns false
		/// only when m_symbol is not a double quote. Otherwise it returns true with either a
		/// Constant whose Value is the decoded string or an UnexpectedSysmbols token. Text keeps
		/// the quotes and escapes as written.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Boolean TryReadConstantString(out TokenInfo token)
		{
			if ('"' == m_symbol)
			{
				Move();
				var sb = new StringBuilder();
				while (!IsEndLine())
				{
					ReadSymbol();
					if ('"' == m_symbol)
					{
						break;
					}
					else if ('\\' == m_symbol)
					{
						Move();
						if (IsEndLine())
						{
							token = NewUnexpectedSysmbols();
							return true;
						}

						ReadSymbol();

						if ('u' == m_symbol)
						{
							Move();
							if (IsEndLine())
							{
								token = NewUnexpectedSysmbols();
								return true;
							}

							ReadSymbol();
							if (!Char.IsDigit(m_symbol) && !HexSymbols.Contains(m_symbol))
							{
								Move();
								token = NewUnexpectedSysmbols();
								return true;
							}

							var unicodeHex = new StringBuilder();
							unicodeHex.Append(m_symbol);
							Move();

							while (!IsEndLine())
							{
								ReadSymbol();
								if (!Char.IsDigit(m_symbol) && !HexSymbols.Contains(m_symbol))
								{
									break;
								}

								unicodeHex.Append(m_symbol);
								Move();
							}

							// More of the line must follow the digits, at least the closing quote;
							// running out here means the string is unterminated.
							if (IsEndLine())
							{
								token = NewUnexpectedSysmbols();
								return true;
							}

							// Int32 hex parsing fails on more than eight significant digits and
							// reads eight-digit values with the top bit set as negative.
							// Rune.IsValid then rejects negatives, surrogate code points and
							// values above 0x10FFFF.
							if (!Int32.TryParse(
								unicodeHex.ToString(),
								NumberStyles.HexNumber,
								CultureInfo.InvariantCulture,
								out var unicodeValue) || !Rune.IsValid(unicodeValue))
							{
								token = NewUnexpectedSysmbols();
								return true;
							}

							var unicodeText = Char.ConvertFromUtf32(unicodeValue);
							sb.Append(unicodeText, 0, unicodeText.Length - 1);
							m_symbol = unicodeText[unicodeText.Length - 1];
							MoveBack();
						}
						else if (EscapedStringChars.TryGetValue(m_symbol, out var escaped))
						{
							// Replacing m_symbol lets the decoded character share the append below
							// with ordinary characters.
							m_symbol = escaped;
						}
						else
						{
							Move();
							token = NewUnexpectedSysmbols();
							return true;
						}
					}

					sb.Append(m_symbol);
					Move();
				}

				// Leaving the loop at end of line means no closing quote was found on this line.
				if (IsEndLine())
				{
					token = NewUnexpectedSysmbols();
					return true;
				}

				// Steps over the closing quote so that GetText and EndIndex include it.
				Move();
				token = new TokenInfo(
					Tokens.Constant,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText(),
					BaseQueryExpressionConstant.NewString(sb.ToString()));
				return true;
			}

			token = null;
			return false;
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Boolean TryReadConstantChar(out TokenInfo token)
		{
			if ('\'' == m_symbol)
			{
				Move();
				if (IsEndLine())
				{
					token = NewUnexpectedSysmbols();
					return true;
				}

				ReadSymbol();

				if ('\\' == m_symbol)
				{
					Move();
					if (IsEndLine())
					{
						token = NewUnexpectedSysmbols();
						return true;
					}

					ReadSymbol();

					if ('u' == m_symbol)
					{
						Move();
						if (IsEndLine())
						{
							token = NewUnexpectedSysmbols();
							return true;
						}

						ReadSymbol();
						if (!Char.IsDigit(m_symbol) && !HexSymbols.Contains(m_symbol))
						{
							Move();
							token = NewUnexpectedSysmbols();
							return true;
						}

						var sb = new StringBuilder();
						sb.Append(m_symbol);
						Move();

						while (!IsEndLine())
						{
							ReadSymbol();

							if ('\'' == m_symbol)
							{
								break;
							}

							if (!Char.IsDigit(m_symbol) && !HexSymbols.Contains(m_symbol))
							{
								break;
							}

							sb.Append(m_symbol);
							Move();
						}

						if (IsEndLine())
						{
							token = NewUnexpectedSysmbols();
							return true;
						}

						Move();

						// A char holds one UTF-16 unit, so values above Char.MaxValue (0xFFFF) are
						// rejected. Rune.IsValid removes negatives and the surrogate range, so
						// ConvertFromUtf32 below returns a one-char string.
						if (!Int32.TryParse(
							sb.ToString(),
							NumberStyles.HexNumber,
							CultureInfo.InvariantCulture,
							out var unicodeValue) || !Rune.IsValid(unicodeValue) || unicodeValue > Char.MaxValue)
						{
							token = NewUnexpectedSysmbols();
							return true;
						}

						var unicodeText = Char.ConvertFromUtf32(unicodeValue);
						var unicodeChar = unicodeText[0];
						token = new TokenInfo(
							Tokens.Constant,
							m_line,
							m_startIndex,
							m_index - 1,
							GetText(),
							BaseQueryExpressionConstant.NewChar(unicodeChar));
						return true;
					}

					// A simple escape must be followed at once by the closing quote. For example,
					// '\n' gives the newline char, and Text keeps the four source characters.
					if (EscapedChars.TryGetValue(m_symbol, out var escaped))
					{
						Move();
						if (IsEndLine())
						{
							token = NewUnexpectedSysmbols();
							return true;
						}

						ReadSymbol();
						if ('\'' != m_symbol)
						{
							Move();
							token = NewUnexpectedSysmbols();
							return true;
						}

						Move();
						token = new TokenInfo(
							Tokens.Constant,
							m_line,
							m_startIndex,
							m_index - 1,
							GetText(),
							BaseQueryExpressionConstant.NewChar(escaped));
						return true;
					}

					Move();
					token = NewUnexpectedSysmbols();
					return true;
				}

				// Any other single character, including a bare single quote, is taken literally
				// and must be followed directly by the closing quote. For example, 'ab' is an
				// error whose text runs through the b.
				var c = m_symbol;

				Move();
				if (IsEndLine())
				{
					token = NewUnexpectedSysmbols();
					return true;
				}

				ReadSymbol();
				if ('\'' != m_symbol)
				{
					Move();
					token = NewUnexpectedSysmbols();
					return true;
				}

				Move();
				token = new TokenInfo(
					Tokens.Constant,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText(),
					BaseQueryExpressionConstant.NewChar(c));
				return true;
			}

			token = null;
			return false;
		}
		
		/// <summary>
		/// Reads #NAME[text]. NAME is one or more letters, matched case-insensitively against
		/// ComplexLiteralConstants. '[' must follow at once, and the text runs to the first ']' on
		/// the same line with no escapes, so it cannot contain ']'. Example: #binary[0AFF] gives a
		/// two-byte binary constant with Text "#binary[0AFF]". Any failure, including text the
		/// parser rejects, yields UnexpectedSysmbols.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Boolean TryReadConstantComplexLiteral(out TokenInfo token)
		{
			if ('#' == m_symbol)
			{
				Move();
				if (IsEndLine())
				{
					token = NewUnexpectedSysmbols();
					return true;
				}

				ReadSymbol();
				if (!Char.IsLetter(m_symbol))
				{
					Move();
					token = NewUnexpectedSysmbols();
					return true;
				}

				Move();

				while (!IsEndLine())
				{
					ReadSymbol();

					if (!Char.IsLetter(m_symbol))
					{
						break;
					}

					Move();
				}

				// The name excludes the '#' and spans from m_startIndex + 1 to the first
				// non-letter.
				var literalName = m_text.Substring(
					m_startIndex + 1,
					m_index - m_startIndex - 1).ToUpper();
				
				if (!ComplexLiteralConstants.TryGetValue(literalName, out var getValue))
				{
					token = NewUnexpectedSysmbols();
					return true;
				}

				// If the name runs to end of line, the required '[' is missing.
				if (IsEndLine())
				{
					token = NewUnexpectedSysmbols();
					return true;
				}

				ReadSymbol();
				if ('[' != m_symbol)
				{
					Move();
					token = NewUnexpectedSysmbols();
					return true;
				}

				Move();
				var textIndex = m_index;
				while (!IsEndLine())
				{
					ReadSymbol();
					if (']' == m_symbol)
					{
						break;
					}

					Move();
				}

				if (IsEndLine())
				{
					token = NewUnexpectedSysmbols();
					return true;
				}

				// The text excludes both brackets; the Move after it steps over ']' so that the
				// token Text includes it.
				var text = m_text.Substring(textIndex, m_index - textIndex);

				Move();

				var r = getValue(text);
				if (!r.IsValid)
				{
					token = NewUnexpectedSysmbols();
					return true;
				}

				token = new TokenInfo(
					Tokens.Constant,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText(),
					r.Value);
				return true;
			}

			token = null;
			return false;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Boolean TryReadParameter(out TokenInfo token)
		{
			if ('@' == m_symbol)
			{
				Move();
				if (IsEndLine())
				{
					token = NewUnexpectedSysmbols();
					return true;
				}

				ReadSymbol();
				if (!Char.IsLetter(m_symbol))
				{
					Move();
					token = NewUnexpectedSysmbols();
					return true;
				}

				Move();

				while (!IsEndLine())
				{
					ReadSymbol();

					if ((!Char.IsLetter(m_symbol)) &&
						(!Char.IsDigit(m_symbol)) &&
						(!IdentifierSymbols.Contains(m_symbol)))
					{
						break;
					}

					Move();
				}

				var parameterName = m_text.Substring(
					m_startIndex + 1,
					m_index - m_startIndex - 1);
				token = new TokenInfo(
					Tokens.Parameter,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText(),
					parameterName);
				return true;
			}

			token = null;
			return false;
		}

		/// <summary>
		/// Scans a word starting with a letter, then checks it in this order: Keywords,
		/// ConstantKeywords, plain identifier. Matching uses the upper-cased word, so "where" and
		/// "Where" both give KeywordWhere and "true" gives the TRUE constant, while Text keeps the
		/// original spelling. Because GetToken tries this before numbers, x1 is a single
		/// identifier.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Boolean TryReadIdentifier(out TokenInfo token)
		{
			if (Char.IsLetter(m_symbol))
			{
				Move();

				while (!IsEndLine())
				{
					ReadSymbol();

					if ((!Char.IsLetter(m_symbol)) &&
						(!Char.IsDigit(m_symbol)) && 
						(!IdentifierSymbols.Contains(m_symbol)))
					{
						break;
					}

					Move();
				}

				var text = GetText();
				var textUpper = text.ToUpper();
				if (Keywords.TryGetValue(textUpper, out var kw))
				{
					token = new TokenInfo(
						kw,
						m_line,
						m_startIndex,
						m_index - 1,
						text);
					return true;
				}

				if (ConstantKeywords.TryGetValue(textUpper, out var c))
				{
					token = new TokenInfo(
						Tokens.Constant,
						m_line,
						m_startIndex,
						m_index - 1,
						text,
						c);
					return true;
				}

				token = new TokenInfo(
					Tokens.Identifier,
					m_line,
					m_startIndex,
					m_index - 1,
					text,
					text);
				return true;
			}

			token = null;
			return false;
		}

		/// <summary>
		/// Called by TryReadConstantInteger after the first digit has been consumed, with m_symbol
		/// on the second character; an x or X there starts a hex literal. At least one hex digit
		/// must follow. The first two characters are then dropped, and the rest is parsed into the
		/// narrowest of Int32 or Int64.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Boolean TryReadConstantIntegerInHex(out TokenInfo token)
		{
			if (('x' == m_symbol) ||
				('X' == m_symbol))
			{
				Move();
				if (IsEndLine())
				{
					token = NewUnexpectedSysmbols();
					return true;
				}

				ReadSymbol();
				if (!Char.IsDigit(m_symbol) &&
					(!HexSymbols.Contains(m_symbol)))
				{
					Move();
					token = NewUnexpectedSysmbols();
					return true;
				}

				Move();

				// Отрицательных чисел в hex-формате нет.

				while (!IsEndLine())
				{
					ReadSymbol();
					if (!Char.IsDigit(m_symbol) &&
						(!HexSymbols.Contains(m_symbol)))
					{
						break;
					}

					Move();
				}

				var text = GetText();
				var textHex = text.Substring(2, text.Length - 2);
				// HexNumber reads a full-width value with the top bit set as negative, and the >=
				// 0 tests refuse it. Example: 0x80000000 is -2147483648 as Int32, so it falls
				// through to Int64 2147483648, while 0x7FFFFFFF stays Int32. Values needing more
				// than sixteen hex digits overflow Int64 and end in UnexpectedSysmbols.
				if (Int64.TryParse(
					textHex, NumberStyles.HexNumber, 
					CultureInfo.InvariantCulture, 
					out var numberInt64) && numberInt64 >= 0)
				{
					if (Int32.TryParse(
						textHex,
						NumberStyles.HexNumber,
						CultureInfo.InvariantCulture,
						out var numberInt32) && numberInt32 >= 0)
					{
						token = new TokenInfo(
							Tokens.Constant,
							m_line,
							m_startIndex,
							m_index - 1,
							text,
							BaseQueryExpressionConstant.NewInt32(numberInt32));
						return true;
					}
					token = new TokenInfo(
						Tokens.Constant,
						m_line,
						m_startIndex,
						m_index - 1,
						text,
						BaseQueryExpressionConstant.NewInt64(numberInt64));
					return true;
				}

				token = new TokenInfo(
					Tokens.UnexpectedSysmbols,
					m_line,
					m_startIndex,
					m_index - 1,
					text);
				return true;
			}

			token = null;
			return false;
		}

		/// <summary>
		/// Claims any token that starts with a decimal digit. It peeks at the second character for
		/// the hex form first; otherwise ReadConstantInteger continues from that character, which
		/// has not been consumed.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Boolean TryReadConstantInteger(out TokenInfo token)
		{
			if (Char.IsDigit(m_symbol))
			{
				Move();

				if (!IsEndLine())
				{
					ReadSymbol();
					if  (TryReadConstantIntegerInHex(out token))
					{
						return true;
					}
				}

				token = ReadConstantInteger();
				return true;
			}

			token = null;
			return false;
		}

		/// <summary>
		/// Finishes a decimal number whose first character (a digit, or the '-' before one) is
		/// already consumed. A '.' after the digits switches to ReadConstantDecimalTail. Otherwise
		/// the text gets the narrowest type that holds it: Int32, then Int64, then Decimal.
		/// Example: 2147483647 is Int32, 2147483648 is Int64, 9223372036854775808 is Decimal, and
		/// -12 from the subtraction path is Int32.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private TokenInfo ReadConstantInteger()
		{
			while (!IsEndLine())
			{
				ReadSymbol();
				if  (!Char.IsDigit(m_symbol))
				{
					break;
				}

				Move();
			}

			if (!IsEndLine())
			{
				ReadSymbol();
				if ('.' == m_symbol)
				{
					Move();
					return ReadConstantDecimalTail(0, "");
				}
			}
			
			var text = GetText();
			// Decimal is the widest check, so digits beyond its range of about 7.9e28 give
			// UnexpectedSysmbols.
			if (Decimal.TryParse(
				text, NumberStyles.Integer, 
				CultureInfo.InvariantCulture, 
				out var numberDecimal))
			{
				if (Int64.TryParse(
					text, NumberStyles.Integer, 
					CultureInfo.InvariantCulture, 
					out var numberInt64))
				{
					if (Int32.TryParse(
						text, NumberStyles.Integer,
						CultureInfo.InvariantCulture,
						out var numberInt32))
					{
						return new TokenInfo(
							Tokens.Constant,
							m_line,
							m_startIndex,
							m_index - 1,
							text,
							BaseQueryExpressionConstant.NewInt32(numberInt32));
					}
					return new TokenInfo(
						Tokens.Constant,
						m_line,
						m_startIndex,
						m_index - 1,
						text,
						BaseQueryExpressionConstant.NewInt64(numberInt64));
				}
				return new TokenInfo(
					Tokens.Constant,
					m_line,
					m_startIndex,
					m_index - 1,
					text,
					BaseQueryExpressionConstant.NewDecimal(numberDecimal));
			}

			return new TokenInfo(
				Tokens.UnexpectedSysmbols,
				m_line,
				m_startIndex,
				m_index - 1,
				text);
		}
		
		/// <summary>
		/// Consumes the fraction digits and parses the whole token text with NumberStyles.Float.
		/// When skipPrefix is positive, that many leading characters are replaced by newPrefix
		/// before parsing, while the token Text stays as written. Example: for -.5, skipping 2
		/// leaves "5", and "-0." + "5" parses as -0.5. Only digits are consumed, so 1.5e3 gives 1.5
		/// followed by the identifier e3.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private TokenInfo ReadConstantDecimalTail(int skipPrefix, string newPrefix)
		{
			while (!IsEndLine())
			{
				ReadSymbol();
				if (!Char.IsDigit(m_symbol))
				{
					break;
				}

				Move();
			}

			var text = GetText();
			if (Decimal.TryParse(
				skipPrefix > 0 ? newPrefix + text.Substring(skipPrefix, text.Length - skipPrefix) : text,
				NumberStyles.Float,
				CultureInfo.InvariantCulture ,
				out var numberDecimal))
			{
				return new TokenInfo(
					Tokens.Constant,
					m_line,
					m_startIndex,
					m_index - 1,
					text,
					BaseQueryExpressionConstant.NewDecimal(numberDecimal));
			}

			return NewUnexpectedSysmbols();
		}
		
		/// <summary>
		/// Used after a '.' that had no digits before it. At least one digit must come next, so '.'
		/// alone or ".x" is an error.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private TokenInfo ReadConstantDecimal(int skipPrefix, string newPrefix)
		{
			if (IsEndLine())
			{
				return NewUnexpectedSysmbols();
			}

			ReadSymbol();
			if (!Char.IsDigit(m_symbol))
			{
				Move();
				return NewUnexpectedSysmbols();
			}

			Move();
			return ReadConstantDecimalTail(skipPrefix, newPrefix);
		}
		
		/// <summary>
		/// Handles numbers written as .5, which the tail parses as 0.5 with no prefix rewrite.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Boolean TryReadConstantDecimal(out TokenInfo token)
		{
			if ('.' == m_symbol)
			{
				Move();
				token = ReadConstantDecimal(0, "");
				return true;
			}

			token = null;
			return false;
		}

		/// <summary>
		/// A '-' directly followed by a digit or '.' is read as the sign of a number rather than as
		/// an operator. So a-1 lexes as Identifier a and Constant -1, while a - 1 gives a
		/// subtraction token. Because m_startIndex stays on the '-', the number text includes the
		/// sign.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private Boolean TryReadArithmeticOperatorSubtraction(out TokenInfo token)
		{
			if ('-' == m_symbol)
			{
				Move();
				
				if (!IsEndLine())
				{
					ReadSymbol();

					if (Char.IsDigit(m_symbol))
					{
						Move();
						token = ReadConstantInteger();
						return true;
					}

					if ('.' == m_symbol)
					{
						Move();
						token = ReadConstantDecimal(2, "-0.");
						return true;
					}
				}

				token = new TokenInfo(
					Tokens.ArithmeticOperatorSubtraction,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
				return true;
			}

			token = null;
			return false;
		}
			
		/// <summary>
		/// Returns the next token, or End once the input is exhausted. The order of the TryRead
		/// calls matters: digits must be tried before '.', and '-' after both, so that it can claim
		/// signed numbers. Single-character symbols follow, and '&gt;' and '&lt;' peek one
		/// character ahead.
		/// </summary>
		public TokenInfo GetToken()
		{
			if (!SkipWhiteSpace(out var t))
			{
				return t;
			}
			
			// Every reader measures its token from here, so this must follow SkipWhiteSpace and
			// precede the TryRead calls.
			m_startIndex = m_index;
			if (TryReadConstantChar(out t))
			{
				return t;
			}

			if (TryReadConstantChar(out t))
			{
				return t;
			}

			if (TryReadConstantString(out t))
			{
				return t;
			}

			if (TryReadConstantComplexLiteral(out t))
			{
				return t;
			}

			if (TryReadParameter(out t))
			{
				return t;
			}

			if (TryReadIdentifier(out t))
			{
				return t;
			}
			
			if (TryReadConstantInteger(out t))
			{
				return t;
			}

			if (TryReadConstantDecimal(out t))
			{
				return t;
			}

			if (TryReadArithmeticOperatorSubtraction(out t))
			{
				return t;
			}

			if ('(' == m_symbol)
			{
				Move();
				return new TokenInfo(
					Tokens.OpenBracket,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			if (')' == m_symbol)
			{
				Move();
				return new TokenInfo(
					Tokens.CloseBracket,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			if ('+' == m_symbol)
			{
				Move();
				return new TokenInfo(
					Tokens.ArithmeticOperatorAddition,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			if ('*' == m_symbol)
			{
				Move();
				return new TokenInfo(
					Tokens.ArithmeticOperatorMultiplication,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			if ('/' == m_symbol)
			{
				Move();
				return new TokenInfo(
					Tokens.ArithmeticOperatorDivision,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			if ('%' == m_symbol)
			{
				Move();
				return new TokenInfo(
					Tokens.ArithmeticOperatorModulo,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			if ('&' == m_symbol)
			{
				Move();
				return new TokenInfo(
					Tokens.BitwiseOperatorAnd,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			if ('|' == m_symbol)
			{
				Move();
				return new TokenInfo(
					Tokens.BitwiseOperatorOr,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			if ('^' == m_symbol)
			{
				Move();
				return new TokenInfo(
					Tokens.BitwiseOperatorExclusiveOr,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			if ('=' == m_symbol)
			{
				Move();
				return new TokenInfo(
					Tokens.ComparisonOperatorEqual,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			if (',' == m_symbol)
			{
				Move();
				return new TokenInfo(
					Tokens.Comma,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			// '>' alone is GreaterThan; the next character is peeked and consumed only when it is
			// '='.
			if ('>' == m_symbol)
			{
				Move();
				if (!IsEndLine())
				{
					ReadSymbol();

					if ('=' == m_symbol)
					{
						Move();
						return new TokenInfo(
							Tokens.ComparisonOperatorGreaterThanOrEqual,
							m_line,
							m_startIndex,
							m_index - 1,
							GetText());
					}
				}

				return new TokenInfo(
					Tokens.ComparisonOperatorGreaterThan,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			// '<' checks for '=' and then '>', with <> meaning NotEqual; there is no != form.
			if ('<' == m_symbol)
			{
				Move();
				if (!IsEndLine())
				{
					ReadSymbol();

					if ('=' == m_symbol)
					{
						Move();
						return new TokenInfo(
							Tokens.ComparisonOperatorLessThanOrEqual,
							m_line,
							m_startIndex,
							m_index - 1,
							GetText());
					}

					if ('>' == m_symbol)
					{
						Move();
						return new TokenInfo(
							Tokens.ComparisonOperatorNotEqual,
							m_line,
							m_startIndex,
							m_index - 1,
							GetText());
					}
				}

				return new TokenInfo(
					Tokens.ComparisonOperatorLessThan,
					m_line,
					m_startIndex,
					m_index - 1,
					GetText());
			}

			// Any other character, such as '!' or '_', is consumed alone as an UnexpectedSysmbols
			// token, so the next call moves past it.
			Move();
			return NewUnexpectedSysmbols();
		}
	}
}
