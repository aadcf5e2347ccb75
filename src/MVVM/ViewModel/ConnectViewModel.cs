/*
 * Backs the connect screen. It fetches the server list and the news when created, exposes both to
 * WPF bindings through change-notifying properties, and turns user commands into connect,
 * disconnect, favourite, search and reload actions. Connection state (selected server, status,
 * connected and connecting flags) lives on the shared GlobalViewModel singleton, so the properties
 * that wrap it read and write that shared instance. Setting IsConnected or IsConnecting runs
 * UpdateLabels, which recomputes ConnectionStatus so that it names the action the connect button
 * offers. LoadServers measures each server's distance from the device, builds the filterable view,
 * restores the saved or nearest server and may auto-connect; ConnectVPN saves the chosen server
 * and the recent list after a successful start.
 */
using PelraLix.Core;
using PelraLix.Core.OysterConnection;
using PelraLix.Core.Services.Dialog;
using PelraLix.Enums;
using PelraLix.Helpers;
using PelraLix.MVVM.Model;
using PelraLix.MVVM.View.Dialog;
using PelraLix.MVVM.ViewModel.Dialog;
using PelraLix.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Application = System.Windows.Application;

namespace PelraLix.MVVM.ViewModel
{
    public class ConnectViewModel : ViewModelBase
    {
        /// <summary>
        /// Shows the alert dialogs for blocked protocols, a missing selection and connection
        /// errors.
        /// </summary>
        IDialogService _dialogService;
        /// <summary>
        /// Shared singleton: every connection-related property below reads and writes through it,
        /// so all holders of the instance see the same values.
        /// </summary>
        public GlobalViewModel Global { get; } = GlobalViewModel.Instance;
        public MainViewModel MainViewModel { get; }
        private string _searchText;
        private bool? _isSearchingInvert;
        private ICollectionView _serverCollection;
        private List<ServerItemModel> _streamingServers;
        private List<ServerItemModel> _smartLocation;
        private ObservableCollection<ServerItemModel> _serverResponse;
        private bool? _isLoading;
        /// <summary>
        /// Starts true, matching the empty search box before any text is typed.
        /// </summary>
        private bool? _isSearching = true;
        private bool? _disableListView;
        private bool? _serverLoadError = false;
        private ObservableCollection<NewsModel> _newsItems;
        private int? _showNewsItemId = 0;
        private int _startIndex = 0;
        private NewsModel _activeNewsItem;
        /// <summary>
        /// Invoked when the server request fails with UnauthorizedAccessException; nothing happens
        /// if it is left unset.
        /// </summary>
        public Action UnauthorizedAction { get; set; }
        /// <summary>
        /// Run by CheckUpdateCommand; does nothing when unset.
        /// </summary>
        public Action CheckUpdateAction { get; set; }

        /// <summary>
        /// Both loaders are async void, so the constructor returns before servers or news arrive;
        /// their results appear later through property change notifications.
        /// </summary>
        public ConnectViewModel()
        {
            _dialogService = new DialogService();
            LoadServers();
            LoadNews();
        }

        public ServerItemModel SelectedServer
        {
            get => Global.SelectedServer;
            set
            {
                Global.SelectedServer = value;
                OnPropertyChanged("SelectedServer");
            }
        }

        public bool? IsUpdateAvailable
        {
            get => Global.IsUpdateAvailable;
            set
            {
                Global.IsUpdateAvailable = (bool)value;
                OnPropertyChanged("IsUpdateAvailable");
            }
        }

        public string SearchText
        {
            get => _searchText;
            set
            {
                _searchText = value;

                OnPropertyChanged("SearchText");
                // IsSearching is true while the box is empty and IsSearchingInvert holds its
                // negation, so bindings can show either state.
                IsSearching = string.IsNullOrEmpty(value);
                IsSearchingInvert = IsSearching == null ? null : !IsSearching;

                if (ServerCollection != null)
                {
                    // Reassigning the predicate makes the view re-check every item against the new
                    // text. Before LoadServers has built the view it is null, and LoadServers
                    // applies any pending search itself.
                    ServerCollection.Filter = new Predicate<object>(Filter);
                }
            }
        }

        public bool? IsSearchingInvert
        {
            get => _isSearchingInvert;
            set
            {
                _isSearchingInvert = value;
                OnPropertyChanged("IsSearchingInvert");
            }
        }

        public ConnectionStatusEnum ConnectionStatus
        {
            get => Global.ConnectionStatus;
            set
            {
                Global.ConnectionStatus = value;
                OnPropertyChanged("ConnectionStatus");
            }
        }
        public string LabelConnectionStatus
        {
            // Falls back to "Not Connected" until UpdateLabels first writes a label.
            get => Global.LabelConnectionStatus ?? "Not Connected";
            set
            {
                Global.LabelConnectionStatus = value;
                OnPropertyChanged("LabelConnectionStatus");
            }
        }

        public string ProtectedStatus
        {
            get => Global.ProtectedStatus;
            set
            {
                Global.ProtectedStatus = value;
                OnPropertyChanged("ProtectedStatus");
            }
        }

        /// <summary>
        /// Default view over ServerResponse, built by LoadServers and cleared on reload; the search
        /// filter is attached to it.
        /// </summary>
        public ICollectionView ServerCollection
        {
            get => _serverCollection;
            set
            {
                _serverCollection = value;
                OnPropertyChanged("ServerCollection");
            }
        }

        public List<ServerItemModel> StreamingServers
        {
            get => _streamingServers;
            set
            {
                _streamingServers = value;
                OnPropertyChanged("StreamingServers");
            }
        }

        public List<ServerItemModel> SmartLocation
        {
            get => _smartLocation;
            set
            {
                _smartLocation = value;
                OnPropertyChanged("SmartLocation");
            }
        }

        public ObservableCollection<ServerItemModel> ServerResponse
        {
            get => _serverResponse;
            set
            {
                _serverResponse = value;
                OnPropertyChanged("ServerResponse");
            }
        }

        public ObservableCollection<NewsModel> NewsItems
        {
            get => _newsItems;
            set
            {
                _newsItems = value;
                OnPropertyChanged("NewsItems");
            }
        }

        public bool? IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                OnPropertyChanged("IsLoading");
            }
        }

        public bool? IsSearching
        {
            get => _isSearching;
            set
            {
                _isSearching = value;
                OnPropertyChanged("IsSearching");
            }
        }

        public bool IsConnecting
        {
            get => Global.IsConnecting;
            set
            {
                Global.IsConnecting = value;
                OnPropertyChanged("IsConnecting");
                // Status and label are recomputed from both flags after every change, so setting
                // this flag also changes ConnectionStatus.
                UpdateLabels();
            }
        }

        public bool IsConnected
        {
            get => Global.IsConnected;
            set
            {
                Global.IsConnected = value;
                OnPropertyChanged("IsConnected");
                UpdateLabels();
            }
        }

        public bool? DisableListView
        {
            get => _disableListView;
            set
            {
                _disableListView = value;
                OnPropertyChanged("DisableListView");
            }
        }

        public bool? ServerLoadError
        {
            get => _serverLoadError;
            set
            {
                _serverLoadError = value;
                OnPropertyChanged("ServerLoadError");
            }
        }

        public int? ShowNewsItemId
        {
            get => _showNewsItemId;
            set
            {
                _showNewsItemId = value;
                OnPropertyChanged("ShowNewsItemId");
            }
        }

        public NewsModel ActiveNewsItem
        {
            get => _activeNewsItem;
            set
            {
                _activeNewsItem = value;
                OnPropertyChanged("ActiveNewsItem");
            }
        }

        /// <summary>
        /// Index into NewsItems of the item the rotation timer shows; advanced by Timer_Tick.
        /// </summary>
        public int StartIndex
        {
            get { return _startIndex; }
            set { _startIndex = value; OnPropertyChanged("StartIndex"); }
        }

        private RelayCommand clearSearchTextCommand;
        public ICommand ClearSearchTextCommand
        {
            get
            {
                return clearSearchTextCommand ?? (clearSearchTextCommand = new RelayCommand(ClearSearchTextCommandExecute));
            }
        }

        private void ClearSearchTextCommandExecute(object obj)
        {
            SearchText = string.Empty;
        }

        private RelayCommand favouriteCommand;
        public ICommand FavouriteCommand
        {
            get
            {
                return favouriteCommand ?? (favouriteCommand = new RelayCommand(FavouriteCommandExecute));
            }
        }

        /// <summary>
        /// Flips the flag before the request so the UI updates at once; if the request throws, the
        /// previous value is restored.
        /// </summary>
        private async void FavouriteCommandExecute(object obj)
        {
            var server = (ServerItemModel)obj;

            bool originalFavoriteState = server.IsFavourited;
            server.IsFavourited = !server.IsFavourited;

            var api = new HttpRequest(true);

            try
            {
                await api.Favorite(server);
            }
            catch (Exception ex)
            {
                server.IsFavourited = originalFavoriteState;
                
                if (!string.IsNullOrWhiteSpace(ex.Message))
                {
                    var result = ex.Message.TrimStart();
                    if ((result.StartsWith("{") || result.StartsWith("[")) && 
                        !result.StartsWith("Error", StringComparison.OrdinalIgnoreCase) &&
                        !result.StartsWith("Exception", StringComparison.OrdinalIgnoreCase))
                    {
                        try
                        {
                            // Verify it's actually valid JSON before parsing
                            _ = Newtonsoft.Json.JsonConvert.DeserializeObject<ApiResponse<string>>(ex.Message);
                            return;
                        }
                        catch (Newtonsoft.Json.JsonException)
                        {
                            return;
                        }
                        catch
                        {
                            return;
                        }
                    }
                }
            }
        }

        private RelayCommand _closeUpdateNotificationCommand;
        public ICommand CloseUpdateNotificationCommand
        {
            get
            {
                return _closeUpdateNotificationCommand ?? (_closeUpdateNotificationCommand = new RelayCommand(CloseUpdateNotificationCommandExecute));
            }
        }

        private void CloseUpdateNotificationCommandExecute(object obj)
        {
            IsUpdateAvailable = false;
        }

        private RelayCommand _checkUpdateCommand;
        public ICommand CheckUpdateCommand
        {
            get
            {
                return _checkUpdateCommand ?? (_checkUpdateCommand = new RelayCommand(CheckUpdateCommandExecute));
            }
        }

        private void CheckUpdateCommandExecute(object obj)
        {
            CheckUpdateAction?.Invoke();
        }

        private RelayCommand _reloadServerCommand;
        public ICommand ReloadServerCommand
        {
            get
            {
                return _reloadServerCommand ?? (_reloadServerCommand = new RelayCommand(ReloadServerCommandExecute, CanReloadServerCommandExecute));
            }
        }

        /// <summary>
        /// Set while a reload is running. It blocks a second reload and tells LoadServers that
        /// IsLoading is already true; LoadServers clears it on success and in both catch blocks.
        /// </summary>
        private bool _isReloading = false;

        private bool CanReloadServerCommandExecute(object arg)
        {
            return !_isReloading && IsLoading != true;
        }

        private void ReloadServerCommandExecute(object obj)
        {
            // Repeats the CanExecute check, so a direct call made while a load is running does
            // nothing.
            if (_isReloading || IsLoading == true)
            {
                return;
            }

            _isReloading = true;
            ServerLoadError = false;
            IsLoading = true;
            // Emptying the lists and the view first makes the UI show the loading state instead of
            // the previous servers.
            ServerResponse = new ObservableCollection<ServerItemModel>();
            SmartLocation = null;
            StreamingServers = null;
            ServerCollection = null;

            LoadServers();
        }

        private RelayCommand selectedItemCommand;
        public ICommand SelectedItemCommand
        {
            get
            {
                return selectedItemCommand ?? (selectedItemCommand = new RelayCommand(SelectedItemCommandExecute));
            }
        }

        /// <summary>
        /// UpdateLabels sets ConnectionStatus to Disconnect while connected, so that value means a
        /// connection is up.
        /// </summary>
        private void SelectedItemCommandExecute(object obj)
        {
            if (ConnectionStatus == ConnectionStatusEnum.Disconnect) // to prevent switching server while being connected
            {
                return;
            }

            var server = (ServerItemModel)obj;
            SelectedServer = server;
        }

        private RelayCommand connectCommand;
        public ICommand ConnectCommand
        {
            get
            {
                return connectCommand ?? (connectCommand = new RelayCommand(ConnectCommandExecute));
            }
        }

        /// <summary>
        /// Dispatches on IsConnected together with ConnectionStatus. Connect while not connected
        /// starts a connection, Disconnect while connected tears it down, and Connecting while not
        /// yet connected cancels the attempt. Any other pairing is handled as a disconnect.
        /// </summary>
        private void ConnectCommandExecute(object obj)
        {
            // not connected
            if (!IsConnected && ConnectionStatus == ConnectionStatusEnum.Connect)
            {
                ConnectVPN();
            }
            else if (IsConnected && ConnectionStatus == ConnectionStatusEnum.Disconnect)
            {
                DisconnectVPN();
                // Clearing both flags makes UpdateLabels set ConnectionStatus back to Connect and
                // the label to Not Connected.
                IsConnecting = false;
                IsConnected = false;
                Global.IsConnected = false;
            }
            else if(!IsConnected && ConnectionStatus == ConnectionStatusEnum.Connecting)
            {
                ConnectionStatus = ConnectionStatusEnum.Disconnecting;

                if (GlobalViewModel.IsKillSwitchEnabled && Global.Firewall.IsFirewallEnabled) 
                    Global.Firewall.Disable();

                DisconnectVPN();
                IsConnecting = false;
                IsConnected = false;
                Global.IsConnected = false;
            }
            else // unknown state. try to disconnect
            {
                IsConnected = false;
                Global.IsConnected = false;
                DisconnectVPN();
            }
        }

        /// <summary>
        /// Marks the state as Disconnecting and turns the firewall on if the kill switch is enabled
        /// and the firewall is off. It then asks a new OysterConnectionManager's connection to
        /// disconnect and sets the status back to Connect. A null Connection skips the disconnect
        /// call but still resets the status.
        /// </summary>
        public void DisconnectVPN()
        {
            ConnectionStatus = ConnectionStatusEnum.Disconnecting;

            var connectionManager = new OysterConnectionManager(this);

            if (GlobalViewModel.IsKillSwitchEnabled && !Global.Firewall.IsFirewallEnabled)
            {
                Global.Firewall.Enable();
            }

            connectionManager.Connection?.Disconnect();
            
            ConnectionStatus = ConnectionStatusEnum.Connect;
        }

        /// <summary>
        /// Called from the constructor and from ReloadServerCommand. On a reload the caller has
        /// already set IsLoading, so it is set here only for a first load.
        /// </summary>
        public async void LoadServers()
        {
            if (!_isReloading)
            {
                IsLoading = true;
            }

            var api = new HttpRequest(true);

            try
            {
                var response = await api.GetServers();
                ServerResponse = new ObservableCollection<ServerItemModel>();

                // distanceList is filled in the same order as response.Data, so the second loop
                // can pair the two by index i.
                List<double> distanceList = new List<double>();
                double distance = 0;

                // saving all distances from current device to different servers
                // required closest server according to current distance
                foreach (var item in response.Data)
                {
                    // Without a known device location, distance is never computed and stays 0 for
                    // every server.
                    if (Global.LocalNetworkIP != null)
                    {
                        distance = SmartConnectDistance.distance(Global.LocalNetworkIP.Lat,
                                           Global.LocalNetworkIP.Lon,
                                           item.Latitude,
                                           item.Longitude, 'M');
                    }

                    distanceList.Add(distance);
                }

                int i = 0;
                foreach (var item in response.Data)
                {
                    // Example: with three servers and distances [120, 40, 40], item 0 gets 120 and
                    // items 1 and 2 get 40.
                    item.Distance = distanceList[i];
                    ServerResponse.Add(item);
                    i++;
                }

                IsLoading = false;
                _isReloading = false;
                ServerLoadError = false;
                // Keeps servers whose Tags contain the exact string "streaming".
                StreamingServers = response.Data.Where(x => x.Tags.Contains("streaming")).ToList();

                // Rebuilt from the saved IDs in saved order; IDs missing from the fresh response
                // are dropped.
                Global.RecentServers = new ObservableCollection<ServerItemModel>();

                StringCollection RecentServersSetting = Settings.Default.RecentServers;
                if (RecentServersSetting != null)
                    foreach (string n in RecentServersSetting)
                    {
                        int ID = Convert.ToInt32(n);
                        var server = response.Data.FirstOrDefault(x => x.ID == ID);

                        if (server != null)
                            Global.RecentServers.Add(server);
                    }

                // A search typed before loading finished is applied to the new view here.
                ServerCollection = CollectionViewSource.GetDefaultView(ServerResponse);

                if (ServerCollection != null && !string.IsNullOrEmpty(SearchText))
                {
                    ServerCollection.Filter = new Predicate<object>(Filter);
                }

                // SmartLocation is built only when the location lookup has a Query, and it holds
                // every server tied for the shortest distance. Example: distances [120, 40, 40]
                // give a minimum of 40 and two entries.
                if (Global.LocalNetworkIP?.Query != null)
                {
                    var shortDistance = distanceList.Min();
                    SmartLocation = ServerResponse.Where(s => s.Distance == shortDistance).ToList();
                }

                // Selection priority: first the server saved by the last successful ConnectVPN, if
                // it is still listed and its ID is not 0, otherwise the first nearest server. If
                // neither exists, the current selection is left as it is.
                var selectedServerModel = response.Data.Where(x => x.ID == Settings.Default.SelectedServer).FirstOrDefault();
                if (selectedServerModel != null && Settings.Default.SelectedServer != 0)
                {
                    SelectedServer = selectedServerModel;
                }
                else if(SmartLocation != null && SmartLocation.Count > 0)
                {
                    SelectedServer = SmartLocation.FirstOrDefault();
                }

                // Auto-connects on launch only when no connection is up or in progress, so a
                // reload while connected does not start another one.
                if (!IsConnected 
                    && ConnectionStatus != ConnectionStatusEnum.Connecting 
                    && Settings.Default.ConnectOnLaunch)
                {
                    ConnectVPN();
                }
            }
            catch (UnauthorizedAccessException)
            {
                // UnauthorizedAccessException goes to UnauthorizedAction without setting
                // ServerLoadError; any other failure shows the load error state instead.
                IsLoading = false;
                _isReloading = false; // reset flag on early exit
                UnauthorizedAction?.Invoke();
            }
            catch (Exception)
            {
                IsLoading = false;
                _isReloading = false; // reset flag on early exit
                ServerLoadError = true;
            }
        }

        /// <summary>
        /// Keeps the saved recent list at three IDs, newest first, mirrored in
        /// Global.RecentServers. Example: saved [5, 9, 12] and selecting server 7 removes index 2
        /// and inserts at the front, giving [7, 5, 9]. A server already in the list changes
        /// nothing, not even its position. The setting is only assigned here; ConnectVPN saves it
        /// afterwards.
        /// </summary>
        private void UpdateRecentServers()
        {
            var recentServersSetting = Settings.Default.RecentServers ?? new StringCollection();

            if (!recentServersSetting.Contains(SelectedServer?.ID.ToString()))
            {
                if (recentServersSetting.Count > 2)
                {
                    recentServersSetting.RemoveAt(2);
                }

                if (Global.RecentServers?.Count > 2)
                    Global.RecentServers?.RemoveAt(2);

                recentServersSetting.Insert(0, SelectedServer?.ID.ToString());
                Global.RecentServers?.Insert(0, SelectedServer);
            }

            Settings.Default.RecentServers = recentServersSetting;
        }

        /// <summary>
        /// Maps the flags to a status: connected gives Disconnect and "Connected", connecting gives
        /// Connecting and "Connecting", otherwise Connect and "Not Connected". IsConnected takes
        /// precedence over IsConnecting.
        /// </summary>
        private void UpdateLabels()
        {
            if (IsConnected)
            {
                ConnectionStatus = ConnectionStatusEnum.Disconnect;
                LabelConnectionStatus = "Connected";
            }
            else if (IsConnecting == true)
            {
                ConnectionStatus = ConnectionStatusEnum.Connecting;
                LabelConnectionStatus = "Connecting";
            }
            else
            {
                ConnectionStatus = ConnectionStatusEnum.Connect;
                LabelConnectionStatus = "Not Connected";
                DisableListView = true;
            }

            // In every branch DisableListView ends up as the negation of IsConnected.
            DisableListView = !IsConnected;
        }

        /// <summary>
        /// With search text, keeps servers whose name, region name or country name contains it,
        /// ignoring case; items that are not servers are hidden. An empty search keeps everything.
        /// Example: "ger" matches a server whose country name is Germany.
        /// </summary>
        private bool Filter(object obj)
        {
            if (!string.IsNullOrEmpty(SearchText))
            {
                var server = obj as ServerItemModel;
                return server != null && (server.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                               || server.Region.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                               || server.Country.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase));
            }

            return true;
        }

        /// <summary>
        /// Refuses L2TP, PPTP and a missing selection by showing a dialog. Otherwise it sets
        /// Connecting, then asks a new OysterConnectionManager's connection to start. An
        /// InvalidOperationException from Connect resets every state flag and shows its message,
        /// leaving the settings untouched.
        /// </summary>
        public void ConnectVPN()
        {
            switch (GlobalViewModel.Protocol)
            {
                // not processing L2TP/PPTP
                case ProtocolEnum.L2TP:
                case ProtocolEnum.PPTP:
                    var messageDialog = new AlertDialogViewModel(GlobalViewModel.ApplicationName, "L2TP and PPTP are no longer supported. Please select IKEv2, WireGuard, or OpenVPN in Settings.")
                    {
                        CancelButtonText = "Close",
                    };
                    _dialogService.OpenDialog<DialogResultsEnum>(messageDialog);
                    return;
            }

            if (SelectedServer == null)
            {
                var messageDialog = new AlertDialogViewModel(GlobalViewModel.ApplicationName, "Please select a server first.")
                {
                    CancelButtonText = "Close",
                };

                _dialogService.OpenDialog<DialogResultsEnum>(messageDialog);
                return;
            }

            var connectionManager = new OysterConnectionManager(this);
            ConnectionStatus = ConnectionStatusEnum.Connecting;
            // Through UpdateLabels this also sets the label to Connecting.
            IsConnecting = true;

            try
            {
                connectionManager.Connection?.Connect();
            }
            catch (InvalidOperationException ex)
            {
                IsConnecting = false;
                IsConnected = false;
                Global.IsConnected = false;
                ConnectionStatus = ConnectionStatusEnum.Connect;

                var errorDialog = new AlertDialogViewModel(GlobalViewModel.ApplicationName, ex.Message)
                {
                    CancelButtonText = "Close",
                };

                _dialogService.OpenDialog<DialogResultsEnum>(errorDialog);
                return;
            }

            // Written only after Connect returns without throwing, so the next LoadServers
            // restores this server.
            Settings.Default.SelectedServer = SelectedServer.ID;
            UpdateRecentServers();

            Settings.Default.Save();
        }

        /// <summary>
        /// Resets every connection flag to the not-connected state and shows the message in an
        /// alert; it is public so code outside this class can report a failed connection.
        /// </summary>
        public void ReportRasConnectionFailed(string message)
        {
            IsConnecting = false;
            IsConnected = false;
            Global.IsConnected = false;
            ConnectionStatus = ConnectionStatusEnum.Connect;

            var messageDialog = new AlertDialogViewModel(GlobalViewModel.ApplicationName, message)
            {
                CancelButtonText = "Close",
            };

            _dialogService.OpenDialog<DialogResultsEnum>(messageDialog);
        }

        /// <summary>
        /// Shows the first news item and rotates through the rest every ten seconds. Any failure,
        /// including an empty list when index 0 is read, ends in the catch block.
        /// </summary>
        private async void LoadNews()
        {
            var api = new HttpRequest(false);

            try
            {
                var response = await api.GetLatestNews();
                NewsItems = new ObservableCollection<NewsModel>();
                NewsItems = response.Data;
                ActiveNewsItem = NewsItems[0];

                // The timer is started only after the items load, so Timer_Tick always finds
                // NewsItems set.
                var timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(10);
                timer.Tick += Timer_Tick;
                timer.Start();
            }
            catch (Exception)
            {
                ServerLoadError = true;
            }
        }
        /// <summary>
        /// Advances StartIndex cyclically; with four items, 3 becomes 0. ActiveNewsItem follows
        /// about a second later, so bindings on StartIndex change before the shown item does.
        /// </summary>
        private async void Timer_Tick(object sender, EventArgs e)
        {
            StartIndex = (StartIndex + 1) % NewsItems.Count;
            await Task.Delay(1000);
            ActiveNewsItem = NewsItems[StartIndex];
        }
    }
}
