/*
 * Drives a magnetic stripe reader through a connection object built by
 * MPosConnectionBuilderImplementation. Callers set the interface and address with selectInterface
 * and the command mode with selectCommandMode before openService, because openService builds the
 * connection from those stored fields. While open, four connection callbacks are subscribed: reads
 * matching this DeviceID are passed on to dataEvent, and connect, disconnect and device-list
 * changes become statusUpdateEvent values. In BGATE mode a successful open registers DeviceID with
 * the builder and closeService unregisters it; a failed open unregisters it in any mode.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
	internal class MPosControllerMSRImplementation : MPosControllerMSR, MPosControllerDevices
	{
		public int DeviceID { get; private set; }
		public MPosDeviceType DeviceType { get; private set; }
		public bool IsOpen { get; private set; }
		public MPosInterfaceType InterfaceType { get; private set; }
		public MPosCommandMode CommandMode { get; private set; }
		public IMPosConnection _MPosConnection{ get; private set; }
		public string _ConnectionString { get; private set; }

		/// <summary>
		/// deviceType is cast to MPosDeviceType without range checking; InterfaceType, CommandMode
		/// and _ConnectionString keep their defaults until the select methods are called.
		/// </summary>
		public MPosControllerMSRImplementation(int deviceType, int deviceId)
		{
			MPosDebug.WriteLine("MSRImplementation Constructor : START");
			DeviceID = deviceId;
			DeviceType = (MPosDeviceType)deviceType;
			MPosDebug.WriteLine("MSRImplementation Constructor : DeviceID = " + DeviceID);
			MPosDebug.WriteLine("MSRImplementation Constructor : DeviceType = " + DeviceType);

            MPosDebug.WriteLine("MSRImplementation Constructor : END");
		}

		/// <summary>
		/// Refuses to reopen an open service, then delegates to the other overload with the
		/// DeviceID already held.
		/// </summary>
		public async Task<int> openService(uint timeout = 5)
		{
			if (IsOpen)
			{
				MPosDebug.WriteLine("MSRImplementation openService : MPOS_ALREADY_OPEN");
				MPosDebug.WriteLine("MSRImplementation openService : END");
				return MPosControllerMSRCommandResult.MPOS_ALREADY_OPEN;
			}
			return await openService(DeviceID, timeout);
		}

		/// <summary>
		/// The deviceId argument is stored only after openAsync succeeds, so the cleanup on failure
		/// calls RemoveDevice with the previous DeviceID. The result starts at MPOS_SUCCESS and is
		/// changed only by the failure block.
		/// </summary>
		public async Task<int> openService(int deviceId = 0, uint timeout = 5)
		{
			int result = MPosControllerMSRCommandResult.MPOS_SUCCESS;
			MPosDebug.WriteLine("MSRImplementation openService : START");
			MPosDebug.WriteLine("MSRImplementation openService : ConnectionString = " + _ConnectionString);
			MPosDebug.WriteLine("MSRImplementation openService : CommandMode = " + CommandMode);
			// Uses whatever InterfaceType, _ConnectionString and CommandMode were last selected; a
			// null result ends the call before any handler is attached.
			_MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);

			if (_MPosConnection == null)
			{
				MPosDebug.WriteLine("MSRImplementation openService : MPosConnectionBuilder.Current.Build failed.");
				MPosDebug.WriteLine("MSRImplementation openService : END");
				return MPosControllerMSRCommandResult.MPOS_FAIL_NO_SUCH_DEVICE;
			}

			try
			{
				// Handlers are attached before openAsync so events raised during the open itself
				// are not missed.
				_MPosConnection.addDataReadEvent(this.onDataReadEvent);
				_MPosConnection.addDisconnectedEvent(this.onDisconnectedEvent);
				_MPosConnection.addConnectedEvent(this.onConnectedEvent);
				_MPosConnection.addDeviceListUpdateEvent(this.onDeviceListUpdateEvent);
				if (await _MPosConnection.openAsync(DeviceType, timeout))
				{
					IsOpen = true;
					DeviceID = deviceId;
					// onConnectedEvent is async void, so it runs without being awaited and
					// openService can return before the enable command has been written.
					onConnectedEvent();
				}
			}
			catch (Exception ex)
			{
				MPosDebug.WriteLine("MSRImplementation openService : ex.Message = " + ex.Message);
				IsOpen = false;
			}

			// Reached when openAsync returns false or throws. It detaches every handler attached
			// above and closes with a fixed timeout of 10, leaving _MPosConnection null as
			// closeService does.
			if (IsOpen == false)
			{
				MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
				_MPosConnection.removeDataReadEvent(this.onDataReadEvent);
				_MPosConnection.removeDisconnectedEvent(this.onDisconnectedEvent);
				_MPosConnection.removeConnectedEvent(this.onConnectedEvent);
				_MPosConnection.removeDeviceListUpdateEvent(this.onDeviceListUpdateEvent);
				await _MPosConnection.closeAsync(10);
				_MPosConnection = null;
				result = MPosControllerMSRCommandResult.MPOS_FAIL_NO_SUCH_DEVICE;
			}

			// Only a successful BGATE open adds the device, matching the removal in closeService.
			if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
			{
				if (result == MPosControllerMSRCommandResult.MPOS_SUCCESS)
				{
					MPosConnectionBuilderImplementation.AddDevice(DeviceID);
				}
			}
			MPosDebug.WriteLine("MSRImplementation openService : END");
			return result;
		}

		/// <summary>
		/// Always reports success, even when nothing was open. Clearing dataEvent and
		/// statusUpdateEvent drops every external subscriber, so they must subscribe again after a
		/// later openService.
		/// </summary>
		public async Task<int> closeService(uint closeTimeout = 0)
		{
			MPosDebug.WriteLine("MSRImplementation closeService : START");
			if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
			{
				MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
			}
			IsOpen = false;
			statusUpdateEvent = null;
			dataEvent = null;

			if (_MPosConnection != null)
			{
				_MPosConnection.removeDataReadEvent(this.onDataReadEvent);
				_MPosConnection.removeDisconnectedEvent(this.onDisconnectedEvent);
				_MPosConnection.removeConnectedEvent(this.onConnectedEvent);
				_MPosConnection.removeDeviceListUpdateEvent(this.onDeviceListUpdateEvent);
				await _MPosConnection.closeAsync(closeTimeout);
				_MPosConnection = null;
			}
			MPosDebug.WriteLine("MSRImplementation closeService : END");
			return MPosControllerMSRCommandResult.MPOS_SUCCESS;
		}

		public bool isOpen()
		{
			return this.IsOpen;
		}

		public event Action<byte[]> dataEvent = null;
		public event Action<uint> statusUpdateEvent = null;

		public int selectCommandMode(int commandMode)
		{
			MPosDebug.WriteLine("MSRImplementation selectCommandMode : START");
			MPosDebug.WriteLine("MSRImplementation selectCommandMode : commandMode = " + commandMode);
			CommandMode = (MPosCommandMode)commandMode;
			MPosDebug.WriteLine("MSRImplementation selectCommandMode : END");
			return MPosControllerMSRCommandResult.MPOS_SUCCESS;
		}

		public int selectInterface(int interfaceType, string address)
		{
			MPosDebug.WriteLine("MSRImplementation selectInterface : START");
			MPosDebug.WriteLine("MSRImplementation selectInterface : interfaceType = " + interfaceType + " address = " + address);
			// Accepts the int only if it equals a defined MPosInterfaceType value. Otherwise it
			// returns MPOS_FAIL_INVALID_PARAMETER and leaves the earlier interface and address as
			// they were. The address itself is not checked.
			if(Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
			{
				InterfaceType = (MPosInterfaceType)interfaceType;
				this._ConnectionString = address;
				MPosDebug.WriteLine("MSRImplementation selectInterface : _ConnectionString = " + _ConnectionString);
				MPosDebug.WriteLine("MSRImplementation selectInterface : END");
				return MPosControllerMSRCommandResult.MPOS_SUCCESS;
			}
			MPosDebug.WriteLine("MSRImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
			MPosDebug.WriteLine("MSRImplementation selectInterface : END");
			return MPosControllerMSRCommandResult.MPOS_FAIL_INVALID_PARAMETER;
		}

		/// <summary>
		/// Always returns MPOS_FAIL_NOT_SUPPORT; transactionMode is ignored.
		/// </summary>
		public async Task<int> setTransaction(int transactionMode)
		{
			return MPosResult.MPOS_FAIL_NOT_SUPPORT;
		}

		public async Task<int> directIO(byte[] data)
		{
			MPosDebug.WriteLine("MSRImplementation directIO : START");

			if (!IsOpen || _MPosConnection == null)
			{
				MPosDebug.WriteLine("MSRImplementation directIO : MPOS_FAIL_NO_OPEN");
				MPosDebug.WriteLine("MSRImplementation directIO : END");
				return MPosControllerMSRCommandResult.MPOS_FAIL_NO_OPEN;
			}

			// Null data skips the write, so actualSize stays 0 and the call reports
			// MPOS_FAIL_FATAL_ERROR rather than success.
			int actualSize = 0;
			if (data != null)
			{
				MPosDebug.WriteLine("MSRImplementation directIO : data.Length = " + data.Length);
				actualSize = await _MPosConnection.writeAsync(DeviceID, data, false, true, 3000);
				MPosDebug.WriteLine("MSRImplementation directIO : written bytes = " + actualSize);
			}

			MPosDebug.WriteLine("MSRImplementation directIO : END");

			// Any non-positive byte count returned by writeAsync is treated as a fatal error; a
			// partial write with a positive count still counts as success.
			if (actualSize <= 0)
			{
				return MPosControllerMSRCommandResult.MPOS_FAIL_FATAL_ERROR;
			}
			return MPosControllerMSRCommandResult.MPOS_SUCCESS;
		}

		/// <summary>
		/// Sends a mode-specific enable command, then reports CONNECTION_ONLINE. It is invoked
		/// directly by openService and also by the connection's connected callback.
		/// </summary>
		async private void onConnectedEvent()
		{
			MPosDebug.WriteLine("MSRImplementation onConnectedEvent");
			byte[] cmd = null;
			if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
			{
				// Set the device enable to read magnetic stripe card.
				// This doesn't check the return value because keep a connection is important.

				cmd = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
			}
			else
			{
				// The ID is packed into a single byte of the command. IDs of 255 or more get no
				// command here, and the null cmd is still passed to writeAsync.
				if (DeviceID < 255)
				{
					cmd = new byte[] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };
				}
			}

            await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000);

			if (statusUpdateEvent == null)
			{
				MPosDebug.WriteLine("MSRImplementation onConnectedEvent : statusUpdateEvent is null");
			}
			MPosDebug.WriteLine("MSRImplementation onConnectedEvent : fireStatusUpdateEvent");
			statusUpdateEvent?.Invoke(MPosStatus.CONNECTION_ONLINE);
		}

		/// <summary>
		/// Only forwards CONNECTION_OFFLINE. IsOpen and the connection are left unchanged, so
		/// closeService is still needed to release them.
		/// </summary>
		private void onDisconnectedEvent()
		{
			MPosDebug.WriteLine("MSRImplementation onDisconnectedEvent");
			if (statusUpdateEvent == null)
			{
				MPosDebug.WriteLine("MSRImplementation onDisconnectedEvent : statusUpdateEvent is null");
			}
			MPosDebug.WriteLine("MSRImplementation onDisconnectedEvent : fireStatusUpdateEvent");
			statusUpdateEvent?.Invoke(MPosStatus.CONNECTION_OFFLINE);
		}

		/// <summary>
		/// The connection can deliver data for several device IDs. Only non-null data whose
		/// deviceId equals this instance's DeviceID reaches dataEvent.
		/// </summary>
		void onDataReadEvent(int deviceId, byte[] data)
		{
			MPosDebug.WriteLine("MSRImplementation onDataReadEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID);
			if (data == null)
			{
				return;
			}
			if (deviceId != DeviceID)
			{
				return;
			}
			if (dataEvent == null)
			{
				MPosDebug.WriteLine("MSRImplementation onDataReadEvent : dataEvent is null");
			}
			dataEvent?.Invoke(data);
		}

		void onDeviceListUpdateEvent(int[] devList)
		{
			// Raises a status on every list update, even when the state has not changed: for
			// example, a list of {1, 3} with DeviceID 2 gives CONNECTION_OFFLINE, and with
			// DeviceID 3 gives CONNECTION_ONLINE.
			if (!devList.Any(x => x == DeviceID))
			{
				statusUpdateEvent?.Invoke(MPosStatus.CONNECTION_OFFLINE);
			}
			else
			{
				statusUpdateEvent?.Invoke(MPosStatus.CONNECTION_ONLINE);
			}
		}
	}
}
