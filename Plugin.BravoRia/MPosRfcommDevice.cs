/*
 * Wraps a Windows DeviceInformation found by enumeration and exposes its Id as this device's
 * identifier.
 */
using Windows.Devices.Enumeration;

namespace Plugin.BravoRia
{
    class MPosRfcommDevice
    {
        public MPosRfcommDevice(DeviceInformation deviceInformation)
        {
            DeviceInformation = deviceInformation;
        }

        public DeviceInformation DeviceInformation { get; private set; }

        public string Id
        {
            get { return DeviceInformation.Id; }
        }
    }
}
