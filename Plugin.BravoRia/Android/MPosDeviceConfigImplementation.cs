using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.Graphics;
using Plugin.BravoRia.Abstractions;
using Com.Bixolon.Mpos;
using Android.App;
using Android.Content.PM;


namespace Plugin.BravoRia
{
    /// <summary>
    /// Implementation for BravoRia
    /// </summary>
    internal class MPosDeviceConfigImplementation : Abstractions.MPosControllerConfig, Abstractions.MPosControllerDevices
    {

        /// <summary>
        /// Public and assignable, which is why every method checks it for null before use.
        /// </summary>
        public Com.Bixolon.Mpos.MPosControllerConfig mPosConfig;

        /// <summary>
        /// Device ID
        /// </summary>
        public int DeviceID
        {
            get;
            private set;
        }

        /// <summary>
        /// Device type
        /// </summary>
        public MPosDeviceType DeviceType
        {
            get;
            private set;
        }

        /// <summary>
        /// Interface type
        /// </summary>
        public MPosInterfaceType InterfaceType
        {
            get;
            private set;
        }

        /// <summary>
        /// open yn
        /// </summary>
        public bool IsOpen
        {
            get;
            private set;
        }

        /// <summary>
        /// command mode
        /// </summary>
        public MPosCommandMode CommandMode
        {
            get;
            private set;
        }

        /// <summary>
        /// connection string
        /// </summary>
        public string ConnectionString
        {
            get;
            private set;
        }


        /// <summary>
        /// connection
        /// </summary>
        public IMPosConnection MPosConnection
        {
            get;
            private set;
        }

        public event Action<byte[]> dataEvent;
        public event Action<uint> statusUpdateEvent;

        /// <summary>
        /// The object starts closed, with DeviceID -1, no interface, an empty connection string and
        /// no connection; only deviceType comes from the caller. mPosConfig is created here, so the
        /// null checks below only matter if the public field is later replaced.
        /// </summary>
        public MPosDeviceConfigImplementation(MPosDeviceType deviceType)
        {
            IsOpen = false;
            DeviceID = -1;
            DeviceType = deviceType;
            InterfaceType = MPosInterfaceType.None;
            ConnectionString = "";
            MPosConnection = null;
            mPosConfig = new Com.Bixolon.Mpos.MPosControllerConfig();
        }

        /// <summary>
        /// To encourage unique identifiers, we recommend integer values that start with 1.
        /// Allows the number of timeouts to be set. Set the timeout in seconds. 
        /// Set timeout=0 to block the method until data is received or an error occurs.
        /// Set timeout to less than 0 to block the method forever.
        /// usb interface don´t support timeout 10 second over
        /// usb and net contents : use openService(__intent);
        /// </summary>
        public async Task<int> openService(int deviceId, uint timeout = 10)
        {

            MPosDebug.WriteLine("MPosDeviceConfigImplementation openService : START");
            long ret_Long = 0;

            if (mPosConfig != null)
            {

                try
                {
                    // The uint timeout is cast unchecked. Values up to int.MaxValue pass
                    // unchanged, but larger ones wrap negative (uint.MaxValue becomes -1), which
                    // the notes above describe as blocking forever.
                    ret_Long = mPosConfig.OpenService(deviceId, (int)timeout, Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
                    // Any exception from the native open is reported as MPOS_FAIL_CONNECT instead
                    // of reaching the caller.
                    ret_Long = Abstractions.MPosResult.MPOS_FAIL_CONNECT;
                }

                MPosDebug.WriteLine("MPosDeviceConfigImplementation openService : END");
            }
            else
            {
                MPosDebug.WriteLine("mPosConfig == null");
            }

            // Stays 0 when mPosConfig is null. The long result is cast unchecked, so a value
            // outside int range is truncated.
            return (int)ret_Long;

        }

        /// <summary>
        /// Set timeout=0 to block the method until data is received or an error occurs.
        /// Set timeout to less than 0 to block the method forever.
        //  Specifies the available device types. When using the Open method you call 
        //  the OpenService method of the device control to consider the internal methods 
        //  (Device Connect, Command Mode, Inquire data, Translate data).This option is 
        //  recommended except for special cases.
        /// </summary>
        public async Task<int> openService(uint timeout = 10)
        {

            MPosDebug.WriteLine("MPosDeviceConfigImplementation openService : START");
            long ret_Long = 0;

            if (mPosConfig != null)
            {

                try
                {
                    // This overload always calls the single-argument OpenService with only the
                    // application context.
                    ret_Long = mPosConfig.OpenService(Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
                    // Same mapping as the other overload: any exception becomes MPOS_FAIL_CONNECT.
                    ret_Long = Abstractions.MPosResult.MPOS_FAIL_CONNECT;
                }

                MPosDebug.WriteLine("MPosDeviceConfigImplementation openService : END");
            }
            else
            {
                MPosDebug.WriteLine("mPosConfig == null");
            }

            return (int)ret_Long;

        }

        /// <summary>
        /// closeTimeout Used for USB and NET interface devices.
        /// USB USE : 0
        /// NET USE : 0 
        //  Specifies the available device types. When using the Open method you call 
        //  the OpenService method of the device control to consider the internal methods 
        //  (Device Connect, Command Mode, Inquire data, Translate data).This option is 
        //  recommended except for special cases.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {

            MPosDebug.WriteLine("MPosDeviceConfigImplementation closeService : START");
            long ret_Long = 0;

            // The try also covers the null check, so any exception from CloseService becomes
            // MPOS_FAIL_CLOSE. Only ex.Message is logged here, whereas openService logs the whole
            // exception.
            try
            {

                if (mPosConfig != null)
                {
                    // closeTimeout is cast unchecked like the open timeout, so values above
                    // int.MaxValue become negative.
                    ret_Long = mPosConfig.CloseService((int)closeTimeout);
                }
                else
                {
                    MPosDebug.WriteLine("mPosConfig == null");
                }

            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceConfigImplementation CloseService : ex = " + ex.Message);
                ret_Long = Abstractions.MPosResult.MPOS_FAIL_CLOSE;
            }

            MPosDebug.WriteLine("MPosDeviceConfigImplementation CloseService : END");

            return (int)ret_Long;

        }



        /// <summary>
        ///Connection state before use IsOpen (receiving port)
        /// </summary>
        public bool isOpen()
        {
            MPosDebug.WriteLine("MPosDeviceConfigImplementation isOpen : START");
            bool ret_Bool = false;

            if (mPosConfig != null)
            {
                // Reads the open state from mPosConfig, not from the IsOpen property of this
                // class.
                ret_Bool = mPosConfig.IsOpen;
            }
            else
            {
                MPosDebug.WriteLine("mPosConfig == null");
            }

            MPosDebug.WriteLine("MPosDeviceConfigImplementation isOpen : END");

            return ret_Bool;

        }


        /// <summary>
        /// Specify the command mode you want to use.
        /// Supports commands provided by Bixolon.
        /// You can easily get an error, freeze, if you are using the wrong command.
        /// e.g.) POS -> MPOS rewrite 
        /// MPosCommandMode_EML 0   
        /// EML command
        //  MPosCommandMode_AML 1
        //  (Reserved. Not currently implemented)
        //  MPosCommandMode_ACODE 2
        //  Command used in A-CODE model
        //  MPosCommandMode_BML 3
        //  Command used in A-CODE model
        /// </summary>  
        public int selectCommandMode(int commandMode)
        {

            MPosDebug.WriteLine("MPosDeviceConfigImplementation selectCommandMode : START");
            MPosDebug.WriteLine("commandMode : " + commandMode.ToString());

            long ret_Long = 0;

            if (mPosConfig != null)
            {
                // There is no try here, so an exception from SelectCommandMode reaches the caller.
                // commandMode is passed through with no range check.
                ret_Long = mPosConfig.SelectCommandMode(commandMode);
            }
            else
            {
                MPosDebug.WriteLine("mPosConfig == null");
            }

            MPosDebug.WriteLine("MPosDeviceConfigImplementation selectCommandMode : END");

            return (int)ret_Long;

        }




        /// <summary>
        /// Select the device interface to use.
        /// </summary>
        //   MPosInterface_Serial_Port 0 
        //   MPosInterface_LPT 1 
        //   MPosInterface_USB 2 
        //   MPosInterface_NET 3 
        //   MPosInterface_SPP 4 
        //   MPosInterface_USBEMUL 5
        //   MPosInterface_BTLE 6
        //   MPosInterface_BLE 7
        //   MPosInterface_DEVICE 8
        //   MPosInteface_NFC 9
        public int selectInterface(int interfaceType, string address)
        {

            MPosDebug.WriteLine("MPosDeviceConfigImplementation selectInterface : START");
            MPosDebug.WriteLine("interfaceType : " + interfaceType.ToString() + " , address : " + address);

            long ret_Long = 0;

            if (mPosConfig != null)
            {
                // There is no try here either, so an exception from SelectInterface reaches the
                // caller. interfaceType and address are passed through unchecked, and a null
                // address is only concatenated into the log line above.
                ret_Long = mPosConfig.SelectInterface(interfaceType, address);
            }
            else
            {
                MPosDebug.WriteLine("mPosConfig == null");
            }

            MPosDebug.WriteLine("MPosDeviceConfigImplementation selectInterface : END");

            return (int)ret_Long;

        }


        /// <summary>
        /// transactionMode There are two modes of transmission mode and response mode.
        /// When sending data to a peripheral device using the method of directIO, the processing mode is determined by 
        /// A command that does not enter response mode when sending data. Call SetTransaction with MPosTransparent_Mode
        /// flag set as "Transmit only, Response transparent mode ". To send and receive data to the peripheral device, 
        /// A command that returns a response when data is sent.
        /// setTransaction call with "Transparent mode, Response transparent mode " flag setting.
        //  MPosTransparent_Mode 0
        //  Transmit only, Response transparent mode
        //  MPosStatus_Mode 1
        //  Status reply mode
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            // These async methods contain no await, so the native call finishes on the caller's
            // thread before the Task is returned. Without mPosConfig the result is 0.
            long ret_Long = 0;

            if (mPosConfig != null)
            {
                ret_Long = mPosConfig.SetTransaction(transactionMode);
            }

            return (int)ret_Long;

        }

        public async Task<int> directIO(byte[] data)
        {
            long ret_Long = 0;

            if (mPosConfig != null)
            {
                // data goes to DirectIO as given, with no null or length check and no logging.
                ret_Long = mPosConfig.DirectIO(data);
            }

            return (int)ret_Long;

        }

        /// <summary>
        /// SearchDevices
        /// </summary>
        public async Task<int[]> searchDevices()
        {
            // Null, not an empty array, when mPosConfig is null.
            int[] ret_intArray = null;
            MPosDebug.WriteLine("MPosDeviceConfigImplementation searchDevices : Start");
            if (mPosConfig != null)
            {
                ret_intArray = mPosConfig.SearchDevices();
            }
            MPosDebug.WriteLine("MPosDeviceConfigImplementation searchDevices : End!");
            return ret_intArray;
        }

        /// <summary>
        /// GetBGateSerialNumber
        /// Return the BGate serial number.
        /// Allowed only after opening a Service with MPosInterface_USB interface.
        /// </summary>
        public async Task<string> getBgateSerialNumber()
        {
            string ret_string = null;
            if (mPosConfig != null)
            {
                byte[] serNumberBytes = mPosConfig.GetBGateSerialNumber();
                // An empty array is treated like null, so callers get null rather than an empty
                // string.
                if (serNumberBytes != null && serNumberBytes.Length > 0)
                {
                    // The raw bytes are decoded with the platform default encoding, so the text
                    // depends on that encoding.
                    ret_string = Encoding.Default.GetString(serNumberBytes);
                }
            }
            return ret_string;
        }

        /// <summary>
        /// GetUSBDevice
        /// Returns the USB device name stored at the position of deviceId.
        /// For BT or Network devices, only the device list 
        /// registered as custom may be queried.If the USB device name can not be 
        /// retrieved internally, a blank string is returned. 
        /// (Row not specified, insufficient internal buffer, empty no custom data.)
        /// </summary>
        public async Task<string> getUSBDevice(int deviceId)
        {
            string ret_string = null;
            if (mPosConfig != null)
            {
                // The native string is returned as is. Per the notes above, it may be blank when
                // no name is found, and it is null only when mPosConfig is null.
                ret_string = mPosConfig.GetUSBDevice(deviceId);
            }
            return ret_string;
        }

        /// <summary>
        /// GetCustomDevices
        /// Returns the device list registered with TypeDef declaration in TypeDef.java. 
        //  deviceType Filter 
        //  MPosFilter_DEVICE -1
        //  MPosFilter_PRINTER 0
        //  MPosFilter_KEYBOARD 1
        //  MPosFilter_VIRTUALKEYBOARD 2
        //  SerialNumber
        /// </summary>
        public async Task<string> getCustomDevices(int deviceType)
        {
            string ret_string = null;
            if (mPosConfig != null)
            {
                // Returned unchanged from GetCustomDeviceList. deviceType is not checked against
                // the filter values listed above.
                ret_string = mPosConfig.GetCustomDeviceList(deviceType);
            }
            return ret_string;
        }

        /// <summary>
        /// GetSerialConfiguration
        /// Returns the RS-232C configuration information of the device whose deviceId is 
        /// ID (only when connected with MPosInterface_SerialPort interface.)
        /// The order of data is as follows.
        /// [0] baudRate
        /// [1] dataBit
        /// [2] stopBit
        /// [3] parityBit
        /// [4] flowControl
        /// </summary>
        public async Task<int[]> getSerialConfiguration(int deviceId)
        {
            int[] ret_intArray = null;
            if (mPosConfig != null)
            {
                byte[] byteArray = mPosConfig.GetSerialConfiguration(deviceId);
                if (byteArray != null)
                {
                    // byte is unsigned in C#, so each entry widens to 0..255 and a stored 0xFF
                    // reads as 255, never -1. Entry order is kept, so index 0 stays baudRate.
                    ret_intArray = byteArray.Select(x => (int)x).ToArray();
                }
            }
            return ret_intArray;
        }



        /// <summary>
        /// SetSerialConfiguration
        /// Changes the RS-232C configuration information of the device whose deviceId
        /// is id (only when connected by MPosInterface_SerialPort interface.)
        /// </summary>
        //   baudRate 9600 BaudRate_9600
        //   38400 BaudRate_38400
        //   115200 BaudRate_115200


        //   DATA_BITS_7 7
        //   DATA_BITS_8 8

        //   STOP_BITS_1 One Stop Bit
        //   STOP_BITS_2 Two Stop Bits


        //   PARITY_BITS_NONE No Parity Bit
        //   PARITY_BITS_ODD Odd Parity Bit
        //   PARITY_BITS_EVEN Even Parity Bit


        //   FLOW_CONTROL_NONE No Control
        //   FLOW_CONTROL_XONOFF XON/XOFF Control
        //   FLOW_CONTROL_HARD Hardware(RTS/CTS) Control
        //   FLOW_CONTROL_XONOFF_HARD XON/XOFF + Hardware(RTS/CTS) Control
        public async Task<int> setSerialConfiguration(int deviceId, int baudRate, int dataBit, int stopBit, int parityBit, int flowControl)
        {
            long ret_Long = 0;
            if (mPosConfig != null)
            {
                // Each argument is narrowed with Convert.ToSByte, which throws OverflowException
                // outside -128..127. The arguments must therefore be small code values, not
                // literal rates or bit counts; passing 9600 throws. The exception is not caught
                // here.
                ret_Long = mPosConfig.SetSerialConfiguration(deviceId, Convert.ToSByte(baudRate), Convert.ToSByte(dataBit), Convert.ToSByte(stopBit), Convert.ToSByte(parityBit), Convert.ToSByte(flowControl));
            }
            return (int)ret_Long;
        }



        /// <summary>
        /// AddCustomDevice
        /// Add a device of usb, bt or nt as a custom product to MPos API Device List.
        /// deviceType Filter 
        /// MPosFilter_DEVICE -1
        /// MPosFilter_PRINTER 0
        /// MPosFilter_KEYBOARD 1
        /// MPosFilter_VIRTUALKEYBOARD 2
        /// USB:id1[2], id2[4)
        ///     (" and : )
        /// BT   :baa65516 ( ex ) 
        /// 0 VID  :b1 /b2                   a6  /  55
        /// 4 PID  :c1 / c2/ c3 / c4  16  ,  ba ,  a5,  65
        /// NT   :172.16.4.26 (ex)
        /// 0 VID ****71 /72/73/74(17  ,  31,  20,  68)
        /// 4 PID ****6.21 /22 /23 /24 (36 , 46, 33, 54)
        /// NT will involve the same code as USB, but the ID is approximated for separate registration, 
        /// so the actual registration information can be approximated.
        /// </summary>
        public async Task<int> addCustomDevice(int deviceType, string vid, string pid)
        {
            long ret_Long = 0;
            if (mPosConfig != null)
            {
                // Only the first four characters of vid and pid are read, as two hex pairs, and
                // any further characters are ignored. A string shorter than four characters throws
                // ArgumentOutOfRangeException, a non-hex pair throws FormatException, and a null
                // string throws; none of these is caught here. Pairs above 7f come back negative
                // in two's complement. For example, vid "a655" gives vid1 = -90 (0xA6) and vid2 =
                // 85 (0x55).
                sbyte vid1 = Convert.ToSByte(vid.Substring(0, 2), 16);
                sbyte vid2 = Convert.ToSByte(vid.Substring(2, 2), 16);
                sbyte pid1 = Convert.ToSByte(pid.Substring(0, 2), 16);
                sbyte pid2 = Convert.ToSByte(pid.Substring(2, 2), 16);
                ret_Long = mPosConfig.AddCustomDevice(deviceType, vid1, vid2, pid1, pid2);
            }
            return (int)ret_Long;
        }


        /// <summary>
        /// DeleteCustomDevice
        /// Overwrite with 0 and remove device by specifying a custom device.
        //  USB : id1 [2], id2 [4] Style (“AND:”)
        //         BT : baa65516 (example) 
        //     0 VID: b1 / b2 a6 /55 
        //     4 PID: c1 / c2 / c3 / c4 16, ba, a5, 65
        //     NT : 172.16.4.26 (example) 
        //     0 VID ****71 / 72/73/74 (17, 31, 20, 68) 
        //     4 PID ****6.21 / 22/23/24 (36, 46, 33, 54)
        //      N / T also involves the same code as USB, but the ID is 
        //     approximated for separate registration / deletion, so the actual registration / deletion 
        //     information can be approximated.
        //      deviceType Filter 
        //      MPosFilter_DEVICE -1 
        //      MPosFilter_PRINTER 0 
        //      MPosFilter_KEYBOARD 1
        //      MPosFilter_VIRTUALKEYBOARD 2
        //      Later an error occurs, and if all the device list registered as custom try to initialize, 
        //      return again the result of calling ReInitCustomDeviceType method with corresponding filter.
        /// </summary>
        public async Task<int> deleteCustomDevice(int deviceType, string vid, string pid)
        {
            long ret_Long = 0;
            if (mPosConfig != null)
            {
                // Parsed exactly as in addCustomDevice, with the same four-character and hex
                // rules, so the same vid and pid strings yield the same four sbytes.
                sbyte vid1 = Convert.ToSByte(vid.Substring(0, 2), 16);
                sbyte vid2 = Convert.ToSByte(vid.Substring(2, 2), 16);
                sbyte pid1 = Convert.ToSByte(pid.Substring(0, 2), 16);
                sbyte pid2 = Convert.ToSByte(pid.Substring(2, 2), 16);
                ret_Long = mPosConfig.DeleteCustomDevice(deviceType, vid1, vid2, pid1, pid2);
            }
            return (int)ret_Long;
        }


        /// <summary>
        /// ReInitCustomDeviceType
        /// After calling the method of Device Lookup, the device that failed 
        /// to connect to Open will be stored internally. 
        /// If the device disconnects while using a device connected with USB, 
        /// the corresponding device may not be found in the Device List, so you should check the device and re-register it. 
        /// Normally, the internal list is updated by Open error when using MPOS API, 
        /// but forcibly try to initialize and re-register all the registered device list with the above method to be called after deletion.
        /// deviceType Filter 
        /// MPosFilter_DEVICE -1
        /// MPosFilter_PRINTER 0
        /// MPosFilter_KEYBOARD 1
        /// MPosFilter_VIRTUALKEYBOARD 2
        /// </summary>
        public async Task<int> reInitCustomDeviceType(int deviceType)
        {
            long ret_Long = 0;
            if (mPosConfig != null)
            {
                // Calls ResetCustomDeviceList, which this class exposes as reInitCustomDeviceType.
                ret_Long = mPosConfig.ResetCustomDeviceList(deviceType);
            }
            return (int)ret_Long;
        }


        /// <summary>
        /// GetSerialNumber
        /// Returns the serial number stored in the device.
        /// Applicable devices: SPP-R200III OR SPP-R210 OR SPP-R400 OR SPP-R310
        /// </summary>
        public async Task<string> getSerialNumber(int deviceId)
        {
            string ret_string = null;
            if (mPosConfig != null)
            {
                // Same handling as getBgateSerialNumber: an empty or null result gives null, and
                // otherwise the bytes are decoded with Encoding.Default.
                byte[] serNumberBytes = mPosConfig.GetDeivceSerialNumber(deviceId);
                if (serNumberBytes != null && serNumberBytes.Length > 0)
                {
                    ret_string = Encoding.Default.GetString(serNumberBytes);
                }
            }
            return ret_string;
        }

        /// <summary>
        /// getOccuredData
        /// Bluetooth automatically returns data generated by external factors not related to the send and receive functions.
        /// This may be returned automatically from some BT peripheral devices based on a particular state.
        /// In the case of the test bench application which uses this SDK, every time the application is awakened, 
        /// it automatically checks the occurrence data using the corresponding method and provides an optional search method by the user menu.
        //  MPosPrinter_PortError 0x0000001 
        //  MPosPrinter_PrinterError 0x00000002
        //  MPosPrinter_HeadError 0x00000004
        //  MPosPrinter_CutterError 0x00000008
        //  MPosPrinter_PaperOut 0x00000010
        //  MPosPrinter_ReceiverOut 0x00000020
        //  MPosPrinter_CheckPaper 0x00000040
        //  MPosPrinter_CheckCutter 0x00000080
        //  MPosPrinter_PowerOff 0x00000100
        //  MPosPrinter_CheckOpenCover 0x00000200
        //  MPosPrinter_EMPTY 0x00004000
        //  MPosPrinter_NEAREMPTY 0x00008000
        //  MPosPrinter_HEADERROR 0x00010000
        //  MPosPrinter_DATASEND 0x00400000
        /// </summary>
        public async Task<byte[]> getOccuredData()
        {

            if (mPosConfig != null)
            {
                // The cast throws InvalidCastException if the object behind mPosConfig does not
                // also implement Com.Bixolon.Mpos.MPosControllerDevices, and that exception is not
                // caught.
                byte[] dataArray = ((Com.Bixolon.Mpos.MPosControllerDevices)mPosConfig).GetOccuredData();
                // Empty results are folded into null, so callers only need one check.
                if (dataArray != null && dataArray.Length > 0)
                {
                    return dataArray;
                }
            }
            return null;

        }

    }
}
