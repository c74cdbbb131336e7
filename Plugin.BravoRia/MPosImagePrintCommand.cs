using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Image helpers shared by the printers and the customer display: a WriteableBitmap to an image file,
    /// an image file to BGRA pixels at a print width, and BGRA pixels to a printer's image command.
    /// </summary>
    internal static class MPosImagePrintCommand
    {
        private static readonly object _TempFilesLock = new object();
        private static readonly List<string> _TempFiles = new List<string>();

        /// <summary>
        /// Writes the bitmap's pixels to a temporary image file in the encoder's format (this plug-in writes BMP;
        /// for another encoder it returns null, and the callers try the next one).
        /// </summary>
        public static async Task<StorageFile> writeableBitmapToStorageFile(WriteableBitmap wb, Guid encoderId)
        {
            MPosDebug.WriteLine("MPosImagePrintCommand writeableBitmapToStorageFile : START");

            if (wb == null || encoderId != BitmapEncoder.BmpEncoderId || wb.PixelWidth <= 0 || wb.PixelHeight <= 0)
            {
                MPosDebug.WriteLine("MPosImagePrintCommand writeableBitmapToStorageFile : END");
                return null;
            }

            byte[] pixels = new byte[wb.PixelWidth * wb.PixelHeight * 4];
            using (Stream pixelStream = wb.PixelBuffer.AsStream())
            {
                int read = 0;
                int n;
                // A stream read may return fewer bytes than asked for, so this loops until the
                // buffer is full or the stream ends.
                while (read < pixels.Length && (n = pixelStream.Read(pixels, read, pixels.Length - read)) > 0)
                {
                    read += n;
                }
            }

            // A new GUID in the name keeps concurrent calls from writing over each other's files.
            string path = Path.Combine(Path.GetTempPath(), "mpos_image_" + Guid.NewGuid().ToString("N") + ".bmp");
            File.WriteAllBytes(path, getBmpFileData(pixels, wb.PixelWidth, wb.PixelHeight));
            // The list is shared by all callers. deleteTempImageFile takes it under the same lock.
            lock (_TempFilesLock)
            {
                _TempFiles.Add(path);
            }

            MPosDebug.WriteLine("MPosImagePrintCommand writeableBitmapToStorageFile : END");
            return await StorageFile.GetFileFromPathAsync(path);
        }

        /// <summary>
        /// Decodes the image file with the given decoder and returns its pixels (BGRA, straight alpha) scaled to
        /// width with the height in proportion (width &lt;= 0, e.g. MPOS_IMAGE_WIDTH_ASIS: as is);
        /// outWH receives the width and height. Null when the file cannot be decoded so.
        /// </summary>
        public static async Task<byte[]> getResizedPixelData(StorageFile file, Guid decoderId, int width, uint[] outWH)
        {
            MPosDebug.WriteLine("MPosImagePrintCommand getResizedPixelData : START");
            try
            {
                using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read))
                {
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(decoderId, stream);

                    uint outputWidth = decoder.PixelWidth;
                    uint outputHeight = decoder.PixelHeight;
                    if (width > 0)
                    {
                        outputWidth = (uint)width;
                        // Integer division truncates, and the height is never below 1. For
                        // example, 640x480 at width 384 gives 384x288.
                        outputHeight = Math.Max(1, (decoder.PixelHeight * outputWidth) / decoder.PixelWidth);
                    }

                    BitmapTransform transform = new BitmapTransform { ScaledWidth = outputWidth, ScaledHeight = outputHeight };
                    PixelDataProvider pixelData = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, transform,
                        ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);

                    // outWH needs at least two elements. It is filled only after decoding
                    // succeeds. A short outWH, like a decode failure, is caught and gives null.
                    outWH[0] = outputWidth;
                    outWH[1] = outputHeight;

                    MPosDebug.WriteLine("MPosImagePrintCommand getResizedPixelData : END");
                    return pixelData.DetachPixelData();
                }
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("MPosImagePrintCommand getResizedPixelData : ex = " + e.Message);
            }

            MPosDebug.WriteLine("MPosImagePrintCommand getResizedPixelData : END");
            return null;
        }

        /// <summary>
        /// Deletes the temporary image files that writeableBitmapToStorageFile made.
        /// </summary>
        public static Task deleteTempImageFile()
        {
            string[] paths;
            lock (_TempFilesLock)
            {
                // The list is copied and cleared under the lock, so files are deleted outside it.
                // A file that fails to delete is dropped from the list and never tried again.
                paths = _TempFiles.ToArray();
                _TempFiles.Clear();
            }

            foreach (string path in paths)
            {
                try
                {
                    File.Delete(path);
                }
                catch (Exception e)
                {
                    MPosDebug.WriteLine("MPosImagePrintCommand deleteTempImageFile : ex = " + e.Message);
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// ESC/POS raster image: ESC a (alignment), GS v 0 m=0 xL xH yL yH with one bit a dot (1 = black), ESC a 0.
        /// </summary>
        public static byte[] getGSv0Cmd(byte[] bgra, uint width, uint height, uint brightness, int alignment, bool isDithering, int threshold)
        {
            return getRasterCmd(getRasterData(bgra, width, height, brightness, isDithering, threshold), width, height, alignment,
                (byte)MPosCompressType.MPOS_IMAGE_COMPRESS_NONE, null);
        }

        /// <summary>
        /// The raster image of getGSv0Cmd with its dot rows run-length encoded (PackBits, row by row):
        /// GS v 0 with m=1 (MPOS_IMAGE_COMPRESS_RLE), xL xH yL yH of the image, the length of the encoded data
        /// (4 bytes, little endian), the encoded data.
        /// </summary>
        public static byte[] getRleCmd(byte[] bgra, uint width, uint height, uint brightness, int alignment, bool isDithering, int threshold)
        {
            int bytesPerRow = (int)((width + 7) / 8);
            byte[] raster = getRasterData(bgra, width, height, brightness, isDithering, threshold);
            return getRasterCmd(raster, width, height, alignment, (byte)MPosCompressType.MPOS_IMAGE_COMPRESS_RLE, getPackBitsData(raster, bytesPerRow));
        }

        /// <summary>
        /// The raster image of getGSv0Cmd compressed as an LZMA stream (.lzma header: properties, dictionary size,
        /// unpacked size): GS v 0 with m=2 (MPOS_IMAGE_COMPRESS_LZMA), xL xH yL yH of the image, the length of the
        /// compressed data (4 bytes, little endian), the compressed data.
        /// </summary>
        public static byte[] getLZMACmd(byte[] bgra, uint width, uint height, uint brightness, int alignment, bool isDithering, int threshold)
        {
            byte[] raster = getRasterData(bgra, width, height, brightness, isDithering, threshold);
            return getRasterCmd(raster, width, height, alignment, (byte)MPosCompressType.MPOS_IMAGE_COMPRESS_LZMA, getLzmaData(raster));
        }

        /// <summary>
        /// Customer display image store: ESC I 02 n xL xH yL yH with the raster of getGSv0Cmd (x in bytes a row,
        /// y in dots), beside the display's ESC I 01 n (clear image n) and ESC I 03 x y n (show image n).
        /// The place on the screen is given when the image is shown, so alignment adds nothing here.
        /// </summary>
        public static byte[] getEscICmd(byte[] pixels, uint w, uint h, int imageNo, uint brightness = 50, int alignment = 0, bool dithering = false, int threshold = 128)
        {
            int bytesPerRow = (int)((w + 7) / 8);
            List<byte> cmd = new List<byte> { 0x1B, (byte)'I', 0x02, (byte)imageNo,
                (byte)(bytesPerRow % 256), (byte)(bytesPerRow / 256), (byte)(h % 256), (byte)(h / 256) };
            cmd.AddRange(getRasterData(pixels, w, h, brightness, dithering, threshold));
            return cmd.ToArray();
        }

        /// <summary>
        /// Label printer image at x, y (dots), uncompressed: "LD" x "," y "," bytes a row "," height "," 0 ","
        /// length of the data "," then the raster of getGSv0Cmd (one bit a dot, 1 = black). The caller ends it with CR LF.
        /// </summary>
        public static byte[] getLabelLDCmd(byte[] px, uint x, uint y, uint w, uint h, uint brightness, bool dither, int threshold)
        {
            return getLabelImageCmd(getRasterData(px, w, h, brightness, dither, threshold), x, y, w, h, MPosLabelCompressType.MPOS_LABEL_IMAGE_COMPRESS_NONE);
        }

        /// <summary>
        /// The label image of getLabelLDCmd with its dot rows run-length encoded (PackBits, row by row, as getRleCmd),
        /// compression field 1 (MPOS_LABEL_IMAGE_COMPRESS_RLE).
        /// </summary>
        public static byte[] getLabelRleCmd(byte[] px, uint x, uint y, uint w, uint h, uint brightness, bool dither, int threshold)
        {
            byte[] raster = getRasterData(px, w, h, brightness, dither, threshold);
            return getLabelImageCmd(getPackBitsData(raster, (int)((w + 7) / 8)), x, y, w, h, MPosLabelCompressType.MPOS_LABEL_IMAGE_COMPRESS_RLE);
        }

        /// <summary>
        /// The label image of getLabelLDCmd as an LZMA stream (as getLZMACmd), compression field 2 (MPOS_LABEL_IMAGE_COMPRESS_LZMA).
        /// </summary>
        public static byte[] getLabelLZMACmd(byte[] px, uint x, uint y, uint w, uint h, uint brightness, bool dither, int threshold)
        {
            byte[] raster = getRasterData(px, w, h, brightness, dither, threshold);
            return getLabelImageCmd(getLzmaData(raster), x, y, w, h, MPosLabelCompressType.MPOS_LABEL_IMAGE_COMPRESS_LZMA);
        }

        private static byte[] getLabelImageCmd(byte[] data, uint x, uint y, uint w, uint h, MPosLabelCompressType compressType)
        {
            if (data == null || w == 0 || h == 0)
            {
                return null;
            }

            // The numbers are ASCII decimal. The length field is the length of data as passed, so
            // for RLE and LZMA it is the compressed length.
            string header = "LD" + x + "," + y + "," + ((w + 7) / 8) + "," + h + "," + (int)compressType + "," + data.Length + ",";
            List<byte> cmd = new List<byte>(System.Text.Encoding.ASCII.GetBytes(header));
            cmd.AddRange(data);
            return cmd.ToArray();
        }

        /// <summary>
        /// One bit a dot, rows of (width + 7) / 8 bytes, most significant bit first, 1 = black. The grey of a pixel is
        /// its luminance over white (by its alpha), lightened or darkened by brightness (50 leaves it as it is, each
        /// step is 2 levels of 255); a dot is black when its grey is under threshold, with the error diffused to the
        /// neighbours (Floyd-Steinberg) when isDithering.
        /// </summary>
        internal static byte[] getRasterData(byte[] bgra, uint width, uint height, uint brightness, bool isDithering, int threshold)
        {
            int w = (int)width;
            int h = (int)height;
            int bytesPerRow = (w + 7) / 8;
            byte[] raster = new byte[bytesPerRow * h];
            int[] grey = new int[w * h];
            // brightness 50 gives 0. Each step away from 50 moves the grey by 2 levels.
            int adjust = ((int)brightness - 50) * 2;

            // The loop stops at the end of bgra. Pixels past it keep grey 0.
            for (int i = 0; i < w * h && i * 4 + 3 < bgra.Length; i++)
            {
                int b = bgra[i * 4];
                int g = bgra[i * 4 + 1];
                int r = bgra[i * 4 + 2];
                int a = bgra[i * 4 + 3];
                int luminance = (r * 299 + g * 587 + b * 114) / 1000;
                // Grey is luminance over white, weighted by alpha, so a = 0 gives 255 and a
                // transparent pixel prints nothing. Brightness 60 adds 20.
                grey[i] = Math.Max(0, Math.Min(255, (luminance * a + 255 * (255 - a)) / 255 + adjust));
            }

            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int i = y * w + x;
                    // Diffused error can push grey outside 0..255. The clamp applies only to the
                    // black/white test, while the error uses the unclamped value.
                    int value = Math.Max(0, Math.Min(255, grey[i]));
                    bool black = value < threshold;
                    if (black)
                    {
                        // For example, x = 10 sets bit 0x80 >> 2 = 0x20 in byte 1 of the row.
                        // Padding bits past width stay 0, which is white.
                        raster[y * bytesPerRow + x / 8] |= (byte)(0x80 >> (x % 8));
                    }

                    if (isDithering)
                    {
                        int error = grey[i] - (black ? 0 : 255);
                        if (x + 1 < w) grey[i + 1] += error * 7 / 16;
                        if (y + 1 < h)
                        {
                            if (x > 0) grey[i + w - 1] += error * 3 / 16;
                            grey[i + w] += error * 5 / 16;
                            if (x + 1 < w) grey[i + w + 1] += error * 1 / 16;
                        }
                    }
                }
            }

            return raster;
        }

        private static byte[] getRasterCmd(byte[] raster, uint width, uint height, int alignment, byte compressType, byte[] compressed)
        {
            int bytesPerRow = (int)((width + 7) / 8);
            List<byte> cmd = new List<byte>();

            // A negative alignment is sent as 0, which is left.
            cmd.AddRange(new byte[] { 0x1B, 0x61, (byte)(alignment < 0 ? 0 : alignment) });
            cmd.AddRange(new byte[] { 0x1D, 0x76, 0x30, compressType,
                (byte)(bytesPerRow % 256), (byte)(bytesPerRow / 256), (byte)(height % 256), (byte)(height / 256) });
            if (compressed == null)
            {
                cmd.AddRange(raster);
            }
            else
            {
                // BitConverter writes the host byte order, which is little endian on the
                // processors Windows runs on. The length is that of the compressed data, not of
                // the raster.
                cmd.AddRange(BitConverter.GetBytes(compressed.Length));
                cmd.AddRange(compressed);
            }
            // This resets alignment to left, so the text that follows is not centred or
            // right-aligned by the image.
            cmd.AddRange(new byte[] { 0x1B, 0x61, 0x00 });

            return cmd.ToArray();
        }

        // PackBits, row by row: a count byte n then n + 1 bytes as they are (n 0..127), or 257 - n copies of the
        // next byte (n 129..255).
        private static byte[] getPackBitsData(byte[] raster, int bytesPerRow)
        {
            List<byte> output = new List<byte>();

            for (int rowStart = 0; rowStart < raster.Length; rowStart += bytesPerRow)
            {
                int end = rowStart + bytesPerRow;
                int i = rowStart;
                while (i < end)
                {
                    int run = 1;
                    // A run stops at 128 bytes, because 257 - 128 = 129 is the smallest repeat
                    // count. Runs and literals never cross a row end, so every row decodes on its
                    // own.
                    while (i + run < end && run < 128 && raster[i + run] == raster[i])
                    {
                        run++;
                    }

                    // Two equal bytes already take a repeat (2 bytes out), never a literal.
                    if (run >= 2)
                    {
                        output.Add((byte)(257 - run));
                        output.Add(raster[i]);
                        i += run;
                        continue;
                    }

                    int literalStart = i;
                    // A literal stops before a byte that equals its successor, so that pair starts
                    // a run. It also stops at 128 bytes, which is count 127.
                    while (i < end && i - literalStart < 128 && !(i + 1 < end && raster[i + 1] == raster[i]))
                    {
                        i++;
                    }
                    if (i == literalStart)
                    {
                        i++;
                    }
                    // The count is the literal length less one. For example, 3 bytes as they are
                    // give count 2.
                    output.Add((byte)(i - literalStart - 1));
                    for (int j = literalStart; j < i; j++)
                    {
                        output.Add(raster[j]);
                    }
                }
            }

            return output.ToArray();
        }

        // LZMA (lc=3, lp=0, pb=2) with a known unpacked size and every byte coded as a literal.
        private static byte[] getLzmaData(byte[] data)
        {
            const int lc = 3;
            const int pb = 2;
            const uint dictionarySize = 1 << 16;

            MemoryStream output = new MemoryStream();
            // This is the LZMA properties byte, (pb * 5 + lp) * 9 + lc, here (2 * 5 + 0) * 9 + 3 =
            // 93. It must agree with the lc and pb used below.
            output.WriteByte((pb * 5 + 0) * 9 + lc);
            output.Write(BitConverter.GetBytes(dictionarySize), 0, 4);
            // The unpacked size is written as 8 bytes, so the stream needs no end marker.
            output.Write(BitConverter.GetBytes((long)data.Length), 0, 8);

            LzmaRangeEncoder encoder = new LzmaRangeEncoder(output);
            // isMatch is indexed by (state << 2) | posState. With state always 0, only its first
            // four entries are used.
            ushort[] isMatch = new ushort[12 << 2];
            ushort[] literalProbs = new ushort[0x300 << lc];
            for (int i = 0; i < isMatch.Length; i++) isMatch[i] = 1024;
            for (int i = 0; i < literalProbs.Length; i++) literalProbs[i] = 1024;

            byte previous = 0;
            for (int pos = 0; pos < data.Length; pos++)
            {
                // state stays 0: only literals are coded
                encoder.encodeBit(isMatch, pos & ((1 << pb) - 1), 0);

                // Only the top lc bits of the previous byte select the literal table. For example,
                // previous 0xE0 gives 0xE0 >> 5 = 7, so the base is 0x300 * 7.
                int probsBase = 0x300 * (previous >> (8 - lc));
                // symbol starts at 1 and gains one bit a step. Each bit therefore gets its own
                // probability, depending on the bits before it in the byte (indexes 1..255).
                int symbol = 1;
                for (int bitIndex = 7; bitIndex >= 0; bitIndex--)
                {
                    int bit = (data[pos] >> bitIndex) & 1;
                    encoder.encodeBit(literalProbs, probsBase + symbol, bit);
                    symbol = (symbol << 1) | bit;
                }
                previous = data[pos];
            }

            encoder.flush();
            return output.ToArray();
        }

        private sealed class LzmaRangeEncoder
        {
            private readonly Stream _Stream;
            private ulong _Low;
            private uint _Range = 0xFFFFFFFF;
            private byte _Cache;
            /// <summary>
            /// _CacheSize starts at 1, so the first byte written is the initial cache of 0. An LZMA
            /// range decoder reads that byte first.
            /// </summary>
            private long _CacheSize = 1;

            public LzmaRangeEncoder(Stream stream)
            {
                _Stream = stream;
            }

            public void encodeBit(ushort[] probs, int index, int bit)
            {
                // Probabilities are 11-bit, with 2048 meaning certain. The value 1024, used at
                // start, is even odds, and each update moves a probability by 1/32 of its distance
                // to the edge.
                uint bound = (_Range >> 11) * probs[index];
                if (bit == 0)
                {
                    _Range = bound;
                    probs[index] = (ushort)(probs[index] + ((2048 - probs[index]) >> 5));
                }
                else
                {
                    _Low += bound;
                    _Range -= bound;
                    probs[index] = (ushort)(probs[index] - (probs[index] >> 5));
                }

                // Keeps range at 2^24 or more, so the 11-bit product in bound keeps its precision.
                while (_Range < (1u << 24))
                {
                    _Range <<= 8;
                    shiftLow();
                }
            }

            public void flush()
            {
                // Five shifts write the pending cache and all four bytes of low. Fewer would cut
                // off the end of the stream.
                for (int i = 0; i < 5; i++)
                {
                    shiftLow();
                }
            }

            private void shiftLow()
            {
                // The top byte of low is held back in _Cache, and any following 0xFF bytes are
                // only counted in _CacheSize. A later addition can carry into them, so they are
                // written only once the carry is known: either low's top byte is not 0xFF, or a
                // carry has reached bit 32.
                if ((uint)_Low < 0xFF000000u || (_Low >> 32) != 0)
                {
                    byte carry = (byte)(_Low >> 32);
                    byte temp = _Cache;
                    do
                    {
                        _Stream.WriteByte((byte)(temp + carry));
                        temp = 0xFF;
                    } while (--_CacheSize != 0);
                    _Cache = (byte)(_Low >> 24);
                }
                _CacheSize++;
                _Low = (_Low & 0x00FFFFFF) << 8;
            }
        }

        // A 32-bit BMP (BITMAPV4HEADER, BI_BITFIELDS with an alpha mask), bottom-up; the bitmap's premultiplied
        // pixels are written with straight alpha.
        private static byte[] getBmpFileData(byte[] premultipliedBgra, int width, int height)
        {
            const int fileHeaderSize = 14;
            const int infoHeaderSize = 108;
            int imageSize = width * height * 4;
            byte[] file = new byte[fileHeaderSize + infoHeaderSize + imageSize];

            void put16(int offset, int value) { file[offset] = (byte)value; file[offset + 1] = (byte)(value >> 8); }
            void put32(int offset, uint value) { for (int i = 0; i < 4; i++) file[offset + i] = (byte)(value >> (8 * i)); }

            file[0] = (byte)'B';
            file[1] = (byte)'M';
            put32(2, (uint)file.Length);
            // Pixels start right after both headers, at byte 122.
            put32(10, fileHeaderSize + infoHeaderSize);
            put32(14, infoHeaderSize);
            put32(18, (uint)width);
            // A positive height means bottom-up, which is why the rows are written in reverse
            // order below.
            put32(22, (uint)height);
            put16(26, 1);
            put16(28, 32);
            // 3 is BI_BITFIELDS, so the four masks below give the B, G, R, A byte order.
            put32(30, 3);
            put32(34, (uint)imageSize);
            // 2835 pixels a metre is about 72 dpi.
            put32(38, 2835);
            put32(42, 2835);
            put32(54, 0x00FF0000);
            put32(58, 0x0000FF00);
            put32(62, 0x000000FF);
            put32(66, 0xFF000000);
            // This is the colour space type LCS_sRGB.
            put32(70, 0x73524742);

            for (int y = 0; y < height; y++)
            {
                int source = y * width * 4;
                int target = fileHeaderSize + infoHeaderSize + (height - 1 - y) * width * 4;
                for (int x = 0; x < width * 4; x += 4)
                {
                    int alpha = premultipliedBgra[source + x + 3];
                    for (int c = 0; c < 3; c++)
                    {
                        int value = premultipliedBgra[source + x + c];
                        // This undoes the premultiplication. For example, value 64 at alpha 128
                        // gives 127. A fully transparent pixel is written as 0, 0, 0, 0.
                        file[target + x + c] = (byte)(alpha == 0 ? 0 : Math.Min(255, value * 255 / alpha));
                    }
                    file[target + x + 3] = (byte)alpha;
                }
            }

            return file;
        }
    }
}
