/*
 * Wraps the library's MSR controller behind the plugin's MSR and device interfaces. Each call goes
 * straight to the controller, and its long result is cast to int. When openService succeeds, a
 * background loop starts that reads pending data from the controller every second and raises
 * dataEvent with it. closeService stops that loop before it closes the controller. The loop lives
 * in _dataEventTask and _dataEventCts, which enableDataEvent and CancelPrinterdataEventTask
 * replace and clear, so one loop is kept at a time. The async methods contain no await, so they
 * complete synchronously on the caller's thread.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Com.Bixolon.Mpos;
using Plugin.BravoRia.Abstractions;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Plugin.BravoRia
{
    internal class MPosDeviceMSRImplementation : Abstractions.MPosControllerMSR, Abstractions.MPosControllerDevices
    {
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public MPosInterfaceType InterfaceType { get; private set; }
        public bool IsOpen { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        public string ConnectionString { get; private set; }
        public IMPosConnection MPosConnection { get; private set; }
#pragma warning disable 0067 
        /// <summary>
        /// Raised from the polling loop on a thread-pool thread, not on the caller's thread.
        /// </summary>
        public event Action<byte[]> dataEvent;
        public event Action<uint> statusUpdateEvent;
#pragma warning restore 0067
        /// <summary>
        /// The current polling loop and its cancellation source; both are null while no loop is
        /// running.
        /// </summary>
        private Task _dataEventTask;
        private CancellationTokenSource _dataEventCts;
        /// <summary>
        /// Created in the constructor, but being public it can be replaced or set to null from
        /// outside, which is why every method checks it before use.
        /// </summary>
        public Com.Bixolon.Mpos.MPosControllerMSR mPosMSR;

        public MPosDeviceMSRImplementation(MPosDeviceType deviceType)
        {
            this.IsOpen = false;
            // -1, the None interface and an empty connection string mark a wrapper not bound to a
            // device; no method in this class changes these afterwards.
            this.DeviceID = -1;
            this.DeviceType = deviceType;
            this.InterfaceType = MPosInterfaceType.None;
            this.ConnectionString = "";
            this.MPosConnection = null;
            mPosMSR = new Com.Bixolon.Mpos.MPosControllerMSR();
        }

        /// <summary>
        /// A thrown exception becomes MPOS_FAIL_CONNECT. Only a result equal to
        /// ResultResponse.Success marks the wrapper open and starts polling; any other result is
        /// returned unchanged and leaves IsOpen as it was.
        /// </summary>
        public async Task<int> openService(int deviceId, uint timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceMSRImplementation openService : START");
            long result = 0;
            if (mPosMSR != null)
            {
				try
				{
                    result = mPosMSR.OpenService(deviceId, (int)timeout, global::Android.App.Application.Context);
				}
				catch(Exception ex)
				{
					MPosDebug.WriteLine("MPosDeviceMSRImplementation requestPairing : ex = "+ex);
					result = Abstractions.MPosResult.MPOS_FAIL_CONNECT;
				}
                MPosDebug.WriteLine("MPosDeviceMSRImplementation openService : END");
                if (result == (long)ResultResponse.Success) { IsOpen = true; enableDataEvent(true); }
            }
            else MPosDebug.WriteLine("mPosMSR == null");
            return (int)result;
        }

        /// <summary>
        /// Same flow as the overload above, but it opens through the controller's context-only
        /// call, passing neither a device id nor the timeout.
        /// </summary>
        public async Task<int> openService(uint timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceMSRImplementation openService : START");
            long result = 0;
            if (mPosMSR != null)
            {
                try
                {
                    result = mPosMSR.OpenService(global::Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MPosDeviceMSRImplementation requestPairing : ex = " + ex);
                    result = Abstractions.MPosResult.MPOS_FAIL_CONNECT;
                }
                MPosDebug.WriteLine("MPosDeviceMSRImplementation openService : END");
                if (result == (long)ResultResponse.Success) { IsOpen = true; enableDataEvent(true); }
            }
            else MPosDebug.WriteLine("mPosMSR == null");
            return (int)result;
        }

        /// <summary>
        /// Polling is stopped and waited for before CloseService, so no read runs while the
        /// controller closes. IsOpen is cleared whatever CloseService returns, but stays set if it
        /// throws, in which case 0 is returned.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("MPosDeviceMSRImplementation closeService : START");
            long result = 0;
            try
            {
                if (mPosMSR != null)
                {
                    enableDataEvent(false);
                    result = mPosMSR.CloseService((int)closeTimeout);
                    IsOpen = false;
                }
                else MPosDebug.WriteLine("mPosMSR == null");
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceMSRImplementation CloseService : ex = " + ex.Message);
            }
            MPosDebug.WriteLine("MPosDeviceMSRImplementation CloseService : END");
            return (int)result;
        }

        /// <summary>
        /// Always cancels and waits for any running loop first, so repeated calls with true leave a
        /// single loop; with false it only stops. Having no await, it finishes before returning.
        /// </summary>
        async void enableDataEvent(bool enable)
        {
            try { CancelPrinterdataEventTask(); } catch (Exception ex) { MPosDebug.WriteLine("MPosDeviceMSRImplementation enableDataEvent : ex = " + ex.Message); }
            if (enable)
            {
                MPosDebug.WriteLine("MPosDeviceMSRImplementation enableDataEvent : START");
                // A fresh source each time, since the previous one was cancelled and dropped.
                _dataEventCts = new CancellationTokenSource();
                _dataEventTask = Task.Run(() => PrinterdataEventTask(_dataEventCts.Token));
            }
        }

        /// <summary>
        /// Blocks the calling thread until the loop ends, and the loop checks the token only after
        /// its delay and a read. For example, cancelling just after a delay began waits about 1000
        /// ms plus one GetOccuredData call.
        /// </summary>
        void CancelPrinterdataEventTask()
        {
            MPosDebug.WriteLine("MPosDeviceMSRImplementation CancelPrinterdataEventTask : START");
            try
            {
                if (_dataEventCts != null) _dataEventCts.Cancel();
                if (_dataEventTask != null) _dataEventTask.Wait();
            }
            catch (Exception ex) { MPosDebug.WriteLine("MPosDeviceMSRImplementation CancelPrinterdataEventTask : ex = " + ex.Message); }
            finally
            {
                // Cleared even when Wait throws, so the next enableDataEvent(true) starts from
                // null fields.
                _dataEventCts = null;
                _dataEventTask = null;
            }
            MPosDebug.WriteLine("MPosDeviceMSRImplementation CancelPrinterdataEventTask : END");
        }

        async Task PrinterdataEventTask(CancellationToken token)
        {
            MPosDebug.WriteLine("MPosDeviceMSRImplementation dataEvent : START");
            try
            {
                // The do-while runs at least one delay-and-read pass even if cancellation came
                // first. The token is not given to Task.Delay, so cancellation takes effect only
                // at the end of a pass.
                do
                {
                    await Task.Delay(1000);

                    var result = await getOccuredData();
                    if(result != null)
                        dataEvent?.Invoke(result);

                }
                while (!token.IsCancellationRequested);
                MPosDebug.WriteLine("MPosDeviceMSRImplementation printer dataEvent : token.IsCancellationRequested");
            }
            catch (Exception ex) { MPosDebug.WriteLine("MPosDeviceMSRImplementation dataEvent : ex = " + ex.Message); }
            MPosDebug.WriteLine("MPosDeviceMSRImplementation dataEvent : END");
        }

        /// <summary>
        /// Asks the controller for its state, unlike the IsOpen property, which reflects only what
        /// openService and closeService recorded; returns false when mPosMSR is null.
        /// </summary>
        public bool isOpen()
        {
            MPosDebug.WriteLine("MPosDeviceMSRImplementation isOpen : START");
            bool result = false;
            if (mPosMSR !=null) result = mPosMSR.IsOpen;
            else MPosDebug.WriteLine("mPosMSR == null");
            MPosDebug.WriteLine("MPosDeviceMSRImplementation isOpen : END");
            return result;
        }

        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("MPosDeviceMSRImplementation selectCommandMode : START");
            MPosDebug.WriteLine("commandMode : " + commandMode);
            long result = 0;
            // Passes straight through, returning 0 without calling anything when mPosMSR is null.
            if (mPosMSR != null) result = mPosMSR.SelectCommandMode(commandMode);
            else MPosDebug.WriteLine("mPosMSR == null");
            MPosDebug.WriteLine("MPosDeviceMSRImplementation selectCommandMode : END");
            return (int)result;
        }

        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("MPosDeviceMSRImplementation selectInterface : START");
            MPosDebug.WriteLine("interfaceType : " + interfaceType + " , address : " + address);
            long result = 0;
            // The interface type and address go to the controller unchanged; the result is 0 when
            // mPosMSR is null.
            if (mPosMSR != null) result = mPosMSR.SelectInterface(interfaceType, address);
            else MPosDebug.WriteLine("mPosMSR == null");
            MPosDebug.WriteLine("MPosDeviceMSRImplementation selectInterface : END");
            return (int)result;
        }

        /// <summary>
        /// Unlike the methods above, this and directIO write no log lines; the controller's result
        /// is cast to int in the same way.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            long result = 0;
            if (mPosMSR != null) result = mPosMSR.SetTransaction(transactionMode);
            return (int)result;
        }

        public async Task<int> directIO(byte[] data)
        {
            long result = 0;
            if (mPosMSR != null) result = mPosMSR.DirectIO(data);
            return (int)result;
        }

        /// <summary>
        /// An empty array becomes null, so the loop raises dataEvent only for reads that carry at
        /// least one byte.
        /// </summary>
        async Task<byte[]> getOccuredData()
        {
            if (mPosMSR != null) 
            {
                byte[] result = mPosMSR.GetOccuredData();
                if (result != null && result.Length > 0)
                    return result;
            }
            return null;
        }

    }
}
