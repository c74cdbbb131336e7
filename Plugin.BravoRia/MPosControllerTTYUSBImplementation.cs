using System;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using System.Threading;
using System.Linq;
namespace Plugin.BravoRia
{
    /// <summary>
    /// TTYUSB controller. It returns MPosError codes. In BGATE mode it resolves and checks the
    /// device id during open, and it filters reads by id only in BGATE mode.
    /// </summary>
    internal class MPosControllerTTYUSBImplementation : MPosControllerTTYUSB, MPosControllerDevices
    {
        //device ID
        public int DeviceID
        {
            get;
            private set;
        }
        //device Type
        public MPosDeviceType DeviceType
        {
            get;
            private set;
        }
        //port open state
        public bool IsOpen
        {
            get;
            private set;
        }
        //command mode
        public MPosCommandMode CommandMode
        {
            get;
            private set;
        }
        public MPosInterfaceType InterfaceType
        {
            get;
            private set;
        }
        public IMPosConnection _MPosConnection
        {
            get;
            private set;
        }

        public string _ConnectionString
        {
            get;
            private set;
        }

        /// <summary>
        /// One processor per instance, reused across reopen cycles.
        /// </summary>
        private MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();
        public MPosControllerTTYUSBImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("TTYUSBImplementation Constructor : START");
            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;
            MPosDebug.WriteLine("TTYUSBImplementation Constructor : DeviceID = " + DeviceID.ToString());
            MPosDebug.WriteLine("TTYUSBImplementation Constructor : DeviceType = " + DeviceType.ToString());
            MPosDebug.WriteLine("TTYUSBImplementation Constructor : END");
        }




        /// <summary>
        /// Obtains device information. </br>
        /// Specify an available interface and perform initialization for communication with the MPOS device(printer, display, scanner, etc...). 

        /// Note)Please call this method from a thread other than the main thread. </br>

        /// MPOS_SUCCESS_OPEN(0)                : Success. Possible to open the port. </br>
        /// MPOS_ALREADY_OPEN(1)                : Failed to open the port. Already open the port. </br>
        /// MPOS_FAIL_ALREADY_USED(1006)        : Failed to open the port. The specified MPOS device is already used. </br>
        /// </summary>
        /// <param name="timeout">Timeout time for obtaining device information [millisec]<br/>
        /// Minimum value:MIN_TIMEOUT_VALUE Maximum value:MAX_TIMEOUT_VALUE</param>
        /// <returns>Any of the following MPOS common error codes + below.<br/>
        /// 0=Success 1=Already open,1006=MPOS_FAIL_ALREADY_USED</returns>
        public async Task<int> openService(uint timeout = 5)
        {
            MPosDebug.WriteLine("TTYUSBImplementation openService : START");
            int ret = 0;
            if (IsOpen)
            {
                MPosDebug.WriteLine("TTYUSBImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("TTYUSBImplementation openService : END");
                return MPosError.MPOS_ALREADY_OPEN;
            }
            // Passes the current DeviceID, so a reopen keeps the id resolved by the last
            // successful open.
            ret = await openService(DeviceID, timeout);
            MPosDebug.WriteLine("TTYUSBImplementation openService : END");
            return ret;
        }
        /// <summary>
        /// Obtains device information. </br>
        /// Specify an available interface and perform initialization for communication with the MPOS device(printer, display, scanner, etc...).</br>

        /// Note)Please call this method from a thread other than the main thread. </br>

        /// MPOS_SUCCESS_OPEN(0)                : Success. Possible to open the port. </br>
        /// MPOS_FAIL_ALREADY_USED(1006)        : Failed to open the port. The specified MPOS device is already used. </br>
        /// </summary>
        /// <param name="logicalName">The logical name specifies for identifying each device.</br>
        /// Specify the same name connected in 'configurationEntry' parameter in MPosBuilder API.</br>
        /// To specify "" in this parameter, connection operates only if a single MPOS device to which connection information saved in OS exists.</br>
        /// Also if there is one printer and one scanner. "" can be specified only the printer.</br>
        /// In other cases, please specify your own unique name joined by "=" with the port path specified in 'configurationEntry' parameter in MPosBuilder API.</br>
        /// e.g.) MPosBuilder.Current.Build((int)MPosInterface.TTYUSB,"Port1=/dev/ttyACM0"); => logicalName is "Port1"</br>
        /// </param>
        /// <param name="timeout">Timeout time for obtaining device information [millisec]<br/>
        /// Minimum value:MIN_TIMEOUT_VALUE Maximum value:MAX_TIMEOUT_VALUE</param>
        /// <returns>Any of the following MPOS common error codes + below.<br/>
        /// 0=Success,1=Already open,1006=MPOS_FAIL_ALREADY_USED</returns>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            MPosDebug.WriteLine("TTYUSBImplementation openService : START");
            MPosDebug.WriteLine("TTYUSBImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("TTYUSBImplementation openService : CommandMode = " + CommandMode.ToString());
            if (IsOpen)
            {
                MPosDebug.WriteLine("TTYUSBImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("TTYUSBImplementation openService : END");
                return MPosError.MPOS_ALREADY_OPEN;
            }

            int ret = 0;
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("TTYUSBImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("TTYUSBImplementation openService : END");
                // A null connection reports MPOS_FAIL_ALREADY_USED, the same code as a failed
                // open.
                return MPosError.MPOS_FAIL_ALREADY_USED;
            }
            try
            {
                // The stream is reset on every open attempt, before any read handler can deliver
                // data.
                _DeviceDataProcessor.initDataStream();
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);
                // In DIRECT mode a successful openAsync leaves the port open without any id check.
                // onConnectedEvent is not called, so no status event fires from open.
                if (await _MPosConnection.openAsync(DeviceType, timeout))
                {
                    IsOpen = true;
                    if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
                    {
                        // Ids outside 1..254 are replaced by the lowest id the connection reports,
                        // waiting up to 1500 for it. For example, the default deviceId 0 always
                        // goes through this lookup.
                        if (deviceId <= 0
                            || deviceId >= 255)
                        {
                            deviceId=await _MPosConnection.getLowestDeviceId(timeout:1500,deviceType: this);
                        }
                        // Waits up to 1000 for the availability check. False closes the port again
                        // through the rollback below and returns MPOS_FAIL_ALREADY_USED.
                        if (await _MPosConnection.isAvailableDeviceId(this,(uint)deviceId, 1000) == true)
                        {
                            // DeviceID changes only after the id is confirmed available. On
                            // failure the rollback unregisters the id held before this call.
                            DeviceID = deviceId;
                            // async void: open returns without waiting for the read-mode write.
                            // Its exceptions are not caught here.
                            onConnectedEvent();
                        }
                        else
                        {
                            IsOpen = false;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("TTYUSBImplementation openService : ex.Message = " + ex.Message);
                IsOpen = false;
            }
            // Runs after openAsync returns false, the availability check fails, or anything
            // throws. Handlers are detached and the connection is closed with a fixed 10 before it
            // is dropped.
            if (!IsOpen)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(10);
                _MPosConnection = null;
                ret = MPosError.MPOS_FAIL_ALREADY_USED;
            }
            // On success ret keeps its initial 0, so this registration relies on MPOS_SUCCESS
            // being 0.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && ret == MPosError.MPOS_SUCCESS)
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }
            MPosDebug.WriteLine("TTYUSBImplementation openService : END");
            return ret;
        }
        /// <summary>
        /// Ends obtainment of device information.</br>
        /// Release the specified MPOS device(printer, display, scanner, etc...), and set the session to the waiting state</br>
        /// for specifying the unused MPOS device(printer, display, scanner, etc...) in this or another application program.</br>
        /// Even if this method is called without calling the release method which is related to each device,</br>
        /// all resources of the specified MPOS device(printer, display, scanner, etc...) are released.</br>

        /// MPOS_CLOSE_SUCCESS(0)         : Closing the interface succeeded.</br>
        /// </summary>
        /// <returns>0</returns>
        /// <param name="closeTimeout">Timeout time for closing port [millisec]<br/>
        /// Minimum value:MIN_TIMEOUT_VALUE Maximum value:MAX_TIMEOUT_VALUE
        /// </param>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("TTYUSBImplementation closeService : START");
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }
            // Returns MPOS_SUCCESS even if the port was never open. Both event lists are cleared,
            // so subscribers must attach again after every close.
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
            MPosDebug.WriteLine("TTYUSBImplementation closeService : END");
            return MPosError.MPOS_SUCCESS;
        }
        /// <summary>
        /// Gets the open state of the port in the library. </br>
        /// <return>true:open port false:close port</return>
        public bool isOpen()
        {
            return IsOpen;
        }
        public event Action<byte[]> dataEvent;
        public event Action<uint> statusUpdateEvent;

        /// <summary>
        /// Selects the command mode. </br>
        /// Note1)Please execute this method just after initialized device. 
        /// When you execute the method after any command execution, command execution will fail.</br>
        /// MPOS_SUCCESS(0)                          : Succeeded in specifying the command mode.</br>
        /// MPOS_FAIL_INVALID_PARAMETER(1004)        : The specified command mode is invalid.))</br>
        /// <param name="commandMode">Command mode (0:BGATE 1:DIRECT) </param>
        /// <return>Any of the following MPOS common error codes</return>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("TTYUSBImplementation selectCommandMode : START");
            MPosDebug.WriteLine("TTYUSBImplementation selectCommandMode : commandMode = " + commandMode.ToString());
            // Only defined MPosCommandMode values are accepted. The mode is read at the next
            // openService and decides id resolution and read filtering.
            if (!Enum.IsDefined(typeof(MPosCommandMode), commandMode))
            {
                MPosDebug.WriteLine("ScannerImplementation selectCommandMode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("ScannerImplementation selectCommandMode : END");
                return MPosError.MPOS_FAIL_INVALID_PARAMETER;
            }
            CommandMode = (MPosCommandMode)commandMode;

            MPosDebug.WriteLine("ScannerImplementation selectCommandMode : END");
            return MPosError.MPOS_SUCCESS;
        }
        /// <summary>
        /// Specifies the connection destination device. </br>
        /// The interfaceType specified by the selectInterface API or the usable interfaces by the OS</br>
        /// are used to connect with the device specified by the selectInterface API. </br>
        /// Note)Please execute this method just after initialized device. </br>
        /// When you execute the method after command execution, command execution will fail. </br>
        /// MPOS_SUCCESS(0)                     :Succeeded in specifying the connection destination device. </br>
        /// MPOS_FAIL_INVALID_PARAMETER(1004)   :The specified interface type is invalid. </br>
        /// </summary>
        /// <param name="interfaceType">Specifies the interface type of the connection destination.</param>
        /// <param name="address">Specifies the address of the connection destination.</param>
        /// <returns>Any of the following MPOS common error codes.</returns>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("TTYUSBImplementation selectInterface : START");
            MPosDebug.WriteLine("TTYUSBImplementation selectInterface : interfaceType = " + interfaceType.ToString() + " address = " + address);
            // The interface type must be a defined MPosInterfaceType value. The address is stored
            // as given, without checks.
            if (((from MPosInterfaceType x in Enum.GetValues(typeof(MPosInterfaceType))
                  select (int)x).Any(x => x == interfaceType)))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("TTYUSBImplementation selectInterface : _ConnectionString = " + _ConnectionString);
                MPosDebug.WriteLine("TTYUSBImplementation selectInterface : END");
                return MPosError.MPOS_SUCCESS;
            }
            MPosDebug.WriteLine("TTYUSBImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
            MPosDebug.WriteLine("TTYUSBImplementation selectInterface : END");
            return MPosError.MPOS_FAIL_INVALID_PARAMETER;
        }

        /// <summary>
        /// In case of usb Not supported the BGATE command
        /// </summary>
        /// <param name="transactionMode"></param>
        /// <returns></returns>
        public async Task<int> setTransaction(int transactionMode)
        {
            /* NOT SUPPORT COMMAND */
            return MPosResult.MPOS_FAIL_NOT_SUPPORT;
        }

        /// <summary>
        /// Data is sent directly to the MPOS device.
        /// Generally application does not use this API.
        /// </summary>
        /// <param name="data">Data acquired by means of the byteReadEvent event and others</param>
        /// <returns>Any of the following MPOS common  error codes.</returns>
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine("PrinterImplementation directIO : START");
            int ret = 0;
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("TTYUSBImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("TTYUSBImplementation directIO : END");
                return MPosError.MPOS_FAIL_NO_OPEN;
            }
            int writtenSize = 0;
            // Null data sends nothing, so writtenSize stays 0 and the call returns MPOS_FAIL_IO.
            if (data != null)
            {
                MPosDebug.WriteLine("TTYUSBImplementation directIO : data.Length = " + data.Length);
                // Direct IO sends with the header flag set and waits up to 3000.
                writtenSize = await _MPosConnection.writeAsync(DeviceID, data, false, true, 3000);
                MPosDebug.WriteLine("TTYUSBImplementation directIO : written bytes = " + writtenSize);
            }
            MPosDebug.WriteLine("TTYUSBImplementation directIO : END");
            if (writtenSize <= 0)
            {
                ret = MPosError.MPOS_FAIL_IO;
            }
            else ret = MPosError.MPOS_SUCCESS;
            return ret;
        }
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine("TTYUSBImplementation onConnectedEvent");
            byte[] transferData = null;
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                transferData = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
                // Only BGATE mode sends the read-mode command. DIRECT mode writes nothing on
                // connect.
                await _MPosConnection.writeAsync(DeviceID, transferData, false, false, 3000);
            }
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("TTYUSBImplementation onConnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("TTYUSBImplementation onConnectedEvent : fireStatusUpdateEvent");
            // Online is signalled with MPosError.MPOS_SUCCESS and offline with
            // MPosResult.MPOS_STATUS_OFFLINE. Subscribers must compare against these, not
            // MPosStatus.
            statusUpdateEvent?.Invoke(MPosError.MPOS_SUCCESS);
        }
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("TTYUSBImplementation onDisconnectedEvent");
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("TTYUSBImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("TTYUSBImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_OFFLINE);
        }
        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("TTYUSBImplementation onDataReadEvent : deviceId = " + deviceId.ToString() + ", DeviceID = " + DeviceID.ToString());
            if (data == null)
            {
                return;
            }
            // In DIRECT mode reads from every device id are passed on.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && deviceId != DeviceID)
            {
                return;
            }
            if (dataEvent == null)
            {
                MPosDebug.WriteLine("TTYUSBImplementation onDataReadEvent : dataEvent is null");
            }
            dataEvent?.Invoke(data);
        }
        private void onDeviceListUpdateEvent(int[] devList)
        {
            // Throws if devList is null. An id present in the list raises the online value on
            // every update, changed or not.
            if (!(from x in devList
                  select x).Any(x => x == DeviceID))
            {
                statusUpdateEvent?.Invoke(MPosResult.MPOS_STATUS_OFFLINE);
                return;
            }
            statusUpdateEvent?.Invoke(MPosError.MPOS_SUCCESS);

        }
    }
}
