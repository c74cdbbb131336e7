/*
 * Numeric codes for one-dimensional barcode symbologies. JAN8/EAN8 and JAN13/EAN13 are aliases,
 * each pair sharing one value, so either name gives the same number.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPos1dCodeType
    {
        MPOS_BARCODE_UPCA = 101,
        MPOS_BARCODE_UPCE = 102,
        MPOS_BARCODE_JAN8 = 103,
        MPOS_BARCODE_EAN8 = 103,
        MPOS_BARCODE_JAN13 = 104,
        MPOS_BARCODE_EAN13 = 104,
        MPOS_BARCODE_ITF = 106,
        MPOS_BARCODE_CODABAR = 107,
        MPOS_BARCODE_CODE39 = 108,
        MPOS_BARCODE_CODE93 = 109,
        MPOS_BARCODE_CODE128 = 110
    }
}
