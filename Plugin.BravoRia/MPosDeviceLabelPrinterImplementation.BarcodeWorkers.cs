/*
 * Turns barcode requests into single-line text commands for a label printer and writes them to the
 * open device. Each of the five private methods follows the same path: it logs its arguments,
 * returns early if IsOpen is false, and checks any enumerated argument against the values of an
 * abstractions enum. It then clamps numeric arguments into range, joins the fields with commas
 * behind a "B2" or "B3" prefix, and ends with the data in single quotes and CRLF. The text is sent
 * UTF-8 encoded through _MPosConnection.writeAsync using DeviceID and
 * WRITE_TIMEOUT_ANK_INSTRUCTION. The methods share no mutable state and need no call order beyond
 * the device being open; each returns an MPosResult code as an int.
 */
namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : Plugin.BravoRia.Abstractions.MPosControllerLabelPrinter, Plugin.BravoRia.Abstractions.MPosControllerDevices
    {
        /// <summary>
        /// Sends a "C" barcode command through the "B2" prefix and returns MPOS_SUCCESS,
        /// MPOS_FAIL_NO_OPEN, MPOS_FAIL_INVALID_PARAMETER or MPOS_FAIL_WRITE. Only mode can cause a
        /// rejection. Every other numeric argument is clamped instead of rejected, so out-of-range
        /// values still print, just with altered geometry.
        /// </summary>
        private async System.Threading.Tasks.Task<int> drawBarcodeCodaBlock(char mode, string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, int numberOfRowToEncode)
        {
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : START");
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : widthNarrow = " + widthNarrow.ToString() + ", widthWide = " + widthWide.ToString() + "height = " + height.ToString() + ", securityLevel = " + securityLevel.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : numberOfCharactersPerRow = " + numberOfCharactersPerRow.ToString() + ", mode = " + mode.ToString() + ", numberOfRowToEncode = " + numberOfRowToEncode.ToString());
            // When the device is not open, nothing is validated, built or written, and the caller
            // gets MPOS_FAIL_NO_OPEN.
            if (!IsOpen)
            {
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : MPOS_FAIL_NO_OPEN");
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : END");
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // One flag per checked parameter, and the call fails if any flag is false. Only the
            // first slot is computed below.
            bool[] validParameters = new bool[] { true, true };
            // The char mode is widened to its UTF-16 code for the comparison. 'A' therefore passes
            // only if some MPosLabelCodaBlockMode member has the numeric value 65.
            validParameters[0] = System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<int>(System.Enum.GetValues(typeof(Plugin.BravoRia.Abstractions.MPosLabelCodaBlockMode))), x => x == mode);
            if (!System.Linq.Enumerable.All(validParameters, x => x))
            {
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : MPOS_FAIL_INVALID_PARAMETER");
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : END");
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            // Negative positions are pulled to 0 rather than refused. An xPos of -5 is sent as 0.
            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            if (widthNarrow < 1) widthNarrow = 1;
            if (widthWide < 1) widthWide = 1;
            if (height < 1) height = 1;
            // Characters per row are held to 2..62. For example, 1 becomes 2 and 80 becomes 62.
            if (numberOfCharactersPerRow < 2) numberOfCharactersPerRow = 2;
            if (numberOfCharactersPerRow > 62) numberOfCharactersPerRow = 62;
            // The allowed row count depends on mode: 1..18 for 'A' and 2..4 for any other accepted
            // mode. A request for 25 rows in mode 'A' becomes 18, and 1 row in another mode
            // becomes 2.
            if (mode == 'A')
            {
                if (numberOfRowToEncode < 1) numberOfRowToEncode = 1;
                if (numberOfRowToEncode > 18) numberOfRowToEncode = 18;
            }
            else
            {
                if (numberOfRowToEncode < 2) numberOfRowToEncode = 2;
                if (numberOfRowToEncode > 4) numberOfRowToEncode = 4;
            }
            // xPos follows the prefix with no separator. For xPos 10, yPos 20, widths 2 and 4,
            // height 30, security on, 10 characters, mode 'A', 5 rows and data "X", the result is
            // B210,20,C,2,4,30,1,10,A,5,0,'X' followed by CRLF.
            string printCommand = "B2";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "C,";
            printCommand += widthNarrow.ToString() + ",";
            printCommand += widthWide.ToString() + ",";
            printCommand += height.ToString() + ",";
            // The boolean security level is written as the digit 1 or 0.
            printCommand += securityLevel ? "1," : "0,";
            printCommand += numberOfCharactersPerRow.ToString() + ",";
            // The mode goes out as the character itself, not as its numeric code.
            printCommand += mode.ToString() + ",";
            printCommand += numberOfRowToEncode.ToString() + ",";
            // The field between the row count and the data is always 0, and no argument changes
            // it.
            printCommand += "0,";
            // The data is placed between single quotes exactly as given, and CRLF closes the
            // command line.
            printCommand += "'" + data + "'\r\n";
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeCodaBlock : printCommand = " + printCommand);
            // UTF-8 turns each non-ASCII character into two or more bytes, so the byte count can
            // exceed the string length.
            byte[] commandBytes = System.Text.Encoding.UTF8.GetBytes(printCommand);
            // The call awaits the write on the connection for this DeviceID, with the instruction
            // write timeout.
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, commandBytes, true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeCodaBlock : written bytes = " + writtenBytes.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeCodaBlock : END");
            // A result of zero or less counts as a failed write. The END log line is written
            // before this check, so it appears on success and on failure alike.
            if (writtenBytes <= 0)
            {
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_WRITE;
            }
            return Plugin.BravoRia.Abstractions.MPosResult.MPOS_SUCCESS;
        }
        /// <summary>
        /// Sends a "D" barcode command through the "B2" prefix. Rotation is the only argument that
        /// can make the call fail. Position and size are clamped, and reverse selects one of two
        /// letters.
        /// </summary>
        private async System.Threading.Tasks.Task<int> drawBarcodeDataMatrix(int rotation, string data, int xPos, int yPos, int size, bool reverse)
        {
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : START");
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : size = " + size.ToString() + ", reverse = " + reverse.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : rotation = " + rotation.ToString());
            if (!IsOpen)
            {
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : MPOS_FAIL_NO_OPEN");
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : END");
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // Rotation must equal the numeric value of some MPosLabelRotation member. Any other
            // int, such as a raw degree count that matches no member, returns
            // MPOS_FAIL_INVALID_PARAMETER before anything is sent.
            if (!System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<int>(System.Enum.GetValues(typeof(Plugin.BravoRia.Abstractions.MPosLabelRotation))), x => x == rotation))
            {
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : MPOS_FAIL_INVALID_PARAMETER");
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : END");
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            // Size is held to 1..4. A size of 0 becomes 1 and 7 becomes 4.
            if (size < 1) size = 1;
            if (size > 4) size = 4;
            // Field order is position, type letter, size, reverse flag, rotation, then data. For
            // xPos 0, yPos 0, size 3, reverse off, rotation 0 and data "AB", the result is
            // B20,0,D,3,N,0,'AB' followed by CRLF.
            string printCommand = "B2";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "D,";
            printCommand += size.ToString() + ",";
            // Reverse is encoded as the letter R, and normal as N.
            printCommand += reverse ? "R," : "N,";
            printCommand += rotation.ToString() + ",";
            printCommand += "'" + data + "'\r\n";
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeDataMatrix : printCommand = " + printCommand);
            byte[] commandBytes = System.Text.Encoding.UTF8.GetBytes(printCommand);
            // The write and the mapping of its result match the other methods: a count of zero or
            // less yields MPOS_FAIL_WRITE.
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, commandBytes, true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeDataMatrix : written bytes = " + writtenBytes.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeDataMatrix : END");
            if (writtenBytes <= 0)
            {
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_WRITE;
            }
            return Plugin.BravoRia.Abstractions.MPosResult.MPOS_SUCCESS;
        }
        /// <summary>
        /// Sends an "I" barcode command. Unlike the other methods, it uses the "B3" prefix.
        /// Rotation is validated against MPosLabelRotation, and hri adds a 1 or 0 flag.
        /// </summary>
        private async System.Threading.Tasks.Task<int> drawBarcodeIMB(int rotation, string data, int xPos, int yPos, bool hri)
        {
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : START");
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : hri = " + hri.ToString() + ", rotation = " + rotation.ToString());
            if (!IsOpen)
            {
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : MPOS_FAIL_NO_OPEN");
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : END");
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_NO_OPEN;
            }
            if (!System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<int>(System.Enum.GetValues(typeof(Plugin.BravoRia.Abstractions.MPosLabelRotation))), x => x == rotation))
            {
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : MPOS_FAIL_INVALID_PARAMETER");
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : END");
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            // Only the two coordinates are clamped here, because the command has no size or width
            // field.
            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            // Rotation is written before the hri flag. For xPos 5, yPos 5, rotation 0, hri on and
            // data "123", the result is B35,5,I,0,1,'123' followed by CRLF.
            string printCommand = "B3";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "I,";
            printCommand += rotation.ToString() + ",";
            // The hri boolean becomes the digit 1 when true and 0 when false.
            printCommand += hri ? "1," : "0,";
            printCommand += "'" + data + "'\r\n";
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeIMB : printCommand = " + printCommand);
            byte[] commandBytes = System.Text.Encoding.UTF8.GetBytes(printCommand);
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, commandBytes, true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeIMB : written bytes = " + writtenBytes.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeIMB : END");
            if (writtenBytes <= 0)
            {
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_WRITE;
            }
            return Plugin.BravoRia.Abstractions.MPosResult.MPOS_SUCCESS;
        }
        /// <summary>
        /// Sends an "M" barcode command through the "B2" prefix. It takes no rotation or size, so
        /// the only rejection, apart from a closed device, is a mode that is not an
        /// MPosLabelMaxicodeMode value.
        /// </summary>
        private async System.Threading.Tasks.Task<int> drawBarcodeMaxiCode(int mode, string data, int xPos, int yPos)
        {
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : START");
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString());
            if (!IsOpen)
            {
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : MPOS_FAIL_NO_OPEN");
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : END");
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // Mode is checked for membership but never clamped. Any value that passes is written
            // unchanged as its decimal number.
            if (!System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<int>(System.Enum.GetValues(typeof(Plugin.BravoRia.Abstractions.MPosLabelMaxicodeMode))), x => x == mode))
            {
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : MPOS_FAIL_INVALID_PARAMETER");
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : END");
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            // For xPos 0, yPos 10, mode 2 and data "Z", the result is B20,10,M,2,'Z' followed by
            // CRLF, provided 2 is a member value of the mode enum.
            string printCommand = "B2";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "M,";
            printCommand += mode.ToString() + ",";
            printCommand += "'" + data + "'\r\n";
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : printCommand = " + printCommand);
            byte[] commandBytes = System.Text.Encoding.UTF8.GetBytes(printCommand);
            // A written count of zero or less is reported as MPOS_FAIL_WRITE. Any other count
            // counts as success.
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, commandBytes, true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeMaxiCode : written bytes = " + writtenBytes.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeMaxiCode : END");
            if (writtenBytes <= 0)
            {
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_WRITE;
            }
            return Plugin.BravoRia.Abstractions.MPosResult.MPOS_SUCCESS;
        }
        /// <summary>
        /// Sends a "B" barcode command through the "B2" prefix. Rotation is validated against
        /// MPosLabelRotation, and the module sizes and mode are clamped into fixed ranges rather
        /// than rejected.
        /// </summary>
        private async System.Threading.Tasks.Task<int> drawBarcodeMicroPDF(int rotation, string data, int xPos, int yPos, int moduleWidth, int moduleHeight, int mode)
        {
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : START");
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : data = " + data + ", xPos = " + xPos.ToString() + ", yPos = " + yPos.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : moduleWidth = " + moduleWidth.ToString() + ", moduleHeight = " + moduleHeight.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : mode = " + mode.ToString() + ", rotation = " + rotation.ToString());
            if (!IsOpen)
            {
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : MPOS_FAIL_NO_OPEN");
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : END");
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // Rotation is the only argument that can fail the call. The three numeric settings
            // below are clamped instead.
            if (!System.Linq.Enumerable.Any(System.Linq.Enumerable.Cast<int>(System.Enum.GetValues(typeof(Plugin.BravoRia.Abstractions.MPosLabelRotation))), x => x == rotation))
            {
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : MPOS_FAIL_INVALID_PARAMETER");
                Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : END");
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
            if (xPos < 0) xPos = 0;
            if (yPos < 0) yPos = 0;
            // Module width is held to 2..8 and module height to 1..99. A width of 1 becomes 2, and
            // a height of 150 becomes 99.
            if (moduleWidth < 2) moduleWidth = 2;
            if (moduleWidth > 8) moduleWidth = 8;
            if (moduleHeight < 1) moduleHeight = 1;
            if (moduleHeight > 99) moduleHeight = 99;
            // Mode is clamped to 0..33 rather than checked against an enum. A mode of -1 is sent
            // as 0, and 40 as 33.
            if (mode < 0) mode = 0;
            if (mode > 33) mode = 33;
            // Field order is width, height, mode, then rotation, unlike the data matrix command,
            // which puts rotation after the reverse flag. For width 3, height 4, mode 0, rotation
            // 0 and data "Q" at 1,1, the result is B21,1,B,3,4,0,0,'Q' followed by CRLF.
            string printCommand = "B2";
            printCommand += xPos.ToString() + "," + yPos.ToString() + ",";
            printCommand += "B,";
            printCommand += moduleWidth.ToString() + ",";
            printCommand += moduleHeight.ToString() + ",";
            printCommand += mode.ToString() + ",";
            printCommand += rotation.ToString() + ",";
            printCommand += "'" + data + "'\r\n";
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPDF : printCommand = " + printCommand);
            byte[] commandBytes = System.Text.Encoding.UTF8.GetBytes(printCommand);
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, commandBytes, true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroPDF : written bytes = " + writtenBytes.ToString());
            Plugin.BravoRia.Abstractions.MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroPDF : END");
            // As in the other methods, the END log line is written before this check, and any
            // count of zero or less becomes MPOS_FAIL_WRITE.
            if (writtenBytes <= 0)
            {
                return Plugin.BravoRia.Abstractions.MPosResult.MPOS_FAIL_WRITE;
            }
            return Plugin.BravoRia.Abstractions.MPosResult.MPOS_SUCCESS;
        }
    }
}
