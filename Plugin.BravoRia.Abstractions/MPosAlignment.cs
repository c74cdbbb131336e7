/*
 * Horizontal alignment codes, with DEFAULT at -1 below the three positions.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosAlignment
    {
        MPOS_ALIGNMENT_DEFAULT = -1,
        MPOS_ALIGNMENT_LEFT = 0,
        MPOS_ALIGNMENT_CENTER = 1,
        MPOS_ALIGNMENT_RIGHT = 2
    }
}
