/*
 * Font choices A, B and C, as 0 to 2.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosFontType
    {
        MPOS_FONT_TYPE_A = 0x00,
        MPOS_FONT_TYPE_B = 0x01,
        MPOS_FONT_TYPE_C = 0x02
    }
}
