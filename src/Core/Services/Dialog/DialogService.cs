/*
 * Opens a DialogWindow bound to the view model modally on the UI thread, through the dispatcher.
 * It returns whatever result the view model recorded before the window closed.
 */
using PelraLix.MVVM.View.Dialog;
using PelraLix.MVVM.ViewModel;
using System.Windows;

namespace PelraLix.Core.Services.Dialog
{
    public class DialogService : IDialogService
    {
        public T OpenDialog<T>(DialogViewModelBase<T> viewModel)
        {
            return Application.Current.Dispatcher.Invoke(() =>
            {
                IDialogWindow window = new DialogWindow();
                window.DataContext = viewModel;
                window.ShowDialog();

                return viewModel.DialogResult;
            });
        }
    }
}
