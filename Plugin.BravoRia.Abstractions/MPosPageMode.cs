/*
 * Whether the receipt printer is out of page mode (0) or in it (1).
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosPageMode
    {
        MPOS_PAGE_MODE_OUT = 0,
        MPOS_PAGE_MODE_IN = 1
    }
}
