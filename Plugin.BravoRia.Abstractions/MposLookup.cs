/*
 * A contract for finding printers. refreshDevicesList and requestPairing run asynchronously and
 * return an int result, while the list getters return observable collections of
 * MposConnectionInformation for each interface, or for an interfaceType number.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    public interface MposLookup
    {
        Task<int> requestPairing(string printerName, string pinCode, int timeout = 5);
        Task<int> refreshDevicesList(int interfaceType, int timeout = 3);
        ObservableCollection<MposConnectionInformation> getBluetoothDevicesList();
        ObservableCollection<MposConnectionInformation> getEthernetDeviceList();
        ObservableCollection<MposConnectionInformation> getWifiDevicesList();
        ObservableCollection<MposConnectionInformation> getDeviceList(int interfaceType);
    }
}
