using System;
using System.Linq;
using System.Threading;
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
    internal class MPosDeviceBCDImplementation : Abstractions.MPosControllerBCD, Abstractions.MPosControllerDevices
    {

        /// <summary>
        /// This field is created in the constructor and never reassigned in this class. The null
        /// checks below only matter if an outside caller clears it.
        /// </summary>
        public Com.Bixolon.Mpos.MPosControllerBCD mPosBCD;

        /// <summary>
        /// Text encoding
        /// </summary>
        public int TextEncoding
        {
            get;
            private set;
        }


        /// <summary>
        /// i.s.c.s codepage and character set.
        /// </summary>
        public MPosICS ICS
        {
            get;
            set;
        }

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

        /// <summary>
        /// The polling task raises this event on a thread-pool thread, not the caller's thread, so
        /// handlers that touch UI must marshal back themselves.
        /// </summary>
        public event Action<byte[]> dataEvent;
        public event Action<uint> statusUpdateEvent;


        /// <summary>
        /// The task and its token source are set together in enableDataEvent and cleared together
        /// in CancelPrinterdataEventTask. Each new start first stops and waits for the previous
        /// task.
        /// </summary>
        Task _dataEventTask = null;
        CancellationTokenSource _dataEventCts = null;


        /// <summary>
        /// The SDK controller is built eagerly here, so mPosBCD is non-null from construction on.
        /// </summary>
        public MPosDeviceBCDImplementation(MPosDeviceType deviceType)
        {
            IsOpen = false;
            DeviceID = -1;
            DeviceType = deviceType;
            InterfaceType = MPosInterfaceType.None;
            ConnectionString = "";
            MPosConnection = null;
            mPosBCD = new Com.Bixolon.Mpos.MPosControllerBCD();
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

            // This method is marked async but awaits nothing. The SDK call runs on the caller's
            // thread, and the returned task is already complete.
            MPosDebug.WriteLine("MPosDeviceBCDImplementation openService : START");
            long ret_Long = 0;

            if (mPosBCD != null)
            {

                try
                {
                    // timeout is cast from uint to int. In an unchecked context 4294967295 becomes
                    // -1, the only way to reach the negative "block forever" case, since a uint
                    // cannot be negative.
                    ret_Long = mPosBCD.OpenService(deviceId, (int)timeout, Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
                    // Any exception from the SDK is returned as MPOS_FAIL_CONNECT (1006), not
                    // thrown.
                    ret_Long = Abstractions.MPosResult.MPOS_FAIL_CONNECT;
                }

                MPosDebug.WriteLine("BCDImplementation openService : END");
                // Polling starts only after a successful open. A failed open starts no task.
                if (ret_Long == Abstractions.MPosResult.MPOS_SUCCESS)
                {
                    //open ok
                    //receiving port
                    enableDataEvent(true);
                }
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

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

            MPosDebug.WriteLine("BCDImplementation openService : START");
            long ret_Long = 0;

            if (mPosBCD != null)
            {

                try
                {
                    // This overload passes only the process-wide Application.Context, with no
                    // device id.
                    ret_Long = mPosBCD.OpenService(Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
                    ret_Long = Abstractions.MPosResult.MPOS_FAIL_CONNECT;
                }

                MPosDebug.WriteLine("BCDImplementation openService : END");
                if (ret_Long == Abstractions.MPosResult.MPOS_SUCCESS)
                {
                    //open ok
                    //receiving port
                    enableDataEvent(true);
                }
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

            return (int)ret_Long;

        }



        /// <summary>
        /// This is async void with no await, so it runs to the end before returning. The old loop
        /// is stopped and waited on before a new one is created.
        /// </summary>
        async void enableDataEvent(bool enable)
        {

            try
            {
                // The previous loop is always stopped first, so reopening never leaves two loops
                // raising dataEvent. With enable false, stopping is all this method does.
                CancelPrinterdataEventTask();
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("BCDImplementation enableDataEvent : ex = " + ex.Message);
            }

            if (enable == true)
            {

                MPosDebug.WriteLine("BCDImplementation enableDataEvent : START");
#pragma warning disable 4014
                _dataEventCts = new CancellationTokenSource();
                _dataEventTask = Task.Run(() => PrinterdataEventTask(_dataEventCts.Token));
#pragma warning restore 4014
            }

        }

        /// <summary>
        /// Cancel CancelPrinterdataEventTask
        /// </summary>
        private void CancelPrinterdataEventTask()
        {
            MPosDebug.WriteLine("BCDImplementation CancelPrinterdataEventTask : START");

            try
            {
                if (_dataEventCts != null)
                {
#pragma warning disable 4014
                    // Cancel only sets the flag. The loop sees it after its current delay and
                    // read.
                    _dataEventCts.Cancel();
#pragma warning restore 4014
                }

                if (_dataEventTask != null)
                {
                    // This blocks the caller until the loop exits, which can take up to one 1000
                    // ms delay plus one GetOccuredData call. A faulted task rethrows here as
                    // AggregateException, which the catch logs.
                    _dataEventTask.Wait();
                }

            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("BCDImplementation CancelPrinterdataEventTask : ex = " + ex.Message);
            }
            finally
            {
                // Both fields are cleared even when the stop failed, so the next enable does not
                // find a leftover task.
                _dataEventCts = null;
                _dataEventTask = null;
            }

            MPosDebug.WriteLine("BCDImplementation CancelPrinterdataEventTask : END");

        }

        /// <summary>
        /// Printer dataEvent
        /// Bluetooth automatically returns data generated by external factors not related to the send and receive functions.
        /// This may be returned automatically from some BT peripheral devices based on a particular state.
        /// In the case of the test bench application which uses this SDK, every time the application is awakened, 
        /// it automatically checks the occurrence data using the corresponding method and provides an optional search method by the user menu.
        /// </summary>   
        private async Task PrinterdataEventTask(CancellationToken token)
        {

            MPosDebug.WriteLine("BCDImplementation dataEvent : START");

            try
            {

                // Each pass waits, reads, raises the event, then checks for cancellation. One more
                // read and one more event can therefore follow a Cancel.
                while (true)
                {
                    //1초 마다 schedule 체크
                    await Task.Delay(1000);

#pragma warning disable 4014
                    byte[] dataArray = await getOccuredData();
#pragma warning restore 4014
                    // getOccuredData turns an empty array into null, so handlers never see
                    // zero-length data.
                    if (dataArray != null)
                    {
                        dataEvent?.Invoke(dataArray);
                    }

                    if (token.IsCancellationRequested == true)
                    {
                        MPosDebug.WriteLine("BCDImplementation  dataEvent : token.IsCancellationRequested");
                        break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception ends polling for good, until the next successful openService
                // starts it again.
                MPosDebug.WriteLine("BCDImplementation dataEvent : ex = " + ex.Message);
            }

            MPosDebug.WriteLine("BCDImplementation dataEvent : END");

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

            MPosDebug.WriteLine("BCDImplementation closeService : START");
            long ret_Long = 0;

            try
            {

                if (mPosBCD != null)
                {
                    // Polling is stopped before CloseService so the loop does not read from a
                    // connection being closed. This call blocks while the loop winds down.
                    enableDataEvent(false);
                    ret_Long = mPosBCD.CloseService((int)closeTimeout);
                }
                else
                {
                    MPosDebug.WriteLine("mPosBCD == null");
                }

            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("BCDImplementation CloseService : ex = " + ex.Message);
                // An exception from CloseService is returned as MPOS_FAIL_CLOSE (1015).
                ret_Long = Abstractions.MPosResult.MPOS_FAIL_CLOSE;
            }

            MPosDebug.WriteLine("BCDImplementation CloseService : END");

            return (int)ret_Long;

        }



        /// <summary>
        ///Connection state before use IsOpen (receiving port)
        /// </summary>
        public bool isOpen()
        {
            MPosDebug.WriteLine("BCDImplementation isOpen : START");
            bool ret_Bool = false;

            if (mPosBCD != null)
            {
                // This asks the SDK object directly. The IsOpen property of this class is a
                // separate value.
                ret_Bool = mPosBCD.IsOpen;
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

            MPosDebug.WriteLine("BCDImplementation isOpen : END");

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

            MPosDebug.WriteLine("BCDImplementation selectCommandMode : START");
            MPosDebug.WriteLine("commandMode : " + commandMode.ToString());

            long ret_Long = 0;

            if (mPosBCD != null)
            {
                // The SDK call is not wrapped in try, unlike openService, so an SDK exception
                // reaches the caller.
                ret_Long = mPosBCD.SelectCommandMode(commandMode);
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

            MPosDebug.WriteLine("BCDImplementation selectCommandMode : END");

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

            MPosDebug.WriteLine("BCDImplementation selectInterface : START");
            MPosDebug.WriteLine("interfaceType : " + interfaceType.ToString() + " , address : " + address);

            long ret_Long = 0;

            if (mPosBCD != null)
            {
                // The SDK call is not wrapped in try, so an SDK exception reaches the caller as
                // thrown.
                ret_Long = mPosBCD.SelectInterface(interfaceType, address);
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

            MPosDebug.WriteLine("BCDImplementation selectInterface : END");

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
            long ret_Long = 0;

            if (mPosBCD != null)
            {
                // The method runs synchronously despite async. An SDK exception is stored in the
                // returned task and surfaces only when the task is awaited.
                ret_Long = mPosBCD.SetTransaction(transactionMode);
            }

            return (int)ret_Long;

        }

        public async Task<int> directIO(byte[] data)
        {
            long ret_Long = 0;

            if (mPosBCD != null)
            {
                // The bytes go to the SDK unchanged. An exception comes back through the task, as
                // in setTransaction.
                ret_Long = mPosBCD.DirectIO(data);
            }

            return (int)ret_Long;

        }


        /// <summary>
        /// DisplayString
        /// Display text on top of 5x8 size LCD Screen.
        /// </summary>
        public async Task<int> displayString(string data, int codePage, int internationalChracterSet, int line)
        {

            MPosDebug.WriteLine("BCDImplementation displayString : START");

            long ret_Long = 0;

            if (mPosBCD != null)
            {
                // codePage and internationalChracterSet are passed straight through. The ICS
                // property is not applied here.
                ret_Long = mPosBCD.DisplayString(data, codePage, internationalChracterSet, line);
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

            MPosDebug.WriteLine("BCDImplementation displayString : END");

            return (int)ret_Long;

        }


        /// <summary>
        /// ClearScreen
        /// Clear everything from the LCD Screen.
        /// </summary>
        public async Task<int> clearScreen()
        {

            MPosDebug.WriteLine("BCDImplementation clearScreen : START");

            long ret_Long = 0;

            if (mPosBCD != null)
            {
                ret_Long = mPosBCD.ClearScreen();
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

            MPosDebug.WriteLine("BCDImplementation clearScreen : END");

            return (int)ret_Long;

        }

        /// <summary>
        /// Store image bitmap data to img2 module.
        /// </summary>
        public async Task<int> storeImage(object bitmap, int width, int imageNumber)
        {
            MPosDebug.WriteLine("BCDImplementation storeimage : START");

            long ret_Long = 0;

            if (mPosBCD != null)
            {
                // The cast throws InvalidCastException for anything that is not an Android Bitmap,
                // and the error surfaces through the task. A null passes the cast unchanged.
                ret_Long = mPosBCD.StoreImage((Bitmap)bitmap, width, imageNumber);
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

            MPosDebug.WriteLine("BCDImplementation storeimage : END");
            return (int)ret_Long;
        }


        /// <summary>
        /// Store image file data to img2 module.
        /// </summary>
        public async Task<int> storeImageFile(string filepath, int width, int imageNumber)
        {
            MPosDebug.WriteLine("BCDImplementation storeimageFile : START");

            long ret_Long = 0;

            if (mPosBCD != null)
            {
                ret_Long = mPosBCD.StoreImageFile(filepath, width, imageNumber);
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

            MPosDebug.WriteLine("BCDImplementation storeimageFile : END");
            return (int)ret_Long;
        }

        /// <summary>
        /// DisplayImage
        /// Display img2 to BCD.
        /// Display the image stored in the BCD module memory.
        /// </summary>
        public async Task<int> displayImage(int imageNumber, int xPos, int yPos)
        {

            MPosDebug.WriteLine("BCDImplementation displayImage : START");

            long ret_Long = 0;

            if (mPosBCD != null)
            {
                ret_Long = mPosBCD.DisplayImage(imageNumber, xPos, yPos);
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

            MPosDebug.WriteLine("BCDImplementation displayImage : END");

            return (int)ret_Long;

        }

        /// <summary>
        /// ClearImage
        /// Erase the img2 image stored in the BCD module.
        /// </summary>
        public async Task<int> clearImage(int imageNumber)
        {

            MPosDebug.WriteLine("BCDImplementation clearImage : START");

            long ret_Long = 0;

            if (mPosBCD != null)
            {
                ret_Long = mPosBCD.ClearImage(false, imageNumber);
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

            MPosDebug.WriteLine("BCDImplementation clearImage : END");

            return (int)ret_Long;

        }

        /// <summary>
        /// ShowCursor
        /// Set the type for the BCD module to  display. 
        /// This command sets the BCD module to display a cursor.
        /// </summary>
        public async Task<int> showCursor(int cursor)
        {

            MPosDebug.WriteLine("BCDImplementation cursor : START");

            long ret_Long = 0;

            if (mPosBCD != null)
            {
                ret_Long = mPosBCD.ShowCursor(cursor);
            }
            else
            {
                MPosDebug.WriteLine("mPosBCD == null");
            }

            MPosDebug.WriteLine("BCDImplementation cursor : END");

            return (int)ret_Long;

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

            if (mPosBCD != null)
            {
                byte[] dataArray = ((Com.Bixolon.Mpos.MPosControllerDevices)mPosBCD).GetOccuredData();
                // An empty array and null both come back as null, so callers test only one case.
                if (dataArray != null && dataArray.Length > 0)
                {
                    return dataArray;
                }
            }
            return null;

        }

    }
}
