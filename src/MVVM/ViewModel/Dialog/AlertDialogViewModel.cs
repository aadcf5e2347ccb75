/*
 * One-button alert dialog. Undefined is the only result it records, and its command closes the
 * window passed as the command parameter.
 */
using PelraLix.Core;
using PelraLix.Core.Services.Dialog;
using System.Windows.Input;

namespace PelraLix.MVVM.ViewModel.Dialog
{
    public class AlertDialogViewModel : DialogViewModelBase<DialogResultsEnum>
    {
        public AlertDialogViewModel(string title, string message) : base(title, message)
        {
        }

        private string _cancelButtonText = "Ok";
        public string CancelButtonText
        {
            get { return _cancelButtonText; }
            set { _cancelButtonText = value; OnPropertyChanged("CancelButtonText"); }
        }

        private RelayCommand _cancelCommand;
        /// <summary>
        /// If the parameter is not an IDialogWindow, as gives null, so the result is recorded but
        /// no window is closed.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ??= new RelayCommand(window => CloseDialogWithResult(window as IDialogWindow, DialogResultsEnum.Undefined));
    }
}
