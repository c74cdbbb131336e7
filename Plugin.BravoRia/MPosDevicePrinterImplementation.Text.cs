/*
 * Sends text, raw bytes and QR codes to an open printer connection and changes the printer's
 * character set and international character set, all as byte commands written through
 * _MPosConnection.writeAsync. Each public method follows one pattern: check its arguments where it
 * does, refuse with MPOS_FAIL_NO_OPEN unless IsOpen is true and _MPosConnection is set, build one
 * byte array, send it in a single write, and map a write count of zero or less to MPOS_FAIL_WRITE.
 * Exceptions thrown inside the try blocks are logged and become MPOS_FAIL_WRITE instead of
 * escaping. setCharacterset is the only method here that updates shared state, storing the
 * accepted value in _TextEncoding after its write succeeds or is skipped.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using static Plugin.BravoRia.Abstractions.MPosEnum;

/// <summary>
/// Implementation for Feature
/// </summary>
namespace Plugin.BravoRia
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        /// <summary>
        /// prints text
        /// </summary>
        /// <param name="data">text string</param>
        /// <param name="attribute">font attribute</param>
        /// <returns>printing result</returns>
        public async Task<int> printText(string data, MPosFontAttribute attribute)
        {
            // Placeholder result only: every path through the loop below assigns ret before
            // leaving it, so callers never receive this value.
            int ret = MPOS_FAIL_ILLEGAL;

            MPosDebug.WriteLine("PrinterImplementation printText : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation printText : data = " + data, _DebugId);

            // The do/while(false) block runs once, and each failure uses break to reach the single
            // return at the end.
            do
            {
                // Checked before any encoding work, so a closed printer reports MPOS_FAIL_NO_OPEN
                // even for text that could not be encoded.
                if (!IsOpen || _MPosConnection == null)
                {
                    MPosDebug.WriteLine("PrinterImplementation printText : MPOS_FAIL_NO_OPEN", _DebugId);
                    MPosDebug.WriteLine("PrinterImplementation printText : END", _DebugId);
                    ret = MPosResult.MPOS_FAIL_NO_OPEN;
                    break;
                }

                // Stays 0 if an exception is thrown before the write completes, and the check
                // after the try turns that into MPOS_FAIL_WRITE.
                int written = 0;

                try
                {
                    byte[] escCmd = null;
                    byte[] encCmd = null;
                    byte[] attrCmd = null;
                    byte[] printCmd = null;

                    // With an attribute, the whole string is encoded once and sent after the
                    // attribute command bytes; embedded escape characters are not split out on
                    // this path.
                    if (attribute != null)
                    {
                        encCmd = getEncodedTextData(data, attribute);
                        attrCmd = getFontAttributeCommand(attribute);

                        // The attribute bytes come first, then the encoded text. For example, a
                        // 3-byte attribute command and 5 encoded bytes give an 8-byte buffer with
                        // the text starting at offset 3.
                        printCmd = new byte[attrCmd.Length + encCmd.Length];
                        System.Buffer.BlockCopy(attrCmd, 0, printCmd, 0, attrCmd.Length);
                        System.Buffer.BlockCopy(encCmd, 0, printCmd, attrCmd.Length, encCmd.Length);

                        written = await _MPosConnection.writeAsync(DeviceID, printCmd, true, true, 3000);
                    }
                    else
                    {
                        // Without an attribute, the text is scanned for the ESC character (0x1B),
                        // and only then split into segments that each get their own command bytes.
                        // If data is null, ToCharArray throws, the catch logs it, and the method
                        // returns MPOS_FAIL_WRITE.
                        if (data.ToCharArray().Any(x => x == 0x1B))
                        {
                            // Splitting on ESC drops the ESC characters themselves. Text before
                            // the first ESC becomes parts[0], and adjacent or trailing ESCs
                            // produce empty parts that the length check below skips.
                            string[] parts = data.Split('\u001B');

                            foreach (string part in parts)
                            {
                                MPosDebug.WriteLine("PrinterImplementation printText : part = " + part + " , length = " + part.Length, _DebugId);

                                if (part.Length > 0)
                                {
                                    // A single leading '|' is removed, so the segments "|abc" and
                                    // "abc" both hand "abc" to getEscapeCharCmd. The first
                                    // segment, which had no ESC before it, goes through the same
                                    // stripping.
                                    string actual = (part.Substring(0, 1).CompareTo("|") == 0 ? part.Substring(1, part.Length - 1) : part);

                                    // actual is passed by reference, so the text encoded on the
                                    // next line is whatever this call leaves in it, not
                                    // necessarily the segment as split.
                                    escCmd = getEscapeCharCmd(ref actual);
                                    encCmd = getEncodedTextData(actual, null);

                                    // The first non-empty segment sizes the buffer from its own
                                    // pieces; either piece may be null and then contributes zero
                                    // bytes.
                                    if (printCmd == null)
                                    {
                                        printCmd = new byte[(escCmd == null ? 0 : escCmd.Length) + (encCmd == null ? 0 : encCmd.Length)];
                                        if (escCmd != null)
                                        {
                                            System.Buffer.BlockCopy(escCmd, 0, printCmd, 0, escCmd.Length);
                                        }
                                        if (encCmd != null)
                                        {
                                            System.Buffer.BlockCopy(encCmd, 0, printCmd, escCmd == null ? 0 : escCmd.Length, encCmd.Length);
                                        }
                                    }
                                    else
                                    {
                                        // Later segments grow the buffer by copying the
                                        // accumulated bytes into a new array, then appending this
                                        // segment's command bytes and then its encoded text, which
                                        // keeps segment order. For example, 4 accumulated bytes
                                        // plus pieces of 2 and 3 bytes give a 9-byte array with
                                        // the new pieces at offsets 4 and 6.
                                        byte[] tCmd = new byte[(printCmd == null ? 0 : printCmd.Length) + (escCmd == null ? 0 : escCmd.Length) + (encCmd == null ? 0 : encCmd.Length)];
                                        System.Buffer.BlockCopy(printCmd, 0, tCmd, 0, printCmd.Length);
                                        if (escCmd != null)
                                        {
                                            System.Buffer.BlockCopy(escCmd, 0, tCmd, printCmd.Length, escCmd.Length);
                                        }
                                        if (encCmd != null)
                                        {
                                            System.Buffer.BlockCopy(encCmd, 0, tCmd, printCmd.Length + (escCmd == null ? 0 : escCmd.Length), encCmd.Length);
                                        }
                                        printCmd = tCmd;
                                    }
                                }
                            }
                            // All segments go out in one write after the loop, not one write per
                            // segment.
                            written = await _MPosConnection.writeAsync(DeviceID, printCmd, true, true, 3000);
                        }
                        else
                        {
                            // Text with no ESC and no attribute is encoded and written as is, with
                            // no command bytes in front.
                            encCmd = getEncodedTextData(data, null);
                            written = await _MPosConnection.writeAsync(DeviceID, encCmd, true, true, 3000);
                        }
                    }
                }
                catch (Exception e)
                {
                    MPosDebug.WriteLine("PrinterImplementation printText : Exception = " + e, _DebugId);
                }

                MPosDebug.WriteLine("PrinterImplementation printText : written bytes = " + written, _DebugId);
                MPosDebug.WriteLine("PrinterImplementation printText : END", _DebugId);

                // The caller cannot tell a failed write from a caught exception: both leave
                // written at or below zero.
                if (written <= 0)
                {
                    ret = MPosResult.MPOS_FAIL_WRITE;
                    break;
                }
                ret = MPosResult.MPOS_SUCCESS;

            } while(false);

            return ret;
        }

        /// <summary>
        /// prints text
        /// </summary>
        /// <param name="data">text data</param>
        /// <param name="attribute">font attribute</param>
        /// <returns></returns>
        public async Task<int> printText(byte[] data, MPosFontAttribute attribute)
        {
            int ret = MPOS_FAIL_ILLEGAL;

            MPosDebug.WriteLine("PrinterImplementation printText : START", _DebugId);

            do
            {
                if (!IsOpen || _MPosConnection == null)
                {
                    MPosDebug.WriteLine("PrinterImplementation printText : MPOS_FAIL_NO_OPEN", _DebugId);
                    MPosDebug.WriteLine("PrinterImplementation printText : END");
                    ret = MPosResult.MPOS_FAIL_NO_OPEN;
                    break;
                }

                int written = 0;

                try
                {
                    // Command building for raw bytes is handed to
                    // MPosEscPosCmdBuilder.getPrintTextCmd; this overload does no ESC splitting or
                    // encoding of its own.
                    byte[] cmd = MPosEscPosCmdBuilder.getPrintTextCmd(data, attribute);

                    // A null command skips the write, leaves written at 0 and so returns
                    // MPOS_FAIL_WRITE, unlike setCharacterset, where a null command still counts
                    // as success.
                    if (cmd != null)
                    {
                        written = await _MPosConnection.writeAsync(DeviceID, cmd, true, true, 3000);
                    }
                }
                catch (Exception e)
                {
                    MPosDebug.WriteLine("PrinterImplementation printText : Exception = " + e, _DebugId);
                }

                MPosDebug.WriteLine("PrinterImplementation printText : written bytes = " + written, _DebugId);
                MPosDebug.WriteLine("PrinterImplementation printText : END", _DebugId);

                if (written <= 0)
                {
                    ret = MPosResult.MPOS_FAIL_WRITE;
                    break;
                }
                ret = MPosResult.MPOS_SUCCESS;
            } while (false);

            return ret;
        }

        /// <summary>
        /// prints QR Code data
        /// </summary>
        /// <param name="data">QR Code data</param>
        /// <param name="model">a model of IMPactin 2D</param>
        /// <param name="alignment">the alignment setting of the QR Code</param>
        /// <param name="moduleSize">QR Code image resolution. Values can be between 1 and 8.</param>
        /// <param name="eccLevel">QR Code error correction level</param>
        /// <returns>printing result</returns>
        public async Task<int> printQRCode(string data, int model, int alignment, int moduleSize, int eccLevel)
        {
            int ret = MPOS_FAIL_ILLEGAL;

            MPosDebug.WriteLine("PrinterImplementation printQRCode : START");
            MPosDebug.WriteLine("PrinterImplementation printQRCode : model = " + model + ", alignment = " + alignment);
            MPosDebug.WriteLine("PrinterImplementation printQRCode : moduleSize = " + moduleSize + ", eccLevel = " + eccLevel);

            do
            {
                if (!IsOpen || _MPosConnection == null)
                {
                    MPosDebug.WriteLine("PrinterImplementation printQRCode : MPOS_FAIL_NO_OPEN");
                    MPosDebug.WriteLine("PrinterImplementation printQRCode : END");
                    ret = MPosResult.MPOS_FAIL_NO_OPEN;
                    break;
                }

                // Three fixed templates. The code below patches single bytes of cmdSymbolSettings
                // and the two length bytes of cmdDataTransfer, and because the arrays are rebuilt
                // on each call, no patch carries over to the next call.
                byte[] cmdDataTransfer = { 0x1d, 0x28, 0x6b, 0x00, 0x00, 0x31, 0x50, 0x30 };
                byte[] cmdPrint = { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x51, 0x30 };
                byte[] cmdSymbolSettings = { 0x1d, 0x28, 0x6b, 0x04, 0x00, 0x31, 0x41, 0x31, 0x00, 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x43, 0x03, 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x31, 0x45, 0x30, 0x1b, 0x61, 0x00 };

                MPosDebug.WriteLine("PrinterImplementation printQRCode : data = " + data);
                MPosDebug.WriteLine("PrinterImplementation printQRCode : model = " + model);
                MPosDebug.WriteLine("PrinterImplementation printQRCode : alignment = " + alignment);
                MPosDebug.WriteLine("PrinterImplementation printQRCode : moduleSize = " + moduleSize);
                MPosDebug.WriteLine("PrinterImplementation printQRCode : eccLevel = " + eccLevel);

                // Byte 7 of the settings template is chosen by model, and only the two QR model
                // values are accepted.
                switch ((MPos2dCodeType)model)
                {
                    case MPos2dCodeType.MPOS_BARCODE_QRCODE_MODEL1:
                        {
                            cmdSymbolSettings[7] = 0x31;
                            break;
                        }
                    case MPos2dCodeType.MPOS_BARCODE_QRCODE_MODEL2:
                        {
                            cmdSymbolSettings[7] = 0x32;
                            break;
                        }
                    default:
                        {
                            MPosDebug.WriteLine("PrinterImplementation printQRCode : MPOS_FAIL_INVALID_PARAMETER");
                            MPosDebug.WriteLine("PrinterImplementation printQRCode : END");
                            // Returns directly instead of breaking out of the loop, with the same
                            // effect: MPOS_FAIL_INVALID_PARAMETER and nothing written.
                            ret = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
                            return ret;
                        }
                }

                // The cast keeps only the low eight bits of moduleSize before clamping. So 0
                // becomes 1, 9 becomes 8, -1 (cast to 255) becomes 8, and 5 passes through
                // unchanged.
                cmdSymbolSettings[16] = (byte)moduleSize;
                if (cmdSymbolSettings[16] < 1)
                {
                    cmdSymbolSettings[16] = 1;
                }
                else if (cmdSymbolSettings[16] > 8)
                {
                    cmdSymbolSettings[16] = 8;
                }

                // There is no default case, so an eccLevel outside the four listed levels leaves
                // byte 24 at its template value and is not rejected.
                switch ((MPosQRCodeECCLevel)eccLevel)
                {
                    case MPosQRCodeECCLevel.MPOS_QR_CODE_ECC_LEVEL_L:
                        cmdSymbolSettings[24] = 0x30;
                        break;
                    case MPosQRCodeECCLevel.MPOS_QR_CODE_ECC_LEVEL_M:
                        cmdSymbolSettings[24] = 0x31;
                        break;
                    case MPosQRCodeECCLevel.MPOS_QR_CODE_ECC_LEVEL_Q:
                        cmdSymbolSettings[24] = 0x32;
                        break;
                    case MPosQRCodeECCLevel.MPOS_QR_CODE_ECC_LEVEL_H:
                        cmdSymbolSettings[24] = 0x33;
                        break;
                }

                // The final byte of the settings template takes the alignment.
                switch ((MPosAlignment)alignment)
                {
                    case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                        cmdSymbolSettings[cmdSymbolSettings.Length - 1] = 0x00;
                        break;
                    case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                        cmdSymbolSettings[cmdSymbolSettings.Length - 1] = 0x01;
                        break;
                    case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                        cmdSymbolSettings[cmdSymbolSettings.Length - 1] = 0x02;
                        break;
                    // Any other alignment zeroes the two bytes before the final one and leaves the
                    // final byte at its template value.
                    default:
                        cmdSymbolSettings[cmdSymbolSettings.Length - 2] = 0x00;
                        cmdSymbolSettings[cmdSymbolSettings.Length - 3] = 0x00;
                        break;
                }

                // This line is outside the try, so a null data makes GetBytes throw
                // ArgumentNullException, which faults the returned task instead of producing a
                // result code.
                byte[] encodedData = System.Text.Encoding.UTF8.GetBytes(data);

                // Bytes 3 and 4 hold the encoded length plus 3, low byte first. For example, 300
                // UTF-8 bytes give 303, so byte 3 is 47 and byte 4 is 1. Above 65532 bytes the
                // high part no longer fits, and the cast keeps only its low bits.
                cmdDataTransfer[3] = (byte)((encodedData.Length + 3) % 256);
                cmdDataTransfer[4] = (byte)((encodedData.Length + 3) / 256);

                int writtenBytes = 0;

                try
                {
                    // The data block is the transfer header with the patched length, then the
                    // UTF-8 data, then cmdPrint.
                    byte[] dataCmd = new byte[cmdDataTransfer.Length + encodedData.Length + cmdPrint.Length];
                    System.Buffer.BlockCopy(cmdDataTransfer, 0, dataCmd, 0, cmdDataTransfer.Length);
                    System.Buffer.BlockCopy(encodedData, 0, dataCmd, cmdDataTransfer.Length, encodedData.Length);
                    System.Buffer.BlockCopy(cmdPrint, 0, dataCmd, cmdDataTransfer.Length + encodedData.Length, cmdPrint.Length);

                    // Settings go in front of the data block, so the final buffer is
                    // cmdSymbolSettings, cmdDataTransfer, data and cmdPrint, sent in one write.
                    byte[] fCmd = new byte[dataCmd.Length + cmdSymbolSettings.Length];
                    System.Buffer.BlockCopy(cmdSymbolSettings, 0, fCmd, 0, cmdSymbolSettings.Length);
                    System.Buffer.BlockCopy(dataCmd, 0, fCmd, cmdSymbolSettings.Length, dataCmd.Length);


                    writtenBytes = await _MPosConnection.writeAsync(DeviceID, fCmd, true, true, 3000);
                }
                catch (Exception e)
                {
                    MPosDebug.WriteLine("PrinterImplementation printQRCode : Exception = " + e);
                }

                MPosDebug.WriteLine("PrinterImplementation printQRCode : written bytes = " + writtenBytes);
                MPosDebug.WriteLine("PrinterImplementation printQRCode : END");

                // Zero or fewer written bytes, including after a caught exception, gives
                // MPOS_FAIL_WRITE.
                if (writtenBytes <= 0)
                {
                    ret = MPosResult.MPOS_FAIL_WRITE;
                    break;
                }
                ret = MPosResult.MPOS_SUCCESS;
            } while (false);

            return ret;
        }

        /// <summary>
        /// sets characterset
        /// </summary>
        /// <param name="characterset">MPosCodepage constant</param>
        /// <returns>MPOS_SUCCESS if there's no error</returns>
        public async Task<int> setCharacterset(int characterset)
        {
            int ret = MPOS_FAIL_ILLEGAL;

            MPosDebug.WriteLine("PrinterImplementation setCharacterset : START", _DebugId);

            do
            {
                // A value passes if it is a member of MPosCodePage or of MPosEastAsiaCodePage.
                bool isValidEnum = false;
                isValidEnum = Enum.GetValues(typeof(MPosCodePage)).Cast<int>().Any(x => x == characterset);
                isValidEnum = isValidEnum || Enum.GetValues(typeof(MPosEastAsiaCodePage)).Cast<int>().Any(x => x == characterset);

                // Any value from 0 to 100 inclusive passes whether or not it is an enum member, so
                // only values outside that range depend on the two enum checks.
                if (characterset >= 0 && characterset <= 100)
                {
                    isValidEnum = true;
                }

                // Validation runs before the open check, so an invalid value returns
                // MPOS_FAIL_INVALID_PARAMETER even while the printer is closed.
                if (!isValidEnum)
                {
                    MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", _DebugId);
                    ret = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
                    break;
                }

                if (!IsOpen || _MPosConnection == null)
                {
                    MPosDebug.WriteLine("PrinterImplementation setCharacterset : MPOS_FAIL_NO_OPEN", _DebugId);
                    MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", _DebugId);
                    ret = MPosResult.MPOS_FAIL_NO_OPEN;
                    break;
                }

                byte[] cmd = getCharactersetCmd(characterset);

                int written = 0;

                // When getCharactersetCmd returns null for an accepted value, nothing is written.
                if (cmd != null)
                {
                    written = await _MPosConnection.writeAsync(DeviceID, cmd, true, true, 3000);
                }

                MPosDebug.WriteLine("PrinterImplementation setCharacterset : written bytes = " + written, _DebugId);
                MPosDebug.WriteLine("PrinterImplementation setCharacterset : END", _DebugId);

                // A null command is not a failure here: the method still records the value and
                // returns MPOS_SUCCESS.
                if (cmd != null && written <= 0)
                {
                    ret = MPosResult.MPOS_FAIL_WRITE;
                    break;
                }

                // _TextEncoding changes only after a successful or skipped write, so a failed
                // write leaves the previous setting in place.
                _TextEncoding = characterset;

                ret = MPosResult.MPOS_SUCCESS;

            } while(false);

            return ret;
        }

        /// <summary>
        /// sets international characterset
        /// </summary>
        /// <param name="internationalCharacterset">MPosInternationalCharacterset constant</param>
        /// <returns>MPOS_SUCCESS if there's no error</returns>
        public async Task<int> setInternationalCharacterset(int internationalCharacterset)
        {
            int ret = MPOS_FAIL_ILLEGAL;

            MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : START", _DebugId);

            do
            {
                // Only members of MPosICS are accepted. This check comes before the open check, so
                // a bad value fails with MPOS_FAIL_INVALID_PARAMETER even when the printer is
                // closed.
                if (!Enum.GetValues(typeof(MPosICS)).Cast<int>().Any(x => x == internationalCharacterset))
                {
                    MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", _DebugId);
                    ret = MPosResult.MPOS_FAIL_INVALID_PARAMETER;
                    break;
                }

                if (!IsOpen || _MPosConnection == null)
                {
                    MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : MPOS_FAIL_NO_OPEN", _DebugId);
                    MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", _DebugId);
                    ret = MPosResult.MPOS_FAIL_NO_OPEN;
                    break;
                }

                byte[] cmds = { 0x1b, 0x52, 0x00 };
                // The value goes into the third byte through a cast, which keeps its low eight
                // bits.
                cmds[2] = (byte)internationalCharacterset;

                // No try block surrounds this write, so an exception from writeAsync faults the
                // returned task instead of becoming MPOS_FAIL_WRITE.
                int written = await _MPosConnection.writeAsync(DeviceID, cmds, true, true, 3000);

                MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : written bytes = " + written, _DebugId);
                MPosDebug.WriteLine("PrinterImplementation setInternationalCharacterset : END", _DebugId);

                if (written <= 0)
                {
                    ret = MPosResult.MPOS_FAIL_WRITE;
                    break;
                }

                ret = MPosResult.MPOS_SUCCESS;
            } while (false);

            return ret;
        }

        /// <summary>
        /// sets page mode
        /// </summary>
        /// <param name="pageMode">page mode</param>
        /// <returns>MPOS_SUCCESS if there's no error</returns>
        public async Task<int> setPageMode(int pageMode)
        {
            // Forwards to setPagemode and returns its result unchanged.
            return await setPagemode(pageMode);
        }
    }
}
