// Stand-in for the Toolbox query tool editors: the numeric parameter editor's view model and the
// readable text of an operand.
using System.Collections.Generic;
using Prism.Mvvm;
using RENDALOR.SearchQueries.Parameter;

namespace Toolbox.UI.WPF.Dialogs.QueryTool.Editors.ViewModels
{
    /// <summary>
    /// Inputs of a numeric parameter: the operand and its one or two values as typed.
    /// </summary>
    public class VM_Parameters : BindableBase
    {
        private ParameterOperand _selectedOperand = ParameterOperand.Equal;
        private string _expressionValue;
        private string _extraExpressionValue;

        public IEnumerable<ParameterOperand> OperandTypes { get; set; }

        public ParameterOperand SelectedOperand
        {
            get => _selectedOperand;
            set { _selectedOperand = value; RaisePropertyChanged(nameof(SelectedOperand)); }
        }

        public string ExpressionValue
        {
            get => _expressionValue;
            set { _expressionValue = value; RaisePropertyChanged(nameof(ExpressionValue)); }
        }

        public string ExtraExpressionValue
        {
            get => _extraExpressionValue;
            set { _extraExpressionValue = value; RaisePropertyChanged(nameof(ExtraExpressionValue)); }
        }
    }

    public static class ParameterOperandText
    {
        public static string ToHumanReadable(this ParameterOperand operand)
        {
            switch (operand)
            {
                case ParameterOperand.Equal: return "equals";
                case ParameterOperand.NotEqual: return "is not";
                case ParameterOperand.Less: return "is less than";
                case ParameterOperand.LessOrEqual: return "is at most";
                case ParameterOperand.Greater: return "is greater than";
                case ParameterOperand.GreaterOrEqual: return "is at least";
                case ParameterOperand.BetweenExclusive: return "is strictly between";
                case ParameterOperand.BetweenInclusive: return "is between";
                default: return "(invalid operand)";
            }
        }
    }
}
