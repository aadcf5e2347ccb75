/*
 * Runs a WireGuard tunnel by writing a wg0.conf file from the selected server's settings and
 * launching wireguard.exe with elevation to install or uninstall the tunnel service. Connect and
 * Disconnect both build paths under an OpenVPN folder beside the executable. Each does its file
 * and process work on a thread-pool task and returns true at once, so the boolean says nothing
 * about success. The base Connect or Disconnect runs only after the process starts without an
 * exception. Connect reports a launch failure to the connect view model.
 */
using PelraLix.Core.Services.Dialog;
using PelraLix.Enums;
using PelraLix.MVVM.ViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace PelraLix.Core.OysterConnection
{
    public class WireGuardConnection : OysterConnectionBase
    {

        private IDialogService _dialogService;
        private readonly OysterConnectionManager connectionManager;
        private readonly ProtocolEnum protocol;
        public ApiResponse<List<String>> ApiResponse { get; set; }
        private readonly ConnectViewModel connectViewModel;
        public GlobalViewModel Global { get; } = GlobalViewModel.Instance;
        public WireGuardConnection(OysterConnectionManager connectionManager, ProtocolEnum protocol, ConnectViewModel connectViewModel)
        {
            this._dialogService = new DialogService();
            this.connectionManager = connectionManager;
            this.protocol = protocol;
            this.connectViewModel = connectViewModel;
        }

        public override bool Connect()
        {
            // The folder is named OpenVPN but holds the WireGuard executable and its config. The
            // paths are joined with forward slashes, which Windows accepts.
            string executableDir = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

            string folderPath = executableDir + "/OpenVPN";
            string authPath = folderPath + "/wg0.conf";

            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }

            // The old config is removed before the task starts, and CreateWireGuardConfigFile
            // deletes it again before writing.
            if (File.Exists(authPath))
            {
                File.Delete(authPath);
            }

            Task.Run(async () =>
            {
                CreateWireGuardConfigFile(folderPath);

                var processInfo = new ProcessStartInfo()
                {
                    FileName = folderPath + "/wireguard.exe",
                    Arguments = $"/installtunnelservice \"{authPath}\"",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = folderPath,
                    Verb = "runas",
                    CreateNoWindow = true,
                    UseShellExecute = true,
                };

                Process process = new() { EnableRaisingEvents = true, StartInfo = processInfo };

                try
                {
                    // Start returns once the process is launched, so base.Connect runs without
                    // waiting for the tunnel to come up.
                    process.Start();
                    base.Connect();
                }
                catch (Exception ex)
                {
                    // Any launch failure, such as a refused elevation prompt, reaches the view
                    // model from the background thread.
                    connectViewModel.ReportRasConnectionFailed(ex.Message);
                }
            });

            return true;
        }

        public override bool Disconnect()
        {
            string executableDir = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

            string folderPath = executableDir + "/OpenVPN";

            Task.Run(() =>
            {
                var processInfo = new ProcessStartInfo()
                {
                    FileName = folderPath + "/wireguard.exe",
                    Arguments = $"/uninstalltunnelservice wg0",
                    WindowStyle = ProcessWindowStyle.Hidden,
                    WorkingDirectory = folderPath,
                    Verb = "runas",
                    CreateNoWindow = true,
                    UseShellExecute = true,
                };

                Process process = new() { EnableRaisingEvents = true, StartInfo = processInfo };

                try
                {
                    process.Start();
                    base.Disconnect();
                }
                catch (Exception)
                {
                }
            });

            return true;
        }

        private void CreateWireGuardConfigFile(string folderPath)
        {
            var authPath = folderPath + "/wg0.conf";
            if (File.Exists(authPath))
            {
                File.Delete(authPath);
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine("[Interface]");
            // A null server field produces an empty value after the equals sign, since
            // interpolating null yields an empty string.
            builder.AppendLine($"Address = {connectionManager?.serverItem?.WireGuard?.Address}");
            builder.AppendLine($"DNS = {connectionManager?.serverItem?.WireGuard?.DNS}");
            builder.AppendLine($"PrivateKey = {connectionManager?.serverItem?.WireGuard?.PrivateKey}");
            builder.AppendLine("");
            builder.AppendLine("[Peer]");
            builder.AppendLine($"PublicKey = {connectionManager?.serverItem?.WireGuard?.PublicKey}");
            builder.AppendLine($"PresharedKey = {connectionManager?.serverItem?.WireGuard?.PresharedKey}");
            // All IPv4 and IPv6 traffic is routed through the tunnel.
            builder.AppendLine("AllowedIPs = 0.0.0.0/0, ::/0");
            // The endpoint joins the server's DNS value and the WireGuard port. For example, host
            // h with port 51820 gives "Endpoint = h:51820".
            builder.AppendLine($"Endpoint = {connectionManager?.serverItem?.DNS}:{connectionManager?.serverItem?.WireGuard?.Port}");
            // Sends a keepalive every 25 seconds.
            builder.AppendLine("PersistentKeepalive = 25");
            File.WriteAllText(authPath, builder.ToString());
        }
    }
}
