/*
 * Yes/no dialog: each command records Yes or No and closes the window passed as the command
 * parameter. Closing it any other way leaves DialogResult at the enum's default value.
 */
using PelraLix.Core;
using PelraLix.Core.Services.Dialog;
using System.Windows.Input;

namespace PelraLix.MVVM.ViewModel.Dialog
{
    public class ConfirmDialogViewModel : DialogViewModelBase<DialogResultsEnum>
    {
        public ConfirmDialogViewModel(string title, string message) : base(title, message)
        {
        }

        private RelayCommand _yesCommand;
        public ICommand YesCommand => _yesCommand ??= new RelayCommand(window => CloseDialogWithResult(window as IDialogWindow, DialogResultsEnum.Yes));

        private RelayCommand _noCommand;
        public ICommand NoCommand => _noCommand ??= new RelayCommand(window => CloseDialogWithResult(window as IDialogWindow, DialogResultsEnum.No));
    }
}
