using System.Runtime.CompilerServices;

namespace SydeVia.Wattle3.Common.Queries{	
	/// <summary>
	/// Вызов встроенной функции.
	/// </summary> 
	public abstract class QueryExpressionBuiltInFunctionCall : QueryExpression
	{
		private readonly QueryBuiltInFunctionTypes m_type;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="functionType">Тип функции.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		protected QueryExpressionBuiltInFunctionCall(QueryBuiltInFunctionTypes functionType)
			: base (QueryExpressionTypes.BuiltInFunctionCall)
		{
			m_type = functionType;
		}

		/// <summary>
		/// Тип функции.
		/// </summary>
		public QueryBuiltInFunctionTypes FunctionType => m_type;
	}
}
