/*
 * Three read modes for a Bgate device, with the fixed integer values 0, 1 and 2.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum BgateDeviceReadMode
    {
        ONETIME = 0,
        AUTO_ENABLE = 1,
        AUTO_DISABLE = 2
    }
}
