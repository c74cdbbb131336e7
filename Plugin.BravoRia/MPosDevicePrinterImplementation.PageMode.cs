/*
 * Switches the printer connection into and out of page mode and transaction mode, and refuses to
 * enter either one while the other is active. Both methods first check that the device is open and
 * that the requested value is a member of its enum. Either method throws rather than returning an
 * error code if the connection already has a mode flag set and the caller asks to enter a mode.
 * Each flag is set both on this object and on the connection. Turning a mode off awaits
 * clearBufferStored, and entering page mode first queues its command bytes into the stored buffer.
 */
using System;
using System.Threading.Tasks;
using System.Linq;

using Plugin.BravoRia.Abstractions;
using static Plugin.BravoRia.Abstractions.MPosStatic;
using static Plugin.BravoRia.Abstractions.MPosEnums;

namespace Plugin.BravoRia
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        public new async Task<int> setPagemode(int pageMode)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemode : START");
            int resultReturn;

            if ((this.IsOpen == false) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                return MPOSErrorCode.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation setPagemode : setPagemode = " + pageMode);
            // The value must equal one of MPosPageMode's defined members; any other integer
            // returns MPOS_FAIL_INVALID_PARAMETER before any flag changes.
            if (Enum.GetValues(typeof(MPosPageMode)).Cast<int>().Any<int>(x => x == pageMode) == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                return MPOSErrorCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            // A nonzero member means enter page mode and zero means leave it.
            bool convertPagemode = Convert.ToBoolean(pageMode);

            // Entering page mode while the connection is in transaction mode throws instead of
            // returning a code, so callers get an exception, not a result.
            if (convertPagemode == true && this._MPosConnection._TransactionModeInOut == true)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_TRANSACTION_ALREADY_IN");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                throw new Exception("TRANSACTION_MODE_ALREADY_IN");
            }

            // Re-entering page mode also throws, but turning it off is never refused, even when it
            // is already off, and still flushes.
            if (convertPagemode == true && this._MPosConnection._PageModeInOut == true)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : MPOS_PAGEMODE_ALREADY_IN");
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                throw new Exception("PAGE_MODE_ALREADY_IN");
            }

            this._PageModeInOut = convertPagemode;
            // The guards above read the connection's flag, not this object's, so the connection's
            // flag decides later checks.
            this._MPosConnection._PageModeInOut = convertPagemode;

            if (this._MPosConnection._PageModeInOut == true)
            {
                // Entering page mode only appends 0x1b 0x4c to the stored buffer and returns
                // success without awaiting anything.
                this._MPosConnection.setBufferStored(new byte[] { 0x1b, 0x4c }, true);
                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                return MPOSErrorCode.MPOS_SUCCESS;
            }
            else
            {
                // Turning page mode off appends 0x0c and then flushes, so the result of
                // clearBufferStored becomes this method's result.
                this._MPosConnection.setBufferStored(new byte[] { 0x0c }, true);

                resultReturn = await this._MPosConnection.clearBufferStored(this.DeviceID);

                MPosDebug.WriteLine("PrinterImplementation setPagemode : END");
                return resultReturn;
            }
        }

        public new async Task<int> setTransaction(int transactionMode)
        {
            MPosDebug.WriteLine("PrinterImplementation setTransaction : START", this._DebugId);
            int resultReturn;

            if ((this.IsOpen == false) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_FAIL_NO_OPEN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                return MPOSErrorCode.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation setTransaction : transactionMode = " + transactionMode, this._DebugId);
            // Same validation as page mode, but against MPosTransactionMode's members; an unknown
            // value returns MPOS_FAIL_INVALID_PARAMETER with both flags untouched.
            if (Enum.GetValues(typeof(MPosTransactionMode)).Cast<int>().Any<int>(x => x == transactionMode) == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_FAIL_INVALID_PARAMETER", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                return MPOSErrorCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            bool convertTransactionMode = Convert.ToBoolean(transactionMode);

            // Entering a transaction is refused while page mode is active on the connection,
            // mirroring the check in setPagemode.
            if (convertTransactionMode == true && this._MPosConnection._PageModeInOut == true)
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : MPOS_PAGEMODE_ALREADY_IN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                throw new Exception("PAGEMODE_ALREADY_IN");
            }

            if (convertTransactionMode == true && this._MPosConnection._TransactionModeInOut == true)
            {
                MPosDebug.WriteLine("PrinterImplementation transactionMode : MPOS_TRANSACTION_ALREADY_IN", this._DebugId);
                MPosDebug.WriteLine("PrinterImplementation transactionMode : END", this._DebugId);
                throw new Exception("TRANSACTION MODE ALREADY IN");
            }

            this._TransactionModeInOut = convertTransactionMode;
            this._MPosConnection._TransactionModeInOut = convertTransactionMode;

            // Entering transaction mode writes nothing to the buffer; only the flags change.
            if (this._MPosConnection._TransactionModeInOut == true)
            {
                MPosDebug.WriteLine("PrinterImplementation setTransaction : END", this._DebugId);
                return MPOSErrorCode.MPOS_SUCCESS;
            }
            else
            {
                // Turning transaction mode off flushes the stored buffer for this DeviceID and
                // returns that code, without appending any byte first as setPagemode does.
                resultReturn = await this._MPosConnection.clearBufferStored(this.DeviceID);

                MPosDebug.WriteLine("PrinterImplementation transactionMode : END", this._DebugId);
                return resultReturn;
            }
        }
    }
}
