/*
 * Wraps a connection object to drive one NFC device and turn its connection callbacks into status
 * codes. Callers set the interface and address with selectInterface, and optionally the command
 * mode, before openService, because the connection is built from those values. openService
 * subscribes four handlers, opens the connection and, in BGATE mode, registers the device ID with
 * MPosConnectionBuilderImplementation; closeService undoes each step. Incoming data is forwarded
 * through dataEvent only when tagged with this device's ID, while connect, disconnect and
 * device-list changes become MPM_CONNECTED or MPM_DISCONNECTED on statusUpdateEvent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal class MPosControllerNFCImplementation : MPosControllerNFC, MPosControllerDevices
    {
        /// <summary>
        /// Set by the constructor, then replaced by openService's deviceId argument when an open
        /// succeeds.
        /// </summary>
        public int DeviceID { get; private set; } = 0;
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; } = false;
        /// <summary>
        /// Read on every open, close and connect, so it decides whether the device ID is registered
        /// with the builder and which enable command is sent on connect.
        /// </summary>
        public MPosCommandMode CommandMode { get; private set; } = MPosCommandMode.MPOS_COMMAND_MODE_BGATE;
        /// <summary>
        /// Created by openService and set back to null after a failed open or by closeService.
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; }
        public string _ConnectionString { get; private set; }
        public Task<byte[]> getOccuredData()
        {
            throw new NotImplementedException()
            ;
        }

        public MPosInterfaceType InterfaceType { get; private set; }
        /// <summary>
        /// Only records the ID and casts the type without range checks; no connection is made until
        /// openService.
        /// </summary>
        public MPosControllerNFCImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("NFCImplementation Constructor : START");
            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;
            MPosDebug.WriteLine("NFCImplementation Constructor : DeviceID = " + DeviceID.ToString());
            MPosDebug.WriteLine("NFCImplementation Constructor : DeviceType = " + DeviceType.ToString());
            MPosDebug.WriteLine("NFCImplementation Constructor : END");
        }

        /// <summary>
        /// Returns MPOS_ALREADY_OPEN when already open, otherwise delegates to the other overload
        /// with the current DeviceID.
        /// </summary>
        public async Task<int> openService(uint timeout = 5)
        {
            if (IsOpen)
            {
                MPosDebug.WriteLine("NFCImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("NFCImplementation openService : END");
                return MPosResult.MPOS_ALREADY_OPEN;
            }
            return await openService(DeviceID, timeout);
        }
        /// <summary>
        /// A call such as openService(5) binds here with deviceId 5, not timeout 5, because an int
        /// literal matches int better than uint.
        /// </summary>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            var result = 0;
            try
            {
                MPosDebug.WriteLine("NFCImplementation openService : START");
                MPosDebug.WriteLine("NFCImplementation openService : ConnectionString = " + _ConnectionString);
                MPosDebug.WriteLine("NFCImplementation openService : CommandMode = " + CommandMode.ToString());

                // Uses InterfaceType and _ConnectionString from selectInterface; a null result
                // returns MPOS_FAIL_INTERNAL before any handler is attached.
                _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
                if (_MPosConnection == null)
                {
                    MPosDebug.WriteLine("NFCImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                    MPosDebug.WriteLine("NFCImplementation openService : END");
                    return MPosResult.MPOS_FAIL_INTERNAL;
                }

                try
                {
                    // Handlers are attached before openAsync so callbacks raised while opening are
                    // seen; these four must match the remove calls in the cleanup below and in
                    // closeService.
                    _MPosConnection.addDataReadEvent(onDataReadEvent);
                    _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                    _MPosConnection.addConnectedEvent(onConnectedEvent);
                    _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);
                    // A false result leaves IsOpen false, which sends control into the cleanup
                    // branch.
                    var openResult = await _MPosConnection.openAsync(DeviceType, timeout);
                    if (openResult == true)
                    {
                        IsOpen = true;
                        // DeviceID is updated before onConnectedEvent runs, so the enable command
                        // targets the new ID.
                        DeviceID = deviceId;
                        // Not awaited because the handler is async void; its errors are caught and
                        // logged inside it.
                        onConnectedEvent();
                    }
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("NFCImplementation openService : ex.Message = " + ex.Message);
                    // An exception while opening is logged and treated as a failed open rather
                    // than thrown.
                    IsOpen = false;
                }
                // Failure path: drops the device from the builder, detaches every handler, closes
                // with a timeout of 10 and discards the connection.
                if (IsOpen == false)
                {
                    MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
                    _MPosConnection.removeDataReadEvent(onDataReadEvent);
                    _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                    _MPosConnection.removeConnectedEvent(onConnectedEvent);
                    _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                    await _MPosConnection.closeAsync(10);
                    _MPosConnection = null;
                    result = MPosResult.MPOS_FAIL_INTERNAL;
                }
                else
                {
                    result = MPosResult.MPOS_OK;
                }
                // Registration happens only in BGATE mode after success; closeService removes it
                // again.
                if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && result == MPosResult.MPOS_OK)
                {
                    MPosConnectionBuilderImplementation.AddDevice(DeviceID);
                }
                MPosDebug.WriteLine("NFCImplementation openService : END");
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("NFCImplementation openService :" + ex.Message); 
                // Rethrows with the original stack, so errors from the cleanup path still reach
                // the caller.
                throw;
            }
            return result;
        }

        /// <summary>
        /// Runs fully even when nothing is open: the device is removed from the builder and the
        /// flag reset, and the connection block is skipped when no connection exists.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            try
            {
                MPosDebug.WriteLine("NFCImplementation closeService : START");
                if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
                {
                    MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
                }
                IsOpen = false;
                // Assigning null inside the class drops every outside subscriber, so callers must
                // subscribe again after reopening.
                statusUpdateEvent = null;
                dataEvent = null;
                if (_MPosConnection != null)
                {
                    _MPosConnection.removeDataReadEvent(onDataReadEvent);
                    _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                    _MPosConnection.removeConnectedEvent(onConnectedEvent);
                    _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                    await _MPosConnection.closeAsync(closeTimeout);
                    _MPosConnection = null;
                }
                MPosDebug.WriteLine("NFCImplementation closeService : END");
                return MPosResult.MPOS_OK;
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("NFCImplementation closeService :" + ex.Message);
                throw;
            }
        }

        public bool isOpen()
        {
            return IsOpen;
        }

        /// <summary>
        /// The value is cast without validation and takes effect the next time open, close or
        /// connect reads it.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("NFCImplementation selectCommandMode : START");
            MPosDebug.WriteLine("NFCImplementation selectCommandMode : commandMode = " + commandMode.ToString());
            CommandMode = (MPosCommandMode)commandMode;
            MPosDebug.WriteLine("NFCImplementation selectCommandMode : END");
            return MPosResult.MPOS_OK;
        }
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("NFCImplementation selectInterface : START");
            MPosDebug.WriteLine("NFCImplementation selectInterface : interfaceType = " + interfaceType.ToString() + " address = " + address);
            // Collects every defined MPosInterfaceType value as an int; an undefined number
            // returns MPOS_FAIL_INVALID_PARAMETER and keeps the earlier interface and address.
            var interfaces = ((MPosInterfaceType[])Enum.GetValues(typeof(MPosInterfaceType))).Cast<int>();
            if (interfaces.Any(x => x == interfaceType) == true)
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                // The address is stored as given and is only used when openService builds the
                // connection.
                _ConnectionString = address;
                MPosDebug.WriteLine("NFCImplementation selectInterface : _ConnectionString = " + _ConnectionString);
                MPosDebug.WriteLine("NFCImplementation selectInterface : END");
                return MPosResult.MPOS_OK;
            }
            MPosDebug.WriteLine("NFCImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
            MPosDebug.WriteLine("NFCImplementation selectInterface : END");
            return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        }
        public async Task<int> setTransaction(int transactionMode)
        {
            return MPosResult.MPOS_FAIL_SDK;
        }
        /// <summary>
        /// Needs both the open flag and a live connection; otherwise returns MPOS_FAIL_NO_OPEN
        /// without writing.
        /// </summary>
        public async Task<int> directIO(byte[] data)
        {
            try
            {
                MPosDebug.WriteLine("NFCImplementation directIO : START");
                if (IsOpen == false || _MPosConnection == null)
                {
                    MPosDebug.WriteLine("NFCImplementation directIO : MPOS_FAIL_NO_OPEN");
                    MPosDebug.WriteLine("NFCImplementation directIO : END");
                    return MPosResult.MPOS_FAIL_NO_OPEN;
                }

                var writtenBytes = 0;
                // Null data skips the write, so writtenBytes stays 0 and the call reports
                // MPOS_FAIL_CONNECT.
                if (data != null)
                {
                    MPosDebug.WriteLine("NFCImplementation directIO : data.Length = " + data.Length.ToString());
                    writtenBytes = await _MPosConnection.writeAsync(DeviceID, data, false, true, 3000);
                    MPosDebug.WriteLine("NFCImplementation directIO : written bytes = " + writtenBytes.ToString());
                }
                MPosDebug.WriteLine("NFCImplementation directIO : END");
                // A count of zero or less is a failure; writing a 4-byte array that reports 4
                // bytes returns MPOS_OK.
                if (writtenBytes <= 0)
                {
                    return MPosResult.MPOS_FAIL_CONNECT;
                }
                return MPosResult.MPOS_OK;
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("NFCImplementation directIO :" + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Runs after a successful open and whenever the connection raises its connected event;
        /// being async void, it cannot report errors to a caller, so it catches and logs them.
        /// </summary>
        async void onConnectedEvent()
        {
            MPosDebug.WriteLine("NFCImplementation onConnectedEvent");
            try
            {
                byte[] sendData = null;
                if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
                {
                    // In BGATE mode the enable command comes from the builder with AUTO_ENABLE for
                    // this device ID.
                    sendData = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
                }
                else if (DeviceID < 255)
                {
                    // Otherwise a fixed five-byte command is sent with the device ID as its fourth
                    // byte.
                    sendData = new byte[] { 0x08, 0x7e, 0x52, (byte)DeviceID, 0x01 };
                }
                await _MPosConnection.writeAsync(DeviceID, sendData, false, false, 3000);
                if (statusUpdateEvent == null)
                {
                    MPosDebug.WriteLine("NFCImplementation onConnectedEvent : statusUpdateEvent is null");
                }
                MPosDebug.WriteLine("NFCImplementation onConnectedEvent : fireStatusUpdateEvent");
                // Fires only after the write completes; if the write throws, no MPM_CONNECTED is
                // raised.
                statusUpdateEvent?.Invoke(EmMPosMessageID.MPM_CONNECTED);
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("NFCImplementation onConnectedEvent :" + ex.Message);
            }
        }

        /// <summary>
        /// Forwards the connection's disconnect as MPM_DISCONNECTED without changing IsOpen or the
        /// connection.
        /// </summary>
        void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("NFCImplementation onDisconnectedEvent");        
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("NFCImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("NFCImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke(EmMPosMessageID.MPM_DISCONNECTED);
        }

        /// <summary>
        /// Drops null data and data tagged with another device's ID before forwarding to dataEvent.
        /// </summary>
        void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("NFCImplementation onDataReadEvent : deviceId = " + deviceId.ToString() + ", DeviceID = " + DeviceID.ToString());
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
                MPosDebug.WriteLine("NFCImplementation onDataReadEvent : dataEvent is null");
            }
            dataEvent?.Invoke(data); 
        }
        /// <summary>
        /// Both events are cleared by closeService.
        /// </summary>
        public event Action<byte[]> dataEvent;
        public event Action<uint> statusUpdateEvent;

        /// <summary>
        /// Maps list membership to a status on every update, even when the state has not changed:
        /// with DeviceID 2 and a list of 1 and 3 it raises MPM_DISCONNECTED.
        /// </summary>
        private void onDeviceListUpdateEvent(int[] devList)
        {
            if (devList.Any(x => x == DeviceID) == false)
            {
                statusUpdateEvent?.Invoke(EmMPosMessageID.MPM_DISCONNECTED);
            }
            else
            {
                statusUpdateEvent?.Invoke(EmMPosMessageID.MPM_CONNECTED);
            }
        }
    }
}
