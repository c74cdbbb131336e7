/*
 * Data encodings for RFID writes, each stored as the character code of its letter.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelRfidDataType
    {
        // ">RFW," data type letter
        DataType_Ascii = 'A',
        DataType_Hex = 'H',
        DataType_Utf8 = 'U',
        DataType_Serial = 'S'
    }
}
