/*
 * The four print directions in page mode, numbered 0 to 3.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosPageModeDirection
    {
        LEFT_TO_RIGHT = 0,
        BOTTOM_TO_TOP = 1,
        RIGHT_TO_LEFT = 2,
        TOP_TO_BOTTOM = 3
    }
}
