namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Named by the printer and the label printer through "using static": the label printer reads ResultCode from it.
    /// </summary>
    internal static class MPosEnums
    {
        internal static class ResultCode
        {
            public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
            public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
            public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        }
    }
}
