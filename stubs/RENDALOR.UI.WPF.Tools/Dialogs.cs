// Stand-in for the RENDALOR.UI.WPF.Tools library: a dialog window with OK and Cancel around its
// content, and the save-file dialog.
using System.Windows;
using System.Windows.Controls;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace RENDALOR.UI.WPF.Tools.Dialogs
{
    /// <summary>
    /// A window that shows its content above an OK and a Cancel button: OK closes it with
    /// DialogResult true, Cancel (or Escape) with false.
    /// </summary>
    public class OkCancelDialog : Window
    {
        static OkCancelDialog()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OkCancelDialog), new FrameworkPropertyMetadata(typeof(OkCancelDialog)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_OK") is Button ok)
                ok.Click += (sender, e) => DialogResult = true;
        }
    }

    public static class FileDialog
    {
        /// <summary>
        /// Asks where to save a file, offering defaultName; false when the user cancels.
        /// </summary>
        public static bool SaveFile(string defaultName, string extension, out string filePath)
        {
            Microsoft.Win32.SaveFileDialog dialog = new Microsoft.Win32.SaveFileDialog
            {
                FileName = defaultName,
                DefaultExt = extension,
                Filter = "*" + extension + "|*" + extension + "|*.*|*.*"
            };
            bool saved = dialog.ShowDialog() == true;
            filePath = saved ? dialog.FileName : null;
            return saved;
        }
    }
}
