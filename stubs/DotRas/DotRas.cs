// Stand-in for the DotRas library (the Windows Remote Access Service API), which no package
// registry serves. It holds only the members that RasPhoneBookConnection calls. Phone books are
// kept in memory per path, and a dial connects an entry that its phone book holds: no tunnel is
// made, the dialer reports the state that RAS would report.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace DotRas
{
    public enum RasPhoneBookType { User, AllUsers }

    public enum RasDeviceType { Modem, Vpn }

    public enum RasVpnStrategy { Default, IkeV2Only }

    public enum RasPreSharedKey { Client }

    public enum RasConnectionState { OpenPort, Connected }

    public class RasException : Exception
    {
        public RasException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }

    public class RasDevice
    {
        /// <summary>
        /// A fixed list of two VPN devices, unlike DotRas, which lists the RAS devices installed on
        /// the machine.
        /// </summary>
        private static readonly RasDevice[] Devices =
        {
            new RasDevice("WAN Miniport (IKEv2)", RasDeviceType.Vpn),
            new RasDevice("WAN Miniport (SSTP)", RasDeviceType.Vpn),
        };

        private RasDevice(string name, RasDeviceType deviceType)
        {
            Name = name;
            DeviceType = deviceType;
        }

        public string Name { get; }

        public RasDeviceType DeviceType { get; }

        public static RasDevice GetDeviceByName(string name, RasDeviceType deviceType)
        {
            return Devices.FirstOrDefault(d => d.DeviceType == deviceType && string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class RasEntryOptions
    {
        public bool IPv6RemoteDefaultGateway { get; set; } = true;
        public bool RequireEncryptedPassword { get; set; } = true;
        public bool RequireDataEncryption { get; set; } = true;
        public bool UsePreSharedKey { get; set; }
    }

    public class RasNetworkProtocols
    {
        public bool IPv6 { get; set; } = true;
    }

    public class RasEntry
    {
        internal RasPhoneBook Owner;

        private RasEntry(string name, string phoneNumber, RasVpnStrategy vpnStrategy, RasDevice device)
        {
            Name = name;
            PhoneNumber = phoneNumber;
            VpnStrategy = vpnStrategy;
            Device = device;
        }

        public string Name { get; }
        public string PhoneNumber { get; }
        public RasVpnStrategy VpnStrategy { get; }
        public RasDevice Device { get; }
        public RasEntryOptions Options { get; } = new RasEntryOptions();
        public RasNetworkProtocols NetworkProtocols { get; } = new RasNetworkProtocols();
        public string PreSharedKey { get; private set; }

        public static RasEntry CreateVpnEntry(string name, string serverAddress, RasVpnStrategy strategy, RasDevice device)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("An entry needs a name.", nameof(name));
            if (string.IsNullOrEmpty(serverAddress)) throw new ArgumentException("A VPN entry needs a server address.", nameof(serverAddress));
            if (device == null) throw new ArgumentNullException(nameof(device));
            return new RasEntry(name, serverAddress, strategy, device);
        }

        /// <summary>
        /// Keeps the key only on this entry object, whereas DotRas stores the credential with
        /// Windows RAS.
        /// </summary>
        public bool UpdateCredentials(RasPreSharedKey key, string value)
        {
            if (Owner == null) throw new InvalidOperationException("The entry is not in a phone book.");
            PreSharedKey = value;
            return true;
        }

        public bool Remove()
        {
            if (RasConnection.Active.Any(c => c.EntryName == Name && c.PhoneBookPath == Owner?.Path))
                throw new RasException(668, "The entry is in use by an active connection.");
            return Owner?.Entries.Remove(this) ?? false;
        }
    }

    public class RasEntryCollection : Collection<RasEntry>
    {
        private readonly RasPhoneBook owner;

        internal RasEntryCollection(RasPhoneBook owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, RasEntry item)
        {
            if (this.Any(e => string.Equals(e.Name, item.Name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException($"An entry named {item.Name} is already in the phone book.");
            item.Owner = owner;
            base.InsertItem(index, item);
        }

        protected override void RemoveItem(int index)
        {
            this[index].Owner = null;
            base.RemoveItem(index);
        }
    }

    public class RasPhoneBook
    {
        private static readonly Dictionary<string, RasEntryCollection> Books = new Dictionary<string, RasEntryCollection>();

        public string Path { get; private set; }

        public RasEntryCollection Entries { get; private set; }

        public static string GetPhoneBookPath(RasPhoneBookType type)
        {
            var folder = Environment.GetFolderPath(type == RasPhoneBookType.User ? Environment.SpecialFolder.ApplicationData : Environment.SpecialFolder.CommonApplicationData);
            return System.IO.Path.Combine(folder, "Microsoft", "Network", "Connections", "Pbk", "rasphone.pbk");
        }

        /// <summary>
        /// Neither reads nor creates the file at path, unlike DotRas, which loads the phone book
        /// from disk.
        /// </summary>
        public void Open(string path)
        {
            lock (Books)
            {
                if (!Books.TryGetValue(path, out var entries))
                {
                    entries = new RasEntryCollection(this);
                    Books[path] = entries;
                }
                Path = path;
                Entries = entries;
            }
        }

        internal static RasEntry Find(string path, string entryName)
        {
            lock (Books)
            {
                return Books.TryGetValue(path ?? string.Empty, out var entries) ? entries.FirstOrDefault(e => e.Name == entryName) : null;
            }
        }
    }

    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(RasConnectionState state)
        {
            State = state;
        }

        public RasConnectionState State { get; }
    }

    public class RasDialer
    {
        public string EntryName { get; set; }
        public string PhoneBookPath { get; set; }
        /// <summary>
        /// Never read by the stub's dial, so any credentials connect, whereas DotRas passes them to
        /// RAS for authentication.
        /// </summary>
        public NetworkCredential Credentials { get; set; }

        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler<StateChangedEventArgs> StateChanged;

        public void DialAsync()
        {
            Task.Run(() =>
            {
                var entry = RasPhoneBook.Find(PhoneBookPath, EntryName);
                if (entry == null)
                {
                    Error?.Invoke(this, new ErrorEventArgs(new RasException(623, $"The entry {EntryName} is not in the phone book.")));
                    return;
                }

                StateChanged?.Invoke(this, new StateChangedEventArgs(RasConnectionState.OpenPort));
                lock (RasConnection.Active)
                {
                    RasConnection.Active.Add(new RasConnection(EntryName, PhoneBookPath));
                }
                StateChanged?.Invoke(this, new StateChangedEventArgs(RasConnectionState.Connected));
            });
        }
    }

    public class RasConnection
    {
        internal static readonly List<RasConnection> Active = new List<RasConnection>();

        internal RasConnection(string entryName, string phoneBookPath)
        {
            EntryName = entryName;
            PhoneBookPath = phoneBookPath;
        }

        public string EntryName { get; }
        public string PhoneBookPath { get; }

        /// <summary>
        /// Lists only connections made through this stub's dialer, unlike DotRas, which returns
        /// every active RAS connection on the system.
        /// </summary>
        public static ReadOnlyCollection<RasConnection> GetActiveConnections()
        {
            lock (Active)
            {
                return Active.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Only drops the connection from the stub's list. DotRas terminates the real RAS
        /// connection.
        /// </summary>
        public void HangUp()
        {
            lock (Active)
            {
                Active.Remove(this);
            }
        }
    }
}
