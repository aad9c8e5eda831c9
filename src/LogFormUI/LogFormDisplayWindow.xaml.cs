/*
 * Shows a log form view model in a window whose data context is the model passed in. A button
 * closes the window with a true dialog result.
 */
using System.Windows;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel;


namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.LogFormUI {
    /// <summary>
    /// LogFormDisplayWindow
    /// </summary>
    public partial class LogFormDisplayWindow : System.Windows.Window {
        
        /// <summary>
        /// LogFormDisplayWindow Constructor
        /// </summary>
        public LogFormDisplayWindow(LogFormDisplayViewModel vm) {
            _vm = vm;
            this.InitializeComponent();
            this.DataContext = _vm;
        }

        private LogFormDisplayViewModel _vm;

        private void Button_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult closes the window, which WPF allows only when it was opened
            // with ShowDialog.
            DialogResult = true;
        }
    }
}
