using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Text;
using System.Linq;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        #region Draw Extension.

        /// <summary>
        /// Print circle command on device.
        /// If output is IMZ panel, bit the print width of model is different therefore increase the inputting value by 2 pixels.
        /// Only print when data is sent to printer by using "flush" command.
        /// For IMZ panel device, If "sizeSelection" value is 3, increment single unit of "multiplier" value from 3 to 4.
        /// </summary>
        /// <param name="startPosX">X coordinate start point.</param>
        /// <param name="startPosY">Y coordinate start point.</param>
        /// <param name="sizeSelection">1 dot(1:1), 2 dots(2:1), 3 dots(3:1), 4 dots(4:1).</param>
        /// <param name="multiplier">The multiplication of radius. The following table shows the multiplication of radius according to sizeSelection value.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawCircle(int startPosX, int startPosY, int sizeSelection, int multiplier)
        {
            Int32 result = (int)Common.Common.BPL_FAILURE;

            if ((startPosX < 0) || (startPosX > 3839)
                || (startPosY < 0) || (startPosY > 3839)
                || (Array.IndexOf(new Int32[] { 0, 1, 2, 3 }, sizeSelection) < 0)
                || (Array.IndexOf(new Int32[] { 2, 3, 4, 5, 6, 7, 8, 9, 10 }, multiplier) < 0))
            {
                return result;
            }

            await Task.Run(() =>
            {
                result = DrawCircle(startPosX, startPosY, sizeSelection, multiplier);

            });
            return result;
        }

        /// <summary>
        /// Print line command on device. Using bitmap property.
        /// You cannot use this function only single sheet of a order.
        /// For IMZ panel device, the printable width value is 384 pixels (3 inches).
        /// Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="bitmapSrc"> Byte array buffer of bitmap image loaded from local storage.</param>
        /// <param name="startPosX">X coordinate start point.</param>
        /// <param name="startPosY">Y coordinate start point.</param>
        /// <param name="width">Bitmap image width size. Recommended value is corresponded Bitmap width of device.</param>
        /// <param name="brightness">Printing concentration value</param>
        /// <param name="isDithering">Dithering, True: On, False: Off</param>
        /// <param name="isCompress">Compress true: On, False: Off</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width,
           int brightness = 50, bool isDithering = true, bool isCompress = true)
        {

            Int32 result = (int)Common.Common.BPL_FAILURE;

            var dataArray = (byte[])bitmapSrc;

            if (dataArray == null)
                return result;

            GCHandle handle = GCHandle.Alloc(dataArray, GCHandleType.Pinned);
            IntPtr intPtr = new IntPtr();
            Int32 dataLength = 0;
            try
            {
                intPtr = handle.AddrOfPinnedObject();
                dataLength = dataArray.Length;
            }
            catch (Exception)
            {
            }

            if ((startPosX < 0) || (startPosX > 3839)
                || (startPosY < 0) || (startPosY > 3839)
                || (width < 1)
                || (intPtr == null)
                || (dataLength <= 0) || (!new Int32[] { 0, 1 }.Contains(Convert.ToInt32(isDithering)))
                || (!new Int32[] { 0, 1 }.Contains(Convert.ToInt32(isCompress))))
            {
                handle.Free();
                return result;
            }

            await Task.Factory.StartNew(() => result = DrawImage(intPtr, dataLength, startPosX, startPosY, width, brightness, isDithering, isCompress));

            handle.Free();

            return result;
        }

        /// <summary>
        /// Print line command on device. Using bitmap property.
        /// You can use this function only single sheet of a order.
        /// For IMZ panel device, the printable width value is 384 pixels (3 inches).
        /// Only print when data is sent to printer by using "flush" command.
        /// Using 1 bit bitmap data.
        /// </summary>
        /// <param name="bitmapSrc"> Byte array buffer of bitmap image loaded from local storage.</param>
        /// <param name="startPosX">X coordinate start point.</param>
        /// <param name="startPosY">Y coordinate start point.</param>      
        /// <param name="width">Bitmap image width size. Recommended value is corresponded Bitmap width of device.</param>
        /// <param name="threshold">The integer number from 0 to 255.</param>
        /// <param name="ditheringType">0: No dithering, 1: Binary encoding dithering</param>
        /// <param name="compressType">0: No compression, 1: Score method, 2: Binary encoding, 3: Differential Binary encoding</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width,
           int threshold = 128, int ditheringType = 1, int compressType = 1)
        {

            Int32 result = (int)Common.Common.BPL_FAILURE;

            var dataArray = (byte[])bitmapSrc;

            if (dataArray == null)
                return result;

            GCHandle handle = GCHandle.Alloc(dataArray, GCHandleType.Pinned);
            IntPtr intPtr = new IntPtr();
            Int32 dataLength = 0;
            try
            {
                intPtr = handle.AddrOfPinnedObject();
                dataLength = dataArray.Length;
            }
            catch (Exception)
            {

            }

            if ((startPosX < 0) || (startPosX > 3839)
                || (startPosY < 0) || (startPosY > 3839)
                || (width < 1)
                || (intPtr == null)
                || (dataLength <= 0) || (!new Int32[] { 0, 1, 2 }.Contains(ditheringType))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(compressType)))
            {
                handle.Free();
                return result;
            }

            await Task.Factory.StartNew(() => result = DrawImage(intPtr, dataLength, startPosX, startPosY, width, threshold, ditheringType, (char)compressType));

            handle.Free();

            return result;
        }

        /// <summary>
        /// Print line command on device. Using PNG file format. 
        /// You cannot use this function only single sheet of a order.
        /// For IMZ panel device, the printable width value is 384 pixels (3 inches).
        /// Only print when data is sent to printer by using "flush" command.
        /// Using 4 bit bitmap data.
        /// </summary>
        /// <param name="filePath"> File name from the root directory is loaded.  (Ex) "/storage/emulated/0/myimagefile.png"</param>
        /// <param name="startPosX">X coordinate start point.</param>
        /// <param name="startPosY">Y coordinate start point.</param>
        /// <param name="width">Bitmap image width size. Recommended value is corresponded Bitmap width of device.</param>
        /// <param name="brightness">Printing concentration value</param>
        /// <param name="isDithering">Dithering, True: On, False: Off</param>
        /// <param name="isCompress">Compress true: On, False: Off</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width,
            int brightness = 50, bool isDithering = true, bool isCompress = true)
        {
            Int32 result = (int)Common.Common.BPL_FAILURE;

            if ((filePath == null)
                || (startPosX < 0) || (startPosX > 3839)
                || (startPosY < 0) || (startPosY > 3839)
                || (width < 1)
                || (!new Int32[] { 0, 1 }.Contains(Convert.ToInt32(isDithering)))
                || (!new Int32[] { 0, 1 }.Contains(Convert.ToInt32(isCompress))))
            {
                return result;
            }

            await Task.Factory.StartNew(() => result = DrawImageFile(filePath, startPosX, startPosY, width, brightness, isDithering, isCompress));

            return result;
        }

        /// <summary>
        /// Print line command on device. Using PNG file format. 
        /// You cannot use this function only single sheet of a order.
        /// For IMZ panel device, the printable width value is 384 pixels (3 inches).
        /// Only print when data is sent to printer by using "flush" command.
        /// Using 1 bit bitmap data.
        /// </summary>
        /// <param name="filePath"> File name from the root directory is loaded.  (Ex) "/storage/emulated/0/myimagefile.png"</param>
        /// <param name="startPosX">X coordinate start point.</param>
        /// <param name="startPosY">Y coordinate start point.</param>
        /// <param name="width">Bitmap image width size. Recommended value is corresponded Bitmap width of device.</param>
        /// <param name="threshold">The integer number from 0 to 255.</param>
        /// <param name="ditheringType">0: No dithering, 1: Binary encoding dithering</param>
        /// <param name="compressType">0: No compression, 1: Score method, 2: Binary encoding, 3: Differential Binary encoding</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width,
            int threshold = 128, int ditheringType = 1, int compressType = 1)
        {
            Int32 result = (int)Common.Common.BPL_FAILURE;

            if ((filePath == null)
                || (startPosX < 0) || (startPosX > 3839)
                || (startPosY < 0) || (startPosY > 3839)
                || (width < 1)
                || (!new Int32[] { 0, 1, 2 }.Contains(ditheringType))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(compressType)))
            {
                return result;
            }

            await Task.Factory.StartNew(() => result = DrawImageFile(filePath, startPosX, startPosY, width, threshold, ditheringType, (char)compressType));

            return result;
        }

        /// <summary>
        /// Print line command on device. The inputting base64 string is decoded. 
        /// You cannot use this function only single sheet of a order.
        /// For IMZ panel device, the printable width value is 384 pixels (3 inches).
        /// Only print when data is sent to printer by using "flush" command.
        /// Using 4 bit bitmap data.
        /// </summary>
        /// <param name="base64String"> Bitmap data that is required to encoding Base64</param>
        /// <param name="xPos">X coordinate start point.</param>
        /// <param name="yPos">Y coordinate start point.</param>
        /// <param name="width"> Rendering target image width. When it is zero,this function is disabled.</param>
        /// <param name="brightness">Printing concentration value</param>
        /// <param name="isDithering">Dithering, true: On, false: Off</param>
        /// <param name="isCompress">Compress: true: On, false: Off</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width,
            int brightness = 50, bool isDithering = true, bool isCompress = true)
        {
            Int32 result = (int)Common.Common.BPL_FAILURE;

            if ((base64String == null)
              || (xPos < 0) || (xPos > 3839)
              || (yPos < 0) || (yPos > 3839)
              || (width < 0)
              || (!new Int32[] { 0, 1 }.Contains(Convert.ToInt32(isDithering)))
              || (!new Int32[] { 0, 1 }.Contains(Convert.ToInt32(isCompress))))
            {
                return -result;
            }

            await Task.Factory.StartNew(() => result = DrawImageWithBase64(base64String, xPos, yPos, width, brightness, isDithering, isCompress));

            return result;
        }

        /// <summary>
        /// Print line command on device. The inputting base64 string is decoded. 
        /// You cannot use this function only single sheet of a order.
        /// For IMZ panel device, the printable width value is 384 pixels (3 inches).
        /// Only print when data is sent to printer by using "flush" command.
        /// Using 1 bit bitmap data.
        /// </summary>
        /// <param name="base64String"> Bitmap data that is required to encoding Base64</param>
        /// <param name="xPos">X coordinate start point.</param>
        /// <param name="yPos">Y coordinate start point.</param>
        /// <param name="width"> Rendering target image width. When it is zero,this function is disabled.</param>
        /// <param name="brightness">The integer number from 0 to 255.</param>
        /// <param name="ditheringType"> 0: No dithering, 1: Binary encoding dithering</param>
        /// <param name="compressType"> 0: No compression, 1: Score method, 2: Binary encoding, 3: Differential Binary encoding</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width,
            int brightness = 50, int ditheringType = 1, int compressType = 1)
        {
            Int32 result = (int)Common.Common.BPL_FAILURE;

            if ((base64String == null)
              || (xPos < 0) || (xPos > 3839)
              || (yPos < 0) || (yPos > 3839)
              || (width < 0)
              || (!new Int32[] { 0, 1, 2 }.Contains(ditheringType))
              || (!new Int32[] { 0, 1, 2, 3 }.Contains(compressType)))
            {
                return -result;
            }

            await Task.Factory.StartNew(() => result = DrawImageWithBase64(base64String, xPos, yPos, width, brightness, ditheringType, compressType));

            return result;
        }

        #endregion

        #region Draw Block

        /// <summary>
        /// Print block command on device.
        /// Only print when data is sent to printer by using "flush" command.
        /// Each printer only supports some block styles. Check printer documentation for your printer to see which block styles are supported.
        /// </summary>
        /// <param name="startPosX">X coordinate start point.</param>
        /// <param name="startPosY">Y coordinate start point.</param>
        /// <param name="endPosX">X ccordinate end point.</param>
        /// <param name="endPosY">Y ccordinate end point.</param>
        /// <param name="option">B or b: Black Thick Line, X or x: White Thick Line, L or l: Black Line, S or s: White Line,
        /// D or d: Black Diagonal, E or e: White Diagonal, R or r: Black Round Corner, Q or q: White Round Corner.</param>
        /// <param name="thickness"> Illustrates thickness in dots as a value from 1 to 32767.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBlock(int startPosX, int startPosY, int endPosX, int endPosY, char option = 'B', int thickness = 2)
        {

            Int32 result = (int)Common.Common.BPL_FAILURE;

            if ((startPosX < 0) || (startPosX > 3839)
                || (startPosY < 0) || (startPosY > 3839)
                || (endPosX < 0) || (endPosX > 3839)
                || (endPosY < 0) || (endPosY > 3839)
                || (!new Int32[] { 75, 76, 77, 78, 79, 80, 81, 82, 72, 73, 74, 66, 67, 68, 69, 70, 71, 88, 89, 90, 113, 114, 115, 116, 117, 118, 119, 120, 101, 102, 103, 104, 105, 106, 107, 108, 98, 99, 100, 81, 82, 83, 84, 85, 86, 97, 98, 99, 84, 85, 86, 87, 88, 89, 110, 111, 112 }.Contains((int)option))
                || (thickness < 0) || (thickness > 32767))
            {
                return result;
            }

            await Task.Factory.StartNew(() => result = DrawBlock(startPosX, startPosY, endPosX, endPosY, option, thickness));

            return result;
        }


        #endregion
        #region Draw Barcode

        /// <summary>
        /// Creates Barcode characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="barcodeType">Barcode data</param>
        /// <param name="widthNarrow">Narrow width</param>
        /// <param name="widthWide">Wide width (Width for 3 and more lines)</param>
        /// <param name="height">Barcode height. value must be from 0 to 32,767.</param>
        /// <param name="hri"> Readable HRI characters are printed in 96 (0x97), 99 (0x9a), and 101 (0x9c).</param>
        /// <param name="quietZoneWidth">Quiet Zone width: 1 to 32,767 (unit: dot). When nQuietZoneWidth is 0, the font width of HRI is adjusted.</param>
        /// <param name="rotation">Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcode1D(string data, int xPos, int yPos, int barcodeType, int widthNarrow,
            int widthWide, int height, int hri, int quietZoneWidth, int rotation)
        {
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (!new Int32[] { 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83 }.Contains(barcodeType))
                || (widthNarrow < 0) || (widthNarrow > 32767)
                || (widthWide < 0) || (widthWide > 32767)
                || (height < 0) || (height > 32767)
                || (!new Int32[] { 48, 49, 50, 51 }.Contains(hri))
                || (quietZoneWidth < 0) || (quietZoneWidth > 32767)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = DrawBarcode1D(data, xPos, yPos, barcodeType, widthNarrow,
            widthWide, height, hri, quietZoneWidth, rotation));
            return result;
        }

        /// <summary>
        /// Creates MaxiCode characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="mode"> A Maxi Code has two types of mode: Standard mode and Reader Programming mode.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeMaxiCode(string data, int xPos, int yPos, int mode)
        {
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (!new Int32[] { (int)'S', (int)'P' }.Contains(mode)))
            {
                return -1;

            }

            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = DrawBarcodeMaxiCode(data, xPos, yPos, mode));
            return result;
        }

        /// <summary>
        /// Creates PDF417 Code characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="maximumRowCount">Maximum Row count</param>
        /// <param name="maximumColumnCount">Maxium column count</param>
        /// <param name="errorCorrectionLevel">Error Correction Level</param>
        /// <param name="dataCompressionMethod"> Turns on Data Compression Mode. 0: Binary mode, 1: Numerical compaction mode </param>
        /// <param name="hri"> Readable HRI characters are printed in ASCII code 95 (0x97), 98 (0x9a), and 100 (0x9c).</param>
        /// <param name="barcodeOriginPoint"> UL(Upper Left) : Prints starting from the upper left of a printing position.
        /// CENTER : Prints starting from the center at a printing position.</param>
        /// <param name="moduleWidth"> Specify the width (single) of narrow bar and the width (double) of narrow bar</param>
        /// <param name="barHeight"> Specify the bar height. value must be from 0 to 32767,</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodePDF417(string data, int xPos, int yPos, int maximumRowCount,
            int maximumColumnCount, int errorCorrectionLevel, int dataCompressionMethod, bool hri,
            int barcodeOriginPoint, int moduleWidth, int barHeight, int rotation)
        {
            if ((xPos < 0) || (xPos > 3839)
               || (yPos < 0) || (yPos > 3839)
               || (maximumRowCount < 0) || (maximumRowCount > 90)
               || (maximumColumnCount < 0) || (maximumColumnCount > 30)
               || (!new Int32[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }.Contains(errorCorrectionLevel))
               || (!new Int32[] { 1, 2 }.Contains(dataCompressionMethod))
               || (!new Int32[] { 0, 1 }.Contains(hri ? 1 : 0))
               || (!new Int32[] { (int)'U', (int)'C' }.Contains(barcodeOriginPoint))
               || (moduleWidth < 0) || (moduleWidth > 255)
               || (barHeight < 0) || (barHeight > 32767)
               || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }
            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = DrawBarcodePDF417(data, xPos, yPos, maximumRowCount, maximumColumnCount,
                errorCorrectionLevel, dataCompressionMethod, hri, barcodeOriginPoint, moduleWidth, barHeight, rotation));

            return result;
        }

        /// <summary>
        /// Creates QR Code characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="size"> Specify the size (height and width) of one cell.  The value must be from 0 to 255.</param>
        /// <param name="model">nModel specifies the model.</param>
        /// <param name="errorCorrectionLevel">nErrorCorrectionLevel specifies the error correction level.</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeQRCode(string data, int xPos, int yPos, int size,
            int model, int errorCorrectionLevel, int rotation)
        {
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (size < 0) || (size > 255)
                || (!new Int32[] { (int)'1', (int)'M', (int)'2' }.Contains(model))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(errorCorrectionLevel))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = DrawBarcodeQRCode(data, xPos, yPos, size, model, errorCorrectionLevel, rotation));
            return result;
        }

        /// <summary>
        /// Creates Data Matrix characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="size"> Specify the size (height and width) of one cell.  The value must be from 0 to 255.</param>
        /// <param name="reverse"> Change the value to true to inverse data matrix barcode.</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeDataMatrix(string data, int xPos, int yPos, int size,
            bool reverse, int rotation)
        {
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (size < 0) || (size > 255)
                || (!new Int32[] { 0, 1 }.Contains(reverse ? 1 : 0))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = DrawBarcodeDataMatrix(data, xPos, yPos, size, reverse, rotation));
            return result;
        }


        /// <summary>
        /// Creates Aztec characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="size"> Specify the size (height and width) of one cell.  The value must be from 0 to 255.</param>
        /// <param name="extendedChannel">If true, extended channel (ECI) is decoded to General Purpose type.</param>
        /// <param name="errorCorrectionLevel"> Set error correction level. It is set to 0 automatically if this value is more than 100.</param>
        /// <param name="menuSymbol"> Set to Aztec Runes. If it is true, the "iErrorCorrectionLevel" and "optionalID" are not used.
        /// "sData" must be from 0 to 255 for all characters. 
        /// It is set to Aztec Code suitable for specified data automatically if data does not meet Aztec Runes
        /// specificataions.</param>
        /// <param name="numberOfSymbols"> Add numbers "sData" characters Structured Append. Set 1 to 26.
        /// When one of the following conditions them print Aztec Code is output except Structured Append: 
        /// (1) Less than 2 before 26,
        /// (2) Exceed 27, 
        /// (3) Specification existing of Aztec Runes</param>
        /// <param name="optionalID"> Set ID for Structured Append.  Set all number or up to 32 characters from "a" to "z" and "A" to "Z".</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeAztec(string data, int xPos, int yPos, int size,
            bool extendedChannel, int errorCorrectionLevel, bool menuSymbol,
            int numberOfSymbols, string optionalID, int rotation)
        {
            if ((xPos < 0) || (xPos > 3839)
               || (yPos < 0) || (yPos > 3839)
               || (size < 1) || (size > 255)
               || (!new Int32[] { 0, 1 }.Contains(extendedChannel ? 1 : 0))
               || (errorCorrectionLevel < 0) || (errorCorrectionLevel > 100)
               || (!new Int32[] { 0, 1 }.Contains(menuSymbol ? 1 : 0))
               || (
               ((numberOfSymbols < 1) || (numberOfSymbols > 26))
               &&
               (!Regex.Match(numberOfSymbols.ToString(), @"^([0-9]{4})$").Success)
               )
               || (32 < optionalID.Length)
               || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = DrawBarcodeAztec(data, xPos, yPos, size, extendedChannel, errorCorrectionLevel,
                menuSymbol, numberOfSymbols, optionalID, rotation));

            return result;
        }

        /// <summary>
        /// Creates Code49 characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="widthNarrow"> Specify the width of narrow bars.</param>
        /// <param name="widthWide"> Specify the width of wide bars.</param>
        /// <param name="height"> Specify the height of Code49 barcode.</param>
        /// <param name="hri"> Readable HRI characters are printed in ASCII code 89 (0x89), 92 (0x9c), and 94 (0x9e).</param>
        /// <param name="startingMode"> Specify Starting Mode 0 ~ 17 </param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeCode49(string data, int xPos, int yPos, int widthNarrow, int widthWide,
            int height, int hri, int startingMode, int rotation)
        {
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (widthNarrow < 0) || (widthNarrow > 32767)
                || (widthWide < 0) || (widthWide > 32767)
                || (height < 0) || (height > 32767)
                || (!new Int32[] { 48, 49, 50, 51 }.Contains(hri))
                || (startingMode < 0) || (startingMode > 17)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = DrawBarcodeCode49(data, xPos, yPos, widthNarrow, widthWide, height, hri,
                startingMode, rotation));

            return result;
        }

        /// <summary>
        /// Creates CodaBlock characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="widthNarrow"> Specify the width of narrow bars.</param>
        /// <param name="widthWide"> Specify the width of wide bars.</param>
        /// <param name="height"> Specify the height of CodaBlock barcode.</param>
        /// <param name="securityLevel">true is enable, false is disable.</param>
        /// <param name="numberOfCharactersPerRow"> Specify the number of characters per row. To be adjusted to the label size and orientation.
        /// Specify between 1 to 62.</param>
        /// <param name="mode">'A' or 'a' is Code128rules,'B' or 'b' is Code 77 rules</param>
        /// <param name="numberOfRowToEncode">Specify the number of rows except the start bars, stop bars, and row indicators.
        /// If the specified row is blank or insufficient, the wrong barcode is output.
        /// Specify between 2 to 44.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeCodaBlock(string data, int xPos, int yPos, int widthNarrow, int widthWide,
            int height, bool securityLevel, int numberOfCharactersPerRow, char mode, int numberOfRowToEncode)
        {
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (widthNarrow < 1) || (widthNarrow > 10)
                || (widthWide < 1) || (widthWide > 10)
                || (height < 1) || (height > 32767)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(securityLevel ? 1 : 0))
                || (numberOfCharactersPerRow < 1) || (numberOfCharactersPerRow > 62)
                || (!new Int32[] { (int)'A', (int)'a', (int)'B', (int)'b' }.Contains(mode))
                || (numberOfRowToEncode < 0) || (numberOfRowToEncode > 1))
            {
                return -1;
            }

            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = DrawBarcodeCodaBlock(data, xPos, yPos, widthNarrow, widthWide,
                height, securityLevel, numberOfCharactersPerRow, mode, numberOfRowToEncode));
            return result;
        }

        /// <summary>
        /// Creates MicroPDF417 characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="moduleWidth"> Specify the width of module.</param>
        /// <param name="moduleHeight"> Specify the height of MicroPDF417 barcode.</param>
        /// <param name="mode"> Specify Encoding mode, M or m, C or c, F or f </param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeMicroPDF(string data, int xPos, int yPos, int moduleWidth,
            int moduleHeight, int mode, int rotation)
        {
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (moduleWidth < 1) || (moduleWidth > 255)
                || (moduleHeight < 0) || (moduleHeight > 255)
                || (!new Int32[] { (int)'M', (int)'m', (int)'C', (int)'c', (int)'F', (int)'f' }.Contains(mode))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = DrawBarcodeMicroPDF(data, xPos, yPos, moduleWidth, moduleHeight, mode, rotation));
            return result;
        }

        /// <summary>
        /// Creates IMB characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="hri">Enables printing of HRI characters. 
        /// Enclose dash character with parenthesis at the right and left of IMB data to print
        /// In this mode, encode string cannot be longer than 35 bytes.</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeIMB(string data, int xPos, int yPos, bool hri,
            int rotation)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (!new Int32[] { 0, 1 }.Contains(hri ? 1 : 0))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -result;
            }

            await Task.Factory.StartNew(() => result = DrawBarcodeIMB(data, xPos, yPos, hri, rotation));
            return result;
        }

        /// <summary>
        /// Creates MSI characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="narrowWidth">Specify the width of narrow bars.</param>
        /// <param name="wideWidth">Specify the width of wide bars.</param>
        /// <param name="height"> Specify the height of MSI barcode.</param>
        /// <param name="checkDigitSelection">1: MOD 10 is selected for this check digit calculation method</param>
        /// <param name="printCheckDigit">Specify whether a check digit is printed with the input data or not.
        /// Select "true" to print it, select "false" not to print it.</param>
        /// <param name="hri">Enables printing of HRI characters. Select to print HRI characters or not.</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeMSI(string data, int xPos, int yPos, int narrowWidth, int wideWidth,
            int height, int checkDigitSelection, bool printCheckDigit, int hri, int rotation)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (narrowWidth < 0) || (narrowWidth > 32767)
                || (wideWidth < 0) || (wideWidth > 32767)
                || (height < 0) || (height > 32767)
                || (!new Int32[] { 0, 1 }.Contains(checkDigitSelection))
                || (!new Int32[] { 0, 1 }.Contains(printCheckDigit ? 1 : 0))
                || (hri < 0) || (hri > 32767)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -result;
            }

            await Task.Factory.StartNew(() => result = DrawBarcodeMSI(data, xPos, yPos, narrowWidth, wideWidth, height, checkDigitSelection,
                printCheckDigit, hri, rotation));

            return result;
        }

        /// <summary>
        /// Creates Plessey characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="narrowWidth">Specify the width of narrow bars.</param>
        /// <param name="wideWidth">Specify the width of wide bars.</param>
        /// <param name="height"> Specify the height of Plessey barcode.</param>
        /// <param name="printCheckDigit">Specify whether a check digit is printed with the input data or not.
        /// Select "true" to print it, select "false" not to print it.</param>
        /// <param name="hri">Enables printing of HRI characters. Select to print HRI characters or not.</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodePlessey(string data, int xPos, int yPos, int narrowWidth, int wideWidth,
            int height, bool printCheckDigit, int hri, int rotation)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (narrowWidth < 0) || (narrowWidth > 32767)
                || (wideWidth < 0) || (wideWidth > 32767)
                || (height < 0) || (height > 32767)
                || (!new Int32[] { 0, 1 }.Contains(printCheckDigit ? 1 : 0))
                || (hri < 0) || (hri > 32767)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -result;
            }

            await Task.Factory.StartNew(() => result = DrawBarcodePlessey(data, xPos, yPos, narrowWidth, wideWidth, height,
                printCheckDigit, hri, rotation));

            return result;
        }

        /// <summary>
        /// Creates TLC39 characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="narrowWidth">Specify the width of narrow bars.</param>
        /// <param name="wideWidth">Specify the width of wide bars.</param>
        /// <param name="height">Specify the height of TLC39 barcode.</param>
        /// <param name="rowHeightOfMicroPDF417">Specify the height of row which composes MicroPDF417.</param>
        /// <param name="narrowWidthOfMicroPDF417">Specify the width of narrow bar which composes MicroPDF417.</param>
        /// <param name="rotation">Rotate Barcode.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeTLC39(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int rowHeightOfMicroPDF417,
            int narrowWidthOfMicroPDF417, int rotation)
        {

            int result = (int)Common.Common.BPL_FAILURE;

            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (narrowWidth < 0) || (narrowWidth > 32767)
                || (wideWidth < 0) || (wideWidth > 32767)
                || (height < 0) || (height > 32767)
                || (rowHeightOfMicroPDF417 < 0) || (rowHeightOfMicroPDF417 > 255)
                || (narrowWidthOfMicroPDF417 < 0) || (narrowWidthOfMicroPDF417 > 255)
                || (!new Int32[] { 0, 1 }.Contains(rotation)))
            {
                return -result;
            }

            await Task.Factory.StartNew(() => result = DrawBarcodeTLC39(data, xPos, yPos, narrowWidth, wideWidth,
                height, rowHeightOfMicroPDF417, narrowWidthOfMicroPDF417, rotation));

            return result;
        }

        /// <summary>
        /// Creates RSS characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="barcodeType">RSS barcode type.</param>
        /// <param name="magnification">Magnification from 1 to 10.</param>
        /// <param name="separatorHeight">Separator height from 0 to 7.</param>
        /// <param name="barcodeHeight">Barcode height from 1 to 255.</param>
        /// <param name="segmentWidth">Segment width from 0 to 22.</param>
        /// <param name="rotation">Rotate Barcode.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeRSS(string data, int xPos, int yPos, int barcodeType,
            int magnification, int separatorHeight, int barcodeHeight, int segmentWidth, int rotation)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (!new Int32[] { 48, 49, 50, 51, 52, 53, 54, 55 }.Contains(barcodeType))
                || (magnification < 1) || (magnification > 10)
                || (separatorHeight < 0) || (separatorHeight > 7)
                || (barcodeHeight < 1) || (barcodeHeight > 255)
                || (!new Int32[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22 }.Contains(segmentWidth))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -result;
            }

            await Task.Factory.StartNew(() => result = DrawBarcodeRSS(data, xPos, yPos, barcodeType, magnification, separatorHeight,
                barcodeHeight, segmentWidth, rotation));

            return result;
        }
        #endregion

        #region Font and String

        /// <summary>
        /// Print text command on device. Using bitmap property(vector type fonts built-in device).
        /// You cannot use this function only single sheet of a order.
        /// For IMZ panel device, the printable width value is 384 pixels (3 inches).
        /// Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">The output data that should be output in text type must be 8 bit character code.</param>
        /// <param name="xPos">X coordinate start point. From "0" to "3839".</param>
        /// <param name="yPos">Y coordinate start point. From "0" to "3839".</param>
        /// <param name="fontSelection">Character font type: A or a, B or b, C or c, D or d, E or e, S or s. 
        /// (A 12 x 24, B 9 x 24, C 9 x 17, E 14 x 30, s 16 x 16)
        /// This parameter is determinant of printed size. </param>
        /// <param name="fontWidth">Expansion/reduction scale on X-axis direction (X coordinate) of characters from "1" to "7".</param>
        /// <param name="fontHeight">Expansion/reduction scale on Y-axis direction (Y coordinate) of characters from "1" to "7".</param>
        /// <param name="rightSpace">The spaces width which is printed on right side of character from "0" to "255".</param>
        /// <param name="rotation"> Illustrates degree to rotate text.
        /// 0: ROTATION_NONE
        /// 1: 90 degrees clockwise rotation.
        /// 2: 180 degrees clockwise rotation.
        /// 3: 270 degrees clockwise rotation.</param>
        /// <param name="reverse"> Change the value to true to inverse locate text.</param>
        /// <param name="bold"> Change the value to true to bold locate text.</param>
        /// <param name="italic"> Change the value to true to italic locate text.</param>
        /// <param name="rightToLeft"> Change the value to true to rightToLeft locate text.</param>
        /// <param name="alignment"> Specify alignment TEXT_POS_NONE=0, TEXT_POS_CENTER=1/* "TEXT_POS_CENTER(1)" for center alignment.*/ 
        /// TEXT_POS_RIGHT=2/* "TEXT_POS_RIGHT(2)" for right alignment.*/</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawTextVectorFont(string data, int xPos, int yPos, char fontSelection, int fontWidth,
            int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool italic, bool rightToLeft,
            int alignment)
        {

            int result = (int)Common.Common.BPL_FAILURE;

            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (!new Int32[] { 97, 98, 99, 100, 101, 115 }.Contains((int)fontSelection))
                || (fontWidth < 1) || (fontWidth > 7)
                || (fontHeight < 1) || (fontHeight > 7)
                || (rightSpace < 0) || (rightSpace > 255)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation))
                || (!new Int32[] { 0, 1 }.Contains(reverse ? 1 : 0))
                || (!new Int32[] { 0, 1 }.Contains(bold ? 1 : 0))
                || (!new Int32[] { 0, 1 }.Contains(italic ? 1 : 0))
                || (!new Int32[] { 0, 1 }.Contains(rightToLeft ? 1 : 0))
                || (!new Int32[] { 0, 1, 2 }.Contains(alignment)))
            {
                return -result;
            }

            await Task.Factory.StartNew(() => result = DrawTextVectorFont(data, xPos, yPos, fontSelection, fontWidth, fontHeight, rightSpace, rotation, reverse, bold,
                            italic, rightToLeft, alignment));

            return result;
        }

        /// <summary>
        /// Illustrates text directly on the print area you set by using SetDrawingArea command.
        /// Please note that your Android tablet doesn't support to draw Korean text.
        /// Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">The text to be drawn.</param>
        /// <param name="xPos">X coordinate. This function start point</param>
        /// <param name="yPos">Y coordinate. This function start point.</param>
        /// <param name="fontSelection">Bit map font type: A or a, B or b, C or c, D or d, E or e.
        /// This parameter is determinant of printed size.</param>
        /// <param name="fontWidth">Expansion scale on X-axis direction from 1 to 5.</param>
        /// <param name="fontHeight">Expansion scale on Y-axisH direction from 1 to 5.</param>
        /// <param name="rightSpace">The spaces width which is printed on right side of character.</param>
        /// <param name="rotation"> Illustrates degree to rotate text.
        /// 0: ROTATION_NONE
        /// 1: 90 degrees clockwise rotation.
        /// 2: 180 degrees clockwise rotation.
        /// 3: 270 degrees clockwise rotation.</param>
        /// <param name="reverse"> Change the value to true to inverse locate text.</param>
        /// <param name="bold"> Change the value to true to bold locate text.</param>
        /// <param name="rightToLeft"> Change the value to true to rightToLeft locate text.</param>
        /// <param name="alignment"> Specify alignment TEXT_POS_NONE=0, TEXT_POS_CENTER=1/* "TEXT_POS_CENTER(1)" for center alignment.*/ 
        /// TEXT_POS_RIGHT=2/* "TEXT_POS_RIGHT(2)" for right alignment.*/</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawTextDeviceFont(string data, int xPos, int yPos, char fontSelection, int fontWidth,
            int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool rightToLeft,
            int alignment)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (!new Int32[] { 97, 98, 99, 100, 101, 115 }.Contains((int)fontSelection))
                || (fontWidth < 1) || (fontWidth > 5)
                || (fontHeight < 1) || (fontHeight > 5)
                || (rightSpace < 0) || (rightSpace > 255)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation))
                || (!new Int32[] { 0, 1 }.Contains(reverse ? 1 : 0))
                || (!new Int32[] { 0, 1 }.Contains(bold ? 1 : 0))
                || (!new Int32[] { 0, 1 }.Contains(rightToLeft ? 1 : 0))
                || (!new Int32[] { 0, 1, 2 }.Contains(alignment)))
            {
                return -result;
            }

            await Task.Factory.StartNew(() => result = DrawTextDeviceFont(data, xPos, yPos, fontSelection, fontWidth, fontHeight, rightSpace, rotation, reverse, bold,
                            rightToLeft, alignment));

            return result;
        }

        #endregion

        #region RFID

        /// <summary>
        /// Setup RFID type and number of retries to update information.
        /// </summary>
        /// <param name="rfidType"> Type of RFID tag (Value 1~5).</param>
        /// <param name="numberOfRetries">Max count to retry sending message to rfid device (5~15).</param>
        /// <param name="numberOfLabel"> Number of labels to print that is 1 at this case(call "printLabel(0, 0)" or "printLabel(-1, 0)").</param>
        /// <param name="radioPower">Set the radio power.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> setupRFID(int rfidType, int numberOfRetries, int numberOfLabel, int radioPower)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = SetupRFID(rfidType, numberOfRetries, numberOfLabel, radioPower));

            return result;
        }

        /// <summary>
        /// The transponder is moved to the transponder read/write position that is set by this function.
        /// Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="transPosition">
        ///	0: Transponder is moved to transponder read/write position after printing whole label.
        ///	1: Transponder is moved to transponder read/write position before printing.
        ///	2: Transponder is moved to transponder read/write position by the ^JT command during label printing.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> setRFIDPosition(int transPosition)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = SetRFIDPosition(transPosition));

            return result;
        }

        /// <summary>
        /// To setup EPC area for products not supporting DSFID. 
        /// The following command prepares the printer to write multiple EPC tags with unique values.
        /// </summary>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> calibrateRFID()
        {
            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = CalibrateRFID());

            return result;
        }

        /// <summary>
        /// Write message through RFID for current path package.
        /// If the config.ini has multiple values for same key then previous entries are overwritten. 
        /// If the config.ini not contain the path in CYROVIAConfig then a new entry is added with path.
        /// As a result of GetResult, we can know the RFID write status.
        /// Call setRFIDInfo before calling this method.
        /// </summary>
        /// <param name="dataType">Type of data, described by constants RFID_TYPE_BINARY or RFID_TYPE_TEXT.</param>
        /// <param name="startingBlockNumber">Number of block(sector) to start writing.</param>
        /// <param name="dataLength">Length of data to write.</param>
        /// <param name="data">Data to write.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> writeRFID(int dataType, int startingBlockNumber, int dataLength, string data)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = WriteRFID(dataType, startingBlockNumber, dataLength, data));

            return result;
        }

        /// <summary>
        /// If old passwords are not matched with specified passwrod of transponder, 
        /// The error code of GetResult becomes EPC_WRITE_PASSWORD_NOT_MATCH. Please check "Access Password" and "KILL Password" then try again. 
        /// The range of 12 and 13 are available only products except for RL4D/RP4D/RP-T4D/RPE4D.
        /// </summary>
        /// <param name="oldAccessPwd"> Old access password for RFID transponder.</param>
        /// <param name="oldKillPwd"> Old kill password for RFID transponder.</param>
        /// <param name="newAccessPwd"> New access password for RFID transponder.</param>
        /// <param name="newKillPwd">New kill password for RFID transponder.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> setRFIDPassword(string oldAccessPwd, string oldKillPwd, string newAccessPwd, string newKillPwd)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = SetRFIDPassword(oldAccessPwd, oldKillPwd, newAccessPwd, newKillPwd));

            return result;
        }

        /// <summary>
        /// Lock the access by specific password of RFID for current tag. 
        /// Call "setRFIDInfo" before calling this method.
        /// </summary>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> lockRFID()
        {
            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = LockRFID());

            return result;
        }

        /// <summary>
        /// Set EPC data structure by passing Total size of EPC and  comma separated field sizes for each fild -
        /// Example format passed - "8,4,8". This is to be called before call to writeEPC.
        /// This is to be called before call to writeEPC ^RS.
        /// This function is only available for IMZ320-i200, IMZ320-i300 and IMZ320-i400 PMR devices.
        /// </summary>
        /// <param name="totalSize">Total size of EPC.</param>
        /// <param name="fieldSizes">Comma separated field sizes for each fild.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> setEPCDataStructure(int totalSize, string fieldSizes)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            await Task.Factory.StartNew(() => result = SetEPCDataStructure(totalSize, fieldSizes));
            return result;
        }
        #endregion

        #region SVG Drawing

        /// <summary>
        /// Accepts a license key for PDF drawing. The key is not applied on this platform.
        /// </summary>
        /// <param name="key">License key.</param>
        /// <returns>Int that contains function result data. BPL_SUCCESS(0) successful. Others are ERROR.</returns>
        public async Task<int> setPDFLicenseKey(string key)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            return result;
        }

        /// <summary>
        /// Print data of SVG file format at the position of designation coordinates.  (The xPos and the yPos are position of left top)
        /// It does the width of output SVG not beyond designation width, execute the reduction assignment.
        /// But it does execution of expanded assignment when it is smaller than originally file.
        /// The finally print size, both length and breadth are reduced / expanded
        /// at same ratio so that it will not exceed less than either width or height of SVG file.
        /// If it has multiple pages, data of all pages is printed at once.
        /// Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="filePath"> File name from the root directory is loaded.  (Ex) "/storage/emulated/0/mypdf.pdf"</param>
        /// <param name="xPos">X coordinate which shows the top left of assigned printing area</param>
        /// <param name="yPos">Y coordinate which shows the top left of assigned printing area</param>
        /// <param name="width">Assigned printing width. When it is zero,this function is disabled.</param>
        /// <param name="pageNumber">It is printed assigned to single page.
        /// When it is under the number of zero, it is specified from the beginning.
        /// When this value is zero, it is output from the first page to the last page.
        /// When data of the number of pages and specification is inappropriate, it is output from first page to the last page. </param>
        /// <param name="threshold">Not used.</param>
        /// <param name="ditheringType">0: No dithering, 1: Binary encoding dithering</param>
        /// <param name="compressType">0: No compression, 1: Score method, 2: Binary encoding, 3: Differential Binary encoding</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawPDFFile(string filePath, int xPos, int yPos, int width, int pageNumber,
            int threshold, int ditheringType, int compressType)
        {
            int result = (int)Common.Common.BPL_FAILURE;

            if ((filePath == null)
                || (xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (width < 0)
                || (!new Int32[] { 0, 1 }.Contains(ditheringType))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(compressType)))
            {
                return -1;
            }

            await Task.Factory.StartNew(() => result = DrawPDFFile(filePath, xPos, yPos, width, pageNumber,
                ditheringType, compressType));

            return result;
        }


        #endregion

        #region StatusDataEvent
        /// <summary>
        /// Function to Manage Data on Data Received Event on Device
        /// </summary>
        /// <param name="dataArray"></param>
        private void DataReceivedOnDevice(byte[] dataArray)
        {
            if (_dataEvent != null)
                _dataEvent(dataArray);
        }
        #endregion
    }
}
