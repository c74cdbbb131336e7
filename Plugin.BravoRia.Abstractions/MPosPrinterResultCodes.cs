/*
 * Internal aliases that map the receipt printer's code names onto MPosResult values, so each
 * constant is fixed at compile time and equals a shared code.
 */
namespace Plugin.BravoRia.Abstractions
{
    // The result codes of MPosResult under the names that the receipt printer's files use for them.

    internal static class MPosDeviceErrorCode
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_ALREADY_OPEN = MPosResult.MPOS_ALREADY_OPEN;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        /// <summary>
        /// A print failure reports the write code, 1000.
        /// </summary>
        public const int MPOS_FAIL_PRINT = MPosResult.MPOS_FAIL_WRITE;
    }

    internal static class HResult
    {
        public const int SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        /// <summary>
        /// A communication failure reports the write code 1000, and an unauthorized call reports
        /// the permission code 5001.
        /// </summary>
        public const int MPOS_FAIL_COMMUNICATION = MPosResult.MPOS_FAIL_WRITE;
        public const int MPOS_FAIL_UNAUTHORIZED = MPosResult.MPOS_FAIL_NO_PERMISSION;
        public const int MPOS_FAIL_FILE_NOT_FOUND = MPosResult.MPOS_FAIL_FILE_NOT_FOUND;
    }

    internal static class DEFEnum
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_ERROR_WRITE = MPosResult.MPOS_FAIL_WRITE;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        /// <summary>
        /// Access denied maps to 5001 and file not found maps to 1008, the same values as the
        /// HResult names above.
        /// </summary>
        public const int MPOS_FAIL_ACCESS_DENIED = MPosResult.MPOS_FAIL_NO_PERMISSION;
        public const int MPOS_FAIL_FILENOTFOUND = MPosResult.MPOS_FAIL_FILE_NOT_FOUND;
        /// <summary>
        /// These two are not result codes: 0 selects no bitmap dithering, and 3000 is the default
        /// write time, stored as a uint.
        /// </summary>
        public const int MPOS_PRINTER_BITMAP_DITHERING_NONE = 0;
        public const uint MPOS_PRINTER_WRITE_TIME_DEFAULT = 3000;
    }

    internal static class MPOSErrorCode
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
    }

    internal static class MPosDefine
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
    }

    internal static class MPosEnum
    {
        public const int MPOS_FAIL_ILLEGAL = MPosResult.MPOS_FAIL_ILLEGAL;
    }
}
