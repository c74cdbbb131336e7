/*
 * Converts a Unicode string of Persian and ASCII text into one byte per character for a printer
 * code page, choosing for each joining letter between two or four byte values by whether its
 * neighbours connect to it. getFarsiEncodingData is the entry point and picks one of two paths by
 * code page. The FARSI_II path runs through unicodeToIranforEng, which reverses the line order,
 * splits each line into English and non-English runs and hands each run to getFarsiEncodingBytes.
 * The other path encodes each line with unicodeToIran and reorders its bytes with
 * reverseforUnicodeToIran. The class has no fields, so each method depends only on its arguments.
 */
using System;
using System.IO;
using System.Linq;

namespace Plugin.BravoRia.Abstractions
{
    // Unicode to Iran encoder
    class MPosFarsiEncoder
    {
        /// <summary>
        /// CodePage defaults to FARSI_II. Any other value takes the per-line path below, which uses
        /// a different shaping rule and a different reordering.
        /// </summary>
        public byte[] getFarsiEncodingData(string data, MPosCodePage CodePage = MPosCodePage.MPOS_CODEPAGE_FARSI_II)
        {
            MPosDebug.WriteLine("getFarsiEncodingData : START", "");
            if (CodePage == MPosCodePage.MPOS_CODEPAGE_FARSI_II)
            {
                return unicodeToIranforEng(data);
            }
            else
            {
                // unicodeToIran returns exactly one byte per input character, so each kept line
                // adds its length plus one newline byte. Any two kept lines are separated in data
                // by at least one '\n', so the total never exceeds data.Length + 1. For example,
                // "ab\ncd" (5 chars) fills all 6 bytes. When blank lines are dropped, the unused
                // tail stays zero, and an empty data gives a single zero byte.
                byte[] result = new byte[data.Length + 1];
                // RemoveEmptyEntries drops blank lines, so "a\n\nb" is encoded as two lines and
                // only two newline bytes are written.
                string[] words = data.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                int length = 0;
                for (int i = 0; i < words.Length; i++)
                {
                    // 1.Farsi encoding function call
                    byte[] tmp = unicodeToIran(words[i]);

                    // 2.Array copy from function ret to buffer
                    for (int j = 0; j < tmp.Length; j++)
                    {
                        // length is the write offset into result, so each line's bytes land right
                        // after the previous line's newline.
                        result[j + length] = tmp[j];
                    }
                    length += tmp.Length;
                    // A newline follows every line, including the last one.
                    result[length++] = (byte)('\n');
                }
                // result buffer ref return
                return result;
            }
        }

        /// <summary>
        /// Builds a new array, so the caller's array is left as it was; [1, 2, 3] gives [3, 2, 1].
        /// </summary>
        private byte[] getReverseBytes(byte[] data)
        {
            byte[] ret = new byte[data.Length];
            // Reversing.
            for (int i = data.Length - 1; i >= 0; i--)
            {
                ret[data.Length - 1 - i] = data[i];
            }
            return ret;
        }

        /// <summary>
        /// Counts lines as the number of Environment.NewLine separators plus one. null and "" both
        /// give 0.
        /// </summary>
        private int getLineCount(string str)
        {
            if (str == null) return 0;
            if (str == string.Empty) return 0;

            int index = -1;
            int count = 0;
            // -Text reading one line by : (Environment.NewLine)
            while (-1 != (index = str.IndexOf(Environment.NewLine, index + 1)))
            {
                count++;
            }
            // n separators mean n + 1 lines, so text ending in a newline also counts the empty
            // line after it; with "\r\n" as the separator, "a\r\n" gives 2.
            return count + 1;
        }

        /// <summary>
        /// Maps each character to one byte, so the output has the same length as the input.
        /// unicodeToIranforEng builds its runs back to front, so character[i - 1] is the character
        /// that follows in reading order and character[i + 1] the one that precedes it. When
        /// reverse is true, the finished bytes are flipped, which puts a back-to-front run back
        /// into reading order.
        /// </summary>
        private byte[] getFarsiEncodingBytes(string characters, bool reverse)
        {
            char[] character = characters.ToCharArray();
            byte[] data = new byte[character.Length];

            for (int i = 0; i < character.Length; i++)
            {
                // Both flags start true and are cleared only by the four-form letters. A cleared
                // flag means that side has a neighbour the letter joins to.
                bool isEnglishNextChar = true;
                bool isEnglishPrevChar = true;
                switch (character[i])
                {
                    // isEnglish stops at 0x7E, so 0x7F is listed here on its own. It keeps the
                    // same byte value.
                    case (char)0x7F:
                        data[i] = 0x7F;
                        break;

                    case 'ا':
                        data[i] = 0x90;
                        // Alef takes 0x91 only when a character exists at i + 1 and is neither one
                        // of the non-joining letters nor English. In reading order, that is a
                        // preceding letter that joins onto it.
                        if (!((i + 1 == character.Length) || (isMonfaselCharacter(character[i + 1]) || isEnglish(character[i + 1]))))
                        {
                            data[i] = 0x91;
                        }
                        break;

                    case 'ب':
                        // Two-form letters all follow this pattern. The first byte is used when
                        // the letter starts the string or character[i - 1] is a space or English,
                        // and the second byte otherwise. In the reversed run "نب" (read as "بن"),
                        // 'ب' at i = 1 follows 'ن' and gets 0x93.
                        data[i] = 0x92;
                        if (i - 1 >= 0)
                        {
                            data[i] = ((isSpace_Or_English(character[i - 1])) ? ((byte)0x92) : ((byte)0x93));
                        }
                        break;

                    case 'پ':
                        data[i] = 0x94;
                        if (i - 1 >= 0)
                        {
                            data[i] = ((isSpace_Or_English(character[i - 1])) ? ((byte)0x94) : ((byte)0x95));
                        }
                        break;

                    case 'ت':
                        data[i] = 0x96;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0x96) : ((byte)0x97));
                        }
                        break;

                    case 'ث':
                        data[i] = 0x98;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0x98) : ((byte)0x99));
                        }
                        break;

                    case 'ج':
                        data[i] = 0x9A;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0x9A) : ((byte)0x9B));
                        }
                        break;

                    case 'چ':
                        data[i] = 0x9C;
                        if (i - 1 >= 0)
                        {
                            data[i] = ((isSpace_Or_English(character[i - 1])) ? ((byte)0x9C) : ((byte)0x9D));
                        }
                        break;

                    case 'ح':
                        data[i] = 0x9E;
                        if (i - 1 >= 0)
                        {
                            data[i] = ((isSpace_Or_English(character[i - 1])) ? ((byte)0x9E) : ((byte)0x9F));
                        }
                        break;

                    case 'خ':
                        data[i] = 0xA0;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0xA0) : ((byte)0xA1));
                        }
                        break;

                    // These letters get one byte whatever their neighbours, so no index checks are
                    // needed.
                    case 'د':
                        data[i] = 0xA2;
                        break;

                    case 'ذ':
                        data[i] = 0xA3;
                        break;

                    case 'ر':
                        data[i] = 0xA4;
                        break;

                    case 'ز':
                        data[i] = 0xA5;
                        break;

                    case 'ژ':
                        data[i] = 0xA6;
                        break;

                    case 'س':
                        data[i] = 0xA7;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0xA7) : ((byte)0xA8));
                        }
                        break;

                    case 'ش':
                        data[i] = 0xA9;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0xA9) : ((byte)0xAA));
                        }
                        break;

                    case 'ص':
                        data[i] = 0xAB;
                        if (i - 1 >= 0)
                        {
                            data[i] = ((isSpace_Or_English(character[i - 1])) ? ((byte)0xAB) : ((byte)0xAC));
                        }
                        break;

                    case 'ض':
                        data[i] = 0xAD;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0xAD) : ((byte)0xAE));
                        }
                        break;

                    // 'ط' and 'ظ' also have a single byte each and are not tested against
                    // neighbours.
                    case 'ط':
                        data[i] = 0xAF;
                        break;

                    case 'ظ':
                        data[i] = 0xE0;
                        break;

                    case 'ع':
                        // In the reversed run, isEnglishNextChar tests the reading-order
                        // predecessor and isEnglishPrevChar tests the reading-order successor. The
                        // string end, a non-joining letter or an English character all count as
                        // not joining.
                        if (!(((i + 1 == character.Length) || (isMonfaselCharacter(character[i + 1]) || isEnglish(character[i + 1])))))
                        {
                            isEnglishNextChar = false;
                        }
                        if ((i - 1 >= 0) && !(isSpace_Or_English(character[i - 1])))
                        {
                            isEnglishPrevChar = false;
                        }
                        // The four tests cover every combination of the two flags exactly once, so
                        // exactly one byte is assigned. For example, if both neighbours join, both
                        // flags are false and the result is 0xE3.
                        if ((isEnglishNextChar && isEnglishPrevChar))
                        {
                            data[i] = 0xE1;
                        }
                        if ((!isEnglishNextChar && isEnglishPrevChar))
                        {
                            data[i] = 0xE2;
                        }
                        if ((isEnglishNextChar && !isEnglishPrevChar))
                        {
                            data[i] = 0xE4;
                        }
                        if (!(isEnglishNextChar || isEnglishPrevChar))
                        {
                            data[i] = 0xE3;
                        }
                        break;

                    case 'غ':
                        // This is the same test as for 'ع', written the other way round. The i + 1
                        // != Length check runs first, so character[i + 1] is never read past the
                        // end.
                        if (((i + 1 != character.Length) && !isMonfaselCharacter(character[i + 1]))
                        && !isEnglish(character[i + 1]))
                        {
                            isEnglishNextChar = false;
                        }
                        if ((i - 1 >= 0) && !isSpace_Or_English(character[i - 1]))
                        {
                            isEnglishPrevChar = false;
                        }
                        // Each match breaks out at once. This gives the same result as the
                        // non-breaking sequence used for 'ع', because only one combination can
                        // hold.
                        if ((isEnglishNextChar && isEnglishPrevChar))
                        {
                            data[i] = 0xE5;
                            break;
                        }
                        if ((!isEnglishNextChar && isEnglishPrevChar))
                        {
                            data[i] = 0xE6;
                            break;
                        }
                        if ((isEnglishNextChar && !isEnglishPrevChar))
                        {
                            data[i] = 0xE8;
                            break;
                        }
                        if (!(isEnglishNextChar || isEnglishPrevChar))
                        {
                            data[i] = 0xE7;
                        }
                        break;

                    case 'ف':
                        data[i] = 0xE9;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0xE9) : ((byte)0xEA));
                        }
                        break;

                    case 'ق':
                        data[i] = 0xEB;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0xEB) : ((byte)0xEC));
                        }
                        break;

                    case 'ك':
                    case 'ک':
                        data[i] = 0xED;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0xED) : ((byte)0xEE));
                        }
                        break;

                    case 'گ':
                        data[i] = 0xEF;
                        if (i - 1 >= 0)
                        {
                            data[i] = ((isSpace_Or_English(character[i - 1])) ? ((byte)0xEF) : ((byte)0xF0));
                        }
                        break;

                    case 'ل':
                        data[i] = 0xF1;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0xF1) : ((byte)0xF3));
                        }
                        break;

                    case 'م':
                        data[i] = 0xF4;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0xF4) : ((byte)0xF5));
                        }
                        break;

                    case 'ن':
                        data[i] = 0xF6;
                        if (i - 1 >= 0)
                        {
                            data[i] = (isSpace_Or_English(character[i - 1]) ? ((byte)0xF6) : ((byte)0xF7));
                        }
                        break;

                    case 'و':
                        data[i] = 0xF8;
                        break;

                    case 'ه':
                        if (((i + 1 != character.Length) && !isMonfaselCharacter(character[i + 1]))
                         && !isEnglish(character[i + 1]))
                        {
                            isEnglishNextChar = false;
                        }
                        if ((i - 1 >= 0) && !isSpace_Or_English(character[i - 1]))
                        {
                            isEnglishPrevChar = false;
                        }
                        // The first two combinations both give 0xF9, so a true isEnglishPrevChar
                        // always yields 0xF9. Otherwise isEnglishNextChar picks 0xFB when true and
                        // 0xFA when false.
                        if ((isEnglishNextChar && isEnglishPrevChar))
                        {
                            data[i] = 0xF9;
                        }
                        if ((!isEnglishNextChar && isEnglishPrevChar))
                        {
                            data[i] = 0xF9;
                        }
                        if ((isEnglishNextChar && !isEnglishPrevChar))
                        {
                            data[i] = 0xFB;
                        }
                        if (!(isEnglishNextChar || isEnglishPrevChar))
                        {
                            data[i] = 0xFA;
                        }
                        break;

                    case 'ي':
                    case 'ی':
                        if (((i + 1 != character.Length) && !isMonfaselCharacter(character[i + 1]))
                         && !isEnglish(character[i + 1]))
                        {
                            isEnglishNextChar = false;
                        }
                        if ((i - 1 >= 0) && !isSpace_Or_English(character[i - 1]))
                        {
                            isEnglishPrevChar = false;
                        }
                        // When isEnglishPrevChar is false, both remaining combinations give 0xFE.
                        // When it is true, isEnglishNextChar picks 0xFC when true and 0xFD when
                        // false.
                        if ((isEnglishNextChar && isEnglishPrevChar))
                        {
                            data[i] = 0xFC;
                        }
                        if ((!isEnglishNextChar && isEnglishPrevChar))
                        {
                            data[i] = 0xFD;
                        }
                        if ((isEnglishNextChar && !isEnglishPrevChar))
                        {
                            data[i] = 0xFE;
                        }
                        if (!(isEnglishNextChar || isEnglishPrevChar))
                        {
                            data[i] = 0xFE;
                        }
                        break;

                    // The Persian digits take consecutive bytes 0x80 to 0x89 in digit order, so
                    // '۵' becomes 0x85.
                    case '۰':
                        data[i] = 0x80;
                        break;

                    case '۱':
                        data[i] = 0x81;
                        break;

                    case '۲':
                        data[i] = 0x82;
                        break;

                    case '۳':
                        data[i] = 0x83;
                        break;

                    case '۴':
                        data[i] = 0x84;
                        break;

                    case '۵':
                        data[i] = 0x85;
                        break;

                    case '۶':
                        data[i] = 0x86;
                        break;

                    case '۷':
                        data[i] = 0x87;
                        break;

                    case '۸':
                        data[i] = 0x88;
                        break;

                    case '۹':
                        data[i] = 0x89;
                        break;

                    // These signs and forms take one byte each, 0x8A to 0x8F, with no neighbour
                    // checks.
                    case '،':
                        data[i] = 0x8A;
                        break;

                    case 'ـ':
                        data[i] = 0x8B;
                        break;

                    case '؟':
                        data[i] = 0x8C;
                        break;

                    case 'آ':
                        data[i] = 0x8D;
                        break;

                    case 'ئ':
                        data[i] = 0x8E;
                        break;

                    case 'ء':
                        data[i] = 0x8F;
                        break;

                    default:
                        data[i] = (byte)character[i];
                        break;
                }
            }
            // Flipping here undoes the back-to-front order that unicodeToIranforEng built.
            if (reverse)
            {
                // Make it return value to getReverseBytes(data);
                return getReverseBytes(data);
            }
            else
            {
                return data;
            }
        }

        /// <summary>
        /// A space already lies inside isEnglish's ASCII range, so this test only returns earlier
        /// with the same answer.
        /// </summary>
        private bool isSpace_Or_English(char character)
        {
            if (character == ' ') return true;
            return isEnglish(character);
        }

        /// <summary>
        /// Returns true for the seven listed letters. This encoder treats them as not joining onto
        /// the letter after them, so they stop alef, 'ع', 'غ', 'ه' and 'ی' from taking a joined
        /// form.
        /// </summary>
        private Boolean isMonfaselCharacter(char character)
        {
            bool flag = false;
            if (character == 'ا') flag = true;
            else if (character == 'د') flag = true;
            else if (character == 'ذ') flag = true;
            else if (character == 'و') flag = true;
            else if (character == 'ر') flag = true;
            else if (character == 'ز') flag = true;
            else if (character == 'ژ') flag = true;
            else flag = false;
            return flag;
        }

        private Boolean isEnglish(char character)
        {
            bool flag = false;
            // Covers every code from 0x00 to 0x7E, including space, '\n' and control characters.
            // 0x7F is left out.
            if (character >= '\x0000' && character <= '\x007e')
            {
                return true;
            }
            // Outside ASCII, only the listed signs, 'ء', 'آ', 'ـ' and the Persian digits count as
            // English. They therefore join English runs in unicodeToIranforEng and count as
            // non-joining neighbours in getFarsiEncodingBytes.
            switch (character)
            {
                case '؆':
                case '،':
                case '؟':
                case 'ء':
                case 'آ':
                case 'ـ':
                case '۰':
                case '۱':
                case '۲':
                case '۳':
                case '۴':
                case '۵':
                case '۶':
                case '۷':
                case '۸':
                case '۹':
                    flag = true;
                    break;
                default:
                    flag = false;
                    break;
            }
            return flag;
        }

        /// <summary>
        /// Returns false for letters that join onto the next letter and true for everything else,
        /// including space, ASCII and the non-joining letters. unicodeToIran calls it on the
        /// previous character to decide whether that character connects to the current one.
        /// </summary>
        private Boolean isIsolated(char CH)
        {
            switch (CH)
            {
                case 'ئ':
                case 'ب':
                case 'پ':
                case 'ت':
                case 'ث':
                case 'ج':
                case 'ح':
                case 'خ':
                case 'س':
                case 'ش':
                case 'ص':
                case 'ض':
                case 'ط':
                case 'ظ':
                case 'ع':
                case 'غ':
                case 'ف':
                case 'ق':
                case 'ل':
                case 'م':
                case 'ن':
                case 'ه':
                case 'چ':
                case 'ك':
                case 'ک':
                case 'گ':
                case 'ي':
                case 'ی':
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites B in place, then returns a new array of the same length. First it finds the
        /// positions that belong to left-to-right runs (ASCII letters, digits, bytes 0x80 to 0x8A
        /// and qualifying punctuation) and reverses each run of adjacent positions. Then it
        /// reverses the whole buffer, which restores those runs to reading order and reverses
        /// everything else. Finally it rotates the result at a letter or digit that is followed by
        /// '.'.
        /// </summary>
        public byte[] reverseforUnicodeToIran(byte[] B)
        {
            byte[] W = null;
            int c = 0, i = 0, t = 0, d = 0, a = 0;

            // The first pass only counts (c) so W can be sized exactly. Digits, ASCII letters, '%'
            // and bytes 0x80 to 0x8A always count.
            for (i = 0; i < B.Length; i++) // printable character x0-xfa
                if (((B[i] >= 0x30) && (B[i] <= 0x39)) || (((B[i] >= 0x41) && (B[i] <= 0x5a)) || ((B[i] >= 0x61) && (B[i] <= 0x7a)) || (B[i] == ',') || (B[i] == '-') || (B[i] == '.') || (B[i] == ':') || (B[i] == '%') || (B[i] == '/') || (B[i] == '(') || (B[i] == ')') || (B[i] == '@') || (((B[i] & 0xff) >= 0x80) && ((B[i] & 0xff) <= 0x8a))))
                    if ((B[i] == ',') || (B[i] == '-') || (B[i] == '.') || (B[i] == ':') || (B[i] == '/') || (B[i] == '(') || (B[i] == ')') || (B[i] == '@'))
                    {
                        // The punctuation marks count only when they are neither the first nor the
                        // last byte, and a neighbour on either side is a digit, an ASCII letter or
                        // a byte 0x80 to 0x8A, or the next byte is '+'.
                        if ((i != 0) && (i != B.Length - 1) && (((B[i - 1] >= 0x30) && (B[i - 1] <= 0x39)) || ((B[i + 1] >= 0x30) && (B[i + 1] <= 0x39)) || ((B[i - 1] >= 0x41) && (B[i - 1] <= 0x5a)) || ((B[i + 1] >= 0x41) && (B[i + 1] <= 0x5a)) || ((B[i - 1] >= 0x61) && (B[i - 1] <= 0x7a)) || ((B[i + 1] >= 0x61) && (B[i + 1] <= 0x7a)) || (((B[i + 1] & 0xff) >= 0x80) && ((B[i + 1] & 0xff) <= 0x8a)) || (((B[i - 1] & 0xff) >= 0x80) && ((B[i - 1] & 0xff) <= 0x8a)) || (B[i + 1] == '+')))
                        {
                            /** if printable character is , - . : / @ ( )
                              * and if character is NOT 1st and NOT last character in array
                              * and if the previous or next element is an english character, a number or a farsi digit
                              * c increases. c means character count.
                              */
                            c++;
                        }
                    }
                    else
                    {
                        c++;
                    }
                else if (B[i] == ' ')
                {
                    // A space counts only after '.' or a byte 0x80 to 0x8A, so it stays inside a
                    // number or a sentence-end run. The && binds tighter than ||, so the range
                    // test is one alternative.
                    if ((i != 0) && ((B[i - 1] == '.') || ((B[i - 1] & 0xff) >= 0x80) && ((B[i - 1] & 0xff) <= 0x8a)))
                    {
                        c++;
                    }
                }
                else if ((B[i] == '+') && (i != 0) && (i != B.Length - 1) && (B[i + 1] >= 0x30) && (B[i + 1] <= 0x39))
                {
                    // '+' counts only inside the buffer and directly before a digit, so it stays
                    // attached to the number.
                    c++;
                }

            // With no marked positions, nothing is reversed here and only the full reversal and
            // rotation below apply.
            if (c != 0)
            {
                // The second pass repeats the first pass's tests exactly, so it writes exactly c
                // indices into W. Each index is stored as a byte and read back with & 0xff.
                W = new byte[c];
                d = 0;
                for (i = 0; i < B.Length; i++) // printable character x0-xfa
                    if (((B[i] >= 0x30) && (B[i] <= 0x39)) || (((B[i] >= 0x41) && (B[i] <= 0x5a)) || ((B[i] >= 0x61) && (B[i] <= 0x7a)) || (B[i] == ',') || (B[i] == '-') || (B[i] == '.') || (B[i] == ':') || (B[i] == '%') || (B[i] == '/') || (B[i] == '(') || (B[i] == ')') || (B[i] == '@') || (((B[i] & 0xff) >= 0x80) && ((B[i] & 0xff) <= 0x8a))))
                        if ((B[i] == ',') || (B[i] == '-') || (B[i] == '.') || (B[i] == ':') || (B[i] == '/') || (B[i] == '(') || (B[i] == ')') || (B[i] == '@'))
                        {
                            if ((i != 0) && (i != B.Length - 1) && (((B[i - 1] >= 0x30) && (B[i - 1] <= 0x39)) || ((B[i + 1] >= 0x30) && (B[i + 1] <= 0x39)) || ((B[i - 1] >= 0x41) && (B[i - 1] <= 0x5a)) || ((B[i + 1] >= 0x41) && (B[i + 1] <= 0x5a)) || ((B[i - 1] >= 0x61) && (B[i - 1] <= 0x7a)) || ((B[i + 1] >= 0x61) && (B[i + 1] <= 0x7a)) || (((B[i + 1] & 0xff) >= 0x80) && ((B[i + 1] & 0xff) <= 0x8a)) || (((B[i - 1] & 0xff) >= 0x80) && ((B[i - 1] & 0xff) <= 0x8a)) || (B[i + 1] == '+')))
                            {
                                W[d] = (byte)i;
                                d++;
                            }
                        }
                        else
                        {
                            W[d] = (byte)i;
                            d++;
                        }
                    else if (B[i] == ' ')
                    {
                        if ((i != 0) && ((B[i - 1] == '.') || ((B[i - 1] & 0xff) >= 0x80) && ((B[i - 1] & 0xff) <= 0x8a)))
                        {
                            W[d] = (byte)i;
                            d++;
                        }
                    }
                    else if ((B[i] == '+') && (i != 0) && (i != B.Length - 1) && (B[i + 1] >= 0x30) && (B[i + 1] <= 0x39))
                    {
                        W[d] = (byte)i;
                        d++;
                    }

                // t is the start index of the run being gathered.
                t = W[0];
                int s = 0;
                byte[] n1 = null;
                byte[] n2 = null;
                int R = 0;

                // R advances together with i, so the two are always equal. A run ends at W[i] when
                // it is the last marked index or the next marked index is not adjacent; B[t..s] is
                // then reversed through n2 and n1. For B = [0x93, '1', '2', 0xA4, 'a', 'b', 'c'],
                // W is [1, 2, 4, 5, 6]. The runs 1..2 and 4..6 are reversed, giving [0x93, '2',
                // '1', 0xA4, 'c', 'b', 'a'].
                for (i = 0; i < c; i++)

                    if (R == W.Length - 1)
                    {
                        // This is the last marked index, so it closes the final run.
                        s = W[i] & 0xff;
                        n2 = new byte[(s - t + 1)];
                        n1 = new byte[(s - t + 1)];
                        int cnt = 0;
                        for (int k = t; k < s + 1; k++)
                        {
                            n2[cnt] = B[k];
                            cnt++;
                        }

                        for (int k = 0; k < s - t + 1; k++)
                            n1[k] = n2[s - t - k];

                        cnt = 0;
                        for (int k = t; k < s + 1; k++)
                        {
                            B[k] = n1[cnt];
                            cnt++;
                        }
                    }
                    else
                        if ((W[R + 1] & 0xff) - (W[R] & 0xff) > 1)
                        {
                            // The gap after W[i] ends this run at W[i].
                            s = W[i] & 0xff;

                            n2 = new byte[(s - t + 1)];
                            n1 = new byte[(s - t + 1)];
                            int cnt = 0;
                            for (int k = t; k < s + 1; k++)
                            {
                                n2[cnt] = B[k];
                                cnt++;
                            }
                            for (int k = 0; k < s - t + 1; k++)
                                n1[k] = n2[s - t - k];
                            cnt = 0;
                            for (int k = t; k < s + 1; k++)
                            {
                                B[k] = n1[cnt];
                                cnt++;
                            }
                            // The next run begins at the next marked index.
                            t = W[i + 1] & 0xff;

                            R++;
                        }
                        else
                        {
                            R++;
                        }
            }

            byte[] sline = new byte[B.Length]; byte[] dbuffer = new byte[B.Length];

            // Reversing the whole buffer puts the pre-reversed runs back into reading order. The
            // example becomes ['a', 'b', 'c', 0xA4, '1', '2', 0x93].
            for (i = 0; i < B.Length; i++)
                dbuffer[i] = B[B.Length - 1 - i];

            // Finds the first ASCII letter or digit whose next byte is '.'. If there is none, a
            // stays 0 and the rotation below leaves dbuffer unchanged.
            for (i = 0; i < (B.Length - 1); i++)
                if (dbuffer[i + 1] == '.')
                    if (((dbuffer[i] >= '0') && (dbuffer[i] <= '9')) || (((dbuffer[i] >= 'A') && (dbuffer[i] <= 'Z')) || ((dbuffer[i] >= 'a') && (dbuffer[i] <= 'z'))))
                    {
                        a = i;
                        break;
                    }

            // Rotates left by a: bytes from a to the end come first, then the bytes before a. For
            // example, "Q9.5" gives a = 1 and becomes "9.5Q".
            d = 0;
            for (i = a; i < B.Length; i++)
            {
                sline[d] = dbuffer[i];
                d++;
            }
            for (i = 0; i < a; i++) { sline[d] = dbuffer[i]; d++; }
            return (sline);
        }

        //Converting Unicode String Data To Iran Binary Data
        private byte[] unicodeToIran(string charData)
        {
            // binary has one byte per character, and reverseforUnicodeToIran keeps that length.
            // Any character at 0x80 or above with no case here stays 0.
            char[] character = charData.ToCharArray();
            byte[] binary = new byte[charData.Length];
            for (int i = 0; i < charData.Length; i++)
            {
                // Codes below 0x80, including space and '\n', pass through unchanged.
                if ((character[i] < '\x80'))
                    binary[i] = (byte)character[i];
                else
                {
                    ushort charCode = character[i];
                    switch (charCode)
                    {
                        // These code points map to the same bytes as the matching character
                        // literals in getFarsiEncodingBytes. Only the rule for choosing between
                        // forms differs.
                        case 0x6F0: binary[i] = 0x80; break;
                        case 0x6F1: binary[i] = 0x81; break;
                        case 0x6F2: binary[i] = 0x82; break;
                        case 0x6F3: binary[i] = 0x83; break;
                        case 0x6F4: binary[i] = 0x84; break;
                        case 0x6F5: binary[i] = 0x85; break;
                        case 0x6F6: binary[i] = 0x86; break;
                        case 0x6F7: binary[i] = 0x87; break;
                        case 0x6F8: binary[i] = 0x88; break;
                        case 0x6F9: binary[i] = 0x89; break;
                        case 0x60C: binary[i] = 0x8a; break;
                        case 0x640: binary[i] = 0x8b; break;
                        case 0x61F: binary[i] = 0x8c; break;
                        case 0x622: binary[i] = 0x8d; break;
                        case 0x626: binary[i] = 0x8e; break;
                        case 0x621: binary[i] = 0x8f; break;
                        // Alef looks at the previous character. At the start, or after a character
                        // isIsolated accepts, it takes 0x90; after a joining letter it takes 0x91.
                        case 0x627:
                            if (i == 0)
                            {
                                binary[i] = 0x90;
                            }
                            else
                            {
                                if (isIsolated(character[i - 1]))
                                {
                                    binary[i] = 0x90;
                                }
                                else
                                    binary[i] = 0x91;
                            }
                            break;
                        case 0x628:
                            // Two-form letters look at the next character. The end of the string,
                            // a space or '\n' gives the first byte; anything else, including an
                            // ASCII letter or digit, gives the second. This differs from
                            // getFarsiEncodingBytes, where an English neighbour also gives the
                            // first byte.
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0x92;
                            else
                                binary[i] = 0x93;
                            break;
                        case 0x67e:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0x94;
                            else
                                binary[i] = 0x95;
                            break;
                        case 0x62a:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0x96;
                            else
                                binary[i] = 0x97;
                            break;
                        case 0x62b:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0x98;
                            else
                                binary[i] = 0x99;
                            break;
                        case 0x62c:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0x9a;
                            else
                                binary[i] = 0x9b;
                            break;
                        case 0x686:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0x9c;
                            else
                                binary[i] = 0x9d;
                            break;
                        case 0x62d:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0x9e;
                            else
                                binary[i] = 0x9f;
                            break;
                        case 0x62e:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xa0;
                            else
                                binary[i] = 0xa1;
                            break;

                        // Letters that do not join forward have one byte each.
                        case 0x62f:
                            binary[i] = 0xa2; break;

                        case 0x630:
                            binary[i] = 0xa3; break;

                        case 0x631:
                            binary[i] = 0xa4; break;

                        case 0x632:
                            binary[i] = 0xa5; break;

                        case 0x698:
                            binary[i] = 0xa6; break;

                        case 0x633:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xa7;
                            else
                                binary[i] = 0xa8;
                            break;
                        case 0x634:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xa9;
                            else
                                binary[i] = 0xaa;
                            break;
                        case 0x635:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xab;
                            else
                                binary[i] = 0xac;
                            break;
                        case 0x636:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xad;
                            else
                                binary[i] = 0xae;
                            break;

                        case 0x637:
                            binary[i] = 0xaf; break;

                        case 0x638:
                            binary[i] = 0xe0; break;

                        case 0x639:
                            // 'ع' chooses among four bytes by both neighbours. "ع" alone gives
                            // 0xE1 and "بع" gives 0xE2. "عل" gives 0xE4, since it is at the start
                            // and followed by a letter, while "بعل" gives 0xE3. A following space
                            // or '\n' is handled like the end of the string.
                            if ((i + 1 == charData.Length) && ((i == 0) || isIsolated(character[i - 1])))
                            {
                                binary[i] = 0xe1;
                            }
                            else if ((i + 1 == charData.Length) && ((i != 0) && (!isIsolated(character[i - 1]))))
                            {
                                binary[i] = 0xe2;
                            }
                            else if ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n')))
                            {
                                if ((i == 0) || (isIsolated(character[i - 1])))
                                    binary[i] = 0xe1;
                                else
                                    binary[i] = 0xe2;
                            }
                            else if ((i == 0) || (isIsolated(character[i - 1])))
                            {
                                binary[i] = 0xe4;
                            }
                            else
                                binary[i] = 0xe3;
                            break;
                        case 0x63a:
                            if ((i + 1 == charData.Length) && ((i == 0) || isIsolated(character[i - 1])))
                            {
                                binary[i] = 0xe5;
                            }
                            else if ((i + 1 == charData.Length) && ((i != 0) && (!isIsolated(character[i - 1]))))
                            {
                                binary[i] = 0xe6;
                            }
                            else if ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n')))
                            {
                                if ((i == 0) || (isIsolated(character[i - 1])))
                                    binary[i] = 0xe5;
                                else
                                    binary[i] = 0xe6;
                            }
                            else if ((i == 0) || (isIsolated(character[i - 1])))
                            {
                                binary[i] = 0xe8;
                            }
                            else
                                binary[i] = 0xe7;
                            break;
                        case 0x641:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xe9;
                            else
                                binary[i] = 0xea;
                            break;
                        case 0x642:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xeb;
                            else
                                binary[i] = 0xec;
                            break;
                        case 0x643:
                        case 0x6a9:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xed;
                            else
                                binary[i] = 0xee;
                            break;
                        case 0x6af:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xef;
                            else
                                binary[i] = 0xf0;
                            break;
                        case 0x644:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xf1;
                            else
                                binary[i] = 0xf3;
                            break;
                        case 0x645:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xf4;
                            else
                                binary[i] = 0xf5;
                            break;
                        case 0x646:
                            if ((i + 1 == charData.Length) || ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n'))))
                                binary[i] = 0xf6;
                            else
                                binary[i] = 0xf7;
                            break;
                        case 0x648:
                            binary[i] = 0xf8; break;
                        case 0x647:
                            // 'ه' gives 0xF9 at the end or before a space or '\n', whatever
                            // precedes it. Otherwise it gives 0xFB after a start or a non-joining
                            // character and 0xFA after a joining one.
                            if (i + 1 == charData.Length)
                            {
                                binary[i] = 0xf9;
                            }
                            else if ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n')))
                            {
                                if ((i == 0) || (isIsolated(character[i - 1])))
                                    binary[i] = 0xf9;
                                else
                                    binary[i] = 0xf9;
                            }
                            else if ((i == 0) || (isIsolated(character[i - 1])))
                            {
                                binary[i] = 0xfb;
                            }
                            else
                                binary[i] = 0xfa;
                            break;
                        case 0x64a:
                        case 0x6cc:


                            // Before an end, a space or '\n', the previous character picks between
                            // 0xFC and 0xFD. When another character follows, both branches give
                            // 0xFE.
                            if ((i + 1 == charData.Length) && ((i == 0) || isIsolated(character[i - 1])))
                            {
                                binary[i] = 0xfc;
                            }
                            else if ((i + 1 == charData.Length) && ((i != 0) && (!isIsolated(character[i - 1]))))
                            {
                                binary[i] = 0xfd;
                            }
                            else if ((i + 1 != charData.Length) && ((character[i + 1] == ' ') || (character[i + 1] == '\n')))
                            {
                                if ((i == 0) || (isIsolated(character[i - 1])))
                                    binary[i] = 0xfc;
                                else
                                    binary[i] = 0xfd;
                            }
                            else if ((i == 0) || (isIsolated(character[i - 1])))
                            {
                                binary[i] = 0xfe;
                            }
                            else
                                binary[i] = 0xfe;
                            break;

                        // Unlisted code points leave binary[i] at 0.
                        default:
                            break;
                    }
                }
            }

            // The shaped bytes are still in reading order, so the reordering pass runs on them
            // before return.
            return (reverseforUnicodeToIran(binary));
        }

        /// <summary>
        /// Encodes for FARSI_II. It reverses the line order, then walks each line from its last
        /// character to its first, collecting characters into unconvertedWords. Each time the text
        /// switches between English and non-English, the collected run is passed to
        /// getFarsiEncodingBytes. English runs are flipped back to reading order and other runs
        /// stay back to front. For "سلام ABC", the output is the bytes of "ABC", then the space,
        /// then the Persian letters from 'م' down to 'س'.
        /// </summary>
        private byte[] unicodeToIranforEng(string charData)
        {
            // word_Splits and splitLines come from the same split, so reversedLines has one slot
            // per line.
            string[] word_Splits = charData.Split(new Char[] { '\n' });
            int lineCount = word_Splits.Length - 1;
            string[] splitLines = charData.Split('\n');
            string[] reversedLines = new string[lineCount + 1];
            if (splitLines.Length == 0)
            {
                for (int i = 0; i < reversedLines.Length; i++)
                {
                    reversedLines[i] = "\n";
                }
            }
            else
            {
                for (int j = 0; j < splitLines.Length; j++)
                {
                    // Line order is reversed, so "AB\nCD" is processed as "CD" and then "AB".
                    reversedLines[splitLines.Length - 1 - j] = splitLines[j];
                }
                for (int i = 0; i < reversedLines.Length; i++)
                {
                    // An empty line, including the one after a trailing '\n', becomes "\n".
                    // isEnglish('\n') is true, so it is emitted as the byte 0x0A.
                    if (reversedLines[i].Length == 0)
                    {
                        reversedLines[i] = "\n";
                    }
                }
            }

            // BinaryWriter.Write(byte[]) appends raw bytes, so the stream holds the concatenation
            // of every flushed run.
            MemoryStream binStream = new MemoryStream();
            BinaryWriter w = new BinaryWriter(binStream);

            // No separator is written between lines. Only a line that was empty contributes the
            // 0x0A from its "\n" placeholder.
            for (int i = 0; i < reversedLines.Length; i++)
            {
                string oneLine = reversedLines[i];
                string unconvertedWords = "";
                // isEnglishChar describes the current run. A space does not change it, so the
                // space stays in the run it was read into.
                bool isEnglishChar = false;
                bool prevEnglishChar = false;
                char[] wordArray = oneLine.ToCharArray();
                byte[] charbin = null;
                //--------------------------------------------------------------------------------------
                for (int j = wordArray.Length - 1; j >= 0; j--)
                {

                    // Logs each character's UTF-16 code in hex before it is handled.
                    MPosDebug.WriteLine("UnicodeToIranforEng : Chr_Send[" + j + "] = " + String.Format("0x{0:X}", (UInt32)wordArray[j]));
                    if (wordArray[j] != ' ')
                    {
                        // A run is flushed only when the class changes between this character and
                        // the previous one. On the first character, prevEnglishChar is false, so a
                        // line that ends in English flushes an empty string, which writes nothing.
                        if (isEnglish(wordArray[j]))
                        {
                            isEnglishChar = true;
                            if (!prevEnglishChar)
                            {
                                // The finished non-English run is written without flipping, so it
                                // stays back to front.
                                charbin = getFarsiEncodingBytes(unconvertedWords, false);
                            }
                        }
                        else
                        {
                            isEnglishChar = false;
                            if (prevEnglishChar)
                            {
                                // The finished English run is flipped, so it reads left to right
                                // again.
                                charbin = getFarsiEncodingBytes(unconvertedWords, true);
                            }
                        }
                        if (charbin != null)
                        {
                            w.Write(charbin);
                            unconvertedWords = "";
                        }
                    }
                    else //Space may be applied to English or Hangule.
                    {
                        // At a space, the code looks further toward the line start. If the nearest
                        // non-space character is of the other class, the current run is flushed
                        // before the space is appended, so the space goes with the following run.
                        // Later mismatches flush an empty string and write nothing, so only the
                        // first non-space character decides.
                        for (int k = j - 1; k >= 0; k--)
                        {
                            if (wordArray[k] != ' ')
                            {
                                if (isEnglish(wordArray[k]) == isEnglishChar)
                                {
                                    break;
                                }
                                else
                                {
                                    charbin = getFarsiEncodingBytes(unconvertedWords, isEnglishChar);
                                    if (charbin != null)
                                    {
                                        w.Write(charbin);
                                        unconvertedWords = "";
                                    }
                                }
                            }
                        }

                    }

                    //--------------------------------------------------------------------------------------

                    unconvertedWords = unconvertedWords + wordArray[j];
                    // A space carries the class of the run it joined, so the next transition test
                    // compares against that run.
                    prevEnglishChar = isEnglishChar;

                    // At the line's first character, the remaining run is flushed, flipped only if
                    // it is English.
                    if (j == 0)
                    {
                        if (isEnglishChar == true)
                        {
                            charbin = getFarsiEncodingBytes(unconvertedWords, true);

                        }
                        else
                        {
                            charbin = getFarsiEncodingBytes(unconvertedWords, false);
                        }
                        if (charbin != null)
                        {
                            w.Write(charbin);
                        }
                    }
                    // charbin is cleared after every character so a written run is never written
                    // again.
                    charbin = null;

                }//end of for
            }//end of for
            // The bytes are copied out before disposal. Disposing the BinaryWriter also closes the
            // MemoryStream under it.
            byte[] binFinal = binStream.ToArray();
            w.Dispose();
            return binFinal;
        }

    }
}
