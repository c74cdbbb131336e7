/*
 * Builds the label printer's text and barcode command lines and sends each one to the device in a
 * single write. Every worker runs in the same order: it returns MPOS_FAIL_NO_OPEN when the device
 * is not open, checks its enum-typed arguments against their enum's values, clamps positions and
 * sizes into range, then appends comma-separated fields after a command prefix. The text worker
 * writes for itself, because its payload is encoded in a code page chosen by font. The barcode
 * workers pass their finished string to writeBarcodeCommand, which encodes it, writes it and turns
 * the written byte count into a result code.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    // Workers that the public facades (MPosDeviceLabelPrinterImplementation.Drawing.cs) call to build and send the "T", "B1", "B2" and "B3" commands.
    partial class MPosDeviceLabelPrinterImplementation
    {
        /// <summary>
        /// Timeout passed to every writeAsync call here, in both the text worker and
        /// writeBarcodeCommand, so text and barcode commands wait the same time.
        /// </summary>
        private const uint WRITE_TIMEOUT_ANK_INSTRUCTION = 3000;

        // [Arguments] fontSelection, rotation, alignment, data, xPos, yPos, fontWidth, fontHeight, rightSpace, reverse, bold, italic, rightToLeft
        // Device (bitmap) font text: the field layout of drawTextVectorFont's "V" command under "T".
        async Task<int> _drawText(char fontSelection, int rotation, int alignment, string data, int xPos, int yPos, int fontWidth, int fontHeight, int rightSpace, bool reverse, bool bold, bool italic, bool rightToLeft)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : fontSelection = " + fontSelection + ", fontWidth = " + fontWidth + ", fontHeight = " + fontHeight);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : rightSpace = " + rightSpace + ", rotation = " + rotation + ", reverse = " + reverse);
            MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : bold = " + bold + ", italic = " + italic + ", rightToLeft = " + rightToLeft + ", alignment = " + alignment);

            // The open check comes before validation, so a closed device reports MPOS_FAIL_NO_OPEN
            // even when the arguments are also invalid. Nothing is written on either early return.
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // All three checks run before anything is reported. A single false entry rejects the
            // call with MPOS_FAIL_INVALID_PARAMETER.
            bool[] validParameters = { true, true, true };
            // fontSelection is a char, so each enum value is compared with the character's code.
            // The font enum's values must therefore be character codes, not digit values.
            validParameters[0] = Enum.GetValues(typeof(MPosLabelBitmapFont)).Cast<int>().Any(x => x == fontSelection);
            validParameters[1] = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            validParameters[2] = Enum.GetValues(typeof(MPosLabelAlignment)).Cast<int>().Any(x => x == alignment);
            if (!validParameters.All(x => x))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawTextDeviceFont : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Bad geometry is corrected rather than rejected: a position of -5 is sent as 0, and a
            // font scale of 0 or -2 is sent as 1. There is no upper limit.
            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            if (fontWidth <= 0) fontWidth = 1;
            if (fontHeight <= 0) fontHeight = 1;

            // Prepends whatever getCharSetSelectCommand returns for the current ICS and CodePage,
            // so the character set selection goes out in the same write as the text.
            string printCommand = getCharSetSelectCommand((int)ICS, (int)CodePage);
            // For fontSelection f, position (10,20), scales 1 and 1, rightSpace 0, no style flags,
            // rotation 0, alignment 0 and left-to-right text, the part after the charset prefix
            // reads T10,20,f,1,1,+0,N,N,N,0,L,0,' .
            printCommand += "T";
            printCommand += xPos + "," + yPos + ",";
            printCommand += fontSelection + ",";
            printCommand += fontWidth + "," + fontHeight + ",";
            // The sign of rightSpace is always written explicitly: 5 gives +5, -3 gives -3, and 0
            // gives +0.
            printCommand += (rightSpace >= 0 ? "+" : "-") + Math.Abs(rightSpace) + ",";
            printCommand += bold ? "B," : "N,";
            printCommand += reverse ? "R," : "N,";
            printCommand += italic ? "I," : "N,";
            printCommand += rotation + ",";
            // With rightToLeft set, the alignment field is left out entirely, so the direction
            // flag follows the rotation directly. Without it, alignment is an index into "LRC".
            if (!rightToLeft)
            {
                printCommand += "LRC"[alignment] + ",";
            }
            printCommand += rightToLeft ? "1," : "0,";
            // The opening quote ends the ASCII part. The encoded text follows as raw bytes, and
            // the closing quote and CR LF are added when the buffer is built.
            printCommand += "'";

            byte[] dataBuf;
            // The Korean, GB2312, Big5 and Shift-JIS device fonts each force their own code page
            // for the payload, whatever the CodePage property is. Every other font passes -1.
            switch ((MPosLabelBitmapFont)fontSelection)
            {
                case MPosLabelBitmapFont.MPOS_LABEL_DEVICE_FONT_KOREAN1:
                case MPosLabelBitmapFont.MPOS_LABEL_DEVICE_FONT_KOREAN2:
                case MPosLabelBitmapFont.MPOS_LABEL_DEVICE_FONT_KOREAN3:
                case MPosLabelBitmapFont.MPOS_LABEL_DEVICE_FONT_KOREAN4:
                case MPosLabelBitmapFont.MPOS_LABEL_DEVICE_FONT_KOREAN5:
                case MPosLabelBitmapFont.MPOS_LABEL_DEVICE_FONT_KOREAN6:
                    dataBuf = getEncodedTextData(data, (int)MPosLabelCodePage.MPOS_CODEPAGE_KOREA_KS5601);
                    break;
                case MPosLabelBitmapFont.MPOS_LABEL_DEVICE_FONT_GB2312:
                    dataBuf = getEncodedTextData(data, (int)MPosLabelCodePage.MPOS_CODEPAGE_CHINA_GB2312);
                    break;
                case MPosLabelBitmapFont.MPOS_LABEL_DEVICE_FONT_BIG5:
                    dataBuf = getEncodedTextData(data, (int)MPosLabelCodePage.MPOS_CODEPAGE_CHINA_BIG5);
                    break;
                case MPosLabelBitmapFont.MPOS_LABEL_DEVICE_FONT_SHIFT_JIS:
                    dataBuf = getEncodedTextData(data, (int)MPosLabelCodePage.MPOS_CODEPAGE_JAPAN_SHIFTJIS);
                    break;
                default:
                    dataBuf = getEncodedTextData(data, -1);
                    break;
            }

            // Because result starts as success, a null dataBuf skips the write and the method
            // still returns MPOS_SUCCESS.
            int result = MPosResult.MPOS_SUCCESS;
            if (dataBuf != null)
            {
                // The ASCII command, the encoded payload and the "'\r\n" suffix are joined into
                // one buffer, so the whole T line reaches the device in a single write.
                byte[] buffer = MPosByteArrayHelper.concat(Encoding.ASCII.GetBytes(printCommand), dataBuf, Encoding.ASCII.GetBytes("'\r\n"));
                int writtenBytes = await _MPosConnection.writeAsync(DeviceID, buffer, true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
                MPosDebug.WriteLine("PrinterImplementation drawTextDeviceFont : written bytes = " + writtenBytes);
                // A count of zero or less from writeAsync is treated as a failed write.
                if (writtenBytes <= 0)
                {
                    result = MPosResult.MPOS_FAIL_WRITE;
                }
            }

            MPosDebug.WriteLine("PrinterImplementation drawTextDeviceFont : END");
            return result;
        }

        // [Arguments] barcodeType, data, xPos, yPos, widthNarrow, widthWide, height, rotation, hri, quietZoneWidth
        private async Task<int> drawBarcode1D(int barcodeType, string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, int rotation, int hri, int quietZoneWidth)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", widthNarrow = " + widthNarrow + ", widthWide = " + widthWide + ", height = " + height + ", quietZoneWidth = " + quietZoneWidth);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : hri = " + hri + ", rotation = " + rotation + ", barcodeType = " + barcodeType);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Barcode type, rotation and HRI must each be a value of their enum. The widths,
            // height and quiet zone are not validated here; they are clamped below.
            bool[] validParameters = { true, true, true };
            validParameters[0] = Enum.GetValues(typeof(MPosLabel1dCodeType)).Cast<int>().Any(x => x == barcodeType);
            validParameters[1] = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            validParameters[2] = Enum.GetValues(typeof(MPosLabelHRI)).Cast<int>().Any(x => x == hri);
            if (!validParameters.All(x => x))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // The module widths and the height are floored at 1, and the quiet zone at 0. There
            // are no upper limits, so large values go to the printer unchanged.
            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            if (widthNarrow < 1) widthNarrow = 1;
            if (widthWide < 1) widthWide = 1;
            if (height < 1) height = 1;
            if (quietZoneWidth < 0) quietZoneWidth = 0;

            // Example: type t, position (10,20), narrow 2, wide 4, height 50, rotation 0, HRI h,
            // quiet zone 0 and data 123 give B110,20,t,2,4,50,0,h,0,'123' followed by CR LF.
            string printCommand = "B1";
            printCommand += xPos + "," + yPos + ",";
            printCommand += barcodeType + ",";
            printCommand += widthNarrow + ",";
            printCommand += widthWide + ",";
            printCommand += height + ",";
            printCommand += rotation + ",";
            printCommand += hri + ",";
            printCommand += quietZoneWidth + ",";
            // The data is placed between single quotes exactly as given, and CR LF ends the
            // command line.
            printCommand += "'" + data + "'\r\n";

            return await writeBarcodeCommand("drawBarcode1D", printCommand);
        }

        // [Arguments] rotation, data, xPos, yPos, maximumRowCount, maximumColumnCount, errorCorrectionLevel, dataCompressionMethod, hri, barcodeOriginPoint, moduleWidth, barHeight
        private async Task<int> drawBarcodePDF417(int rotation, string data, int xPos, int yPos, int maximumRowCount, int maximumColumnCount, int errorCorrectionLevel, int dataCompressionMethod, bool hri, char barcodeOriginPoint, int moduleWidth, int barHeight)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", maximumRowCount = " + maximumRowCount + ", maximumColumnCount = " + maximumColumnCount);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : errorCorrectionLevel = " + errorCorrectionLevel + ", dataCompressionMethod = " + dataCompressionMethod + ", hri = " + hri + ", barcodeOriginPoint = " + barcodeOriginPoint);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : moduleWidth = " + moduleWidth + ", barHeight = " + barHeight + ", rotation = " + rotation);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Only rotation is checked. Row and column counts, error correction level, compression
            // method and origin character are written exactly as passed.
            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePDF417 : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Only the position, module width and bar height are clamped, to 0 and 1 respectively.
            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            if (moduleWidth < 1) moduleWidth = 1;
            if (barHeight < 1) barHeight = 1;

            // B2 is shared with the QR Code worker, and the P selector after the position picks
            // PDF417. The hri flag is written as 1 or 0 in the sixth field.
            string printCommand = "B2";
            printCommand += xPos + "," + yPos + ",";
            printCommand += "P,";
            printCommand += maximumRowCount + ",";
            printCommand += maximumColumnCount + ",";
            printCommand += errorCorrectionLevel + ",";
            printCommand += dataCompressionMethod + ",";
            printCommand += hri ? "1," : "0,";
            printCommand += barcodeOriginPoint + ",";
            printCommand += moduleWidth + ",";
            printCommand += barHeight + ",";
            printCommand += rotation + ",";
            printCommand += "'" + data + "'\r\n";

            return await writeBarcodeCommand("drawBarcodePDF417", printCommand);
        }

        // [Arguments] rotation, data, xPos, yPos, size, model ('1', '2', 'M'), errorCorrectionLevel (0:L, 1:M, 2:Q, 3:H)
        private async Task<int> drawBarcodeQRCode(int rotation, string data, int xPos, int yPos, int size, char model, int errorCorrectionLevel)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", size = " + size);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : model = " + model + ", errorCorrectionLevel = " + errorCorrectionLevel + ", rotation = " + rotation);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQRCode : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            // Size is kept within 1..10: 0 becomes 1 and 15 becomes 10.
            if (size < 1) size = 1;
            if (size > 10) size = 10;

            // Uses the same B2 prefix as PDF417, with Q as the selector. Model is written as its
            // character, and the level letter follows it.
            string printCommand = "B2";
            printCommand += xPos + "," + yPos + ",";
            printCommand += "Q,";
            printCommand += model + ",";
            // The error correction level is used as an index, so the device receives a letter
            // rather than the number.
            printCommand += "LMQH"[errorCorrectionLevel] + ",";
            printCommand += size + ",";
            printCommand += rotation + ",";
            printCommand += "'" + data + "'\r\n";

            return await writeBarcodeCommand("drawBarcodeQRCode", printCommand);
        }

        // [Arguments] rotation, data, xPos, yPos, widthNarrow, widthWide, height, hri, startingMode
        private async Task<int> drawBarcodeCode49(int rotation, string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, int hri, int startingMode)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : widthNarrow = " + widthNarrow + ", widthWide = " + widthWide + ", height = " + height);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : hri = " + hri + ", startingMode = " + startingMode + ", rotation = " + rotation);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // startingMode must be a value of MPosLabelCode49Mode. Like rotation and HRI, it is
            // sent as its integer value.
            bool[] validParameters = { true, true, true };
            validParameters[0] = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            validParameters[1] = Enum.GetValues(typeof(MPosLabelHRI)).Cast<int>().Any(x => x == hri);
            validParameters[2] = Enum.GetValues(typeof(MPosLabelCode49Mode)).Cast<int>().Any(x => x == startingMode);
            if (!validParameters.All(x => x))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCode49 : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            if (widthNarrow < 1) widthNarrow = 1;
            if (widthWide < 1) widthWide = 1;
            if (height < 1) height = 1;

            // B3 with the C selector gives Code 49. The field order differs from B1: starting
            // mode, then rotation, and HRI last.
            string printCommand = "B3";
            printCommand += xPos + "," + yPos + ",";
            printCommand += "C,";
            printCommand += widthNarrow + ",";
            printCommand += widthWide + ",";
            printCommand += height + ",";
            printCommand += startingMode + ",";
            printCommand += rotation + ",";
            printCommand += hri + ",";
            printCommand += "'" + data + "'\r\n";

            return await writeBarcodeCommand("drawBarcodeCode49", printCommand);
        }

        // [Arguments] rotation, hri, data, xPos, yPos, narrowWidth, wideWidth, height, checkDigitSelection, printCheckDigit
        // The layout of drawBarcodePlessey's "B3...P" command, with the check digit selection before the print flag.
        private async Task<int> drawBarcodeMSI(int rotation, int hri, string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int checkDigitSelection, bool printCheckDigit)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : narrowWidth = " + narrowWidth + ", wideWidth = " + wideWidth + ", height = " + height);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : checkDigitSelection = " + checkDigitSelection + ", printCheckDigit = " + printCheckDigit + ", hri = " + hri + ", rotation = " + rotation);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Only rotation and HRI are checked. checkDigitSelection is written as given.
            bool[] validParameters = { true, true };
            validParameters[0] = Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            validParameters[1] = Enum.GetValues(typeof(MPosLabelHRI)).Cast<int>().Any(x => x == hri);
            if (!validParameters.All(x => x))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMSI : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            if (narrowWidth < 1) narrowWidth = 1;
            if (wideWidth < 1) wideWidth = 1;
            if (height < 1) height = 1;

            // B3 with the M selector. After the bar sizes come the check digit selection, the
            // print flag as 1 or 0, rotation, and then the HRI code.
            string printCommand = "B3";
            printCommand += xPos + "," + yPos + ",";
            printCommand += "M,";
            printCommand += narrowWidth + ",";
            printCommand += wideWidth + ",";
            printCommand += height + ",";
            printCommand += checkDigitSelection + ",";
            printCommand += printCheckDigit ? "1," : "0,";
            printCommand += rotation + ",";
            // HRI is collapsed to three codes: MPOS_BARCODE_TEXTNONE sends 0, any other even value
            // sends 1, and any odd value sends 2. For example, an HRI value of 3 sends 2.
            if (hri == (int)MPosLabelHRI.MPOS_BARCODE_TEXTNONE)
            {
                printCommand += "0,";
            }
            else
            {
                printCommand += (hri % 2 == 0) ? "1," : "2,";    // above : below, as drawBarcodePlessey writes it
            }
            printCommand += "'" + data + "'\r\n";

            return await writeBarcodeCommand("drawBarcodeMSI", printCommand);
        }

        /// <summary>
        /// Shared tail of the barcode workers. name only labels the log lines. The whole command,
        /// data included, is encoded as UTF-8. This differs from the text worker, which uses an
        /// ASCII prefix and a code-page payload, so non-ASCII barcode data reaches the printer as
        /// UTF-8 bytes.
        /// </summary>
        private async Task<int> writeBarcodeCommand(string name, string printCommand)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation " + name + " : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation " + name + " : written bytes = " + writtenBytes);
            MPosDebug.WriteLine("PrinterImplementation " + name + " : END");

            // As in the text worker, zero or fewer written bytes maps to MPOS_FAIL_WRITE, and any
            // positive count maps to MPOS_SUCCESS.
            if (writtenBytes <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }

            return MPosResult.MPOS_SUCCESS;
        }
    }
}
