/*
 * Holds an import log as text and offers a command that saves it to a file chosen in a save
 * dialog, suggesting IUCLIDImportLog.txt.
 */
using RENDALOR.UI.WPF.Tools.Dialogs;
using Prism.Commands;
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel
{
    public class LogFormDisplayViewModel
    {
        public String Log { get; set; }

        public LogFormDisplayViewModel() : this("test")
        {

        }

        public LogFormDisplayViewModel(string log)
        {
            this.Log = log;
        }

        public ICommand SaveToFileCommand
        {
            get
            {
                // A new command is built on each get. A cancelled dialog writes nothing, and write
                // errors are shown with the full exception text instead of being thrown.
                return new DelegateCommand(() =>
                {
                    string filePath;
                    if (FileDialog.SaveFile("IUCLIDImportLog.txt", ".txt", out filePath))
                    {
                        try
                        {
                            File.WriteAllText(filePath, Log);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("There was an error trying to save the file: " + e.ToString());
                        }
                    }
                });
            }
        }
    }
}
