/*
 * 1D barcode symbologies for the label printer, numbered 0 to 16. This is a different numbering
 * from the m codes 65 to 73 that MPosEscPosCmdBuilderHelper sends for receipt barcodes.
 */
namespace Plugin.BravoRia
{
    internal enum BarcodeSpecification1D
    {
        CODE39 = 0,
        CODE128 = 1,
        I2OF5 = 2,
        CODABAR = 3,
        CODE93 = 4,
        UPC_A = 5,
        UPC_E = 6,
        EAN13 = 7,
        EAN8 = 8,
        EAN128 = 9,
        CODE11 = 10,
        PLANET = 11,
        INDUSTRIAL_2OF5 = 12,
        STANDARD_2OF5 = 13,
        LOGMARS = 14,
        UPC_EAN_EXTENSIONS = 15,
        POSTNET = 16
    }
}
