namespace PelraLix.Core.Services.Dialog
{
    /// <summary>
    /// Represents a dialog window.
    /// </summary>
    /// <remarks>The <c>IDialogWindow</c> interface represents the basic structure and functionality of a dialog window, as used by this dialog service library.</remarks>
    public interface IDialogWindow
    {
        /// <summary>
        /// Gets or sets a value that indicates whether the dialog window's actions were accepted.
        /// </summary>
        /// <remarks>
        /// This property corresponds to the <c>DialogResult</c> of the underlying window object and can be <c>true</c>, <c>false</c>, or <c>null</c>.
        /// </remarks>
        public bool? DialogResult { get; set; }

        /// <summary>
        /// Gets or sets the data context for the dialog window.
        /// </summary>
        /// <remarks>
        /// This property enables simple data binding in WPF applications.
        /// </remarks>
        public object DataContext { get; set; }

        /// <summary>
        /// Opens the dialog window and returns the result of the dialog.
        /// </summary>
        /// <returns>A nullable value indicating whether the user accepted the dialog.</returns>
        public bool? ShowDialog();
    }
}
