/*
 * Adds configuration calls to the shared controller contract: device search and serial numbers. It
 * also covers the USB device and serial port settings for each device id. A custom device list is
 * kept by device type together with the vid and pid strings.
 */
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    public interface MPosControllerConfig : MPosControllerDevices
    {
        Task<int[]> searchDevices();
        Task<string> getBgateSerialNumber();
        Task<string> getUSBDevice(int deviceId);
        Task<string> getCustomDevices(int deviceType);
        Task<int[]> getSerialConfiguration(int deviceId);
        Task<int> setSerialConfiguration(int deviceId, int baudRate, int dataBit, int stopBit, int parityBit, int flowControl);
        Task<int> addCustomDevice(int deviceType, string vid, string pid);
        Task<int> deleteCustomDevice(int deviceType, string vid, string pid);
        Task<int> reInitCustomDeviceType(int deviceType);
        Task<string> getSerialNumber(int deviceId);
    }
}
