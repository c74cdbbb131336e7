/*
 * Wraps one MPos device behind a connection built by MPosConnectionBuilderImplementation. It opens
 * and closes that connection and turns its callbacks into the dataEvent and statusUpdateEvent that
 * callers subscribe to. Call selectInterface and selectCommandMode before openService, because the
 * connection is built from the InterfaceType, _ConnectionString and CommandMode they store.
 * openService attaches four private handlers to the connection and, on success, marks the object
 * open and sends a read-mode command; closeService and a failed open detach the same handlers and
 * drop the connection. In BGATE command mode the device id is also registered with the builder
 * while the device is open.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Class Method For Interface USB Serial
    /// </summary>
    internal class MPosControllerUSBSerialImplementation : MPosControllerUSBSerial, MPosControllerDevices
    {
        /// <summary>
        /// Stores the id and casts the integer to MPosDeviceType without a range check; the object
        /// starts closed, in BGATE command mode, with no connection string and no connection.
        /// </summary>
        public MPosControllerUSBSerialImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("USBSerialImplementation Constructor : START");

            this.DeviceID = deviceId;
            this.DeviceType = (MPosDeviceType)deviceType;

            MPosDebug.WriteLine("USBSerialImplementation Constructor : DeviceID = " + this.DeviceID.ToString());
            MPosDebug.WriteLine("USBSerialImplementation Constructor : DeviceType = " + this.DeviceType.ToString());

            MPosDebug.WriteLine("USBSerialImplementation Constructor : END");
        }

        #region Overrided Method

        /// <summary>
        /// Open Device
        /// </summary>
        public async Task<int> openService(uint timeout = 5)
        {
            //Check Connected
            if (this.IsOpen == true)
            {
                MPosDebug.WriteLine("USBSerialImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("USBSerialImplementation openService : END");
                return MPosConstant.MPOS_ALREADY_OPEN;
            }

            // Delegates to the overload below with the stored DeviceID, so a reopen targets the
            // same device; the already-open check exists only in this overload.
            return await openService(this.DeviceID, timeout);

        }

        /// <summary>
        /// Open Device By DeviceID
        /// </summary>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            int result = MPosConstant.MPOS_SUCCESS;

            MPosDebug.WriteLine("USBSerialImplementation openService : START");
            MPosDebug.WriteLine("USBSerialImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("USBSerialImplementation openService : CommandMode = " + CommandMode.ToString());
            // A new connection is built on every open from the values stored by selectInterface
            // and selectCommandMode; if selectInterface was never called, _ConnectionString is
            // still null here.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);

            //Check Object is Null
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("USBSerialImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("USBSerialImplementation openService : END");
                return MPosResult.MPOS_FAIL_CONNECT;
            }

            try
            {

                // Handlers are attached before openAsync, so any callback the connection raises
                // while opening already reaches this object; the failure path below and
                // closeService detach the same four.
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);

                // A false result leaves IsOpen false without throwing, so it takes the same
                // cleanup path as an exception.
                if ((await _MPosConnection.openAsync(this.DeviceType, timeout)) == true)
                {
                    this.IsOpen = true;
                    this.DeviceID = deviceId;
                    // Invoked directly as well as registered as the connected handler; because it
                    // is async void, openService does not wait for its write, and the surrounding
                    // try does not catch its exceptions.
                    onConnectedEvent();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("USBSerialImplementation openService : ex.Message = " + ex.Message);
                this.IsOpen = false;
            }

            // Reached when openAsync returned false or threw. The device id is removed from the
            // builder, the connection is closed with a timeout of 10 and discarded, and a later
            // openService builds a fresh one.
            if (this.IsOpen == false)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(this.DeviceID);
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(10);
                _MPosConnection = null;
                result = MPosResult.MPOS_FAIL_CONNECT;
            }

            // Only a successful open in BGATE mode registers the device id, matching the
            // BGATE-only RemoveDevice in closeService.
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && result == MPosConstant.MPOS_SUCCESS)
            {
                MPosConnectionBuilderImplementation.AddDevice(this.DeviceID);
            }

            MPosDebug.WriteLine("USBSerialImplementation openService : END");

            return result;
        }

        /// <summary>
        /// Close Device
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("USBSerialImplementation closeService : START");
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(this.DeviceID);
            }
            this.IsOpen = false;
            // Clearing both events drops every subscriber, so a caller that reopens after closing
            // must subscribe again.
            this.statusUpdateEvent = null;
            this.dataEvent = null;

            // Null when the device was never opened or the open failed; in that case only the
            // flags and events are reset.
            if (_MPosConnection != null)
            {

                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);


                await _MPosConnection.closeAsync(closeTimeout);

                _MPosConnection = null;
            }

            MPosDebug.WriteLine("USBSerialImplementation closeService : END");

            // Returns success in every case, including when nothing was open.
            return MPosConstant.MPOS_SUCCESS;
        }

        /// <summary>
        /// Return True/False Based Whether Connected
        /// </summary>
        public bool isOpen()
        {
            return this.IsOpen;

        }

        /// <summary>
        /// Set ControllerDevice CommandMode
        /// </summary>
        public int selectCommandMode(int commandMode) 
        {
            MPosDebug.WriteLine("USBSerialImplementation selectCommandMode : START");
            MPosDebug.WriteLine("USBSerialImplementation selectCommandMode : commandMode = " + commandMode.ToString());

            // The cast accepts any integer. The mode takes effect on the next openService, which
            // passes it to the builder, and it also decides which command onConnectedEvent sends.
            this.CommandMode = (MPosCommandMode)commandMode;

            MPosDebug.WriteLine("USBSerialImplementation selectCommandMode : END");

            return MPosConstant.MPOS_SUCCESS;
        }

        /// <summary>
        /// Set ControllerDevice InterfaceType
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("USBSerialImplementation selectInterface : START");
            MPosDebug.WriteLine("USBSerialImplementation selectInterface : interfaceType = " + interfaceType.ToString() + " address = " + address);

            // Accepts interfaceType only if it equals a defined MPosInterfaceType value; a
            // rejected value leaves the previous InterfaceType and _ConnectionString unchanged.
            // The address is stored as given, including null.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                this.InterfaceType = (MPosInterfaceType)interfaceType;

                _ConnectionString = address;

                MPosDebug.WriteLine("USBSerialImplementation selectInterface : _ConnectionString = " + _ConnectionString);
                MPosDebug.WriteLine("USBSerialImplementation selectInterface : END");

                return MPosConstant.MPOS_SUCCESS;
            }
            else
            {
                MPosDebug.WriteLine("USBSerialImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("USBSerialImplementation selectInterface : END");

                return MPosConstant.MPOS_FAIL_INVALID_PARAMETER;
            }
        }

        /// <summary>
        /// Set Transaction This Feature is not working.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            // Transactions are not supported here; every call returns MPOS_FAIL_NOT_SUPPORT
            // without awaiting anything.
            return MPosResult.MPOS_FAIL_NOT_SUPPORT;
        }

        /// <summary>
        /// Write Raw Data To Device
        /// </summary>
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("USBSerialImplementation directIO : START");

            // Rejects writes before a successful openService and after closeService, both of which
            // leave the connection null or IsOpen false.
            if (this.IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("USBSerialImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("USBSerialImplementation directIO : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // writtenBytes stays 0 when data is null, so a null array ends in MPOS_FAIL rather
            // than success.
            int writtenBytes = 0;

            if (data != null)
            {
                MPosDebug.WriteLine("USBSerialImplementation directIO : data.Length = " + data.Length.ToString());
                // Writes to the stored DeviceID with a 3000 timeout; the two flags are false and
                // true here, unlike the false, false used for the read-mode command in
                // onConnectedEvent.
                writtenBytes = await _MPosConnection.writeAsync(this.DeviceID, data, false, true, 3000);
                MPosDebug.WriteLine("USBSerialImplementation directIO : written bytes = " + writtenBytes.ToString());
            }

            MPosDebug.WriteLine("USBSerialImplementation directIO : END");

            // Any count of zero or below is reported as MPOS_FAIL, whether it comes from null data
            // or from writeAsync. Any positive count, even one smaller than data.Length, reports
            // success.
            if (writtenBytes <= 0)
            {
                return MPosResult.MPOS_FAIL;
            }

            return MPosConstant.MPOS_SUCCESS;
        }

        /// <summary>
        /// Event Listener Set From Api Service
        /// </summary>
        public event Action<byte[]> dataEvent;

        /// <summary>
        /// Event Listener Set From Api Service
        /// </summary>
        public event Action<uint> statusUpdateEvent;

        /// <summary>
        /// USB Equipment connection event handler
        /// </summary>
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("USBSerialImplementation onConnectedEvent");

            byte[] buffer = null;
            // BGATE mode asks MPosBgateCmdBuilder for an auto-enable read-mode command addressed
            // to DeviceID. Other modes send a fixed five-byte command whose fourth byte is the
            // device id, which fits in one byte only when DeviceID is below 255. With DeviceID 255
            // or above outside BGATE mode, buffer stays null and is passed to writeAsync as it is.
            if (this.CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                buffer = MPosBgateCmdBuilder.getReadModeCmd((UInt32)this.DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if(this.DeviceID < 255)
            {
                buffer = new byte[] { 0x08, 0x7E, 0x52, (byte)this.DeviceID, 0x01 };
            }
            await _MPosConnection.writeAsync(this.DeviceID, buffer, false, false, 3000);

            if (statusUpdateEvent == null) MPosDebug.WriteLine("USBSerialImplementation onConnectedEvent : statusUpdateEvent is null");

            MPosDebug.WriteLine("USBSerialImplementation onConnectedEvent : fireStatusUpdateEvent");
            // The online status is raised only after the write completes; with no subscribers the
            // null-conditional call does nothing.
            statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_ONLINE);
        }

        /// <summary>
        /// Event handler that processes when a USB device is disconnected
        /// </summary>
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("USBSerialImplementation onDisconnectedEvent");

            if (statusUpdateEvent == null) MPosDebug.WriteLine("USBSerialImplementation onDisconnectedEvent : statusUpdateEvent is null");

            MPosDebug.WriteLine("USBSerialImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            // Only reports offline; IsOpen and the connection are left unchanged, so the caller
            // still has to call closeService.
            statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_OFFLINE);
        }

        /// <summary>
        /// Event handler that occurs when USB data is received
        /// </summary>
        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("USBSerialImplementation onDataReadEvent : deviceId = " + deviceId.ToString() + ", DeviceID = " + this.DeviceID.ToString());

            // Null data and data tagged with another device id are ignored, so only reads for this
            // object's DeviceID reach dataEvent.
            if (data == null) return;
            if (deviceId != this.DeviceID) return;

            if (dataEvent == null) MPosDebug.WriteLine("USBSerialImplementation onDataReadEvent : dataEvent is null");
            dataEvent?.Invoke(data);

        }


        /// <summary>
        /// Event Handler that processes when device list changes
        /// </summary>
        private void onDeviceListUpdateEvent(int[] devList)
        {
            // Reports online when the updated list contains DeviceID and offline otherwise. For
            // example, with DeviceID 3 the list {1, 3} gives online and {1, 2} gives offline, and
            // an empty list gives offline.
            if (!devList.Any(x => x == this.DeviceID))
            {
                statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_OFFLINE);
            }
            else
            {
                statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_ONLINE);
            }
        }

        #endregion Overrided Method

        #region public variable

        /// <summary>
        /// Device ID
        /// </summary>
        public int DeviceID { get; private set; }

        /// <summary>
        /// Device Type (Android Type Only)
        /// </summary>
        public MPosDeviceType DeviceType { get; private set; }

        /// <summary>
        /// Flag For Connected
        /// </summary>
        public bool IsOpen { get; private set; } = false;

        /// <summary>
        /// Set CommandMode
        /// </summary>
        public MPosCommandMode CommandMode { get; private set; } = MPosCommandMode.MPOS_COMMAND_MODE_BGATE;

        /// <summary>
        /// Interface Class
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; } = null;

        /// <summary>
        /// Interface Type
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; }

        /// <summary>
        /// Device Address
        /// </summary>
        public string _ConnectionString { get; private set; } = null;

        public Task<byte[]> getOccuredData()
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
