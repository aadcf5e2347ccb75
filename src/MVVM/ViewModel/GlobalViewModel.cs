/*
 * One shared instance, Instance, carries the state that several view models read through their
 * Global property. That state covers the selected server, connection flags and labels, recent
 * servers, split-tunnel domains, the located device and the subscription answer. Each property
 * raises PropertyChanged so bound views update. Protocol, split tunnelling and kill switch are
 * read from saved Settings on every access, not cached, and raise no notifications. The
 * kill-switch Firewall object lives here, so its IsFirewallEnabled flag is shared.
 */
using PelraLix.Core;
using PelraLix.Enums;
using PelraLix.MVVM.Model;
using PelraLix.Properties;
using System.Collections.ObjectModel;

namespace PelraLix.MVVM.ViewModel
{
    /// <summary>
    /// The state that every screen and connection shares.
    /// </summary>
    public class GlobalViewModel : ViewModelBase
    {
        /// <summary>
        /// Created by the static initializer, so every view model that reads Instance gets the same
        /// object.
        /// </summary>
        public static GlobalViewModel Instance { get; } = new GlobalViewModel();

        /// <summary>
        /// Firewall uses this as the rule's name, and Disable removes rules by this name, so it
        /// must stay the same from Enable to Disable.
        /// </summary>
        public const string ApplicationName = "PelraLix";

        /// <summary>
        /// Reads Settings on each call, so a saved change applies at the next read. Bindings are
        /// not told of the change.
        /// </summary>
        public static ProtocolEnum Protocol => Settings.Default.Protocol;

        public static SplitTunnelingOptionsEnum SplitTunnelingOption => Settings.Default.SplitTunneling;

        public static bool IsKillSwitchEnabled => Settings.Default.KillSwitch;

        /// <summary>
        /// A single Firewall for the process, so IsFirewallEnabled reflects the Enable and Disable
        /// calls made through this instance.
        /// </summary>
        public Firewall Firewall { get; } = new Firewall();

        private ObservableCollection<string> _splitDomains;
        public ObservableCollection<string> SplitDomains
        {
            get { return _splitDomains; }
            set { _splitDomains = value; OnPropertyChanged("SplitDomains"); }
        }

        private ServerItemModel _selectedServer;
        public ServerItemModel SelectedServer
        {
            get { return _selectedServer; }
            set { _selectedServer = value; OnPropertyChanged("SelectedServer"); }
        }

        private bool _isUpdateAvailable;
        public bool IsUpdateAvailable
        {
            get { return _isUpdateAvailable; }
            set { _isUpdateAvailable = value; OnPropertyChanged("IsUpdateAvailable"); }
        }

        private ConnectionStatusEnum _connectionStatus;
        public ConnectionStatusEnum ConnectionStatus
        {
            get { return _connectionStatus; }
            set { _connectionStatus = value; OnPropertyChanged("ConnectionStatus"); }
        }

        private string _labelConnectionStatus;
        public string LabelConnectionStatus
        {
            get { return _labelConnectionStatus; }
            set { _labelConnectionStatus = value; OnPropertyChanged("LabelConnectionStatus"); }
        }

        private string _protectedStatus;
        public string ProtectedStatus
        {
            get { return _protectedStatus; }
            set { _protectedStatus = value; OnPropertyChanged("ProtectedStatus"); }
        }

        private bool _isConnecting;
        public bool IsConnecting
        {
            get { return _isConnecting; }
            set { _isConnecting = value; OnPropertyChanged("IsConnecting"); }
        }

        private bool _isConnected;
        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; OnPropertyChanged("IsConnected"); }
        }

        private ObservableCollection<ServerItemModel> _recentServers;
        public ObservableCollection<ServerItemModel> RecentServers
        {
            get { return _recentServers; }
            set { _recentServers = value; OnPropertyChanged("RecentServers"); }
        }

        /// <summary>
        /// Holds the whole located position with coordinates, not just an address. MainViewModel
        /// sets it, and it stays null when that lookup fails.
        /// </summary>
        private LocationModel _localNetworkIP;
        public LocationModel LocalNetworkIP
        {
            get { return _localNetworkIP; }
            set { _localNetworkIP = value; OnPropertyChanged("LocalNetworkIP"); }
        }

        /// <summary>
        /// The whole reply envelope, set by App at startup and by LoginViewModel after sign-in. It
        /// stays null when App's request throws.
        /// </summary>
        private ApiResponse<SubscriptionModel> _verifySubscriptionModel;
        public ApiResponse<SubscriptionModel> VerifySubscriptionModel
        {
            get { return _verifySubscriptionModel; }
            set { _verifySubscriptionModel = value; OnPropertyChanged("VerifySubscriptionModel"); }
        }
    }
}
