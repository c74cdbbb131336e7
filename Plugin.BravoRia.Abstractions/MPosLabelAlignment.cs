/*
 * Label alignment codes. Unlike MPosAlignment, right is 1 and center is 2.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelAlignment
    {
        MPOS_LABEL_ALIGNMENT_LEFT = 0,
        MPOS_LABEL_ALIGNMENT_RIGHT = 1,
        MPOS_LABEL_ALIGNMENT_CENTER = 2
    }
}
