/*
 * Font height steps 0 to 7, kept in the low bits. ORing one with an MPosFontSizeWidth value fits
 * both in a byte: WIDTH_2 | HEIGHT_3 is 0x23.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosFontSizeHeight
    {
        MPOS_FONT_SIZE_HEIGHT_0 = 0,
        MPOS_FONT_SIZE_HEIGHT_1 = 1,
        MPOS_FONT_SIZE_HEIGHT_2 = 2,
        MPOS_FONT_SIZE_HEIGHT_3 = 3,
        MPOS_FONT_SIZE_HEIGHT_4 = 4,
        MPOS_FONT_SIZE_HEIGHT_5 = 5,
        MPOS_FONT_SIZE_HEIGHT_6 = 6,
        MPOS_FONT_SIZE_HEIGHT_7 = 7
    }
}
