/*
 * Controls an RFID unit through a connection that is built from an interface type, an address and
 * a command mode, so selectInterface and selectCommandMode must run before openService reads those
 * values. Opening subscribes four handlers to the connection, opens it, and on success sends a
 * read-mode command and reports online; on failure it unsubscribes and closes again. Incoming data
 * is passed to dataEvent only when it carries this unit's id, and connection and device-list
 * changes become online or offline codes on statusUpdateEvent. In BGATE command mode the unit's id
 * is registered with the connection builder on a successful open and removed on close.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal class MPosControllerRFIDImplementation : MPosControllerRFID, MPosControllerDevices
    {
        /// <summary>
        /// Set by the constructor and replaced by the id passed to openService, but only when the
        /// open succeeds.
        /// </summary>
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; }
        /// <summary>
        /// Stays at the enum default until selectCommandMode is called, and openService passes it
        /// as an int to the connection builder.
        /// </summary>
        public MPosCommandMode CommandMode { get; private set; }
        public MPosInterfaceType InterfaceType { get; private set; }
        /// <summary>
        /// Non-null only from a successful open until closeService; a failed open sets it back to
        /// null.
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; }
        public string _ConnectionString { get; private set; }

        /// <summary>
        /// This unit has no polled data, so callers always get NotSupportedException.
        /// </summary>
        public Task<byte[]> getOccuredData()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Only records the id and casts the type to the enum without checking it; no connection is
        /// made here.
        /// </summary>
        public MPosControllerRFIDImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("RFIDImplementation Constructor : START");
            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;
            MPosDebug.WriteLine("RFIDImplementation Constructor : DeviceID = " + DeviceID.ToString());
            MPosDebug.WriteLine("RFIDImplementation Constructor : DeviceType = " + DeviceType.ToString());
            MPosDebug.WriteLine("RFIDImplementation Constructor : END");
        }

        /// <summary>
        /// Guards against reopening, then reuses the current DeviceID, so the id set at
        /// construction stays unchanged.
        /// </summary>
        public async Task<int> openService(uint timeout = 5)
        {
            if (IsOpen == true)
            {
                // Device Unit is already open.
                MPosDebug.WriteLine("RFIDImplementation openService : MPOS_ALREADY_OPEN");

                MPosDebug.WriteLine("RFIDImplementation openService : END");
                return MPosErrCode.MPOS_ALREADY_OPEN;
            }
            return await openService(DeviceID, timeout);
        }

        /// <summary>
        /// Unlike the overload above, this one does not check IsOpen before building a new
        /// connection.
        /// </summary>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            int ret = MPosErrCode.MPOS_SUCCESS;
            MPosDebug.WriteLine("RFIDImplementation openService : START");
            MPosDebug.WriteLine("RFIDImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("RFIDImplementation openService : CommandMode = " + CommandMode.ToString());
            // Uses whatever selectInterface and selectCommandMode stored; if they were never
            // called, the enum defaults and a null address are passed.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("RFIDImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("RFIDImplementation openService : END");
                return MPosResult.MPOS_FAIL_CONNECT;
            }
            try
            {
                // Handlers are attached before openAsync so that events raised during the open are
                // already caught.
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);
                if (await _MPosConnection.openAsync(DeviceType, timeout) == true)
                {
                    IsOpen = true;
                    DeviceID = deviceId;
                    // Invoked directly after a successful open so the read-mode command is sent
                    // and online is reported at once; being async void, it is not awaited.
                    onConnectedEvent();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("RFIDImplementation openService : ex.Message = " + ex.Message);
                IsOpen = false;
            }
            // Covers both a false result from openAsync and an exception, undoing the
            // subscriptions and closing the half-built connection. RemoveDevice uses the old
            // DeviceID, because the new id is only stored on success.
            if (IsOpen == false)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(10);
                _MPosConnection = null;
                ret = MPosResult.MPOS_FAIL_CONNECT;
            }
            else
            {
                ret = MPosErrCode.MPOS_SUCCESS;
            }

            // Only BGATE mode keeps a registry of open ids in the builder, and only successful
            // opens are added to it.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && ret == MPosErrCode.MPOS_SUCCESS)
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }

            MPosDebug.WriteLine("RFIDImplementation openService : END");
            return ret;
        }

        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("RFIDImplementation closeService : START");
            // Mirrors the BGATE registration made in openService.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }
            IsOpen = false;// set IsOpen=false here.
            // Clearing both events drops every external subscriber, so callers must subscribe
            // again after reopening.
            statusUpdateEvent = null;
            dataEvent = null;
            if (_MPosConnection != null)
            {
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                // Handlers are removed before closing, so this instance reacts to no event the
                // close may raise; the method returns success whatever the close does.
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }
            MPosDebug.WriteLine("RFIDImplementation closeService : END");
            return MPosErrCode.MPOS_SUCCESS; // Success to close.
        }

        public bool isOpen()
        {
            return IsOpen;
        }

        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("RFIDImplementation selectCommandMode : START");
            MPosDebug.WriteLine("RFIDImplementation selectCommandMode : commandMode = " + commandMode.ToString());
            CommandMode = (MPosCommandMode)commandMode;
            MPosDebug.WriteLine("RFIDImplementation selectCommandMode : END");
            return MPosErrCode.MPOS_SUCCESS;
        }

        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("RFIDImplementation selectInterface : START");
            MPosDebug.WriteLine("RFIDImplementation selectInterface : interfaceType = " + interfaceType.ToString() + " address = " + address);
            // Checks the value against the defined enum members. For example, an undefined number
            // returns MPOS_FAIL_INVALID_PARAMETER and leaves the earlier interface and address in
            // place.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("RFIDImplementation selectInterface : _ConnectionString = " + _ConnectionString);

                MPosDebug.WriteLine("RFIDImplementation selectInterface : END");
                return MPosErrCode.MPOS_SUCCESS;
            }
            else
            {
                MPosDebug.WriteLine("RFIDImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("RFIDImplementation selectInterface : END");
                return MPosErrCode.MPOS_FAIL_INVALID_PARAMETER;
            }
        }

        /// <summary>
        /// Transactions are not offered for this unit; the method has no await and just returns the
        /// not-supported code.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            return MPosResult.MPOS_FAIL_NOT_SUPPORT;
        }

        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("RFIDImplementation directIO : START");
            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("RFIDImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("RFIDImplementation directIO : END");
                return MPosErrCode.MPOS_FAIL_NO_OPEN; // closed.
            }
            // Stays 0 when data is null, so a null payload returns MPOS_FAIL rather than success.
            int writtenSize = 0;
            if (data != null)
            {
                MPosDebug.WriteLine("RFIDImplementation directIO : data.Length = " + data.Length.ToString());
                writtenSize = await _MPosConnection.writeAsync(DeviceID, data, false, true);
                MPosDebug.WriteLine("RFIDImplementation directIO : written bytes = " + writtenSize.ToString());
            }
            MPosDebug.WriteLine("RFIDImplementation directIO : END");
            // A 4-byte array that writes 4 bytes returns success; a result of 0 or below returns
            // MPOS_FAIL.
            if (writtenSize <= 0)
            {
                return MPosResult.MPOS_FAIL; // Write fail
            }
            return MPosErrCode.MPOS_SUCCESS; // Write success.
        }

        public event Action<byte[]> dataEvent;
        public event Action<uint> statusUpdateEvent;

        /// <summary>
        /// In BGATE mode the builder makes an auto-enable read-mode command for this id. Otherwise
        /// a fixed 5-byte frame carries the id in its fourth byte, and the cast fits because the id
        /// is below 255; for example, id 3 gives 0x08 0x7E 0x52 0x03 0x01.
        /// </summary>
        async void onConnectedEvent()
        {
            MPosDebug.WriteLine("RFIDImplementation onConnectedEvent");
            byte[] cmd = null;
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                cmd = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if (DeviceID < 255)
            {
                cmd = new byte[] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };
            }
            await _MPosConnection.writeAsync(DeviceID, cmd, false, false);
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("RFIDImplementation onConnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("RFIDImplementation onConnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_ONLINE);
        }

        void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("RFIDImplementation onDisconnectedEvent");
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("RFIDImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("RFIDImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_OFFLINE);
        }

        /// <summary>
        /// Drops null payloads and data tagged with another id. For example, with DeviceID 1, data
        /// reported for device 2 never reaches dataEvent.
        /// </summary>
        void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("RFIDImplementation onDataReadEvent : deviceId = " + deviceId.ToString() + ", DeviceID = " + DeviceID.ToString());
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
                MPosDebug.WriteLine("RFIDImplementation onDataReadEvent : dataEvent is null");
            }
            dataEvent?.Invoke(data);
        }

        /// <summary>
        /// Reports online only when this unit's id appears in the list. For example, with DeviceID
        /// 4 the list {1, 4} gives online, while an empty list gives offline.
        /// </summary>
        void onDeviceListUpdateEvent(int[] devList)
        {
            if (devList.Any(x => x == DeviceID) == false)
            {
                statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_OFFLINE);
            }
            else
            {
                statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_ONLINE);
            }

        }
    }
}
