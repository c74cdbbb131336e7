/*
 * Four error correction levels from low (0) to high (3), unlike MPosQRCodeECCLevel, whose values
 * are letters.
 */
namespace Plugin.BravoRia
{
    internal enum ErrorCorrectionLevel
    {
        LOW = 0,
        MEDIUM = 1,
        QUARTILE = 2,
        HIGH = 3
    }
}
