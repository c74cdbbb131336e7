/*
 * Wraps the library's NFC controller behind the plugin's NFC and device interfaces, forwarding
 * each call and returning the controller's long result cast to int. When opening succeeds, a
 * background loop starts that reads pending data from the controller about once a second and
 * raises dataEvent with any non-empty read. closeService cancels the loop before it closes the
 * controller. The loop's task and cancellation source live in _dataEventTask and _dataEventCts,
 * which enableDataEvent and CancelPrinterdataEventTask replace and clear. The async methods
 * contain no await of their own, so they finish synchronously on the caller's thread.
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
    internal class MPosDeviceNFCImplementation : Abstractions.MPosControllerNFC, Abstractions.MPosControllerDevices
    {
        public int DeviceID { get; private set; }
        public MPosDeviceType DeviceType { get; private set; }
        public MPosInterfaceType InterfaceType { get; private set; }
        public bool IsOpen { get; private set; }
        public MPosCommandMode CommandMode { get; private set; }
        public string ConnectionString { get; private set; }
        public IMPosConnection MPosConnection { get; private set; }
#pragma warning disable 0067 
        public event Action<byte[]> dataEvent;
        public event Action<uint> statusUpdateEvent;
#pragma warning restore 0067
        /// <summary>
        /// Both are null while no loop is active; they are set together in enableDataEvent and
        /// cleared together in CancelPrinterdataEventTask.
        /// </summary>
        private Task _dataEventTask;
        private CancellationTokenSource _dataEventCts;
        /// <summary>
        /// Public and created in the constructor; every method checks it for null because outside
        /// code can replace it.
        /// </summary>
        public Com.Bixolon.Mpos.MPosControllerNFC mPosNFC;

        public MPosDeviceNFCImplementation(MPosDeviceType deviceType)
        {
            this.IsOpen = false;
            // DeviceID -1, interface None and an empty connection string are the unbound defaults;
            // no method here changes them, nor the IsOpen property.
            this.DeviceID = -1;
            this.DeviceType = deviceType;
            this.InterfaceType = MPosInterfaceType.None;
            this.ConnectionString = "";
            this.MPosConnection = null;
            mPosNFC = new Com.Bixolon.Mpos.MPosControllerNFC();
        }

        /// <summary>
        /// The uint timeout is cast to int for the controller. If the call throws, the exception is
        /// logged and result keeps its initial 0, which is then compared with
        /// ResultResponse.Success like any returned value.
        /// </summary>
        public async Task<int> openService(int deviceId, uint timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceNFCImplementation openService : START");
            long result = 0;
            if (mPosNFC != null)
            {
				try
				{
                    result = mPosNFC.OpenService(deviceId, (int)timeout, global::Android.App.Application.Context);
				}
				catch(Exception ex)
				{
					MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = "+ex);
				}
                MPosDebug.WriteLine("MPosDeviceNFCImplementation openService : END");
                if (result == (long)ResultResponse.Success) enableDataEvent(true);
            }
            else MPosDebug.WriteLine("mPosNFC == null");
            return (int)result;
        }

        /// <summary>
        /// Opens through the controller's context-only overload, passing neither a device id nor
        /// the timeout.
        /// </summary>
        public async Task<int> openService(uint timeout = 10)
        {
            MPosDebug.WriteLine("MPosDeviceNFCImplementation openService : START");
            long result = 0;
            if (mPosNFC != null)
            {
                try
                {
                    result = mPosNFC.OpenService(global::Android.App.Application.Context);
                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation requestPairing : ex = " + ex);
                }
                MPosDebug.WriteLine("MPosDeviceNFCImplementation openService : END");
                if (result == (long)ResultResponse.Success) enableDataEvent(true);
            }
            else MPosDebug.WriteLine("mPosNFC == null");
            return (int)result;
        }

        /// <summary>
        /// Stops polling first, then closes with the timeout cast to int; an exception from
        /// CloseService is logged and 0 is returned.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("MPosDeviceNFCImplementation closeService : START");
            long result = 0;
            try
            {
                if (mPosNFC != null)
                {
                    enableDataEvent(false);
                    result = mPosNFC.CloseService((int)closeTimeout);
                }
                else MPosDebug.WriteLine("mPosNFC == null");
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("MPosDeviceNFCImplementation CloseService : ex = " + ex.Message);
            }
            MPosDebug.WriteLine("MPosDeviceNFCImplementation CloseService : END");
            return (int)result;
        }

        /// <summary>
        /// Always tears down the current loop before optionally starting a new one, so at most one
        /// cancellation source is live; without awaits it runs to completion before returning.
        /// </summary>
        async void enableDataEvent(bool enable)
        {
            try { CancelPrinterdataEventTask(); } catch (Exception ex) { MPosDebug.WriteLine("MPosDeviceNFCImplementation enableDataEvent : ex = " + ex.Message); }
            if (enable)
            {
                MPosDebug.WriteLine("MPosDeviceNFCImplementation enableDataEvent : START");
                _dataEventCts = new CancellationTokenSource();
                _dataEventTask = Task.Run(() => PrinterdataEventTask(_dataEventCts.Token));
            }
        }

        /// <summary>
        /// Signals cancellation and then waits on the stored task, logging any exception from the
        /// wait. The finally block clears both fields so the next start begins from nulls.
        /// </summary>
        void CancelPrinterdataEventTask()
        {
            MPosDebug.WriteLine("MPosDeviceNFCImplementation CancelPrinterdataEventTask : START");
            try
            {
                if (_dataEventCts != null) _dataEventCts.Cancel();
                if (_dataEventTask != null) _dataEventTask.Wait();
            }
            catch (Exception ex) { MPosDebug.WriteLine("MPosDeviceNFCImplementation CancelPrinterdataEventTask : ex = " + ex.Message); }
            finally
            {
                _dataEventCts = null;
                _dataEventTask = null;
            }
            MPosDebug.WriteLine("MPosDeviceNFCImplementation CancelPrinterdataEventTask : END");
        }

        /// <summary>
        /// Each pass waits 1000 ms, reads, and raises dataEvent when the read returned data. The
        /// token is checked only at the bottom of the do-while, so one full pass always runs and
        /// cancellation is seen up to about a second late.
        /// </summary>
        async void PrinterdataEventTask(CancellationToken token)
        {
            MPosDebug.WriteLine("MPosDeviceNFCImplementation dataEvent : START");
            try
            {
                do
                {
                    await Task.Delay(1000);

                    var result = await getOccuredData();
                    if(result != null)
                        dataEvent(result);

                }
                while (!token.IsCancellationRequested);
                MPosDebug.WriteLine("MPosDeviceNFCImplementation printer dataEvent : token.IsCancellationRequested");
            }
            catch (Exception ex) { MPosDebug.WriteLine("MPosDeviceNFCImplementation dataEvent : ex = " + ex.Message); }
            MPosDebug.WriteLine("MPosDeviceNFCImplementation dataEvent : END");
        }

        /// <summary>
        /// Reports the controller's own state rather than the IsOpen property; returns false when
        /// mPosNFC is null.
        /// </summary>
        public bool isOpen()
        {
            MPosDebug.WriteLine("MPosDeviceNFCImplementation isOpen : START");
            bool result = false;
            if (mPosNFC !=null) result = mPosNFC.IsOpen;
            else MPosDebug.WriteLine("mPosNFC == null");
            MPosDebug.WriteLine("MPosDeviceNFCImplementation isOpen : END");
            return result;
        }

        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("MPosDeviceNFCImplementation selectCommandMode : START");
            MPosDebug.WriteLine("commandMode : " + commandMode);
            long result = 0;
            // Forwards the mode unchanged, returning 0 without calling anything when mPosNFC is
            // null.
            if (mPosNFC != null) result = mPosNFC.SelectCommandMode(commandMode);
            else MPosDebug.WriteLine("mPosNFC == null");
            MPosDebug.WriteLine("MPosDeviceNFCImplementation selectCommandMode : END");
            return (int)result;
        }

        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("MPosDeviceNFCImplementation selectInterface : START");
            MPosDebug.WriteLine("interfaceType : " + interfaceType + " , address : " + address);
            long result = 0;
            // Passes the interface type and address straight to the controller; the result is 0
            // when mPosNFC is null.
            if (mPosNFC != null) result = mPosNFC.SelectInterface(interfaceType, address);
            else MPosDebug.WriteLine("mPosNFC == null");
            MPosDebug.WriteLine("MPosDeviceNFCImplementation selectInterface : END");
            return (int)result;
        }

        /// <summary>
        /// The transaction mode goes unchanged to the controller; this method and directIO write no
        /// log lines.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            long result = 0;
            if (mPosNFC != null) result = mPosNFC.SetTransaction(transactionMode);
            return (int)result;
        }

        public async Task<int> directIO(byte[] data)
        {
            long result = 0;
            if (mPosNFC != null) result = mPosNFC.DirectIO(data);
            return (int)result;
        }

        /// <summary>
        /// Treats a null read and an empty read alike, returning null so the polling loop skips
        /// raising dataEvent.
        /// </summary>
        async Task<byte[]> getOccuredData()
        {
            if (mPosNFC != null) 
            {
                byte[] result = mPosNFC.GetOccuredData();
                if (result != null && result.Length > 0)
                    return result;
            }
            return null;
        }

    }
}
