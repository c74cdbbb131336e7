/*
 * Builds printer command bytes from settings and text: selected interface, command mode, code page
 * and font attributes. The two select methods check integers against the enum values before
 * storing them, and nothing is opened there. The escape parser reads one inline control token at
 * the head of a string, returns its command bytes and leaves the rest of the string in its ref
 * argument. The attribute builder fills one fixed 18-byte block of six three-byte commands. Text
 * encoding asks the character-set builder for a code page command and prepends it to the encoded
 * text. It reads the shared _TextEncoding default and _ModelName.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Windows.UI.Xaml.Media.Imaging;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Cross platform Device implementations
    /// </summary>
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        #region Properties

        // 호출된 후 값이 설정되는 것으로 각 플랫폼에 맞는 class type을 저장하고, 각 platform에 따라 interface의 접근법이 다를 수 있으므로 platform별로 다르게 초기화를 진행한다.

        private string _DebugId;

        private uint _lastStatus;

        /// <summary>
        /// Default device type
        /// </summary>
        public MPosDeviceType DeviceType { get; private set; }

        /// <summary>
        /// Retrived model name from the device
        /// </summary>
        public string _ModelName { get; private set; }

        /// <summary>
        /// Retrived firmware version from the device
        /// </summary>
        public string _FirmwareVersion { get; private set; }

        /// <summary>
        /// Saved codepage retrived from device
        /// </summary>
        public string _CodePageName { get; private set; }

        /// <summary>
        /// Get device ID
        /// </summary>
        public int DeviceID { get; private set; }

        /// <summary>
        /// Gets the interface type
        /// </summary>
        public MPosInterfaceType InterfaceType { get; private set; } = MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH;

        /// <summary>
        /// Gets the command mode
        /// </summary>
        public MPosCommandMode CommandMode { get; private set; }

        /// <summary>
        /// Gets device port open status
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// True if the device enabled ASB(Automatic Status Back), in case of USB does not use
        /// </summary>
        public bool _AsbEnable { get; private set; }

        /// <summary>
        /// Page Mode In/Out
        /// </summary>
        public bool _PageModeInOut { get; private set; }

        /// <summary>
        /// Transaction Mode In/Out
        /// </summary>
        public bool _TransactionModeInOut { get; private set; }

        /// <summary>
        /// Save the connection string
        /// </summary>
        public string _ConnectionString { get; private set; }

        /// <summary>
        /// IMPosConnection object
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; }

        /// <summary>
        /// Gets the encoding number of the text data
        /// </summary>
        public int _TextEncoding { get; private set; } = (int)MPosCodePage.CPWindows1252;

        MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();

        #endregion

        #region Constructors

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="deviceType">Device type to use</param>
        /// <param name="deviceId">Device ID</param>
        public MPosDevicePrinterImplementation(MPosDeviceType deviceType, int deviceId)
        {
            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : START", _DebugId);

            DeviceID = deviceId;
            DeviceType = deviceType;

            // Log lines from here on carry the per-instance id returned by DebugHelper.GetId.
            _DebugId = DebugHelper.GetId(this);
            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : DeviceID = " + DeviceID.ToString(), _DebugId);
            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : DeviceType = " + DeviceType.ToString(), _DebugId);

            MPosDebug.WriteLine("DevicePrinterImplementation Constructor : END", _DebugId);
        }

        #endregion
        #region Implement of MPosControllerPrinter



        /// <summary>
        /// Stores the transport and address for a later connection and returns a result code; it
        /// does not open a port.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine("PrinterImplementation selectInterface : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : interfaceType = " + interfaceType.ToString(), _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : address = " + address.ToString(), _DebugId);

            // The integer is accepted only if it equals one of the declared MPosInterfaceType
            // values, so an undefined number is never cast into InterfaceType.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                // On failure neither InterfaceType nor _ConnectionString changes, so the earlier
                // selection stays in force.
                _ConnectionString = address;

                MPosDebug.WriteLine("PrinterImplementation selectInterface : END", _DebugId);

                return MPosDefine.MPOS_SUCCESS;
            }

            MPosDebug.WriteLine("PrinterImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectInterface : END", _DebugId);

            return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        }

        /// <summary>
        /// Uses the same enum-membership check as selectInterface, so an undefined mode leaves the
        /// current CommandMode in place.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : commandMode = " + commandMode.ToString(), _DebugId);

            if (Enum.GetValues(typeof(MPosCommandMode)).Cast<int>().Any(x => x == commandMode))
            {
                CommandMode = (MPosCommandMode)commandMode;

                MPosDebug.WriteLine("PrinterImplementation selectCommandMode : END", _DebugId);

                return MPosDefine.MPOS_SUCCESS;
            }

            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : MPOS_FAIL_INVALID_PARAMETER", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation selectCommandMode : END", _DebugId);

            return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
        }

        public bool isOpen()
        {
            return this.IsOpen;
        }


        /// <summary>
        /// Reads one control token at the start of data and returns its command bytes, or null if
        /// nothing matches. On a match, data is replaced by the text after the token. Forms that
        /// start with a number are tried first: digits followed by a two-letter code, then digits
        /// followed by one letter. After that the fixed letter prefixes are tried.
        /// </summary>
        private byte[] getEscapeCharCmd(ref string data)
        {
            MPosDebug.WriteLine("PrinterImplementation getEscapeCharCmd : data = " + data + ", length = " + data.Length.ToString(), _DebugId);

            // A numeric token needs at least one digit and one code character, so a string such as
            // "5" is handled only by the prefix tests below.
            if ((data.Length >= 2) && Char.IsDigit(data[0]))
            {
                // data[0] is a digit, so the first digit run starts at index 0 and digitLength
                // counts the leading digits; for "12lFx", n is "12" and digitLength is 2.
                string n = Regex.Match(data, @"\d+").Value;
                int digitLength = n.Length;
                byte[] result;
                string control;

                // {ESC}\n
                if ((digitLength + 2) <= data.Length)
                {
                    // The two characters right after the digits pick the command, and two-letter
                    // codes are tried before one-letter codes.
                    control = data.Substring(digitLength, 2);
                    switch (control)
                    {
                        case "lF":    // {ESC}\n -> {LF}
                            {
                                data = data.Substring(digitLength + 2, (data.Length - (digitLength + 2)));
                                // The number sets how many line-feed bytes are returned. For
                                // "3lFabc", n is "3", so the result is three bytes of 10 and data
                                // becomes "abc".
                                result = new byte[int.Parse(n)];

                                int index = 0;
                                while (index < result.Length)
                                {
                                    result[index] = 10;
                                    index++;
                                }
                                return result;
                            }
                        case "fP":    // {ESC}\n -> {Cutter command}
                            {
                                data = data.Substring(digitLength + 2, (data.Length - (digitLength + 2)));
                                // The number is consumed, but the same four cutter bytes come back
                                // for any count.
                                return new byte[] { 29, 86, 66, 0 };
                            }
                        case "fT":    // {ESC}\n -> {Font command}
                            {
                                data = data.Substring(digitLength + 2, (data.Length - (digitLength + 2)));
                                // Font numbers 1 and 2 change only the last byte; 0 and every
                                // other number give the same bytes as font 0.
                                int fontType = int.Parse(n);
                                switch (fontType)
                                {
                                    case 0:
                                        return new byte[] { 0x8, 0x4d, 0, 0x41 };
                                    case 1:
                                        return new byte[] { 0x8, 0x4d, 0, 0x42 };
                                    case 2:
                                        return new byte[] { 0x8, 0x4d, 0, 0x43 };
                                    default:
                                        return new byte[] { 0x8, 0x4d, 0, 0x41 };
                                }
                            }
                        case "hC":    // {ESC}\n -> {Character width command}
                            {
                                data = data.Substring(digitLength + 2, (data.Length - (digitLength + 2)));
                                // Width scale k from 1 to 8 puts k−1 into the upper four bits of
                                // the last byte; for example, 3 gives 0x20. Any other scale gives
                                // 0x00.
                                int charScale = int.Parse(n);
                                switch (charScale)
                                {
                                    case 1:
                                        return new byte[] { 0x1d, 0x21, 0x00 };
                                    case 2:
                                        return new byte[] { 0x1d, 0x21, 0x10 };
                                    case 3:
                                        return new byte[] { 0x1d, 0x21, 0x20 };
                                    case 4:
                                        return new byte[] { 0x1d, 0x21, 0x30 };

                                    case 5:
                                        return new byte[] { 0x1d, 0x21, 0x40 };
                                    case 6:
                                        return new byte[] { 0x1d, 0x21, 0x50 };
                                    case 7:
                                        return new byte[] { 0x1d, 0x21, 0x60 };
                                    case 8:
                                        return new byte[] { 0x1d, 0x21, 0x70 };

                                    default:
                                        return new byte[] { 0x1d, 0x21, 0x00 };
                                }
                            }
                        case "vC":    // {ESC}\n -> {Character height command}
                            {
                                data = data.Substring(digitLength + 2, (data.Length - (digitLength + 2)));
                                // Height scale k from 1 to 8 puts k−1 into the lower four bits
                                // instead; for example, 3 gives 0x02, and out-of-range values give
                                // 0x00.
                                int charScale = int.Parse(n);
                                switch (charScale)
                                {
                                    case 1:
                                        return new byte[] { 0x1d, 0x21, 0x00 };
                                    case 2:
                                        return new byte[] { 0x1d, 0x21, 0x01 };
                                    case 3:
                                        return new byte[] { 0x1d, 0x21, 0x02 };
                                    case 4:
                                        return new byte[] { 0x1d, 0x21, 0x03 };

                                    case 5:
                                        return new byte[] { 0x1d, 0x21, 0x04 };
                                    case 6:
                                        return new byte[] { 0x1d, 0x21, 0x05 };
                                    case 7:
                                        return new byte[] { 0x1d, 0x21, 0x06 };
                                    case 8:
                                        return new byte[] { 0x1d, 0x21, 0x07 };

                                    default:
                                        return new byte[] { 0x1d, 0x21, 0x00 };
                                }

                            }
                        case "uC":    // {ESC}\n -> {Underline command}
                            {
                                data = data.Substring(digitLength + 2, (data.Length - (digitLength + 2)));
                                // Only the two MPosFontUnderline values pick a distinct level;
                                // every other number falls back to level 1.
                                int underline = int.Parse(n);
                                switch (underline)
                                {
                                    case (int)MPosFontUnderline.MPOS_FONT_UNDERLINE_1:
                                        return new byte[] { 0x1b, 0x2d, 0x1 };
                                    case (int)MPosFontUnderline.MPOS_FONT_UNDERLINE_2:
                                        return new byte[] { 0x1b, 0x2d, 0x2 };

                                    default:
                                        return new byte[] { 0x1b, 0x2d, 0x1 };
                                }
                            }

                        // An unknown two-letter code leaves data untouched and goes on to the
                        // one-letter test with the same digits.
                        default:
                            break;
                    }
                } // if ((digitLength + 2) <= data.Length)


                // {ESC}{'P' or 'C'} -> {Cutter command} or {char zise command]}
                if ((digitLength + 1) <= data.Length)
                {
                    // This is reached when the two-letter form did not match or did not fit; for
                    // example, "2P" has length 2, so only this block can consume it.
                    control = data.Substring(digitLength, 1);
                    switch (control)
                    {
                        case "P":    // {ESC}P -> {Cutter command}
                            {
                                data = data.Substring(digitLength + 1, (data.Length - (digitLength + 1)));
                                // The number before "P" is dropped, and the cut bytes are fixed.
                                return new byte[] { 29, 86, 49 };
                            }
                        case "C":    // {ESC}C` -> {char zise command}
                            {
                                data = data.Substring(digitLength + 1, (data.Length - (digitLength + 1)));
                                // Size 1 gives 0, 2 gives 16, 3 gives 1 and 4 gives 17, which is
                                // 16|1 and so combines sizes 2 and 3; any other number gives 0.
                                int sizeType = int.Parse(n);
                                switch (sizeType)
                                {
                                    case 1:
                                        return new byte[] { 29, 33, 0 };
                                    case 2:
                                        return new byte[] { 29, 33, 16 };
                                    case 3:
                                        return new byte[] { 29, 33, 1 };
                                    case 4:
                                        return new byte[] { 29, 33, 17 };

                                    default:
                                        return new byte[] { 29, 33, 0 };
                                }
                            }

                        default:
                            // With no letter match, the string still starts with a digit, so none
                            // of the prefix tests below can match and null is returned with data
                            // unchanged.
                            break;
                    }
                } // if ((digitLength + 1) <= data.Length)
            } // if ((data.Length >= 2) && Char.IsDigit(data[0]))


            // Reverse off
            if (data.Substring(0, (data.Length < 4) ? data.Length : 4).CompareTo("!rvC") == 0)
            {
                // Each prefix test first cuts data to at most the prefix length, so short or empty
                // strings compare without throwing. For example, "!rvCabc" matches and leaves
                // "abc", and a bare "!rvC" leaves an empty string.
                data = (data.Length == 4) ? "" : data.Substring(4, (data.Length - 4));
                return new byte[] { 29, 0x42, 0 };
            }

            // UnderLine 
            if (data.Substring(0, (data.Length < 3) ? data.Length : 3).CompareTo("!uC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, (data.Length - 3));
                return new byte[] { 27, 45, 0 };
            }

            // BoldCancel, EmphasisEnd
            if (data.Substring(0, (data.Length < 3) ? data.Length : 3).CompareTo("!bC") == 0)
            {
                data = (data.Length == 3) ? "" : data.Substring(3, (data.Length - 3));
                return new byte[] { 27, 69, 0 };
            }

            // Reverse on
            if (data.Substring(0, (data.Length < 3) ? data.Length : 3).CompareTo("rvC") == 0)
            {
                // "rvC" and the "!"-prefixed forms differ in their first character, so the order
                // of these tests does not change which one matches.
                data = (data.Length == 3) ? "" : data.Substring(3, (data.Length - 3));
                return new byte[] { 29, 0x42, 1 };
            }

            // Left Align
            if (data.Substring(0, (data.Length < 2) ? data.Length : 2).CompareTo("lA") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, (data.Length - 2));
                return new byte[] { 0x1B, 0x61, 0 };
            }

            // Centering
            if (data.Substring(0, (data.Length < 2) ? data.Length : 2).CompareTo("cA") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, (data.Length - 2));
                return new byte[] { 0x1B, 0x61, 0x1 };
            }

            // Right Align
            if (data.Substring(0, (data.Length < 2) ? data.Length : 2).CompareTo("rA") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, (data.Length - 2));
                return new byte[] { 0x1B, 0x61, 0x2 };
            }

            // Bold, EmphasisStart
            if (data.Substring(0, (data.Length < 2) ? data.Length : 2).CompareTo("bC") == 0)
            {
                data = (data.Length == 2) ? "" : data.Substring(2, (data.Length - 2));
                return new byte[] { 27, 69, 1 };
            }

            // 표준화 명령어, Normal Character
            if (data.Substring(0, (data.Length < 1) ? data.Length : 1).CompareTo("N") == 0)
            {
                // Any string that starts with "N" matches here. The returned sequence joins, in
                // order, the font-0 bytes from "fT", left align, bold off, reverse off, underline
                // off and the default size bytes, all with zero parameters.
                data = (data.Length == 1) ? "" : data.Substring(1, (data.Length - 1));
                return new byte[] { 8, 77, 0, 65, 27, 97, 0, 27, 69, 0, 29, 66, 0, 27, 45, 0, 29, 33, 0 };
            }

            MPosDebug.WriteLine("PrinterImplementation getEscapeCharCmd : NO MATCH", _DebugId);

            // Null tells the caller that no token was found; data is left exactly as it came in.
            return null;
        } // private byte[] getEscapeCharCmd(ref string data)

        /// <summary>
        /// Packs a "{C"-prefixed digit string two digits to a byte, keeping the two prefix
        /// characters; any other input is returned as plain ASCII bytes.
        /// </summary>
        private byte[] getCode128SubsetData(string data, byte[] attributeCmd)
        {
            int val = 0;
            int cur = 2;
            byte[] lpData = null;

            byte[] lpParsedCodeData = null;

            // All three conditions must hold: the "{C" prefix, only digits after it, and an even
            // total length, so the digits pair up with none left over. For example, "{C123" has
            // length 5 and goes to the ASCII branch.
            if (data.StartsWith("{C", StringComparison.Ordinal) && data.Skip(2).All(c => (c >= '0') && (c <= '9')) && (data.Length % 2 == 0))
            {
                lpData = System.Text.Encoding.ASCII.GetBytes(data);
                // For "{C1234" the ASCII bytes are 6 long, so the output holds 6/2+1 = 4 bytes:
                // '{', 'C' and two packed values.
                lpParsedCodeData = new byte[(lpData.Length / 2) + 1];
                Buffer.BlockCopy(lpData, 0, lpParsedCodeData, 0, 2);

                for (int i = 2; i < data.Length; i += 2)
                {
                    // The ASCII codes are turned back into digits; for the pair "12": 49*10−480 =
                    // 10, plus 50−48 = 2, gives 12.
                    val = (lpData[i] * 10) - 480;
                    val += lpData[i + 1] - 48;
                    lpParsedCodeData[cur++] = (byte)val;
                }

                MPosDebug.WriteLine("PrinterImplementation getCode128SubsetData : parsedCodeData.Length = " + lpParsedCodeData.Length.ToString());

                // The packed length is written at index 18 of the caller's array, so that array
                // must be at least 19 bytes long on this branch.
                attributeCmd[18] = (byte)lpParsedCodeData.Length;
            }
            else
            {
                // ASCII encoding replaces each character outside its range with '?'.
                lpParsedCodeData = System.Text.Encoding.ASCII.GetBytes(data);
            }

            return lpParsedCodeData;
        } // private byte[] getCode128SubsetData(string data, byte[] attributeCmd)

        /// <summary>
        /// Returns null for a null attribute; otherwise it returns a fresh 18-byte block whose
        /// parameter bytes at offsets 2, 5, 8, 11, 14 and 17 are filled from the attribute.
        /// </summary>
        private byte[] getFontAttributeCommand(MPosFontAttribute attribute)
        {
            if (attribute == null)
            {
                return null;
            }

            // The template holds six three-byte commands with every parameter at zero, so any
            // attribute field the code does not map keeps the value zero.
            byte[] attributeCmd = new byte[] { 0x1b, 0x61, 0x0, 0x1b, 0x4d, 0x0, 0x1b, 0x45, 0, 0x1b, 0x2d, 0, 0x1d, 0x42, 0, 0x1d, 0x21, 0 };

            // Align
            switch (attribute.Alignment)
            {
                case MPosAlignment.MPOS_ALIGNMENT_LEFT:
                    attributeCmd[2] = 0x0;
                    break;

                case MPosAlignment.MPOS_ALIGNMENT_CENTER:
                    attributeCmd[2] = 0x1;
                    break;

                case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
                    attributeCmd[2] = 0x2;
                    break;

                default:
                    // An unknown alignment blanks the first two bytes of the alignment command, so
                    // the block still has 18 bytes but the first three are all zero.
                    attributeCmd[0] = 0x0;
                    attributeCmd[1] = 0x0;
                    break;
            }

            // Font Type
            switch (attribute.FontType)
            {
                // A font type outside A, B and C leaves the zero from the template, the same as
                // type A.
                case MPosFontType.MPOS_FONT_TYPE_A:
                    attributeCmd[5] = 0x0;
                    break;

                case MPosFontType.MPOS_FONT_TYPE_B:
                    attributeCmd[5] = 0x1;
                    break;

                case MPosFontType.MPOS_FONT_TYPE_C:
                    attributeCmd[5] = 0x2;
                    break;
            }

            // Bold
            if (attribute.Bold == true)
            {
                attributeCmd[8] = 0x1;
            }

            // Underline
            switch (attribute.Underline)
            {
                case MPosFontUnderline.MPOS_FONT_UNDERLINE_1:
                    attributeCmd[11] = 0x1;
                    break;

                case MPosFontUnderline.MPOS_FONT_UNDERLINE_2:
                    attributeCmd[11] = 0x2;
                    break;
            }

            // Reverse
            if (attribute.Reverse == true)
            {
                attributeCmd[14] = 0x1;
            }

            // Width and height are joined with a bitwise OR into the single size byte, so each
            // must use bits the other does not if both are to take effect.
            attributeCmd[17] = (byte)(Convert.ToInt32(attribute.Width) | Convert.ToInt32(attribute.Height));

            return attributeCmd;
        } // private byte[] getFontAttributeCommand(MPosFontAttribute attribute)

        /// <summary>
        /// Turns a code page number into a three-byte selection command. It returns null for a
        /// number it does not accept and for the GB2312, BIG5 and KSC5601 pages.
        /// </summary>
        private byte[] getCharactersetCmd(int characterset)
        {
            MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : START", _DebugId);
            MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : characterset = " + characterset.ToString(), _DebugId);

            #region 지원하는 코드페이지 인지 확인

            bool isEncodeSupported = false;

            // A number counts as supported if it is a value of either code page enum.
            isEncodeSupported = Enum.GetValues(typeof(MPosCodePage)).Cast<int>().Any(x => x == characterset);
            isEncodeSupported |= Enum.GetValues(typeof(MPosEastAsiaCodePage)).Cast<int>().Any(x => x == characterset);

            // 추가적인 으로 다른 charset 가 이용될수도 있음으로 체크 해준다.
            if (characterset >= 0 && characterset <= 100)
            {
                // Any number from 0 to 100 is also accepted, even if neither enum defines it.
                isEncodeSupported = true;
            }

            if (isEncodeSupported == false)
            {
                MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : END", _DebugId);
               return null;
            }

            #endregion

            // Only the third byte changes below; the first two bytes stay fixed for every accepted
            // code page.
            byte[] charsetCmd = new byte[] { 27, 116, 0 }; // default Extended CodePage 지정

            // 프린터 타입에 맞게 변경 15개 이상의 encoding에 대한 대응 필요
            switch ((MPosCodePage)characterset)
            {
                case MPosCodePage.CPPC437:
                    charsetCmd[2] = 0x0;
                    break;

                case MPosCodePage.CPKatakana:
                    charsetCmd[2] = 1;
                    break;

                case MPosCodePage.CPPC850:
                    charsetCmd[2] = 0x2;
                    break;

                case MPosCodePage.CPPC860:
                    charsetCmd[2] = 0x3;
                    break;

                case MPosCodePage.CPPC863:
                    charsetCmd[2] = 0x4;
                    break;

                case MPosCodePage.CPPC865:
                    charsetCmd[2] = 0x5;
                    break;

                case MPosCodePage.CPWindows1252:
                    charsetCmd[2] = 0x10;
                    break;

                case MPosCodePage.CPPC866:
                    charsetCmd[2] = 0x11;
                    break;

                case MPosCodePage.CPPC852:
                    charsetCmd[2] = 0x12;
                    break;

                case MPosCodePage.CPPC858:
                    charsetCmd[2] = 0x13;
                    break;

                case MPosCodePage.CPPC862:
                    charsetCmd[2] = 0x15;
                    break;

                case MPosCodePage.CPPC864:
                    charsetCmd[2] = 0x16;
                    break;

                case MPosCodePage.CPWindows1253:
                    charsetCmd[2] = 0x18;
                    break;

                case MPosCodePage.CPWindows1254:
                    charsetCmd[2] = 0x19;
                    break;

                case MPosCodePage.CPWindows1257:
                    charsetCmd[2] = 0x1a;
                    break;

                case MPosCodePage.CPFarsi:
                case MPosCodePage.CPFarsiExtended:
                    charsetCmd[2] = 0x1b;
                    break;

                case MPosCodePage.CPWindows1251:
                    charsetCmd[2] = 0x1C;
                    break;

                case MPosCodePage.CPPC737:
                    charsetCmd[2] = 0x1D;
                    break;

                case MPosCodePage.CPPC775:
                    charsetCmd[2] = 0x1E;
                    break;

                case MPosCodePage.CPWindows1255:
                    charsetCmd[2] = 0x21;
                    break;

                case MPosCodePage.CPPC855:
                    charsetCmd[2] = 0x24;
                    break;

                case MPosCodePage.CPPC857:
                    charsetCmd[2] = 0x25;
                    break;

                case MPosCodePage.CPPC928:
                    charsetCmd[2] = 0x26;
                    break;

                case MPosCodePage.CPWindows1256:
                    charsetCmd[2] = 0x28;
                    break;

                case MPosCodePage.CPWindows1258:
                    charsetCmd[2] = 0x29;
                    break;

                case MPosCodePage.CPWindows1250:
                    charsetCmd[2] = 0x2f;
                    break;

                case MPosCodePage.ISO885915:
                    charsetCmd[2] = 0x30;
                    break;

                case MPosCodePage.CPTcvn:
                    // These pages, like the default case, send the code page number itself as the
                    // parameter.
                    charsetCmd[2] = (byte)characterset;
                    break;

                case MPosCodePage.CPTcvnCapital:
                    charsetCmd[2] = (byte)characterset;
                    break;

                case MPosCodePage.CPViscii:
                    charsetCmd[2] = (byte)characterset;
                    break;

                case MPosCodePage.CPThai1:
                    charsetCmd[2] = (byte)characterset;
                    break;

                case MPosCodePage.CPThai2:
                    charsetCmd[2] = (byte)characterset;
                    break;

                case MPosCodePage.CPThai3:
                    charsetCmd[2] = (byte)characterset;
                    break;

                case MPosCodePage.CPThai4:
                    charsetCmd[2] = (byte)characterset;
                    break;

                case MPosCodePage.CPThai5:
                    charsetCmd[2] = (byte)characterset;
                    break;

                default:
                    // The byte cast keeps only the low eight bits, so an accepted value above 255
                    // that hits this case wraps around, for example 300 becomes 44.
                    charsetCmd[2] = (byte)characterset;
                    break;
            }

            // EastAsia
            switch ((MPosEastAsiaCodePage)characterset)
            {
                // This switch runs after the first one, so its result wins: Shift-JIS ends as
                // parameter 1 no matter what the first switch set.
                case MPosEastAsiaCodePage.MPOS_CODEPAGE_SHIFTJIS:
                    charsetCmd[2] = 1;
                    break;

                case MPosEastAsiaCodePage.MPOS_CODEPAGE_GB2312:
                case MPosEastAsiaCodePage.MPOS_CODEPAGE_BIG5:
                case MPosEastAsiaCodePage.MPOS_CODEPAGE_KSC5601:
                    // For these three pages no selection command is made, so getEncodedTextData
                    // sends the encoded text without a prefix.
                    charsetCmd = null;
                    break;

                default:
                    break;
            }

            if (charsetCmd != null)
            {
                MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : command[2] = " + charsetCmd[2].ToString(), _DebugId);
            }

            MPosDebug.WriteLine("PrinterImplementation getCharactersetCmd : END", _DebugId);

            return charsetCmd;
        } // private byte[] getCharactersetCmd(int characterset)

        /// <summary>
        /// Encodes text for the printer and puts the code page selection command in front of it.
        /// The code page comes from the attribute if one is given, otherwise from _TextEncoding.
        /// </summary>
        private byte[] getEncodedTextData(string data, MPosFontAttribute attribute = null)
        {
            byte[] encodedBytes = null;
            int codePage = 0;

            // Empty text returns null before any encoding work or command building.
            if (data.Length <= 0)
            {
                return null;
            }

            // Registering the code pages provider makes Encoding.GetEncoding able to supply
            // Windows and DOS code pages such as 437, 874 and 1253 on .NET Core runtimes.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            byte[] lpCommand = null;

            // 코드페이지를 바꾸고 코드페이지 명령을 생성해줌

            // Font Attribute가 존재하지 않을 경우에는 property에 세팅되어있는 값을 사용
            if (attribute == null)
            {
                codePage = _TextEncoding;
            }
            else
            {
                codePage = attribute.CodePage;
            }

            // The command is built from the same codePage that picks the encoder below, so the
            // selected page and the byte encoding match.
            lpCommand = getCharactersetCmd(codePage);


            // codePage에 따른 Encoding Data Generate
            switch ((MPosCodePage)codePage)
            {
                case MPosCodePage.CPPC864:  // Arabia
                case MPosCodePage.CPWindows1256:

                    // For these two Arabic pages the text is not encoded; the fixed message "NOT
                    // SUPPORTED CODEPAGE" is encoded in code page 437 instead.
                    encodedBytes = Encoding.GetEncoding(437).GetBytes("NOT SUPPORTED CODEPAGE");

                    break;

                case MPosCodePage.CPThai1:
                case MPosCodePage.CPThai2:
                case MPosCodePage.CPThai3:
                case MPosCodePage.CPThai4:
                case MPosCodePage.CPThai5:

                    // All five Thai pages use code page 874 for the text; only the selection
                    // command differs between them.
                    encodedBytes = Encoding.GetEncoding(874).GetBytes(data);

                    // only using SPP printer
                    if (_ModelName.Contains("SPP") == true)
                    {
                        // On models whose name contains "SPP", the Thai bytes are wrapped in a
                        // 4-byte prefix and a 4-byte suffix. For example, 3 encoded bytes become
                        // 11.
                        byte[] bytesData = new byte[encodedBytes.Length + 8];

                        Buffer.BlockCopy(new byte[] { 0x1f, 0x1f, 0x9, 0x1 }, 0, bytesData, 0, 4);
                        Buffer.BlockCopy(encodedBytes, 0, bytesData, 4, encodedBytes.Length);
                        Buffer.BlockCopy(new byte[] { 0x1f, 0x1f, 0x9, 0x0 }, 0, bytesData, (4 + encodedBytes.Length), 4);

                        encodedBytes = bytesData;
                    }
                    break;

                case MPosCodePage.CPFarsi:
                case MPosCodePage.CPFarsiExtended:
                    // Farsi and Vietnamese text go to MPosCharacterEncoder, which takes the page
                    // so it can choose the variant.
                    encodedBytes = Plugin.BravoRia.Abstractions.MPosCharacterEncoder.getFarsiEncodingData(data, (MPosCodePage)codePage);
                    break;

                case MPosCodePage.CPTcvn:
                case MPosCodePage.CPTcvnCapital:
                case MPosCodePage.CPViscii:
                    encodedBytes = Plugin.BravoRia.Abstractions.MPosCharacterEncoder.getVietnamEncodingData(data, (MPosCodePage)codePage);
                    break;

                case MPosCodePage.CPPC928:
                    // PC928 text is encoded with the Windows 1253 Greek page.
                    encodedBytes = Encoding.GetEncoding(1253).GetBytes(data);
                    break;

                default:
                    // Any other page passes its enum number straight to Encoding.GetEncoding, so
                    // that number must be a valid code page identifier; otherwise GetEncoding
                    // throws.
                    encodedBytes = Encoding.GetEncoding(codePage).GetBytes(data);
                    break;
            }

            // If a selection command exists, it goes in front of the text so the printer switches
            // pages before it prints. For example, a 3-byte command with 5 text bytes gives 8
            // output bytes.
            if (lpCommand != null)
            {
                byte[] outputBytes = new byte[lpCommand.Length + encodedBytes.Length];

                Buffer.BlockCopy(lpCommand, 0, outputBytes, 0, lpCommand.Length);
                Buffer.BlockCopy(encodedBytes, 0, outputBytes, lpCommand.Length, encodedBytes.Length);

                return outputBytes;
            }

            return encodedBytes;
        } // private byte[] getEncodedTextData(string data, MPosFontAttribute attribute = null)




        #endregion
    } // internal class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
}
