/*
 * A single special width value, ASIS, set to the negative number -2.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosImageWidth
    {
        MPOS_IMAGE_WIDTH_ASIS = -2
    }
}
