/*
 * Checks IUCLIDImportWizardViewModel against the host's client and shell services. The first test
 * covers which existing databases can be updated and when the first page can move on. The second
 * covers filling the connection from the IUCLID test file.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel;
using Toolbox.General.IUCLID;
using Toolbox.General.Objects;
using ToolboxHost;
using Xunit;

namespace IUCLIDImportWizard.Tests
{
    /// <summary>The wizard's view model, built with the host's services as MEF builds it.</summary>
    public class WizardViewModelTests
    {
        private static IUCLIDImportWizardViewModel NewWizard(HostToolboxClientService client)
        {
            var shell = new HostShell();
            // The host shell fills three of the constructor's service parameters.
            return new IUCLIDImportWizardViewModel(shell, client, shell, shell, new HostSettingsService());
        }

        [Fact]
        public async Task OnlyImportedDeletableDatabasesCanBeUpdatedAndNextNeedsANameOrASelection()
        {
            var client = new HostToolboxClientService();
            var server = (ToolboxServer)client.Client;
            // Of these four, only "IUCLID inventory" has both flags true and a non-empty source
            // server, and it is the only one offered below.
            server.AddDatabase("Toolbox standard", false, false, new AdditionalInfoItem(ToolboxServer.SourceServerLabel, "http://localhost:8080"));
            server.AddDatabase("My database", false, true);
            server.AddDatabase("Unknown source", false, true, new AdditionalInfoItem(ToolboxServer.SourceServerLabel, ""));
            server.AddDatabase("IUCLID inventory", true, true, new AdditionalInfoItem(ToolboxServer.SourceServerLabel, "http://localhost:8080"));

            var wizard = NewWizard(client);

            Assert.Equal(new[] { "IUCLID inventory" }, wizard.ExistingImportableDatabases);
            // Next needs a name for a new database or, once an existing database is chosen, a
            // selection.
            Assert.False(wizard.CanSelectNextPage);
            wizard.NewDataBaseName = "New import";
            Assert.True(wizard.CanSelectNextPage);
            wizard.DatabaseSelectionExistingDatabase = true;
            Assert.False(wizard.CanSelectNextPage);
            wizard.SelectedExistingImportableDatabase = "IUCLID inventory";
            Assert.True(wizard.CanSelectNextPage);

            // An import session, as the window's ImportProc runs it, makes the new database updatable.
            var objects = new List<IUCLIDmodified> { new IUCLIDmodified("rs-1", DateTime.Now, DateTime.Now, IUCLIDIdType.ReferenceSubstance) };
            // Start, update check and commit run in this order, and only after the commit does the
            // new database count as importable.
            var session = await server.StartIUCLIDImportAsync("New import", "http://localhost:8080", "AllData", true, objects);
            await server.IUCLIDImportIncrementalUpdateCheckAsync(session.ImportSessionGuid, objects, DateTime.UtcNow);
            await server.CommitIUCLIDImportSessionAsync(session.ImportSessionGuid);

            // A new wizard reads the databases again and now offers the imported one after the
            // existing one.
            Assert.Equal(new[] { "IUCLID inventory", "New import" }, NewWizard(client).ExistingImportableDatabases);
        }

        [Fact]
        public void TestFileFillsTheConnectionAndListsTheObjectsToImport()
        {
            var wizard = NewWizard(new HostToolboxClientService());
            SecureString shown = null;
            // The wizard hands the password out through this action, so the test captures it here.
            wizard._setPasswordAction = password => shown = password;

            wizard.UseIUCLIDTestFile = true;

            var connection = wizard.IUCLIDServerConnectOptions;
            Assert.Equal(("localhost", "8080", "SuperUser"), (connection.ServerName, connection.Port, connection.Username));
            // NetworkCredential turns the SecureString back into plain text for the comparison.
            Assert.Equal("root", new NetworkCredential("", shown).Password);
            // ReadIUCLIDTestFile is static, so the uuids to import can be checked without the
            // wizard.
            Assert.Equal(new[] { "b1a2c3d4-e5f6-4a7b-8c9d-0e1f2a3b4c5d", "9c8d7e6f-1a2b-4c3d-8e9f-0a1b2c3d4e5f" }, IUCLIDImportWizardViewModel.ReadIUCLIDTestFile().filterStrings);
        }
    }
}
