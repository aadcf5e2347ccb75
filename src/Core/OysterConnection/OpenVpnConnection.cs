/*
 * Runs an OpenVPN connection by writing files into an OpenVPN folder beside the application and
 * launching openvpn.exe against them. Connect writes the saved email and password to auth.conf. It
 * then, on a background task, generates client.ovpn from the chosen server, protocol and
 * split-tunneling settings and starts the executable elevated. Disconnect removes auth.conf and
 * kills the running openvpn process. The config names auth.conf, certificate.crt and tlsauth.key
 * without a path, so they are looked up in that folder, which is also the process working
 * directory.
 */
using PelraLix.Core.Services.Dialog;
using PelraLix.Enums;
using PelraLix.MVVM.ViewModel;
using PelraLix.MVVM.ViewModel.Dialog;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;

namespace PelraLix.Core.OysterConnection
{
	public class OpenVpnConnection : OysterConnectionBase
	{
		private IDialogService _dialogService;
		public GlobalViewModel Global { get; } = GlobalViewModel.Instance;
		private List<IPAddress> IPAddresses = new List<IPAddress> { };
		private readonly OysterConnectionManager connectionManager;
		/// <summary>
		/// TCP or UDP; it selects the proto value in the generated config, and any other value
		/// makes the dictionary lookup in CreateClientOVPNFile throw.
		/// </summary>
		private readonly ProtocolEnum protocol;

		public OpenVpnConnection(OysterConnectionManager connectionManager, ProtocolEnum protocol)
		{
			_dialogService = new DialogService();
			this.connectionManager = connectionManager;
			this.protocol = protocol;
		}

		/// <summary>
		/// Returns true at once: only auth.conf is written before returning, while config
		/// generation, the launch and failure handling run later on a thread-pool task, so failure
		/// reaches the user only through the dialog and status reset.
		/// </summary>
		public override bool Connect()
		{
			string folderPath = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory) + "/OpenVPN";
			string file = folderPath + "/auth.conf";

			if (!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}

			if (File.Exists(file))
			{
				File.Delete(file);
			}

			// The email goes on the first line and the password on the second, the layout the
			// auth-user-pass line in client.ovpn reads.
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(Properties.Settings.Default.Email);
			sb.AppendLine(Properties.Settings.Default.Password);

			File.WriteAllText(file, sb.ToString());

			Task.Run(() =>
			{
				CreateClientOVPNFile(folderPath);

				// With UseShellExecute, the runas verb asks Windows to start openvpn.exe elevated;
				// client.ovpn and the relative paths inside it resolve against WorkingDirectory.
				ProcessStartInfo startInfo = new ProcessStartInfo
				{
					FileName = folderPath + @"/openvpn.exe",
					Arguments = "--config client.ovpn",
					WindowStyle = ProcessWindowStyle.Hidden,
					WorkingDirectory = folderPath,
					Verb = "runas",
					CreateNoWindow = true,
					UseShellExecute = true
				};

				Process process = new Process
				{
					EnableRaisingEvents = true,
					StartInfo = startInfo
				};

				try
				{
					process.Start();

					base.Connect();
				}
				catch (Exception)
				{
					// Any exception from Start, such as declining the elevation prompt, lands
					// here; the status is set back to Connect so the user can try again.
					AlertDialogViewModel alertDialogViewModel = new AlertDialogViewModel(GlobalViewModel.ApplicationName, "You must choose Yes in order to connect OpenVPN.");
					_dialogService.OpenDialog<DialogResultsEnum>(alertDialogViewModel);
					connectionManager.connectViewModel.ConnectionStatus = ConnectionStatusEnum.Connect;
				}
			});

			return true;
		}

		private void CreateClientOVPNFile(string folderPath)
		{
			string file = folderPath + "/client.ovpn";

			if (File.Exists(file))
			{
				File.Delete(file);
			}

			Dictionary<ProtocolEnum, string> type = new Dictionary<ProtocolEnum, string>
			{
				{ ProtocolEnum.TCP, "tcp" },
				{ ProtocolEnum.UDP, "udp" },
			};

			StringBuilder sb = new StringBuilder();
			sb.AppendLine("client");

			Global.SplitDomains = new ObservableCollection<string>();
			StringCollection domains = Properties.Settings.Default.SplitDomains;

			if (domains != null)
			{
				foreach (string domain in domains)
				{
					Global.SplitDomains.Add(domain);
				}
			}

			if (GlobalViewModel.SplitTunnelingOption == SplitTunnelingOptionsEnum.ALLOW)
			{
				sb.AppendLine("route-nopull");

				foreach (string domain in Global?.SplitDomains)
				{
					sb.AppendLine($"route {domain} 255.255.255.255");
				}

				sb.AppendLine("pull-filter ignore redirect-gateway");
				sb.AppendLine("pull-filter ignore dhcp-option");
				sb.AppendLine("pull-filter ignore block-outside-dns");
			}

			// The server port is fixed at 4443.
			sb.AppendLine($"remote {connectionManager?.serverItem?.IPAddress} 4443");
			sb.AppendLine($"proto {type[protocol]}");
			sb.AppendLine("comp-lzo");
			sb.AppendLine("mssfix");
			sb.AppendLine("dev tun");
			sb.AppendLine("auth SHA256");
			sb.AppendLine("auth-user-pass auth.conf");
			sb.AppendLine("tls-client");
			sb.AppendLine("setenv CLIENT_CERT 0");
			sb.AppendLine("ca certificate.crt");
			sb.AppendLine("key-direction 1");
			sb.AppendLine("tls-auth tlsauth.key");
			sb.AppendLine("tls-cipher TLS-DHE-RSA-WITH-AES-256-GCM-SHA384:TLS-DHE-RSA-WITH-AES-256-CBC-SHA256:TLS-DHE-RSA-WITH-CAMELLIA-256-CBC-SHA:TLS-DHE-RSA-WITH-AES-256-CBC-SHA:TLS-RSA-WITH-CAMELLIA-256-CBC-SHA:TLS-RSA-WITH-AES-256-CBC-SHA");
			sb.AppendLine("cipher AES-256-CBC");
			sb.AppendLine("ping-timer-rem");

			File.WriteAllText(file, sb.ToString());
		}

		/// <summary>
		/// Builds the same settings as command-line switches, each followed by a space, adding
		/// --persist-key and --persist-tun, prefixing file paths with .\ and leaving out the pull
		/// filters.
		/// </summary>
		private string ArgumentsBuilder()
		{
			Global.SplitDomains = new ObservableCollection<string>();
			StringCollection domains = Properties.Settings.Default.SplitDomains;

			if (domains != null)
			{
				foreach (string domain in domains)
				{
					Global.SplitDomains.Add(domain);
				}
			}

			Dictionary<ProtocolEnum, string> type = new Dictionary<ProtocolEnum, string>
			{
				{ ProtocolEnum.TCP, "tcp" },
				{ ProtocolEnum.UDP, "udp" },
			};

			StringBuilder sb = new StringBuilder();
			sb.Append("--client ");

			if (GlobalViewModel.SplitTunnelingOption == SplitTunnelingOptionsEnum.ALLOW)
			{
				sb.Append("--route-nopull ");

				foreach (string domain in Global?.SplitDomains)
				{
					sb.Append($"--route {domain} 255.255.255.255 ");
				}
			}

			sb.Append($"--remote {connectionManager?.serverItem?.IPAddress} 4443 ");
			sb.Append($"--proto {type[protocol]} ");
			sb.Append("--comp-lzo ");
			sb.Append("--mssfix ");
			sb.Append("--persist-key ");
			sb.Append("--persist-tun ");
			sb.Append("--dev tun ");
			sb.Append("--auth SHA256 ");
			sb.Append("--auth-user-pass .\\auth.conf ");
			sb.Append("--tls-client ");
			sb.Append("--ca .\\certificate.crt ");
			sb.Append("--key-direction 1 ");
			sb.Append("--tls-auth .\\tlsauth.key ");
			sb.Append("--tls-cipher TLS-DHE-RSA-WITH-AES-256-GCM-SHA384:TLS-DHE-RSA-WITH-AES-256-CBC-SHA256:TLS-DHE-RSA-WITH-CAMELLIA-256-CBC-SHA:TLS-DHE-RSA-WITH-AES-256-CBC-SHA:TLS-RSA-WITH-CAMELLIA-256-CBC-SHA:TLS-RSA-WITH-AES-256-CBC-SHA ");
			sb.Append("--cipher AES-256-CBC ");
			sb.Append("--ping-timer-rem ");

			return sb.ToString();
		}

		/// <summary>
		/// Deletes auth.conf first, then kills only the first process named openvpn, if one exists.
		/// Any exception from either step is sent to Sentry at Info level with the server name, IP
		/// and protocol, and false is returned.
		/// </summary>
		public override bool Disconnect()
		{
			Process? p = Process.GetProcesses().Where(p => p.ProcessName == "openvpn").FirstOrDefault();

			try
			{
				File.Delete(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory) + "/OpenVPN/auth.conf");

				if (p != null)
				{
					p.Kill();
				}

				return base.Disconnect();
			}
			catch (Exception e)
			{

				Sentry.SentrySdk.CaptureMessage(e.Message, configureScope: (scope) =>
				{
					scope.Contexts["Server"] = new
					{
						connectionManager?.serverItem?.Name,
						connectionManager?.serverItem?.IPAddress,
						Protocol = $"OpenVPN ({protocol.ToString().ToUpper()})",
					};
				}, Sentry.SentryLevel.Info);

				return false;
			}
		}
	}
}
