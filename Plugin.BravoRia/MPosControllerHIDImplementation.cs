/*
 * Drives one device through a connection object that is created on open, offering open and close,
 * raw writes, and two events for status and incoming data. selectInterface and selectCommandMode
 * must be called before openService, because openService builds the connection from InterfaceType,
 * _ConnectionString and CommandMode. While open, four connection callbacks are subscribed:
 * connect, disconnect and device-list changes become statusUpdateEvent online or offline values,
 * and reads become dataEvent calls only when their device id matches DeviceID. In BGATE command
 * mode the device id is registered with the connection builder after a successful open and removed
 * again on close or failed open.
 */
using System;
using Plugin.BravoRia.Abstractions;
using System.Threading.Tasks;
using System.Linq;

namespace Plugin.BravoRia
{
    class MPosControllerHIDImplementation : MPosControllerHID, MPosControllerDevices
    {
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public MPosInterfaceType InterfaceType { get; private set; }
        public bool IsOpen { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        public IMPosConnection _MPosConnection { get; private set; }
        public string _ConnectionString { get; private set; }

        public MPosControllerHIDImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("HIDImplementation Constructor : START");
            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;
            MPosDebug.WriteLine("HIDImplementation Constructor : DeviceID = " + DeviceID.ToString());
            MPosDebug.WriteLine("HIDImplementation Constructor : DeviceType = " + DeviceType.ToString());
            MPosDebug.WriteLine("HIDImplementation Constructor : END");
        }

        /// <summary>
        /// Only this overload refuses to reopen: it returns MPOS_ALREADY_OPEN when already open,
        /// and otherwise opens again with the stored DeviceID.
        /// </summary>
        public async Task<int> openService(uint timeout = 5)
        {

            if(IsOpen == true)
            {
                MPosDebug.WriteLine("HIDImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("HIDImplementation openService : END");
                return MPosResult.MPOS_ALREADY_OPEN;
            }

            return await openService(DeviceID, timeout);
        }

        /// <summary>
        /// Builds a new connection from the previously selected interface, address and command
        /// mode, subscribes handlers, then opens. Both openAsync returning false and any exception
        /// count as failure. On failure the handlers are removed, the connection is closed with a
        /// timeout of 10 and dropped, and MPOS_FAIL_CONNECT is returned.
        /// </summary>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            int ret;

            MPosDebug.WriteLine("HIDImplementation openService : START");
            MPosDebug.WriteLine("HIDImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("HIDImplementation openService : CommandMode = " + CommandMode.ToString());

            // Create MPosConnection
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("HIDImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("HIDImplementation openService : END");
                return MPosResult.MPOS_FAIL_CONNECT;
            }

            try
            {
                // These four subscriptions are mirrored by removals in the failure path below and
                // in closeService. Any handler added here needs a matching removal in both places.
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);

                if (await _MPosConnection.openAsync(DeviceType, timeout) == true)
                {
                    // DeviceID takes the requested id only after a successful open. From then on
                    // it is used for writes and for filtering incoming data.
                    IsOpen = true;
                    DeviceID = deviceId;
                    // Called directly after opening so the read-mode command is sent and
                    // MPOS_STATUS_ONLINE is reported right away.
                    onConnectedEvent();
                }
            }
            catch (System.Exception ex)
            {
                MPosDebug.WriteLine("HIDImplementation openService : ex.Message = " + ex.Message);
                IsOpen = false;
            }

            if (IsOpen == false)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await  _MPosConnection.closeAsync(10);
                _MPosConnection = null;
                ret = MPosResult.MPOS_FAIL_CONNECT;
            }
            else
            {
                ret = MPosResult.MPOS_SUCCESS;
            }

            // The builder registration happens only for BGATE mode and only on success. For
            // example, a successful open in any other mode returns MPOS_SUCCESS without
            // registering.
            if(CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && ret == MPosResult.MPOS_SUCCESS)
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }

            MPosDebug.WriteLine("HIDImplementation openService : END");

            return ret;
        }

        /// <summary>
        /// Marks the device closed and clears every subscriber of both events, so callers must
        /// subscribe again after reopening. If no connection exists, only this state is reset. The
        /// result is MPOS_SUCCESS in every case.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("HIDImplementation closeService : START");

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

                // Handlers are removed before closing, so events raised during the close reach no
                // handler of this object.
                await _MPosConnection.closeAsync(closeTimeout);

                _MPosConnection = null;
            }

            MPosDebug.WriteLine("HIDImplementation closeService : END");

            return MPosResult.MPOS_SUCCESS;
         }

        public bool isOpen()
        {
            return IsOpen;
        }

        /// <summary>
        /// The value is cast to MPosCommandMode as given; no check against defined values is made
        /// here. It takes effect at the next openService.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("HIDImplementation selectCommandMode : START");
            MPosDebug.WriteLine("HIDImplementation selectCommandMode : commandMode = " + commandMode.ToString());

            CommandMode = (MPosCommandMode)commandMode;

            MPosDebug.WriteLine("HIDImplementation selectCommandMode : END");
            return MPosController.MPOS_SUCCESS;
        }

        public int selectInterface(int interfaceType, String address)
        {
            MPosDebug.WriteLine("HIDImplementation selectInterface : START");
            MPosDebug.WriteLine("HIDImplementation selectInterface : interfaceType = " + interfaceType.ToString() + " address = " + address);


            // Accepts only values defined in MPosInterfaceType. For example, an undefined number
            // returns MPOS_FAIL_INVALID_PARAMETER and keeps the previous interface and address.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("HIDImplementation selectInterface : _ConnectionString = " + _ConnectionString);

                MPosDebug.WriteLine("HIDImplementation selectInterface : END");

                return MPosController.MPOS_SUCCESS;
            }
            else
            {
                MPosDebug.WriteLine("HIDImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("HIDImplementation selectInterface : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
        }

        /// <summary>
        /// Transactions are not offered here: the result is always MPOS_FAIL_NOT_SUPPORT.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            return MPosResult.MPOS_FAIL_NOT_SUPPORT;
        }

        /// <summary>
        /// Writes raw bytes to DeviceID with a 3000 timeout. It returns MPOS_FAIL_NO_OPEN unless
        /// the device is open and a connection exists.
        /// </summary>
        public async Task<int> directIO(byte[] data)
        {
            int writtenBytes;
            int ret;

            MPosDebug.WriteLine("HIDImplementation directIO : START");

            if ((IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("HIDImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("HIDImplementation directIO : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Starting from zero means a null array writes nothing and ends as MPOS_FAIL.
            writtenBytes = 0;

            if (data != null)
            {
                MPosDebug.WriteLine("HIDImplementation directIO : data.Length = " + data.Length.ToString());

                writtenBytes = await _MPosConnection.writeAsync(DeviceID, data, false, true, 3000);
                MPosDebug.WriteLine("HIDImplementation directIO : written bytes = " + writtenBytes.ToString());
            }

            MPosDebug.WriteLine("HIDImplementation directIO : END");

            // Any count of zero or less is a failure. For example, a 5-byte array that reports 5
            // bytes written gives success.
            if (writtenBytes <= 0)
            {
                ret = MPosResult.MPOS_FAIL;
            }
            else
            {
                ret = MPosController.MPOS_SUCCESS;
            }

            return ret;
        }

        public event Action<byte[]> dataEvent;
        public event Action<uint> statusUpdateEvent;


        /// <summary>
        /// Sends a read-enable command chosen by command mode, then reports MPOS_STATUS_ONLINE. The
        /// write is awaited before the status is raised. Being async void, exceptions from the
        /// write are not returned to the caller.
        /// </summary>
        async void onConnectedEvent()
        {
            MPosDebug.WriteLine("HIDImplementation onConnectedEvent");

            byte[] cmd = null;
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // In BGATE mode the command comes from the builder with AUTO_ENABLE for this
                // device id.
                cmd = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if (DeviceID < 255)
            {
                // In other modes a five-byte command embeds DeviceID as a single byte. It is built
                // only when DeviceID is below 255.
                cmd = new byte[] { 0x08, (byte)'~', (byte)'R', (byte)DeviceID, 0x01 };
            }
            await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000);

            if(statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("HIDImplementation onConnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("HIDImplementation onConnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_ONLINE);
        }

        /// <summary>
        /// Maps a connection drop to MPOS_STATUS_OFFLINE. No other state, such as IsOpen, is
        /// changed here.
        /// </summary>
        void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("HIDImplementation onDisconnectedEvent");

            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("HIDImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("HIDImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_OFFLINE);
        }

        /// <summary>
        /// Each read carries a device id. Null data and reads whose id differs from DeviceID are
        /// dropped, so only this device's bytes reach dataEvent.
        /// </summary>
        void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("HIDImplementation onDataReadEvent : deviceId = " + deviceId.ToString() + ", DeviceID = " + DeviceID.ToString());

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
                MPosDebug.WriteLine("HIDImplementation onDataReadEvent : dataEvent is null");
            }

            dataEvent?.Invoke(data);
        }

        /// <summary>
        /// Reports presence from the updated list of device ids. For example, the list {1, 3} with
        /// DeviceID 2 gives MPOS_STATUS_OFFLINE, while DeviceID 3 gives MPOS_STATUS_ONLINE.
        /// </summary>
        void onDeviceListUpdateEvent(int[] devList)
        {
            if(devList.Any(x => x == DeviceID) != true)
            {
                statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_OFFLINE);
                return;
            }

            statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_ONLINE);
        }
    }
}
