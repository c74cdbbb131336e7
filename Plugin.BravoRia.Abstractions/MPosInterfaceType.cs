/*
 * Connection interfaces valued as powers of two from 1 to 16, so each one sets a distinct bit.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosInterfaceType
    {
        MPOS_INTERFACE_WIFI = 1,
        MPOS_INTERFACE_ETHERNET = 2,
        MPOS_INTERFACE_BLUETOOTH = 4,
        MPOS_INTERFACE_BLE = 8,
        MPOS_INTERFACE_USB = 16
    }
}
