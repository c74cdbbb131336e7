/*
 * RFID transponder protocols for the label printer; numbering starts at 1, so the default value
 * zero is not a member.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelRfidTransponderType
    {
        // Type of RFID tag (1 ~ 5)
        MPOS_LABEL_RFID_TYPE_EPC_CLASS0 = 1,
        MPOS_LABEL_RFID_TYPE_EPC_CLASS0_PLUS = 2,
        MPOS_LABEL_RFID_TYPE_EPC_CLASS1 = 3,
        MPOS_LABEL_RFID_TYPE_EPC_CLASS1_GEN2 = 4,
        MPOS_LABEL_RFID_TYPE_ISO18000_6B = 5
    }
}
