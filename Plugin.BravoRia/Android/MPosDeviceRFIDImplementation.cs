/*
 * Wraps a Java RFID controller so callers can open and close it, change its interface and command
 * settings, send raw bytes and receive data through dataEvent. A successful openService sets
 * IsOpen and starts a background loop that polls the controller for occurred data once a second
 * and raises dataEvent for each non-empty read. closeService clears IsOpen and stops that loop.
 * Starting and stopping both go through enableDataEvent, which cancels and waits out any running
 * loop before starting a new one, so a repeated open replaces the loop instead of adding one.
 * Native result codes come back as long and are cast to int for callers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Views;
using Java.Security;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Implements both controller interfaces on one object; DeviceType is fixed at construction,
    /// and of the state properties only IsOpen is reassigned afterwards.
    /// </summary>
    class MPosDeviceRFIDImplementation : MPosControllerRFID, MPosControllerDevices
    {
        #region Variable
        #region Task
        /// <summary>
        /// Running poll loop started by enableDataEvent; null when no loop runs, and reset to null
        /// by CancelPrinterdataEventTask.
        /// </summary>
        private Task _dataEventTask = null;
        /// <summary>
        /// Cancels _dataEventTask; created and cleared together with it.
        /// </summary>
        private CancellationTokenSource _dataEventCts = null;
        #endregion

        #region Java Sdk
        /// <summary>
        /// Java controller created in the constructor; each method checks it for null and then
        /// returns a zero, false or null result instead of calling it.
        /// </summary>
        public Com.Bixolon.Mpos.MPosControllerRFID mPosrRFID;
        #endregion

        #region Parameters
        public int DeviceID { get; private set; }

        public MPosDeviceType DeviceType { get; private set; }

        public MPosInterfaceType InterfaceType { get; private set; }

        public bool IsOpen { get; private set; }

        public MPosCommandMode CommandMode { get; private set; }

        public string ConnectionString { get; private set; }

        public IMPosConnection MPosConnection { get; private set; }
        #endregion
        #endregion

        #region Event
        /// <summary>
        /// Raised from the poll loop on a thread-pool thread with each non-empty byte array read
        /// from the controller, so handlers run off the caller's thread.
        /// </summary>
        public event Action<byte[]> dataEvent;

        public event Action<uint> statusUpdateEvent;
        #endregion

        #region Constructor
        /// <summary>
        /// Starts closed, with DeviceID -1 and a disconnected interface; the Java controller is
        /// created here but not opened.
        /// </summary>
        public MPosDeviceRFIDImplementation(MPosDeviceType deviceType)
        {
            IsOpen = false;

            DeviceID = -1;

            DeviceType = deviceType;

            InterfaceType = MPosInterfaceType.Disconnect;

            ConnectionString = "";

            MPosConnection = null;

            mPosrRFID = new Com.Bixolon.Mpos.MPosControllerRFID();
        }
        #endregion

        #region Open - Close
        /// <summary>
        /// Opens the controller for deviceId with timeout cast to int and the application context.
        /// An exception becomes MPOS_FAIL_CONNECT, and only MPOS_SUCCESS marks the object open and
        /// starts polling. There are no awaits, so it completes synchronously despite returning a
        /// Task.
        /// </summary>
        public async Task<int> openService(int deviceId, uint timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation openService : START");
            long ret = 0;
            if (mPosrRFID != null)
            {
                try
                {
                    ret = mPosrRFID.OpenService(deviceId, (int)timeout, Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MPosDeviceRFIDImplementation requestPairing : ex = " + ex);
                    ret = MPosResult.MPOS_FAIL_CONNECT;
                }

                MPosDebug.WriteLine("MPosDeviceRFIDImplementation openService : END");
                if (ret == MPosResult.MPOS_SUCCESS)
                {
                    IsOpen = true;
                    enableDataEvent(true);
                }
            }
            else
            {
                MPosDebug.WriteLine("mPosrRFID == null");
            }
            return (int)ret;
        }
        /// <summary>
        /// Same flow as the overload above, but opens with the application context only; timeout is
        /// not passed to the controller.
        /// </summary>
        public async Task<int> openService(uint timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation openService : START");
            long ret = 0;
            if (mPosrRFID != null)
            {
                try
                {
                    ret = mPosrRFID.OpenService(Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MPosDeviceRFIDImplementation requestPairing : ex = " + ex);
                    ret = MPosResult.MPOS_FAIL_CONNECT;
                }

                MPosDebug.WriteLine("MPosDeviceRFIDImplementation openService : END");
                if (ret == MPosResult.MPOS_SUCCESS)
                {
                    IsOpen = true;
                    enableDataEvent(true);
                }
            }
            else
            {
                MPosDebug.WriteLine("mPosrRFID == null");
            }
            return (int)ret;
        }
        /// <summary>
        /// Closes the controller first, then clears IsOpen and stops the poll loop; stopping blocks
        /// until the loop sees cancellation, which can take about one poll interval. If
        /// CloseService throws, IsOpen and the loop are left as they were and 0 is returned.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation closeService : START");
            long ret = 0;
            try
            {
                if (mPosrRFID != null)
                {
                    ret = mPosrRFID.CloseService((int)closeTimeout);
                    IsOpen = false;
                    enableDataEvent(false);
                }
                else
                {
                    MPosDebug.WriteLine("mPosrRFID == null");
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceRFIDImplementation CloseService : ex = " + ex.Message);
            }
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation CloseService : END");
            return (int)ret;
        }
        #endregion

        #region Event
        /// <summary>
        /// Always stops any existing loop first, so true restarts polling with a fresh token and
        /// false only stops it. It contains no awaits, so it runs to completion on the caller's
        /// thread.
        /// </summary>
        private async void enableDataEvent(bool enable)
        {
            try
            {
                CancelPrinterdataEventTask();
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceRFIDImplementation enableDataEvent : ex = " + ex.Message);
            }

            if (enable)
            {
                MPosDebug.WriteLine("MPosDeviceRFIDImplementation enableDataEvent : START");
                _dataEventCts = new CancellationTokenSource();
                _dataEventTask = Task.Run(() => PrinterdataEventTask(_dataEventCts.Token));
            }
        }

        /// <summary>
        /// Requests cancellation, then blocks on Wait until the loop exits; because the loop checks
        /// the token only after its delay and read, this can block for roughly a second. Exceptions
        /// are logged, and the finally clears both fields so the next start begins from null.
        /// </summary>
        private void CancelPrinterdataEventTask()
        {
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation CancelPrinterdataEventTask : START");
            try
            {
                if (_dataEventCts != null)
                {
                    _dataEventCts.Cancel();
                }

                if (_dataEventTask != null)
                {
                    _dataEventTask.Wait();
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceRFIDImplementation CancelPrinterdataEventTask : ex = " + ex.Message);
            }
            finally
            {
                _dataEventCts = null;
                _dataEventTask = null;
            }
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation CancelPrinterdataEventTask : END");
        }

        /// <summary>
        /// Each pass waits 1000 ms, reads once, raises dataEvent if data arrived, and only then
        /// checks the token. Example: cancel 300 ms into a delay; the loop sleeps the remaining 700
        /// ms, reads, may still raise dataEvent, then breaks. Any exception, including one from a
        /// dataEvent handler, ends polling until the next open.
        /// </summary>
        private async Task PrinterdataEventTask(CancellationToken token)
        {
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation dataEvent : START");
            try
            {
                while (true)
                {
                    await Task.Delay(1000);
                    var data = await getOccuredData();
                    if (data != null)
                    {
                        dataEvent?.Invoke(data);
                    }

                    if (token.IsCancellationRequested)
                    {
                        MPosDebug.WriteLine("MPosDeviceRFIDImplementation  dataEvent : token.IsCancellationRequested");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceRFIDImplementation dataEvent : ex = " + ex.Message);
            }
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation dataEvent : END");
        }
        #endregion

        #region Check Device State
        /// <summary>
        /// Asks the Java controller directly rather than returning the IsOpen property, which
        /// changes only in openService and closeService, so the two can differ.
        /// </summary>
        public bool isOpen()
        {
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation isOpen : START");
            bool ret = false;
            if (mPosrRFID != null)
            {
                ret = mPosrRFID.IsOpen;
            }
            else
            {
                MPosDebug.WriteLine("mPosrRFID == null");
            }
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation isOpen : END");
            return ret;
        }
        #endregion

        #region Setting
        /// <summary>
        /// Passes commandMode straight through; the CommandMode property is not updated.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation selectCommandMode : START");
            MPosDebug.WriteLine("commandMode : " + commandMode.ToString());
            long ret = 0;
            if (mPosrRFID != null)
            {
                ret = mPosrRFID.SelectCommandMode(commandMode);
            }
            else
            {
                MPosDebug.WriteLine("mPosrRFID == null");
            }
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation selectCommandMode : END");
            return (int)ret;
        }

        /// <summary>
        /// Passes interfaceType and address through unchanged; InterfaceType and ConnectionString
        /// keep their constructor values.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation selectInterface : START");
            MPosDebug.WriteLine("interfaceType : " + interfaceType.ToString() + " , address : " + address);
            long ret = 0;
            if (mPosrRFID != null)
            {
                ret = mPosrRFID.SelectInterface(interfaceType, address);
            }
            else
            {
                MPosDebug.WriteLine("mPosrRFID == null");
            }
            MPosDebug.WriteLine("MPosDeviceRFIDImplementation selectInterface : END");
            return (int)ret;
        }

        /// <summary>
        /// With a null controller this returns 0 without logging, unlike the setters above.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            long ret = 0;
            if (mPosrRFID != null)
            {
                ret = mPosrRFID.SetTransaction(transactionMode);
            }
            return (int)ret;
        }

        /// <summary>
        /// Sends data unchanged to the controller; a null controller returns 0 without sending
        /// anything.
        /// </summary>
        public async Task<int> directIO(byte[] data)
        {
            long ret = 0;
            if (mPosrRFID != null)
            {
                ret = mPosrRFID.DirectIO(data);
            }
            return (int)ret;
        }

        /// <summary>
        /// Turns both null and zero-length reads into null, which lets the poll loop skip empty
        /// polls with a single null check. It is public, so callers can also read outside the loop.
        /// </summary>
        public async Task<byte[]> getOccuredData()
        {
            if (mPosrRFID != null)
            {
                byte[] ret = mPosrRFID.GetOccuredData();
                if (ret != null && ret.Length > 0)
                {
                    return ret;
                }
            }
            return null;
        }
        #endregion
    }
}
