namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Result codes of MPosResult under the names ResultCode.*, for files that import this class with "using static".
    /// </summary>
    internal static class MPosEnums
    {
        internal static class ResultCode
        {
            /// <summary>
            /// Only these three codes are mirrored here; other codes are read from MPosResult
            /// directly.
            /// </summary>
            public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
            public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
            public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        }
    }
}
