/*
 * Creates, dials and removes an IKEv2 VPN entry through the DotRas phone-book API. Connect opens
 * the user phone book and removes any earlier entry named after the application. It then resolves
 * an IKEv2 VPN device, adds a fresh entry with an optional pre-shared key and starts an
 * asynchronous dial. The dial outcome arrives later through OnDialError and OnDialStateChanged,
 * which update the connect view model on the UI thread. Disconnect hangs up matching active
 * connections and removes the entry again. The phone book and the current dialer are instance
 * state shared by these paths, and OpenRasPhoneBook runs before each entry lookup.
 */
using DotRas;
using PelraLix.Enums;
using PelraLix.MVVM.ViewModel;
using PelraLix.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows;
using Application = System.Windows.Application;

namespace PelraLix.Core.OysterConnection
{
    public class RasPhoneBookConnection : OysterConnectionBase
    {
        public GlobalViewModel Global { get; } = GlobalViewModel.Instance;

        /// <summary>
        /// Connect, Disconnect and RemoveRasEntries all share this object, and OpenRasPhoneBook
        /// must open it before its Entries are read.
        /// </summary>
        public RasPhoneBook rasPhoneBook = new RasPhoneBook();
        private readonly OysterConnectionManager connectionManager;
        /// <summary>
        /// Holds the dialer of the dial in progress. It is cleared once that dial connects or
        /// fails, or when Disconnect runs.
        /// </summary>
        private RasDialer activeDialer;
        private const string IkeV2DeviceName = "WAN Miniport (IKEv2)";
        private const string IkeV2ProtocolName = "IKEv2";

        public RasPhoneBookConnection(OysterConnectionManager connectionManager, ProtocolEnum protocol)
        {
            // Only IKEV2 is accepted, and any other protocol throws before any state is stored.
            if (protocol != ProtocolEnum.IKEV2)
            {
                throw new ArgumentException("RasPhoneBookConnection only supports IKEv2.", nameof(protocol));
            }

            this.connectionManager = connectionManager;
        }

        public void OpenRasPhoneBook()
        {
            // Opens the current user's phone book rather than the all-users one; Connect gives the
            // dialer the same path.
            rasPhoneBook.Open(RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User));
        }

        private void RemoveRasEntries(bool retried = false)
        {
            // Name matching here is case-sensitive, and each call removes only the first matching
            // entry.
            var existingRasEntry = rasPhoneBook.Entries.FirstOrDefault(item => item.Name.Contains(GlobalViewModel.ApplicationName));
            if (existingRasEntry == null)
            {
                return;
            }

            try
            {
                existingRasEntry.Remove();
            }
            catch (Exception)
            {
                // If removal fails while a network interface named like the application still
                // exists, Disconnect hangs up the live connection and the removal is tried again.
                // The retry passes retried as true, which keeps that call out of this branch.
                if (!retried && HasStaleVpnInterface())
                {
                    Disconnect();
                    RemoveRasEntries(true);
                }
            }
        }

        private static bool HasStaleVpnInterface()
        {
            // Interface names are compared ignoring case, unlike the phone-book entry names.
            return NetworkInterfaceHelper.GetAllNetworkInterfacesSafe().Any(x => x.Name.Contains(GlobalViewModel.ApplicationName, StringComparison.OrdinalIgnoreCase));
        }

        public override bool Connect()
        {
            this.OpenRasPhoneBook();
            // This first clears any earlier entry that has the same name as the one added below.
            this.RemoveRasEntries();

            // A null device stops the connect here with an exception, before any entry is added.
            var device = ResolveRasDevice()
                ?? throw new InvalidOperationException("No compatible RAS device found for IKEv2. Please ensure the IKEv2 VPN adapter is installed and enabled.");

            // The entry is named after the application and points at the server's DNS value.
            // IkeV2Only means no other VPN strategy is tried.
            var rasEntry = RasEntry.CreateVpnEntry(GlobalViewModel.ApplicationName, connectionManager.serverItem?.DNS, RasVpnStrategy.IkeV2Only, device);
            rasEntry.Options.IPv6RemoteDefaultGateway = false;
            rasEntry.NetworkProtocols.IPv6 = false;
            rasEntry.Options.RequireEncryptedPassword = false;
            rasEntry.Options.RequireDataEncryption = false;

            // A null, empty or whitespace-only key leaves pre-shared-key authentication off.
            var preSharedKey = connectionManager.serverItem?.IPSec?.Trim();
            if (!string.IsNullOrEmpty(preSharedKey))
            {
                rasEntry.Options.UsePreSharedKey = true;
            }

            try
            {
                rasPhoneBook.Entries.Add(rasEntry);

                if (!string.IsNullOrEmpty(preSharedKey))
                {
                    // The key is stored only after the entry is already in the phone book.
                    rasEntry.UpdateCredentials(RasPreSharedKey.Client, preSharedKey);
                }
            }
            catch (Exception ex)
            {
                // A leftover interface means a connection may still be up, so it is hung up first.
                // The error is then raised with the original exception as the inner exception.
                if (HasStaleVpnInterface())
                {
                    Disconnect();
                }

                throw new InvalidOperationException("Failed to create the IKEv2 VPN connection profile. Please try again.", ex);
            }

            activeDialer = new RasDialer
            {
                EntryName = GlobalViewModel.ApplicationName,
                PhoneBookPath = RasPhoneBook.GetPhoneBookPath(RasPhoneBookType.User),
                Credentials = new System.Net.NetworkCredential(Settings.Default.Email, Settings.Default.Password)
            };

            // Handlers are attached before DialAsync so that no early event is missed. DialAsync
            // returns at once, and the outcome arrives only through these events, after Connect
            // has returned.
            activeDialer.Error += OnDialError;
            activeDialer.StateChanged += OnDialStateChanged;
            activeDialer.DialAsync();

            return base.Connect();
        }

        private void OnDialError(object sender, ErrorEventArgs e)
        {
            var exception = e.GetException();
            string errorMessage;
            // A RAS error gets a friendly message from its error code. Other exceptions use their
            // own message, or a fixed text when there is no exception.
            if (exception is RasException rasException)
                errorMessage = RasHelperSafe.GetUserFriendlyRasErrorMessage(rasException.ErrorCode);
            else
                errorMessage = exception?.Message
                    ?? "The IKEv2 VPN connection could not be established. Please try again.";

            ReportConnectionFailure(errorMessage);
            activeDialer = null;
        }

        private void OnDialStateChanged(object sender, StateChangedEventArgs e)
        {
            // Only the Connected state is handled, and all intermediate dial states are ignored.
            if (e.State == RasConnectionState.Connected)
            {
                RunOnUiThread(() => connectionManager.connectViewModel.IsConnecting = false);
                activeDialer = null;
            }
        }

        private void ReportConnectionFailure(string message)
        {
            RunOnUiThread(() => connectionManager.connectViewModel.ReportRasConnectionFailed(message));
        }

        private static void RunOnUiThread(Action action)
        {
            // On the dispatcher thread the action runs inline. Otherwise Invoke blocks until the
            // UI thread has run it. Without a current application the action does not run at all.
            if (Application.Current?.Dispatcher?.CheckAccess() == true)
            {
                action();
                return;
            }

            Application.Current?.Dispatcher?.Invoke(action);
        }

        private RasDevice ResolveRasDevice()
        {
            List<(string, string)> devices;
            try
            {
                devices = RasHelperSafe.GetRasDevicesSafe();
            }
            catch (InvalidOperationException ex)
            {
                // If listing the devices fails, only the fixed default device name is tried.
                return TryDefaultIkeV2Device(ex);
            }

            foreach (var device in devices)
            {
                var deviceName = device.Item1;
                if (string.IsNullOrWhiteSpace(deviceName))
                    continue;

                // The first device whose name contains IKEv2, ignoring case, and that can be
                // created is chosen, for example a listed "WAN Miniport (IKEv2)".
                if (deviceName.Contains(IkeV2ProtocolName, StringComparison.OrdinalIgnoreCase))
                {
                    var resolved = TryCreateRasDevice(deviceName);
                    if (resolved != null)
                        return resolved;
                }
            }

            // When no listed device matches, the fixed name is tried, and the result may be null.
            return TryCreateRasDevice(IkeV2DeviceName);
        }

        private static RasDevice TryDefaultIkeV2Device(InvalidOperationException ex)
        {
            var fallback = TryCreateRasDevice(IkeV2DeviceName);
            if (fallback != null)
                return fallback;

            // The error code is pulled from the message text. When no code is found, the raw
            // message is used instead.
            var errorCode = ExtractRasErrorCode(ex.Message);
            var friendlyMessage = errorCode > 0
                ? RasHelperSafe.GetUserFriendlyRasErrorMessage(errorCode)
                : ex.Message;

            throw new InvalidOperationException(
                $"Failed to get RAS devices for IKEv2. {friendlyMessage}", ex);
        }

        private static RasDevice? TryCreateRasDevice(string deviceName)
        {
            try
            {
                // The device is looked up by name first. If that throws, a device object is built
                // by reflection with the same name and type, and null is returned if that also
                // fails.
                return RasDevice.GetDeviceByName(deviceName, RasDeviceType.Vpn);
            }
            catch
            {
                try
                {
                    return Activator.CreateInstance(typeof(RasDevice), deviceName, RasDeviceType.Vpn) as RasDevice;
                }
                catch
                {
                    return null;
                }
            }
        }

        private static int ExtractRasErrorCode(string message)
        {
            // Takes the first "error " in any case and reads the digits right after it. "RAS error
            // 42: x" gives 42, while "error x", a message with no match, or a number too large for
            // int gives 0.
            var startIndex = message.IndexOf("error ", StringComparison.OrdinalIgnoreCase);
            if (startIndex < 0)
                return 0;

            var numberStart = startIndex + "error ".Length;
            var numberEnd = numberStart;
            while (numberEnd < message.Length && char.IsDigit(message[numberEnd]))
                numberEnd++;

            return numberEnd > numberStart && int.TryParse(message[numberStart..numberEnd], out var code)
                ? code
                : 0;
        }

        public override bool Disconnect()
        {
            activeDialer = null;

            var connections = RasConnection.GetActiveConnections();
            foreach (var connection in connections)
            {
                // Only connections whose entry name contains the application name, case-sensitive,
                // are hung up. The phone book is reopened each time before its entry is removed.
                if (!connection.EntryName.Contains(GlobalViewModel.ApplicationName))
                    continue;

                this.OpenRasPhoneBook();
                connection.HangUp();
                this.RemoveRasEntries();
            }
            return base.Disconnect();
        }
    }
}
