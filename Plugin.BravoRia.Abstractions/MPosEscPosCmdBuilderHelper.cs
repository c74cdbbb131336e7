using System;
using System.Collections.Generic;
using System.Text;

namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// ESC/POS commands of the receipt printer built for MPosEscPosCmdBuilder.
    /// </summary>
    public class MPosEscPosCmdBuilderHelper
    {
        // ESC t n of each code page, as the printer selects its tables (n = the code page where none is listed)
        private static readonly Dictionary<int, byte> _CharacterTables = new Dictionary<int, byte>
        {
            { (int)MPosCodePage.MPOS_CODEPAGE_CP437, 0x00 }, { (int)MPosCodePage.MPOS_CODEPAGE_KATAKANA, 0x01 },
            { (int)MPosCodePage.MPOS_CODEPAGE_CP850, 0x02 }, { (int)MPosCodePage.MPOS_CODEPAGE_CP860, 0x03 },
            { (int)MPosCodePage.MPOS_CODEPAGE_CP863, 0x04 }, { (int)MPosCodePage.MPOS_CODEPAGE_CP865, 0x05 },
            { (int)MPosCodePage.MPOS_CODEPAGE_WPC1252, 0x10 }, { (int)MPosCodePage.MPOS_CODEPAGE_CP866, 0x11 },
            { (int)MPosCodePage.MPOS_CODEPAGE_CP852, 0x12 }, { (int)MPosCodePage.MPOS_CODEPAGE_CP858, 0x13 },
            { (int)MPosCodePage.MPOS_CODEPAGE_CP862, 0x15 }, { (int)MPosCodePage.MPOS_CODEPAGE_CP864, 0x16 },
            { (int)MPosCodePage.MPOS_CODEPAGE_WPC1253, 0x18 }, { (int)MPosCodePage.MPOS_CODEPAGE_WPC1254, 0x19 },
            { (int)MPosCodePage.MPOS_CODEPAGE_WPC1257, 0x1A }, { (int)MPosCodePage.MPOS_CODEPAGE_FARSI, 0x1B },
            { (int)MPosCodePage.MPOS_CODEPAGE_FARSI_II, 0x1B }, { (int)MPosCodePage.MPOS_CODEPAGE_WPC1251, 0x1C },
            { (int)MPosCodePage.MPOS_CODEPAGE_CP737, 0x1D }, { (int)MPosCodePage.MPOS_CODEPAGE_CP775, 0x1E },
            { (int)MPosCodePage.MPOS_CODEPAGE_WPC1255, 0x21 }, { (int)MPosCodePage.MPOS_CODEPAGE_CP855, 0x24 },
            { (int)MPosCodePage.MPOS_CODEPAGE_CP857, 0x25 }, { (int)MPosCodePage.MPOS_CODEPAGE_CP928, 0x26 },
            { (int)MPosCodePage.MPOS_CODEPAGE_WPC1256, 0x28 }, { (int)MPosCodePage.MPOS_CODEPAGE_WPC1258, 0x29 },
            { (int)MPosCodePage.MPOS_CODEPAGE_WPC1250, 0x2F }, { (int)MPosCodePage.MPOS_CODEPAGE_LATIN9, 0x30 },
        };

        /// <summary>
        /// Font attribute commands (ESC a, ESC M, ESC E, ESC -, GS B, GS !) and the code page (ESC t) of the
        /// attribute, then the text bytes as they are.
        /// </summary>
        public byte[] getPrintTextCmd(byte[] data, MPosFontAttribute attribute)
        {
            // Null data gives null rather than an empty command, so callers check the result
            // before sending.
            if (data == null)
            {
                return null;
            }

            List<byte> cmd = new List<byte>();
            // Without an attribute, only the text bytes are returned, with no font or ESC t
            // commands.
            if (attribute != null)
            {
                cmd.AddRange(getFontAttributeCmd(attribute));
                cmd.AddRange(getCharacterTableCmd(attribute.CodePage));
            }
            cmd.AddRange(data);

            return cmd.ToArray();
        }

        /// <summary>
        /// The text in the Farsi code page of the attribute (MPOS_CODEPAGE_FARSI or FARSI_II; FARSI_II without an
        /// attribute), after its font attribute commands and ESC t of the Farsi table.
        /// </summary>
        public byte[] getPrintFarsiTextCmd(string data, MPosFontAttribute attribute)
        {
            if (data == null)
            {
                return null;
            }

            // FARSI_II is used unless the attribute asks for FARSI. Any other code page in the
            // attribute is not used here.
            MPosCodePage codePage = MPosCodePage.MPOS_CODEPAGE_FARSI_II;
            List<byte> cmd = new List<byte>();
            if (attribute != null)
            {
                if (attribute.CodePage == (int)MPosCodePage.MPOS_CODEPAGE_FARSI)
                {
                    codePage = MPosCodePage.MPOS_CODEPAGE_FARSI;
                }
                cmd.AddRange(getFontAttributeCmd(attribute));
            }
            cmd.AddRange(getCharacterTableCmd((int)codePage));
            cmd.AddRange(MPosCharacterEncoder.getFarsiEncodingData(data, codePage));

            return cmd.ToArray();
        }

        /// <summary>
        /// ESC a (alignment), GS w (module width), GS h (height), GS H (text position), GS f 0 (text font),
        /// GS k m n d1..dn (m 65-73 for UPC-A, UPC-E, EAN13, EAN8, CODE39, ITF, CODABAR, CODE93, CODE128).
        /// CODE128 data "{C" followed by digits is sent as "{C" and one byte a digit pair.
        /// Null for a symbology that is not an MPos1dCodeType.
        /// </summary>
        public byte[] getPrint1DBarcodeCmd(string data, int symbology, int width, int height, int alignment, int textPosition)
        {
            byte m;
            switch ((MPos1dCodeType)symbology)
            {
                case MPos1dCodeType.MPOS_BARCODE_UPCA: m = 65; break;
                case MPos1dCodeType.MPOS_BARCODE_UPCE: m = 66; break;
                case MPos1dCodeType.MPOS_BARCODE_EAN13: m = 67; break;
                case MPos1dCodeType.MPOS_BARCODE_EAN8: m = 68; break;
                case MPos1dCodeType.MPOS_BARCODE_CODE39: m = 69; break;
                case MPos1dCodeType.MPOS_BARCODE_ITF: m = 70; break;
                case MPos1dCodeType.MPOS_BARCODE_CODABAR: m = 71; break;
                case MPos1dCodeType.MPOS_BARCODE_CODE93: m = 72; break;
                case MPos1dCodeType.MPOS_BARCODE_CODE128: m = 73; break;
                default: return null;
            }

            // Null data is sent as an empty barcode. Characters outside ASCII become '?'.
            byte[] barcodeData = Encoding.ASCII.GetBytes(data ?? "");
            // CODE128 code set C packs each digit pair into one byte. Example: "{C1234" becomes
            // '{' 'C' 12 34 with length byte 4. Packing needs an even total length and at least
            // one pair; otherwise the text is sent as typed.
            if (m == 73 && barcodeData.Length > 2 && data.StartsWith("{C") && data.Length % 2 == 0 && isDigits(data.Substring(2)))
            {
                byte[] packed = new byte[2 + (data.Length - 2) / 2];
                packed[0] = (byte)'{';
                packed[1] = (byte)'C';
                for (int i = 2; i < data.Length; i += 2)
                {
                    // The pair data[i], data[i + 1] goes to index 1 + i / 2, so i = 2 fills index
                    // 2 and i = 4 fills index 3.
                    packed[1 + i / 2] = (byte)((data[i] - '0') * 10 + (data[i + 1] - '0'));
                }
                barcodeData = packed;
            }

            // The length byte counts packed bytes and wraps above 255. A negative alignment is
            // sent as 0, and width, height and textPosition keep only their low byte.
            List<byte> cmd = new List<byte>
            {
                0x1B, 0x61, (byte)(alignment < 0 ? 0 : alignment),
                0x1D, 0x77, (byte)width,
                0x1D, 0x68, (byte)height,
                0x1D, 0x48, (byte)textPosition,
                0x1D, 0x66, 0x00,
                0x1D, 0x6B, m, (byte)barcodeData.Length
            };
            cmd.AddRange(barcodeData);

            return cmd.ToArray();
        }

        /// <summary>
        /// No command for a security code is known to this plug-in: no bytes.
        /// </summary>
        public byte[] getSecurityCode()
        {
            return new byte[0];
        }

        private static byte[] getFontAttributeCmd(MPosFontAttribute attribute)
        {
            // Six three-byte commands; their parameters sit at indexes 2, 5, 8, 11, 14 and 17.
            byte[] cmd = new byte[] { 0x1B, 0x61, 0x00, 0x1B, 0x4D, 0x00, 0x1B, 0x45, 0x00, 0x1B, 0x2D, 0x00, 0x1D, 0x42, 0x00, 0x1D, 0x21, 0x00 };

            if (attribute.Alignment == MPosAlignment.MPOS_ALIGNMENT_DEFAULT)
            {
                // Default alignment zeroes the ESC a prefix instead of removing it, so the array
                // stays 18 bytes and the indexes below still hold.
                cmd[0] = 0x00;
                cmd[1] = 0x00;
            }
            else
            {
                cmd[2] = (byte)attribute.Alignment;
            }
            cmd[5] = (byte)attribute.FontType;
            cmd[8] = (byte)(attribute.Bold ? 1 : 0);
            cmd[11] = (byte)attribute.Underline;
            cmd[14] = (byte)(attribute.Reverse ? 1 : 0);
            // Width and height share one GS ! byte by OR, so their values must occupy separate
            // bits.
            cmd[17] = (byte)((int)attribute.Width | (int)attribute.Height);

            return cmd;
        }

        private static byte[] getCharacterTableCmd(int codePage)
        {
            // The four East Asian code pages get no ESC t at all.
            if (codePage == (int)MPosEastAsiaCodePage.MPOS_CODEPAGE_GB2312 || codePage == (int)MPosEastAsiaCodePage.MPOS_CODEPAGE_BIG5
                || codePage == (int)MPosEastAsiaCodePage.MPOS_CODEPAGE_KSC5601 || codePage == (int)MPosEastAsiaCodePage.MPOS_CODEPAGE_GB18030)
            {
                return new byte[0];
            }

            byte n;
            // An unlisted code page is cast to one byte, so values above 255 wrap.
            if (!_CharacterTables.TryGetValue(codePage, out n))
            {
                n = (byte)codePage;
            }

            return new byte[] { 0x1B, 0x74, n };
        }

        /// <summary>
        /// Only ASCII '0' to '9' pass. An empty string returns true, so callers check the length
        /// first.
        /// </summary>
        private static bool isDigits(string text)
        {
            foreach (char c in text)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
