/*
 * Serial flow control: none (0) or hardware flow (1).
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosFlowControlType
    {
        MPOS_FLOWCONTROL_NONE = 0,
        MPOS_FLOWCONTROL_HWFLOW = 1
    }
}
