/*
 * A marker interface that adds no members to MPosControllerDevices, so a scale controller can be
 * typed on its own.
 */
namespace Plugin.BravoRia.Abstractions
{
    public interface MPosControllerScale : MPosControllerDevices
    {
    }
}
