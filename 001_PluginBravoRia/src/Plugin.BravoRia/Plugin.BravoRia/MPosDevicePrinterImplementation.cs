using Plugin.BravoRia.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Linq;
using System.Threading.Tasks;

using Windows.Graphics.Imaging;
using Windows.Storage.Streams;
using Windows.UI.Xaml.Media.Imaging;

namespace Plugin.BravoRia
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        private async Task<byte[]> getPrintImageData(BitmapDecoder decoder, int width, int alignment, int threshold, bool isDithering = true, int compressType = 1)
        {
            const int DeviceColorModeMonochromeRaw = 105;
            const int DeviceColorModeMonochromeDithering = 106;

            try
            {
                GrayscaleConv grayscaleConv = new GrayscaleConv();

                long pixelDataSize = 0;
                int i = 0;

                
                int bitmapWidth;
                int bitmapHeight;
                int serectWidth;
                int serectHeight;
                int maxHeight;
                int canvasWidth;
                int canvasHeight;
                int bitmapOffsetX;
                int bitmapOffsetY;
                uint pixelCount;
                double f_len;
                double aspectRatio;

                int colorMode = DeviceColorModeMonochromeRaw;

                /* Check colorMode id DeviceColorModeMonochromeRaw or DeviceColorModeMonochromeDithering*/
                if (isDithering)
                {
                    colorMode = DeviceColorModeMonochromeDithering;
                }

                if (decoder == null)
                {
                    return null;
                }

                /* We start with the highest level of the bitmap */
                bitmapWidth = (int)decoder.PixelWidth;
                bitmapHeight = (int)decoder.PixelHeight;

                f_len = bitmapHeight;
                maxHeight = 20000;
                pixelCount = 0;

                
                /* Calculate the aspect ratio if we want to resize */
                aspectRatio = 1.0*bitmapWidth/bitmapHeight;
                if (bitmapWidth == 0 || aspectRatio != 0)
                {
                    double resizeHeight;
                    double resizeWidth;

                    resizeHeight = width / aspectRatio;
                    resizeWidth = width;
                    {
                        BitmapTransform transform = new BitmapTransform();

                        transform.InterpolationMode = BitmapInterpolationMode.NearestNeighbor;

                        transform.ScaledWidth = (uint)resizeWidth;
                        transform.ScaledHeight = (uint)resizeHeight;

                        PixelDataProvider pixelProvider = await decoder.GetPixelDataAsync(
                                BitmapPixelFormat.Bgra8,
                                BitmapAlphaMode.Ignore,
                                transform,
                                ExifOrientationMode.RespectExifOrientation,
                                ColorManagementMode.ColorManageToSRgb);

                        var tempPixelData = pixelProvider.DetachPixelData();
                        pixelDataSize = tempPixelData.Length;
                    }


                    do
                    {
                        int setBytes;
                        f_len = resizeHeight;
                        pixelCount = (uint)(((Int32)resizeWidth + 7) >> 3) * (uint)resizeHeight;

                        setBytes = (int)(((Int32)resizeWidth + 7) >> 3 & (0xFFFFFFFC));
                        if ((setBytes == 4) || (setBytes == 8))
                        {
                            for (i = 0; i < 3; i++)
                            {
                                if ((resizeWidth - (pixelCount / ((pixelCount - pixelDataSize) - (setBytes * i)))) == 0)
                                {
                                    f_len = ((0.00051 * pixelCount) + resizeHeight);
                                    break;
                                }
                            }
                        }
                        else
                        {
                            for (i = 0; i <= 3; i++)
                            {
                                if ((pixelDataSize - (i * setBytes)) <= 0)
                                {
                                    f_len = ((0.00051 * pixelCount) + resizeHeight);
                                    break;
                                }
                            }
                        }
                    } while ((f_len <= maxHeight) && (--resizeHeight > 0));
                }

                serectWidth = (width < bitmapWidth) ? width : bitmapWidth;
                serectHeight = (maxHeight < (int)f_len) ? maxHeight : (int)f_len;

                if (alignment == 1)
                {
                    bitmapOffsetX = (width - serectWidth) / 2;
                }
                else if (alignment == 2)
                {
                    bitmapOffsetX = width - serectWidth;
                }
                else
                {
                    bitmapOffsetX = 0;
                }

                canvasWidth = serectWidth;
                canvasHeight = serectHeight;
                bitmapOffsetY = 0;

                /* Check the height resieded */
                if (serectHeight <= maxHeight)
                {
                    BitmapTransform transform = new BitmapTransform();

                    transform.InterpolationMode = BitmapInterpolationMode.NearestNeighbor;

                    int heightAddRemainder = serectHeight + (((serectHeight * width) + serectWidth) % 8) % 8;

                    /* Change the resize the image size */
                    transform.ScaledWidth = (uint)serectWidth;
                    transform.ScaledHeight = (uint)heightAddRemainder;

                    PixelDataProvider provider = await decoder.GetPixelDataAsync(
                                          BitmapPixelFormat.Bgra8,
                                          BitmapAlphaMode.Ignore,
                                          transform,
                                          ExifOrientationMode.RespectExifOrientation,
                                          ColorManagementMode.ColorManageToSRgb);
                    {
                        var pixels = provider.DetachPixelData();

                        if (Encoding.ASCII.GetString(pixels, 0, pixels.Length).Contains("PNG") && ImageConstants.PNG_ARGB == decoder.BitmapPixelFormat)
                        {
                            throw new MPosException(PrinterStatus.MPOS_E_ILLEGAL);
                        }

                        grayscaleConv = new GrayscaleConv(serectWidth, serectHeight);

                        grayscaleConv.SetData(pixels, pixels.Length, bitmapOffsetX, bitmapOffsetY,
                                                            canvasWidth, canvasHeight);
                    }

                }

                if (colorMode == DeviceColorModeMonochromeRaw)
                {
                    return grayscaleConv.SaveImageAsMonochromeRAW();
                }
                else if (colorMode == DeviceColorModeMonochromeDithering)
                {
                    return grayscaleConv.SaveImageAsMonochromeDithering(compressType);
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }

        // To process the data through getPixelData and to make image
        private async Task<byte[]> getPrintImageData(BitmapDecoder decoder, int width, int alignment, int brightness, bool isDithering = true, bool isCompress = true)
        {


            const int DeviceColorModeMonochromeRaw = 105;
            const int DeviceColorModeMonochromeDithering = 106;
            
            int i = 0;

            int colorMode = DeviceColorModeMonochromeRaw;

            if (isDithering)
            {
                colorMode = DeviceColorModeMonochromeDithering;
            }

            PixelDataProvider pixelProvider;

            string formatName;
            int resieseAlignment;

            try
            {
                GrayscaleConv grayscaleConv = new GrayscaleConv();

                SoftwareBitmap softwareBitmap = await decoder.GetSoftwareBitmapAsync();
                long pixelDataSize = 0;

                if (decoder == null)
                {
                    return null;
                }

                int resizeHeight = (int)softwareBitmap.PixelWidth;
                int resizeWidth = (int)softwareBitmap.PixelWidth;
                uint pixelCount = 0;
                double heightIntensity;

                formatName = decoder.DecoderInformation.CodecId.ToString();
                float aspectRatio = (float)softwareBitmap.PixelWidth / (float)softwareBitmap.PixelHeight;


                if ((softwareBitmap.PixelWidth > width) || (aspectRatio != 0))
                {

                    if (aspectRatio != 0)
                    {
                        resizeHeight = (int)((float)resizeWidth / aspectRatio);
                        resizeWidth = width;
                    }

                    if ((softwareBitmap.PixelWidth == width) || (resizeHeight == 1))
                    {
                        resizeWidth = width;
                    }

                    BitmapTransform transform = new BitmapTransform();

                    transform.InterpolationMode = BitmapInterpolationMode.NearestNeighbor;

                    transform.ScaledWidth = (uint)resizeWidth;
                    transform.ScaledHeight = (uint)resizeHeight;

                    pixelProvider = await decoder.GetPixelDataAsync(
                                                                BitmapPixelFormat.Bgra8,
                                                                BitmapAlphaMode.Ignore,
                                                                transform,
                                                                ExifOrientationMode.RespectExifOrientation,
                                                                ColorManagementMode.ColorManageToSRgb);

                    var tempPixelData = pixelProvider.DetachPixelData();
                    pixelDataSize = tempPixelData.Length;

                    do
                    {
                        const int PixelCountOfOneByte = 8;
                        const int TotalTwoByte = 2;

                        heightIntensity = resizeHeight;
                        pixelCount = (uint)(((Int32)resizeWidth + 7) >> 3) * (uint)resizeHeight;
                        resieseAlignment = (int)((((Int32)resizeWidth + 7) >> 3) & 0xFFFFFFFC);

                        var isModelTMP30 = (resieseAlignment % (PixelCountOfOneByte * TotalTwoByte) == 0);
                        if (isModelTMP30)
                        {
                            for (i = 0; i < TotalTwoByte; i++)
                            {
                                if (pixelDataSize / (pixelCount - pixelDataSize - resieseAlignment * i) == resizeWidth)
                                {
                                    heightIntensity = .00051 * pixelCount + resizeHeight;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            for (i = 0; i <= 3; i++)
                            {
                                if ((pixelDataSize - (i * resieseAlignment)) <= 0)
                                {
                                    heightIntensity = .00051 * pixelCount + resizeHeight;
                                    break;
                                }
                            }
                        }
                    } while ((heightIntensity <= (softwareBitmap.PixelHeight * 10)) && (--resizeHeight > 0));

                    softwareBitmap = SoftwareBitmap.Convert(softwareBitmap, BitmapPixelFormat.Bgra8);

                    if (isCompress)
                    {
                        List<SoftwareBitmap[]> bitmapSoftware;

                        var serectHeight = softwareBitmap.PixelHeight;
                        var serectWidth = softwareBitmap.PixelWidth;

                        int bitmapOffsetX;
                        int bitmapOffsetY = 0;
                        int canvasWidth = serectWidth;


                        if (alignment == 1)
                        {
                            bitmapOffsetX = (width - serectWidth) / 2;
                        }
                        else if (alignment == 2)
                        {
                            bitmapOffsetX = width - serectWidth;
                        }
                        else
                        {
                            bitmapOffsetX = 0;
                        }

                        int offsetDest = 0;
                        bitmapSoftware = CrateBitmap(16000, softwareBitmap, 16000, softwareBitmap.PixelHeight, bitmapOffsetX, bitmapOffsetY, width);

                        foreach (var item in bitmapSoftware)
                        {
                            // PNG, JPEG, TIFF, GIF, return null and MPOS_ERROR_ILIIGAL if this SoftwareBitmap is not supporting MonochormeRaw and MonochormeDhring
                            if ((formatName.Contains("/png") || formatName.Contains("/jpeg") ||
                        formatName.Contains("/tiff") || formatName.Contains("/gif")) && ImageConstants.PNG_ARGB == softwareBitmap.BitmapPixelFormat)
                            {
                                throw new MPosException(PrinterStatus.MPOS_E_ILLEGAL);
                            }

                            grayscaleConv = new GrayscaleConv(serectWidth, serectHeight);

                            SoftwareBitmap sofBitent = item[0];
                            softwareBitmap = item[1];

                            for (var plateNumber = 0; plateNumber < bitmapSoftware.Count; plateNumber++)
                            {
                                SoftwareBitmap plateBitmap = SoftwareBitmap.Convert(softwareBitmap, decoder.BitmapPixelFormat, decoder.BitmapAlphaMode);
                                byte[] plateBytes = new byte[4 * plateBitmap.PixelWidth * plateBitmap.PixelHeight];
                                plateBitmap.CopyToBuffer(plateBytes.AsBuffer());

                                grayscaleConv.SetDataPlate(plateBytes,
                                                          plateBitmap.PixelWidth * plateBitmap.PixelHeight,
                                                                                           bitmapOffsetX, bitmapOffsetY, canvasWidth, (int)sofBitent.PixelHeight, offsetDest);

                            }
                        }

                    }
                }
                else
                {
                    throw new MPosException(PrinterStatus.MPOS_E_SPOOLSIZE);
                }

                if (colorMode == DeviceColorModeMonochromeRaw)
                {
                    return grayscaleConv.SaveImageAsMonochromeRAW();
                }
                else if (colorMode == DeviceColorModeMonochromeDithering)
                {
                    return grayscaleConv.SaveImageAsMonochromeDithering(1);
                }
            }
            catch (Exception e)
            {
            }
            return null;
        }


        private event Action<byte[]> _dataEvent;

        public event Action<byte[]> dataEvent
        {
            add
            {
                if (!isDataEventHandlerRegistered(value))
                {
                    _dataEvent += value;
                }
            }
            remove
            {
                if (_dataEvent != null)
                {
                    _dataEvent -= value;
                }
            }
        }

        private bool isDataEventHandlerRegistered(Delegate prospectiveHandler)
        {
            if (_dataEvent != null)
            {
                foreach (Delegate existingHandler in _dataEvent.GetInvocationList())
                {
                    if (existingHandler == prospectiveHandler)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private event Action<uint> _statusUpdateEvent;

        public event Action<uint> statusUpdateEvent
        {
            add
            {
                if (!isStatusEventHandlerRegistered(value))
                {
                    _statusUpdateEvent += value;
                }
            }
            remove
            {
                if (_statusUpdateEvent != null)
                {
                    _statusUpdateEvent -= value;
                }
            }
        }

        private bool isStatusEventHandlerRegistered(Delegate prospectiveHandler)
        {
            if (_statusUpdateEvent != null)
            {
                foreach (Delegate existingHandler in _statusUpdateEvent.GetInvocationList())
                {
                    if (existingHandler == prospectiveHandler)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private uint interpreteStatusData(byte[] statusBufferArray)
        {

            var convertedStatus = new UInt32();

            // Check if the cover is closed
            if ((statusBufferArray[0] & 0x20) != 0)
            {
                // Cover close
                convertedStatus |= 0x01;
            }

            // Is Cover Open Event
            if ((statusBufferArray[1] & 0x20) != 0)
            {
                // Cover opened
                convertedStatus |= 0x80;
            }

            // Paper or Autocutter Error Event
            if ((statusBufferArray[1] & 0x01) != 0)
            {
                // Error in autocutter
                convertedStatus |= 0x40;
            }

            // Paper empty, or peeler status
            if ((statusBufferArray[2] & 0x0C) != 0)
            {
                if ((convertedStatus & 0x01) == 0)
                {
                    convertedStatus |= 0x02;
                }
            }
            else if ((statusBufferArray[2] & 0x08) != 0)
            {
                // Paper nearend
                convertedStatus |= 0x04;
            }

            return convertedStatus;
        }

        // For Cashdrawer information, not used on these models
        private void removeCashDrawerStatus()
        {
            // Check if the printer is a kiosk printer and not able to use the cash drawer.
            if (!string.IsNullOrWhiteSpace(_ModelName) && _ModelName.Contains("SPP"))
            {
                const long DrawerOpenEventNonKiosk = 0x00000100;
                const long DrawerOpenEventKiosk = 0x00000200;
                _lastStatus &= unchecked((uint)~DrawerOpenEventNonKiosk);
                _lastStatus &= unchecked((uint)~DrawerOpenEventKiosk);
            }
        }

        private void fireStatusUpdateEvent(uint status, bool forceFireEvent = false)
        {

            MPosDebug.WriteLine("PrinterImplementation: status = " + status);

            _lastStatus = status;
            removeCashDrawerStatus();
            if (!_AsbEnable && !forceFireEvent)
            {
                return;
            }

            if (_statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("PrinterImplementation statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("PrinterImplementation fireStatusUpdateEvent");

            _statusUpdateEvent?.Invoke(_lastStatus);
        }

        private async void onStatusUpdateEvent(int deviceId, byte[] data)
        {
            await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation onStatusUpdateEvent");
                MPosDebug.WriteLine("PrinterImplementation onStatusUpdateEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID + ", CommandMode = " + CommandMode);

                if (data == null)
                {
                    return;
                }

                /* Update Status */
                _DeviceDataProcessor.writeStatus(data);
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        private async void onConnectedEvent()
        {
            await Task.Run(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation onConnectedEvent");
                _DeviceDataProcessor = new MPosDeviceDataProcessor(this);
            });
        }

        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("PrinterImplementation onDisconnectedEvent");

            fireStatusUpdateEvent(0x08);
        }

        private void onDataReadEvent(int deviceId, byte[] data)
        {

            MPosDebug.WriteLine("PrinterImplementation onDataReadEvent" + " : deviceId = " + deviceId + ", DeviceID = " + DeviceID);

            if (data == null)
            {
                return;
            }

            switch (CommandMode)
            {
                case MPosCommandMode.Epos:
                    if (deviceId != DeviceID && deviceId != -1)
                    {
                        return;
                    }
                    break;

                default:
                    break;
            }
            _DeviceDataProcessor.writeData(data);
        }

        // MPosControllerDevices
        public async Task<int> cutPaper(bool feed, bool fullCut)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation cutPaper : START");

                uint param = 0;

                if (fullCut)
                {
                    param |= _CutPara.FULL_CUT;
                }
                else
                {
                    param |= _CutPara.HALF_CUT;
                }

                if (feed)
                {
                    param |= _CutPara.CUT_FEED;
                }

                int ret = setData(_MPosCommand.CMD_TYPE_CUT, param, 0, 0, null, 0, 0, null, 0);

                MPosDebug.WriteLine("PrinterImplementation cutPaper : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
            
        }

        public async Task<int> asbEnable(bool enable)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                try
                {
                    _AsbEnable = enable;

                    MPosDebug.WriteLine("PrinterImplementation asbEnable : Enable = " + _AsbEnable);
                }
                catch
                {

                }
                finally
                {
                    MPosDebug.WriteLine("PrinterImplementation asbEnable : END");
                }

                return MPosResult.MPOS_SUCCESS;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<uint> checkBattStatus()
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                return 0u;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<uint> checkPrinterStatus()
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : START");
                MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : _lastStatus = " + _lastStatus);
                MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : END");

                return _lastStatus;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> openDrawer(int pinNumber, int onTimePulse, int offTimePulse)
        {
            return (int)MPosResult.MPOS_FAIL;
        }



        public async Task<int> getModelName(Action<string> modelDelegate)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                if (modelDelegate == null) return MPosResult.MPOS_FAIL;

                try
                {
                    modelDelegate(getModelName(
                                            setData(_MPosCommand.CMD_TYPE_TRANSMIT_MODEL_NAME, 0, 0, 0,
                                            0, 0)));
                }
                catch (Exception e)
                {
                    modelDelegate(null);

                    return (int)MPosResult.MPOS_FAIL;
                }

                return (int)MPosResult.MPOS_SUCCESS;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> getFirmwareVersion(Action<string> versionDelegate)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                if (versionDelegate == null) return MPosResult.MPOS_FAIL;

                try
                {
                    versionDelegate(getFirmwareVersion(setData(_MPosCommand.CMD_TYPE_TRANSMIT_FIRM_VERSION, 0, 0, 0,
                                            0, 0)));
                }
                catch (Exception e)
                {
                    versionDelegate(null);

                    return (int)MPosResult.MPOS_FAIL;
                }

                return (int)MPosResult.MPOS_SUCCESS;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> getPrintBufferSize(Action<int> bufferSizeDelegate)
        {
            return (int)MPosResult.MPOS_SUCCESS;
        }

        public async Task<int> clearPrintBuffer(Action<int> clearBufferResultDelegate)
        {
            return (int)MPosResult.MPOS_SUCCESS;
        }

        public async Task<int> getCodePageName(Action<string> cpNameDelegate)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                if (cpNameDelegate == null) return MPosResult.MPOS_FAIL;

                try
                {
                    cpNameDelegate(getCodePageName(setData(_MPosCommand.CMD_TYPE_TRANSMIT_CODEPAGE, 0, 0, 0,
                                            0, 0)));
                }
                catch (Exception e)
                {
                    cpNameDelegate(null);

                    return (int)MPosResult.MPOS_FAIL;
                }

                return (int)MPosResult.MPOS_SUCCESS;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

       

        public async Task<int> printDataMatrix(string data, int alignment, int moduleSize)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printDataMatrix : START");

                int ret = setData(_MPosCommand.CMD_TYPE_PRINT_DATAMATRIX, 0, alignment, moduleSize, null, 0, 0, data, 0);

                MPosDebug.WriteLine("PrinterImplementation printDataMatrix : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> printQRCode(string data, int model, int alignment, int moduleSize, int eccLevel)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printQRCode : START");

                /* QR Code info */
                int[] param = { alignment, moduleSize, 0, eccLevel };

                int ret = setData(_MPosCommand.CMD_TYPE_PRINT_QRCODE, model, 0, 0, param, 0, 0, data, 0);

                MPosDebug.WriteLine("PrinterImplementation printQRCode : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> printPDF417(string data, int symbology, int alignment, int columnNumber, int rowNumber, int moduleWidth, int moduleHeight, int eccLevel)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printPDF417 : START");

                /* PDF417(Truncated PDF417) info */
                int[] param = { alignment, columnNumber, rowNumber, moduleWidth, moduleHeight, eccLevel };

                int ret = setData(_MPosCommand.CMD_TYPE_PRINT_PDF417, symbology, 0, 0, param, 0, 0, data, 0);

                MPosDebug.WriteLine("PrinterImplementation printPDF417 : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> print1DBarcode(string data, int symbology, int width, int height, int alignment, int textPosition)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : START");

                /* 1Dbarcode(Linear Barcode) info */
                int[] param = { width, height, alignment, textPosition };

                int ret = setData(_MPosCommand.CMD_TYPE_PRINT_LINEARCODE, symbology, 0, 0, param, 0, 0, data, 0);

                MPosDebug.WriteLine("PrinterImplementation print1DBarcode : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> printText(string data, MPosFontAttribute attribute)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printText : START");

                /* TEXT info */
                int[] txtAttr =
                {
                    attribute.textFontName,
                    attribute.textDirection,
                    attribute.textScaleHeight,
                    attribute.textScaleWidth,
                    attribute.textReverse,
                    attribute.textSmooth
                };

                int ret = setData(_MPosCommand.CMD_TYPE_BUFFER_STORED, 0, 0, 0, null, 0, 0,
                        data, _TextEncoding, 0, txtAttr, 0, 0, 0, 0, 0, 0, null, 0);

                MPosDebug.WriteLine("PrinterImplementation printText : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> printText(byte[] data, MPosFontAttribute attribute)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printText : START");

                /* TEXT info */
                int[] txtAttr =
                {
                    attribute.textFontName,
                    attribute.textDirection,
                    attribute.textScaleHeight,
                    attribute.textScaleWidth,
                    attribute.textReverse,
                    attribute.textSmooth
                };

                int ret = setData(_MPosCommand.CMD_TYPE_BUFFER_STORED, 0, 0, 0, null, 0, 0,
                        null, 0, 0, txtAttr, 0, 0, 0, 0, 0, 0, data, data.Length);

                MPosDebug.WriteLine("PrinterImplementation printText : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> printBitmapFile(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : START");

                int ret = setData(_MPosCommand.CMD_TYPE_BITMAP_FILE, 0, alignment, width, filePath);

                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> printBitmapFile(string filePath, int width, int alignment, int threshold, int ditheringType, int compressType)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : START");

                int ret = setData(_MPosCommand.CMD_TYPE_BITMAP_FILE, 0, alignment, width, filePath);

                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> printBitmap(object platformImage, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            const int defaultThreshold = 160;

            return await base.getTaskfactory().StartNew(async () =>
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmap : START");

                var softwareBitmap = platformImage;
                var errCode = MPosResult.MPOS_FAIL;
                switch (softwareBitmap)
                {
                    case SoftwareBitmap b:
                        {

                            SoftwareBitmap _softwareBitmap = b;

                            if (_softwareBitmap.PixelWidth == 0 || _softwareBitmap.PixelHeight == 0)
                            {
                                return MPosResult.MPOS_FAIL;
                            }

                            errCode = MPosController.execPrintBitmap(_softwareBitmap, width, alignment, defaultThreshold, isDithering, isCompress);
                        }
                        break;
                    default:
                        {
                            throw new ArgumentException(nameof(platformImage));
                        }
                }
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");

                return errCode;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            ).Unwrap();
        }

        public async Task<int> printBitmap(object platformImage, int width, int alignment, int threshold, int ditheringType, int compressType)
        {
            const int ditheringNone = 0;
            const int ditheringErrorDiff = 3;

            return await base.getTaskfactory().StartNew(async () =>
            {
                bool isDithering;

                const int isTrue = 1;
                const int isFalse = 0;

                MPosDebug.WriteLine("PrinterImplementation printBitmap : START");

                if (ditheringType == ditheringErrorDiff)
                {
                    isDithering = true;
                }
                else if (ditheringType == ditheringNone)
                {
                    isDithering = false;
                }
                else
                {
                    isDithering = false;
                }

                bool isCompress;

                switch (compressType)
                {
                    case isTrue:
                        {
                            isCompress = true;
                        }
                        break;
                    case isFalse:
                        {
                            isCompress = false;
                        }
                        break;
                    default:
                        {
                            isCompress = false;
                        }
                        break;
                }

                var softwareBitmap = platformImage;
                var errCode = MPosResult.MPOS_FAIL;
                switch (softwareBitmap)
                {
                    case SoftwareBitmap b:
                        {

                            SoftwareBitmap _softwareBitmap = b;

                            if (_softwareBitmap.PixelWidth == 0 || _softwareBitmap.PixelHeight == 0)
                            {
                                return MPosResult.MPOS_FAIL;
                            }

                            errCode = MPosController.execPrintBitmap(_softwareBitmap, width, alignment, threshold, isDithering, isCompress);
                        }
                        break;
                    
                     case WriteableBitmap b:


                        if (b.PixelWidth == 0 || b.PixelHeight == 0)
                        {
                            using (var stream = new InMemoryRandomAccessStream())
                            using (Stream pixelStream = b.PixelBuffer.AsStream())
                            {
                                var bytes = new byte[pixelStream.Length];
                                await pixelStream.ReadAsync(bytes, 0, bytes.Length);
                                await stream.WriteAsync(bytes.AsBuffer());
                                stream.Seek(0);
                                var decoder = await BitmapDecoder.CreateAsync(stream);

                                var bitmap = await decoder.GetSoftwareBitmapAsync();
                                errCode = MPosController.execPrintBitmap(bitmap, width, alignment, threshold, isDithering, isCompress);
                            }
                        }
                        else
                        {
                            errCode = MPosController.execPrintBitmap(b, width, alignment, threshold, isDithering, isCompress);
                        }
                        break;
                   
                    default:
                        {
                            throw new ArgumentException(nameof(platformImage));
                        }
                }
                MPosDebug.WriteLine("PrinterImplementation printBitmap : END");

                return errCode;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            ).Unwrap();
        }

        public async Task<int> PrintBitmapWithBase64(string base64String, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            return await base.getTaskfactory().StartNew(async () =>
            {
                const int defaultThreshold = 0;

                MPosDebug.WriteLine("PrinterImplementation PrintBitmapWithBase64 : START");

                var softwareBitmap = base64String;
                var errCode = MPosResult.MPOS_FAIL;

                try
                {
                    // Converted from base64 to byte array.
                    byte[] bytes = Convert.FromBase64String(softwareBitmap);

                    // Reading from memory stream.
                    var stream = new InMemoryRandomAccessStream();
                    using (var writer = new DataWriter(stream.GetOutputStreamAt(0)))
                    {

                        // Writes the content of the array in the output stream.
                        writer.WriteBytes(bytes);
                        await writer.StoreAsync();

                        // Create a decoder to the stream.
                        var decoder = await BitmapDecoder.CreateAsync(stream);

                        // Create software bitmap from decoder.
                        var _softwareBitmap = await decoder.GetSoftwareBitmapAsync();

                        errCode = MPosController.execPrintBitmap(_softwareBitmap, width, alignment, defaultThreshold, isDithering, isCompress);
                    }
                }
                catch (Exception e)
                {

                }

                MPosDebug.WriteLine("PrinterImplementation PrintBitmapWithBase64 : END");

                return errCode;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            ).Unwrap();
        }

        public async Task<int> printLine(int x1, int y1, int x2, int y2, int thickness)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printLine : START");

                /* Draw line info */
                int[] param = { x1, y1, x2, y2, 0, 0, 0, 0, 0 };

                int ret = setData(_MPosCommand.CMD_TYPE_PRINT_DRAWLINE, thickness, 0, 0, param, 0, 0, null, 0);

                MPosDebug.WriteLine("PrinterImplementation printLine : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> printBox(int x1, int y1, int x2, int y2, int thickness)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printBox : START");

                /* Draw box info */
                int[] param = { x1, y1, x2, y2, 0, 0, 0, 0, 0 };

                int ret = setData(_MPosCommand.CMD_TYPE_PRINT_DRAWBOX, thickness, 0, 0, param, 0, 0, null, 0);


                MPosDebug.WriteLine("PrinterImplementation printBox : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> setPDFLicenseKey(string key)
        {
            return (int)MPosResult.MPOS_SUCCESS;
        }

        public async Task<int> printPdfFile(string filePath, int startPage, int endPage, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : START");

                /* If isDithering is TRUE, then it is error diffusion method */
                int ditheringType = 0;
                if (isDithering)
                {
                    ditheringType = 3;
                }

                int ret = setData(_MPosCommand.CMD_TYPE_PDF_FILE, 0, alignment, width, filePath, startPage, endPage,
                        ditheringType, isCompress ? 1 : 0);

                MPosDebug.WriteLine("PrinterImplementation printPdfFile : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> printPdfFile(string filePath, int startPage, int endPage, int width, int alignment, int threshold, int ditheringType, int compressType)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : START");

                int ret = setData(_MPosCommand.CMD_TYPE_PDF_FILE, 0, alignment, width, filePath, startPage, endPage,
                        ditheringType, compressType);

                MPosDebug.WriteLine("PrinterImplementation printPdfFile : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public async Task<int> setCharacterset(int characterset)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation setCharacterset : Characterset = " + characterset);

                if (MPosCharacterset.CharacterSet_Values.Any(x => x == characterset))
                {
                    _CharacterSet = characterset;
                    MPosDebug.WriteLine("PrinterImplementation Character = "
                   + _CharacterSet);

                    return setData(_MPosCommand.CMD_TYPE_SET_CHARACTERSET, 0, 0, (int)_CharacterSet, null, 0, 0, null, 0);
                }
                else
                {
                    return MPosResult.MPOS_INVALID_PARAM;
                }
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public int setTextEncoding(int textEncoding)
        {
            MPosDebug.WriteLine("PrinterImplementation setTextEncoding : START", _DebugId);

            //if textEncoding is not in a defined value, MPOS_INVALID_PARAM return
            if ((Enum.GetValues(typeof(MPosCodePage)).Cast<int>().Any(x => x == textEncoding) |
                    Enum.GetValues(typeof(MPosEastAsiaCodePage)).Cast<int>().Any(x => x == textEncoding) | Enum.GetValues(typeof(MPosUnicodeCodePage)).Cast<int>().Any(x => x == textEncoding)) == false)
            {
                MPosDebug.WriteLine("PrinterImplementation setTextEncoding : END", _DebugId);

                return 1012;
            }

            // If a device is not connected, MPOS_FAIL_NO_OPEN return
            if ((IsOpen == false) || (this._MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setTextEncoding : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTextEncoding : END", _DebugId);
                return 1002;
            }
            // If a device is connected, set the code page value
            else
            {
                _TextEncoding = textEncoding;

                MPosDebug.WriteLine("PrinterImplementation setTextEncoding : TextEncoding = " + _TextEncoding, _DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTextEncoding : END", _DebugId);
            }

            return 0;
        }

        // Not supported, return MPOS_NOSUPPORT
        public async Task<int> setInternationalCharacterset(int internationalCharacterset)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                return (int)MPosResult.MPOS_NOSUPPORT;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }



        public async Task<int> setPagemode(int pageMode)
        {
            return await base.getTaskfactory().StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemode : Mode = " + pageMode);

                if (MPosPageMode.PageMode_Values.Any(x => x == pageMode))
                {
                    _PageMode = pageMode;
                    MPosDebug.WriteLine("PrinterImplementation PageMode = "
                     + _PageMode);

                    return setData(_MPosCommand.CMD_TYPE_SET_PAGEMODE, 0, 0, (int)_PageMode, null, 0, 0, null, 0);
                }
                else
                {
                    return MPosResult.MPOS_INVALID_PARAM;
                }
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                SingleThreadTaskScheduler.SynchronizationContext
            );
        }

        public int setPagemodePrintArea(int x, int y, int width, int height)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : START");

            // If a device is not connected, MPOS_FAIL_NO_OPEN return
            if ((IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : END");

                return 1002;
            }

            if (!(_MPosConnection._PageModeInOut))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : END");

                throw new Exception("NOT IN PAGE MODE");
            }

            byte[] printareaCommand = new byte[10];
            printareaCommand[0] = (byte)0x1b;
            printareaCommand[1] = (byte)0x57;
            printareaCommand[2] = (byte)(x % 256);
            printareaCommand[3] = (byte)(x / 256);
            printareaCommand[4] = (byte)(y % 256);
            printareaCommand[5] = (byte)(y / 256);
            printareaCommand[6] = (byte)(width % 256);
            printareaCommand[7] = (byte)(width / 256);
            printareaCommand[8] = (byte)(height % 256);
            printareaCommand[9] = (byte)(height / 256);

            /* Save to the print buffer */
            _MPosConnection.setBufferStored(printareaCommand, true);

            MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : END");

            return 0;
        }

        public int setPagemodeDirection(int direction)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : START");

            // If a device is not connected, MPOS_FAIL_NO_OPEN return
            if ((IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");

                return 1002;
            }

            if (!(_MPosConnection._PageModeInOut))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");
                throw new Exception("NOT IN PAGE MODE");
            }

            byte[] directionCommand = new byte[3];
            directionCommand[0] = (byte)0x1B;
            directionCommand[1] = (byte)0x54;
            directionCommand[2] = (byte)0x00;

            /* Check the direction */
            switch ((MPosPageModeDirection)direction)
            {
                /* Put the value in the second index of the direciton buffer */
                case MPosPageModeDirection.LEFT_TO_RIGHT:
                case MPosPageModeDirection.BOTTOM_TO_TOP:
                case MPosPageModeDirection.RIGHT_TO_LEFT:
                case MPosPageModeDirection.TOP_TO_BOTTOM:
                    directionCommand[2] = (byte)direction;

                    /* Save to the print buffer */
                    _MPosConnection.setBufferStored(directionCommand, true);
                    break;

                default:
                    MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");
                    return 1004;
            }

            MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");

            return 0;
        }

    }
}
