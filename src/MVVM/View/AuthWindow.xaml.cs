/*
 * Hosts the sign-in screens. Its AuthViewModel gets Close as CloseAction, so the view model can
 * shut this window.
 */
using PelraLix.MVVM.ViewModel;
using System.Windows;

namespace PelraLix.MVVM.View
{
    public partial class AuthWindow : Window
    {
        public AuthWindow()
        {
            InitializeComponent();

            var authViewModel = new AuthViewModel();
            authViewModel.CloseAction = Close;
            DataContext = authViewModel;
        }
    }
}
