/*
 * Static byte-array utilities: hex text for display, joining arrays (addMPosHeaderData prepends
 * its header with concat), slicing, and finding every non-overlapping occurrence of a byte
 * pattern.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Plugin.BravoRia.Abstractions
{
    public class MPosByteArrayHelper
    {
        public static string hexaString(byte[] array)
        {
            string retStr;
            retStr = string.Join(" ", array.Select(d => d.ToString("X2")));
            retStr = retStr + " (" + array.Length + ")";
            // Every "42 58 4C" run, the header letters, is shown as text, so "42 58 4C 00 00 01 44
            // (7)" becomes "B X L 00 00 01 44 (7)".
            if (retStr.IndexOf("42 58 4C") >= 0)
            {
                retStr = retStr.Replace("42 58 4C", "B X L");
            }
            return retStr;
        }

        public static byte[] concat(params byte[][] arrays)
        {
            using (MemoryStream ms = new MemoryStream(arrays.Sum(a => a.Length)))
            {
                foreach (byte[] array in arrays)
                {
                    ms.Write(array, 0, array.Length);
                }
                return ms.ToArray();
            }
        }

        public static byte[] getSubDataArray(byte[] dataArray, int startIndex, int count)
        {
            // Skip and Take clamp, so a start past the end or an oversized count yields a shorter
            // or empty array, not an exception.
            return dataArray.Skip(startIndex).Take(count).ToArray();
        }

        public static List<int> searchBytePattern(byte[] pattern, byte[] bytes)
        {
            List<int> positions = new List<int>();
            int patternLength = pattern.Length;
            int totalLength = bytes.Length;
            byte firstMatchByte = pattern[0];
            for (int i = 0; i < totalLength; i++)
            {
                if (firstMatchByte == bytes[i] && totalLength - i >= patternLength)
                {
                    byte[] match = new byte[patternLength];
                    Array.Copy(bytes, i, match, 0, patternLength);
                    if (match.SequenceEqual(pattern))
                    {
                        positions.Add(i);
                        // Skipping past a match keeps the results non-overlapping: pattern {1,1}
                        // in {1,1,1} gives only [0]. An empty pattern throws at pattern[0].
                        i += patternLength - 1;
                    }
                }
            }
            return positions;
        }
    }
}
