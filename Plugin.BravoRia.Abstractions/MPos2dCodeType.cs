/*
 * Numeric codes for two-dimensional barcode symbologies: the PDF417 and QR variants.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPos2dCodeType
    {
        MPOS_BARCODE_PDF417 = 201,
        MPOS_BARCODE_PDF417_SIMPLIFIED = 202,
        MPOS_BARCODE_QRCODE_MODEL1 = 204,
        MPOS_BARCODE_QRCODE_MODEL2 = 205
    }
}
