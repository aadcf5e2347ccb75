/*
 * The window DialogService opens modally, with a dialog view model as DataContext.
 */
using PelraLix.Core.Services.Dialog;
using System.Windows;

namespace PelraLix.MVVM.View.Dialog
{
    public partial class DialogWindow : Window, IDialogWindow
    {
        public DialogWindow()
        {
            InitializeComponent();
        }
    }
}
