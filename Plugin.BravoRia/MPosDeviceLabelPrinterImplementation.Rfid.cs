/*
 * Builds a single ASCII printer command for writing RFID tags and sends it over the shared
 * connection to the device identified by DeviceID. Arguments are checked and normalised first. It
 * refuses to run unless the device is open and the data type is a defined MPosLabelRfidDataType
 * value. It recomputes the length from the data and clamps the starting block. The result is
 * MPOS_SUCCESS when any bytes were written.
 */
using System;
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Implementation for CyroviaLabelPrinter
    /// </summary>
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        #region Write RFID Tags

        /// <summary>
        /// a method to write on all visible & writable RFID Tags (Async Version)
        /// </summary>
        /// <param name="dataType">MPosLabelRfidDataType</param>
        /// <param name="startingBlockNumber">Starting block address of the RFID Tag memory</param>
        /// <param name="dataLength">Data Length (MPosLabelRfidDataType.DataType_Ascii only)</param>
        /// <param name="data">Data</param>
        /// <returns>ResultCode (when return 0, write is succeeded)</returns>
        /// <exception cref="Exception">Exception occurred</exception>
        public async Task<int> writeRFID(int dataType, int startingBlockNumber, int dataLength, string data)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : START");
            MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : dataType = "+ dataType+", startingBlockNumber = "+ startingBlockNumber+", dataLength = "+dataLength+", data = "+data);

            // The open check comes first, so a closed device reports MPOS_FAIL_NO_OPEN even when
            // the other arguments are also invalid.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : END");
                return Constants.MPOS_FAIL_NO_OPEN;
            }

            if (Enum.GetValues(typeof(MPosLabelRfidDataType)).Cast<int>().Any(x => x == dataType) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : END");
                return Constants.MPOS_FAIL_INVALID_PARAMETER;
            }

            // The caller's dataLength is overwritten here. Ascii uses the character count, while
            // Hex and Utf8 count character pairs, so "0A1B" gives 2 and an odd-length "0A1" also
            // gives 2. Other types keep the passed value. For these three types data must not be
            // null.
            switch ((MPosLabelRfidDataType)dataType)
            {
                case MPosLabelRfidDataType.DataType_Ascii:
                    dataLength = data.Length;
                    break;
                case MPosLabelRfidDataType.DataType_Hex:
                case MPosLabelRfidDataType.DataType_Utf8:
                    dataLength = data.Length / 2;
                    break;
            }

            // The starting block is clamped to the range 4 to 10, so 2 becomes 4 and 12 becomes
            // 10.
            if (startingBlockNumber < 4)
            {
                startingBlockNumber = 4;
            }
            else if (startingBlockNumber > 10)
            {
                startingBlockNumber = 10;
            }

            String printCommand = ">RFW,";
            // The numeric enum value itself is sent as a single character code.
            printCommand += (char)dataType + ",";
            // Serial writes omit the block and length fields.
            if (dataType != (int)MPosLabelRfidDataType.DataType_Serial)
            {
                printCommand += startingBlockNumber + "," + dataLength + ",";
            }
            // With block 4 and Ascii data "AB", the command ends ",4,2,'AB'" followed by CRLF.
            printCommand += "'" + data + "'\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation writeRFID : printCommand = "+ printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, 3000u);
            MPosDebug.WriteLine("PrinterImplementation writeRFID : written bytes = "+ writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation writeRFID : END");
            // A zero or negative byte count from the write is reported as MPOS_FAIL_WRITE.
            return writtenBytes <= 0 ? MPosResult.MPOS_FAIL_WRITE : Constants.MPOS_SUCCESS;
        }

        #endregion
    }
}
