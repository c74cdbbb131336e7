/*
 * Sends text commands to a label printer and turns its results into result codes. Each public
 * method first returns FAIL_NO_OPEN when IsOpen is false. It then checks its enum-style arguments
 * against their enum types, returning FAIL_INVALID_PARAMETER on the first mismatch, and clamps or
 * resets its numeric arguments to fixed ranges. Next it builds a comma-separated command ending in
 * CRLF and writes it through _MPosConnection, mapping a written count of zero or less to
 * FAIL_WRITE. checkPrinterStatus and directIO also read replies from _DeviceDataProcessor and pass
 * them on through _statusUpdateEvent or _dataEvent. closeService clears IsOpen, those events and
 * the connection, so any command called after it returns FAIL_NO_OPEN.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Implementation for the label printer (cross-platform).
    /// </summary>
    partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {



        /// <summary>
        /// Correct RFID.
        /// </summary>
        /// <returns>Processing result. (0:Success / Not 0:Error)</returns>
        public async Task<int> calibrateRFID()
        {
            // Sends the fixed command ">RFCP," with no parameters. The result shows only whether
            // the connection reported written bytes; no reply from the printer is read or checked.
            MPosDebug.WriteLine("LabelPrinterImplementation calibrateRFID : START");
            // Every command method in this class starts with this guard. IsOpen is cleared by
            // closeService, so after a close every call returns FAIL_NO_OPEN before touching
            // _MPosConnection.
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation calibrateRFID : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation calibrateRFID : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            // With the trailing comma and CRLF the bytes sent are ">RFCP,\r\n", eight ASCII bytes
            // in all.
            String printCommand = ">RFCP,";          
            printCommand += "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation calibrateRFID : printCommand = " + printCommand);

            // The arguments true, true and WRITE_TIMEOUT_ANK_INSTRUCTION are the same in every
            // command writer here except checkPrinterStatus. The awaited count is the only
            // feedback used to decide the result.
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation calibrateRFID : written bytes = " + writtenBytes);

            // The END log line is written before the count is checked, so it appears both on
            // success and on a write failure.
            MPosDebug.WriteLine("PrinterImplementation calibrateRFID : END");

            // Only zero or a negative count is treated as failure. Any positive count, even one
            // smaller than the command length, returns SUCCESS.
            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Check printer status.
        /// </summary>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<uint> checkPrinterStatus()
        {
            // Sends the "^cp" status request and waits for a reply. The last two reply bytes are
            // turned into a bitmask, which is passed to _statusUpdateEvent and also returned.
            // Unlike the drawing commands, this method reads from the device, so it also checks
            // that _MPosConnection is not null.
            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : START");
            // closeService sets _MPosConnection to null as well as clearing IsOpen, so either
            // condition alone is enough to refuse the call.
            if ((!IsOpen) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END");
                // The return type is uint. The FAIL_NO_OPEN and FAIL_READ constants come back
                // through the same value as the status bitmask built below.
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            // The plain request is the five ASCII bytes "^cp\r\n". In BGATE mode it is wrapped
            // below; otherwise it is sent as is.
            byte[] apiCommand = Encoding.ASCII.GetBytes("^cp" + "\r\n");
            // In BGATE mode the read-mode command with AUTO_ENABLE is built for this DeviceID and
            // the request gets an MPos header. The two are concatenated in that order, read-mode
            // first, so both reach the device in a single write.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                byte[] readModeCmdData = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
                byte[] commandWithHeader = MPosBgateCmdBuilder.addMPosHeaderData((uint)DeviceID, apiCommand);
                apiCommand = MPosByteArrayHelper.concat(new byte[][] { readModeCmdData, commandWithHeader });
            }
            // This write passes false for both flags, unlike the other commands, and its count is
            // not checked. A failed write shows up only as missing reply data in the read that
            // follows.
            await _MPosConnection.writeAsync(DeviceID, apiCommand, false, false, WRITE_TIMEOUT_ANK_INSTRUCTION);

            // The reply is taken from _DeviceDataProcessor rather than from the connection
            // directly. A null result means nothing usable arrived and becomes FAIL_READ.
            byte[] readData = await _DeviceDataProcessor.getDataFromMemoryStream(2, null, 1500);
            if (readData == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : NO DATA READ");
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END");
                return MPosDeviceResult.FAIL_READ;
            }

            // At least two bytes are needed because only the last two are decoded. This check
            // keeps the indexes Length - 2 and Length - 1 from going negative.
            if (readData.Length < 2)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : NOT EXPECTED DATA");
                MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END");
                return MPosDeviceResult.FAIL_READ;
            }

            // Any bytes before the last two are ignored; only the final pair is logged and
            // decoded.
            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : readData[" + (readData.Length - 2) + "] = " + readData[readData.Length - 2]);
            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : readData[" + (readData.Length - 1) + "] = " + readData[readData.Length - 1]);
            // Each tested bit adds a different power of two, so the sums never collide and the
            // largest possible value is 511. In the second-to-last byte, bits 0x80, 0x40, 0x20,
            // 0x10, 0x08 and 0x04 map to 1, 2, 4, 8, 16 and 32, in reverse order. Its bits 0x02
            // and 0x01 are not used.
            UInt32 statusList = 0;

            // Worked example: a second-to-last byte of 0x84 sets 0x04, adding 32, and 0x80, adding
            // 1. A last byte of 0x60 sets 0x40, adding 128, and 0x20, adding 256. The result is
            // 417.
            if ((readData[readData.Length - 2] & 0x04) != 0)
            {
                statusList += 32;
            }
            if ((readData[readData.Length - 2] & 0x08) != 0)
            {
                statusList += 16;
            }
            if ((readData[readData.Length - 2] & 0x10) != 0)
            {
                statusList += 8;
            }
            if ((readData[readData.Length - 2] & 0x20) != 0)
            {
                statusList += 4;
            }
            if ((readData[readData.Length - 2] & 0x40) != 0)
            {
                statusList += 2;
            }
            if ((readData[readData.Length - 2] & 0x80) != 0)
            {
                statusList += 1;
            }
            // In the last byte, 0x80 maps to 64 and 0x40 to 128, the opposite of their bit order,
            // and 0x20 maps to 256. Its low five bits are not used.
            if ((readData[readData.Length - 1] & 0x80) != 0)
            {
                statusList += 64;
            }
            if ((readData[readData.Length - 1] & 0x40) != 0)
            {
                statusList += 128;
            }
            if ((readData[readData.Length - 1] & 0x20) != 0)
            {
                statusList += 256;
            }

            // The event fires only on a successful read, before the value is returned. The
            // null-conditional call allows no subscriber, which is the state closeService leaves
            // behind.
            _statusUpdateEvent?.Invoke(statusList);
            MPosDebug.WriteLine("LabelPrinterImplementation checkPrinterStatus : END");
            return statusList;
        }


        /// <summary>
        /// Module common command.
        /// </summary>
        /// <param name="modeAttribute">Command-M attributes.</param>
        /// <param name="data">Command-D data.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> commonCommand(bool modeAttribute, string data)
        {
            // Builds "M" followed by 1 or 0 from modeAttribute, a comma, the caller's data and
            // CRLF. For example, commonCommand(true, "LABEL01") sends "M1,LABEL01\r\n".
            MPosDebug.WriteLine("LabelPrinterImplementation commonCommand : START");
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation commonCommand : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation commonCommand : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            // The data is checked only when modeAttribute is true; it must then be 1 to 12
            // characters. When it is false, any data, including null or empty, is accepted.
            if (modeAttribute)
            {
                if (string.IsNullOrEmpty(data))
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation commonCommand : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("LabelPrinterImplementation commonCommand : END");
                    return MPosDeviceResult.FAIL_INVALID_PARAMETER;
                }

                // The limit counts UTF-16 characters. Because the command is encoded with
                // Encoding.ASCII, any non-ASCII character is sent as '?' but still takes one byte.
                if (data.Length > 12)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation commonCommand : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("LabelPrinterImplementation commonCommand : END");
                    return MPosDeviceResult.FAIL_INVALID_PARAMETER;
                }
            }
            

            String printCommand = "M" + (modeAttribute ? "1" : "0") + ",";
            // Appending a null string adds nothing in C#, so commonCommand(false, null) sends
            // "M0,\r\n".
            printCommand += data;
            printCommand += "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation commonCommand : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("LabelPrinterImplementation commonCommand : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("LabelPrinterImplementation commonCommand : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Set continuous Mode.
        /// </summary>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> setContinuousMode()
        {
            // Sends "T2,\r\n". setNearEndMode below sends the same command with 0 instead of 2;
            // neither takes arguments, and neither reads a reply.
            MPosDebug.WriteLine("LabelPrinterImplementation setContinuousMode : START");
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setContinuousMode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setContinuousMode : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            String printCommand = "T2,";
            printCommand += "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation setContinuousMode : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation setContinuousMode : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation setContinuousMode : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Set Near End mode.
        /// </summary>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> setNearEndMode()
        {
            // Sends "T0,\r\n", the same "T" command that setContinuousMode sends with 2.
            MPosDebug.WriteLine("LabelPrinterImplementation setNearEndMode : START");
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setNearEndMode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setNearEndMode : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            String printCommand = "T0,";
            printCommand += "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation setNearEndMode : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation setNearEndMode : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation setNearEndMode : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print RFID Pass fail label
        /// </summary>
        /// <param name="mode">Mode to display the pass/fail label.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> printRfidPassFail(char mode)
        {
            // Sends ">RRIE," followed by the mode character and CRLF, after checking that mode
            // matches a PrinterPassFailDisplayMode value.
            MPosDebug.WriteLine("LabelPrinterImplementation printRfidPassFail : START");
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation printRfidPassFail : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation printRfidPassFail : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            // The char mode is widened to its UTF-16 code before it is compared with the enum's
            // integer values. A member matches a character only if its value equals that code; for
            // example, a value of 49 matches '1'.
            if (!Enum.GetValues(typeof(PrinterPassFailDisplayMode)).Cast<int>().Any(x => x == mode))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation printRfidPassFail : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation printRfidPassFail : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            String printCommand = ">RRIE,";
            // The character itself is appended, not its numeric code, so mode '1' produces
            // ">RRIE,1\r\n".
            printCommand += mode;
            printCommand += "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation printRfidPassFail : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation printRfidPassFail : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation printRfidPassFail : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print the barcode.
        /// </summary>
        /// <param name="hri">Barcode character (HRI) printing position specification.</param>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="barcodeType">Barcode type.</param>
        /// <param name="data">Barcode data.</param>
        /// <param name="xPos">Barcode printing position X.</param>
        /// <param name="yPos">Barcode printing position Y.</param>
        /// <param name="widthNarrow">Narrow bar width (dot).</param>
        /// <param name="widthWide">Wide bar width (dot).</param>
        /// <param name="height">Barcode height (dot).</param>
        /// <param name="quietZoneWidth">Quiet zone width (dot).</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> drawBarcode1D(int hri, int rotation, int barcodeType, string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, int quietZoneWidth)
        {
            // Flow: rotation, HRI position and barcode type are checked against their enums and
            // rejected on a mismatch. Then the numbers are normalised: negative positions become
            // 0, bar widths outside 1 to 5 become 3, the height is held between 1 and a limit that
            // depends on HRI and rotation, and the quiet zone is clamped to 10 to 28.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", widthNarrow = " + widthNarrow + ", widthWide = " + widthWide + ", height = " + height + ", quietZoneWidth = " + quietZoneWidth);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : hri = " + hri + ", rotation = " + rotation + ", barcodeType = " + barcodeType);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            // The checks run in the order rotation, hri, barcodeType, and the first failure
            // returns. The same enum test on MPosLabelRotation is repeated by every drawing method
            // below.
            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(BarcodeHriLocation)).Cast<int>().Any(x => x == hri))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }
            
            if (!Enum.GetValues(typeof(BarcodeSpecification1D)).Cast<int>().Any(x => x == barcodeType))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            // Negative coordinates become 0. No upper limit is applied here or in any other
            // drawing method, so large positions are sent as given.
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // Out-of-range widths are replaced by 3, not moved to the nearest limit. widthNarrow 9
            // becomes 3, not 5, and 0 also becomes 3.
            if ((widthNarrow < 1)||(widthNarrow > 5))
            {
                widthNarrow = 3;
            }
            if ((widthWide < 1) || (widthWide > 5))
            {
                widthWide = 3;
            }

            // The height limit depends on both HRI position and rotation. For each HRI position,
            // RIGHT and LEFT allow 50 dots more than NORMAL and UPSIDE_DOWN. NONE gives 880 or
            // 930, ABOVE gives 860 or 910, and BELOW gives 870 or 920.
            uint maxHeight = 0;
            switch (hri)
            {
                case (int)BarcodeHriLocation.NONE:
                    {
                        switch (rotation)
                        {
                            case (int)MPosLabelRotation.NORMAL:
                                maxHeight = 880;
                                break;
                            case (int)MPosLabelRotation.RIGHT:
                                maxHeight = 930;
                                break;
                            case (int)MPosLabelRotation.LEFT:
                                maxHeight = 930;
                                break;
                            case (int)MPosLabelRotation.UPSIDE_DOWN:
                                maxHeight = 880;
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case (int)BarcodeHriLocation.ABOVE:
                    {
                        switch (rotation)
                        {
                            case (int)MPosLabelRotation.NORMAL:
                                maxHeight = 860;
                                break;
                            case (int)MPosLabelRotation.RIGHT:
                                maxHeight = 910;
                                break;
                            case (int)MPosLabelRotation.LEFT:
                                maxHeight = 910;
                                break;
                            case (int)MPosLabelRotation.UPSIDE_DOWN:
                                maxHeight = 860;
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case (int)BarcodeHriLocation.BELOW:
                    {
                        switch (rotation)
                        {
                            case (int)MPosLabelRotation.NORMAL:
                                maxHeight = 870;
                                break;
                            case (int)MPosLabelRotation.RIGHT:
                                maxHeight = 920;
                                break;
                            case (int)MPosLabelRotation.LEFT:
                                maxHeight = 920;
                                break;
                            case (int)MPosLabelRotation.UPSIDE_DOWN:
                                maxHeight = 870;
                                break;
                            default:
                                break;
                        }
                    }
                    break;
            }
            // The lower bound is applied first, so a height of 0 or less becomes 1. For example,
            // hri BELOW with rotation NORMAL and height 1000 ends at 870, and height -5 ends at 1.
            if (height < 1)
            {
                height = 1;
            }

            // At this point height is at least 1, so comparing it with the unsigned maxHeight is a
            // plain size comparison.
            if (height > maxHeight)
            {
                height = (int)maxHeight;
            }

            // The quiet zone is clamped, not reset: 5 becomes 10 and 40 becomes 28.
            if (quietZoneWidth < 10)
            {
                quietZoneWidth = 10;
            }

            if (quietZoneWidth > 28)
            {
                quietZoneWidth = 28;
            }

            // There is no comma between "B1" and xPos, so the X digits follow the prefix directly.
            // drawBarcode1D(h, r, t, "123", 10, 20, 2, 4, 100, 12) sends
            // "B110,20,r,t,2,4,100,12,h,'123'\r\n", where h, r and t are the numeric enum values.
            // The other drawing methods join their prefix the same way.
            String printCommand = "B1";
            printCommand += xPos + "," + yPos + ",";
            printCommand += rotation + ",";
            printCommand += barcodeType + ",";
            printCommand += widthNarrow + ",";
            printCommand += widthWide + ",";
            printCommand += height + ",";
            printCommand += quietZoneWidth + ",";
            printCommand += hri + ",";
            // The data goes between single quotes as is; no characters in it are escaped or
            // checked.
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcode1D : printCommand = " + printCommand);

            // Barcode commands are encoded as UTF-8, so non-ASCII data goes out as multi-byte
            // sequences. The text and control commands here use ASCII, except drawText9, which
            // uses a code page.
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawBarcode1D : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcode1D : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print the barcode.
        /// </summary>
        /// <param name="checkDigitSelection">Checkdigit selectio.</param>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="hri">Barcode character (HRI) printing position specification.</param>
        /// <param name="data">Barcode data.</param>
        /// <param name="xPos">Barcode printing position X.</param>
        /// <param name="yPos">Barcode printing position Y.</param>
        /// <param name="verticalMagnification">Vertical magnification.</param>
        /// <param name="horizonalMagnification">Horizonal magnification.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> drawBarcodePdf417(int checkDigitSelection, int rotation, int hri, string data, int xPos, int yPos, int verticalMagnification, int horizonalMagnification)
        {
            // Sends a "B3" command. It is checked like drawBarcode1D, but takes magnification
            // factors and a check-digit choice instead of bar widths, height and quiet zone.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", verticalMagnification = " + verticalMagnification + ", horizonalMagnification = " + horizonalMagnification);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : checkDigitSelection = " + checkDigitSelection + ", rotation = " + rotation + ", hri = " + hri);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(BarcodeHriLocation)).Cast<int>().Any(x => x == hri))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            // checkDigitSelection is checked last, after rotation and hri, against the
            // CheckDigitSelection enum. drawBarcodeMicroPdf417 checks it the same way.
            if (!Enum.GetValues(typeof(CheckDigitSelection)).Cast<int>().Any(x => x == checkDigitSelection))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // Both magnifications must be 2 to 8; a value outside that range on either side is
            // reset to 2. For example, 9 becomes 2, not 8.
            if ((verticalMagnification < 2) || (verticalMagnification > 8))
            {
                verticalMagnification = 2;
            }
            if ((horizonalMagnification < 2) || (horizonalMagnification > 8))
            {
                horizonalMagnification = 2;
            }
            
            // The fields go in the order x, y, rotation, vertical magnification, horizontal
            // magnification, check digit, hri, then the quoted data. For example:
            // "B35,5,r,3,3,c,h,'ABC'\r\n".
            String printCommand = "B3";
            printCommand += xPos + "," + yPos + ",";
            printCommand += rotation + ",";
            printCommand += verticalMagnification + ",";
            printCommand += horizonalMagnification + ",";
            printCommand += checkDigitSelection + ",";
            printCommand += hri + ",";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePdf417 : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodePdf417 : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodePdf417 : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print the QR code.
        /// </summary>
        /// <param name="model">Model.</param>
        /// <param name="errorCorrectionLevel">Error correction level.</param>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="data">Barcode data.</param>
        /// <param name="xPos">Barcode printing position X.</param>
        /// <param name="yPos">Barcode printing position Y.</param>
        /// <param name="size">Data module size.</param>
        /// <param name="inputMode">Input mode.</param>
        /// <param name="dataType">Input data type.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> drawBarcodeQr(int model, int errorCorrectionLevel, int rotation, string data, int xPos, int yPos, int size, char inputMode, int dataType)
        {
            // Four enum checks run in order: model, errorCorrectionLevel, rotation and dataType.
            // inputMode is not checked and is written as the caller gave it.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : START");            
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", size = " + size + ", inputMode = " + inputMode);            
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : model = " + model + ",  errorCorrectionLevel = " + errorCorrectionLevel);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : rotation = " + rotation + ",  dataType = " + dataType);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(QrCodeModel)).Cast<int>().Any(x => x == model))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(ErrorCorrectionLevel)).Cast<int>().Any(x => x == errorCorrectionLevel))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(DesignatedDataType)).Cast<int>().Any(x => x == dataType))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // The module size is clamped to 1 to 10 (0 becomes 1, 15 becomes 10), unlike the
            // magnification factors elsewhere, which are reset.
            if (size < 1)
            {
                size = 1;
            }
            if (size > 10)
            {
                size = 10;
            }

            // The "B5" prefix is shared with drawBarcodeMicroQr and drawBarcodeGs1DigitalLink.
            // They use the same field layout but put fixed letters in the model and data-type
            // positions where this method writes the caller's values. "V" is always the fourth
            // field.
            String printCommand = "B5";
            printCommand += xPos + "," + yPos + ",";
            printCommand += model + ",";
            printCommand += "V,";
            printCommand += size + ",";
            printCommand += errorCorrectionLevel + ",";
            printCommand += rotation + ",";
            printCommand += dataType + ",";
            // The input-mode character is written as a character, followed by a comma and the
            // opening quote of the data. For example, a mode 'A' with data "xyz" ends the command
            // with "A,'xyz'\r\n".
            printCommand += inputMode + "," + "'";
            printCommand += data;
            printCommand += "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeQr : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeQr : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeQr : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print the Maxi code.
        /// </summary>
        /// <param name="mode">Mode.</param>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="data">Barcode data.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> drawBarcodeMaxicode(char mode, int rotation, string data)
        {
            // Sends a "B6" command with only mode, rotation and data; this command takes no
            // position or size fields. Only rotation is checked against its enum.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxicode : START");            
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxicode : mode = " + mode + ", rotation = " + rotation);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxicode : data = " + data);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxicode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxicode : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxicode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxicode : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            // A mode outside '2' to '6' is not rejected but replaced by '2'. The comparison uses
            // character codes, so '7', '1' and 'a' all become '2'.
            if(!((mode >= '2') && (mode <= '6')))
            {
                mode = '2';
            }

            // The mode character directly follows the prefix. Mode '4' with rotation r sends
            // "B64,r,'data'\r\n".
            String printCommand = "B6";
            printCommand += mode + ",";
            printCommand += rotation + ",";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxicode : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeQr : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeQr : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print the Aztec code.
        /// </summary>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="data">Barcode data.</param>
        /// <param name="xPos">Barcode printing position X.</param>
        /// <param name="yPos">Barcode printing position Y.</param>
        /// <param name="size">Data module size.</param>
        /// <param name="extendedChannel">Extended channel interpretation enable / disable.</param>
        /// <param name="errorCorrectionLevel">Error correction level.</param>
        /// <param name="menuSymbol">Menu symbol.</param>
        /// <param name="numberOfSymbols">Number of symbols (1 to 26).</param>
        /// <param name="optionalID">Option ID (0 to 35).</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> drawBarcodeAztec(int rotation, string data, int xPos, int yPos, int size, bool extendedChannel, int errorCorrectionLevel, bool menuSymbol, int numberOfSymbols, string optionalID)
        {
            // Sends a "B2" command. Only rotation is checked against its enum; every numeric field
            // is clamped to a range, and the two flags become 1 or 0.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : START");            
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", size = " + size);            
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : extendedChannel = " + extendedChannel + ",  errorCorrectionLevel = " + errorCorrectionLevel);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : menuSymbol = " + menuSymbol + ",  numberOfSymbols = " + numberOfSymbols);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : optionalID = " + optionalID + ", rotation = " + rotation);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // The module size is clamped to 1 to 10, the same range the QR methods use.
            if (size < 1)
            {
                size = 1;
            }
            if (size > 10)
            {
                size = 10;
            }

            // The error-correction value is clamped to 0 to 300, so 350 becomes 300 and -1 becomes
            // 0.
            if(errorCorrectionLevel < 0)
            {
                errorCorrectionLevel = 0;
            }
            if (errorCorrectionLevel > 300)
            {
                errorCorrectionLevel = 300;
            }
            // The symbol count is clamped to 1 to 26, the range given for numberOfSymbols in the
            // parameter docs.
            if (numberOfSymbols < 1)
            {
                numberOfSymbols = 1;
            }
            if (numberOfSymbols > 26)
            {
                numberOfSymbols = 26;
            }

            // After the coordinates comes the fixed letter "A". The fields that follow are size,
            // extended channel, error correction, menu symbol, symbol count, optional ID and
            // rotation, then the quoted data. Rotation comes near the end here, unlike in the
            // other barcode commands.
            String printCommand = "B2";
            printCommand += xPos + "," + yPos + ",";
            printCommand += "A,";
            printCommand += size + ",";
            // Each bool is written as "1" or "0" with its comma.
            if (extendedChannel)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            printCommand += errorCorrectionLevel + ",";
            if (menuSymbol)
            {
                printCommand += "1,";
            }
            else
            {
                printCommand += "0,";
            }
            printCommand += numberOfSymbols + ",";
            // optionalID is inserted as given. The 0 to 35 range in its parameter docs is not
            // enforced here, and a null string adds nothing, which leaves an empty field between
            // two commas.
            printCommand += optionalID + ",";
            printCommand += rotation + ",";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeAztec : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeAztec : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeAztec : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print the Postnet code.
        /// </summary>
        /// <param name="mode">Mode.</param>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="data">Barcode data.</param>
        /// <param name="xPos">Barcode printing position X.</param>
        /// <param name="yPos">Barcode printing position Y.</param>
        /// <param name="verticalMagnification">Vertical magnification.</param>
        /// <param name="horizonalMagnification">Horizonal magnification.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> drawBarcodePostnet(char mode, int rotation, string data, int xPos, int yPos, int verticalMagnification, int horizonalMagnification)
        {
            // Sends a "B9" command with rotation, a mode letter and magnifications. Only rotation
            // is checked against its enum; mode is reduced to one of two letters.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePostnet : START");            
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePostnet : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", verticalMagnification = " + verticalMagnification + ", horizonalMagnification = " + horizonalMagnification);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePostnet : mode = " + mode + ",  rotation = " + rotation);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePostnet : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePostnet : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePostnet : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePostnet : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // Vertical magnification must be 2 to 8 and horizontal 1 to 5. Either one out of range
            // becomes 2, so a horizontal value of 6 becomes 2 even though 1 is allowed.
            if ((verticalMagnification < 2) || (verticalMagnification > 8))
            {
                verticalMagnification = 2;
            }
            if ((horizonalMagnification < 1) || (horizonalMagnification > 5))
            {
                horizonalMagnification = 2;
            }

            // drawBarcodeRss also starts its command with "B9" but sends a different set of fields
            // after the coordinates.
            String printCommand = "B9";
            printCommand += xPos + "," + yPos + ",";
            printCommand += rotation + ",";
            // Only lowercase 'p' selects "P,". Every other character, including uppercase 'P',
            // writes "U,".
            if (mode == 'p')
            {
                printCommand += "P,";
            }
            else
            {
                printCommand += "U,";
            }
            printCommand += verticalMagnification + ",";
            printCommand += horizonalMagnification + ",";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodePostnet : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodePostnet : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodePostnet : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print the MicroPDF 417 code.
        /// </summary>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="data">Barcode data.</param>
        /// <param name="xPos">Barcode printing position X.</param>
        /// <param name="yPos">Barcode printing position Y.</param>
        /// <param name="verticalMagnification">Vertical magnification.</param>
        /// <param name="horizonalMagnification">Horizonal magnification.</param>
        /// <param name="numberOfCharactersPerRow">The number of characters per row.</param>
        /// <param name="numberOfRowToEncode">Specifies the number of rows to encode.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> drawBarcodeMaxiCode(int rotation, string data, int xPos, int yPos, int verticalMagnification, int horizonalMagnification, int numberOfCharactersPerRow, int numberOfRowToEncode)
        {
            // Sends a "B8" command with position, rotation, two magnifications and the row and
            // column counts. Only rotation is checked against its enum; everything else is clamped
            // or reset.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", verticalMagnification = " + verticalMagnification + ", horizonalMagnification = " + horizonalMagnification);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : rotation = " + rotation + ", numberOfCharactersPerRow = " + numberOfCharactersPerRow + ", numberOfRowToEncode = " + numberOfRowToEncode);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // As in drawBarcodePdf417, magnifications outside 2 to 8 are reset to 2.
            if ((verticalMagnification < 2) || (verticalMagnification > 8))
            {
                verticalMagnification = 2;
            }
            if ((horizonalMagnification < 2) || (horizonalMagnification > 8))
            {
                horizonalMagnification = 2;
            }
            // The characters-per-row and row counts are each clamped to 1 to 100: 0 becomes 1 and
            // 150 becomes 100.
            if (numberOfCharactersPerRow < 1)
            {
                numberOfCharactersPerRow = 1;
            }
            if (numberOfCharactersPerRow > 100)
            {
                numberOfCharactersPerRow = 100;
            }
            if (numberOfRowToEncode < 1)
            {
                numberOfRowToEncode = 1;
            }
            if (numberOfRowToEncode > 100)
            {
                numberOfRowToEncode = 100;
            }

            // The fields go in the order x, y, rotation, vertical magnification, horizontal
            // magnification, characters per row and rows, then the quoted data.
            String printCommand = "B8";
            printCommand += xPos + "," + yPos + ",";
            printCommand += rotation + ",";
            printCommand += verticalMagnification + ",";
            printCommand += horizonalMagnification + ",";
            printCommand += numberOfCharactersPerRow + ",";
            printCommand += numberOfRowToEncode + ",";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMaxiCode : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMaxiCode : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMaxiCode : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print the MicroPDF 417 code.
        /// </summary>
        /// <param name="checkDigitSelection">Checkdigit selectio.</param>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="data">Barcode data.</param>
        /// <param name="xPos">Barcode printing position X.</param>
        /// <param name="yPos">Barcode printing position Y.</param>
        /// <param name="verticalMagnification">Vertical magnification.</param>
        /// <param name="horizonalMagnification">Horizonal magnification.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> drawBarcodeMicroPdf417(int checkDigitSelection, int rotation, string data, int xPos, int yPos, int verticalMagnification, int horizonalMagnification)
        {
            // Sends a "B7" command. Rotation and check-digit choice are checked against their
            // enums, and magnifications outside 2 to 8 are reset to 2.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPdf417 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPdf417 : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", verticalMagnification = " + verticalMagnification + ", horizonalMagnification = " + horizonalMagnification);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPdf417 : rotation = " + rotation + ", checkDigitSelection = " + checkDigitSelection);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPdf417 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPdf417 : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPdf417 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPdf417 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(CheckDigitSelection)).Cast<int>().Any(x => x == checkDigitSelection))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPdf417 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPdf417 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            if ((verticalMagnification < 2) || (verticalMagnification > 8))
            {
                verticalMagnification = 2;
            }
            if ((horizonalMagnification < 2) || (horizonalMagnification > 8))
            {
                horizonalMagnification = 2;
            }

            // The fields are the same as in drawBarcodePdf417 without the hri field: x, y,
            // rotation, vertical magnification, horizontal magnification, check digit, then the
            // quoted data.
            String printCommand = "B7";
            printCommand += xPos + "," + yPos + ",";
            printCommand += rotation + ",";
            printCommand += verticalMagnification + ",";
            printCommand += horizonalMagnification + ",";
            printCommand += checkDigitSelection + ",";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroPdf417 : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroPdf417 : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroPdf417 : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print the micro QR code.
        /// </summary>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="data">Barcode data.</param>
        /// <param name="xPos">Barcode printing position X.</param>
        /// <param name="yPos">Barcode printing position Y.</param>
        /// <param name="size">Data module size.</param>
        /// <param name="inputMode">Input mode.</param>
        /// <param name="dataType">Input data type.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> drawBarcodeMicroQr(int rotation, string data, int xPos, int yPos, int size, char inputMode, int dataType)
        {
            // Builds the same "B5" command as drawBarcodeQr, but the caller cannot set model or
            // error level. Only rotation and dataType are checked against their enums.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroQr : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroQr : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", size = " + size + ", inputMode = " + inputMode);            
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroQr : rotation = " + rotation + ",  dataType = " + dataType);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroQr : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroQr : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            
            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroQr : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroQr : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(DesignatedDataType)).Cast<int>().Any(x => x == dataType))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroQr : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroQr : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // The size is clamped to 1 to 10, as in drawBarcodeQr.
            if (size < 1)
            {
                size = 1;
            }
            if (size > 10)
            {
                size = 10;
            }

            // The model, fourth and error-level positions always carry the fixed letters "M", "V"
            // and "L". Rotation, data type and input mode come from the caller.
            String printCommand = "B5";
            printCommand += xPos + "," + yPos + ",";
            printCommand += "M,";
            printCommand += "V,";
            printCommand += size + ",";
            printCommand += "L,";
            printCommand += rotation + ",";
            printCommand += dataType + ",";
            printCommand += inputMode + "," + "'";
            printCommand += data;
            printCommand += "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeMicroQr : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroQr : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeMicroQr : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print the rss code.
        /// </summary>
        /// <param name="mode">Mode (Omnidirectional:'o', Truncated:'t', Stacked:'s', Expanded:'e').</param>
        /// <param name="data">Barcode data.</param>
        /// <param name="xPos">Barcode printing position X.</param>
        /// <param name="yPos">Barcode printing position Y.</param>
        /// <param name="widthNarrow">Narrow bar width.</param>
        /// <param name="widthWide">Wide bar width.</param>
        /// <param name="height">Barcode height.</param>
        /// <param name="securityLevel">Security level.</param>
        /// <param name="numberOfCharactersPerRow">The number of characters per row.</param>
        /// <param name="numberOfRowToEncode">Specifies the number of rows to encode.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> drawBarcodeRss(char mode, string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, int numberOfRowToEncode)
        {
            // Unlike the other barcode methods, rotation is not a parameter here; it is derived
            // from the mode character. The mode also sets the height limit. The command is "B9"
            // with the mode letter, widths, height, a security flag and the row and column counts.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRss : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRss : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", widthNarrow = " + widthNarrow + ", widthWide = " + widthWide + ", height = " + height);
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRss : mode = " + mode + ", securityLevel = " + securityLevel + ", numberOfCharactersPerRow = " + numberOfCharactersPerRow + ", numberOfRowToEncode = " + numberOfRowToEncode);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRss : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRss : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            // Mode 'o' gives 0, 't' gives RIGHT, 's' gives LEFT and 'e' gives UPSIDE_DOWN. Any
            // other character leaves 0, goes on to the enum check below, and is later written into
            // the command unchanged.
            int rotation = 0;
            switch (mode)
            {
                case 'o':
                    {
                        rotation = 0;
                    }
                    break;
                case 't':
                    {
                        rotation = (int)MPosLabelRotation.RIGHT;
                    }
                    break;
                case 's':
                    {
                        rotation = (int)MPosLabelRotation.LEFT;
                    }
                    break;
                case 'e':
                    {
                        rotation = (int)MPosLabelRotation.UPSIDE_DOWN;
                    }
                    break;
            }

            // This passes only if the derived value is an MPosLabelRotation member. For an
            // unlisted mode it depends on whether 0 is a member.
            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRss : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRss : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // As in drawBarcode1D, bar widths outside 1 to 5 are reset to 3.
            if ((widthNarrow < 1) || (widthNarrow > 5))
            {
                widthNarrow = 3;
            }
            if ((widthWide < 1) || (widthWide > 5))
            {
                widthWide = 3;
            }
            // Modes 't' and 's' allow a height of up to 800. For 'o', 'e' and any other mode the
            // limit stays 0, so the upper clamp below sets height to 0.
            uint maxHeight = 0;
            switch (mode)
            {
                case 'o':
                    {
                        maxHeight = 0;
                    }
                    break;
                case 't':
                case 's':
                    {
                        maxHeight = 800;
                    }
                    break;
                case 'e':
                    {
                        maxHeight = 0;
                    }
                    break;
            }
            // The lower bound is widthWide after its reset. For example, widthWide 7 becomes 3, so
            // a height of 2 is raised to 3; with mode 't' it may then go up to 800.
            if (height < widthWide)
            {
                height = widthWide;
            }

            if (height > maxHeight)
            {
                height = (int)maxHeight;
            }            

            // Characters per row are clamped to 2 to 22, but the row count is reset to 3 when it
            // falls outside 3 to 10. So 1 becomes 2 for the first, and 12 becomes 3 for the
            // second.
            if (numberOfCharactersPerRow < 2)
            {
                numberOfCharactersPerRow = 2;
            }
            if (numberOfCharactersPerRow > 22)
            {
                numberOfCharactersPerRow = 22;
            }
            if ((numberOfRowToEncode < 3)||(numberOfRowToEncode > 10))
            {
                numberOfRowToEncode = 3;
            }

            // The fields go in the order x, y, derived rotation, the mode character, narrow width,
            // wide width, height, a 0 or 1 security flag, characters per row and rows, then the
            // quoted data.
            String printCommand = "B9";
            printCommand += xPos + "," + yPos + ",";
            printCommand += rotation + ",";
            printCommand += mode + ",";
            printCommand += widthNarrow + ",";
            printCommand += widthWide + ",";
            printCommand += height + ",";
            if (securityLevel == false)
            {
                printCommand += "0,";
            }
            else
            {
                printCommand += "1,";
            }
            printCommand += numberOfCharactersPerRow + ",";
            printCommand += numberOfRowToEncode + ",";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeRss : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeRss : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeRss : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print the barcode.
        /// </summary>
        /// <param name="errorCorrectionLevel">Error correction level.</param>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="data">Barcode data.</param>
        /// <param name="xPos">Barcode printing position X.</param>
        /// <param name="yPos">Barcode printing position Y.</param>
        /// <param name="size">Data module size.</param>
        /// <param name="inputMode">Input mode.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> drawBarcodeGs1DigitalLink(int errorCorrectionLevel, int rotation, string data, int xPos, int yPos, int size, char inputMode)
        {
            // Builds the same "B5" command as drawBarcodeQr, with the letter "Q" fixed in both the
            // model and data-type positions. Error level and rotation are checked against their
            // enums; inputMode is not checked.
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeGS1DigitalLink : START");            
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeGS1DigitalLink : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", size = " + size + ", inputMode = " + inputMode);            
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeGS1DigitalLink : errorCorrectionLevel = " + errorCorrectionLevel + ", rotation = " + rotation);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeGS1DigitalLink : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeGS1DigitalLink : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }
            
            if (!Enum.GetValues(typeof(ErrorCorrectionLevel)).Cast<int>().Any(x => x == errorCorrectionLevel))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeGS1DigitalLink : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeGS1DigitalLink : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeGS1DigitalLink : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeGS1DigitalLink : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }
            
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // The size is clamped to 1 to 10, as in the other "B5" builders.
            if (size < 1)
            {
                size = 1;
            }
            if (size > 10)
            {
                size = 10;
            }

            // Compared with drawBarcodeQr, only the model field and the field after rotation
            // change, both to "Q". Error level, size and input mode fill the same positions.
            String printCommand = "B5";
            printCommand += xPos + "," + yPos + ",";
            printCommand += "Q,";
            printCommand += "V,";
            printCommand += size + ",";
            printCommand += errorCorrectionLevel + ",";
            printCommand += rotation + ",";
            printCommand += "Q,";
            printCommand += inputMode + "," + "'";
            printCommand += data;
            printCommand += "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawBarcodeGS1DigitalLink : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.UTF8.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawBarcodeGS1DigitalLink : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawBarcodeGS1DigitalLink : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }        

        /// <summary>
        /// Print the bold characters.
        /// </summary>
        /// <param name="enabled">Bold printing enable / disable.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> setBold(bool enabled)
        {
            // Sends "I0,S,0\r\n" to turn bold on or "I0,F,0\r\n" to turn it off. It takes no other
            // parameters and reads no reply.
            MPosDebug.WriteLine("LabelPrinterImplementation setBold : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setBold : enabled = " + enabled);
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setBold : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setBold : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            String printCommand = "I0,";
            if (enabled)
            {
                printCommand += "S";
            }
            else
            {
                printCommand += "F";
            }
            printCommand += ",0\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation setBold : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation setBold : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation setBold : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print text.
        /// </summary>
        /// <param name="fontSelection">Font selection.</param>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="alignment">Printing alignment.</param>
        /// <param name="data">Printing data.</param>
        /// <param name="xPos">Printing position X.</param>
        /// <param name="yPos">Printing position Y.</param>
        /// <param name="multiHeight">Character-height multiplication ratio</param>
        /// <param name="multiWidth">Character-width multiplication ratio.</param>
        /// <param name="targetLineWidth">Free line printing interpretation start position.</param>
        /// <returns>Processing result. (0:Success / Not 0:Error)</returns>
        public async Task<int> drawText8(char fontSelection, int rotation, int alignment, string data, int xPos, int yPos, int multiHeight, int multiWidth, bool targetLineWidth)
        {
            // Sends a "T8" text command. Rotation, font and alignment are checked against their
            // enums, negative positions become 0, and multipliers outside 1 to 6 are reset to 1.
            // Coordinates are zero-padded, and the text is encoded as ASCII.
            MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos + ", multiHeight = " + multiHeight + ", multiWidth = " + multiWidth + ", targetLineWidth = " + targetLineWidth);
            MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : fontSelection = " + fontSelection + ", rotation = " + rotation + ", alignment = " + alignment);

            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            // fontSelection is a char, so its UTF-16 code is compared with the integer values of
            // LabelFontType. The enum values must equal the codes of the accepted letters.
            if (!Enum.GetValues(typeof(LabelFontType)).Cast<int>().Any(x => x == fontSelection))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(LabelAlignment)).Cast<int>().Any(x => x == alignment))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }
            
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            // Height and width multipliers outside 1 to 6 are reset to 1, not clamped; 7 becomes
            // 1.
            if ((multiHeight < 1) || (multiHeight > 6))
            {
                multiHeight = 1;
            }
            if ((multiWidth < 1) || (multiWidth > 6))
            {
                multiWidth = 1;
            }

            // The font character directly follows "T8". A full command looks like
            // "T8<font>,<rotation>,<alignment>,0025,0100,1,1,0,+000000,'text'\r\n".
            string printCommand = "T8";
            printCommand += fontSelection + ",";
            printCommand += rotation + ",";
            printCommand += alignment + ",";
            // The "D4" format pads to at least four digits without cutting longer values: 25
            // becomes "0025", and 12345 stays "12345".
            printCommand += xPos.ToString("D4") + ",";
            printCommand += yPos.ToString("D4") + ",";
            printCommand += multiHeight + ",";
            printCommand += multiWidth + ",";
            if (targetLineWidth)
            {
                printCommand += "1";
            }
            else
            {
                printCommand += "0";
            }
            printCommand += ",";
            // A fixed field "+000000," always comes just before the quoted text; no parameter
            // changes it.
            printCommand += "+000000,";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawText8 : printCommand = " + printCommand);

            // Encoding.ASCII replaces every non-ASCII character with '?', so accented or non-Latin
            // text is sent as question marks. drawText9 encodes through a code page instead.
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawText8 : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawText8 : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print text.
        /// </summary>
        /// <param name="internationalCharset">International character set selection.</param>
        /// <param name="fontSelection">Font selection.</param>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="alignment">Printing alignment.</param>
        /// <param name="charset">Code page.</param>
        /// <param name="data">Printing data.</param>
        /// <param name="xPos">Printing position X.</param>
        /// <param name="yPos">Printing position Y.</param>
        /// <param name="multiHeight">Character-height multiplication ratio</param>
        /// <param name="multiWidth">Character-width multiplication ratio.</param>
        /// <param name="targetLineWidth">Free line printing interpretation start position.</param>
        /// <returns>Processing result. (0:Success / Not 0:Error)</returns>
        public async Task<int> drawText9(int internationalCharset, char fontSelection, int rotation, int alignment, int charset, string data, int xPos, int yPos, int multiHeight, int multiWidth, bool targetLineWidth)
        {
            // Works like drawText8, with two extra fields, an international character set and a
            // code page, both checked against their enums. The whole command is encoded with the
            // code page picked by charset rather than with ASCII.
            MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : data = " + data + ", internationalCharset = " + internationalCharset + ", charset = " + charset);
            MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : xPos = " + xPos + ", yPos = " + yPos + ", multiHeight = " + multiHeight + ", multiWidth = " + multiWidth + ", targetLineWidth = " + targetLineWidth);
            MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : fontSelection = " + fontSelection + ", rotation = " + rotation + ", alignment = " + alignment);

            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            if (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            // The checks run in the order rotation, international charset, font, alignment and
            // code page; the first failure returns FAIL_INVALID_PARAMETER.
            if (!Enum.GetValues(typeof(LabelInternationalCharset)).Cast<int>().Any(x => x == internationalCharset))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(LabelFontType)).Cast<int>().Any(x => x == fontSelection))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(LabelAlignment)).Cast<int>().Any(x => x == alignment))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (!Enum.GetValues(typeof(LabelCodePage)).Cast<int>().Any(x => x == charset))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            if ((multiHeight < 1) || (multiHeight > 6))
            {
                multiHeight = 1;
            }
            if ((multiWidth < 1) || (multiWidth > 6))
            {
                multiWidth = 1;
            }
            
            // The fields go in the order international charset, font, rotation, alignment, padded
            // x and y, the two multipliers and the 1 or 0 flag. Then come the charset index, the
            // fixed "+000000" field and the quoted text.
            string printCommand = "T9";
            printCommand += internationalCharset + ",";
            printCommand += fontSelection + ",";
            printCommand += rotation + ",";
            printCommand += alignment + ",";
            printCommand += xPos.ToString("D4") + ",";
            printCommand += yPos.ToString("D4") + ",";
            printCommand += multiHeight + ",";
            printCommand += multiWidth + ",";
            if (targetLineWidth)
            {
                printCommand += "1";
            }
            else
            {
                printCommand += "0";
            }
            printCommand += ",";
            printCommand += charset + ",";
            printCommand += "+000000,";
            printCommand += "'" + data + "'\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation drawText9 : printCommand = " + printCommand);

            // charset is used as an index into this table, so every accepted LabelCodePage value
            // must be a position in its 23 entries (0 to 22). For example, charset 6 selects entry
            // 1252.
            int[] codePages = { 437, 850, 852, 860, 863, 865, 1252, 7, 857, 737, 1250, 1253, 1254, 855, 862, 866, 1251, 1255, 928, 864, 775, 1257, 858 };   // the code page of each "CS" index
            // The whole command, prefix and numeric fields included, is passed to
            // getEncodedTextData together with the code page number from the table.
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, getEncodedTextData(printCommand, codePages[charset]), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("PrinterImplementation drawText9 : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation drawText9 : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Print text.
        /// </summary>
        /// <param name="printingType">Printing type.</param>
        /// <param name="rotation">Printing rotation specification.</param>
        /// <param name="mediaType">Media type.</param>
        /// <param name="data">Data</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> printStart(char printingType, int rotation, char mediaType, string data)
        {
            // Sends "P" followed by the printing type, rotation, media type and the caller's data.
            // For example, printStart('T', r, 'R', "1") sends "PT,r,R,1\r\n".
            MPosDebug.WriteLine("LabelPrinterImplementation printStart : START");
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation printStart : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation printStart : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            // All three checks share one condition, so any failure returns the same
            // FAIL_INVALID_PARAMETER. printingType must be uppercase 'D' or 'T' and mediaType
            // uppercase 'W' or 'R'; lowercase letters are rejected.
            if((!((printingType == 'D')||(printingType == 'T')))|| (!Enum.GetValues(typeof(MPosLabelRotation)).Cast<int>().Any(x => x == rotation))|| (!((mediaType == 'W') || (mediaType == 'R'))))            
            {
                MPosDebug.WriteLine("LabelPrinterImplementation printStart : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation printStart : END");
                return MPosDeviceResult.FAIL_INVALID_PARAMETER;
            }

            String printCommand = "P";
            printCommand += printingType + ",";
            printCommand += rotation + ",";
            printCommand += mediaType + ",";
            // Unlike the drawing commands, the data is appended without quotes, and null adds
            // nothing, which leaves the command ending in a comma before CRLF.
            printCommand += data;
            printCommand += "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation printStart : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("LabelPrinterImplementation printStart : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("LabelPrinterImplementation printStart : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Stop printing.
        /// </summary>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> printPause()
        {
            // Sends the fixed two-letter command "PG" with CRLF. There are no parameters, and the
            // result reflects only the written count.
            MPosDebug.WriteLine("LabelPrinterImplementation printPause : START");
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation printPause : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation printPause : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            String printCommand = "PG";
            printCommand += "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation printPause : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("LabelPrinterImplementation printPause : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("LabelPrinterImplementation printPause : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Stop printing.
        /// </summary>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> printReset()
        {
            // Sends the fixed command "PS" with CRLF. Like printPause, it takes no parameters and
            // reads no reply.
            MPosDebug.WriteLine("LabelPrinterImplementation printReset : START");
            if (!IsOpen)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation printReset : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation printReset : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            String printCommand = "PS";
            printCommand += "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation printReset : printCommand = " + printCommand);

            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("LabelPrinterImplementation printReset : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("LabelPrinterImplementation printReset : END");

            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Close service.
        /// </summary>
        /// <param name="closeTimeout">Communications monitoring time during close processing (milliseconds).</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> closeService(uint closeTimeout)
        {
            // Closes the service whether or not it is open; there is no IsOpen guard. The BGATE
            // device entry is released first, then the local state is cleared, then the connection
            // is detached and closed. The method returns SUCCESS in every path shown.
            MPosDebug.WriteLine("LabelPrinterImplementation closeService : START");

            // In BGATE mode the device is removed from the connection builder by its DeviceID
            // before any local state is cleared.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                // Performs MPosS release processing
                MPosConnectionBuilderImplementation.RemoveDevice(this.DeviceID);
            }

            // With IsOpen false, every command method returns FAIL_NO_OPEN from here on. The
            // checkPrinterStatus and directIO guards also fail once the connection is set to null
            // below.
            IsOpen = false;            
            // The status and data events are dropped, so a later checkPrinterStatus or directIO
            // has no subscriber to call until new handlers are set.
            _statusUpdateEvent = null;
            _dataEvent = null;
            // The data processor reset here is the same object from which checkPrinterStatus and
            // directIO take their replies.
            _DeviceDataProcessor.clearDataStream();

            // The read, disconnect and connect handlers are removed before closeAsync is awaited,
            // and the field is set to null afterwards. A second closeService call therefore skips
            // this block.
            if (_MPosConnection != null)
            {
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }

            MPosDebug.WriteLine("LabelPrinterImplementation closeService : END");

            // SUCCESS is returned without looking at what closeAsync produced.
            return MPosDeviceResult.SUCCESS;
        }


        /// <summary>
        /// Send data directly to the device.
        /// </summary>
        /// <param name="data">Data to send.</param>
        /// <returns>Processing result.  (0:Success / Not 0:Error)</returns>
        public async Task<int> directIO(byte[] data)
        {
            // Writes raw bytes unchanged. If the bytes contain any of the status markers "^cp",
            // "^cu" or "^PI", it then waits for a reply and hands it to _dataEvent rather than
            // returning it.
            MPosDebug.WriteLine("LabelPrinterImplementation directIO : START");
            if ((!IsOpen) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation directIO : END");
                return MPosDeviceResult.FAIL_NO_OPEN;
            }

            int writtenBytes = 0;
            // A null array skips the write, so writtenBytes stays 0 and the method returns
            // FAIL_WRITE.
            if (data != null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation directIO : data.Length = " + data.Length);
                writtenBytes = await _MPosConnection.writeAsync(DeviceID, data, true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
                MPosDebug.WriteLine("LabelPrinterImplementation directIO : written bytes = " + writtenBytes);

                // Occurrences of the three ASCII markers are counted anywhere in the sent bytes.
                // The search runs after the write, and only decides whether to wait for reply
                // data.
                int responseCommandCount = MPosByteArrayHelper.searchBytePattern(Encoding.ASCII.GetBytes("^cp"), data).Count
                    + MPosByteArrayHelper.searchBytePattern(Encoding.ASCII.GetBytes("^cu"), data).Count
                    + MPosByteArrayHelper.searchBytePattern(Encoding.ASCII.GetBytes("^PI"), data).Count;
                // For example, data "^cp\r\n" gives a count of 1 and triggers one read. Data
                // containing "^cp" twice still triggers a single read, because only a count above
                // zero matters.
                if (responseCommandCount > 0)
                {
                    // The reply is delivered through the callback to _dataEvent, which may be
                    // null; the awaited result itself is not used.
                    await _DeviceDataProcessor.getDataFromMemoryStream(0, (byte[] dataArray) =>
                    {
                        _dataEvent?.Invoke(dataArray);
                    }, 1500);
                }
            }

            MPosDebug.WriteLine("LabelPrinterImplementation directIO : END");

            // The result depends only on the write count, not on whether any reply arrived.
            if (writtenBytes <= 0)
            {
                return MPosDeviceResult.FAIL_WRITE;
            }

            return MPosDeviceResult.SUCCESS;
        }

    }
}
