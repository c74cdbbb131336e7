// Stand-in for the Windows Runtime, for Linux: Windows.Networking and Windows.Networking.Connectivity.
// Environment setting:
//   MPOS_HOST_NAMES  the machine's own addresses that NetworkInformation.GetHostNames() reports,
//                    separated by ';' or ',' (default "127.0.0.1"); each is reported as an
//                    Ethernet adapter (IanaInterfaceType 6) that holds that address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Windows.Foundation;
using Windows.Networking.Connectivity;

namespace Windows.Networking
{
	public sealed class HostName
	{
		public HostName(string hostName) { DisplayName = hostName; }

		public string DisplayName { get; }

		// Set for the machine's own addresses (NetworkInformation.GetHostNames), else null.
		public IPInformation IPInformation { get; internal set; }

		public override string ToString() => DisplayName;
	}
}

namespace Windows.Networking.Connectivity
{
	public enum NetworkConnectivityLevel
	{
		None = 0,
		LocalAccess = 1,
	}

	public sealed class IPInformation
	{
		internal IPInformation(NetworkAdapter adapter) { NetworkAdapter = adapter; }

		public NetworkAdapter NetworkAdapter { get; }
	}

	public sealed class NetworkAdapter
	{
		internal NetworkAdapter(IPAddress address, uint ianaInterfaceType)
		{
			Address = address;
			IanaInterfaceType = ianaInterfaceType;
		}

		internal IPAddress Address { get; }

		public uint IanaInterfaceType { get; }

		public IAsyncOperation<ConnectionProfile> GetConnectedProfileAsync() =>
			AsyncInfo.FromResult(new ConnectionProfile(this));
	}

	public sealed class ConnectionProfile
	{
		private readonly NetworkAdapter _adapter;

		internal ConnectionProfile(NetworkAdapter adapter) { _adapter = adapter; }

		// Local access when an interface of this machine that is up holds the adapter's address.
		public NetworkConnectivityLevel GetNetworkConnectivityLevel()
		{
			// (Linux reports the loopback interface's status as Unknown.)
			bool up = NetworkInterface.GetAllNetworkInterfaces().Any(nic =>
				(nic.OperationalStatus == OperationalStatus.Up || nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
				&& nic.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(_adapter.Address)));
			return up ? NetworkConnectivityLevel.LocalAccess : NetworkConnectivityLevel.None;
		}
	}

	public static class NetworkInformation
	{
		public static IReadOnlyList<HostName> GetHostNames()
		{
			string setting = Environment.GetEnvironmentVariable("MPOS_HOST_NAMES");
			if (string.IsNullOrWhiteSpace(setting)) setting = "127.0.0.1";
			var result = new List<HostName>();
			foreach (string entry in setting.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string address = entry.Trim();
				result.Add(new HostName(address)
				{
					IPInformation = new IPInformation(new NetworkAdapter(IPAddress.Parse(address), 6)),
				});
			}
			return result;
		}
	}
}
