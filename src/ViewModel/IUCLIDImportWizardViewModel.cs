/*
 * Holds the state of the import wizard's destination and connection steps. On construction it
 * lists the deletable databases and inventories of the Toolbox client. It keeps as importable only
 * those whose object info records a non-empty "Source IUCLID Server", so the user either picks one
 * of them or names a new database. CanSelectNextPage and CanFinish gate wizard navigation, and the
 * setters that affect them raise notifications for them. Connection details live in the server
 * options view model and can be filled from a test file named in the application settings.
 */
using RENDALOR.Toolbox.CS.Declarations.IUCLID6;
using RENDALOR.Toolbox.CS.Declarations.ToolboxObjectsMetadata;
using RENDALOR.Toolbox.HTReaderWriter.IUCLID6;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Security;
using Toolbox.Client.Declarations.Services;
using Toolbox.Client.WPFClient.Controls.IUCLIDConnectOptions.ViewModel;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Tools;
using Toolbox.Infrastructure;
using Toolbox.Infrastructure.Services;
using Toolbox.Infrastructure.Views;
using Toolbox.UI.WPF.Dialogs.QueryTool.Editors.ViewModels;
using System.ComponentModel.Composition;
using Toolbox.Infrastructure.Controllers;
using RENDALOR.Toolbox.CS.Declarations;
using System.IO;
using System.Windows;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel
{
    /// <summary>
    /// NonShared makes MEF build a fresh instance for each import, so wizard state does not carry
    /// over between runs.
    /// </summary>
    [Export(typeof(IUCLIDImportWizardViewModel))]    
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IUCLIDImportWizardViewModel : BindableBase
    {
        public string _newDataBaseName;

        public string NewDataBaseName
        {
            get
            {
                return this._newDataBaseName;
            }
            set
            {
                this._newDataBaseName = value;
                this.RaisePropertyChanged(nameof(NewDataBaseName));
                // Raised as well so the Next button's binding re-evaluates whenever the name
                // changes.
                this.RaisePropertyChanged(nameof(CanSelectNextPage));
            }
        }


        public ImportOperationStatistics stats = new ImportOperationStatistics();

        private bool _databaseSelectionExistingDatabase = false;
        public bool DatabaseSelectionExistingDatabase
        {
            get { return this._databaseSelectionExistingDatabase; }
            set { this._databaseSelectionExistingDatabase = value; this.RaisePropertyChanged(nameof(DatabaseSelectionExistingDatabase)); this.RaisePropertyChanged(nameof(CanSelectNextPage)); }
        }

        public bool ShowLogAfterImport { get; set; }

        public IUCLIDServerConnectOptionsViewModel IUCLIDServerConnectOptions { get; set; }
        /// <summary>
        /// Assigned from outside and receives the password as a SecureString; it must be set before
        /// UseIUCLIDTestFile is set or the options view model calls back.
        /// </summary>
        public Action<SecureString> _setPasswordAction;


        public SimpleDataPointFilterViewModel DataPointFiterVM = new SimpleDataPointFilterViewModel();


        private string _selectedExistingImportableDatabase;
        public string SelectedExistingImportableDatabase
        {
            get { return this._selectedExistingImportableDatabase; }
            // Raises only CanSelectNextPage, not its own property name.
            set { this._selectedExistingImportableDatabase = value; this.RaisePropertyChanged(nameof(this.CanSelectNextPage)); }
        }


      
        public static string IUCLIDTestFileName => ConfigurationManager.AppSettings["IUCLIDTestFile"];
        public static (string ServerName, string port, string username, string password, List<string> filterStrings) ReadIUCLIDTestFile()
        {
            // The first line is split on ':' into server, port, user name and password, and only
            // the first four parts are used; every other line becomes a filter string. A missing
            // file throws, and a first line with fewer than four parts throws
            // ArgumentOutOfRangeException.
            List<string> lines = File.ReadAllLines(IUCLIDTestFileName).ToList();
            List<string> connSettings = lines[0].Split(':').ToList();
            lines.RemoveAt(0);
            return (connSettings[0], connSettings[1], connSettings[2], connSettings[3], lines);
        }
        bool _useIUCLIDTestFile;
        public bool UseIUCLIDTestFile 
        {
            get => _useIUCLIDTestFile;
            set
            {
                _useIUCLIDTestFile = value;
                // Reads the test file on every set, whether the new value is true or false, and
                // overwrites the connection fields from it.
                var testFileSettings = ReadIUCLIDTestFile();
                IUCLIDServerConnectOptions.ServerName = testFileSettings.ServerName;
                IUCLIDServerConnectOptions.Port = testFileSettings.port;
                IUCLIDServerConnectOptions.Username = testFileSettings.username;
                // NetworkCredential turns the plain-text password into a SecureString for the
                // options view model.
                IUCLIDServerConnectOptions.Password = new System.Net.NetworkCredential("", testFileSettings.password).SecurePassword;
                _setPasswordAction(IUCLIDServerConnectOptions.Password);
                RaisePropertyChanged(nameof(UseIUCLIDTestFile));
            }
        }
        /// <summary>
        /// Visible only when the app setting names a file that exists.
        /// </summary>
        public Visibility ShowIUCLIDTestFileCheckBox => string.IsNullOrEmpty(IUCLIDTestFileName) || !File.Exists(IUCLIDTestFileName)  ? Visibility.Collapsed : Visibility.Visible ;        
                
        public List<string> ExistingInventories { get; set; }
        public ObservableCollection<string> ExistingImportableDatabases { get; set; }
        bool _connectionSettingsHaveBeenSet = false;

        [ImportingConstructor]
        public IUCLIDImportWizardViewModel(
            IImportInformer informer,
            IToolboxClientService client,
            IDialogService dialogService,
            IDocumentTree documentTree,
            IToolboxSettingsService settingsService
            )
        {
            // The lambda reads _setPasswordAction when it is called, so the field can be assigned
            // after construction.
            this.IUCLIDServerConnectOptions = new IUCLIDServerConnectOptionsViewModel(settingsService, pass=>_setPasswordAction(pass));
            IUCLIDServerConnectOptionsViewModel.PrepareSavedConnectionStrings(settingsService);
            this.ExistingImportableDatabases = new ObservableCollection<string>();
            var existingDbs = GetDbs(client);
            var existingInv = GetInventories(client);
            // Union drops captions that are in both lists.
            var dbOrInv = existingDbs.Union(existingInv);
            var dbOrInvWithServerInfo = dbOrInv.Where(dbname =>
            { 
                // Makes one GetObjectByName call per name; the query is deferred and runs once,
                // when the foreach below enumerates it.
                var dbInfo = client.GetObjectByName(dbname, typeof(DatabaseToolboxObjectInfo));
                var serverName = dbInfo.ObjectAbout.AdditionalInfo.FirstOrDefault(x => x.Label == "Source IUCLID Server")?.Value;
                return !String.IsNullOrEmpty(serverName);
            });
            foreach (var db in dbOrInvWithServerInfo)
                this.ExistingImportableDatabases.Add(db); 
            // Queries the client again instead of reusing existingInv.
            this.ExistingInventories = GetInventories(client).ToList(); 
        }

        public void CanFinishChanged()
        {
            RaisePropertyChanged(nameof(CanFinish));
        }

        /// <summary>
        /// Returns a deferred query, so each enumeration reads client.Client.Databases again; only
        /// entries that can be deleted are listed.
        /// </summary>
        public IEnumerable<string> GetDbs(IToolboxClientService client, bool debug = false)
        {

                return client.Client.Databases
                            .Where(n => n.CanBeDeleted)
                            .Select(db => db.Caption);

        }
        public IEnumerable<string> GetInventories(IToolboxClientService client, bool debug = false)
        {

                return client.Client.Inventories
                            .Where(n => n.CanBeDeleted)
                            .Select(db => db.Caption);
        }

        public bool CanSelectNextPage
        {
            get
            {
                // Existing mode needs a selected database and new mode needs a non-empty name; for
                // example existing mode with no selection gives false even if a new name was
                // typed.
                return (this.DatabaseSelectionExistingDatabase && !String.IsNullOrEmpty(this.SelectedExistingImportableDatabase))
                    | (!this.DatabaseSelectionExistingDatabase && !String.IsNullOrEmpty(this.NewDataBaseName));               
            }
        }

        /// <summary>
        /// The setter raises no change notification; call CanFinishChanged after setting it so
        /// bindings to CanFinish update.
        /// </summary>
        public bool ConnectionSettingsHaveBeenSet
        {
            get { return _connectionSettingsHaveBeenSet; }
            set { _connectionSettingsHaveBeenSet = value; }
        }

        /// <summary>
        /// True exactly when ConnectionSettingsHaveBeenSet is true.
        /// </summary>
        public bool CanFinish
        {
            get
            {
                if (!this.ConnectionSettingsHaveBeenSet) return false;
                return ConnectionSettingsHaveBeenSet;
            }
            
        }
    }
}
