using PelraLix.MVVM.ViewModel;

namespace PelraLix.Core.Services.Dialog
{
    /// <summary>
    /// Provides methods for creating dialog windows and options.
    /// </summary>
    /// <remarks>The <c>IDialogService</c> interface provides methods for creating dialog windows returning typed results. These dialogs can be used to receive user inputs or display messages.</remarks>
    public interface IDialogService
    {
        /// <summary>
        /// Opens a dialog with options, returning a user's result selection.
        /// </summary>
        /// <typeparam name="T">The type of the result produced by the <paramref name="viewModel"/>.</typeparam>
        /// <param name="viewModel">The view model of the dialog to open.</param>
        /// <returns>The user's selection in the dialog box represented as an object of type <c>T</c>.</returns>
        T OpenDialog<T>(DialogViewModelBase<T> viewModel);
    }
}
