/*
 * PDF417 error correction levels 0 to 8, where each value equals its level number.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosPDF417ECCLevel
    {
        ERR_CORR_0 = 0,
        ERR_CORR_1 = 1,
        ERR_CORR_2 = 2,
        ERR_CORR_3 = 3,
        ERR_CORR_4 = 4,
        ERR_CORR_5 = 5,
        ERR_CORR_6 = 6,
        ERR_CORR_7 = 7,
        ERR_CORR_8 = 8
    }
}
