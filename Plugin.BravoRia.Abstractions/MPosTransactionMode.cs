/*
 * Whether the receipt printer's transaction mode is out (0) or in (1).
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosTransactionMode
    {
        MPOS_TRANSACTION_OUT = 0,
        MPOS_TRANSACTION_IN = 1
    }
}
