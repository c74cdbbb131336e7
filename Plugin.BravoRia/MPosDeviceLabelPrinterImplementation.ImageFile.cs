/*
 * Turns an image file into a label-printer drawing command and writes it to the open device. Two
 * overloads share one pipeline. Each checks that the connection is open, picks a Windows imaging
 * decoder from the extension in the path and rejects a zero width. It then loads the file, gets
 * resized pixel data from MPosImagePrintCommand and passes it to one of that class's command
 * builders. The command gets a CRLF appended and is sent through _MPosConnection to DeviceID, and
 * the returned byte count decides between MPOS_SUCCESS and MPOS_FAIL_WRITE.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace Plugin.BravoRia
{
    partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        #region MPosController Label Printer

        
        /// <summary>
        /// Draws an image file at (startPosX, startPosY) scaled to width, using the RLE builder
        /// when isCompress is true and the uncompressed LD builder otherwise, with the threshold
        /// fixed at 128. It returns an MPosResult code, but an unsupported extension and the two
        /// HResults rethrown below surface as exceptions instead.
        /// </summary>
        public async Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width, int brightness, bool isDithering, bool isCompress)
        {
            #region DebugMessage
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : filePath = " + filePath +
                                       ", brightness = " + brightness.ToString() +
                                       ", startPosX = " + startPosX.ToString() + 
                                       ", startPosY = " + startPosY.ToString());
            #endregion DebugMessage

            // Stays MPOS_FAIL unless a write completes, so a null command or a swallowed exception
            // both return this value.
            int ret = MPosResult.MPOS_FAIL;

            #region Check Parameter
            // Checked first, so a closed device returns MPOS_FAIL_NO_OPEN even when the path is
            // null or has an unsupported extension.
            if (false == IsOpen)
            {
                #region DebugMessage
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
                #endregion DebugMessage
            }

            Guid decoderId;

            // Matching uses an upper-cased copy, so '.jpg' and '.Jpg' both select JPEG. The checks
            // run in order and the first extension found anywhere in the path wins; for example,
            // 'LOGO.PNG.BMP' picks the PNG decoder. A null filePath throws here, outside the try,
            // and reaches the caller.
            string tmpFilePath = filePath.ToUpper();
            if (tmpFilePath.Contains(".JPG"))
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
            else if (tmpFilePath.Contains(".JPEG"))
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
            else if (tmpFilePath.Contains(".GIF"))
                    decoderId = Windows.Graphics.Imaging.BitmapDecoder.GifDecoderId;
            else if (tmpFilePath.Contains(".PNG"))
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.PngDecoderId;
            else if (tmpFilePath.Contains(".BMP"))
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
            else
            {
                #region DebugMessage
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                // This throw comes before the try block, so the catch below never sees it and it
                // reaches the caller instead of becoming a result code.
                throw new Exception("NOT SUPPORTED IMAGE TYPE");
                #endregion DebugMessage
            }

            // Only exactly zero is rejected; any other width goes on to getResizedPixelData
            // unchanged.
            if (width == 0)
            {
                #region DebugMessage
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
                #endregion DebugMessage
            }
            #endregion Check Parameter
            try
            {

                // The URI schemes are tested against the original, case-sensitive path.
                // Application URIs are resolved with GetFileFromApplicationUriAsync, and anything
                // else is treated as a file system path.
                var file = filePath.Contains("ms-appx:///") || filePath.Contains("ms-appdata:///")
                            || filePath.Contains("ms-appx-web:///") ? await Windows.Storage.StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath)) :
                            await Windows.Storage.StorageFile.GetFileFromPathAsync(filePath);

                // Output slots filled by getResizedPixelData. The two values it writes are passed
                // to the command builder right after the start position, so the array needs two
                // elements before that call.
                uint[] arrSizeOut = new uint[2];
                byte[] TargetCmd = null;

                var destPixelData = await MPosImagePrintCommand.getResizedPixelData(file, decoderId, width, arrSizeOut);

                if (isCompress)
                {
                    // A zero or negative brightness falls back to 50, and positive values pass
                    // through: brightness 0 sends 50, while brightness 70 sends 70.
                    TargetCmd = MPosImagePrintCommand.getLabelRleCmd(destPixelData, (UInt32)startPosX, (UInt32)startPosY, arrSizeOut[0], arrSizeOut[1], (UInt32)(brightness > 0 ? brightness : 50), isDithering, 128);
                }
                else
                {
                    TargetCmd = MPosImagePrintCommand.getLabelLDCmd(destPixelData, (UInt32)startPosX, (UInt32)startPosY, arrSizeOut[0], arrSizeOut[1], (UInt32)(brightness > 0 ? brightness : 50), isDithering, 128);
                }

                // When the builder returns null, nothing is sent and ret keeps MPOS_FAIL.
                if (TargetCmd != null)
                {
                    // The CRLF is joined to the image command so both go out in a single write.
                    byte[] command = Abstractions.MPosByteArrayHelper.concat(new[] { TargetCmd, Encoding.ASCII.GetBytes("\r\n") });
                    var writtenBytes = await _MPosConnection.writeAsync(DeviceID, command, true, true, 3000);

                    #region DebugMessage
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : written bytes = " + writtenBytes.ToString());
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                    #endregion DebugMessage

                    // Zero or negative counts map to MPOS_FAIL_WRITE, and any positive count
                    // counts as success without being compared to command.Length.
                    if (writtenBytes <= 0)
                    {
                        ret = MPosResult.MPOS_FAIL_WRITE;
                    }
                    else
                    {
                        ret = MPosResult.MPOS_SUCCESS;
                    }
                }
                arrSizeOut = null;
            }
            catch (Exception ex)
            {
                #region DebugMessage
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : Exception Code = 0x" + ex.HResult.ToString("X2"));
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : Exception = " + ex);
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                #endregion DebugMessage

                // Only the two HResults checked here are rethrown. Any other exception, for
                // example from decoding or writing, is logged and dropped, and the method falls
                // through to return ret.
                if (-2147024891 == ex.HResult) // E_ACCESSDENIED.
                {
                    throw ex;
                }
                else if (-2147024894 == ex.HResult)
                {
                    // ERROR_FILE_NOT_FOUND.
                    throw ex;
                }
            }

            #region DebugMessage
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
            #endregion DebugMessage

            return ret;
        }

        /// <summary>
        /// Generates an image print command from a file and sends it to the device.
        /// </summary>
        /// <param name="filePath">Path or application URI of the image file.</param>
        /// <param name="threshold">Value between 0 and 255 to Mono conversion.</param>
        /// <param name="startPosX">X Position where draw Image in device.</param>
        /// <param name="startPosY">Y Position where draw Image in device</param>
        /// <param name="width">Target width</param>
        /// <param name="ditheringType">0 disables dithering.</param>
        /// <param name="compressType">1 for RLE, 2 for LZMA, otherwise uncompressed.</param>
        /// <returns></returns>
        public async Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width, int threshold, int ditheringType, int compressType)
        {
            #region DebugMessage
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : filePath = " + filePath +
                                       ", threshold = " + threshold.ToString() +
                                       ", startPosX = " + startPosX.ToString() +
                                       ", startPosY = " + startPosY.ToString());
            #endregion DebugMessage

            int ret = MPosResult.MPOS_FAIL;

            #region Check Parameter
            if (false == IsOpen)
            {
                #region DebugMessage
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
                #endregion DebugMessage
            }

            Guid decoderId;
            string tmpFilePath = filePath.ToUpper();
            // This is the same ordered extension match as in the boolean overload: the first entry
            // found anywhere in the upper-cased path decides the decoder.
            if (tmpFilePath.Contains(".JPG"))
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
            else if (tmpFilePath.Contains(".JPEG"))
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.JpegDecoderId;
            else if (tmpFilePath.Contains(".GIF"))
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.GifDecoderId;
            else if (tmpFilePath.Contains(".PNG"))
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.PngDecoderId;
            else if (tmpFilePath.Contains(".BMP"))
                decoderId = Windows.Graphics.Imaging.BitmapDecoder.BmpDecoderId;
            else
            {
                #region DebugMessage
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                throw new Exception("NOT SUPPORTED IMAGE TYPE");
                #endregion DebugMessage
            }

            // As in the other overload, only a width of exactly zero is refused here.
            if (width == 0)
            {
                #region DebugMessage
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
                #endregion DebugMessage
            }
            #endregion Check Parameter
            try
            {
                // Application URI schemes are detected on the original path; any other string goes
                // to GetFileFromPathAsync.
                var file = filePath.Contains("ms-appx:///") || filePath.Contains("ms-appdata:///")
                            || filePath.Contains("ms-appx-web:///") ? await Windows.Storage.StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath)) :
                            await Windows.Storage.StorageFile.GetFileFromPathAsync(filePath);

                uint[] arrSizeOut = new uint[2];
                byte[] TargetCmd = null;

                var destPixelData = await MPosImagePrintCommand.getResizedPixelData(file, decoderId, width, arrSizeOut);

                // Any ditheringType other than 0 turns dithering on; for example, 1 and 5 behave
                // the same.
                bool isDithering = true;
                if (ditheringType == 0)
                {
                    isDithering = false;
                }

                // Compression codes other than 1 and 2, such as 0 or 3, fall through to the
                // uncompressed LD builder. Unlike the boolean overload, brightness is fixed at 50
                // here and threshold is passed to each builder as given, with no range check.
                if (compressType == 1)
                {
                    TargetCmd = MPosImagePrintCommand.getLabelRleCmd(destPixelData, (UInt32)startPosX, (UInt32)startPosY, arrSizeOut[0], arrSizeOut[1], 50, isDithering, threshold);
                }
                else if (compressType == 2)
                {
                    TargetCmd = MPosImagePrintCommand.getLabelLZMACmd(destPixelData, (UInt32)startPosX, (UInt32)startPosY, arrSizeOut[0], arrSizeOut[1], 50, isDithering, threshold);
                }
                else
                {
                    TargetCmd = MPosImagePrintCommand.getLabelLDCmd(destPixelData, (UInt32)startPosX, (UInt32)startPosY, arrSizeOut[0], arrSizeOut[1], 50, isDithering, threshold);
                }

                if (TargetCmd != null)
                {
                    byte[] command = Abstractions.MPosByteArrayHelper.concat(new[] { TargetCmd, Encoding.ASCII.GetBytes("\r\n") });
                    // This uses the same write and result mapping as the boolean overload: a
                    // positive byte count gives MPOS_SUCCESS, and anything else gives
                    // MPOS_FAIL_WRITE.
                    var writtenBytes = await _MPosConnection.writeAsync(DeviceID, command, true, true, 3000);

                    #region DebugMessage
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : written bytes = " + writtenBytes.ToString());
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                    #endregion DebugMessage

                    if (writtenBytes <= 0)
                    {
                        ret = MPosResult.MPOS_FAIL_WRITE;
                    }
                    else
                    {
                        ret = MPosResult.MPOS_SUCCESS;
                    }
                }
                arrSizeOut = null;
            }
            catch (Exception ex)
            {
                #region DebugMessage
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : Exception Code = 0x" + ex.HResult.ToString("X2"));
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : Exception = " + ex);
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
                #endregion DebugMessage

                // As above, only these two HResults propagate. Other exceptions are logged and
                // swallowed, leaving ret at whatever it held when the exception occurred.
                if (-2147024891 == ex.HResult) // E_ACCESSDENIED.
                {
                    throw ex;
                }
                else if (-2147024894 == ex.HResult)
                {
                    // ERROR_FILE_NOT_FOUND.
                    throw ex;
                }
            }

            #region DebugMessage
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageFile : END");
            #endregion DebugMessage

            return ret;
        }

        #endregion MPosController Label Printer
    }
}
