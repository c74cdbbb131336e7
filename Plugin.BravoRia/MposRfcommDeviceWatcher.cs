/*
 * Lists paired Bluetooth association endpoints as MPosRfcommDevice objects by running one WinRT
 * DeviceWatcher until its first enumeration finishes. getRfcommDeviceCollection starts a watcher
 * and waits on a TaskCompletionSource that the EnumerationCompleted or Stopped handler completes.
 * It then stops the watcher and returns a copy of the shared static collection. Every watcher
 * handler queues its work onto one exclusive scheduler, so additions, removals and the final copy
 * run one at a time, in the order they were queued.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Windows.Devices.Enumeration;

using Plugin.BravoRia.Abstractions;


namespace Plugin.BravoRia
{
    class MposRfcommDeviceWatcher
    {
        #region Static field declaration block

        static private DeviceWatcher _deviceWatcher = null;
        static private ObservableCollection<MPosRfcommDevice> _resultCollection = new ObservableCollection<MPosRfcommDevice>();
        static private TaskScheduler _eventScheduler = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;   // the watcher's events, one at a time in order
        static private TaskCompletionSource<bool> _enumerationCompleted = null;

        #endregion    // End of Static field declaration block



        //////////////////////////////////////////////////////////////
        // Static method
        //////////////////////////////////////////////////////////////

        static public async Task<ObservableCollection<MPosRfcommDevice>> getRfcommDeviceCollection()
        {
            startDeviceWatcher();
            // The awaited result is true when enumeration completed and false when the watcher
            // stopped or was never created; it is ignored, so the current contents are returned
            // either way.
            await _enumerationCompleted.Task;
            stopDeviceWatcher();
            // The copy runs on the exclusive scheduler, so it waits behind any Added or Removed
            // work already queued and never overlaps a change. The caller gets a separate
            // collection.
            return await Task.Factory.StartNew(() => new ObservableCollection<MPosRfcommDevice>(_resultCollection), CancellationToken.None, TaskCreationOptions.None, _eventScheduler);
        }

        /// <summary>
        /// Reads the count on the caller's thread, not through the exclusive scheduler; returns 0
        /// only when the field is null.
        /// </summary>
        static public int getCurrentDeviceCount()
        {
            if (null == _resultCollection)
            {
                return 0;
            }
            MPosDebug.WriteLine("getCurrentDeviceCount : Count = " + _resultCollection.Count.ToString());
            return _resultCollection.Count;
        }


        static private void stopDeviceWatcher()
        {
            MPosDebug.WriteLine("stopDeviceWatcher : START");

            if (null != _deviceWatcher)
            {
                // Stop is called only when the watcher is Started or EnumerationCompleted; in any
                // other state the reference is simply dropped.
                if (DeviceWatcherStatus.Started == _deviceWatcher.Status ||
                    DeviceWatcherStatus.EnumerationCompleted == _deviceWatcher.Status)
                {
                    _deviceWatcher.Stop();
                }
                _deviceWatcher = null;
            }

            MPosDebug.WriteLine("stopDeviceWatcher : END");
        }

        static private void startDeviceWatcher()
        {
            MPosDebug.WriteLine("startDeviceWatcher : START");

            if (null != _deviceWatcher)
            {
                stopDeviceWatcher();
            }
            // The handlers capture this local rather than the field, so events from this watcher
            // complete only this run's source, even after a later start replaces
            // _enumerationCompleted.
            TaskCompletionSource<bool> enumerationCompleted = _enumerationCompleted = new TaskCompletionSource<bool>();

            string[] requestedProperties = { "System.Devices.Aep.DeviceAddress", "System.Devices.Aep.IsConnected" };

            // The selector limits results to Bluetooth devices that are already paired, enumerated
            // as association endpoints.
            _deviceWatcher = DeviceInformation.CreateWatcher(
                                    Windows.Devices.Bluetooth.BluetoothDevice.GetDeviceSelectorFromPairingState(true),
                                    requestedProperties,
                                    DeviceInformationKind.AssociationEndpoint);

            if (null == _deviceWatcher)
            {
                MPosDebug.WriteLine("startDeviceWatcher : deviceWatcher is null");
                MPosDebug.WriteLine("startDeviceWatcher : END");
                // Completing with false releases the caller awaiting the task, so it does not wait
                // forever.
                enumerationCompleted.TrySetResult(false);
                return ;
            }
            _deviceWatcher.Added += async (watcher, deviceInfo) =>
            {
                await Task.Factory.StartNew(() =>
                {
                    if (deviceInfo.Name != "")
                    {
                        _resultCollection.Add(new MPosRfcommDevice(deviceInfo));
                        MPosDebug.WriteLine("MposRfcommDeviceWatcher : deviceWatcher.Added, id = " + deviceInfo.Id);

                    }
                }, CancellationToken.None, TaskCreationOptions.None, _eventScheduler);
            };

            _deviceWatcher.EnumerationCompleted += async (watcher, obj) =>
            {
                await Task.Factory.StartNew(() =>
                {
                    MPosDebug.WriteLine("startDeviceWatcher : Enumeration completed. ");
                    enumerationCompleted.TrySetResult(true);
                }, CancellationToken.None, TaskCreationOptions.None, _eventScheduler);
            };

            _deviceWatcher.Removed += async (watcher, deviceInfoUpdate) =>
            {
                await Task.Factory.StartNew(() =>
                {
                    // After Remove, the break leaves the loop before the enumerator moves over the
                    // changed collection, so only the first entry with a matching Id is removed.
                    foreach (MPosRfcommDevice rfcommInfoDisp in _resultCollection)
                    {
                        MPosDebug.WriteLine("startDeviceWatcher : deviceWatcher.Removed, rfcommInfoDisp.Id = " + rfcommInfoDisp.Id);

                        if (rfcommInfoDisp.Id == deviceInfoUpdate.Id)
                        {
                            MPosDebug.WriteLine("startDeviceWatcher : deviceWatcher.Removed, deviceInfoUpdate.Id = " + deviceInfoUpdate.Id);

                            _resultCollection.Remove(rfcommInfoDisp);
                            break ;
                        }
                    }
                }, CancellationToken.None, TaskCreationOptions.None, _eventScheduler);
               };

            _deviceWatcher.Stopped += async (watcher, obj) =>
            {
                await Task.Factory.StartNew(() =>
                {
                    MPosDebug.WriteLine("startDeviceWatcher : deviceWatcher.Stopped");
                    // After a normal enumeration the source already holds true, so this call does
                    // nothing. It decides the result only when the watcher stops first.
                    enumerationCompleted.TrySetResult(false);
                }, CancellationToken.None, TaskCreationOptions.None, _eventScheduler);
            };


            // NOTE. 기존 연결된 상황에서 findPrinter할 경우 return 되지 않아서 유관하여 추가 함 (start 전 remove)
            _resultCollection.Clear();

            // The handlers are attached before Start, so no early Added event is missed, and the
            // clear just above makes each run begin from an empty list.
            _deviceWatcher.Start();
            
            MPosDebug.WriteLine("startDeviceWatcher : END");
        }
    }
}
