// Stand-in for the Windows Runtime, for Linux: Windows.Devices.Bluetooth and .Rfcomm.
// There is no Bluetooth radio: the paired devices come from an environment setting, and each
// device's serial-port (RFCOMM) service is a TCP endpoint that StreamSocket then connects to.
// Environment setting:
//   MPOS_BT_DEVICES  paired devices, entries separated by ';', each `name|MAC|host:port`,
//                    e.g. "SPP-R200III|74:F0:7D:00:00:01|127.0.0.1:9100". The device id is
//                    "bluetooth:" + the MAC in lower case; its host name reads "(mac)".
// A device counts as connected while this machine holds an established TCP connection to its
// host:port.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Foundation;
using Windows.Networking;

namespace Windows.Devices.Bluetooth
{
	public enum BluetoothCacheMode
	{
		Uncached = 1,
	}

	public enum BluetoothConnectionStatus
	{
		Disconnected = 0,
		Connected = 1,
	}

	internal sealed class PairedDevice
	{
		public string Name;
		public string Mac;
		public string Host;
		public string Port;

		public string Id => "bluetooth:" + Mac;

		public bool IsConnected
		{
			get
			{
				IPAddress[] addresses = Dns.GetHostAddresses(Host);
				return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections().Any(c =>
					c.State == TcpState.Established && c.RemoteEndPoint.Port.ToString() == Port
					&& addresses.Contains(c.RemoteEndPoint.Address.IsIPv4MappedToIPv6 ? c.RemoteEndPoint.Address.MapToIPv4() : c.RemoteEndPoint.Address));
			}
		}
	}

	internal static class PairedDevices
	{
		public const string PairedSelector = "bluetooth:paired";

		public static List<PairedDevice> Read()
		{
			var result = new List<PairedDevice>();
			string setting = Environment.GetEnvironmentVariable("MPOS_BT_DEVICES") ?? "";
			foreach (string entry in setting.Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
			{
				string[] fields = entry.Split('|');
				int colon = fields[2].LastIndexOf(':');
				result.Add(new PairedDevice
				{
					Name = fields[0],
					Mac = fields[1].Trim().ToLowerInvariant(),
					Host = fields[2].Substring(0, colon),
					Port = fields[2].Substring(colon + 1),
				});
			}
			return result;
		}

		public static PairedDevice Find(string id) => Read().FirstOrDefault(d => d.Id == id);
	}

	public sealed class BluetoothDevice
	{
		private readonly PairedDevice _device;

		private BluetoothDevice(PairedDevice device) { _device = device; }

		public static string GetDeviceSelectorFromPairingState(bool pairingState) =>
			pairingState ? PairedDevices.PairedSelector : "bluetooth:unpaired";

		// Null when no paired device has that id.
		public static IAsyncOperation<BluetoothDevice> FromIdAsync(string deviceId)
		{
			PairedDevice device = PairedDevices.Find(deviceId);
			return AsyncInfo.FromResult(device == null ? null : new BluetoothDevice(device));
		}

		public HostName HostName => new HostName("(" + _device.Mac + ")");
		public string Name => _device.Name;
		public string DeviceId => _device.Id;
		public ulong BluetoothAddress => Convert.ToUInt64(_device.Mac.Replace(":", ""), 16);

		// The setting gives no class of device.
		public object ClassOfDevice => null;

		public BluetoothConnectionStatus ConnectionStatus =>
			_device.IsConnected ? BluetoothConnectionStatus.Connected : BluetoothConnectionStatus.Disconnected;

		// Each device offers one service, the serial port, at its host:port.
		public IAsyncOperation<RfcommDeviceServicesResult> GetRfcommServicesForIdAsync(RfcommServiceId serviceId, BluetoothCacheMode cacheMode)
		{
			var services = new List<RfcommDeviceService>();
			if (serviceId.Uuid == RfcommServiceId.SerialPort.Uuid)
				services.Add(new RfcommDeviceService(new HostName(_device.Host), _device.Port));
			return AsyncInfo.FromResult(new RfcommDeviceServicesResult(services));
		}
	}
}

namespace Windows.Devices.Bluetooth.Rfcomm
{
	public sealed class RfcommServiceId
	{
		private RfcommServiceId(Guid uuid) { Uuid = uuid; }

		public Guid Uuid { get; }

		// The Bluetooth serial port profile's service class.
		public static RfcommServiceId SerialPort { get; } = new RfcommServiceId(new Guid("00001101-0000-1000-8000-00805F9B34FB"));

		public static RfcommServiceId FromUuid(Guid uuid) => new RfcommServiceId(uuid);
	}

	public sealed class RfcommDeviceServicesResult
	{
		internal RfcommDeviceServicesResult(IReadOnlyList<RfcommDeviceService> services) { Services = services; }

		public IReadOnlyList<RfcommDeviceService> Services { get; }
	}

	public sealed class RfcommDeviceService
	{
		internal RfcommDeviceService(HostName connectionHostName, string connectionServiceName)
		{
			ConnectionHostName = connectionHostName;
			ConnectionServiceName = connectionServiceName;
		}

		public HostName ConnectionHostName { get; }
		public string ConnectionServiceName { get; }
	}
}
