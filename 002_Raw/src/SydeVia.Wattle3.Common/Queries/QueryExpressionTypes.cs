namespace SydeVia.Wattle3.Common.Queries
{
    /// <summary>
    /// Типы выражений запроса.
    /// </summary>
    public enum QueryExpressionTypes
    {
        /// <summary>
        /// Константа.
        /// </summary>
        Constant,

        /// <summary>
        /// Поле.
        /// </summary>
        Field,

        /// <summary>
        /// Параметр.
        /// </summary>
        Parameter,

        /// <summary>
        /// Вызов функции.
        /// </summary>
        FunctionCall,

        /// <summary>
        /// Вызов встроенной функции.
        /// </summary>
        BuiltInFunctionCall,

        /// <summary>
        /// Сложение.
        /// </summary>
        ArithmeticOperatorAddition,

        /// <summary>
        /// Вычитание.
        /// </summary>
        ArithmeticOperatorSubtraction,

        /// <summary>
        /// Умножение.
        /// </summary>
        ArithmeticOperatorMultiplication,

        /// <summary>
        /// Деление.
        /// </summary>
        ArithmeticOperatorDivision,

        /// <summary>
        /// Остаток от деления.
        /// </summary>
        ArithmeticOperatorModulo,

        /// <summary>
        /// Побитовое И.
        /// </summary>
        BitwiseOperatorAnd,

        /// <summary>
        /// Побитовое ИЛИ.
        /// </summary>
        BitwiseOperatorOr,

        /// <summary>
        /// Побитовое исключающее ИЛИ.
        /// </summary>
        BitwiseOperatorExclusiveOr,

        /// <summary>
        /// Логическое И.
        /// </summary>
        LogicalOperatorAnd,

        /// <summary>
        /// Логическое ИЛИ.
        /// </summary>
        LogicalOperatorOr,

        /// <summary>
        /// Логическое НЕ.
        /// </summary>
        LogicalOperatorNot,

        /// <summary>
        /// BETWEEN.
        /// </summary>
        LogicalOperatorBetween,

        /// <summary>
        /// IN.
        /// </summary>
        LogicalOperatorIn,

        /// <summary>
        /// LIKE.
        /// </summary>
        LogicalOperatorLike,

        /// <summary>
        /// Равно.
        /// </summary>
        ComparisonOperatorEqual,

        /// <summary>
        /// Больше.
        /// </summary>
        ComparisonOperatorGreaterThan,

        /// <summary>
        /// Меньше.
        /// </summary>
        ComparisonOperatorLessThan,

        /// <summary>
        /// Больше или равно.
        /// </summary>
        ComparisonOperatorGreaterThanOrEqual,

        /// <summary>
        /// Меньше или равно.
        /// </summary>
        ComparisonOperatorLessThanOrEqual,

        /// <summary>
        /// Не равно.
        /// </summary>
        ComparisonOperatorNotEqual,

        /// <summary>
        /// Предикат IS NULL.
        /// </summary>
        PredicateIs,
    }
}
