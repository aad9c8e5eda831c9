// Stand-in for the RENDALOR.SearchQueries library: the numeric operands of a search parameter and
// the test of a value against them.
using System;

namespace RENDALOR.SearchQueries.Parameter
{
    public enum ParameterOperand
    {
        Invalid,
        Equal,
        NotEqual,
        Less,
        LessOrEqual,
        Greater,
        GreaterOrEqual,
        BetweenExclusive,
        BetweenInclusive
    }

    public static class SearchParameterQuery
    {
        /// <summary>
        /// True when value meets the operand against bound (and upperBound for the between
        /// operands). Invalid accepts nothing.
        /// </summary>
        public static bool Accept(double value, ParameterOperand operand, double bound, double upperBound)
        {
            switch (operand)
            {
                case ParameterOperand.Equal: return value == bound;
                case ParameterOperand.NotEqual: return value != bound;
                case ParameterOperand.Less: return value < bound;
                case ParameterOperand.LessOrEqual: return value <= bound;
                case ParameterOperand.Greater: return value > bound;
                case ParameterOperand.GreaterOrEqual: return value >= bound;
                case ParameterOperand.BetweenExclusive: return value > bound && value < upperBound;
                case ParameterOperand.BetweenInclusive: return value >= bound && value <= upperBound;
                default: return false;
            }
        }
    }
}
