/*
 * Turns an image given as Base64 text, or one page of a PDF file, into label printer image
 * commands and sends them over the device connection. drawImageWithBase64 decodes the bytes into a
 * bitmap, scales it to the requested width while keeping the aspect ratio, and extracts BGRA
 * pixels. It then builds an RLE or uncompressed command, appends CR LF and writes it to the
 * device. storeImageDataWithBase64 maps integer flags onto that method, while drawPDFFile renders
 * one page to a WriteableBitmap and hands it to drawImage. Each public path returns an MPos result
 * code that starts as a failure, and the printer must be open before any data is sent.
 */
using System;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Graphics.Display;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Media.Imaging;
using Windows.UI.Xaml.Shapes;
using Plugin.BravoRia.Abstractions;
using Windows.Graphics.Imaging;
using Windows.Data.Pdf;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Print image stored on the file using Base64 encoding
        /// </summary>
        /// <param name="base64String">Base64 encoding image data</param>
        /// <param name="xPos">x-direction printing position in dot</param>
        /// <param name="yPos">y-direction printing position in dot</param>
        /// <param name="width">Printing width in dot</param>
        /// <param name="brightness">Brightness of the printing</param>
        /// <param name="isDithering">Image halftone type</param>
        /// <param name="isCompress">RLE compression or not</param>
        /// <returns></returns>
        public async Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width, int brightness, bool isDithering, bool isCompress)
        {
            // Stays MPOS_FAIL unless the whole command is written, so bad Base64, undecodable
            // image data, null pixel data, a null command or a short write all return this value.
            int result = MPosResult.MPOS_FAIL;

            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : brightness = " + brightness + ", xPos = " + xPos + ", yPos = " + yPos + ", width = " + width);
            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : isCompress = " + isCompress + ", base64String.Length = " + base64String.Length + ", isDithering = " + isDithering);

            // Checked before any decoding, so a closed printer returns MPOS_FAIL_NO_OPEN without
            // parsing the Base64 text.
            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : END");
                result = MPosResult.MPOS_FAIL_NO_OPEN;
            }
            else
            {
                try
                {
                    // The decoded bytes go into an in-memory stream because BitmapDecoder reads
                    // from a random-access stream, not from a byte array.
                    var stream = new InMemoryRandomAccessStream();
                    using var dw = new global::Windows.Storage.Streams.DataWriter(stream);

                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : FromBase64String");
                    // Convert.FromBase64String throws FormatException on malformed text; the catch
                    // below logs it and the method returns MPOS_FAIL.
                    dw.WriteBytes(Convert.FromBase64String(base64String));

                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : StoreAsync");
                    // StoreAsync commits the writer's buffered bytes to the stream; until then the
                    // stream holds none of the image data.
                    await dw.StoreAsync();

                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : CreateAsync");
                    // Writing leaves the stream position at the end, so it is rewound so that the
                    // decoder starts at the first byte.
                    stream.Seek(0);
                    var decoder = await BitmapDecoder.CreateAsync(stream);

                    var softwareBitmap = await decoder.GetSoftwareBitmapAsync();
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : PixelHeight = " + softwareBitmap.PixelHeight + ", PixelWidth = " + softwareBitmap.PixelWidth);

                    byte[] data = null;
                    uint resizeWidth = 0;
                    uint resizeHeight = 0;

                    // Any negative width, including -2, keeps the decoded image size unchanged.
                    if ((width == -2) || (width < 0))
                    {
                        resizeWidth = decoder.PixelWidth;
                        resizeHeight = decoder.PixelHeight;
                    }
                    else
                    {
                        // Height is scaled with unsigned integer math, multiplying before
                        // dividing, so the result truncates: a 600x400 image with width 300 gives
                        // 400*300/600 = 200 rows, and width 301 gives 200 as well.
                        resizeWidth = Convert.ToUInt32(width);
                        resizeHeight = decoder.PixelHeight * resizeWidth / decoder.PixelWidth;
                    }

                    // The transform makes the decoder scale while it extracts the pixels, so the
                    // buffer arrives at resizeWidth by resizeHeight.
                    BitmapTransform transform = new BitmapTransform();
                    transform.ScaledWidth = resizeWidth;
                    transform.ScaledHeight = resizeHeight;

                    MPosDebug.WriteLine("getResizedPixelData : PixelWidth = " + decoder.PixelWidth + ", PixelHeight = " + decoder.PixelHeight);
                    MPosDebug.WriteLine("getResizedPixelData : resizeWidth = " + resizeWidth + ", resizeHeight = " + resizeHeight);

                    // Bgra8 gives four bytes per pixel in B, G, R, A order, so a 300x200 result is
                    // 240000 bytes. EXIF orientation and color profiles are ignored, which means
                    // pixels come out exactly as they are stored in the file.
                    var pixelData = await decoder.GetPixelDataAsync(
                        BitmapPixelFormat.Bgra8, // WriteableBitmap uses BGRA format 
                        BitmapAlphaMode.Straight,
                        transform,
                        ExifOrientationMode.IgnoreExifOrientation,
                        ColorManagementMode.DoNotColorManage
                    );

                    if (pixelData != null)
                    {
                        // An array containing the decoded image data, which could be modified before being displayed 
                        byte[] sourcePixels = pixelData.DetachPixelData();

                        // Both builders receive the same arguments; a brightness of zero or below
                        // is replaced by 50. The scaled size is read back from the transform, so
                        // it matches the pixel buffer.
                        if (isCompress == true)
                        {
                            data = MPosImagePrintCommand.getLabelRleCmd(sourcePixels, (uint)xPos, (uint)yPos, transform.ScaledWidth, transform.ScaledHeight, (uint)(brightness > 0 ? brightness : 50), isDithering, 128);
                        }
                        else
                        {
                            data = MPosImagePrintCommand.getLabelLDCmd(sourcePixels, (uint)xPos, (uint)yPos, transform.ScaledWidth, transform.ScaledHeight, (uint)(brightness > 0 ? brightness : 50), isDithering, 128);
                        }

                        // A null command from the builder skips the write, and result remains
                        // MPOS_FAIL.
                        if (data != null)
                        {
                            // CR LF is appended after the image command, so the byte count checked
                            // below includes these two extra bytes.
                            byte[] dataToSend = MPosByteArrayHelper.concat(data, System.Text.Encoding.ASCII.GetBytes("\r\n"));
                            // Sends to DeviceID with a 3000 timeout; success requires that the
                            // number of written bytes equals the full length of dataToSend.
                            int written = await _MPosConnection.writeAsync(DeviceID, dataToSend, true, true, 3000);
                            MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : written bytes = " + written + ", dataToSend = " + dataToSend.Length);

                            if (written == dataToSend.Length)
                            {
                                result = MPosConstants.MPOS_SUCCESS;
                            }

                            dataToSend = null;
                        }
                    }

                    softwareBitmap = null;
                    decoder = null;
                    transform = null;
                }
                catch (Exception e)
                {
                    // Every exception on this path, from decoding, scaling or writing, is only
                    // logged, so the caller sees MPOS_FAIL.
                    MPosDebug.WriteLine("LabelPrinterImplementation drawImageWithBase64 : ex = " + e.Message);
                }
            }

            return result;
        }

        /// <summary>
        /// Draw image on the image buffer using Base64
        /// </summary>
        /// <param name="base64String">Base64 encoding image data</param>
        /// <param name="xPos">x-direction printing position in dot</param>
        /// <param name="yPos">y-direction printing position in dot</param>
        /// <param name="width">Printing width in dot</param>
        /// <param name="brightness">Brightness of the printing</param>
        /// <param name="ditheringType">Image halftone type</param>
        /// <param name="compressType">RLE compression or not</param>
        /// <returns></returns>
        async Task<int> storeImageDataWithBase64(  string base64String,
                                            int xPos,
                                            int yPos,
                                            int width,
                                            int brightness,
                                            int ditheringType,
                                            int compressType)
        {
            // Only the value 1 turns dithering or compression on; 0, 2 or any other value means
            // off. drawPDFFile instead treats every nonzero value as on.
            return await drawImageWithBase64(base64String, xPos, yPos, width, brightness, ditheringType == 1, compressType == 1);
        }

        /// <summary>
        /// Chage the pdf file to bitmap and draw image
        /// </summary>
        /// <param name="filePath">Path of the file to be printed</param>
        /// <param name="pageNumber">Page to be printed</param>
        /// <param name="xPos">x-direction printing position in dot</param>
        /// <param name="yPos">y-direction printing position in dot</param>
        /// <param name="width">Printing width in dot</param>
        /// <param name="ditheringType">Image halftone type</param>
        /// <param name="compressType">RLE compression or not</param>
        /// <returns></returns>
        async Task<int> drawPDFFile(string filePath, int pageNumber, int xPos, int yPos, int width, int ditheringType, int compressType)
        {
            // Stays MPOS_FAIL unless drawImage reports success or the catch maps a known HRESULT.
            int result = MPosResult.MPOS_FAIL;

            MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : START");
            MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : filePath = " + filePath);

            // Unlike drawImageWithBase64, this path also rejects a null connection and returns
            // MPOS_FAIL_NO_OPEN in that case.
            if ((IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : END");
                result = MPosResult.MPOS_FAIL_NO_OPEN;
            }
            else
            {
                try
                {
                    // A path the app may not read, or a file that does not exist, raises an
                    // exception here whose HRESULT the catch turns into a specific result code.
                    StorageFile file = await StorageFile.GetFileFromPathAsync(filePath);
                    using IRandomAccessStreamWithContentType fileStream = await file.OpenReadAsync();

                    PdfDocument document = await PdfDocument.LoadFromFileAsync(file);

                    // Page numbers are zero-based and clamped into range: a negative value prints
                    // the first page, and in a three-page document 5 becomes 2, the last page.
                    if (pageNumber <= 0)
                    {
                        pageNumber = 0;
                    }
                    if (pageNumber >= document.PageCount)
                    {
                        pageNumber = (int)document.PageCount - 1;
                    }

                    using PdfPage page = document.GetPage((uint)pageNumber);
                    // The bitmap is sized from the page size, with fractional parts truncated by
                    // the int casts.
                    WriteableBitmap wb = new WriteableBitmap((int)page.Size.Width, (int)page.Size.Height);

                    using (var stream = new InMemoryRandomAccessStream())
                    {
                        // RenderToStreamAsync writes an encoded image of the page into the stream,
                        // and SetSourceAsync then loads that image into wb, so both calls must
                        // finish before drawImage reads the bitmap.
                        await page.RenderToStreamAsync(stream);
                        await wb.SetSourceAsync(stream);
                        // Brightness is fixed at 30 for PDF pages, and any nonzero dithering or
                        // compression type enables the option.
                        result = await this.drawImage(wb, xPos, yPos, width, 30, ditheringType != 0, compressType != 0);
                    }

                    // A failure is only logged here; the result from drawImage is returned
                    // unchanged.
                    if (result != MPosConstants.MPOS_SUCCESS)
                    {
                        MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : drawImage failed, break the loop");
                    }

                    wb = null;
                }
                catch (Exception e)
                {
                    MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : Exception Code = 0x" + e.HResult.ToString("X2"));
                    MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : Exception = " + e.ToString());
                    MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : END");


                    // UnauthorizedAccessException
                    if (e.HResult == unchecked((int)0x80070005))
                    {
                        result = MPosResult.MPOS_FAIL_NO_PERMISSION;
                        MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : UnauthorizedAccessException");
                    }

                    // FileNotFoundException
                    if (e.HResult == unchecked((int)0x80070002))
                    {
                        MPosDebug.WriteLine("LabelPrinterImplementation drawPDFFile : FileNotFoundException");
                        result = MPosResult.MPOS_FAIL_FILE_NOT_FOUND;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Forwards every argument to the other _drawText overload, inserting false as the extra
        /// flag just before rightToLeft, and returns that call's result unchanged.
        /// </summary>
        async Task<int> _drawText(      char fontSelection,
                                        int rotation,
                                        int alignment,
                                        string data,
                                        int xPos,
                                        int yPos,
                                        int fontWidth,
                                        int fontHeight,
                                        int rightSpace,
                                        bool reverse,
                                        bool bold,
                                        bool rightToLeft)
        {
            int result = MPosConstants.MPOS_SUCCESS;

            result = await _drawText(fontSelection, rotation, alignment, data, xPos, yPos, fontWidth, fontHeight, rightSpace, reverse, bold, false, rightToLeft);

            return result;
        }
    }
}
