/*
 * Data bit settings as indexes: 7 bits is 0, 8 bits is 1.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosDataBitType
    {
        MPOS_DATABIT_7 = 0,
        MPOS_DATABIT_8 = 1
    }
}
