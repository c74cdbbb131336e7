/*
 * Keeps one shared, lazily created object that holds a separate list of discovered printers for
 * Bluetooth, Wi-Fi and Ethernet. A caller first runs refreshDevicesList for one interface, which
 * checks the number against MPosInterfaceType, calls the matching private refresh method and turns
 * the number found into a result code. The caller then reads that interface's stored list through
 * getDeviceList or a per-interface getter, each of which returns null instead of an empty list.
 * Bluetooth refresh turns each RFCOMM device from the watcher into a Windows BluetoothDevice and
 * keeps one entry per address. Wi-Fi and Ethernet refresh run a network discovery and copy its
 * static result collection into their own list.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using static Plugin.BravoRia.Abstractions.MPosDebug;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Implementation for MPosLookup
    /// </summary>
    public sealed class MposLookupImplementation : MposLookup
    {
        /// <summary>
        /// Guards the check-and-create step in Instance so that concurrent first calls build only
        /// one object.
        /// </summary>
        private static object syncRoot = new Object();
        private static MposLookupImplementation instance = null;

        /// <summary>
        /// Bluetooth results, written only by refreshBluetoothDevicesList; the getter hands out
        /// this same object, so a later refresh clears and refills what earlier callers hold.
        /// </summary>
        private ObservableCollection<MposConnectionInformation> _pairedDeviceCollection = new ObservableCollection<MposConnectionInformation>();

        private ObservableCollection<MposConnectionInformation> _ethernetDeviceCollection = new ObservableCollection<MposConnectionInformation>();

        // Wi-Fi results (each list holds its own interface's devices)
        private ObservableCollection<MposConnectionInformation> _wifiDeviceCollection = new ObservableCollection<MposConnectionInformation>();

        /// <summary>
        /// Private, so Instance is the only way to obtain an object of this class.
        /// </summary>
        private MposLookupImplementation()
        {
        }

        public static MposLookupImplementation Instance
        {
            get
            {
                // Without the lock, two threads could both see null and each create and return a
                // different instance.
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new MposLookupImplementation();
                    return instance;
                }
            }
        }

        #region Public methods
        public async Task<int> requestPairing(string printerName, string pinCode,int timeout = 5)
        {
            return MPosResult.MPOS_FAIL;
        }

        // Refresh the device collection of the specified interface
        private async Task<int> refreshBluetoothDevicesList(int timeout = 3)
        {
            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : START");

            // A null result from the watcher returns 0 before the Clear below, so the previous
            // Bluetooth list stays in place while refreshDevicesList reports no printer.
            ObservableCollection<MPosRfcommDevice> resultCollection = null;
            resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();

            if (null == resultCollection)
            {
                MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : resultCollection is null");
                MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : END");
                return 0;
            }

            // Cleared only once a non-null collection has arrived; the list is rebuilt from
            // scratch on each successful call.
            _pairedDeviceCollection.Clear();
            
            foreach (MPosRfcommDevice rfcommDevice in resultCollection)
            {
                // The try is per device, so an exception while resolving one device is logged and
                // the loop moves on to the next.
                try
                {
                    // Entries without an id cannot be resolved by FromIdAsync, so they are
                    // skipped.
                    if (null == rfcommDevice ||
                        rfcommDevice.Id.Length == 0)
                        continue;


                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: rfcommInfoDisp.Id = " +
                        rfcommDevice.Id);

                    // Resolves the RFCOMM id to the full Bluetooth device; a null device or a
                    // missing HostName skips the entry, because the address string is built from
                    // HostName.
                    Windows.Devices.Bluetooth.BluetoothDevice bluetoothDevice =
                          await Windows.Devices.Bluetooth.BluetoothDevice.FromIdAsync(rfcommDevice.Id);

                    if (null == bluetoothDevice ||
                        null == bluetoothDevice.HostName)
                        continue;

                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: HostName = " +
                        bluetoothDevice.HostName?.ToString());


                    string strAddress = bluetoothDevice.HostName.ToString();

                    // If the host name text contains both brackets, the first and last characters
                    // are dropped, e.g. "(00:11:22:33:44:55)" becomes "00:11:22:33:44:55"; this
                    // assumes the brackets enclose the whole string.
                    if (strAddress.Contains("(") && strAddress.Contains(")"))
                        strAddress = strAddress.Substring(1, strAddress.Length - 2);

                    
                    // The duplicate check and add run on a thread-pool thread but are awaited, so
                    // devices are still added one at a time in watcher order; when several devices
                    // share an address, the first one wins.
                    await Task.Run(() =>                        
                    {
                        if (!_pairedDeviceCollection.Any(o => o.MacAddress.Equals(strAddress)))
                        {
                            _pairedDeviceCollection.Add(new MposConnectionInformation()
                            {
                                IntefaceType = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH,
                                Name = bluetoothDevice.Name,
                                BluetoohDeviceId = bluetoothDevice.DeviceId,
                                MacAddress = strAddress
                            });
                        }

                    });
                    

                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: HostName = " +
                        bluetoothDevice.HostName?.ToString() + ", Name = " +
                        bluetoothDevice.Name);

                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: BluetoothAddress = " +
                        bluetoothDevice.BluetoothAddress.ToString() + ", ClassOfDevice = " +
                        bluetoothDevice.ClassOfDevice?.ToString());

                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList: ConnectionStatus = " +
                        bluetoothDevice.ConnectionStatus.ToString() + ", DeviceId = " +
                        bluetoothDevice.DeviceId);

                }
                catch (Exception ex)
                {
                    MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : ex = " + ex.Message);
                }
            }

            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : Count = " +
                _pairedDeviceCollection.Count.ToString());
            MPosDebug.WriteLine("MposLookupImplementation refreshBluetoothDevicesList : END");

            // This is the number of distinct addresses added, which can be lower than the
            // watcher's count because of skipped or duplicate entries.
            return _pairedDeviceCollection.Count;
        }

        private async Task<int> refreshWifiDevicesList(int timeout = 2 )
        {
            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : START");

            // Cleared before discovery starts, so if discovery throws, the Wi-Fi list is left
            // empty rather than stale.
            _wifiDeviceCollection.Clear();

            MPosNetworkDeviceDiscovery discovery = 
                new MPosNetworkDeviceDiscovery(MPosInterfaceType.MPOS_INTERFACE_WIFI, timeout);

            await discovery.startDiscover();
            // networkDeviceCollection is static and shared by every discovery object; ToArray
            // takes a snapshot so the loop does not iterate the live collection while copying into
            // the Wi-Fi list.
            foreach (MposConnectionInformation info in MPosNetworkDeviceDiscovery.networkDeviceCollection.ToArray())
                _wifiDeviceCollection.Add(info);

            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : Count = " +
                MPosNetworkDeviceDiscovery.networkDeviceCollection.Count.ToString() );
            MPosDebug.WriteLine("MposLookupImplementation refreshWifiDevicesList : END");

            // The count comes from the shared collection, not from the copy, though the two match
            // right after copying.
            return MPosNetworkDeviceDiscovery.networkDeviceCollection.Count;
        }
        
        /// <summary>
        /// Same steps as the Wi-Fi refresh, but the discovery is started for the Ethernet interface
        /// and the results go into the Ethernet list.
        /// </summary>
        private async Task<int> refreshEthernetDevicesList(int timeout = 2 )
        {
            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : START");

            _ethernetDeviceCollection.Clear();

            MPosNetworkDeviceDiscovery discovery = 
                new MPosNetworkDeviceDiscovery(MPosInterfaceType.MPOS_INTERFACE_ETHERNET, timeout);

            await discovery.startDiscover();
            foreach (MposConnectionInformation info in MPosNetworkDeviceDiscovery.networkDeviceCollection.ToArray())
                _ethernetDeviceCollection.Add(info);

            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : Count = " +
                MPosNetworkDeviceDiscovery.networkDeviceCollection.Count.ToString() );
            MPosDebug.WriteLine("MposLookupImplementation refreshEthernetDevicesList : END");

            return MPosNetworkDeviceDiscovery.networkDeviceCollection.Count;
        }
        
        // List all devices from the interface you specified
        // Input
        //		MPosInterfaceType enum 
        //		timeout time to update the list
        // Output
        //      return code 
        //          0 = success
        //			5000 = no printers found
        //			1001 = internal error
        public async Task<int> refreshDevicesList(int interfaceType, int timeout = 3)
        {
            int count = 0;

            MPosDebug.WriteLine("MposLookupImplementation refreshDevicesList : START");

            // interfaceType must equal a defined MPosInterfaceType value; any other number returns
            // 1001 without running a refresh or touching the stored lists.
            if( !Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType) )
            {
                MPosDebug.WriteLine("MposLookupImplementation refreshDevicesList : END");
                return 1001;
            }

            // A negative timeout is raised to zero, e.g. -5 becomes 0, before it is passed to the
            // refresh method.
            if(timeout < 0)
                timeout = 0;

            // An exception from a refresh method is caught and logged here; count stays 0, so the
            // caller gets the no-printer code instead of an exception.
            try
            {
                switch((MPosInterfaceType)interfaceType)
                {
                    case MPosInterfaceType.MPOS_INTERFACE_WIFI:
                        count = await refreshWifiDevicesList(timeout);
                        break;
                    case MPosInterfaceType.MPOS_INTERFACE_ETHERNET:
                        count = await  refreshEthernetDevicesList(timeout);
                        break;
                    case MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH:
                        count = await refreshBluetoothDevicesList(timeout); 
                        break;
                    // A defined enum value other than the three handled interfaces reaches this
                    // branch and leaves count at 0.
                    default:
                        break;
                }
            }
            catch(Exception ex)
            {
                MPosDebug.WriteLine("MposLookupImplementation refreshDevicesList : ex = " + ex.Message);
            }

            
            MPosDebug.WriteLine("MposLookupImplementation refreshDevicesList : count = " + count.ToString());
            MPosDebug.WriteLine("MposLookupImplementation refreshDevicesList : END");

            // Only the count decides the code, e.g. two Bluetooth printers give MPOS_SUCCESS and
            // zero gives MPOS_FAIL_NO_PRINTER.
            if(count > 0)
                return MPosResult.MPOS_SUCCESS;
            else
                return MPosResult.MPOS_FAIL_NO_PRINTER;
        }
        #endregion

        #region Public methods
        public ObservableCollection<MposConnectionInformation> getBluetoothDevicesList()
        {
            MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : START");
            MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : Count = " +
                _pairedDeviceCollection.Count.ToString() );
            MPosDebug.WriteLine("MposLookupImplementation getBluetoothDevicesList : END");

            // Returns the live field rather than a copy, and null when nothing was found, so
            // callers must check for null.
            if(_pairedDeviceCollection.Count > 0)
                return _pairedDeviceCollection;
            else
                return null;
        }

        public ObservableCollection<MposConnectionInformation> getEthernetDeviceList()
        {
            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : START");
            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : Count = " +
                _ethernetDeviceCollection.Count.ToString() );
            MPosDebug.WriteLine("MposLookupImplementation getEthernetDeviceList : END");

            if( _ethernetDeviceCollection.Count > 0)
            {
                // Only the first element's interface type is checked, because the entries are
                // copied from the discovery's shared collection; if it is not Ethernet, the whole
                // list is reported as absent.
                if( _ethernetDeviceCollection[0].IntefaceType != MPosInterfaceType.MPOS_INTERFACE_ETHERNET)
                {
                    return null;
                    
                }

                return _ethernetDeviceCollection;
            }
            else
                return null;
        }

        public ObservableCollection<MposConnectionInformation> getWifiDevicesList()
        {
            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : START");
            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : Count = " +
                _wifiDeviceCollection.Count.ToString() );
            MPosDebug.WriteLine("MposLookupImplementation getWifiDevicesList : END");

            if( _wifiDeviceCollection.Count > 0)
            {
                // Same guard as the Ethernet getter: the list is returned only when its first
                // entry is marked as Wi-Fi.
                if( _wifiDeviceCollection[0].IntefaceType != MPosInterfaceType.MPOS_INTERFACE_WIFI)
                {
                    return null;
                    
                }

                return _wifiDeviceCollection;
            }
            else
                return null;
        }

        public ObservableCollection<MposConnectionInformation> getDeviceList(int interfaceType)
        {
            // Stays null for any defined enum value not covered by the switch.
            ObservableCollection<MposConnectionInformation> result = null;
            
            MPosDebug.WriteLine("MposLookupImplementation getDeviceList : START");

            // An undefined interface number returns null, the same value as an empty list, so
            // callers cannot tell the two cases apart from the result.
            if( !Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType) )
            {
                MPosDebug.WriteLine("MposLookupImplementation getDeviceList : END");
                return null;
            }
            
            switch((MPosInterfaceType)interfaceType)
            {
                case MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH:
                    result = getBluetoothDevicesList();
                    break;

                case MPosInterfaceType.MPOS_INTERFACE_ETHERNET:
                    result = getEthernetDeviceList();
                    break;

                case  MPosInterfaceType.MPOS_INTERFACE_WIFI:
                    result = getWifiDevicesList();
                    break;

            }                

            MPosDebug.WriteLine("MposLookupImplementation getDeviceList : END");

            return result;
        }
        #endregion

    }
}
