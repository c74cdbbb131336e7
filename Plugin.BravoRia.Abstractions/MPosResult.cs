/*
 * The plug-in's result codes are defined once in MPosResult, and many small internal classes give
 * the same numbers under the names each controller's files use. Every alias is a const initialized
 * from MPosResult, so a change there reaches all aliases when they are compiled, while code
 * already compiled against a public const keeps the old value. Several names share one number, so
 * compare a result by its value; it cannot be read back as a single name.
 */
namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Result codes of the plug-in's calls.
    /// </summary>
    public static class MPosResult
    {
        /// <summary>
        /// Success is 0 under two names. Every failure code is 1000 or above, so MPOS_ALREADY_OPEN
        /// (1) is not in the failure range.
        /// </summary>
        public const int MPOS_SUCCESS = 0;
        public const int MPOS_OK = 0;
        public const int MPOS_ALREADY_OPEN = 1;
        /// <summary>
        /// Five names share 1000, the generic failure, so a 1000 result cannot tell a write failure
        /// from an internal, SDK or device failure.
        /// </summary>
        public const int MPOS_FAIL = 1000;
        public const int MPOS_FAIL_WRITE = 1000;
        public const int MPOS_FAIL_INTERNAL = 1000;
        public const int MPOS_FAIL_SDK = 1000;
        public const int MPOS_FAIL_DEVICE_FAILURE = 1000;
        /// <summary>
        /// The codes 1001, 1003 and 1004 each have two names: already open, not supported and
        /// invalid parameter.
        /// </summary>
        public const int MPOS_FAIL_OPENED = 1001;
        public const int MPOS_FAIL_ALREADY_OPEN = 1001;
        public const int MPOS_FAIL_NO_OPEN = 1002;
        public const int MPOS_FAIL_NOT_SUPPORT = 1003;
        public const int MPOS_NOSUPPORT = 1003;
        public const int MPOS_FAIL_INVALID_PARAMETER = 1004;
        public const int MPOS_INVALID_PARAM = 1004;
        /// <summary>
        /// MPOS_FAIL_CONNECT and MPOS_FAIL_ALREADY_USED are both 1006, and the aliases below also
        /// map no-such-device, device-not-found and interface failures onto 1006.
        /// </summary>
        public const int MPOS_FAIL_CONNECT = 1006;
        public const int MPOS_FAIL_ALREADY_USED = 1006;
        public const int MPOS_FAIL_FILE_NOT_FOUND = 1008;
        public const int MPOS_FAIL_SET_STATUS = 1009;
        public const int MPOS_FAIL_GET_STATUS = 1010;
        public const int MPOS_FAIL_CLOSE = 1015;
        /// <summary>
        /// MPOS_FAIL_TIMEOUT (1016) is a code of its own, while MPosErrorCode maps its write
        /// timeout to 1000 instead.
        /// </summary>
        public const int MPOS_FAIL_TIMEOUT = 1016;
        public const int MPOS_FAIL_OPEN = 1020;
        public const int MPOS_FAIL_ILLEGAL = 1022;
        /// <summary>
        /// Codes from 5000 up: no printer, no permission (5001, which the unauthorized,
        /// access-denied and write-permission aliases reuse) and image failure.
        /// </summary>
        public const int MPOS_FAIL_NO_PRINTER = 5000;
        public const int MPOS_FAIL_NO_PERMISSION = 5001;
        public const int MPOS_FAIL_IMAGE = 5003;
        /// <summary>
        /// -1 is a device id, not a result, and it is the only negative constant here.
        /// </summary>
        public const int MPOS_ALL_DEVICE_ID = -1;
        /// <summary>
        /// The connection statuses are uint, not int: online is 0 and offline is 8. Every status
        /// and message alias below copies one of these two values.
        /// </summary>
        public const uint MPOS_STATUS_ONLINE = 0;
        public const uint MPOS_STATUS_OFFLINE = 8;
    }

    // The same codes under the names that each controller uses for them.

    internal static class MPosControllerMSRCommandResult
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_ALREADY_OPEN = MPosResult.MPOS_ALREADY_OPEN;
        public const int MPOS_FAIL_FATAL_ERROR = MPosResult.MPOS_FAIL;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int MPOS_FAIL_NO_SUCH_DEVICE = MPosResult.MPOS_FAIL_CONNECT;
    }

    /// <summary>
    /// Connection and device status share the same two values, so CONNECTION_OFFLINE equals
    /// STATUS_OFFLINE (8).
    /// </summary>
    internal static class MPosStatus
    {
        public const uint CONNECTION_ONLINE = MPosResult.MPOS_STATUS_ONLINE;
        public const uint CONNECTION_OFFLINE = MPosResult.MPOS_STATUS_OFFLINE;
        public const uint STATUS_ONLINE = MPosResult.MPOS_STATUS_ONLINE;
        public const uint STATUS_OFFLINE = MPosResult.MPOS_STATUS_OFFLINE;
    }

    internal static class MPosController
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
    }

    /// <summary>
    /// MPOS_OK is 0, the same as MPOS_SUCCESS. Send failures report the write code 1000, and
    /// unsupported calls report 1003.
    /// </summary>
    internal static class MPosResults
    {
        public const int MPOS_OK = MPosResult.MPOS_SUCCESS;
        public const int MPOS_ALREADY_OPEN = MPosResult.MPOS_ALREADY_OPEN;
        public const int MPOS_FAIL_CONNECT = MPosResult.MPOS_FAIL_CONNECT;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        public const int MPOS_FAIL_NOT_SUPPORTED = MPosResult.MPOS_FAIL_NOT_SUPPORT;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int MPOS_FAIL_SEND = MPosResult.MPOS_FAIL_WRITE;
    }

    internal static class MPosErrCode
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_ALREADY_OPEN = MPosResult.MPOS_ALREADY_OPEN;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
    }

    /// <summary>
    /// MPOS_FAIL and MPOS_FAIL_SYSTEM are both 1000, and MPOS_FAIL_INTERFACE is 1006.
    /// </summary>
    internal static class FuncResult
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_ALREADY_OPEN = MPosResult.MPOS_ALREADY_OPEN;
        public const int MPOS_FAIL = MPosResult.MPOS_FAIL;
        public const int MPOS_FAIL_INTERFACE = MPosResult.MPOS_FAIL_CONNECT;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int MPOS_FAIL_SYSTEM = MPosResult.MPOS_FAIL;
    }

    internal static class MPosDeviceStatus
    {
        public const uint MPOS_DEV_CONNECTION_ONLINE = MPosResult.MPOS_STATUS_ONLINE;
        public const uint MPOS_DEV_CONNECTION_OFFLINE = MPosResult.MPOS_STATUS_OFFLINE;
    }

    /// <summary>
    /// The connected and disconnected message ids reuse the status values 0 and 8 rather than
    /// having numbers of their own.
    /// </summary>
    internal static class EmMPosMessageID
    {
        public const uint MPM_CONNECTED = MPosResult.MPOS_STATUS_ONLINE;
        public const uint MPM_DISCONNECTED = MPosResult.MPOS_STATUS_OFFLINE;
    }

    internal static class MPosConnectionStatus
    {
        public const uint CONNECTION_STATUS_NORMAL = MPosResult.MPOS_STATUS_ONLINE;
        public const uint CONNECTION_STATUS_DISCONNECT = MPosResult.MPOS_STATUS_OFFLINE;
    }

    /// <summary>
    /// An unrecognized command maps to not supported (1003), and a write timeout maps to the write
    /// code 1000 rather than 1016.
    /// </summary>
    internal static class MPosErrorCode
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        public const int MPOS_FAIL_FILE_NOT_FOUND = MPosResult.MPOS_FAIL_FILE_NOT_FOUND;
        public const int MPOS_FAIL_UNRECOGNIZED_COMMAND = MPosResult.MPOS_FAIL_NOT_SUPPORT;
        public const int MPOS_FAIL_WRITE_PERMISSION = MPosResult.MPOS_FAIL_NO_PERMISSION;
        public const int MPOS_FAIL_WRITE_TIMEOUT = MPosResult.MPOS_FAIL_WRITE;
    }

    internal static class MPosConstant
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_ALREADY_OPEN = MPosResult.MPOS_ALREADY_OPEN;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
    }

    /// <summary>
    /// MPOS_FAIL_BROKEN is a uint equal to the offline status 8, not a code in the 1000 range, so
    /// it matches status values, not failure results.
    /// </summary>
    internal static class MPOSResponseCode
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_ALREADY_OPEN = MPosResult.MPOS_ALREADY_OPEN;
        public const uint MPOS_FAIL_BROKEN = MPosResult.MPOS_STATUS_OFFLINE;
        public const int MPOS_FAIL_CONNECTED_FAILED = MPosResult.MPOS_FAIL_CONNECT;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        public const int MPOS_FAIL_NOT_SUPPORTED = MPosResult.MPOS_FAIL_NOT_SUPPORT;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
        public const int MPOS_FAIL_WRITE = MPosResult.MPOS_FAIL_WRITE;
    }

    /// <summary>
    /// MPOS_FAIL_IO is the write code 1000, and MPOS_FAIL_ALREADY_USED is 1006.
    /// </summary>
    internal static class MPosError
    {
        public const int MPOS_SUCCESS = MPosResult.MPOS_SUCCESS;
        public const int MPOS_ALREADY_OPEN = MPosResult.MPOS_ALREADY_OPEN;
        public const int MPOS_FAIL_ALREADY_USED = MPosResult.MPOS_FAIL_ALREADY_USED;
        public const int MPOS_FAIL_INVALID_PARAMETER = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        public const int MPOS_FAIL_IO = MPosResult.MPOS_FAIL_WRITE;
        public const int MPOS_FAIL_NO_OPEN = MPosResult.MPOS_FAIL_NO_OPEN;
    }

    /// <summary>
    /// The same codes under mixed-case names: Fail is 1000 and Fail_Device_Not_Found is 1006.
    /// </summary>
    internal static class MPosFunctionResultCode
    {
        public const int Success = MPosResult.MPOS_SUCCESS;
        public const int Already_Open = MPosResult.MPOS_ALREADY_OPEN;
        public const int Fail = MPosResult.MPOS_FAIL;
        public const int Fail_Device_Not_Found = MPosResult.MPOS_FAIL_CONNECT;
        public const int Fail_Invalid_Parameter = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        public const int Fail_No_Open = MPosResult.MPOS_FAIL_NO_OPEN;
    }
}
