/*
 * Sends media and layout settings to an open label printer as short ASCII text commands. Each
 * public method follows the same path. It logs and returns MPOS_FAIL_NO_OPEN when IsOpen is false,
 * then checks or clamps its arguments and builds a command from a fixed prefix and the values. The
 * command is written through _MPosConnection to DeviceID. A write that reports zero or fewer bytes
 * gives MPOS_FAIL_DEVICE_FAILURE, otherwise MPOS_SUCCESS, and exceptions are rethrown to the
 * caller. The methods read the open flag, the connection and _ModelName, and none of them changes
 * shared state.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    #region "Private"
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    #endregion
	{
    /// <summary>
    /// Printer : Set the cutting position
    /// </summary>
    /// <param name="cuttingPosition">-100 to 100</param>
    /// <returns>MPosResult</returns>
    public async Task<int> setCuttingPosition(int cuttingPosition)
    {
        // Returns an MPosResult code as an int for the closed and failed-write cases. The argument
        // is clamped, never rejected, so any int produces a command.
        MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : START");

        try
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : cuttingPosition = " + cuttingPosition.ToString());

            // Check 
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("LabelPrinterImplementation setCuttingPosition : END");
                // The closed check comes before any clamping or writing, so nothing reaches the
                // connection while IsOpen is false.
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Limitation
            if (cuttingPosition < -100) cuttingPosition = -100;
            // Out-of-range values are clamped, not rejected: -250 becomes -100 and 180 becomes
            // 100.
            if (cuttingPosition > 100) cuttingPosition = 100;

            // Command Create
            string printCommand = "TA";

            // The command is TA followed by the signed value, so 25 is sent as TA25 and -30 as
            // TA-30, each with CRLF appended at the write.
            if (cuttingPosition >= 0)
            {
                printCommand += cuttingPosition.ToString();
            }
            else
            {
                cuttingPosition = cuttingPosition * -1;
                printCommand += "-" + cuttingPosition.ToString();
            }

            // Command
            int printRet = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setCuttingPosition : written bytes = " + printRet.ToString());

            MPosDebug.WriteLine("PrinterImplementation setCuttingPosition : END");
            // END is logged before this check, so it appears for both outcomes. A byte count of
            // zero or less is reported as MPOS_FAIL_DEVICE_FAILURE rather than thrown.
            if (printRet <= 0)
            {
                return MPosResult.MPOS_FAIL_DEVICE_FAILURE;
            }
            return MPosResult.MPOS_SUCCESS;
        }
        catch (Exception exception)
        {
            // Any exception from building or writing the command, including a fault raised inside
            // the awaited write, goes to the caller instead of becoming a result code.
            throw exception;
        }
    }

        /// <summary>
        /// Printer : Set the density for printing
        /// </summary>
        /// <param name="density">0 to 20</param>
        /// <returns>MPosResult</returns>
        public async Task<int> setDensity(int density)
    {
        // Uses the same closed check, clamp and write sequence as setCuttingPosition, with the
        // value kept within 0 to 20 and no sign handling.
        MPosDebug.WriteLine("LabelPrinterImplementation setDensity : START");

        try
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setDensity : density = " + density.ToString());

            // Check 
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setDensity : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("LabelPrinterImplementation setDensity : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Limitation
            if (density < 0) density = 0;
            // Example: -3 is sent as SD0, 35 as SD20 and 12 as SD12, each followed by CRLF.
            if (density > 20) density = 20;

            // Command Create
            string printCommand = "SD";
            printCommand += density.ToString();

            // Command
            int printRet = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setDensity : written bytes = " + printRet.ToString());

            MPosDebug.WriteLine("PrinterImplementation setDensity : END");
            if (printRet <= 0)
            {
                return MPosResult.MPOS_FAIL_DEVICE_FAILURE;
            }
            return MPosResult.MPOS_SUCCESS;
        }
        catch (Exception exception)
        {
            throw exception;
        }
    }

        /// <summary>
        /// Printer : Set the EPC data structure
        /// </summary>
        /// <param name="totalSize">16 to 128</param>
        /// <param name="fieldSizes">comma separated field sizes for data</param>
        /// <returns>MPosResult</returns>
        public async Task<int> setEPCDataStructure(int totalSize, String fieldSizes)
    {
        // Unlike the other setters, this one rejects input instead of clamping it: the
        // comma-separated sizes must add up exactly to totalSize.
        MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : START");

        try
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : dataType = " + totalSize.ToString() + ", fieldSizes = " + fieldSizes);

            // Check 
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Splitting keeps empty pieces and does no trimming. An empty piece, as from "16,,16"
            // or a trailing comma, makes Int32.Parse throw a FormatException, which the catch
            // rethrows. A null fieldSizes throws at Split.
            String[] fields = fieldSizes.Split(',');
            int fieldcount = 0;

            foreach (String field in fields)
            {
                // Int32.Parse accepts surrounding whitespace and a leading sign, so " 16" and "-8"
                // are counted. The original string, with those characters, is still what gets
                // sent.
                fieldcount += Int32.Parse(field);
            }

            // Check 
            if (totalSize != fieldcount)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : fieldCount = " + fieldcount.ToString());

                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : MPOS_FAIL_INVALID_PARAMETER");

                MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Command Create
            string printCommand = ">RFES,";

            printCommand += totalSize.ToString() + ",";

            // The field list is wrapped in single quotes and CRLF is added here, so the write
            // below sends the string as built. The passing example above gives >RFES,96,'32,32,32'
            // followed by CRLF.
            printCommand += "'" + fieldSizes + "'\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : printCommand = " + printCommand);

            // Command
            int printRet = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, 3000);

            MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : written bytes = " + printRet.ToString());

            MPosDebug.WriteLine("LabelPrinterImplementation setEPCDataStructure : END");
            if (printRet <= 0)
            {
                return MPosResult.MPOS_FAIL_DEVICE_FAILURE;
            }
            return MPosResult.MPOS_SUCCESS;
        }
        catch (Exception exception)
        {
            throw exception;
        }
    }

        /// <summary>
        /// Printer : Set the lenth for printing
        /// </summary>
        /// <param name="mediaType">(C : Continuous) (G : Gap) (M : Mark) (W : Web)</param>
        /// <param name="labelLength">length of the print data</param>
        /// <param name="gapLength">length between the print data</param>
        /// <param name="offsetLength">print position from the label end</param>
        /// <returns>MPosResult</returns>
        public async Task<int> setLength(char mediaType, int labelLength, int gapLength, int offsetLength)
    {
        // Builds an SL command from label length, gap length, media type and offset. The label
        // length passes through three limits in order: the model maximum, a per-model cap for
        // non-continuous media, and a floor of zero.
        MPosDebug.WriteLine("LabelPrinterImplementation setLength : START");

        try
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setLength : labelLength = " + labelLength.ToString() + ", gapLength = " + gapLength.ToString());
            MPosDebug.WriteLine("LabelPrinterImplementation setLength : mediaType = " + mediaType.ToString() + ", offsetLength = " + offsetLength.ToString());

            // Check 
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("LabelPrinterImplementation setLength : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Check Parameter
            if (Enum.GetValues(typeof(MPosLabelMediaType)).Cast<int>().Any(x => x == mediaType) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setLength : MPOS_FAIL_INVALID_PARAMETER");

                MPosDebug.WriteLine("LabelPrinterImplementation setLength : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Set max length for model
            int MAX_LABEL_LENGTH = getMaxLength(_ModelName);

            // The model maximum comes from getMaxLength for _ModelName on each call, and only this
            // upper bound is applied at this point.
            if (labelLength > MAX_LABEL_LENGTH) labelLength = MAX_LABEL_LENGTH;

            // Continuous media skips the second cap and keeps only the model maximum.
            if (mediaType != (char)MPosLabelMediaType.MPOS_LABEL_MEDIA_TYPE_CONTINUOUS)
            {
                // _ModelName is trimmed before matching, and each case is an exact, case-sensitive
                // string. Any name not listed falls to the default cap of 3200.
                switch (_ModelName.Trim())
                {
                    case "SPP-L3000":
                        labelLength = labelLength > 3200 ? 3200 : labelLength;
                        break;
                    case "SPP-L310":
                        labelLength = labelLength > 3200 ? 3200 : labelLength;
                        break;
                    case "SPP-L4000":
                        labelLength = labelLength > 4000 ? 4000 : labelLength;
                        break;
                    case "SPP-L410":
                        labelLength = labelLength > 4000 ? 4000 : labelLength;
                        break;
                    case "SPP-L410II":
                        labelLength = labelLength > 4000 ? 4000 : labelLength;
                        break;
                    case "XM7-40":
                        labelLength = labelLength > 4000 ? 4000 : labelLength;
                        break;
                    case "XM7-30":
                        labelLength = labelLength > 3200 ? 3200 : labelLength;
                        break;
                    case "XM7-20":
                        labelLength = labelLength > 3200 ? 3200 : labelLength;
                        break;
                    case "XM7-40R":
                        labelLength = labelLength > 4000 ? 4000 : labelLength;
                        break;
                    default:
                        // Example: for an unlisted model with non-continuous media, a labelLength
                        // of 3600 that passed the model maximum is cut to 3200.
                        if (labelLength > 3200)
                        {
                            labelLength = 3200;
                        }
                        break;
                }
            }

            // Limitation
            if (labelLength < 0) labelLength = 0;

            // gapLength and offsetLength have no upper limit here, and only negatives are raised
            // to 0.
            if (gapLength < 0) gapLength = 0;

            if (offsetLength < 0) offsetLength = 0;

            // Command Create
            string printCommand = "SL";

            // Example: labelLength 800, gapLength 24, an accepted media G and offset 0 produce
            // SL800,24,G,0 followed by CRLF.
            printCommand += labelLength.ToString() + ",";
            printCommand += gapLength.ToString() + ",";
            printCommand += mediaType.ToString() + ",";
            printCommand += offsetLength.ToString();

            // Command
            int printRet = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);

            // Logging and the result check repeat the other setters: zero or fewer bytes written
            // becomes MPOS_FAIL_DEVICE_FAILURE.
            MPosDebug.WriteLine("PrinterImplementation setLength : written bytes = " + printRet.ToString());

            MPosDebug.WriteLine("PrinterImplementation setLength : END");
            if (printRet <= 0)
            {
                return MPosResult.MPOS_FAIL_DEVICE_FAILURE;
            }
            return MPosResult.MPOS_SUCCESS;
        }
        catch (Exception exception)
        {
            throw exception;
        }
    }

        /// <summary>
        /// Printer : Set the margin of the area for printing
        /// </summary>
        /// <param name="horizontalMargin">0 to 32</param>
        /// <param name="verticalMargin">0 to 32</param>
        /// <returns>MPosResult</returns>
        public async Task<int> setMargin(int horizontalMargin, int verticalMargin)
    {
        // Both margins are only floored at zero, and values above 32 reach the printer unchanged.
        MPosDebug.WriteLine("LabelPrinterImplementation setMargin : START");

        try
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setMargin : horizontalMargin = " + horizontalMargin.ToString() + ", verticalMargin = " + verticalMargin.ToString());

            // Check 
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setMargin : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("LabelPrinterImplementation setMargin : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Limitation
            if (horizontalMargin < 0) horizontalMargin = 0;

            if (verticalMargin < 0) verticalMargin = 0;

            // Command Create
            string printCommand = "SM";

            // Example: (-4, 40) becomes horizontal 0 and vertical 40 and is sent as SM0,40
            // followed by CRLF.
            printCommand += horizontalMargin.ToString() + ",";
            printCommand += verticalMargin.ToString();

            // Command
            int printRet = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setMargin : written bytes = " + printRet.ToString());

            MPosDebug.WriteLine("PrinterImplementation setMargin : END");
            if (printRet <= 0)
            {
                return MPosResult.MPOS_FAIL_DEVICE_FAILURE;
            }
            return MPosResult.MPOS_SUCCESS;
        }
        catch (Exception exception)
        {
            throw exception;
        }
    }

        /// <summary>
        /// Printer : Set the offset of the print position
        /// </summary>
        /// <param name="offset">-100 to 100</param>
        /// <returns>MPosResult</returns>
        public async Task<int> setOffset(int offset)
    {
        // Works like setCuttingPosition with the SA prefix: the offset is clamped to -100 to 100
        // and written with its sign.
        MPosDebug.WriteLine("LabelPrinterImplementation setOffset : START");

        try
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setOffset : offset = " + offset.ToString());

            // Check 
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOffset : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("LabelPrinterImplementation setOffset : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Limitation
            if (offset < -100) offset = -100;

            if (offset > 100) offset = 100;

            // Command Create
            string printCommand = "SA";

            // Example: -7 is sent as SA-7, 150 is clamped and sent as SA100, and 0 is sent as SA0.
            if (offset >= 0)
            {
                printCommand += offset.ToString();
            }
            else
            {
                offset = offset * -1;
                printCommand += "-" + offset.ToString();
            }

            // Command
            int printRet = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setOffset : written bytes = " + printRet.ToString());

            MPosDebug.WriteLine("PrinterImplementation setOffset : END");
            if (printRet <= 0)
            {
                return MPosResult.MPOS_FAIL_DEVICE_FAILURE;
            }
            return MPosResult.MPOS_SUCCESS;
        }
        catch (Exception exception)
        {
            throw exception;
        }
    }

        /// <summary>
        /// Printer : Set the label orientation
        /// </summary>
        /// <param name="orientation">(R : Right to Left) (L : Left to Right) </param>
        /// <returns>MPosResult</returns>
        public async Task<int> setOrientation(char orientation)
    {
        MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : START");

        try
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : orientation = " + orientation.ToString());

            // Check 
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Check Parameter
            if (Enum.GetValues(typeof(MPosLabelOrientation)).Cast<int>().Any(x => x == orientation) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : MPOS_FAIL_INVALID_PARAMETER");

                MPosDebug.WriteLine("LabelPrinterImplementation setOrientation : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Command Create
            string printCommand = "SO";

            // The accepted letter follows SO directly, so an accepted L is sent as SOL followed by
            // CRLF.
            printCommand += orientation.ToString();

            // Command
            int printRet = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation setOrientation : written bytes = " + printRet.ToString());

            MPosDebug.WriteLine("PrinterImplementation setOrientation : END");
            // As in the other setters, END is logged before this check, and a non-positive byte
            // count maps to MPOS_FAIL_DEVICE_FAILURE.
            if (printRet <= 0)
            {
                return MPosResult.MPOS_FAIL_DEVICE_FAILURE;
            }
            return MPosResult.MPOS_SUCCESS;
        }
        catch (Exception exception)
        {
            throw exception;
        }
    }
	}
}
