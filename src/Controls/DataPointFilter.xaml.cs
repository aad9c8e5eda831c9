/*
 * Handles events for a list of filter clauses. A checkbox switches between the text clause editor
 * and the numeric clause editor, which has a unit control. Menu actions combine the selected
 * clauses into one AND, OR or NOT logical clause. Each combine action reads the list selection,
 * removes those clauses from the bound view model's collection and appends a logical clause
 * holding them. Right-button presses on the list are swallowed, so the selection stays as it was
 * when a menu action runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel;


namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Controls {
    
    
    /// <summary>
    /// DataPointFilter
    /// </summary>
    public partial class DataPointFilter : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// DataPointFilter Constructor
        /// </summary>
        public DataPointFilter() {
            this.InitializeComponent();
        }
        
        private void TextOrNumericalSelector_Checked(object sender, RoutedEventArgs e) {
            // Checked can be raised while the XAML is still loading, before these named elements
            // exist, so the handler returns early in that case.
            if (this.TextClauseUI == null || this.NumericalClause == null) return;
            // IsChecked is a nullable bool, so both false and null fall through to the numeric
            // layout.
            if (this.TextOrNumericalSelector.IsChecked == true) {
                this.TextClauseUI.Visibility = System.Windows.Visibility.Visible;
                this.NumericalClause.Visibility = System.Windows.Visibility.Collapsed;
                this.UnitControl.Visibility = System.Windows.Visibility.Collapsed;
            }
            else {
                this.TextClauseUI.Visibility = System.Windows.Visibility.Collapsed;
                this.NumericalClause.Visibility = System.Windows.Visibility.Visible;
                this.UnitControl.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void MenuItem_AndClick(object sender, RoutedEventArgs e) {
            // The selection is copied into a list first, because removing items from the bound
            // collection would change SelectedItems while it is being read.
            List<BaseClauseViewModel> clauses = ClausesList.SelectedItems.Cast<BaseClauseViewModel>().ToList();
            // AND needs at least two clauses; one or none shows a message and leaves the list
            // unchanged.
            if (clauses.Count < 2) {
                MessageBox.Show("Please select a multiple clauses.");
                return;
            }
            else {
                DataPointFilterClausesListViewModel vm = this.DataContext as DataPointFilterClausesListViewModel;
                // The selected clauses are taken out of the top level and kept only as children of
                // the new clause. Selecting three clauses yields one AND clause with three
                // children.
                foreach (var clause in clauses) vm.Clauses.Remove(clause);
                // The new logical clause reuses the delete action of the first selected clause.
                vm.Clauses.Add(new LogicalClauseViewModel(LogicalClauseViewModel.LogicalClauseType.AND, clauses, clauses.First()._deleteAction));
            }                
        }

        private void MenuItem_OrClick(object sender, RoutedEventArgs e) {
            List<BaseClauseViewModel> clauses = ClausesList.SelectedItems.Cast<BaseClauseViewModel>().ToList();
            if (clauses.Count < 2) {
                MessageBox.Show("Please select a multiple clauses.");
                return;
            }
            else {
                DataPointFilterClausesListViewModel vm = this.DataContext as DataPointFilterClausesListViewModel;
                foreach (var clause in clauses) vm.Clauses.Remove(clause);
                vm.Clauses.Add(new LogicalClauseViewModel(LogicalClauseViewModel.LogicalClauseType.OR, clauses, clauses.First()._deleteAction));
            }                
        }

        private void MenuItem_NotClick(object sender, RoutedEventArgs e) {
            List<BaseClauseViewModel> clauses = ClausesList.SelectedItems.Cast<BaseClauseViewModel>().ToList();
            // NOT wraps exactly one clause, so any other selection count is refused.
            if (clauses.Count != 1) {
                MessageBox.Show("Please select a single clause.");
                return;
            }
            else {
                DataPointFilterClausesListViewModel vm = this.DataContext as DataPointFilterClausesListViewModel;
                foreach (var clause in clauses) vm.Clauses.Remove(clause);
                vm.Clauses.Add(new LogicalClauseViewModel(LogicalClauseViewModel.LogicalClauseType.NOT, clauses, clauses.First()._deleteAction));
            }
        }

        private void ClausesList_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            // Marking the press as handled stops it from reaching the list, so a right click does
            // not change the selection.
            e.Handled = true;
        }
    }
}
