/*
 * A marker interface that adds no members to MPosControllerDevices, so an RFID controller can be
 * typed on its own.
 */
namespace Plugin.BravoRia.Abstractions
{
    public interface MPosControllerRFID : MPosControllerDevices
    {
    }
}
