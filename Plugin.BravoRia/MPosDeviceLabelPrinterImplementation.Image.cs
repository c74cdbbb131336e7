/*
 * These methods build drawing commands for a label printer and send them to the open device
 * through _MPosConnection. drawCircle checks its size selection against MPosLabelCircle and clamps
 * its other arguments. It then formats a text command starting with "CD", appends CRLF, and writes
 * it as ASCII. Both drawImage overloads turn a WriteableBitmap into pixel data by trying six image
 * encoders in turn, then have MPosImagePrintCommand build an image command from that data and
 * write it with CRLF appended. Each method needs IsOpen to be true and returns an MPosResult code,
 * where a written length of zero or less becomes MPOS_FAIL_WRITE.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.UI.Xaml.Media.Imaging;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// The open check runs before any argument check, so a call on a closed device returns
        /// MPOS_FAIL_NO_OPEN even when sizeSelection is invalid.
        /// </summary>
        public async Task<int> drawCircle(int startPosX, int startPosY, int sizeSelection, int multiplier)
        {
            int result = MPosResult.MPOS_FAIL;

            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : startPosX = " + startPosX.ToString() + ", startPosY = " + startPosY.ToString() + ", sizeSelection = " + sizeSelection.ToString() + ", multiplier = " + multiplier.ToString());

            if (this.IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            //allow value : (MPosLabelCircle)Enum.GetValues(typeof(MPosLabelCircle))
            var checkSizeSelection = Enum.GetValues(typeof(MPosLabelCircle)).Cast<int>().Any(x => x == sizeSelection);
            // Only an exact value of an MPosLabelCircle member is accepted, compared through
            // Cast<int>. Any other number returns MPOS_FAIL_INVALID_PARAMETER before anything is
            // written.
            if (!checkSizeSelection)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation drawCircle : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            //1 step X
            if (startPosX < 0)
            {
                // Negative coordinates are clamped to 0 rather than rejected. There is no upper
                // bound, so large values are sent unchanged.
                startPosX = 0;
            }

            //1 step Y
            if (startPosY < 0)
            {
                startPosY = 0;
            }

            //multiplier
            if (multiplier < 1)
            {
                // The multiplier is clamped into the range 1 to 4, so 0 becomes 1 and 7 becomes 4.
                multiplier = 1;
            }
            if (multiplier > 4)
            {
                multiplier = 4;
            }

            //make command
            String printCommand = "CD";
            // The fields are joined with commas and no spaces. For example, startPosX 10,
            // startPosY 20, sizeSelection 1 (if 1 is a member) and multiplier 2 give
            // "CD10,20,1,2".
            printCommand = printCommand + startPosX.ToString() + ",";
            printCommand = printCommand + startPosY.ToString() + ",";
            printCommand = printCommand + sizeSelection.ToString() + ",";
            printCommand = printCommand + multiplier.ToString();

            // Only the returned byte count decides the result. A count of zero or less gives
            // MPOS_FAIL_WRITE, and anything positive gives MPOS_SUCCESS.
            int writeLength = await _MPosConnection.writeAsync(this.DeviceID, Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation drawCircle : written bytes = " + writeLength);
            MPosDebug.WriteLine("PrinterImplementation drawCircle : END");

            if (writeLength <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }

            result = MPosResult.MPOS_SUCCESS;

            return result;
        }

        /// <summary>
        /// Overload taking brightness and two flags. A brightness of 0 or less is replaced by 50.
        /// isCompress chooses the RLE builder over the uncompressed LD builder, and 128 is passed
        /// in the argument slot that the other overload fills with threshold. Exceptions are caught
        /// and logged, and only two HResult values are rethrown.
        /// </summary>
        public async Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width, int brightness, bool isDithering, bool isCompress)
        {
            int result = MPosResult.MPOS_FAIL;

            try
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : START");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : brightness = " + brightness.ToString() + ", startPosX = " + startPosX.ToString() + ", startPosY = " + startPosY.ToString());

                if (this.IsOpen == false)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_NO_OPEN");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

                    return MPosResult.MPOS_FAIL_NO_OPEN;
                }

                //check
                WriteableBitmap writeableBitmap = bitmapSrc as WriteableBitmap;
                // The `as` cast turns null, or any object that is not a WriteableBitmap, into
                // MPOS_FAIL_INVALID_PARAMETER.
                if (writeableBitmap == null)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

                    return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
                }
                // Only a width of exactly zero is rejected here. A negative width is passed on to
                // getResizedPixelData.
                if (width == 0)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

                    return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
                }

                // support 6 file-formats
                uint[] originalSize = new uint[2] { 0, 0 };
                byte[] rawData = null;
                byte[] imageData = null;
                // The two entries of originalSize are later passed as the width and height
                // arguments of the command builder. The array is handed to getResizedPixelData,
                // and the builders read its entries after that call returns.
                Guid encoderID = BitmapEncoder.BmpEncoderId;
                Guid decoderID = BitmapDecoder.BmpDecoderId;
                StorageFile imageFile = null;
                // Formats are tried in a fixed order: BMP, PNG, JPEG, GIF, TIFF, then JPEG XR. The
                // encoder and decoder of each pair always match. The loop stops at the first
                // format that yields non-null pixel data.
                for (int requestIndex = 0; requestIndex < 6; requestIndex++)
                {
                    switch (requestIndex)
                    {
                        case 0:
                            encoderID = BitmapEncoder.BmpEncoderId;
                            decoderID = BitmapDecoder.BmpDecoderId;
                            break;
                        case 1:
                            encoderID = BitmapEncoder.PngEncoderId;
                            decoderID = BitmapDecoder.PngDecoderId;
                            break;
                        case 2:
                            encoderID = BitmapEncoder.JpegEncoderId;
                            decoderID = BitmapDecoder.JpegDecoderId;
                            break;
                        case 3:
                            encoderID = BitmapEncoder.GifEncoderId;
                            decoderID = BitmapDecoder.GifDecoderId;
                            break;
                        case 4:
                            encoderID = BitmapEncoder.TiffEncoderId;
                            decoderID = BitmapDecoder.TiffDecoderId;
                            break;
                        case 5:
                            encoderID = BitmapEncoder.JpegXREncoderId;
                            decoderID = BitmapDecoder.JpegXRDecoderId;
                            break;
                    }

                    // If the encoder produces no file, this format is skipped. rawData is still
                    // null at that point, because a non-null value would already have ended the
                    // loop.
                    imageFile = await MPosImagePrintCommand.writeableBitmapToStorageFile(writeableBitmap, encoderID);

                    if (imageFile != null)
                    {
                        // get pixel-data
                        rawData = await MPosImagePrintCommand.getResizedPixelData(imageFile, decoderID, width, originalSize);

                        // The temporary file is deleted right after its pixels are read, before
                        // the next format is tried. deleteTempImageFile takes no argument, so the
                        // helper locates the file itself.
                        imageFile = null;
                        await MPosImagePrintCommand.deleteTempImageFile();
                    }

                    if (rawData != null)
                    {
                        break;
                    }
                }

                // If all six formats fail, nothing is written and the method returns MPOS_FAIL.
                if (rawData != null)
                {
                    if (isCompress == true)
                    {
                        // Brightness example: -5 or 0 is sent as 50, and 70 is sent as 70. The RLE
                        // and LD builders take the same arguments, so only the choice of builder
                        // changes.
                        imageData = MPosImagePrintCommand.getLabelRleCmd(rawData, (uint)startPosX, (uint)startPosY, originalSize[0], originalSize[1], (uint)(brightness > 0 ? brightness : 50), isDithering, 128);
                    }
                    else
                    {
                        imageData = MPosImagePrintCommand.getLabelLDCmd(rawData, (uint)startPosX, (uint)startPosY, originalSize[0], originalSize[1], (uint)(brightness > 0 ? brightness : 50), isDithering, 128);
                    }

                    // If the builder returns null, nothing is written and the result stays
                    // MPOS_FAIL.
                    if (imageData != null)
                    {
                        // CRLF is appended after the binary image command, the same way drawCircle
                        // ends its text command.
                        byte[] writeData = MPosByteArrayHelper.concat(imageData, Encoding.ASCII.GetBytes("\r\n"));

                        int writeLength = await _MPosConnection.writeAsync(this.DeviceID, writeData, true, true, 3000);
                        MPosDebug.WriteLine("PrinterImplementation drawImage : written bytes = " + writeLength);
                        MPosDebug.WriteLine("PrinterImplementation drawImage : END");

                        // Zero or fewer bytes written gives MPOS_FAIL_WRITE. Any positive count is
                        // treated as success, even if it is shorter than writeData.
                        if (writeLength <= 0)
                        {
                            result = MPosResult.MPOS_FAIL_WRITE;
                        }
                        else
                        {
                            result = MPosResult.MPOS_SUCCESS;
                        }

                        //releases memory
                        imageData = null;
                    }

                    //releases memory
                    rawData = null;
                }

                //releases memory
                originalSize = null;
                rawData = null;
                encoderID = default(Guid);
                decoderID = default(Guid);
            }
            catch (Exception ex)
            {
                // HResult is a negative int for failure codes, so the "X2" format prints all eight
                // hex digits, not just two.
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : Exception Code = 0x" + ex.HResult.ToString("X2"));
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : Exception = " + ex.ToString());
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

                // Only these two HResult values propagate to the caller. Any other exception is
                // logged and swallowed, and the method returns the result reached so far, which is
                // MPOS_FAIL unless the write had already finished.
                if (ex.HResult == unchecked((int)(0x80070005)))
                {
                    throw;
                }

                if (ex.HResult == unchecked((int)(0x80070002)))
                {
                    throw;
                }
            }

            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

            return result;
        }

        /// <summary>
        /// Overload taking threshold and numeric type codes. Brightness is fixed at 50, and
        /// threshold goes directly into the builder argument slot where the other overload passes
        /// 128. Validation, the format-trial loop, the write and the exception handling match the
        /// bool overload.
        /// </summary>
        public async Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width, int threshold, int ditheringType, int compressType)
        {
            int result = MPosResult.MPOS_FAIL;

            try
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : START");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : threshold = " + threshold.ToString() + ", startPosX = " + startPosX.ToString() + ", startPosY = " + startPosY.ToString());

                if (this.IsOpen == false)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_NO_OPEN");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

                    return MPosResult.MPOS_FAIL_NO_OPEN;
                }

                //check
                WriteableBitmap writeableBitmap = bitmapSrc as WriteableBitmap;
                if (writeableBitmap == null)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

                    return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
                }
                // As in the other overload, only a width of exactly zero is rejected.
                if (width == 0)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : MPOS_FAIL_INVALID_PARAMETER");
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

                    return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
                }

                // support 6 file-formats
                uint[] originalSize = new uint[2] { 0, 0 };
                byte[] rawData = null;
                byte[] imageData = null;
                Guid encoderID = BitmapEncoder.BmpEncoderId;
                Guid decoderID = BitmapDecoder.BmpDecoderId;
                StorageFile imageFile = null;
                // This trial loop is the same as in the bool overload: the first of the six
                // encoder and decoder pairs that yields pixel data wins, and each temporary file
                // is deleted after reading.
                for (int requestIndex = 0; requestIndex < 6; requestIndex++)
                {
                    switch (requestIndex)
                    {
                        case 0:
                            encoderID = BitmapEncoder.BmpEncoderId;
                            decoderID = BitmapDecoder.BmpDecoderId;
                            break;
                        case 1:
                            encoderID = BitmapEncoder.PngEncoderId;
                            decoderID = BitmapDecoder.PngDecoderId;
                            break;
                        case 2:
                            encoderID = BitmapEncoder.JpegEncoderId;
                            decoderID = BitmapDecoder.JpegDecoderId;
                            break;
                        case 3:
                            encoderID = BitmapEncoder.GifEncoderId;
                            decoderID = BitmapDecoder.GifDecoderId;
                            break;
                        case 4:
                            encoderID = BitmapEncoder.TiffEncoderId;
                            decoderID = BitmapDecoder.TiffDecoderId;
                            break;
                        case 5:
                            encoderID = BitmapEncoder.JpegXREncoderId;
                            decoderID = BitmapDecoder.JpegXRDecoderId;
                            break;
                    }

                    imageFile = await MPosImagePrintCommand.writeableBitmapToStorageFile(writeableBitmap, encoderID);

                    if (imageFile != null)
                    {
                        // get pixel-data
                        rawData = await MPosImagePrintCommand.getResizedPixelData(imageFile, decoderID, width, originalSize);

                        imageFile = null;
                        await MPosImagePrintCommand.deleteTempImageFile();
                    }

                    if (rawData != null)
                    {
                        break;
                    }
                }

                if (rawData != null)
                {
                    bool isDithering = true;
                    // Only 0 turns dithering off. Any other ditheringType value, negative ones
                    // included, leaves it on.
                    if (ditheringType == 0)
                    {
                        isDithering = false;
                    }
                    // compressType 1 selects RLE and 2 selects LZMA. Every other value, including
                    // 0 and out-of-range numbers, falls through to the uncompressed LD command
                    // instead of being rejected.
                    if (compressType == 1)    // RLE
                    {
                        imageData = MPosImagePrintCommand.getLabelRleCmd(rawData, (uint)startPosX, (uint)startPosY, originalSize[0], originalSize[1], 50, isDithering, threshold);
                    }
                    else
                    {
                        if (compressType == 2)    // LZMA
                        {
                            // LZMA is offered only in this overload. The bool overload can choose
                            // only between RLE and LD.
                            imageData = MPosImagePrintCommand.getLabelLZMACmd(rawData, (uint)startPosX, (uint)startPosY, originalSize[0], originalSize[1], 50, isDithering, threshold);
                        }
                        else    // no compress
                        {
                            imageData = MPosImagePrintCommand.getLabelLDCmd(rawData, (uint)startPosX, (uint)startPosY, originalSize[0], originalSize[1], 50, isDithering, threshold);
                        }
                    }

                    // If the chosen builder returns null, nothing is written and MPOS_FAIL is
                    // returned.
                    if (imageData != null)
                    {
                        byte[] writeData = MPosByteArrayHelper.concat(imageData, Encoding.ASCII.GetBytes("\r\n"));

                        int writeLength = await _MPosConnection.writeAsync(this.DeviceID, writeData, true, true, 3000);
                        MPosDebug.WriteLine("PrinterImplementation drawImage : written bytes = " + writeLength);
                        MPosDebug.WriteLine("PrinterImplementation drawImage : END");

                        // Zero or fewer bytes written gives MPOS_FAIL_WRITE, and any positive
                        // count gives MPOS_SUCCESS.
                        if (writeLength <= 0)
                        {
                            result = MPosResult.MPOS_FAIL_WRITE;
                        }
                        else
                        {
                            result = MPosResult.MPOS_SUCCESS;
                        }

                        //releases memory
                        imageData = null;
                    }

                    //releases memory
                    rawData = null;
                }

                //releases memory
                originalSize = null;
                rawData = null;
                encoderID = default(Guid);
                decoderID = default(Guid);
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : Exception Code = 0x" + ex.HResult.ToString("X2"));
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : Exception = " + ex.ToString());
                MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

                // These are the same two rethrown HResult values as in the bool overload. Every
                // other exception ends the method with the result reached so far, normally
                // MPOS_FAIL.
                if (ex.HResult == unchecked((int)(0x80070005)))
                {
                    throw;
                }

                if (ex.HResult == unchecked((int)(0x80070002)))
                {
                    throw;
                }
            }

            MPosDebug.WriteLine("LabelPrinterImplementation drawImage : END");

            return result;
        }
    }
}
