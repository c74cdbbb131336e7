/*
 * Baud rates stored as indexes 0 to 7, not as the rates themselves; for example, 9600 baud is 2.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosBaudRateType
    {
        MPOS_BAUDRATE_2400 = 0,
        MPOS_BAUDRATE_4800 = 1,
        MPOS_BAUDRATE_9600 = 2,
        MPOS_BAUDRATE_19200 = 3,
        MPOS_BAUDRATE_38400 = 4,
        MPOS_BAUDRATE_57600 = 5,
        MPOS_BAUDRATE_115200 = 6,
        MPOS_BAUDRATE_230400 = 7
    }
}
