using System;
using System.Net.NetworkInformation;

namespace PelraLix.Core.OysterConnection
{
	/// <summary>
	/// The NetworkInterface calls, answering "no network" where the system can't be asked.
	/// </summary>
	public static class NetworkInterfaceHelper
	{
		public static bool GetIsNetworkAvailableSafe()
		{
			try
			{
				return NetworkInterface.GetIsNetworkAvailable();
			}
			catch (Exception)
			{
				return false;
			}
		}

		public static NetworkInterface[] GetAllNetworkInterfacesSafe()
		{
			try
			{
				return NetworkInterface.GetAllNetworkInterfaces();
			}
			catch (Exception)
			{
				return new NetworkInterface[0];
			}
		}
	}
}
