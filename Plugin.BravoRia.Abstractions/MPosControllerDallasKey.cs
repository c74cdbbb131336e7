/*
 * A marker interface that adds no members to MPosControllerDevices, so a Dallas key controller can
 * be typed on its own.
 */
namespace Plugin.BravoRia.Abstractions
{
    public interface MPosControllerDallasKey : MPosControllerDevices
    {
    }
}
