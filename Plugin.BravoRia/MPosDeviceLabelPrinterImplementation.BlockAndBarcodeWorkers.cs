/*
 * Builds single-line label-printer commands for drawing Plessey, RSS and TLC39 barcodes and block
 * shapes, then writes each command to the open device connection. Every method follows the same
 * sequence: it refuses to work unless the printer is open, checks its enum-typed arguments against
 * the defined enum values, and clamps numeric arguments into accepted ranges. It then concatenates
 * a comma-separated command string, encodes it and sends it through `_MPosConnection.writeAsync`
 * for `DeviceID`. The outcome is reported as an `MPosResult` code, and no exceptions are raised
 * for bad arguments.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia 
{
    partial class MPosDeviceLabelPrinterImplementation
    {
        // [Arguments] rotation, hri, data, xPos, yPos, narrowWidth, wideWidth, height, printCheckDigit
        public async Task<int> drawBarcodePlessey(int rotation, int hri, string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, bool printCheckDigit)
        {
            int result = MPosConst.MPOS_FAIL;
            byte[] printByte;
            string printCommand;

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : narrowWidth = " + narrowWidth + ", wideWidth = " + wideWidth);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : height = " + height + ", printCheckDigit = " + printCheckDigit);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : hri = " + hri + ", rotation = " + rotation);

            // Checked before any validation or encoding, so nothing is built or written when the
            // printer is not open, and the caller gets MPOS_FAIL_NO_OPEN rather than a write
            // failure.
            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            bool[] validParameters = { true, true };

            // An argument is valid when it equals any defined value of the enum, found by
            // enumerating the enum's values on every call; an undefined integer fails here and the
            // method returns before anything is clamped or sent.
            validParameters[0] = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            validParameters[1] = Enum.GetValues(typeof(MPosLabelHRI)).Cast<int>().Any(x => x == hri);

            if (!validParameters.All(x => x))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // correct parameters
            if (xPos < 0)
            {
                // Out-of-range numbers are corrected rather than rejected: negative positions
                // become 0 and widths and height below 1 become 1. No upper limits are applied
                // here, so large values go to the printer unchanged.
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            if (narrowWidth < 1)
            {
                narrowWidth = 1;
            }
            if (wideWidth < 1)
            {
                wideWidth = 1;
            }
            if (height < 1)
            {
                height = 1;
            }

            // Field order in the command is position, the P type letter, narrow width, wide width,
            // height, check-digit flag, rotation, text position and data. For example, xPos -5,
            // yPos 10, narrow 2, wide 4, height 50, check digit on, a text-below HRI and data 123
            // give B30,10,P,2,4,50,1,R,2,'123' followed by CR LF, where R is the rotation's
            // number.
            printCommand = "B3";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "P,";
            printCommand += narrowWidth.ToString() + ",";
            printCommand += wideWidth.ToString() + ",";
            printCommand += height.ToString() + ",";
            if (printCheckDigit)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            printCommand += rotation.ToString() + ",";
            // Only the position of the human-readable text is sent: all text-above values map to 1
            // and all text-below values to 2, so the font-size variants produce the same command.
            // Any other valid HRI value falls to 0.
            switch (hri)
            {
                case (int)MPosLabelHRI.MPOS_BARCODE_TEXTABOVE:
                case (int)MPosLabelHRI.MPOS_BARCODE_TEXTABOVE_FONTSIZE2:
                case (int)MPosLabelHRI.MPOS_BARCODE_TEXTABOVE_FONTSIZE3:
                case (int)MPosLabelHRI.MPOS_BARCODE_TEXTABOVE_FONTSIZE4:
                    printCommand += "1,";
                    break;
                case (int)MPosLabelHRI.MPOS_BARCODE_TEXTBELOW:
                case (int)MPosLabelHRI.MPOS_BARCODE_TEXTBELOW_FONTSIZE2:
                case (int)MPosLabelHRI.MPOS_BARCODE_TEXTBELOW_FONTSIZE3:
                case (int)MPosLabelHRI.MPOS_BARCODE_TEXTBELOW_FONTSIZE4:
                    printCommand += "2,";
                    break;
                default:
                    printCommand += "0,";
                    break;
            }
            // The data goes between single quotes exactly as given, and the CR LF pair ends the
            // command line.
            printCommand += @"'" + data + "'" + "\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePlessey : printCommand = " + printCommand);

            // UTF-8 encoding means a non-ASCII character in the data takes more than one byte, so
            // the byte count can exceed the string length.
            printByte = Encoding.UTF8.GetBytes(printCommand);
            var writtenBytes = await _MPosConnection.writeAsync(DeviceID, printByte, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodePlessey : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodePlessey : END");

            // Any count of zero or less is treated as a failed write; a positive count counts as
            // success even if it is smaller than the command length.
            if (writtenBytes <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }

            result = MPosResult.MPOS_SUCCESS;

            return result;
        }

        // [Arguments] barcodeType, rotation, data, xPos, yPos, magnification, separatorHeight, barcodeHeight, segmentWidth
        public async Task<int> drawBarcodeRSS(int barcodeType, int rotation, string data, int xPos, int yPos, int magnification, int separatorHeight, int barcodeHeight, int segmentWidth)
        {
            int result = MPosConst.MPOS_FAIL;
            byte[] printByte;
            string printCommand;

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : magnification = " + magnification + ", separatorHeight = " + separatorHeight);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : barcodeHeight = " + barcodeHeight + ", segmentWidth = " + segmentWidth);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : rotation = " + rotation);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            bool[] validParameters = { true, true };

            // Both the RSS symbol type and the rotation must be defined enum values, and either
            // one failing returns MPOS_FAIL_INVALID_PARAMETER.
            validParameters[0] = Enum.GetValues(typeof(MPosLabelRSSType)).Cast<int>().Any(x => x == barcodeType);
            validParameters[1] = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);

            if (!validParameters.All(x => x))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // correct parameters
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // Unlike the other heights in this class, barcodeHeight may be 0. The other fields are
            // held inside fixed ranges: segmentWidth 1 to 22, separatorHeight 1 to 2 and
            // magnification 1 to 10. For example, segmentWidth 30 becomes 22 and magnification 0
            // becomes 1.
            if (barcodeHeight < 0)
            {
                barcodeHeight = 0;
            }
            if (segmentWidth < 1)
            {
                segmentWidth = 1;
            }
            else if (segmentWidth > 22)
            {
                segmentWidth = 22;
            }
            if (separatorHeight < 1)
            {
                separatorHeight = 1;
            }
            else if (separatorHeight > 2)
            {
                separatorHeight = 2;
            }
            if (magnification < 1)
            {
                magnification = 1;
            }
            else if (magnification > 10)
            {
                magnification = 10;
            }

            // Field order is position, the R type letter, the RSS type number, magnification,
            // separator height, barcode height, segment width, rotation and quoted data.
            printCommand = "B3";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "R,";
            printCommand += barcodeType.ToString() + ",";
            printCommand += magnification.ToString() + ",";
            printCommand += separatorHeight.ToString() + ",";
            printCommand += barcodeHeight.ToString() + ",";
            printCommand += segmentWidth.ToString() + ",";
            printCommand += rotation.ToString() + ",";
            printCommand += @"'" + data + "'" + "\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRSS : printCommand = " + printCommand);

            printByte = Encoding.UTF8.GetBytes(printCommand);
            var writtenBytes = await _MPosConnection.writeAsync(DeviceID, printByte, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeRSS : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeRSS : END");

            if (writtenBytes <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }

            result = MPosResult.MPOS_SUCCESS;

            return result;
        }

        // [Arguments] rotation, errorCorrectionLevel, model, size, data, xPos, yPos, narrowWidth, wideWidth, height, narrowWidthOfMicroPDF417, rowHeightOfMicroPDF417
        public async Task<int> drawBarcodeTLC39(int rotation, int errorCorrectionLevel, int model, int size, string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int narrowWidthOfMicroPDF417, int rowHeightOfMicroPDF417)
        {
            int result = MPosConst.MPOS_FAIL;
            byte[] printByte;
            string printCommand;

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : narrowWidth = " + narrowWidth + ", wideWidth = " + wideWidth);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : height = " + height + ", narrowWidthOfMicroPDF417 = " + narrowWidthOfMicroPDF417);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : rowHeightOfMicroPDF417 = " + rowHeightOfMicroPDF417 + ", rotation = " + rotation);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Rotation is the only argument checked against an enum here; every other integer is
            // only clamped.
            if (!(Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation)))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // correct parameters
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            if (narrowWidth < 1)
            {
                narrowWidth = 1;
            }
            if (wideWidth < 1)
            {
                wideWidth = 1;
            }
            if (height < 1)
            {
                height = 1;
            }
            // The MicroPDF417 row height is held to 1 to 255 and its narrow width to 1 to 10. For
            // example, a row height of 300 is sent as 255 and a narrow width of -2 as 1.
            if (rowHeightOfMicroPDF417 < 1)
            {
                rowHeightOfMicroPDF417 = 1;
            }
            else if (rowHeightOfMicroPDF417 > 255)
            {
                rowHeightOfMicroPDF417 = 255;
            }
            if (narrowWidthOfMicroPDF417 < 1)
            {
                narrowWidthOfMicroPDF417 = 1;
            }
            else if (narrowWidthOfMicroPDF417 > 10)
            {
                narrowWidthOfMicroPDF417 = 10;
            }

            // Field order is position, the T type letter, narrow width, wide width, height, then
            // the MicroPDF417 row height before its narrow width, which reverses their order in
            // the parameter list, then rotation and quoted data.
            printCommand = "B3";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "T,";
            printCommand += narrowWidth.ToString() + ",";
            printCommand += wideWidth.ToString() + ",";
            printCommand += height.ToString() + ",";
            printCommand += rowHeightOfMicroPDF417.ToString() + ",";
            printCommand += narrowWidthOfMicroPDF417 + ",";
            printCommand += rotation.ToString() + ",";
            printCommand += @"'" + data + "'" + "\r\n";

            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeTLC39 : printCommand = " + printCommand);

            printByte = Encoding.UTF8.GetBytes(printCommand);
            var writtenBytes = await _MPosConnection.writeAsync(DeviceID, printByte, true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeTLC39 : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeTLC39 : END");

            if (writtenBytes <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }

            result = MPosResult.MPOS_SUCCESS;

            return result;
        }

        // [Arguments] option, startPosX, startPosY, endPosX, endPosY, thickness
        public async Task<int> drawBlock(char option, int startPosX, int startPosY, int endPosX, int endPosY, int thickness)
        {
            int result = MPosConst.MPOS_FAIL;
            string printCommand;

            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : startPosX = " + startPosX + ", startPosY = " + startPosY);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : endPosX = " + endPosX + ", endPosY = " + endPosY + ", option = " + option + ", thickness = " + thickness);

            if (!this.IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // The char option is compared by its numeric code against the enum's integer values,
            // so a character passes only if its code equals a defined MPosLabelBlock value.
            if (!(Enum.GetValues(typeof(MPosLabelBlock)).Cast<int>().Any(x => x == option)))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBlock : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // correct parameters
            if (startPosX < 0)
            {
                startPosX = 0;
            }
            if (startPosY < 0)
            {
                startPosY = 0;
            }
            // Each coordinate is clamped to 0 on its own; start and end points are not reordered
            // or compared, so an end point before the start is sent as given.
            if (endPosX < 0)
            {
                endPosX = 0;
            }
            if (endPosY < 0)
            {
                endPosY = 0;
            }
            if (thickness < 1)
            {
                thickness = 1;
            }

            // The block command is BD followed by the start x, start y, end x and end y, each
            // ending in a comma, and then the option letter.
            printCommand = "BD";
            printCommand += startPosX.ToString() + ",";
            printCommand += startPosY.ToString() + ",";
            printCommand += endPosX.ToString() + ",";
            printCommand += endPosY.ToString() + ",";
            // The three line options send the option character alone, so the clamped thickness is
            // ignored for them. Slope and box add a comma and the thickness, giving for example
            // BD10,20,110,80,c,3 where c is the option character. A valid option matching none of
            // these cases leaves the command ending in a comma.
            switch (option)
            {
                case (char)MPosLabelBlock.MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_OVERWRITING:
                case (char)MPosLabelBlock.MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_EXCLUSIVE_OR:
                case (char)MPosLabelBlock.MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_DELETE:
                    printCommand += option;
                    break;
                case (char)MPosLabelBlock.MPOS_LABEL_DRAW_BLOCK_OPTION_SLOPE:
                case (char)MPosLabelBlock.MPOS_LABEL_DRAW_BLOCK_OPTION_BOX:
                    printCommand += option + ",";
                    printCommand += thickness;
                    break;
            }

            // ASCII encoding is used here because the command holds only digits, commas and the
            // option character. The CR LF terminator is added at the write instead of being stored
            // in printCommand.
            var writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);

            MPosDebug.WriteLine("PrinterImplementation drawBlock : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBlock : END");

            if (writtenBytes <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }

            result = MPosResult.MPOS_SUCCESS;

            return result;
        }
    }
}
