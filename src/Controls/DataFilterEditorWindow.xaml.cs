/*
 * Builds the data filter editor on an OK/Cancel dialog base and gives its simple filter control a
 * new view model.
 */
using System.Windows;


namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Controls {
    /// <summary>
    /// DataFilterEditorWindow
    /// </summary>
    public partial class DataFilterEditorWindow : RENDALOR.UI.WPF.Tools.Dialogs.OkCancelDialog {
        
        /// <summary>
        /// DataFilterEditorWindow Constructor
        /// </summary>
        public DataFilterEditorWindow() {
            this.InitializeComponent();
            // Each window creates its own view model, so filter settings do not carry over between
            // dialogs.
            ViewModel.SimpleDataPointFilterViewModel vm = new ViewModel.SimpleDataPointFilterViewModel();
            this.DatapointSimpleFilter.DataContext = vm;
        }
    }
}
