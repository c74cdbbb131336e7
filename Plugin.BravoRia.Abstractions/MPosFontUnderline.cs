/*
 * Underline setting: none (0), or levels 1 and 2.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosFontUnderline
    {
        MPOS_FONT_UNDERLINE_NONE = 0,
        MPOS_FONT_UNDERLINE_1 = 1,
        MPOS_FONT_UNDERLINE_2 = 2
    }
}
