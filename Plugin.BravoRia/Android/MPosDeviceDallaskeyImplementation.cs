/*
 * Wraps the Android SDK's Dallas key controller behind the plugin's device interface. The code
 * opens the SDK service, and on success it starts a background loop that polls the controller once
 * a second and raises dataEvent with each non-empty byte block it reads. closeService stops that
 * loop before returning. The other methods forward straight to the SDK object and return its
 * status code cast to int. The SDK object, the IsOpen flag and the polling task with its
 * cancellation source are shared state touched by both the open/close paths and the loop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Plugin.BravoRia.Abstractions;
using Com.Bixolon.Mpos;

namespace Plugin.BravoRia
{
    internal class MPosDeviceDallaskeyImplementation : Plugin.BravoRia.Abstractions.MPosControllerDallasKey, Plugin.BravoRia.Abstractions.MPosControllerDevices
    {

        /// <summary>
        /// Set to -1 in the constructor and not changed by any method in this class.
        /// </summary>
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public MPosInterfaceType InterfaceType { get; private set; }
        /// <summary>
        /// Local flag set by a successful openService and cleared by closeService; isOpen() asks
        /// the SDK object instead, so the two can differ.
        /// </summary>
        public bool IsOpen { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        public String ConnectionString { get; private set; }
        public IMPosConnection MPosConnection { get; private set; }

        /// <summary>
        /// Raised from a thread-pool thread by the polling loop, never with null or an empty array.
        /// </summary>
        public event Action<Byte[]> dataEvent;
        public event Action<UInt32> statusUpdateEvent;

        /// <summary>
        /// Together with _dataEventCts, describes the one polling loop that may be running; both
        /// are null when no loop is active.
        /// </summary>
        private Task _dataEventTask;
        private CancellationTokenSource _dataEventCts;

        /// <summary>
        /// Created in the constructor; every method checks it for null and then does nothing beyond
        /// logging or returning 0.
        /// </summary>
        public Com.Bixolon.Mpos.MPosControllerDallasKey mPosDallaskey;

        public MPosDeviceDallaskeyImplementation(MPosDeviceType deviceType)
        {
            IsOpen = false;
            DeviceID = -1;
            DeviceType = deviceType;
            InterfaceType = MPosInterfaceType.USB;
            ConnectionString = "";
            MPosConnection = null;

            mPosDallaskey = new Com.Bixolon.Mpos.MPosControllerDallasKey();
        }

        /// <summary>
        /// Opens the device with the given id and timeout; returns the SDK status as int, or
        /// MPOS_FAIL_CONNECT if the SDK call throws.
        /// </summary>
        public async Task<int> openService(int deviceId, UInt32 timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation openService : START");
            long result = 0;

            if (mPosDallaskey != null)
            {
                try
                {
                    result = mPosDallaskey.OpenService(deviceId, (int)timeout, global::Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
                    result = Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_CONNECT;
                }
                MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation openService : END");
                // Polling starts only when the SDK reports success, so a failed open leaves IsOpen
                // false and no loop running.
                if (result == (long)JavaPosClassCode.SUCCESS)
                {
                    IsOpen = true;
                    enableDataEvent(true);
                }
            }
            else
            {
                MPosDebug.WriteLine("mPosDallaskey == null");
            }

            return (int)result;
        }

        /// <summary>
        /// Same flow as the overload above, but the SDK call receives only the application context.
        /// </summary>
        public async Task<int> openService(UInt32 timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation openService : START");
            long result = 0;

            if (mPosDallaskey != null)
            {
                try
                {
                    result = mPosDallaskey.OpenService(global::Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
                    result = Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_CONNECT;
                }
                MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation openService : END");
                if (result == (long)JavaPosClassCode.SUCCESS)
                {
                    IsOpen = true;
                    enableDataEvent(true);
                }
            }
            else
            {
                MPosDebug.WriteLine("mPosDallaskey == null");
            }

            return (int)result;
        }

        /// <summary>
        /// Stops any running loop first and then, if enable is true, starts a fresh one, so
        /// repeated opens never leave two loops polling.
        /// </summary>
        async private void enableDataEvent(bool enable)
        {
            try { CancelPrinterdataEventTask(); }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation enableDataEvent : ex = " + ex.Message);
            }

            if (enable)
            {
                MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation enableDataEvent : START");
                _dataEventCts = new CancellationTokenSource();
                // Task.Run with an async lambda unwraps the inner task, so _dataEventTask
                // completes only when the whole loop has ended, not when it first awaits.
                _dataEventTask = Task.Run(() =>
                {
                    return PrinterdataEventTask(_dataEventCts.Token);
                });
            }
        }

        /// <summary>
        /// Blocks the calling thread until the loop has exited. Any exception is logged, and the
        /// finally block still nulls both fields.
        /// </summary>
        private void CancelPrinterdataEventTask()
        {
            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation CancelPrinterdataEventTask : START");
            try
            {
                if (_dataEventCts != null) { _dataEventCts.Cancel(); }
                if (_dataEventTask != null) { _dataEventTask.Wait(); }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation CancelPrinterdataEventTask : ex = " + ex.Message);
            }
            finally
            {
                _dataEventCts = null;
                _dataEventTask = null;
            }
            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation CancelPrinterdataEventTask : END");
        }

        /// <summary>
        /// Polls until cancellation is requested. The token is checked only after each delay and
        /// poll, so a loop always runs at least one poll.
        /// </summary>
        async Task PrinterdataEventTask(CancellationToken token)
        {
            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation dataEvent : START");

            try
            {
                do
                {
                    // The delay ignores the token. If cancel arrives 0.3 s into a delay, the loop
                    // waits about 0.7 s more, polls once more (possibly raising dataEvent), and
                    // only then exits; CancelPrinterdataEventTask blocks that long.
                    await Task.Delay(1000);
                    var getOccuredDataResult = await getOccuredData();
                    if (getOccuredDataResult != null)
                    {
                        dataEvent?.Invoke(getOccuredDataResult);
                    }
                } while (!token.IsCancellationRequested);
                MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation printer dataEvent : token.IsCancellationRequested");
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation dataEvent : ex = " + ex.Message);
            }

            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation dataEvent : END");
        }

        /// <summary>
        /// Returns the SDK close status, or 0 if the SDK is null or CloseService throws.
        /// </summary>
        public async Task<int> closeService(UInt32 closeTimeout = 0)
        {
            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation closeService : START");
            long result = 0;

            try
            {
                if (mPosDallaskey != null)
                {
                    result = mPosDallaskey.CloseService((int)closeTimeout);
                    IsOpen = false;
                    // The poll loop is stopped only after the SDK close returns; if CloseService
                    // throws, IsOpen stays as it was and the loop keeps running.
                    enableDataEvent(false);
                }
                else
                {
                    MPosDebug.WriteLine("mPosDallaskey == null");
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation CloseService : ex = " + ex.Message);
            }

            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation CloseService : END");

            return (int)result;
        }

        /// <summary>
        /// Reports the SDK object's own open state rather than the IsOpen property.
        /// </summary>
        public bool isOpen()
        {
            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation isOpen : START");
            bool result = false;

            if (mPosDallaskey != null)
            {
                result = mPosDallaskey.IsOpen;
            }
            else
            {
                MPosDebug.WriteLine("mPosDallaskey == null");
            }

            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation isOpen : END");
            return result;
        }

        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation selectCommandMode : START");
            MPosDebug.WriteLine("commandMode : " + commandMode.ToString());
            long result = 0;

            if (mPosDallaskey != null)
            {
                result = mPosDallaskey.SelectCommandMode(commandMode);
            }
            else
            {
                MPosDebug.WriteLine("mPosDallaskey == null");
            }

            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation selectCommandMode : END");
            return (int)result;
        }

        public int selectInterface(int interfaceType, String address)
        {
            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation selectInterface : START");
            MPosDebug.WriteLine("interfaceType : " + interfaceType.ToString() + " , address : " + address);
            long result = 0;

            if (mPosDallaskey != null)
            {
                result = mPosDallaskey.SelectInterface(interfaceType, address);
            }
            else
            {
                MPosDebug.WriteLine("mPosDallaskey == null");
            }

            MPosDebug.WriteLine("MPosDeviceDallaskeyImplementation selectInterface : END");
            return (int)result;

        }

        /// <summary>
        /// Marked async but awaits nothing, so it runs synchronously and returns an
        /// already-completed task; 0 when the SDK object is null.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            long result = 0;

            if (mPosDallaskey != null)
            {
                result = mPosDallaskey.SetTransaction(transactionMode);
            }

            return (int)result;
        }

        public async Task<int> directIO(byte[] data)
        {
            long result = 0;

            if (mPosDallaskey != null)
            {
                result = mPosDallaskey.DirectIO(data);
            }

            return (int)result;
        }

        /// <summary>
        /// Turns both a null and a zero-length SDK result into null, so the loop needs only one
        /// check for "no data".
        /// </summary>
        async Task<byte[]> getOccuredData()
        {
            if (mPosDallaskey != null)
            {
                byte[] outData = mPosDallaskey.GetOccuredData();
                if (outData != null)
                {
                    if (outData.Length > 0)
                    {
                        return outData;
                    }
                }
            }

            return null;
        }
    }
}
