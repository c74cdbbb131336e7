/*
 * Wraps one Dallas key reader device behind the MPosControllerDallasKey contract. Callers set the
 * interface and address with selectInterface and the protocol with selectCommandMode before
 * openService. openService builds a connection from those stored values, attaches four connection
 * handlers and opens it; closeService detaches the handlers and closes it. While the device is
 * open, the connected handler sends a read-mode command. Data tagged with this DeviceID is
 * forwarded through dataEvent, and connection changes surface as online or offline codes through
 * statusUpdateEvent. In BGATE mode the device id is also registered with, and removed from, the
 * connection builder's device list.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using Plugin.BravoRia.Abstractions;


namespace Plugin.BravoRia
{
    internal class MPosControllerDallasKeyImplementation : MPosControllerDallasKey
    {
        /// <summary>
        /// Set by the constructor and replaced by the deviceId of a successful openService. It
        /// addresses every write and filters incoming reads and device-list updates.
        /// </summary>
        public int DeviceID { get; private set; }
        public MPosInterfaceType InterfaceType { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }

        public bool IsOpen { get; private set; }

        public MPosCommandMode CommandMode { get; private set; }

        /// <summary>
        /// Null until openService builds it. It is reset to null after a failed open and by
        /// closeService; directIO checks it before writing.
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; }
        /// <summary>
        /// Holds the address accepted by selectInterface; it stays null if that call never
        /// succeeded.
        /// </summary>
        public string _ConnectionString { get; private set; }

        /// <summary>
        /// deviceType is cast to the enum without range checking. InterfaceType and CommandMode
        /// keep their default values until the select methods are called.
        /// </summary>
        public MPosControllerDallasKeyImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("DallasKeyImplementation Constructor : START");
            this.DeviceID = deviceId;
            this.DeviceType = (MPosDeviceType)deviceType;
            MPosDebug.WriteLine($"DallasKeyImplementation Constructor : DeviceID = {DeviceID}");
            MPosDebug.WriteLine($"DallasKeyImplementation Constructor : DeviceType = {DeviceType}");
            MPosDebug.WriteLine("DallasKeyImplementation Constructor : END");
        }

        /// <summary>
        /// Reuses the stored DeviceID. This overload is the only one that returns MPOS_ALREADY_OPEN
        /// and leaves an open connection untouched.
        /// </summary>
        public async Task<int> openService(uint timeout = 5)
        {

            if (IsOpen)
            {
                MPosDebug.WriteLine("DallasKeyImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("DallasKeyImplementation openService : END");
                return FuncResult.MPOS_ALREADY_OPEN;
            }

            return await openService(DeviceID, timeout);
        }

        /// <summary>
        /// This overload has no IsOpen check of its own. Called directly, it builds a new
        /// connection and overwrites _MPosConnection.
        /// </summary>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            MPosDebug.WriteLine("DallasKeyImplementation openService : START");

            MPosDebug.WriteLine($"DallasKeyImplementation openService : ConnectionString = {_ConnectionString}");
            MPosDebug.WriteLine($"DallasKeyImplementation openService : CommandMode = {CommandMode}");

            int func_result = FuncResult.MPOS_SUCCESS;

            // A null result returns MPOS_FAIL_INTERFACE before any handler is attached, so nothing
            // needs undoing.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine($"DallasKeyImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("DallasKeyImplementation openService : END");
                return FuncResult.MPOS_FAIL_INTERFACE;
            }


            try
            {
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);

                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);

                if (await _MPosConnection.openAsync(DeviceType, timeout))
                {
                    IsOpen = true;
                    // DeviceID changes only after openAsync reports success. Through the
                    // parameterless overload it receives the same value; a direct call with the
                    // default argument makes it 0.
                    DeviceID = deviceId;

                    // Invoked directly as well as registered, so the read-mode command and ONLINE
                    // status follow a successful open. Because the handler is async void,
                    // openService does not wait for its write, and the try block does not catch
                    // its exceptions.
                    onConnectedEvent();
                }
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine($"DallasKeyImplementation openService : ex.Message = {e.Message}");
                IsOpen = false;

            }

            // Reached both when openAsync returns false and after an exception. Every handler is
            // detached, the connection is closed with timeout 10 and dropped, and the result
            // becomes MPOS_FAIL_INTERFACE. RemoveDevice runs here in every command mode.
            if (IsOpen == false)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(10);
                _MPosConnection = null;
                func_result = FuncResult.MPOS_FAIL_INTERFACE;
            }

            // Only a successful open in BGATE mode adds the id to the builder; closeService
            // removes it again in that mode.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                if (func_result == FuncResult.MPOS_SUCCESS)
                {
                    MPosConnectionBuilderImplementation.AddDevice(DeviceID);
                }
            }

            MPosDebug.WriteLine("DallasKeyImplementation openService : END");

            return func_result;

        }

        /// <summary>
        /// Clears IsOpen and both public events before closing, so subscribers must attach again
        /// after a reopen. If there is no connection the close step is skipped, and the method
        /// returns MPOS_SUCCESS in every case.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("DallasKeyImplementation closeService : START");

            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }

            int func_result = FuncResult.MPOS_SUCCESS;
            IsOpen = false;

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



            MPosDebug.WriteLine("DallasKeyImplementation closeService : END");

            return func_result;

        }

        public bool isOpen()
        {
            return IsOpen;
        }

        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("DallasKeyImplementation selectCommandMode : START");

            MPosDebug.WriteLine($"DallasKeyImplementation selectCommandMode : commandMode = {commandMode}");
            this.CommandMode = (MPosCommandMode)commandMode;

            MPosDebug.WriteLine("DallasKeyImplementation selectCommandMode : END");

            return FuncResult.MPOS_SUCCESS;
        }

        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("DallasKeyImplementation selectInterface : START");
            MPosDebug.WriteLine($"DallasKeyImplementation selectInterface : interfaceType = {interfaceType} address = {address}");

            // Accepts the integer only if it equals a defined MPosInterfaceType value. An
            // undefined value keeps the previous interface and address and returns
            // MPOS_FAIL_INVALID_PARAMETER. The address itself is not checked.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;

                MPosDebug.WriteLine($"DallasKeyImplementation selectInterface : _ConnectionString = {_ConnectionString}");

                MPosDebug.WriteLine("DallasKeyImplementation selectInterface : END");

                return FuncResult.MPOS_SUCCESS;
            }
            MPosDebug.WriteLine("DallasKeyImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
            MPosDebug.WriteLine("DallasKeyImplementation selectInterface : END");
            return FuncResult.MPOS_FAIL_INVALID_PARAMETER;

        }

        public async Task<int> setTransaction(int transactionMode)
        {
            return FuncResult.MPOS_FAIL_SYSTEM;
        }

        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("DallasKeyImplementation directIO : START");


            // Both conditions are checked because IsOpen and the connection are cleared at
            // different points in closeService.
            if (IsOpen == false || _MPosConnection == null)
            {
                MPosDebug.WriteLine("DallasKeyImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("DallasKeyImplementation directIO : END");
                return FuncResult.MPOS_FAIL_NO_OPEN;

            }

            // Null data skips the write and leaves the count at 0. That count, or any non-positive
            // count returned by writeAsync, becomes MPOS_FAIL.
            int numberOfBytesWritten = 0;
            if (data != null)
            {
                MPosDebug.WriteLine($"DallasKeyImplementation directIO : data.Length = {data.Length}");
                numberOfBytesWritten = await _MPosConnection.writeAsync(DeviceID, data, false, true, 3000);
                MPosDebug.WriteLine($"DallasKeyImplementation directIO : written bytes = {numberOfBytesWritten}");
            }


            MPosDebug.WriteLine("DallasKeyImplementation directIO : END");

            if (numberOfBytesWritten <= 0)
            {
                return FuncResult.MPOS_FAIL;
            }

            return FuncResult.MPOS_SUCCESS;
        }

        public event Action<byte[]> dataEvent;
        public event Action<uint> statusUpdateEvent;

        /// <summary>
        /// Chooses the command by mode. BGATE gets the builder's AUTO_ENABLE read-mode command for
        /// DeviceID. Any other mode gets a fixed five-byte frame with DeviceID as its fourth byte;
        /// for example, id 3 gives 08 7E 52 03 01. For ids of 255 or more in a non-BGATE mode, data
        /// stays null and null is still passed to writeAsync.
        /// </summary>
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("DallasKeyImplementation onConnectedEvent");

            byte[] data = null;
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                data = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if (DeviceID < 255)
            {
                data = new byte[] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };
            }

            await _MPosConnection.writeAsync(DeviceID, data, false, false, 3000);

            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("DallasKeyImplementation onConnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("DallasKeyImplementation onConnectedEvent : fireStatusUpdateEvent");

            // Raised only after the write completes; with no subscribers nothing is delivered.
            statusUpdateEvent?.Invoke(MPosDeviceStatus.MPOS_DEV_CONNECTION_ONLINE);

        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("DallasKeyImplementation onDisconnectedEvent");

            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("DallasKeyImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("DallasKeyImplementation onDisconnectedEvent : fireStatusUpdateEvent");

            statusUpdateEvent?.Invoke(MPosDeviceStatus.MPOS_DEV_CONNECTION_OFFLINE);
        }

        /// <summary>
        /// Drops null payloads and payloads tagged with another device id before forwarding
        /// anything to subscribers.
        /// </summary>
        private void onDataReadEvent(int deviceId, byte[] data)
        {

            MPosDebug.WriteLine($"DallasKeyImplementation onDataReadEvent : deviceId = {deviceId}, DeviceID = {DeviceID}");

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
                MPosDebug.WriteLine("DallasKeyImplementation onDataReadEvent : dataEvent is null");
            }

            dataEvent?.Invoke(data);
        }

        /// <summary>
        /// ONLINE if DeviceID is in the list and OFFLINE otherwise, so an empty list reports
        /// offline. A null list makes Any throw.
        /// </summary>
        private void onDeviceListUpdateEvent(int[] devList)
        {
            if (devList.Any(x => x == DeviceID))
            {
                statusUpdateEvent?.Invoke(MPosDeviceStatus.MPOS_DEV_CONNECTION_ONLINE);
            }
            else
            {
                statusUpdateEvent?.Invoke(MPosDeviceStatus.MPOS_DEV_CONNECTION_OFFLINE);
            }
        }


    }
}
