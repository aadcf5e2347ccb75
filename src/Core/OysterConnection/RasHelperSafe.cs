using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace PelraLix.Core.OysterConnection
{
	/// <summary>
	/// Enumerates RAS devices through rasapi32 and manages the required services by running sc.exe
	/// and net.exe. Changing or starting services normally needs administrator rights.
	/// </summary>
	public static class RasHelperSafe
	{
		private const int RAS_MaxDeviceType = 16;
		private const int RAS_MaxDeviceName = 128;
		private const int ERROR_BUFFER_TOO_SMALL = 603;
		private const int ERROR_SUCCESS = 0;
		private const int ERROR_SERVICE_DISABLED = 1058; // 0x422

		// Core RAS services that must be running for VPN connections to work
		private static readonly string[] RasRequiredServices = new[] { "RasMan", "IKEEXT", "PolicyAgent" };
		private const int FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

		/// <summary>
		/// CharSet.Auto marshals as Unicode on current Windows, so the ByValTStr sizes count
		/// characters. The +1 leaves room for the terminating null.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct RASDEVINFO
		{
			public int dwSize; // The size, in bytes, of the data structure.
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceType + 1)]
			public string szDeviceType; // A null-terminated string that identifies the type of device. 
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceName + 1)]
			public string szDeviceName; // A null-terminated string that identifies the name of the device. 
		}

		[DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
		private static extern int RasEnumDevices([In, Out] RASDEVINFO[]? lpRasDevInfo, ref int lpcb, ref int lpcDevices);

		[DllImport("rasapi32.dll", CharSet = CharSet.Auto)]
		private static extern int RasGetErrorString(int uErrorValue, StringBuilder lpszErrorString, int cBufSize);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern int FormatMessage(int dwFlags, IntPtr lpSource, int dwMessageId, int dwLanguageId, StringBuilder lpBuffer, int nSize, IntPtr arguments);

		/// <summary>
		/// Enumerates installed RAS devices returning tuples of (DeviceName, DeviceType).
		/// Tries to start the required services first; if the RAS service is disabled, it retries once after
		/// attempting to enable them. On failure throws an <see cref="InvalidOperationException"/> with the RAS error text.
		/// </summary>
		public static List<(string DeviceName, string DeviceType)> GetRasDevicesSafe()
		{
			// First attempt
			EnsureRasServicesAvailable();
			(List<(string DeviceName, string DeviceType)> devices, int code) first = TryEnumerateDevices();

			if (first.code == ERROR_SUCCESS)
			{
				return first.devices;
			}

			if (first.code == ERROR_SERVICE_DISABLED)
			{
				// Only the disabled-service code gets a second attempt; every other failure throws
				// at once.
				EnsureRasServicesAvailable(forceEnable: true);
				(List<(string DeviceName, string DeviceType)> devices, int code) retry = TryEnumerateDevices();

				if (retry.code == ERROR_SUCCESS)
				{
					return retry.devices;
				}
				string retryMsg = GetRasErrorStringSafe(retry.code);
				throw new InvalidOperationException($"RasEnumDevices failed with error {retry.code}: {retryMsg}");
			}

			string baseMsg = GetRasErrorStringSafe(first.code);
			throw new InvalidOperationException($"RasEnumDevices failed with error {first.code}: {baseMsg}");
		}

		/// <summary>
		/// Returns a user-friendly message for common RAS related errors.
		/// </summary>
		public static string GetUserFriendlyRasErrorMessage(int errorCode)
		{
			if (errorCode == ERROR_SERVICE_DISABLED)
			{
				return "A required Windows VPN service is disabled or could not be started. Please open Windows Services, enable 'Remote Access Connection Manager', 'IKE and AuthIP IPsec Keying Modules', and 'IPsec Policy Agent', then try again.";
			}
			return GetRasErrorStringSafe(errorCode);
		}

		/// <summary>
		/// Attempts to ensure required RAS services are running. When <paramref name="forceEnable"/> is set,
		/// an attempt is made (best effort) to set each stopped service to demand start (manual) before starting it.
		/// </summary>
		public static void EnsureRasServicesAvailable(bool forceEnable = false)
		{
			// Services are handled one at a time, and an exception for one is swallowed so the
			// rest are still tried. A stopped service can take 30 seconds or more: up to 15 s for
			// net start plus up to 15 s of polling.
			foreach (string svc in RasRequiredServices)
			{
				try
				{
					if (IsServiceRunning(svc))
					{
						continue;
					}

					// Best effort: when forceEnable is set, switch to demand start so that the service can be started.
					if (forceEnable)
					{
						TrySetServiceStartType(svc, "demand");
					}

					TryStartService(svc);
					// The result is ignored. A service that never starts shows up later as an
					// enumeration error.
					WaitForServiceRunning(svc, TimeSpan.FromSeconds(15));
				}
				catch
				{
				}
			}
		}

		private static bool IsServiceRunning(string serviceName)
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.FileName = "sc.exe";
				psi.Arguments = "query " + serviceName;
				psi.UseShellExecute = false;
				psi.RedirectStandardOutput = true;
				psi.CreateNoWindow = true;
				using (Process p = Process.Start(psi))
				{
					// Output is read to the end before waiting, so a full output pipe cannot block
					// sc.exe.
					string output = p.StandardOutput.ReadToEnd();
					p.WaitForExit(5000);
					// Any output containing RUNNING counts as running. Failure to launch sc.exe
					// counts as not running.
					return output.IndexOf("RUNNING", StringComparison.OrdinalIgnoreCase) >= 0;
				}
			}
			catch
			{
				return false;
			}
		}

		private static void TryStartService(string serviceName)
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.FileName = "net.exe";
				psi.Arguments = "start " + serviceName;
				psi.UseShellExecute = false;
				psi.CreateNoWindow = true;
				using (Process p = Process.Start(psi))
				{
					p.WaitForExit(15000);
				}
			}
			catch
			{
			}
		}

		private static bool WaitForServiceRunning(string serviceName, TimeSpan timeout)
		{
			DateTime end = DateTime.UtcNow + timeout;
			while (DateTime.UtcNow < end)
			{
				if (IsServiceRunning(serviceName))
				{
					return true;
				}
				// Each poll runs sc.exe and may wait up to 5 s, so the total can overrun the
				// timeout by about one poll.
				System.Threading.Thread.Sleep(500);
			}
			return false;
		}

		private static void TrySetServiceStartType(string serviceName, string startType)
		{
			try
			{
				ProcessStartInfo psi = new ProcessStartInfo();
				psi.FileName = "sc.exe";
				// sc needs the space after "start=", as in "config RasMan start= demand".
				psi.Arguments = "config " + serviceName + " start= " + startType; // valid types: boot, system, auto, demand, disabled
				psi.UseShellExecute = false;
				psi.CreateNoWindow = true;
				using (Process p = Process.Start(psi))
				{
					p.WaitForExit(5000);
				}
			}
			catch
			{
			}
		}

		private static (List<(string DeviceName, string DeviceType)> Devices, int Code) TryEnumerateDevices()
		{
			int bufferSize = 0;
			int deviceCount = 0;
			// The null-buffer call only asks for the needed size. It is expected to return 603
			// with bufferSize filled in.
			int code = RasEnumDevices(null, ref bufferSize, ref deviceCount);
			if (code == ERROR_BUFFER_TOO_SMALL && bufferSize > 0)
			{
				int sizeOf = Marshal.SizeOf(typeof(RASDEVINFO));
				// Entry count is derived from the reported byte size. For example, 888 bytes with
				// 296-byte entries gives 3 entries, and a size below one entry still gets one
				// slot.
				int maxDevices = bufferSize / sizeOf;
				if (maxDevices == 0)
				{
					maxDevices = 1;
				}

				RASDEVINFO[] devices = new RASDEVINFO[maxDevices];
				for (int i = 0; i < maxDevices; i++)
				{
					// RAS reads dwSize to recognise the structure version, so each element carries
					// it.
					devices[i].dwSize = sizeOf;
				}

				code = RasEnumDevices(devices, ref bufferSize, ref deviceCount);
				if (code == ERROR_SUCCESS)
				{
					List<(string name, string type)> list = new List<(string, string)>();
					// Only the first deviceCount entries are filled by the second call.
					for (int i = 0; i < deviceCount; i++)
					{
						list.Add((devices[i].szDeviceName, devices[i].szDeviceType));
					}
					return (list, ERROR_SUCCESS);
				}

				return (new List<(string, string)>(), code);
			}

			// Success on the size query means no devices are installed, so an empty list is
			// returned.
			if (code == ERROR_SUCCESS)
			{
				return (new List<(string, string)>(), ERROR_SUCCESS);
			}

			return (new List<(string, string)>(), code);
		}

		/// <summary>
		/// Returns the RAS error text; falls back to FormatMessage on failure.
		/// </summary>
		public static string GetRasErrorStringSafe(int errorCode)
		{
			StringBuilder sb = new StringBuilder(512);
			// RasGetErrorString returns 0 on success. For codes it does not know, the system
			// message table is tried next.
			if (RasGetErrorString(errorCode, sb, sb.Capacity) == 0)
			{
				return sb.ToString();
			}

			sb.Clear();
			// Fallback so we always show something
			if (FormatMessage(FORMAT_MESSAGE_FROM_SYSTEM, IntPtr.Zero, errorCode, 0, sb, sb.Capacity, IntPtr.Zero) > 0)
			{
				return sb.ToString().Trim();
			}

			return $"Unknown RAS error {errorCode}";
		}
	}
}
