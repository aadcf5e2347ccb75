/*
 * Carries a bindable description text for a close dialog.
 */
using PelraLix.Core;
using PelraLix.Core.Services.Dialog;

namespace PelraLix.MVVM.ViewModel
{
    public class CloseDialogViewModel : ViewModelBase
    {
        private string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }
    }
}
