/*
 * Main screen. MainViewModel gets Close as CloseAction, which the account view's close action
 * calls after stopping the connection timer.
 */
using PelraLix.MVVM.ViewModel;
using System.Windows;

namespace PelraLix.MVVM.View
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            var mainViewModel = new MainViewModel();
            mainViewModel.CloseAction = Close;
            DataContext = mainViewModel;
        }
    }
}
