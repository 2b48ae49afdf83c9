/*
 * Defines the numeric vocabularies of the conditional-expression code: the token kinds, the three
 * value types a literal or result can take, and the node kinds of a parsed tree.
 */
using System;

namespace SelmeTix.Installation.Conditional
{
    /// <summary>
    /// Each comparison operator is followed by its case-insensitive twin one value higher, e.g.
    /// EqualTo is 3 and EqualToCaseInsensitive is 4.
    /// </summary>
    public enum TokenID
    {
        Unknown = 0,
        WhiteSpace = 1,
        Variable = 2,
        EqualTo = 3,
        EqualToCaseInsensitive = 4,
        NotEqualTo = 5,
        NotEqualToCaseInsensitive = 6,
        LessThan = 7,
        LessThanCaseInsensitive = 8,
        LessThanEqual = 9,
        LessThanEqualCaseInsensitive = 10,
        GreaterThan = 11,
        GreaterThanCaseInsensitive = 12,
        GreaterThanEqual = 13,
        GreaterThanEqualCaseInsensitive = 14,
        LogicalAnd = 15,
        LogicalOr = 16,
        LeftParenthesis = 17,
        RightParenthesis = 18,
        EoF = 19,
        Error = 20,
        Integer = 21,
        Double = 22,
        String = 23,
        Not = 24,
        QuestionMark = 25,
        SemiColon = 26,

    }

    public enum ExpressionValueType
    {
        String,
        Integer,
        Double,
    }

    /// <summary>
    /// Values are implicit and run differently from TokenID, so converting between the two by
    /// number does not map. For example, ASTNodeID.EqualTo is 4 while TokenID.EqualTo is 3.
    /// </summary>
    public enum ASTNodeID
    {
        Unknown,
        Constant,
        Variable,
        Not,
        EqualTo,
        EqualToCaseInsensitive,
        NotEqualTo,
        NotEqualToCaseInsensitive,
        LessThan,
        LessThanCaseInsensitive,
        LessThanEqual,
        LessThanEqualCaseInsensitive,
        GreaterThan,
        GreaterThanCaseInsensitive,
        GreaterThanEqual,
        GreaterThanEqualCaseInsensitive,
        LogicalAnd,
        LogicalOr,
        Ternary,
    }
}
