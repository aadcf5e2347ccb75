using PelraLix.Core;
using PelraLix.Core.Services.Dialog;

namespace PelraLix.MVVM.ViewModel
{
    /// <summary>
    /// A dialog's title, message and the result it closes with.
    /// </summary>
    public abstract class DialogViewModelBase<T> : ViewModelBase
    {
        /// <summary>
        /// Title and message are fixed here; no setter changes them later.
        /// </summary>
        protected DialogViewModelBase(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; }

        public string Message { get; }

        /// <summary>
        /// DialogService reads this after ShowDialog returns, so it holds whatever
        /// CloseDialogWithResult last stored.
        /// </summary>
        public T DialogResult { get; private set; }

        public void CloseDialogWithResult(IDialogWindow dialog, T result)
        {
            // Stored before the window is closed, so the value is already in place when the dialog
            // ends.
            DialogResult = result;

            if (dialog != null)
            {
                dialog.DialogResult = true;
            }
        }
    }
}
