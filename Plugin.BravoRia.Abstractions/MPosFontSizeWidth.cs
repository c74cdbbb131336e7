/*
 * Font width steps 0 to 7 in the high nibble, each step adding 0x10, so WIDTH_3 is 0x30. They
 * never overlap the height bits.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosFontSizeWidth
    {
        MPOS_FONT_SIZE_WIDTH_0 = 0x00,
        MPOS_FONT_SIZE_WIDTH_1 = 0x10,
        MPOS_FONT_SIZE_WIDTH_2 = 0x20,
        MPOS_FONT_SIZE_WIDTH_3 = 0x30,
        MPOS_FONT_SIZE_WIDTH_4 = 0x40,
        MPOS_FONT_SIZE_WIDTH_5 = 0x50,
        MPOS_FONT_SIZE_WIDTH_6 = 0x60,
        MPOS_FONT_SIZE_WIDTH_7 = 0x70
    }
}
