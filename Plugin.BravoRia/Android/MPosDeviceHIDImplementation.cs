/*
 * Exposes the Android SDK's HID controller through the plugin's device interface, following the
 * same pattern as the Dallas key wrapper. A successful openService marks the device open and
 * launches a background task. That task sleeps one second, asks the controller for pending bytes
 * and raises dataEvent with any non-empty result, repeating until cancelled. closeService closes
 * the SDK service and then cancels and waits for that task. Command mode, interface, transaction
 * and direct I/O calls go straight through to the SDK and return its code cast to int.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Plugin.BravoRia.Abstractions;
using Com.Bixolon.Mpos;

namespace Plugin.BravoRia
{
    internal class MPosDeviceHIDImplementation : Plugin.BravoRia.Abstractions.MPosControllerHID, Plugin.BravoRia.Abstractions.MPosControllerDevices
    {
        /// <summary>
        /// Stays at the constructor's -1; nothing here assigns it afterwards.
        /// </summary>
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public MPosInterfaceType InterfaceType { get; private set; }
        /// <summary>
        /// Tracks only this wrapper's view: true after a successful open, false after closeService
        /// reaches the SDK without throwing.
        /// </summary>
        public bool IsOpen { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        public String ConnectionString { get; private set; }
        public IMPosConnection MPosConnection { get; private set; }

        /// <summary>
        /// Invoked on a thread-pool thread with non-empty data only; handlers that touch UI must
        /// switch threads themselves.
        /// </summary>
        public event Action<Byte[]> dataEvent;
        public event Action<UInt32> statusUpdateEvent;

        /// <summary>
        /// Null whenever no poll loop is active; assigned and cleared only by enableDataEvent and
        /// CancelPrinterdataEventTask.
        /// </summary>
        private Task _dataEventTask;
        private CancellationTokenSource _dataEventCts;

        /// <summary>
        /// Every method here tolerates this being null, returning 0 or false.
        /// </summary>
        public Com.Bixolon.Mpos.MPosControllerHID mPosHID;

        public MPosDeviceHIDImplementation(MPosDeviceType deviceType)
        {
            IsOpen = false;
            DeviceID = -1;
            DeviceType = deviceType;
            InterfaceType = MPosInterfaceType.USB;
            ConnectionString = "";
            MPosConnection = null;
            mPosHID = new Com.Bixolon.Mpos.MPosControllerHID();
        }

        /// <summary>
        /// Returns the SDK open code as int; an SDK exception is logged and reported as
        /// MPOS_FAIL_CONNECT instead of propagating.
        /// </summary>
        public async Task<int> openService(int deviceId, UInt32 timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceHIDImplementation openService : START");
            long result = 0;
            if (mPosHID != null)
            {
                try
                {
                    result = mPosHID.OpenService(deviceId, (int)timeout, global::Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
                    result = Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_CONNECT;
                }
                MPosDebug.WriteLine("MPosDeviceHIDImplementation openService : END");
                // Only a SUCCESS code starts the poll loop; any other code, including
                // MPOS_FAIL_CONNECT, leaves the wrapper closed.
                if (result == (long)JavaPosClassCode.SUCCESS)
                {
                    IsOpen = true;
                    enableDataEvent(true);
                }
            }
            else
            {
                MPosDebug.WriteLine("mPosHID == null");
            }

            return (int)result;
        }

        /// <summary>
        /// The SDK is called with the application context alone; otherwise identical to the
        /// id-based overload.
        /// </summary>
        public async Task<int> openService(UInt32 timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceHIDImplementation openService : START");
            long result = 0;
            if (mPosHID != null)
            {
                try
                {
                    result = mPosHID.OpenService(global::Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
                    result = Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_CONNECT;
                }
                MPosDebug.WriteLine("MPosDeviceHIDImplementation openService : END");
                if (result == (long)JavaPosClassCode.SUCCESS)
                {
                    IsOpen = true;
                    enableDataEvent(true);
                }
            }
            else
            {
                MPosDebug.WriteLine("mPosHID == null");
            }

            return (int)result;
        }

        /// <summary>
        /// Yields 0 when the SDK is null or CloseService throws; the exception is logged, not
        /// rethrown.
        /// </summary>
        public async Task<int> closeService(UInt32 closeTimeout = 0)
        {
            MPosDebug.WriteLine("MPosDeviceHIDImplementation closeService : START");
            long result = 0;

            try
            {
                if (mPosHID != null)
                {
                    // IsOpen and the poll loop change only after CloseService returns normally.
                    result = mPosHID.CloseService((int)closeTimeout);
                    IsOpen = false;
                    enableDataEvent(false);
                }
                else
                {
                    MPosDebug.WriteLine("mPosHID == null");
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceHIDImplementation CloseService : ex = " + ex.Message);
            }

            MPosDebug.WriteLine("MPosDeviceHIDImplementation CloseService : END");

            return (int)result;
        }

        /// <summary>
        /// Always cancels the current loop before deciding anything, so enable(false) just stops
        /// polling and enable(true) restarts it with a new token source.
        /// </summary>
        async private void enableDataEvent(bool enable)
        {
            try { CancelPrinterdataEventTask(); }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceHIDImplementation enableDataEvent : ex = " + ex.Message);
            }

            if (enable)
            {
                MPosDebug.WriteLine("MPosDeviceHIDImplementation enableDataEvent : START");
                _dataEventCts = new CancellationTokenSource();
                // The lambda returns the loop's Task, which Task.Run unwraps; Wait on
                // _dataEventTask therefore waits for the full loop.
                _dataEventTask = Task.Run(() =>
                {
                    return PrinterdataEventTask(_dataEventCts.Token);
                });
            }
        }

        /// <summary>
        /// Synchronous and blocking: Cancel then Wait, with both fields reset in finally even if
        /// waiting throws.
        /// </summary>
        private void CancelPrinterdataEventTask()
        {
            MPosDebug.WriteLine("MPosDeviceHIDImplementation CancelPrinterdataEventTask : START");
            try
            {
                if (_dataEventCts != null) { _dataEventCts.Cancel(); }
                if (_dataEventTask != null) { _dataEventTask.Wait(); }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceHIDImplementation CancelPrinterdataEventTask : ex = " + ex.Message);
            }
            finally
            {
                _dataEventCts = null;
                _dataEventTask = null;
            }
            MPosDebug.WriteLine("MPosDeviceHIDImplementation CancelPrinterdataEventTask : END");
        }

        /// <summary>
        /// One iteration is a one-second pause followed by a single poll; cancellation is tested
        /// only at the bottom.
        /// </summary>
        async Task PrinterdataEventTask(CancellationToken token)
        {
            MPosDebug.WriteLine("MPosDeviceHIDImplementation dataEvent : START");

            try
            {
                do
                {
                    // Not cancellable, so stopping can take up to about one second plus one final
                    // poll.
                    await Task.Delay(1000);
                    var getOccuredDataResult = await getOccuredData();
                    if (getOccuredDataResult != null)
                    {
                        dataEvent?.Invoke(getOccuredDataResult);
                    }
                } while (!token.IsCancellationRequested);
                MPosDebug.WriteLine("MPosDeviceHIDImplementation printer dataEvent : token.IsCancellationRequested");
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceHIDImplementation dataEvent : ex = " + ex.Message);
            }

            MPosDebug.WriteLine("MPosDeviceHIDImplementation dataEvent : END");
        }

        /// <summary>
        /// Queries the SDK object directly, so it can disagree with the IsOpen property.
        /// </summary>
        public bool isOpen()
        {
            MPosDebug.WriteLine("MPosDeviceHIDImplementation isOpen : START");
            bool result = false;

            if (mPosHID != null)
            {
                result = mPosHID.IsOpen;
            }
            else
            {
                MPosDebug.WriteLine("mPosHID == null");
            }

            MPosDebug.WriteLine("MPosDeviceHIDImplementation isOpen : END");
            return result;
        }

        /// <summary>
        /// Passes the mode through unchanged; 0 if the SDK object is null.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("MPosDeviceHIDImplementation selectCommandMode : START");
            MPosDebug.WriteLine("commandMode : " + commandMode.ToString());
            long result = 0;

            if (mPosHID != null)
            {
                result = mPosHID.SelectCommandMode(commandMode);
            }
            else
            {
                MPosDebug.WriteLine("mPosHID == null");
            }

            MPosDebug.WriteLine("MPosDeviceHIDImplementation selectCommandMode : END");
            return (int)result;
        }

        public int selectInterface(int interfaceType, String address)
        {
            MPosDebug.WriteLine("MPosDeviceHIDImplementation selectInterface : START");
            MPosDebug.WriteLine("interfaceType : " + interfaceType.ToString() + " , address : " + address);
            long result = 0;

            if (mPosHID != null)
            {
                result = mPosHID.SelectInterface(interfaceType, address);
            }
            else
            {
                MPosDebug.WriteLine("mPosHID == null");
            }

            MPosDebug.WriteLine("MPosDeviceHIDImplementation selectInterface : END");
            return (int)result;

        }

        /// <summary>
        /// Runs synchronously despite async, since nothing is awaited.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            long result = 0;

            if (mPosHID != null)
            {
                result = mPosHID.SetTransaction(transactionMode);
            }

            return (int)result;
        }

        public async Task<int> directIO(byte[] data)
        {
            long result = 0;

            if (mPosHID != null)
            {
                result = mPosHID.DirectIO(data);
            }

            return (int)result;
        }

        /// <summary>
        /// Null or empty SDK data both become null, which the loop treats as nothing to raise.
        /// </summary>
        async Task<byte[]> getOccuredData()
        {
            if (mPosHID != null)
            {
                byte[] outData = mPosHID.GetOccuredData();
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
