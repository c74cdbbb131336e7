/*
 * QR Code error correction levels, each stored as its letter L, M, Q or H.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosQRCodeECCLevel
    {
        MPOS_QR_CODE_ECC_LEVEL_L = 'L',
        MPOS_QR_CODE_ECC_LEVEL_M = 'M',
        MPOS_QR_CODE_ECC_LEVEL_Q = 'Q',
        MPOS_QR_CODE_ECC_LEVEL_H = 'H'
    }
}
