/*
 * Looks up a Bluetooth RFCOMM device by host name and reports its connection state, its access
 * permission or its id. Each public method awaits the same device collection from
 * MposRfcommDeviceWatcher and picks the first entry whose DeviceInformation.Id contains the host
 * name in all-lowercase or all-uppercase form. Nothing is cached between calls, so each call
 * enumerates again. The two check methods default to true when the collection is null or no device
 * matches, while getRfcommId returns null in those cases.
 */
using Plugin.BravoRia.Abstractions;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

namespace Plugin.BravoRia
{
    internal class MPosRfcommBluetoothHelper
    {
        /// <summary>
        /// Resolves to the device's IsConnected property when it can be read, and to true
        /// otherwise; a null hostName throws at ToLower.
        /// </summary>
        public static async Task<bool> checkRfcommConnection(string hostName)
        {
            bool ret = true;
            MPosDebug.WriteLine("checkRfcommConnection : START");
            var resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();
            if (resultCollection == null)
            {
                MPosDebug.WriteLine("checkRfcommConnection : resultCollection is null");
                MPosDebug.WriteLine("checkRfcommConnection : END");
                return ret;
            }

            // Only the two case forms are tried, so "00:11:aa" looks for "00:11:aa" and
            // "00:11:AA", and an Id holding "00:11:Aa" matches neither.
            MPosRfcommDevice bluetoothRfcomm = resultCollection.ToArray().Where(c => c.DeviceInformation.Id.Contains(hostName.ToLower()) || c.DeviceInformation.Id.Contains(hostName.ToUpper())).FirstOrDefault();
            if (bluetoothRfcomm != null)
            {
                MPosDebug.WriteLine("checkRfcommConnection : rfcommInfoDisp.Id = " + bluetoothRfcomm.Id);
                // Requesting the property key here makes CreateFromIdAsync load
                // System.Devices.Aep.IsConnected into Properties, which the next line reads.
                DeviceInformation rfcommInfo = await DeviceInformation.CreateFromIdAsync(bluetoothRfcomm.Id, new[] { "System.Devices.Aep.IsConnected" });
                var kvp = rfcommInfo.Properties.FirstOrDefault(p => p.Key == "System.Devices.Aep.IsConnected");
                // A missing key gives a default pair with a null Value, and a non-bool value also
                // casts to null, so either case keeps the earlier true.
                ret = kvp.Value as bool? ?? ret;
            }

            MPosDebug.WriteLine("checkRfcommConnection : isConnected = " + ret);

            MPosDebug.WriteLine("checkRfcommConnection : END");
            return ret;
        }

        /// <summary>
        /// Resolves to false only when the device is found and its current access status is
        /// DeniedByUser; every other status, including DeniedBySystem, falls through to true.
        /// </summary>
        public static async Task<bool> checkBluetoothPermission(string hostName)
        {
            bool ret = true;
            MPosDebug.WriteLine("checkBluetoothPermission : START");
            var resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();
            if (resultCollection == null)
            {
                MPosDebug.WriteLine("checkBluetoothPermission : resultCollection is null");
                MPosDebug.WriteLine("checkBluetoothPermission : END");
                return ret;
            }

            MPosDebug.WriteLine("checkBluetoothPermission : resultCollection.Count = " + resultCollection.Count);

            MPosRfcommDevice bluetoothRfcomm = resultCollection.ToArray().Where(c => c.DeviceInformation.Id.Contains(hostName.ToLower()) || c.DeviceInformation.Id.Contains(hostName.ToUpper())).FirstOrDefault();
            if (bluetoothRfcomm != null)
            {
                // CurrentStatus is read synchronously from the access information for the matched
                // device's Id.
                var accessStatus = DeviceAccessInformation.CreateFromId(bluetoothRfcomm.Id).CurrentStatus;
                MPosDebug.WriteLine("checkBluetoothPermission: accessStatus = " + accessStatus);
                switch (accessStatus)
                {
                    case Windows.Devices.Enumeration.DeviceAccessStatus.DeniedByUser:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.DeniedByUser");
                        MPosDebug.WriteLine("checkBluetoothPermission: END");
                        return false;
                    case Windows.Devices.Enumeration.DeviceAccessStatus.Allowed:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.Allowed");
                        break;
                    case Windows.Devices.Enumeration.DeviceAccessStatus.Unspecified:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.Unspecified");
                        break;
                    case Windows.Devices.Enumeration.DeviceAccessStatus.DeniedBySystem:
                        MPosDebug.WriteLine("checkBluetoothPermission: DeviceAccessStatus.DeniedBySystem");
                        break;
                }
            }

            MPosDebug.WriteLine("checkBluetoothPermission : END");

            return ret;
        }

        /// <summary>
        /// Gives the Id of the first matching device, or null when the collection is null or
        /// nothing matches, so callers need a null check before using it.
        /// </summary>
        public static async Task<string> getRfcommId(string hostName)
        {
            string ret = null;
            MPosDebug.WriteLine("getRfcommId : START");
            var resultCollection = await MposRfcommDeviceWatcher.getRfcommDeviceCollection();
            if (resultCollection == null)
            {
                MPosDebug.WriteLine("getRfcommId : resultCollection is null");
                MPosDebug.WriteLine("getRfcommId : END");
                return ret;
            }

            MPosDebug.WriteLine("getRfcommId : resultCollection.Count = " + resultCollection.Count);

            MPosRfcommDevice bluetoothRfcomm = resultCollection.ToArray().Where(c => c.DeviceInformation.Id.Contains(hostName.ToLower()) || c.DeviceInformation.Id.Contains(hostName.ToUpper())).FirstOrDefault();
            if (bluetoothRfcomm != null)
            {
                // The returned Id is the one the other two methods pass to the Windows device
                // APIs, not DeviceInformation.Id used for matching.
                ret = bluetoothRfcomm.Id;
            }
            MPosDebug.WriteLine("getRfcommId : END");

            return ret;
        }
    }
}
