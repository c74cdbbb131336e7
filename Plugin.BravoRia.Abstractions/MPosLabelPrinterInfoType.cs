/*
 * The kinds of label printer information, numbered 0 to 5 with no gaps, one value for each item.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelPrinterInfoType
    {
        // ^PI4,n : n = the value
        MPOS_PRINTER_INFO_TYPE_POWER = 0,
        MPOS_PRINTER_INFO_TYPE_IPADDRESS = 1,
        MPOS_PRINTER_INFO_TYPE_BATTERIRY = 2,
        MPOS_PRINTER_INFO_TYPE_THERMISTOR = 3,
        MPOS_PRINTER_INFO_TYPE_RFID = 4,
        MPOS_PRINTER_INFO_TYPE_CUTTER = 5
    }
}
