/*
 * Where barcode text goes; BOTH (3) numerically equals ABOVE (1) OR BELOW (2).
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosBarcodeTextPosition
    {
        MPOS_BARCODE_TEXT_NONE = 0,
        MPOS_BARCODE_TEXT_ABOVE = 1,
        MPOS_BARCODE_TEXT_BELOW = 2,
        MPOS_BARCODE_TEXT_BOTH = 3
    }
}
