/*
 * Command modes BGATE (0) and DIRECT (1), exposed through IMPosConnection._CommandMode.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosCommandMode
    {
        MPOS_COMMAND_MODE_BGATE = 0,
        MPOS_COMMAND_MODE_DIRECT = 1
    }
}
