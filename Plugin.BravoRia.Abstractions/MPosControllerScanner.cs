/*
 * A marker interface that adds no members to MPosControllerDevices, so a scanner controller can be
 * typed on its own.
 */
namespace Plugin.BravoRia.Abstractions
{
    public interface MPosControllerScanner : MPosControllerDevices
    {
    }
}
