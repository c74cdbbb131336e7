/*
 * Declares one call that builds a controller for a device type.
 */
namespace Plugin.BravoRia.Abstractions
{
    public interface IMPosDeviceFactory
    {
        MPosControllerDevices createDevice(MPosDeviceType deviceType);
    }
}
