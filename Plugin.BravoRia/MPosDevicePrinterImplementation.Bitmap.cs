/*
 * Sends an image to the connected printer through two printBitmap overloads: one reads an image
 * file by path or app URI, and the other takes a WriteableBitmap or BitmapImage object. Both first
 * require IsOpen and a non-null _MPosConnection, and both reject a width of 0. Each turns the
 * image into printer bytes with a getPrintImageData overload and sends them with
 * _MPosConnection.writeAsync. The call counts as a success only when the byte count returned
 * equals the length of the converted data.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Text;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;

namespace Plugin.BravoRia
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        public async Task<int> printBitmap(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            // Starts as MPOS_ERROR_WRITE, so an exception whose HResult is neither of the two
            // mapped in the catch block returns this value.
            int resultCode = DEFEnum.MPOS_ERROR_WRITE;

            byte[] printData = null;
            int writtenBytes = 0;

            MPosDebug.WriteLine("PrinterImplementation printBitmap : START");

            // if there is no connection with device?
            if ((!IsOpen) || _MPosConnection == null)
            {
                // device is not connected

                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                return DEFEnum.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : filePath = " + filePath);
            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : width = " + width + ", alignment = " + alignment + ", brightness = " + brightness);
            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : isDithering = " + isDithering + ", isCompress = " + isCompress);

            // checking image type
            Guid imageEncoderId;
            // The check ignores case, so "logo.Png" becomes "LOGO.PNG" and selects PngDecoderId.
            // The chosen id is passed explicitly to BitmapDecoder.CreateAsync, so the file is
            // decoded according to its extension rather than its content.
            if (filePath.ToUpper().EndsWith(".JPG"))
            {
                imageEncoderId = BitmapDecoder.JpegDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".JPEG"))
            {
                imageEncoderId = BitmapDecoder.JpegDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".GIF"))
            {
                imageEncoderId = BitmapDecoder.GifDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".PNG"))
            {
                imageEncoderId = BitmapDecoder.PngDecoderId;
            }
            else if (filePath.ToUpper().EndsWith(".BMP"))
            {
                imageEncoderId = BitmapDecoder.BmpDecoderId;
            }
            else
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                // This throw sits outside the try block, so the exception reaches the caller
                // instead of becoming a result code. It also comes before the width check, so
                // "a.txt" with width 0 throws rather than returning MPOS_FAIL_INVALID_PARAMETER.
                throw (new Exception("NOT SUPPORTED IMAGE TYPE"));
            }

            // checking parameters
            if (width == 0)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                return DEFEnum.MPOS_FAIL_INVALID_PARAMETER;
            }

            try
            {
                StorageFile file = null;

                // Contains is used rather than StartsWith, so any path holding one of these scheme
                // strings is opened as an application URI. Everything else is treated as a file
                // system path for GetFileFromPathAsync.
                if (filePath.Contains("ms-appx:///") || filePath.Contains("ms-appdata:///") || filePath.Contains("ms-appx-web:///"))
                {
                    file = await StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath));
                }
                else
                {
                    file = await StorageFile.GetFileFromPathAsync(filePath);
                }

                using (var imageStream = await file.OpenAsync(FileAccessMode.Read))
                {
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(imageEncoderId, imageStream);

                    // This overload takes a bool for compression and the caller's brightness,
                    // while the object overload below uses a different one.
                    printData = await getPrintImageData(decoder, width, isCompress, brightness, alignment, isDithering);

                    if (printData != null)
                    {
                        // writeAsync returns the number of bytes it sent, which the check below
                        // compares with printData.Length.
                        writtenBytes = await _MPosConnection.writeAsync(DeviceID, printData, true, true, DEFEnum.MPOS_PRINTER_WRITE_TIME_DEFAULT);
                    }

                    MPosDebug.WriteLine("PrinterImplementation printBitmapFile : written bytes = " + writtenBytes);

                    // if successful?
                    resultCode = 0;

                    // checking printData is null
                    if (((printData == null) || writtenBytes != printData.Length))
                    {
                        resultCode = DEFEnum.MPOS_ERROR_WRITE;
                    }
                }
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : Exception Code = 0x" + e.HResult.ToString("X2"));
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : Exception = " + e.ToString());
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                // 0x80070005 is the HRESULT for Win32 access denied, which the storage APIs raise
                // for paths the app may not read.
                if (e.HResult.Equals(unchecked((int)0x80070005)))
                {
                    resultCode = DEFEnum.MPOS_FAIL_ACCESS_DENIED;
                    MPosDebug.WriteLine("PrinterImplementation printBitmapFile : UnauthorizedAccessException");
                }

                // 0x80070002 is the HRESULT for Win32 file not found.
                if (e.HResult.Equals(unchecked((int)0x80070002)))
                {
                    MPosDebug.WriteLine("PrinterImplementation printBitmapFile : FileNotFoundException");
                    resultCode = DEFEnum.MPOS_FAIL_FILENOTFOUND;
                }
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

            return resultCode;
        }

        /// <summary>
        /// This is Windows only method.
        /// </summary>
        public async Task<int> printBitmap(object platformImage, int width, int alignment, int threshold, int ditheringType, int compressType)
        {
            // Unlike the path overload, every exception in conversion is only logged here. The
            // method then falls through to the write check, so a failed conversion shows up as
            // MPOS_ERROR_WRITE.
            int ret = DEFEnum.MPOS_SUCCESS;
            byte[] printData = null;
            int writtenBytes = 0;

            MPosDebug.WriteLine("PrinterImplementation printBitmap : START");

            MPosDebug.WriteLine("PrinterImplementation printBitmap : width = " + width + ", alignment = " + alignment + ", threshold = " + threshold);
            MPosDebug.WriteLine("PrinterImplementation printBitmap : ditheringType = " + ditheringType + ", compressType = " + compressType);

            // if there is no connection with device?
            if ((!IsOpen) || _MPosConnection == null)
            {
                // device is not connected

                MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");

                return DEFEnum.MPOS_FAIL_NO_OPEN;
            }

            // checking parameters
            if (width == 0)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");

                return DEFEnum.MPOS_FAIL_INVALID_PARAMETER;
            }

            // checking type of image
            if ((!(platformImage is BitmapImage)) && (!(platformImage is WriteableBitmap)))
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : Type not supported");
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");

                return DEFEnum.MPOS_FAIL_INVALID_PARAMETER;
            }

            try
            {
                // check WriteableBitmap first
                if (platformImage is WriteableBitmap)
                {
                    // Dithering is enabled for every ditheringType except
                    // MPOS_PRINTER_BITMAP_DITHERING_NONE; the same rule is repeated in the
                    // BitmapImage branch.
                    bool isDithering = true;

                    if (ditheringType == DEFEnum.MPOS_PRINTER_BITMAP_DITHERING_NONE)
                    {
                        isDithering = false;
                    }

                    // A WriteableBitmap is handed over directly, so no stream or decoder is
                    // involved in this branch.
                    printData = await this.getPrintImageData(platformImage as WriteableBitmap, width, compressType, alignment, isDithering, threshold);
                }
                else if (platformImage is BitmapImage)
                {
                    // The BitmapImage is reopened from its UriSource rather than read from memory.
                    // If opening fails, the exception is caught below and printData stays null.
                    IRandomAccessStreamWithContentType bitmapImageStream = await RandomAccessStreamReference.CreateFromUri((platformImage as BitmapImage).UriSource).OpenReadAsync();

                    try
                    {
                        bool isDithering = true;

                        if (ditheringType == DEFEnum.MPOS_PRINTER_BITMAP_DITHERING_NONE)
                        {
                            isDithering = false;
                        }

                        // No decoder id is given here, so BitmapDecoder detects the format from
                        // the stream content.
                        BitmapDecoder decoder = await BitmapDecoder.CreateAsync(bitmapImageStream);

                        // This overload takes compressType, a fixed 50, alignment, threshold and
                        // isDithering, in that order.
                        printData = await getPrintImageData(decoder, width, compressType, 50, alignment, threshold, isDithering);
                    }
                    finally
                    {
                        // The finally block disposes the stream even when decoding or conversion
                        // throws.
                        if (bitmapImageStream != null)
                        {
                            bitmapImageStream.Dispose();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged without HResult mapping, and execution continues with
                // printData still null.
                MPosDebug.WriteLine("PrinterImplementation printBitmap : Exception = " + e.ToString());
            }

            // The write sits outside the try block, so an exception from writeAsync propagates to
            // the caller.
            if (printData != null)
            {
                writtenBytes = await _MPosConnection.writeAsync(DeviceID, printData, true, true, DEFEnum.MPOS_PRINTER_WRITE_TIME_DEFAULT);
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmap : written bytes = " + writtenBytes);

            MPosDebug.WriteLine("PrinterImplementation printBitmap : END");

            // if successful?
            ret = MPosResult.MPOS_SUCCESS;

            // checking printData is null
            if (((printData == null) || writtenBytes != printData.Length))
            {
                // This is reached when conversion produced nothing or writeAsync sent fewer bytes
                // than were converted.
                ret = DEFEnum.MPOS_ERROR_WRITE;
            }

            return ret;
        }
    }
}
