/*
 * Internal aliases of the MPosResult codes, each a compile-time constant equal to a shared code:
 * success is 0, and the write and generic failures are both 1000.
 */
namespace Plugin.BravoRia.Abstractions
{
    // The result codes of MPosResult under the names that the label printer's files use for them.

    internal static class MPosFunctionReturnCode
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_FAIL_WRITE = MPosResult.MPOS_FAIL_WRITE;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
    }

    /// <summary>
    /// These classes repeat the same values under other names, so a result from any of them
    /// compares equal to the matching MPosResult constant.
    /// </summary>
    internal static class Constants
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
    }

    internal static class MPosConst
    {
        public const int MPOS_FAIL = MPosResult.MPOS_FAIL;
    }

    internal static class MPosConstants
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
    }

    internal static class MPosDeviceResult
    {
        public const int SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int FAIL_WRITE = MPosResult.MPOS_FAIL_WRITE;
        /// <summary>
        /// FAIL_READ takes the generic MPOS_FAIL, which is 1000 like FAIL_WRITE, so the value alone
        /// cannot tell a read failure from a write failure.
        /// </summary>
        public const int FAIL_READ = MPosResult.MPOS_FAIL;
        public const int FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
    }
}
