/*
 * View model for the clause editor: it takes a label, a value and match options from the form,
 * checks them, and appends a text or numerical clause to Clauses. Every clause it creates carries
 * a delete action that removes it from that same collection. The metadata labels offered to the
 * user are gathered on a background task from the field labels of all IUCLID6 templates and then
 * copied into MetadataLabels on the thread that built the view model. Numeric operands and values
 * come from the shared parameter editor view model.
 */
using RENDALOR.SearchQueries.Parameter;
using RENDALOR.Toolbox.CS.Declarations.IUCLID6;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Collections.ObjectModel;
using Toolbox.UI.WPF.Dialogs.QueryTool.Editors.ViewModels;
using System.Windows.Input;
using RENDALOR.Toolbox.CS.Declarations.ToolboxObjectsMetadata;
using System.Windows.Threading;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel
{
    public class DataPointFilterClausesListViewModel : BindableBase
    {
        public DataPointFilterClausesListViewModel()
        {
            // Captured here because the continuation runs on a pool thread, while MetadataLabels,
            // a bound ObservableCollection, has to be filled on the creating thread.
            var uiDispatcher = Dispatcher.CurrentDispatcher;//need to store it
            Task.Run(()=>
            {
                // Takes each field label from every mapping variant of every template; sorting
                // before Distinct keeps the result in sorted order.
                var labels = IUCLID6Templates.Templates.SelectMany(kvp=> kvp.Value.MappingVariants.SelectMany(mapping=>mapping.Fields.Select(field=>field.FieldLabel))).ToList();
                labels.Sort();
                return labels.Distinct().ToList();
            }).ContinueWith((Task<List<string>> lst)=> { uiDispatcher.Invoke(() =>{ foreach (var label in lst.Result) { MetadataLabels.Add(label); } }); });

            this.AddClauseCommand = new DelegateCommand(this.AddClause);
            ParameterControlVm = new VM_Parameters();
            // Offers every operand value except Invalid.
            ParameterControlVm.OperandTypes = ((ParameterOperand[])Enum.GetValues(typeof(ParameterOperand))).Where(x=>x!=ParameterOperand.Invalid);
        }


        public void AddClause()
        {
            if (this.IsTextClause)
            {
                // When both are empty one combined message is shown; otherwise the message names
                // the first missing field.
                if (String.IsNullOrEmpty(this.MetadataLabel) && String.IsNullOrEmpty(this.MetadataValue))
                {
                    MessageBox.Show("Please enter values for metadata Label and Value.");
                    return;
                }
                else if (String.IsNullOrEmpty(this.MetadataLabel))
                {
                    MessageBox.Show("Please enter metadata Label.");
                    return;
                }
                else if (String.IsNullOrEmpty(this.MetadataValue))
                {
                    MessageBox.Show("Please enter metadata Value.");
                    return;
                }
                else
                {
                    Clauses.Add(new TextClauseViewModel((clause) => { Clauses.Remove(clause); }, IsStrict)
                    {
                        // ExactMatch wins over StartsWith, and Contains is used when neither is
                        // set. IsContainsMatch is never read.
                        MetadataName = this.MetadataLabel,
                        Operand = this.IsExactMatch ? TextClauseViewModel.StringMatchingOperand.ExactMatch :
                                  this.IsStartsWithMatch ? TextClauseViewModel.StringMatchingOperand.StartsWith : TextClauseViewModel.StringMatchingOperand.Contains,
                        MetadataValue = this.MetadataValue
                    });
                }
            }            
            else//isNumeric clause
            {
                if (String.IsNullOrEmpty(this.MetadataLabel))
                {
                    MessageBox.Show("Please enter metadata Label.");
                    return;
                }
                // ExpressionValue must parse as a double in the current culture, and
                // ExtraExpressionValue must be empty or parse too. For example "5" and "" pass,
                // giving Value 5 and AuxValue NaN, while "5" and "x" show the message.
                if (!Double.TryParse(ParameterControlVm.ExpressionValue, out double val)
                    || !(String.IsNullOrEmpty(ParameterControlVm.ExtraExpressionValue) || Double.TryParse(ParameterControlVm.ExtraExpressionValue, out _)))
                {
                    MessageBox.Show("Please enter metadata Value.");
                    return;
                }
                else
                {
                    Clauses.Add(new NumericalClauseViewModel((clause) => { Clauses.Remove(clause); }, IsStrict)
                    {
                        // The label, strict flag and unit are copied from the form when the clause
                        // is added; later edits to the form do not change existing clauses.
                        MetadataName = this.MetadataLabel,
                        Value = double.Parse(ParameterControlVm.ExpressionValue),
                        AuxValue = String.IsNullOrEmpty(ParameterControlVm.ExtraExpressionValue) ? double.NaN : double.Parse(ParameterControlVm.ExtraExpressionValue),
                        Operand = ParameterControlVm.SelectedOperand,
                        Unit = Unit
                    });
                }
            }
        }
        public ICommand AddClauseCommand { get; set; }
        public bool IsContainsMatch { get; set; }
        public bool IsExactMatch { get; set; } = true;
        public bool IsStartsWithMatch { get; set; }
        public bool IsStrict { get; set; }
        public bool MultiClauseCombineByAND { get; set; } = true;
        public string MetadataLabel { get; set; }
        public string MetadataValue { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Chooses the branch AddClause takes; false means a numerical clause.
        /// </summary>
        public bool IsTextClause { get; set; } = true;
        public VM_Parameters ParameterControlVm { get; set; }
        public ObservableCollection<BaseClauseViewModel> Clauses { get; set; } = new ObservableCollection<BaseClauseViewModel>();
        public ObservableCollection<string> MetadataLabels { get; set; } = new ObservableCollection<string>();
    }
}
