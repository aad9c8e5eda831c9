/*
 * A bindable piece of text with a checked flag; each setter raises its change notification on
 * every assignment, even when the value is unchanged.
 */
using Prism.Mvvm;

namespace Toolbox.Client.WPFClient.Dialogs.IUCLIDImportWizard.ViewModel
{
    public class CheckableStringItem : BindableBase
    {
        public CheckableStringItem(string s)
        {
            _text = s;
        }

        bool _isChecked;
        public bool IsChecked
        {
            get => _isChecked;
            set { _isChecked = value; RaisePropertyChanged(nameof(IsChecked)); }
        }

        string _text;
        public string Text
        {
            get => _text;
            set { _text = value; RaisePropertyChanged(nameof(Text)); }
        }
    }
}
