// The host stand-in's services, exported to the plug-in through MEF as the Toolbox client exports
// its own: the client service (connected to the in-memory Toolbox server stand-in), the settings
// (the host's App.config), and the shell services the wizard only takes.
using System;
using System.ComponentModel.Composition;
using System.Configuration;
using RENDALOR.Toolbox.CS.Declarations;
using RENDALOR.Toolbox.CS.Declarations.ToolboxObjectsMetadata;
using Toolbox.Client.Declarations.Services;
using Toolbox.Infrastructure;
using Toolbox.Infrastructure.Controllers;
using Toolbox.Infrastructure.Services;
using Toolbox.Infrastructure.Views;

namespace ToolboxHost
{
    [Export(typeof(IToolboxClientService))]
    public class HostToolboxClientService : IToolboxClientService
    {
        private readonly ToolboxServer _server = new ToolboxServer();

        public IToolboxServerClient Client => _server;

        public ToolboxObjectInfo GetObjectByName(string name, Type objectInfoType)
        {
            return objectInfoType == typeof(DatabaseToolboxObjectInfo) ? _server.DatabaseInfo(name) : null;
        }
    }

    [Export(typeof(IToolboxSettingsService))]
    public class HostSettingsService : IToolboxSettingsService
    {
        public string GetSetting(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }
    }

    [Export(typeof(IDialogService))]
    [Export(typeof(IDocumentTree))]
    [Export(typeof(IImportInformer))]
    public class HostShell : IDialogService, IDocumentTree, IImportInformer
    {
    }
}
