/*
 * Two page markers for Bgate multi-connection paging: START is 0 and END is 1.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum BgateMultiConnectionPage
    {
        START = 0,
        END = 1
    }
}
