/*
 * Sends label-printer settings over the shared `_MPosConnection`. Each setter except
 * `setTransaction` follows the same path: it checks `IsOpen`, validates or clamps its arguments,
 * builds an ASCII command ending in CR LF, and writes it to `DeviceID` with a 3000 timeout. The
 * write count is then turned into an `MPosFunctionReturnCode`. `setTransaction` writes no command;
 * instead it switches the transaction flag on both this object and the connection, and clears the
 * connection's stored data when leaving transaction mode. Every method returns `MPOS_FAIL_NO_OPEN`
 * before touching the connection if the printer is not open.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Foundation.Collections;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Sends the "ST" command followed by the single printing-type character. It returns
        /// `MPOS_FAIL_NO_OPEN`, `MPOS_FAIL_INVALID_PARAMETER` or `MPOS_FAIL_WRITE` on the matching
        /// failure, and `MPOS_SUCCESS` otherwise.
        /// </summary>
        public async Task<int> setPrintingType(char printingType)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : printingType = " + printingType.ToString());

            //Open Check Failed
            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : END");
                return MPosFunctionReturnCode.MPOS_FAIL_NO_OPEN;
            }

            //Input Parameter Check Failed
            if (!Enum.GetValues(typeof(MPosLabelPrintingType)).Cast<int>().Any(x => x == printingType))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setPrintingType : END");
                return MPosFunctionReturnCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            var printCommand = "ST" + printingType.ToString();
            // `writeAsync` returns the number of bytes written, which is logged below. Only a
            // count above zero is treated as success.
            int result = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setPrintingType : written bytes = " + result.ToString());
            MPosDebug.WriteLine("PrinterImplementation setPrintingType : END");

            //Write Failed
            if (result <= 0)
            {
                return MPosFunctionReturnCode.MPOS_FAIL_WRITE;
            }

            return MPosFunctionReturnCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// Sends the "&gt;RFZ" command carrying the current and new access and kill passwords in
        /// one quoted, comma-separated field. The passwords are passed through as given, with no
        /// length or format check.
        /// </summary>
        public async Task<int> setRFIDPassword(string oldAccessPwd, string oldKillPwd, string newAccessPwd, string newKillPwd)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : START");
            // Only asterisks are logged, so none of the four password values reach the debug
            // output from this method.
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : oldAccessPwd = ****, oldKillPwd = ****, newAccessPwd = ****, newKillPwd = ****");

            //Open Check Failed
            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : END");
                return MPosFunctionReturnCode.MPOS_FAIL_NO_OPEN;
            }

            // The built command has the form >RFZ,'oldAccess,oldKill,newAccess,newKill' followed
            // by CR LF. The single quotes wrap all four values together.
            var printCommand = ">RFZ,";
            printCommand += "'" + oldAccessPwd + ",";
            printCommand += oldKillPwd + ",";
            printCommand += newAccessPwd + ",";
            printCommand += newKillPwd + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPassword : printCommand = >RFZ,'****,****,****,****'");

            int result = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setRFIDPassword : written bytes = " + result.ToString());
            MPosDebug.WriteLine("PrinterImplementation setRFIDPassword : END");
            if (result <= 0)
            {
                return MPosFunctionReturnCode.MPOS_FAIL_WRITE;
            }

            return MPosFunctionReturnCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// Sends the "&gt;RFTP" command with a signed position value. Any integer is accepted; no
        /// range is applied.
        /// </summary>
        public async Task<int> setRFIDPosition(int transPosition)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : transPosition = " + transPosition.ToString());

            //Open Check Failed
            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : END");
                return MPosFunctionReturnCode.MPOS_FAIL_NO_OPEN;
            }

            var printCommand = ">RFTP,";
            // A negative position is negated and written with an explicit minus sign. For example,
            // -5 becomes ">RFTP,-5", while 12 becomes ">RFTP,12".
            if (0 <= transPosition)
            {
                printCommand += transPosition.ToString();
            }
            else
            {
                transPosition *= -1;
                printCommand += "-" + transPosition.ToString();
            }
            printCommand += "\r\n";
            // The logged text includes the trailing CR LF, because it is appended to the command
            // before logging.
            MPosDebug.WriteLine("LabelPrinterImplementation setRFIDPosition : printCommand = " + printCommand);


            int result = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setRFIDPosition : written bytes = " + result.ToString());
            MPosDebug.WriteLine("PrinterImplementation setRFIDPosition : END");
            if (result <= 0)
            {
                return MPosFunctionReturnCode.MPOS_FAIL_WRITE;
            }

            return MPosFunctionReturnCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// Sends "SS" followed by the speed number.
        /// </summary>
        public async Task<int> setSpeed(int speed)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : speed = " + speed.ToString());

            //Open Check Failed
            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setSpeed : END");
                return MPosFunctionReturnCode.MPOS_FAIL_NO_OPEN;
            }

            //Parameter Check
            if (speed < 0) speed = 0;

            var printCommand = "SS";
            printCommand += speed.ToString();
            int result = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setSpeed : written bytes = " + result.ToString());
            MPosDebug.WriteLine("PrinterImplementation setSpeed : END");

            //Write Failed
            if (result <= 0)
            {
                return MPosFunctionReturnCode.MPOS_FAIL_WRITE;
            }

            return MPosFunctionReturnCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// Enters or leaves transaction mode without writing a printer command. The value must be
        /// one of the `MPosTransactionMode` values; any nonzero value means "enter".
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : START");

            //Open Check
            if (!this.IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");
                return MPosFunctionReturnCode.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation setTransaction : transactionMode = " + transactionMode.ToString());

            if (!Enum.GetValues(typeof(MPosTransactionMode)).Cast<int>().Any(x => x == transactionMode))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");
                return MPosFunctionReturnCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            // `Convert.ToBoolean` maps 0 to false and any other integer to true. Since the value
            // has already passed the enum check, only enum values reach this conversion.
            Boolean transactionModeInOut = Convert.ToBoolean(transactionMode);
            // Entering while the connection is already in transaction mode throws instead of
            // returning a code, so callers must handle an exception here. Leaving when already out
            // is not rejected and still clears the buffer.
            if (transactionModeInOut && _MPosConnection._TransactionModeInOut)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation transactionMode : MPOS_TRANSACTION_ALREADY_IN");
                MPosDebug.WriteLine("LabelPrinterImplementation transactionMode : END");
                throw new Exception("TRANSACTION MODE ALREADY IN");
            }

            // The flag is kept on both this object and the connection, and both are set to the
            // same value before the branch below.
            TransactionModeInOut = transactionModeInOut;
            _MPosConnection._TransactionModeInOut = transactionModeInOut;

            // When entering, nothing is cleared and success is returned immediately. The data
            // stored by the connection is kept until transaction mode is left.
            if (_MPosConnection._TransactionModeInOut)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");
                return MPosFunctionReturnCode.MPOS_SUCCESS;
            }

            // Transaction 해제시는 경우 보유한 데이터 삭제
            int nRes = await _MPosConnection.clearBufferStored(DeviceID);

            MPosDebug.WriteLine("LabelPrinterImplementation setTransaction : END");
            return nRes;
        }

        /// <summary>
        /// Sends "SW" followed by the label width.
        /// </summary>
        public async Task<int> setWidth(int labelWidth)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setWidth : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setWidth : labelWidth = " + labelWidth.ToString());

            //Open Check
            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setWidth : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setWidth : END");
                return MPosFunctionReturnCode.MPOS_FAIL_NO_OPEN;
            }

            //Parameter Check
            if (labelWidth < 0) labelWidth = 0;

            var printCommand = "SW";
            printCommand += labelWidth.ToString();
            int result = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setWidth : written bytes = " + result.ToString());
            MPosDebug.WriteLine("PrinterImplementation setWidth : END");

            //Write Failed
            if (result <= 0)
            {
                return MPosFunctionReturnCode.MPOS_FAIL_WRITE;
            }

            return MPosFunctionReturnCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// Sends the "&gt;RFS" command with the transponder type, retry count, label count and
        /// radio power. The type must match an `MPosLabelRfidTransponderType` value; the three
        /// numbers are clamped rather than rejected.
        /// </summary>
        public async Task<int> setupRFID(int rfidType, int numberOfRetries, int numberOfLabel, int radioPower)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : rfidType = " + rfidType.ToString() +
                ", numberOfRetries = " + numberOfRetries.ToString() +
                ", numberOfLabel = " + numberOfLabel.ToString() +
                ", radioPower = " + radioPower.ToString());

            //Open Check Failed
            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : END");
                return MPosFunctionReturnCode.MPOS_FAIL_NO_OPEN;
            }

            //Input Parameter Check
            if (!Enum.GetValues(typeof(MPosLabelRfidTransponderType)).Cast<int>().Any(x => x == rfidType))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : END");
                return MPosFunctionReturnCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            //Numeric Check
            if (numberOfRetries < 1)
            {
                numberOfRetries = 1;
            }
            else if (numberOfRetries > 10)
            {
                numberOfRetries = 10;
            }

            // The label count is clamped to 1 through 5.
            if (numberOfLabel < 1)
            {
                numberOfLabel = 1;
            }
            else if (numberOfLabel > 5)
            {
                numberOfLabel = 5;
            }

            //Numeric Check
            if (radioPower < 0)
            {
                radioPower = 0;
            }
            else if (radioPower > 30)
            {
                radioPower = 30;
            }

            // The fields are joined by commas in parameter order. For example, type t with 0
            // retries, 9 labels and power 45 sends ">RFS,t,1,5,30" plus CR LF after clamping.
            var printCommand = ">RFS,";
            printCommand += rfidType.ToString() + "," + numberOfRetries.ToString() + ",";
            printCommand += numberOfLabel.ToString() + "," + radioPower.ToString() + "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation setupRFID : printCommand = " + printCommand);
            int result = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setupRFID : written bytes = " + result.ToString());
            MPosDebug.WriteLine("PrinterImplementation setupRFID : END");
            // As in the other setters, a byte count of zero or less from the write is reported as
            // `MPOS_FAIL_WRITE`.
            if (result <= 0)
            {
                return MPosFunctionReturnCode.MPOS_FAIL_WRITE;
            }

            return MPosFunctionReturnCode.MPOS_SUCCESS;
        }
    }
}
