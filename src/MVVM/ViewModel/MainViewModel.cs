/*
 * Drives the main window. The constructor builds the account view and starts a two-second timer
 * that polls OysterConnectionManager. Load then locates the device, creates and shows
 * ConnectViewModel, and checks for an update. ConnectViewModel's unauthorized and update callbacks
 * run AccountViewModel's logout and update-check commands. The account view's close action stops
 * the timer before closing the window.
 */
using PelraLix.Core;
using PelraLix.Core.OysterConnection;
using PelraLix.Core.Services;
using System;
using System.Windows.Input;
using System.Windows.Threading;

namespace PelraLix.MVVM.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        public GlobalViewModel Global { get; } = GlobalViewModel.Instance;
        public Action CloseAction { get; set; }

        public AccountViewModel AccountViewModel { get; }

        private ConnectViewModel _connectViewModel;
        public ConnectViewModel ConnectViewModel
        {
            get { return _connectViewModel; }
            set { _connectViewModel = value; OnPropertyChanged("ConnectViewModel"); }
        }

        private object _currentView;
        public object CurrentView
        {
            get { return _currentView; }
            set { _currentView = value; OnPropertyChanged("CurrentView"); }
        }

        private RelayCommand _connectViewCommand;
        public ICommand ConnectViewCommand => _connectViewCommand ??= new RelayCommand(o => CurrentView = ConnectViewModel);

        private RelayCommand _accountViewCommand;
        public ICommand AccountViewCommand => _accountViewCommand ??= new RelayCommand(o => CurrentView = AccountViewModel);

        /// <summary>
        /// A DispatcherTimer ticks on the UI thread, so the handler can set bound properties
        /// directly.
        /// </summary>
        private readonly DispatcherTimer _connectionTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };

        public MainViewModel()
        {
            AccountViewModel = new AccountViewModel
            {
                CloseAction = () =>
                {
                    // Stopped first so no tick runs after the window closes.
                    _connectionTimer.Stop();
                    CloseAction?.Invoke();
                }
            };

            _connectionTimer.Tick += ConnectionTimer_Tick;
            _connectionTimer.Start();

            // Load is async void, so the constructor returns before it finishes. Until
            // ConnectViewModel exists, each tick returns early.
            Load();
        }

        private async void Load()
        {
            // the servers' distances are computed from where this device is
            try
            {
                // A failed lookup leaves LocalNetworkIP as it was, null on first load, and the
                // view is still built.
                Global.LocalNetworkIP = (await new HttpRequest(false).GetLocation()).Data;
            }
            catch (Exception)
            {
            }

            // Created only after the location attempt ends, successful or not.
            ConnectViewModel = new ConnectViewModel
            {
                UnauthorizedAction = () => AccountViewModel.LogoutCommand.Execute(null),
                CheckUpdateAction = () =>
                {
                    CurrentView = AccountViewModel;
                    AccountViewModel.CheckUpdateCommand.Execute(null);
                }
            };
            CurrentView = ConnectViewModel;

            // Check also returns false when it fails, so no update is flagged then.
            ConnectViewModel.IsUpdateAvailable = await new AppUpdateService().Check();
        }

        private void ConnectionTimer_Tick(object sender, EventArgs e)
        {
            if (ConnectViewModel == null)
            {
                return;
            }

            var isActive = OysterConnectionManager.IsAvailableNetworkActive();
            // Writes only when the polled state differs. For example, while connecting with no
            // active network, nothing changes, so IsConnecting stays true until the state flips.
            if (isActive != ConnectViewModel.IsConnected)
            {
                ConnectViewModel.IsConnected = isActive;
                ConnectViewModel.IsConnecting = false;
            }
        }
    }
}
