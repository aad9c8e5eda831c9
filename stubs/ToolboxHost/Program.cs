// The host stand-in program, the start: it composes the wizard plug-in through MEF over the
// wizard's assembly and the host's own service exports, as the Toolbox client does, and shows it,
// again after each finished import.
// "filter" shows the data filter editor instead, "clauses" the clause editor.
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Windows;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.Controls;
using Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel;
using Toolbox.Server.Business.IUCLID6RestApiClient;

namespace ToolboxHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Iuclid6RestApiClient.DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Iuclid6RestApiClient.DataFolder ?? "");
            using (CompositionContainer container = CreateContainer())
            {
                switch (args.FirstOrDefault())
                {
                    case "filter":
                        new DataFilterEditorWindow().ShowDialog();
                        break;
                    case "clauses":
                        new Window { Title = "Data point filter", Width = 600, Height = 500, Content = new DataPointFilter { DataContext = new DataPointFilterClausesListViewModel() } }.ShowDialog();
                        break;
                    default:
                        // a fresh wizard after each finished import, so the new database can be updated
                        while (container.GetExportedValue<IUCLIDImportWindow>().ShowDialog() == true) { }
                        break;
                }
            }
        }

        public static CompositionContainer CreateContainer()
        {
            return new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(IUCLIDImportWindow).Assembly),
                new AssemblyCatalog(typeof(Program).Assembly)));
        }
    }
}
