using Plugin.BravoRia.Abstractions;

using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;

namespace Plugin.BravoRia
{
    class MPosControllerScaleImplementation : MPosControllerScale, MPosControllerDevices
    {
        public int DeviceID { get; private set; }  = 0;
        public MPosDeviceType DeviceType { get; private set; }
        public bool IsOpen { get; private set; } = false;
        public MPosInterfaceType InterfaceType { get; private set; }
        /// <summary>
        /// Defaults to BGATE, so a controller opened without selectCommandMode registers its ID on
        /// success. On connect it also sends the builder's read-mode command rather than the byte
        /// frame.
        /// </summary>
        public MPosCommandMode CommandMode { get; private set; } = MPosCommandMode.MPOS_COMMAND_MODE_BGATE;
        public IMPosConnection _MPosConnection { get; private set; } = null;
        public string _ConnectionString { get; private set; }

        #region implement Device Service
        /// <summary>
        /// Overload Constractor.
        /// The first argument deviceType can be specified with following values.
        /// These value was defined MPosDeviceType.
        ///   MPosDeviceType.DT_SCALE : Scale Mode. 
        /// </summary>
        /// <param name="deviceType">the device type MPosDeviceType.DT_SCALE</param>
        /// <param name="deviceId">deviceId for communication identification</param>
        public MPosControllerScaleImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine("ScaleImplementation Constructor : START");

            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;

            MPosDebug.WriteLine("ScaleImplementation Constructor : DeviceID = " + DeviceID.ToString());
            MPosDebug.WriteLine("ScaleImplementation Constructor : DeviceType = " + DeviceType.ToString());

            MPosDebug.WriteLine("ScaleImplementation Constructor : END");
        }

        /// <summary>
        /// Overload method.
        /// </summary>
        /// <returns></returns>
        public async Task<int> openService(uint timeout = 5)
        {
            if (IsOpen)
            {
                MPosDebug.WriteLine("ScaleImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("ScaleImplementation openService : END");
                return MPOSResponseCode.MPOS_ALREADY_OPEN;
            }
            return await openService(DeviceID, timeout);
        }


        /// <summary>
        /// Overload method.
        /// There are following two methods in this class.
        ///  1. openService()
        ///  2. openService(int deviceId)
        /// </summary>
        /// <param name="deviceId">deviceId to tagrget device to open</param>
        /// <returns>0(success), MPOS_ALREADY_OPEN or MPOS_FAIL_CONNECTED_FAILED(open failed) </returns>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            int ret = 0;

            MPosDebug.WriteLine("ScaleImplementation openService : START");

            MPosDebug.WriteLine("ScaleImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("ScaleImplementation openService : CommandMode = " + CommandMode.ToString());
            // Checked again here so that a caller passing a device ID directly cannot open a
            // second connection over an open one.
            if (IsOpen)
            {
                MPosDebug.WriteLine("ScaleImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("ScaleImplementation openService : END");
                return MPOSResponseCode.MPOS_ALREADY_OPEN;
            }

            // The connection is built from the interface, address and command mode stored by
            // selectInterface and selectCommandMode, so both must be called before opening. The
            // deviceId argument is not used to build or open it.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("ScaleImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("ScaleImplementation openService : END");
                return MPOSResponseCode.MPOS_FAIL_CONNECTED_FAILED;
            }
            try
            {
                // Handlers are attached before openAsync so that events raised while the link
                // comes up already reach this instance. Every failure path below detaches all four
                // again.
                _MPosConnection.addDataReadEvent(this.onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(this.onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(this.onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(this.onDeviceListUpdateEvent);

                if (await _MPosConnection.openAsync(DeviceType, timeout))
                {
                    IsOpen = true;
                    // DeviceID changes only after a successful open, so the failure cleanup and
                    // any later retry still use the previous ID.
                    DeviceID = deviceId;
                    // This sends the read-mode command and reports status once by hand. It is
                    // async void and not awaited, so its write may still be pending when
                    // openService returns, and this try does not catch its exceptions.
                    onConnectedEvent();
                }

            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("ScaleImplementation openService : ex.Message = " + ex.Message);
                IsOpen = false;
            }

            // This is reached both when openAsync returns false and when anything in the try
            // throws. The half-opened connection is closed with a timeout of 10 and dropped, so
            // the next open builds a new one.
            if (!IsOpen)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
                _MPosConnection.removeDataReadEvent(this.onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(this.onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(this.onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(this.onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(10);
                _MPosConnection = null;
                ret = MPOSResponseCode.MPOS_FAIL_CONNECTED_FAILED;
            }
            else
            {
                ret = MPOSResponseCode.MPOS_SUCCESS;
            }
            // Only a successful open in BGATE mode registers the ID. closeService removes it under
            // the same mode check, which keeps the two paired.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && ret == MPOSResponseCode.MPOS_SUCCESS)
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }
            MPosDebug.WriteLine("ScaleImplementation openService : END");

            return ret;
        }

        /// <summary>
        /// To close a device and release resources.
        /// </summary>
        /// <returns>always 0 for this API</returns>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("ScaleImplementation closeService : START");

            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
            }

            // Cleared before the connection is closed, so directIO answers MPOS_FAIL_NO_OPEN from
            // here on.
            IsOpen = false;
            // Dropping all subscribers means callers must attach dataEvent and statusUpdateEvent
            // again after the next openService. No status event fires for this close.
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

            MPosDebug.WriteLine("ScaleImplementation closeService : END");

            // Returns MPOS_SUCCESS even when nothing was open or the connection was already null.
            return MPOSResponseCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// To judge whether an device has already been opened, this method should be invoked before
        /// calling other methods of this class. ( this method oppose to open )
        /// </summary>
        /// <returns>
        /// true : an device has already been opened
        /// false : otherwise
        /// </returns>
        public bool isOpen()
        {
            return IsOpen;
        }

        /// <summary>
        /// "Select the data transfer mode."
        /// This sets that the communication mode with the device is Command mode or Bytes mode.
        /// </summary>
        /// <param name="commandMode">data transfer mode of this device</param>
        /// <returns>MPosMsrController.MPOS_SUCCESS</returns>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("ScaleImplementation selectCommandMode : START");
            MPosDebug.WriteLine("ScaleImplementation selectCommandMode : commandMode = " + commandMode.ToString());

            // Any int is cast without a range check. The mode takes effect at the next
            // openService.
            CommandMode = (MPosCommandMode)commandMode;

            MPosDebug.WriteLine("ScaleImplementation selectCommandMode : END");

            return MPOSResponseCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// "IF_TYPE_USB", "IF_TYPE_COM", "IF_TYPE_BT", "IF_TYPE_NET"
        /// They can be used for the value of the argument interfaceType.
        /// The MPosInterfaceType Constants define values as follows:
        ///   MPosInterfaceType.IF_TYPE_USB  : using USB for communication with device.
        ///   MPosInterfaceType.IF_TYPE_COM  ： using COM for communiction with device.
        ///   MPosInterfaceType.IF_TYPE_BT   ： using bluetooth for communication with device.
        ///   MPosInterfaceType.IF_TYPE_NET  ： using TCP for communication with device.
        /// </summary>
        /// <param name="interfaceType">type of interface to connect</param>
        /// <param name="address">address to connect(IP for IF_TYPE_NET or BDAdress for IF_TYPE_BT, not referenced for IF_TYPE_USB)</param>
        /// <returns>MPOS_SUCCESS, or MPOS_FAIL_INVALID_PARAMETER for an unknown interface type</returns>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("ScaleImplementation selectInterface : START");
            MPosDebug.WriteLine("ScaleImplementation selectInterface : interfaceType = " + interfaceType.ToString() + " address = " + address);
            // Only values defined in MPosInterfaceType are accepted. The address is stored as
            // given, with no check, including null.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(n => n == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine("ScaleImplementation selectInterface : _ConnectionString = " + _ConnectionString);

                MPosDebug.WriteLine("ScaleImplementation selectInterface : END");

                return MPOSResponseCode.MPOS_SUCCESS;
            }

            MPosDebug.WriteLine("ScaleImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");

            MPosDebug.WriteLine("ScaleImplementation selectInterface : END");

            return MPOSResponseCode.MPOS_FAIL_INVALID_PARAMETER;
        }

        /// <summary>
        /// No use
        /// </summary>
        /// <param name="transactionMode"></param>
        /// <returns></returns>
        public async Task<int> setTransaction(int transactionMode)
        {
            // Always answers MPOS_FAIL_NOT_SUPPORTED, whatever the mode passed.
            return MPOSResponseCode.MPOS_FAIL_NOT_SUPPORTED;
        }

        /// <summary>
        /// To send a command to the device using opened file descriptor.
        /// When the command wrote succesfully, the return value of this function is 0.
        /// When the command wrote failed, the value ( value except 0) which shows error code is returned.
        /// </summary>
        /// <param name="data">contents of a command to send to a device</param>
        /// <returns>
        /// 0 : succesfully write commands to a device (command wrote)
        /// MPOSResponseCode.MPOS_FAIL_NO_OPEN : the device is not open
        /// MPOSResponseCode.MPOS_FAIL_WRITE : failed to write comamnds to a device
        /// </returns>
        public async Task<int> directIO(byte[] data)
        {
            int ret = 0;

            MPosDebug.WriteLine("ScaleImplementation directIO : START");

            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("ScaleImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("ScaleImplementation directIO : END");
                return MPOSResponseCode.MPOS_FAIL_NO_OPEN;
            }
            else
            {
                int wbytes = 0;

                // With null data nothing is written, wbytes stays 0 and the call reports
                // MPOS_FAIL_WRITE.
                if (data != null)
                {
                    MPosDebug.WriteLine("ScaleImplementation directIO : data.Length = " + data.Length);
                    wbytes = await _MPosConnection.writeAsync(DeviceID, data, false, true, 3000);
                    MPosDebug.WriteLine("ScaleImplementation directIO : written bytes = " + wbytes);
                }

                MPosDebug.WriteLine("ScaleImplementation directIO : END");

                // Zero bytes written counts as a failure, the same as a negative result.
                if (wbytes <= 0)
                {
                    ret = MPOSResponseCode.MPOS_FAIL_WRITE;
                }
                else
                {
                    ret = MPOSResponseCode.MPOS_SUCCESS;
                }
            }

            return ret;
        }
        #endregion //implement Device Services


        #region on Device IO Event

        async private void onConnectedEvent()
        {
            MPosDebug.WriteLine("ScaleImplementation onConnectedEvent");

            byte[] enableBgateCmd = null;

            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                enableBgateCmd = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID,BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if (DeviceID < 255)
            {
                // The ID travels in a single byte, which is why this branch requires DeviceID
                // below 255. From 255 up, enableBgateCmd stays null.
                enableBgateCmd = new byte[] { 8, 0x7E, 0x52, (byte)DeviceID, 0x01 };
            }

            await _MPosConnection.writeAsync(DeviceID, enableBgateCmd, false, false, 3000);

            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("ScaleImplementation onConnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("ScaleImplementation onConnectedEvent : fireStatusUpdateEvent");
            // Status is reported with response codes: MPOS_SUCCESS means connected, and
            // MPOS_FAIL_BROKEN means lost. Subscribers must compare against these values.
            statusUpdateEvent?.Invoke(MPOSResponseCode.MPOS_SUCCESS);
        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("ScaleImplementation onDisconnectedEvent");

            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("ScaleImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine("ScaleImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            // A disconnect reports the same code as the device missing from the device list.
            statusUpdateEvent?.Invoke(MPOSResponseCode.MPOS_FAIL_BROKEN);
        }

        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("ScaleImplementation onDataReadEvent : deviceId = " + deviceId.ToString() + ", DeviceID = " + DeviceID.ToString());

            if (data == null) return;
            // Data tagged with another device ID is ignored, as is a null payload.
            if (deviceId != DeviceID) return;

            if (dataEvent == null)
            {
                MPosDebug.WriteLine("ScaleImplementation onDataReadEvent : dataEvent is null");
            }
            dataEvent?.Invoke(data);
        }

        private void onDeviceListUpdateEvent(int[] devList)
        {
            // Status follows whether this DeviceID is in the reported list. devList must not be
            // null, since Enumerable.Any throws on a null source.
            if (!devList.Any(n => n == DeviceID))
            {
                statusUpdateEvent?.Invoke(MPOSResponseCode.MPOS_FAIL_BROKEN);
            }
            else
            {
                statusUpdateEvent?.Invoke(MPOSResponseCode.MPOS_SUCCESS);
            }
        }
        #endregion //Device IO Event

        #region IDataReadEvent
        /// <summary>
        /// Raised with raw bytes only for reads tagged with this DeviceID. closeService removes
        /// every subscriber.
        /// </summary>
        public event Action<byte[]> dataEvent;
        #endregion

        #region IStatusUpdateEvent
        /// <summary>
        /// Carries MPOSResponseCode values, not online or offline flags. closeService removes every
        /// subscriber.
        /// </summary>
        public event Action<uint> statusUpdateEvent;
        #endregion
    }
}
