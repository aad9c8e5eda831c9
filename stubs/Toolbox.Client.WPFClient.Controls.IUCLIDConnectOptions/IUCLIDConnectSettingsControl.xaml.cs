// Stand-in for the Toolbox client's IUCLID connect options control: server, port, user and password.
using System.Net;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using Toolbox.Client.WPFClient.Controls.IUCLIDConnectOptions.ViewModel;

namespace Toolbox.Client.WPFClient.Controls.IUCLIDConnectOptions
{
    public partial class IUCLIDConnectSettingsControl : UserControl
    {
        public IUCLIDConnectSettingsControl()
        {
            InitializeComponent();
        }

        /// <summary>Shows the password; the box's change hands it on to the view model.</summary>
        public void SetPassword(SecureString password)
        {
            PasswordBox.Password = new NetworkCredential("", password).Password;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            if (DataContext is IUCLIDServerConnectOptionsViewModel vm)
                vm.Password = PasswordBox.SecurePassword;
        }
    }
}
