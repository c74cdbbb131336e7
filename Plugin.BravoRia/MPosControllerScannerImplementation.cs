/*
 * Drives one scanner device through a connection object. Callers set the interface and address
 * with selectInterface and, if needed, the command mode with selectCommandMode, then call
 * openService, which builds a connection, attaches four connection callbacks and opens it. On
 * success, onConnectedEvent writes a read-mode command and raises statusUpdateEvent with online.
 * Reads tagged with this device's id are passed on through dataEvent, and device-list updates
 * become online or offline status. closeService detaches the callbacks, clears both subscriber
 * lists and closes the connection. In BGATE mode the device id is also added to and removed from
 * the connection builder's device list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal class MPosControllerScannerImplementation : Abstractions.MPosControllerScanner, Abstractions.MPosControllerDevices
    {
        /// <inheritdoc/>
        public int DeviceID { get; private set; }
        /// <inheritdoc/>
        public MPosDeviceType DeviceType { get; private set; }
        /// <inheritdoc/>
        public bool IsOpen { get; private set; }
        /// <inheritdoc/>
        public MPosInterfaceType InterfaceType { get; private set; }
        /// <inheritdoc/>
        public MPosCommandMode CommandMode { get; private set; }

        /// <summary>
        ///     Instance of MPosConnectionInterface{<see cref="Abstractions.IMPosConnection"/>}.
        /// </summary>
        public Abstractions.IMPosConnection _MPosConnection { get; private set; }

        /// <summary>
        ///     Connection string.
        /// </summary>
        public string _ConnectionString { get; private set; }

        // Thinner use only.
        public Task<byte[]> getOccuredData()
        {
            throw new NotImplementedException();
        }

        // Constructor.
        public MPosControllerScannerImplementation(int deviceType, int deviceId)
        {
            // Stores the id and casts the raw type to MPosDeviceType. The interface, address and
            // command mode keep their default values until the select methods are called.
            MPosDebug.WriteLine("ScannerImplementation Constructor : START");
            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;
            MPosDebug.WriteLine("ScannerImplementation Constructor : DeviceID = " + DeviceID.ToString());
            MPosDebug.WriteLine("ScannerImplementation Constructor : DeviceType = " + DeviceType.ToString());
            MPosDebug.WriteLine("ScannerImplementation Constructor : END");
        }

        /// <inheritdoc/>
        public async Task<int> openService(uint timeout = 5)
        {
            // Returns early when already open. Otherwise it delegates with the DeviceID given to
            // the constructor.
            if (isOpen())
            {
                MPosDebug.WriteLine("ScannerImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("ScannerImplementation openService : END");
                return MPosResults.MPOS_ALREADY_OPEN;
            }
            // The named deviceId argument selects the two-parameter overload, so this call does
            // not recurse into itself.
            return await openService(deviceId: DeviceID, timeout: timeout);
        }

        /// <inheritdoc/>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            int ret;

            MPosDebug.WriteLine("ScannerImplementation openService : START");
            MPosDebug.WriteLine("ScannerImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("ScannerImplementation openService : CommandMode = " + CommandMode.ToString());
            if (isOpen())
            {
                MPosDebug.WriteLine("ScannerImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("ScannerImplementation openService : END");
                return MPosResults.MPOS_ALREADY_OPEN;
            }

            // Built from the values stored by selectInterface and selectCommandMode. A null result
            // returns MPOS_FAIL_CONNECT before any handler is attached.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(connectionType: InterfaceType, connectionInfo: _ConnectionString, commandMode: (int)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("ScannerImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("ScannerImplementation openService : END");
                return MPosResults.MPOS_FAIL_CONNECT;
            }
            try
            {
                // Handlers are attached before openAsync, so callbacks raised while opening reach
                // this instance.
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);
                // DeviceID changes only after a successful open. onConnectedEvent is then called
                // directly to write the read-mode command and report online.
                if (await _MPosConnection.openAsync(DeviceType, timeout))
                {
                    IsOpen = true;
                    DeviceID = deviceId;
                    onConnectedEvent();
                }
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("ScannerImplementation openService : ex.Message = " + e.Message);
                // An exception from attaching handlers or opening is logged and handled like
                // openAsync returning false.
                IsOpen = false;
            }

            // The failure path undoes the setup: it removes the current DeviceID from the builder
            // list, detaches all four handlers, closes with timeout 10 and drops the connection. A
            // later openService therefore starts from scratch.
            if (IsOpen == false)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(10);
                _MPosConnection = null;
                ret = MPosResults.MPOS_FAIL_CONNECT;
            }
            else
            {
                ret = MPosResults.MPOS_OK;
            }

            // The id is registered with the builder only in BGATE mode and only on success,
            // matching the removal in closeService.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && ret == MPosResults.MPOS_OK)
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }

            MPosDebug.WriteLine("ScannerImplementation openService : END");

            return ret;
        }

        /// <inheritdoc/>
        public async  Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("ScannerImplementation closeService : START");
            // Returns MPOS_OK even when nothing was open. Because both event subscriber lists are
            // cleared, callers must subscribe again after reopening.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }
            IsOpen = false;
            statusUpdateEvent = null;
            dataEvent = null;
            if (_MPosConnection != null)
            {
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                // The default closeTimeout here is 0, while the failure path in openService closes
                // with 10.
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }
            MPosDebug.WriteLine("ScannerImplementation closeService : END");
            return MPosResults.MPOS_OK;
        }

        /// <inheritdoc/>
        public bool isOpen()
        {
            return IsOpen;
        }

        /// <inheritdoc/>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("ScannerImplementation selectCommandMode : START");
            MPosDebug.WriteLine("ScannerImplementation selectCommandMode : commandMode = " + commandMode.ToString());
            // The value is not validated. It takes effect at the next openService, because the
            // mode is read when the connection is built and when onConnectedEvent picks its
            // command.
            CommandMode = (MPosCommandMode)commandMode;
            MPosDebug.WriteLine("ScannerImplementation selectCommandMode : END");
            return MPosResults.MPOS_OK;
        }

        /// <inheritdoc/>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("ScannerImplementation selectInterface : START");
            MPosDebug.WriteLine("ScannerImplementation selectInterface : interfaceType = " + interfaceType.ToString() + " address = " + address);
            // Accepts interfaceType only if it equals a defined MPosInterfaceType value. An
            // undefined number leaves both the interface and the address unchanged and returns
            // MPOS_FAIL_INVALID_PARAMETER. The address itself is not checked.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("ScannerImplementation selectInterface : _ConnectionString = " + _ConnectionString);
                MPosDebug.WriteLine("ScannerImplementation selectInterface : END");
                return MPosResults.MPOS_OK;
            }
            MPosDebug.WriteLine("ScannerImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
            MPosDebug.WriteLine("ScannerImplementation selectInterface : END");
            return MPosResults.MPOS_FAIL_INVALID_PARAMETER;
        }

        /// <summary>
        /// Start or end customer transaction.
        /// Not support.
        /// </summary>
        /// <param name="transactionMode">Customer transaction mode.</param>
        /// <returns>Return error code.</returns>
        public async Task<int> setTransaction(int transactionMode)
        {
            // Always reports not supported and performs no I/O.
            return MPosResults.MPOS_FAIL_NOT_SUPPORTED;
        }

        /// <inheritdoc/>
        public async Task<int> directIO(byte[] data)
        {

            int ret;

            MPosDebug.WriteLine("ScannerImplementation directIO : START");

            // Both the open flag and a live connection are required.
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("ScannerImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("ScannerImplementation directIO : END");
                return MPosResults.MPOS_FAIL_NO_OPEN;
            }
            int written = 0;

            // With null data no write happens and written stays 0, so the result is
            // MPOS_FAIL_SEND.
            if (data != null)
            {
                MPosDebug.WriteLine("ScannerImplementation directIO : data.Length = " + data.Length.ToString());

                // Unlike the command in onConnectedEvent, this write is made with addBgtHeader set
                // to true.
                written = await _MPosConnection.writeAsync(deviceId: DeviceID, data: data, storeData: false, addBgtHeader: true);
                MPosDebug.WriteLine("ScannerImplementation directIO : written bytes = " + written.ToString());
            }

            MPosDebug.WriteLine("ScannerImplementation directIO : END");

            // A count of zero or less is treated as a failed send. Any positive count is treated
            // as success, even if fewer bytes than data.Length were written.
            if (written <= 0)
            {
                // Send failed.
                ret = MPosResults.MPOS_FAIL_SEND;
            }
            else
            {
                // Send ok.
                ret = MPosResults.MPOS_OK;
            }

            return ret;
        }

        /// <inheritdoc/>
        public event Action<byte[]> dataEvent;

        /// <inheritdoc/>
        public event Action<UInt32> statusUpdateEvent;

        /// <summary>
        ///     An event to process that is connected from Device.
        /// </summary>
        async private void onConnectedEvent()
        {
            // Runs both as the connection's connected callback and directly from openService after
            // a successful open. It is async void, so the caller does not wait for the write
            // below.
            MPosDebug.WriteLine("ScannerImplementation onConnectedEvent");

            byte[] cmd = null;
            // In BGATE mode the command comes from MPosBgateCmdBuilder with AUTO_ENABLE. Otherwise
            // a five-byte command is built.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // Set device to read mode.
                cmd = MPosBgateCmdBuilder.getReadModeCmd(deviceId: (UInt32)DeviceID, mode: Abstractions.BgateDeviceReadMode.AUTO_ENABLE);
            }
            else
            {
                if (DeviceID < 255)
                {
                    // The device id is the fourth byte. With DeviceID 3 the bytes are 0x08, 0x7E,
                    // 0x52, 0x03, 0x01.
                    cmd = new byte[] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };
                }
            }
            // Written with addBgtHeader false. When DeviceID is 255 or more outside BGATE mode,
            // cmd is still null at this point.
            await _MPosConnection.writeAsync(deviceId: DeviceID, data: cmd, storeData: false, addBgtHeader: false);

            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("ScannerImplementation onConnectedEvent : statusUpdateEvent is null");
            }

            // Fire status update event.
            MPosDebug.WriteLine("ScannerImplementation onConnectedEvent : fireStatusUpdateEvent");
            // Subscribers receive online only after the write has completed.
            statusUpdateEvent?.Invoke(MPosStatus.STATUS_ONLINE);
        }

        /// <summary>
        ///     An event to process that is disconnected from Device.
        /// </summary>
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("ScannerImplementation onDisconnectedEvent");

            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("ScannerImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }

            // Fire status update event.
            MPosDebug.WriteLine("ScannerImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            // Only reports offline. IsOpen and the connection are left as they are, so isOpen()
            // stays true until closeService.
            statusUpdateEvent?.Invoke(MPosStatus.STATUS_OFFLINE);
        }

        /// <summary>
        ///     An event to process that is Read data from Device.
        /// </summary>
        /// <param name="deviceId">Id of the device from which the read came from.</param>
        /// <param name="data">Data to be <see cref="Action{int, byte[]}"/></param>
        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("ScannerImplementation onDataReadEvent : deviceId = " + deviceId.ToString() + ", DeviceID = " + DeviceID.ToString());

            // Null data is dropped before the id check.
            if (data == null)
            {
                return;
            }

            // Only reads tagged with this instance's DeviceID are forwarded. Data for other ids is
            // ignored without logging.
            if (deviceId != DeviceID)
            {
                return;
            }

            if (dataEvent == null)
            {
                MPosDebug.WriteLine("ScannerImplementation onDataReadEvent : dataEvent is null");
            }

            // Fire data event.
            dataEvent?.Invoke(data);
        }

        /// <summary>
        /// Maps list membership to status. For the list {1, 4}, DeviceID 4 raises online and
        /// DeviceID 2 raises offline. IsOpen is not changed either way.
        /// </summary>
        private void onDeviceListUpdateEvent(int[] devList)
        {
            if (devList.Any(x => x == DeviceID))
            {
                // Fire status update event.
                statusUpdateEvent?.Invoke(MPosStatus.STATUS_ONLINE);
            }
            else
            {
                // Fire status update event.
                statusUpdateEvent?.Invoke(MPosStatus.STATUS_OFFLINE);
            }
        }
    }
}
