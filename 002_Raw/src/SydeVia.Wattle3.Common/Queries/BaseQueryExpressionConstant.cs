/*
 * Represents a constant in a query expression tree and turns it into query text. Derived classes
 * hold the value and return it from GetValue, while the ConstantType fixed at construction decides
 * how ToQueryText casts and formats that value. The static factories build
 * QueryExpressionConstant<T> instances. The typed New* methods take a value of the matching CLR
 * type. New(object, type) maps the constant type to a CLR type and hands off to New<T>, which
 * checks the value's runtime type first. A constant has no parameters, so DefineParameters hands
 * back the same instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using SydeVia.Wattle3.Primitives;

namespace SydeVia.Wattle3.Common.Queries
{
	/// <summary>
	/// База константы.
	/// </summary>
	public abstract class BaseQueryExpressionConstant : QueryExpression
	{
		/// <summary>
		/// Set once by the constructor and used by ToQueryText as the only switch for casting and
		/// formatting GetValue's result, so it must agree with the CLR type the derived class
		/// stores.
		/// </summary>
		private readonly QueryConstantTypes _constantType;

		/// <summary>
		/// Тип константы.
		/// </summary>
		public QueryConstantTypes ConstantType
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get
			{
				return _constantType;
			}
		}

		/// <summary>
		/// Получить значение константы.
		/// </summary>
		protected abstract object GetValue();

		#region .ctor

		/// <summary>
		/// Конструктор.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected BaseQueryExpressionConstant(QueryConstantTypes constantType)
			: base(QueryExpressionTypes.Constant)
		{
			_constantType = constantType;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Определить параметры в выражении.
		/// </summary>
		/// <param name="values">Значения.</param>
		public override QueryExpression DefineParameters(IQueryParameterValues values)
		{
			// The argument is still checked even though constants ignore it, so a null argument
			// fails here just as it would for other expressions.
			if (values == null)
			{
				throw new ArgumentNullException(nameof(values));
			}
			// Константы не изменяються.
			return this;
		}

		/// <summary>
		/// Получить текст выражения
		/// </summary>
		/// <param name="fieldNames">Идентификаторы и имена полей.</param>
		/// <param name="parameterNames">Имена и идентификаторы параметров.</param>
		public override string ToQueryText(IDictionary<Guid, string> fieldNames, IDictionary<Guid, string> parameterNames)
		{
			// Each branch unboxes with the exact CLR type that New maps to this constant type. A
			// mismatched value would throw InvalidCastException here. Numbers use the invariant
			// culture so the decimal separator is always a dot; for example, 1.50m renders as
			// 1.50, keeping its scale.
			if (ConstantType == QueryConstantTypes.Int64)
			{
				return ((long)GetValue()).ToString(CultureInfo.InvariantCulture);
			}
			if (ConstantType == QueryConstantTypes.Boolean)
			{
				// bool.ToString gives True or False, and upper-casing turns these into TRUE and
				// FALSE.
				return ((bool)GetValue()).ToString().ToUpper();
			}
			if (ConstantType == QueryConstantTypes.Decimal)
			{
				return ((decimal)GetValue()).ToString(CultureInfo.InvariantCulture);
			}
			if (ConstantType == QueryConstantTypes.Int32)
			{
				return ((int)GetValue()).ToString(CultureInfo.InvariantCulture);
			}
			if (ConstantType == QueryConstantTypes.Int16)
			{
				return ((short)GetValue()).ToString(CultureInfo.InvariantCulture);
			}
			if (ConstantType == QueryConstantTypes.Byte)
			{
				return ((byte)GetValue()).ToString(CultureInfo.InvariantCulture);
			}
			if (ConstantType == QueryConstantTypes.Binary)
			{
				// Each byte becomes two upper-case hex digits with no separators, so bytes 0x0A
				// and 0xFF give 0AFF, rendered as #BINARY[0AFF]. An empty array gives #BINARY[].
				string hex = ((byte[])GetValue()).Aggregate("", (current, item) => current + item.ToString("X2"));
				return "#BINARY[" + hex + "]";
			}
			if (ConstantType == QueryConstantTypes.Datetime)
			{
				var dt = (DateTime)GetValue();
				// The fixed pattern always writes seven fractional-second digits in 24-hour time.
				// DateTime.Kind is not written.
				return "#DATETIME[" + dt.ToString("yyyy-MM-dd HH:mm:ss.fffffff", CultureInfo.InvariantCulture) + "]";
			}
			if (ConstantType == QueryConstantTypes.DatetimeOffset)
			{
				var dt = (DateTimeOffset)GetValue();
				// K appends the offset, such as +03:00, so the instant can be rebuilt from the
				// text.
				return "#DATETIMEOFFSET[" + dt.ToString("yyyy-MM-dd HH:mm:ss.fffffffK", CultureInfo.InvariantCulture) + "]";
			}
			if (ConstantType == QueryConstantTypes.Char)
			{
				var c = (char)GetValue();
				return string.Format("'\\u{0:X}'", char.ConvertToUtf32(new string(c, 1), 0));
			}
			if (ConstantType == QueryConstantTypes.String)
			{
				// The string is wrapped in double quotes. Only the quote, the backslash and the
				// five control characters tab, newline, vertical tab, form feed and carriage
				// return are escaped. For example, a"b becomes "a\"b".
				string s = (string)GetValue();
				string str = "\"";
				foreach (char c in s)
				{
					if (c == '"')
					{
						str += "\\\"";
						continue;
					}
					if (c == '\\')
					{
						str += "\\\\";
						continue;
					}
					if (c == '\t')
					{
						str += "\\t";
						continue;
					}
					if (c == '\n')
					{
						str += "\\n";
						continue;
					}
					if (c == '\v')
					{
						str += "\\v";
						continue;
					}
					if (c == '\f')
					{
						str += "\\f";
						continue;
					}
					if (c == '\r')
					{
						str += "\\r";
						continue;
					}
					// Any other character, including other control characters and non-ASCII text,
					// is copied unchanged.
					str += c;
				}
				str += "\"";
				return str;
			}
			if (ConstantType == QueryConstantTypes.Guid)
			{
				var guid = (Guid)GetValue();
				// The D format gives 32 hex digits in hyphen-separated groups, upper-cased and
				// wrapped as #GUID[...].
				return "#GUID[" + guid.ToString("D").ToUpper() + "]";
			}
			// Reached for any constant type that none of the branches above handles. The enum name
			// becomes the exception message.
			throw new InvalidOperationException(ConstantType.ToString());
		}

		/// <summary>
		/// Создать константу.
		/// </summary>
		/// <param name="value">Значение константы.</param>
		/// <param name="constantType">Тип константы.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static BaseQueryExpressionConstant New(object value, QueryConstantTypes constantType)
		{
			// Null is rejected before dispatch because no constant type can carry a null value
			// here.
			if (value == null)
			{
				ThrowsHelper.ThrowArgumentNullException("value");
			}
			// Преобразовать значение.
			if (constantType == QueryConstantTypes.Int64)
			{
				// Each constant type maps to exactly one CLR type, the same one ToQueryText later
				// casts to. This mapping and the formatting branches must be kept in step when a
				// type is added.
				return New<long>(value, constantType);
			}
			if (constantType == QueryConstantTypes.Boolean)
			{
				return New<bool>(value, constantType);
			}
			if (constantType == QueryConstantTypes.Decimal)
			{
				return New<decimal>(value, constantType);
			}
			if (constantType == QueryConstantTypes.Int32)
			{
				return New<int>(value, constantType);
			}
			if (constantType == QueryConstantTypes.Int16)
			{
				return New<short>(value, constantType);
			}
			if (constantType == QueryConstantTypes.Byte)
			{
				return New<byte>(value, constantType);
			}
			if (constantType == QueryConstantTypes.Binary)
			{
				return New<byte[]>(value, constantType);
			}
			if (constantType == QueryConstantTypes.Datetime)
			{
				return New<DateTime>(value, constantType);
			}
			if (constantType == QueryConstantTypes.DatetimeOffset)
			{
				return New<DateTimeOffset>(value, constantType);
			}
			if (constantType == QueryConstantTypes.Char)
			{
				return New<char>(value, constantType);
			}
			if (constantType == QueryConstantTypes.String)
			{
				return New<string>(value, constantType);
			}
			if (constantType == QueryConstantTypes.Guid)
			{
				return New<Guid>(value, constantType);
			}
			// Any constant type without a mapping ends here with a message naming the type.
			ThrowsHelper.ThrowInvalidOperationException($"Тип '{constantType}' константы не поддерживаеться.");
			return null;
		}

		/// <summary>
		/// Создать константу типа 'Guid'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<Guid> NewGuid(Guid value)
		{
			return new QueryExpressionConstant<Guid>(value, QueryConstantTypes.Guid);
		}

		/// <summary>
		/// Создать константу типа 'Int64'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<long> NewInt64(long value)
		{
			return new QueryExpressionConstant<long>(value, QueryConstantTypes.Int64);
		}

		/// <summary>
		/// Создать константу типа 'Boolean'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<bool> NewBoolean(bool value)
		{
			return new QueryExpressionConstant<bool>(value, QueryConstantTypes.Boolean);
		}

		/// <summary>
		/// Создать константу типа 'Decimal'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<decimal> NewDecimal(decimal value)
		{
			return new QueryExpressionConstant<decimal>(value, QueryConstantTypes.Decimal);
		}

		/// <summary>
		/// Создать константу типа 'Int32'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<int> NewInt32(int value)
		{
			return new QueryExpressionConstant<int>(value, QueryConstantTypes.Int32);
		}

		/// <summary>
		/// Создать константу типа 'Int16'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<short> NewInt16(short value)
		{
			return new QueryExpressionConstant<short>(value, QueryConstantTypes.Int16);
		}

		/// <summary>
		/// Создать константу типа 'Int8'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<byte> NewByte(byte value)
		{
			return new QueryExpressionConstant<byte>(value, QueryConstantTypes.Byte);
		}

		/// <summary>
		/// Создать константу типа 'byte[]'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<byte[]> NewBinary(byte[] value)
		{
			return new QueryExpressionConstant<byte[]>(value, QueryConstantTypes.Binary);
		}

		/// <summary>
		/// Создать константу типа 'DateTime'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<DateTime> NewDatetime(DateTime value)
		{
			return new QueryExpressionConstant<DateTime>(value, QueryConstantTypes.Datetime);
		}

		/// <summary>
		/// Создать константу типа 'DateTimeOffset'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<DateTimeOffset> NewDatetimeOffset(DateTimeOffset value)
		{
			return new QueryExpressionConstant<DateTimeOffset>(value, QueryConstantTypes.DatetimeOffset);
		}

		/// <summary>
		/// Создать константу типа 'char'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<char> NewChar(char value)
		{
			// The char is stored as given, and ToQueryText renders it later by its code point.
			if (value < 0)
			{
				ThrowsHelper.ThrowArgumentOutOfRangeException(nameof(value));
			}
			return new QueryExpressionConstant<char>(value, QueryConstantTypes.Char);
		}

		/// <summary>
		/// Создать константу типа 'string'.
		/// </summary>
		/// <param name="value">Значение.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static QueryExpressionConstant<string> NewString(string value)
		{
			// The string is stored as given. The escaping happens only when ToQueryText is called.
			return new QueryExpressionConstant<string>(value, QueryConstantTypes.String);
		}

		/// <summary>
		/// Создать константу.
		/// </summary>
		/// <typeparam name="T">Тип значения константы.</typeparam>
		/// <param name="value">Значение константы.</param>
		/// <param name="constantType">Тип константы.</param>
		/// <returns>Константа.</returns>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static BaseQueryExpressionConstant New<T>(object value, QueryConstantTypes constantType)
		{
			// This repeats the null check because New<T> does not rely on its caller having
			// checked.
			if (value == null)
			{
				ThrowsHelper.ThrowArgumentNullException(nameof(value));
				return null;
			}
			// The is test needs the boxed value to be exactly T, or for byte[] an array of that
			// type, with no numeric widening. So a boxed int passed with constant type Int64 fails
			// here rather than being converted to long.
			if (!(value is T))
			{
				// The message names both the value's actual type and the expected type by
				// assembly-qualified name, to make a mismatch easy to trace.
				string message = $"Неожиданный nbg значения константы '{value.GetType().AssemblyQualifiedName}'. Для константы типа '{constantType}' ожидался тип значения '{typeof(T).AssemblyQualifiedName}'.";
				ThrowsHelper.ThrowInvalidOperationException(message);
			}
			// Добавить константу.
			return new QueryExpressionConstant<T>((T)value, constantType);
		}

		#endregion
	}
}
