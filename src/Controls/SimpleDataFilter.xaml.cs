/*
 * Loads the markup layout of the simple data filter control and has no view model of its own.
 */
using System.Windows;


namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Controls {
    /// <summary>
    /// SimpleDataFilter
    /// </summary>
    public partial class SimpleDataFilter : System.Windows.Controls.UserControl {
        
        /// <summary>
        /// SimpleDataFilter Constructor
        /// </summary>
        public SimpleDataFilter() {
            this.InitializeComponent();
        }
    }
}
