/*
 * Tests the connection layer without a VPN: which connection kind each protocol gets, and the
 * client, credential and tunnel files that connecting writes into the OpenVPN folder beside the
 * test binaries. It also checks that Connect cancels an attempt in progress, and checks the
 * distance helper. All tests share Settings.Default and GlobalViewModel.Instance, and each sets
 * the values it depends on.
 */
using PelraLix.Core.OysterConnection;
using PelraLix.Enums;
using PelraLix.Helpers;
using PelraLix.MVVM.Model;
using PelraLix.MVVM.ViewModel;
using PelraLix.Properties;
using System.Collections.Specialized;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace PelraLix.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Resolved against the test binaries' folder, not the current directory, and created up
        /// front so tests can delete files in it before connecting.
        /// </summary>
        private static readonly string Folder = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "OpenVPN")).FullName;

        // the program may be started from another folder (a shortcut, autostart): its OpenVPN folder stays beside it
        public ConnectionTests() => Directory.SetCurrentDirectory(Path.GetTempPath());

        // ConnectViewModel's constructor loads the servers into WPF views, which don't run here: take it without
        private static ConnectViewModel ConnectScreen()
        {
            // The view model is made without running its constructor, so every field keeps its
            // default value.
            var connect = (ConnectViewModel)RuntimeHelpers.GetUninitializedObject(typeof(ConnectViewModel));
            // The backing field of the auto-property Global is set by name through reflection, so
            // the screen uses the shared GlobalViewModel. Renaming that property makes GetField
            // return null and this line throw.
            typeof(ConnectViewModel).GetField("<Global>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(connect, GlobalViewModel.Instance);
            return connect;
        }

        /// <summary>
        /// A new instance on every read, so one test's changes can't leak into another. The IP
        /// address feeds the OpenVPN remote line, and the DNS name with the WireGuard port feeds
        /// the WireGuard endpoint.
        /// </summary>
        private static ServerItemModel Server => new ServerItemModel
        {
            ID = 7,
            Name = "Frankfurt #1",
            IPAddress = "127.0.0.7",
            DNS = "de1.pelralix.test",
            WireGuard = new WireGuardModel { Address = "10.8.0.2/32", DNS = "10.8.0.1", PrivateKey = "private", PublicKey = "public", PresharedKey = "preshared", Port = 51820 },
        };

        [Theory]
        [InlineData(ProtocolEnum.AUTO, typeof(WireGuardConnection))]
        [InlineData(ProtocolEnum.WIREGUARD, typeof(WireGuardConnection))]
        [InlineData(ProtocolEnum.UDP, typeof(OpenVpnConnection))]
        [InlineData(ProtocolEnum.TCP, typeof(OpenVpnConnection))]
        [InlineData(ProtocolEnum.IKEV2, typeof(RasPhoneBookConnection))]
        [InlineData(ProtocolEnum.PPTP, typeof(RasPhoneBookConnection))]
        [InlineData(ProtocolEnum.L2TP, typeof(RasPhoneBookConnection))]
        public void EachProtocolGetsItsConnectionKind(ProtocolEnum protocol, Type expected)
        {
            Settings.Default.Protocol = protocol;

            // The manager picks its connection from Settings.Default.Protocol when constructed.
            // AUTO is expected to give WireGuard, and IKEV2, PPTP and L2TP share the phone book
            // kind.
            Assert.IsType(expected, new OysterConnectionManager(null).Connection);
        }

        /// <summary>
        /// ALLOW is expected to add a host route for each split domain plus route-nopull, and
        /// ALWAYS to add neither.
        /// </summary>
        [Theory]
        [InlineData(SplitTunnelingOptionsEnum.ALLOW, true)]
        [InlineData(SplitTunnelingOptionsEnum.ALWAYS, false)]
        public async Task OpenVpnWritesCredentialsAndClientConfig(SplitTunnelingOptionsEnum splitTunneling, bool routed)
        {
            Settings.Default.Protocol = ProtocolEnum.TCP;
            Settings.Default.SplitTunneling = splitTunneling;
            Settings.Default.SplitDomains = new StringCollection { "192.0.2.10" };
            Settings.Default.Email = "user@pelralix.test";
            Settings.Default.Password = "secret";
            GlobalViewModel.Instance.SelectedServer = Server;
            var clientConfig = Path.Combine(Folder, "client.ovpn");
            var credentials = Path.Combine(Folder, "auth.conf");
            // Deleted first, so files left by an earlier run can't pass the checks.
            File.Delete(clientConfig);
            File.Delete(credentials);
            var connection = new OysterConnectionManager(null).Connection;

            Assert.True(connection.Connect());

            // The credentials file is checked right after Connect returns, while the client config
            // is only awaited until it ends with its keepalive settings.
            Assert.Equal(new[] { "user@pelralix.test", "secret" }, File.ReadAllLines(credentials));
            await TestApi.Until(() => File.Exists(clientConfig) && File.ReadAllText(clientConfig).Contains("ping-timer-rem"));
            var lines = File.ReadAllLines(clientConfig);
            // Port 4443 with the server's IP address, for TCP.
            Assert.Contains("remote 127.0.0.7 4443", lines);
            Assert.Contains("proto tcp", lines);
            Assert.Equal(routed, lines.Contains("route 192.0.2.10 255.255.255.255"));
            Assert.Equal(routed, lines.Contains("route-nopull"));

            Assert.True(connection.Disconnect());
            // Disconnect removes the credentials file again.
            Assert.False(File.Exists(credentials));
        }

        [Fact]
        public async Task WireGuardWritesTunnelConfigFromTheServer()
        {
            Settings.Default.Protocol = ProtocolEnum.WIREGUARD;
            GlobalViewModel.Instance.SelectedServer = Server;
            var config = Path.Combine(Folder, "wg0.conf");
            File.Delete(config);
            var connect = ConnectScreen();
            // Set beforehand, so the failed start has an attempt to end and the wait below can see
            // IsConnecting turn false.
            connect.IsConnecting = true;

            Assert.True(new OysterConnectionManager(connect).Connection.Connect());

            // Waits for the keepalive line, which the test takes as the config being fully
            // written.
            await TestApi.Until(() => File.Exists(config) && File.ReadAllText(config).Contains("PersistentKeepalive"));
            var lines = File.ReadAllLines(config);
            Assert.Contains("Address = 10.8.0.2/32", lines);
            Assert.Contains("PrivateKey = private", lines);
            Assert.Contains("PublicKey = public", lines);
            Assert.Contains("PresharedKey = preshared", lines);
            // The endpoint uses the server's DNS name, not its IP address, with the WireGuard
            // port: de1.pelralix.test:51820.
            Assert.Contains("Endpoint = de1.pelralix.test:51820", lines);

            // wireguard.exe can't be started here: the attempt is reported as failed
            await TestApi.Until(() => !connect.IsConnecting);
            Assert.Equal(ConnectionStatusEnum.Connect, connect.ConnectionStatus);
            Assert.Equal("Not Connected", connect.LabelConnectionStatus);
        }

        [Fact]
        public void ConnectClickedWhileConnectingCancelsTheAttempt()
        {
            Settings.Default.Protocol = ProtocolEnum.TCP;
            // With the kill switch off, cancelling should not touch any firewall rule.
            Settings.Default.KillSwitch = false;
            var connect = ConnectScreen();
            connect.IsConnected = false;
            connect.IsConnecting = true;

            // Executing Connect while IsConnecting is true is expected to cancel the attempt
            // instead of starting one.
            connect.ConnectCommand.Execute(null);

            Assert.False(connect.IsConnecting);
            Assert.Equal(ConnectionStatusEnum.Connect, connect.ConnectionStatus);
            Assert.Equal("Not Connected", connect.LabelConnectionStatus);
        }

        [Fact]
        public void DistanceBetweenLondonAndParis()
        {
            // The same two points in kilometres, statute miles and nautical miles, checked to one
            // decimal place: 343.6 km × 0.6214 ≈ 213.5 mi, and 343.6 ÷ 1.852 ≈ 185.5 nmi.
            Assert.Equal(343.6, SmartConnectDistance.distance(51.5074, -0.1278, 48.8566, 2.3522, 'K'), 1);
            Assert.Equal(213.5, SmartConnectDistance.distance(51.5074, -0.1278, 48.8566, 2.3522, 'M'), 1);
            Assert.Equal(185.5, SmartConnectDistance.distance(51.5074, -0.1278, 48.8566, 2.3522, 'N'), 1);
            // Identical points must give exactly 0.
            Assert.Equal(0, SmartConnectDistance.distance(51.5074, -0.1278, 51.5074, -0.1278, 'K'));
        }
    }
}
