/*
 * Wraps a Java scale controller behind the shared controller interfaces: callers open it, set
 * interface and command mode, send raw bytes, and receive scale data through dataEvent. Opening
 * with MPOS_SUCCESS sets IsOpen and launches a once-per-second polling loop that passes each
 * non-empty read to dataEvent subscribers; closing stops that loop before shutting the controller
 * down. The loop task and its cancellation source are shared state touched only by enableDataEvent
 * and CancelPrinterdataEventTask, and every restart cancels and waits for the previous loop first.
 * Controller results come back as long and are returned cast to int.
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
    /// One object serves both controller interfaces; apart from IsOpen, its state properties keep
    /// the values set in the constructor.
    /// </summary>
    class MPosDeviceScaleImplementation : MPosControllerScale, MPosControllerDevices
    {
        #region Variable
        #region Task
        /// <summary>
        /// Current polling task, or null when polling is stopped; only enableDataEvent sets it and
        /// CancelPrinterdataEventTask clears it.
        /// </summary>
        private Task _dataEventTask = null;
        /// <summary>
        /// Token source for _dataEventTask, created and nulled in step with it.
        /// </summary>
        private CancellationTokenSource _dataEventCts = null;
        #endregion

        #region Java Sdk
        /// <summary>
        /// Java scale controller built in the constructor; every method null-checks it and returns
        /// zero, false or null without calling it when it is missing.
        /// </summary>
        public Com.Bixolon.Mpos.MPosControllerScale mPosScale;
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
        /// Fired on a thread-pool thread by the polling loop, once for each non-empty read, never
        /// with null or an empty array.
        /// </summary>
        public event Action<byte[]> dataEvent;

        public event Action<uint> statusUpdateEvent;
        #endregion

        #region Constructor
        /// <summary>
        /// Leaves the device closed and disconnected with DeviceID -1; the controller exists but is
        /// not opened until openService.
        /// </summary>
        public MPosDeviceScaleImplementation(MPosDeviceType deviceType)
        {
            IsOpen = false;

            DeviceID = -1;

            DeviceType = deviceType;

            InterfaceType = MPosInterfaceType.Disconnect;

            ConnectionString = "";

            MPosConnection = null;

            mPosScale = new Com.Bixolon.Mpos.MPosControllerScale();
        }
        #endregion

        #region Open - Close
        /// <summary>
        /// Opens by deviceId, passing timeout as int and the application context. A thrown
        /// exception is mapped to MPOS_FAIL_CONNECT, and polling starts only when the result equals
        /// MPOS_SUCCESS. With no awaits inside, the returned Task is already complete.
        /// </summary>
        public async Task<int> openService(int deviceId, uint timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceScaleImplementation openService : START");
            long ret = 0;
            if (mPosScale != null)
            {
                try
                {
                    ret = mPosScale.OpenService(deviceId, (int)timeout, Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
                    ret = MPosResult.MPOS_FAIL_CONNECT;
                }

                MPosDebug.WriteLine("MPosDeviceScaleImplementation openService : END");
                if (ret == MPosResult.MPOS_SUCCESS)
                {
                    IsOpen = true;
                    enableDataEvent(true);
                }
            }
            else
            {
                MPosDebug.WriteLine("mPosScale == null");
            }
            return (int)ret;
        }
        /// <summary>
        /// Mirrors the overload above but opens with only the application context, so timeout has
        /// no effect here.
        /// </summary>
        public async Task<int> openService(uint timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceScaleImplementation openService : START");
            long ret = 0;
            if (mPosScale != null)
            {
                try
                {
                    ret = mPosScale.OpenService(Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
                    ret = MPosResult.MPOS_FAIL_CONNECT;
                }

                MPosDebug.WriteLine("MPosDeviceScaleImplementation openService : END");
                if (ret == MPosResult.MPOS_SUCCESS)
                {
                    IsOpen = true;
                    enableDataEvent(true);
                }
            }
            else
            {
                MPosDebug.WriteLine("mPosScale == null");
            }
            return (int)ret;
        }
        /// <summary>
        /// Stops polling before closing, so no read runs against a controller being closed; that
        /// stop blocks for up to about one poll interval. If CloseService throws, IsOpen stays true
        /// and 0 is returned.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("MPosDeviceScaleImplementation closeService : START");
            long ret = 0;
            try
            {
                if (mPosScale != null)
                {
                    enableDataEvent(false);
                    ret = mPosScale.CloseService((int)closeTimeout);
                    IsOpen = false;
                }
                else
                {
                    MPosDebug.WriteLine("mPosScale == null");
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceScaleImplementation CloseService : ex = " + ex.Message);
            }
            MPosDebug.WriteLine("MPosDeviceScaleImplementation CloseService : END");
            return (int)ret;
        }
        #endregion

        #region Event
        /// <summary>
        /// Cancels and awaits the old loop on every call, then starts a new one only when enable is
        /// true; calling it with true twice therefore still leaves one loop.
        /// </summary>
        private async void enableDataEvent(bool enable)
        {
            try
            {
                CancelPrinterdataEventTask();
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceScaleImplementation enableDataEvent : ex = " + ex.Message);
            }

            if (enable)
            {
                MPosDebug.WriteLine("MPosDeviceScaleImplementation enableDataEvent : START");
                _dataEventCts = new CancellationTokenSource();
                _dataEventTask = Task.Run(() => PrinterdataEventTask(_dataEventCts.Token));
            }
        }

        /// <summary>
        /// Cancel must come before Wait, since the loop exits only after seeing the token; the
        /// finally block nulls both fields even when Wait throws, keeping them in step.
        /// </summary>
        private void CancelPrinterdataEventTask()
        {
            MPosDebug.WriteLine("MPosDeviceScaleImplementation CancelPrinterdataEventTask : START");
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
                MPosDebug.WriteLine("MPosDeviceScaleImplementation CancelPrinterdataEventTask : ex = " + ex.Message);
            }
            finally
            {
                _dataEventCts = null;
                _dataEventTask = null;
            }
            MPosDebug.WriteLine("MPosDeviceScaleImplementation CancelPrinterdataEventTask : END");
        }

        /// <summary>
        /// The cancellation check follows the delay and read, so after cancel the loop still
        /// finishes its current 1000 ms wait and one read. Example: cancel at 100 ms, exit after
        /// about 900 ms more plus the read. An exception from the read or a handler stops polling
        /// until the device is reopened.
        /// </summary>
        private async Task PrinterdataEventTask(CancellationToken token)
        {
            MPosDebug.WriteLine("MPosDeviceScaleImplementation dataEvent : START");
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
                        MPosDebug.WriteLine("MPosDeviceScaleImplementation dataEvent : token.IsCancellationRequested");
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceScaleImplementation dataEvent : ex = " + ex.Message);
            }
            MPosDebug.WriteLine("MPosDeviceScaleImplementation dataEvent : END");
        }
        #endregion

        #region Check Device State
        /// <summary>
        /// Reports the controller's own open state, not the IsOpen property, so it can disagree
        /// with the property.
        /// </summary>
        public bool isOpen()
        {
            MPosDebug.WriteLine("MPosDeviceScaleImplementation isOpen : START");
            bool ret = false;
            if (mPosScale != null)
            {
                ret = mPosScale.IsOpen;
            }
            else
            {
                MPosDebug.WriteLine("mPosScale == null");
            }
            MPosDebug.WriteLine("MPosDeviceScaleImplementation isOpen : END");
            return ret;
        }
        #endregion

        #region Setting
        /// <summary>
        /// Forwards commandMode unchanged and leaves the CommandMode property as it is.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("MPosDeviceScaleImplementation selectCommandMode : START");
            MPosDebug.WriteLine("commandMode : " + commandMode.ToString());
            long ret = 0;
            if (mPosScale != null)
            {
                ret = mPosScale.SelectCommandMode(commandMode);
            }
            else
            {
                MPosDebug.WriteLine("mPosScale == null");
            }
            MPosDebug.WriteLine("MPosDeviceScaleImplementation selectCommandMode : END");
            return (int)ret;
        }

        /// <summary>
        /// Forwards both arguments unchanged; address is written to the debug log as given.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("MPosDeviceScaleImplementation selectInterface : START");
            MPosDebug.WriteLine("interfaceType : " + interfaceType.ToString() + " , address : " + address);
            long ret = 0;
            if (mPosScale != null)
            {
                ret = mPosScale.SelectInterface(interfaceType, address);
            }
            else
            {
                MPosDebug.WriteLine("mPosScale == null");
            }
            MPosDebug.WriteLine("MPosDeviceScaleImplementation selectInterface : END");
            return (int)ret;
        }

        /// <summary>
        /// Forwards transactionMode; a null controller gives 0 with no log line.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            long ret = 0;
            if (mPosScale != null)
            {
                ret = mPosScale.SetTransaction(transactionMode);
            }
            return (int)ret;
        }

        /// <summary>
        /// Sends the bytes as given and returns the controller's result, or 0 if there is no
        /// controller.
        /// </summary>
        public async Task<int> directIO(byte[] data)
        {
            long ret = 0;
            if (mPosScale != null)
            {
                ret = mPosScale.DirectIO(data);
            }
            return (int)ret;
        }

        /// <summary>
        /// Null and empty reads both become null, the single case the polling loop skips. It is
        /// private here, so only the loop reads data.
        /// </summary>
        private async Task<byte[]> getOccuredData()
        {
            if (mPosScale != null)
            {
                byte[] ret = mPosScale.GetOccuredData();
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
