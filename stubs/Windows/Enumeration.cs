// Stand-in for the Windows Runtime, for Linux: Windows.Devices.Enumeration.
// The only devices this stand-in knows are the paired Bluetooth devices of the MPOS_BT_DEVICES
// setting (see Bluetooth.cs); a watcher on the paired-devices selector reports them, any other
// selector reports nothing. Every listed device is accessible (there is no access control here).
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Devices.Bluetooth;
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
	public enum DeviceInformationKind
	{
		AssociationEndpoint = 5,
	}

	public enum DeviceWatcherStatus
	{
		Created = 0,
		Started = 1,
		EnumerationCompleted = 2,
		Stopped = 5,
	}

	public enum DeviceAccessStatus
	{
		Unspecified = 0,
		Allowed = 1,
		DeniedByUser = 2,
		DeniedBySystem = 3,
	}

	public sealed class DeviceInformation
	{
		internal DeviceInformation(PairedDevice device, IEnumerable<string> properties)
		{
			Id = device.Id;
			Name = device.Name;
			var values = new Dictionary<string, object>();
			foreach (string key in properties ?? Enumerable.Empty<string>())
			{
				if (key == "System.Devices.Aep.DeviceAddress") values[key] = device.Mac;
				else if (key == "System.Devices.Aep.IsConnected") values[key] = device.IsConnected;
			}
			Properties = values;
		}

		public string Id { get; }
		public string Name { get; }
		public IReadOnlyDictionary<string, object> Properties { get; }

		public static IAsyncOperation<DeviceInformation> CreateFromIdAsync(string deviceId, IEnumerable<string> additionalProperties)
		{
			PairedDevice device = PairedDevices.Find(deviceId) ?? throw new ArgumentException("No device has the id " + deviceId);
			return AsyncInfo.FromResult(new DeviceInformation(device, additionalProperties));
		}

		/// <summary>
		/// The kind is ignored, and Start matches the filter only as an exact string against the
		/// paired selector, whereas Windows evaluates the filter as an AQS query.
		/// </summary>
		public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind) =>
			new DeviceWatcher(aqsFilter, additionalProperties);
	}

	public sealed class DeviceInformationUpdate
	{
		private DeviceInformationUpdate(string id) { Id = id; }

		public string Id { get; }
	}

	public sealed class DeviceWatcher
	{
		private readonly string _selector;
		private readonly IEnumerable<string> _properties;

		internal DeviceWatcher(string selector, IEnumerable<string> properties)
		{
			_selector = selector;
			_properties = properties;
		}

		public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
#pragma warning disable CS0067 // the paired list does not change while it is watched
		public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
#pragma warning restore CS0067
		public event TypedEventHandler<DeviceWatcher, object> EnumerationCompleted;
		public event TypedEventHandler<DeviceWatcher, object> Stopped;

		public DeviceWatcherStatus Status { get; private set; } = DeviceWatcherStatus.Created;

		// Reports every matching device, then the end of the enumeration, before returning.
		public void Start()
		{
			Status = DeviceWatcherStatus.Started;
			if (_selector == PairedDevices.PairedSelector)
			{
				foreach (PairedDevice device in PairedDevices.Read())
					Added?.Invoke(this, new DeviceInformation(device, _properties));
			}
			Status = DeviceWatcherStatus.EnumerationCompleted;
			EnumerationCompleted?.Invoke(this, null);
		}

		public void Stop()
		{
			// Goes straight to Stopped and raises the event before returning, whereas Windows
			// first moves to Stopping and raises Stopped later.
			Status = DeviceWatcherStatus.Stopped;
			Stopped?.Invoke(this, null);
		}
	}

	public sealed class DeviceAccessInformation
	{
		private DeviceAccessInformation(DeviceAccessStatus status) { CurrentStatus = status; }

		public DeviceAccessStatus CurrentStatus { get; }

		public static DeviceAccessInformation CreateFromId(string deviceId) =>
			new DeviceAccessInformation(PairedDevices.Find(deviceId) != null ? DeviceAccessStatus.Allowed : DeviceAccessStatus.Unspecified);
	}
}
