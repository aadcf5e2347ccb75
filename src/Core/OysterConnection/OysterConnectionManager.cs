/*
 * Chooses and holds the connection class for the protocol in global settings, and offers a static
 * check for live network traffic. The constructor keeps the connect view model and a snapshot of
 * the selected server. Connection classes read both back through this manager, for example to get
 * the server address or to reset the connection status.
 */
using PelraLix.Core.Services.Dialog;
using PelraLix.Enums;
using System.ComponentModel.Design;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using PelraLix.MVVM.ViewModel;
using PelraLix.MVVM.Model;

namespace PelraLix.Core.OysterConnection
{
	public class OysterConnectionManager
	{
		private OysterConnectionBase _connection;
		public readonly MVVM.ViewModel.ConnectViewModel connectViewModel;
		public readonly ServerItemModel serverItem;
		public OysterConnectionBase Connection
		{
			get { return _connection; }
			set { _connection = value; }
		}

		/// <summary>
		/// True only if some interface is up with nonzero speed, is neither tunnel nor loopback,
		/// has the application name in its description, and has sent and received IPv4 bytes. No
		/// network, no interfaces or a NetworkInformationException give false.
		/// </summary>
		public static bool IsAvailableNetworkActive()
		{
			if (!NetworkInterfaceHelper.GetIsNetworkAvailableSafe())
			{
				return false;
			}

			NetworkInterface[] interfaces = NetworkInterfaceHelper.GetAllNetworkInterfacesSafe();

			if (interfaces.Length == 0)
			{
				return false;
			}

			try
			{
				bool isAvailable = interfaces
				.Where(i => i.OperationalStatus == OperationalStatus.Up && i.Speed > 0)
				.Where(i => i.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
							i.NetworkInterfaceType != NetworkInterfaceType.Loopback)
				.Where(i => i.Description.Contains(GlobalViewModel.ApplicationName))
				.Select(i => i.GetIPv4Statistics())
				.Any(s => s.BytesReceived > 0 && s.BytesSent > 0);

				return isAvailable;
			}
			catch (NetworkInformationException)
			{
				return false;
			}
		}

		public GlobalViewModel Global { get; } = GlobalViewModel.Instance;

		/// <summary>
		/// IKEV2, PPTP and L2TP all create a RasPhoneBookConnection with IKEV2 passed in. AUTO
		/// shares the WireGuard path, and any other value throws.
		/// </summary>
		public OysterConnectionManager(ConnectViewModel connectViewModel)
		{
			this.connectViewModel = connectViewModel;
			this.serverItem = Global.SelectedServer;
			ProtocolEnum protocol = GlobalViewModel.Protocol;

			switch (protocol)
			{
				case ProtocolEnum.IKEV2:
				case ProtocolEnum.PPTP:
				case ProtocolEnum.L2TP:
					Connection = new RasPhoneBookConnection(this, ProtocolEnum.IKEV2);
					break;
				case ProtocolEnum.UDP:
				case ProtocolEnum.TCP:
					Connection = new OpenVpnConnection(this, protocol);
					break;
				case ProtocolEnum.AUTO:
				case ProtocolEnum.WIREGUARD:
					Connection = new WireGuardConnection(this, protocol, connectViewModel);
					break;
				default:
					throw new InvalidOperationException($"Unsupported VPN protocol: {protocol}");
			}
		}
	}
}
