/*
 * Code-behind that only loads this user control's XAML layout.
 */
using System.Windows.Controls;

namespace PelraLix.MVVM.View
{
    public partial class AccountView : UserControl
    {
        public AccountView()
        {
            InitializeComponent();
        }
    }
}
