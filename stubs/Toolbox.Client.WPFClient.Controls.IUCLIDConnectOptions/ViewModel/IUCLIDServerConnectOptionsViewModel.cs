// Stand-in for the Toolbox client's IUCLID connect options control: its view model. The saved
// connection settings come from the client's settings ("IUCLIDConnectionSettings", entries
// "server:port:user" separated by ';').
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using Prism.Mvvm;
using Toolbox.Client.Declarations.Services;

namespace Toolbox.Client.WPFClient.Controls.IUCLIDConnectOptions.ViewModel
{
    public class IUCLIDConnectionSetting
    {
        public string IUCLIDServer { get; set; }
        public string Port { get; set; }
        public string Username { get; set; }
    }

    public class IUCLIDServerConnectOptionsViewModel : BindableBase
    {
        public const string ConnectionSettingsName = "IUCLIDConnectionSettings";

        public static List<IUCLIDConnectionSetting> SavedConnectionStrings { get; private set; } = new List<IUCLIDConnectionSetting>();

        public static void PrepareSavedConnectionStrings(IToolboxSettingsService settingsService)
        {
            SavedConnectionStrings = (settingsService.GetSetting(ConnectionSettingsName) ?? "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(entry => entry.Split(':'))
                .Where(parts => parts.Length >= 2)
                .Select(parts => new IUCLIDConnectionSetting { IUCLIDServer = parts[0].Trim(), Port = parts[1].Trim(), Username = parts.Length > 2 ? parts[2].Trim() : "" })
                .ToList();
        }

        private readonly Action<SecureString> _setPassword;
        private string _serverName;
        private string _port;
        private string _username;
        private bool _serverURLControlsEnabled = true;
        private IUCLIDConnectionSetting _selectedConnectionSetting;

        /// <summary>
        /// setPassword shows a password in the control, whose password box cannot be bound. The
        /// saved settings themselves are read by PrepareSavedConnectionStrings.
        /// </summary>
        public IUCLIDServerConnectOptionsViewModel(IToolboxSettingsService settingsService, Action<SecureString> setPassword)
        {
            _setPassword = setPassword;
        }

        public string ServerName { get => _serverName; set { _serverName = value; RaisePropertyChanged(nameof(ServerName)); } }
        public string Port { get => _port; set { _port = value; RaisePropertyChanged(nameof(Port)); } }
        public string Username { get => _username; set { _username = value; RaisePropertyChanged(nameof(Username)); } }
        public SecureString Password { get; set; }

        public bool ServerURLControlsEnabled
        {
            get => _serverURLControlsEnabled;
            set { _serverURLControlsEnabled = value; RaisePropertyChanged(nameof(ServerURLControlsEnabled)); }
        }

        /// <summary>
        /// Fills server, port and user from the setting. A saved setting holds no password, so the
        /// one typed for another server is cleared.
        /// </summary>
        public IUCLIDConnectionSetting SelectedConnectionSetting
        {
            get => _selectedConnectionSetting;
            set
            {
                _selectedConnectionSetting = value;
                if (value != null)
                {
                    ServerName = value.IUCLIDServer;
                    Port = value.Port;
                    Username = value.Username;
                    Password = new SecureString();
                    _setPassword(Password);
                }
                RaisePropertyChanged(nameof(SelectedConnectionSetting));
            }
        }
    }
}
