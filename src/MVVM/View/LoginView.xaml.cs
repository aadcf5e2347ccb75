/*
 * Sign-in form. Each password change is copied into LoginViewModel.Password. Because DataContext
 * is cast, it must be a LoginViewModel, or the handler throws InvalidCastException.
 */
using PelraLix.MVVM.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace PelraLix.MVVM.View
{
    public partial class LoginView : UserControl
    {
        public LoginView()
        {
            InitializeComponent();
        }

        // PasswordBox.Password can't be bound
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((LoginViewModel)DataContext).Password = PasswordBox.Password;
        }
    }
}
