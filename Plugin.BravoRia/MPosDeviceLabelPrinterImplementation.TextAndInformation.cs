/*
 * Implements the label-printer text and device-information calls of a partial class that talks to
 * the printer through `_MPosConnection`. `drawTextVectorFont` checks its arguments, builds an
 * ASCII "V" command from them, adds the text encoded for the chosen font, and writes the whole
 * thing in one call. The three query methods follow one request/reply path: build an ASCII
 * command, wrap it with a read-mode command and header when in BGATE mode, write it, then read the
 * reply up to CR LF through `_DeviceDataProcessor`. Firmware version and model name are cached in
 * fields after the first non-empty reply. `getPrinterInformation` works only after `getModelName`
 * has stored a model name.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using static Plugin.BravoRia.Abstractions.MPosEnums;
using Encoding = System.Text.Encoding;
using System.Net.Http;

namespace Plugin.BravoRia

{ 
    internal partial class MPosDeviceLabelPrinterImplementation : Abstractions.MPosControllerLabelPrinter, Abstractions.MPosControllerDevices
    {
        /** @brief Text - Draw Text Vector Font - 폰트변경 Draw Text 또는 지정위치에 필요한 폰트종류만큼 Draw Text 지원
         * @param data : 출력 문자열
         * @param xPos : X position 
         * @param yPos : Y position
         * @param fontSelection : 폰트종류 지정
         * @param fontWidth : 폰트 너비 지정 (1 ~ 10)
         * @param fontHeight : 폰트 높이 지정 (1 ~ 10)
         * @param rightSpace : 문자열간 가로간격 지정
         * @param rotation : 회전 지정 
         * @param reverse : Reverse 지정
         * @param bold : FontStyle Bold 지정
         * @param italic : FontStyle Italic 지정
         * @param rightToLeft : FontStyle Right/left 지정
         * @param alignment : 정렬 지정
         */
        public async Task<int> drawTextVectorFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool italic, bool rightToLeft, int alignment)
        {
            // Starts as failure and is set to success only after every early-return check has
            // passed.
            int rc = Abstractions.MPosResult.MPOS_FAIL;
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : START");

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : data = " + data + ", xPos = " + xPos + ", yPos = " + yPos);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : fontSelection = " + fontSelection + ", fontWidth = " + fontWidth + ", fontHeight = " + fontHeight);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : rightSpace = " + rightSpace + ", rotation = " + rotation + ", reverse = " + reverse);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : bold = " + bold + ", italic = " + italic + ", rightToLeft = " + rightToLeft + ", alignment = " + alignment);

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-start");
            // If the device is closed, the method returns before any validation or encoding, so
            // nothing is written.
            if (false == this.IsOpen)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_FAIL_NO_OPEN");
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : END");
                return ResultCode.MPOS_FAIL_NO_OPEN;
            }

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-0");
            // Holds one flag each for font, rotation and alignment. The command is built only if
            // all three are true.
            bool[] check = { true, true, true };
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-1");
            // The char is compared with each enum value as an int, so the font enum values must be
            // the character codes the caller passes in `fontSelection`.
            check[0] = Enum.GetValues(typeof(Abstractions.MPosLabelVectorFont)).Cast<int>().Any(x => x == fontSelection);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-2");
            check[1] = Enum.GetValues(typeof(Abstractions.MPosLabelRotation)).Cast<int>().Any(x => x == rotation);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-3");
            check[2] = Enum.GetValues(typeof(Abstractions.MPosLabelAlignment)).Cast<int>().Any(x => x == alignment);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : test-4");
            // Any flag that is false rejects the whole call with MPOS_FAIL_INVALID_PARAMETER, and
            // nothing is sent.
            if (check.All(x => x) == false)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_FAIL_INVALID_PARAMETER");
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : END");
                return ResultCode.MPOS_FAIL_INVALID_PARAMETER;
            }


            // Only lower bounds are enforced here. For example, xPos -3 becomes 0 and fontWidth 0
            // becomes 1, while a fontWidth of 15 passes through unchanged.
            if (xPos < 0)
            {
                xPos = 0;
            }
            if (yPos < 0)
            {
                yPos = 0;
            }
            if (fontWidth <= 0)
            {
                fontWidth = 1;
            }
            if (fontHeight <= 0)
            {
                fontHeight = 1;
            }

            /********************************************
              AV	Align + Vector Font Draw
              Y position 에서 Draw_align 필요 높이 위로 Draw_align
              감마 FW에서는 아시아 폰트도 있음
              참고) MPOS에서는 FontStyle이 바이트관련 코드페이지가 XM5, SRP 시리즈와 DL 시리즈에서 지원
            *******************************************/

            string strCmd = "";
            string strTmp = "";
            // The character-set select command comes first, built from the current `ICS` and
            // `CodePage`, so the printer switches character set before the text command arrives.
            strCmd += this.getCharSetSelectCommand((int)this.ICS, (int)this.CodePage);
            strCmd += "V";        //'V'(대문자)
            strTmp = xPos.ToString();
            strCmd += strTmp;
            strCmd += ",";
            strTmp = yPos.ToString();
            strCmd += strTmp;
            strCmd += ",";

            // `char.ToString` writes the font character itself, not its numeric code.
            strTmp = fontSelection.ToString();
            strCmd += strTmp;                             // fontSelection 
            strCmd += ",";

            strTmp = fontWidth.ToString();
            strCmd += strTmp;
            strCmd += ",";                                // fontWidth(1~10) 
            strTmp = fontHeight.ToString();
            strCmd += strTmp;
            strCmd += ",";                                // fontHeight(1~10)
            // The sign is always written explicitly. A `rightSpace` of 5 becomes "+5," and -3 is
            // negated to 3 and becomes "-3,". The parameter itself is changed in the else branch.
            if (rightSpace >= 0)
            {
                strTmp = rightSpace.ToString();
                strCmd += "+";
                strCmd += strTmp;
                strCmd += ",";                            // rightSpace(+0~+99) 
            }
            else
            {
                rightSpace *= -1;
                strTmp = rightSpace.ToString();
                strCmd += "-";
                strCmd += strTmp;
                strCmd += ",";                            // rightSpace(-0~-99) 
            }
            // The three style fields always come in the order bold, reverse, italic, each as a
            // letter or "N". For example, bold alone gives "B,N,N,".
            if (bold)
            {   // B = 글씨 굵게
                strCmd += "B,";
            }
            else
            {   // N = 글씨 보통
                strCmd += "N,";
            }
            if (reverse)
            {   // R = 문자열 반전(배경 채움)
                strCmd += "R,";
            }
            else
            {   // N = 문자열 기본(배경 비움)
                strCmd += "N,";
            }
            if (italic)
            {   // I = 글씨 기울임
                strCmd += "I,";
            }
            else
            {   // N = 글씨 기본
                strCmd += "N,";
            }
            strTmp = rotation.ToString();
            strCmd += strTmp;
            strCmd += ",";                                // rotation(0 : 0, 1 : 90, 2 : 180, 3 : 270)
            // An alignment letter is written only for left-to-right text. With `rightToLeft` set,
            // this field is left out and the command has one field fewer.
            if (false == rightToLeft)
            {
                switch ((Abstractions.MPosLabelAlignment)alignment)
                {
                    case Abstractions.MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_LEFT:
                        strCmd += "L,";                   // L = 문자열 좌측정렬
                        break;
                    case Abstractions.MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_RIGHT:
                        strCmd += "R,";                   // R = 문자열 우측정렬
                        break;
                    case Abstractions.MPosLabelAlignment.MPOS_LABEL_ALIGNMENT_CENTER:
                        strCmd += "C,";                   // C = 문자열 가운데 정렬
                        break;
                    default:
                        break;
                }
            }
            // The direction flag is the last field before the opening quote that starts the text
            // data.
            if (rightToLeft)
            {   // right to left
                strCmd += "1,";
            }
            else
            {   // left to right
                strCmd += "0,";
            }
            // Example: xPos 10, yPos 20, width 2, height 3, rightSpace 0, no styles, rotation 0,
            // left alignment and left-to-right give "V10,20," + font char +
            // ",2,3,+0,N,N,N,0,L,0,'".
            strCmd += "'";

            // The text is encoded by font, not by the printer's current `CodePage`. Each font case
            // passes a code-page value (or -1) to `getEncodedTextData`.
            byte[] dataBuf = null;
            switch ((Abstractions.MPosLabelVectorFont)fontSelection)
            {
                case Abstractions.MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_UNICODE:
                    // Passes -1 in place of a `MPosLabelCodePage` value, unlike the other font
                    // cases.
                    dataBuf = this.getEncodedTextData(data, -1);
                    break;
                case Abstractions.MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_KOREAN:
                    Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_KOREA_KS5601");
                    dataBuf = this.getEncodedTextData(data, (int)Abstractions.MPosLabelCodePage.MPOS_CODEPAGE_KOREA_KS5601);
                    break;
                case Abstractions.MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_CHINEASE_TRADITIONAL:
                    Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_CHINA_BIG5");
                    dataBuf = this.getEncodedTextData(data, (int)Abstractions.MPosLabelCodePage.MPOS_CODEPAGE_CHINA_BIG5);
                    break;
                case Abstractions.MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_CHINEASE_SIMPLIFIED:
                    Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_CHINA_GB2312");
                    dataBuf = this.getEncodedTextData(data, (int)Abstractions.MPosLabelCodePage.MPOS_CODEPAGE_CHINA_GB2312);
                    break;
                case Abstractions.MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_JAPENESE:
                    Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_CODEPAGE_JAPAN_SHIFTJIS");
                    dataBuf = this.getEncodedTextData(data, (int)Abstractions.MPosLabelCodePage.MPOS_CODEPAGE_JAPAN_SHIFTJIS);
                    break;
                case Abstractions.MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_OCR_A:
                case Abstractions.MPosLabelVectorFont.MPOS_LABEL_VECTOR_FONT_OCR_B:
                    Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation drawTextVectorFont : MPOS_LABEL_VECTOR_FONT_OCR");
                    // Both OCR fonts share the WPC1252 code page.
                    dataBuf = this.getEncodedTextData(data, (int)Abstractions.MPosLabelCodePage.MPOS_CODEPAGE_WPC1252);
                    break;
                default:
                    break;
            }

            // `rc` is set to success before the write. It changes only if a write is attempted and
            // reports zero or fewer bytes.
            rc = ResultCode.MPOS_SUCCESS;
            if (dataBuf != null)
            {
                // The full frame is the ASCII command, then the encoded text, then a closing quote
                // and CR LF, sent in a single write.
                byte[] buffer = Abstractions.MPosByteArrayHelper.concat(Encoding.ASCII.GetBytes(strCmd), dataBuf, Encoding.ASCII.GetBytes("'\r\n"));
                int writtenBytes = await this._MPosConnection.writeAsync(this.DeviceID, buffer, true, true, 3000);
                Abstractions.MPosDebug.WriteLine("PrinterImplementation drawTextVectorFont : written bytes = " + writtenBytes);
                // A non-positive byte count is reported as MPOS_FAIL_WRITE. Any positive count
                // counts as success, even if fewer bytes were written than the buffer holds.
                if (writtenBytes <= 0)
                {
                    rc = Abstractions.MPosResult.MPOS_FAIL_WRITE;
                }
            }

            Abstractions.MPosDebug.WriteLine("PrinterImplementation drawTextVectorFont : END");
            return rc;
        }

        /// <summary>
        /// Returns the cached version if there is one, otherwise queries the device once. The
        /// version reaches the caller only through `versionDelegate`. The return value is only a
        /// result code.
        /// </summary>
        public async Task<int> getFirmwareVersion(Action<string> versionDelegate)
        {
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : START");
            if (this.IsOpen == false || null == this._MPosConnection)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : MPOS_FAIL_NO_OPEN");
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : END");
                return ResultCode.MPOS_FAIL_NO_OPEN;
            }

            // Cache hit: the delegate gets the stored value and the device is not contacted. The
            // cache check rejects whitespace, but the final check only rejects empty, so a
            // whitespace-only reply is returned yet queried again next call.
            if (!string.IsNullOrWhiteSpace(this._FirmwareVersion))
            {
                versionDelegate?.Invoke(this._FirmwareVersion);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : _FirmwareVersion = " + this._FirmwareVersion);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : END");
                return ResultCode.MPOS_SUCCESS;
            }

            // Two CR LF-terminated lines are sent in one write. The reply is read only up to the
            // first CR LF below.
            byte[] getFirmwareVersionCmd = Encoding.ASCII.GetBytes("CB@^PI2" + (char)0x0d + (char)0x0a + "^PI0" + (char)0x0d + (char)0x0a);

            // In BGATE mode, the same command bytes are wrapped with the device header and
            // preceded by a read-mode command built for `DeviceID`.
            if (this.CommandMode == Abstractions.MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                byte[] readMode = Abstractions.MPosBgateCmdBuilder.getReadModeCmd((uint)this.DeviceID, Abstractions.BgateDeviceReadMode.AUTO_ENABLE);
                byte[] bgateCmdOnly = Abstractions.MPosBgateCmdBuilder.addMPosHeaderData((uint)this.DeviceID, getFirmwareVersionCmd);
                getFirmwareVersionCmd = Abstractions.MPosByteArrayHelper.concat(readMode, bgateCmdOnly);
            }

            // The fourth argument is false in BGATE mode and true otherwise. A result of 0 skips
            // the read, so the cached value stays as it was.
            if (await this._MPosConnection.writeAsync(this.DeviceID, getFirmwareVersionCmd, false, this.CommandMode != Abstractions.MPosCommandMode.MPOS_COMMAND_MODE_BGATE, 3000) != 0)
            {
                // Reads up to the CR LF terminator, passing 1500 as the last argument. A null
                // result leaves `_FirmwareVersion` unchanged.
                byte[] destBytes = await this._DeviceDataProcessor.getDataFromMemoryStream(new byte[] { 0x0d, 0x0a }, 1500);

                if (destBytes != null)
                {
                    this._FirmwareVersion = Encoding.ASCII.GetString(destBytes);
                }
            }

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : _FirmwareVersion = " + this._FirmwareVersion);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getFirmwareVersion : END");

            // Fails when nothing was read and no earlier value exists. The delegate is then not
            // invoked.
            if (string.IsNullOrEmpty(this._FirmwareVersion))
            {
                return Abstractions.MPosResult.MPOS_FAIL;
            }

            versionDelegate?.Invoke(this._FirmwareVersion);
            return ResultCode.MPOS_SUCCESS;
        }

        public async Task<int> getModelName(Action<string> modelDelegate)
        {
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getModelName : START");
            if (this.IsOpen == false || null == this._MPosConnection)
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getModelName : MPOS_FAIL_NO_OPEN");
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getModelName : END");
                return ResultCode.MPOS_FAIL_NO_OPEN;
            }

            // Same caching scheme as the firmware version. Once a non-blank name is stored, later
            // calls never query the device again.
            if (!string.IsNullOrWhiteSpace(this._ModelName))
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getModelName : not Null Or Empty, _ModelName = " + this._ModelName);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getModelName : _ModelName = " + this._ModelName);
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getModelName : END");
                modelDelegate?.Invoke(this._ModelName);
                return ResultCode.MPOS_SUCCESS;
            }

            // Sent with the same BGATE wrapping and write/read steps as the firmware query. Only
            // the first CR LF-terminated reply line becomes the model name.
            byte[] getModelNameCmd = Encoding.ASCII.GetBytes("CB@^PI0" + (char)0x0d + (char)0x0a + "^PI02" + (char)0x0d + (char)0x0a);
            if (this.CommandMode == Abstractions.MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                byte[] readMode = Abstractions.MPosBgateCmdBuilder.getReadModeCmd((uint)this.DeviceID, Abstractions.BgateDeviceReadMode.AUTO_ENABLE);
                byte[] bgateCmdOnly = Abstractions.MPosBgateCmdBuilder.addMPosHeaderData((uint)this.DeviceID, getModelNameCmd);
                getModelNameCmd = Abstractions.MPosByteArrayHelper.concat(readMode, bgateCmdOnly);
            }

            if (await this._MPosConnection.writeAsync(this.DeviceID, getModelNameCmd, false, this.CommandMode != Abstractions.MPosCommandMode.MPOS_COMMAND_MODE_BGATE, 3000) != 0)
            {
                // Passes 2000 instead of the 1500 used in the firmware query.
                byte[] destBytes = await this._DeviceDataProcessor.getDataFromMemoryStream(new byte[] { 0x0d, 0x0a }, 2000);
                if (destBytes != null)
                {
                    this._ModelName = Encoding.ASCII.GetString(destBytes);
                }
            }

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getModelName : _ModelName = " + this._ModelName);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getModelName : END");

            if (string.IsNullOrEmpty(this._ModelName))
            {
                return Abstractions.MPosResult.MPOS_FAIL;
            }

            modelDelegate?.Invoke(this._ModelName);
            return ResultCode.MPOS_SUCCESS;
        }

        public async Task<int> getPrinterInformation(int item, Action<string> infoDelegate)
        {
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getPrinterInformation : START");
            // A missing model name is reported as MPOS_FAIL_NO_OPEN, the same code as a closed
            // device. So `getModelName` must have succeeded first, because the model decides which
            // command to use.
            if (this.IsOpen == false || null == this._MPosConnection || string.IsNullOrWhiteSpace(this._ModelName))
            {
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getPrinterInformation : MPOS_FAIL_NO_OPEN");
                Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getPrinterInformation : END");
                return ResultCode.MPOS_FAIL_NO_OPEN;
            }

            byte[] getPrinterInformationCmd = new byte[32];
            int nRet = Abstractions.MPosResult.MPOS_FAIL;

            // Substring checks on the cached name. Any model containing "SPP", "XM7" or
            // "SRP-S3000_LABEL" is supported. Any other model returns MPOS_FAIL without writing.
            if (this._ModelName.Contains("SPP") || this._ModelName.Contains("XM7") || this._ModelName.Contains("SRP-S3000_LABEL"))
            {
                // Each supported `item` maps to a "PI4," command with a suffix from 0 to 5 in enum
                // order, for example the cutter type gives "CB@^PI4,5" plus CR LF.
                switch ((Abstractions.MPosLabelPrinterInfoType)item)
                {
                    case Abstractions.MPosLabelPrinterInfoType.MPOS_PRINTER_INFO_TYPE_POWER:
                        getPrinterInformationCmd = Encoding.ASCII.GetBytes("CB@^" + "PI4,0" + (char)0x0d + (char)0x0a);
                        break;
                    case Abstractions.MPosLabelPrinterInfoType.MPOS_PRINTER_INFO_TYPE_IPADDRESS:
                        getPrinterInformationCmd = Encoding.ASCII.GetBytes("CB@^" + "PI4,1" + (char)0x0d + (char)0x0a);
                        break;
                    case Abstractions.MPosLabelPrinterInfoType.MPOS_PRINTER_INFO_TYPE_BATTERIRY:
                        getPrinterInformationCmd = Encoding.ASCII.GetBytes("CB@^" + "PI4,2" + (char)0x0d + (char)0x0a);
                        break;
                    case Abstractions.MPosLabelPrinterInfoType.MPOS_PRINTER_INFO_TYPE_THERMISTOR:
                        getPrinterInformationCmd = Encoding.ASCII.GetBytes("CB@^" + "PI4,3" + (char)0x0d + (char)0x0a);
                        break;
                    case Abstractions.MPosLabelPrinterInfoType.MPOS_PRINTER_INFO_TYPE_RFID:
                        getPrinterInformationCmd = Encoding.ASCII.GetBytes("CB@^" + "PI4,4" + (char)0x0d + (char)0x0a);
                        break;
                    case Abstractions.MPosLabelPrinterInfoType.MPOS_PRINTER_INFO_TYPE_CUTTER:
                        getPrinterInformationCmd = Encoding.ASCII.GetBytes("CB@^" + "PI4,5" + (char)0x0d + (char)0x0a);
                        break;
                    // An unknown `item` returns before anything is written or any status is
                    // changed.
                    default:
                        return ResultCode.MPOS_FAIL_INVALID_PARAMETER;
                }

                // Same BGATE wrapping as the other queries, applied after the item command has
                // been chosen.
                if (this.CommandMode == Abstractions.MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
                {
                    byte[] readMode = Abstractions.MPosBgateCmdBuilder.getReadModeCmd((uint)this.DeviceID, Abstractions.BgateDeviceReadMode.AUTO_ENABLE);
                    byte[] bgateCmdOnly = Abstractions.MPosBgateCmdBuilder.addMPosHeaderData((uint)this.DeviceID, getPrinterInformationCmd);
                    getPrinterInformationCmd = Abstractions.MPosByteArrayHelper.concat(readMode, bgateCmdOnly);
                }


                // As in the other queries, a zero result from `writeAsync` skips the read and
                // `nRet` stays MPOS_FAIL.
                if (await this._MPosConnection.writeAsync(this.DeviceID, getPrinterInformationCmd, false, this.CommandMode != Abstractions.MPosCommandMode.MPOS_COMMAND_MODE_BGATE, 3000) != 0)
                {
                    byte[] destBytes = await this._DeviceDataProcessor.getDataFromMemoryStream(new byte[] { 0x0d, 0x0a }, 2000);
                    if (destBytes != null)
                    {
                        // This result is not cached. Each call sends a new query and overwrites
                        // `_PrinterStatus`. Success is recorded only when a reply was read.
                        this._PrinterStatus = Encoding.ASCII.GetString(destBytes);
                        nRet = ResultCode.MPOS_SUCCESS;
                    }
                }
            }
            else
            {
                // `nRet` is still MPOS_FAIL here, so unsupported models get a plain failure rather
                // than an invalid-parameter code.
                return nRet;
            }

            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getPrinterInformation : readData = " + this._PrinterStatus);
            Abstractions.MPosDebug.WriteLine("LabelPrinterImplementation getPrinterInformation : END");

            // Both conditions are needed: a failed read keeps the old `_PrinterStatus`, which must
            // not be passed on, and an empty reply also counts as failure.
            if (nRet != ResultCode.MPOS_SUCCESS || string.IsNullOrEmpty(this._PrinterStatus))
            {
                return Abstractions.MPosResult.MPOS_FAIL;
            }

            infoDelegate?.Invoke(this._PrinterStatus);

            return nRet;
        }

    }

}
