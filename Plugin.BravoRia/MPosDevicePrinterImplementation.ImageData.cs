/*
 * Turns images into printer command bytes and handles the printer's connection, status and cash
 * drawer. The WriteableBitmap overload saves the bitmap to a temporary file and reads it back as
 * resized pixels, trying image formats in turn. The BitmapDecoder overloads scale pixels directly
 * with a BitmapTransform. Both paths pass the pixels to an RLE, LZMA or GS v 0 command builder,
 * and use the uncompressed builder whenever _PageModeInOut is set. onConnectedEvent sends a
 * read-mode command and then the ASB setting, onStatusUpdateEvent raises an event only when the
 * status changes, and openDrawer sends an ESC p command and checks how many bytes were written.
 */
using System;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using Windows.Graphics.Imaging;
using Windows.Storage;
using Windows.UI.Xaml.Media.Imaging;

namespace Plugin.BravoRia {
    partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices {

        /// <summary>
        /// <convert the data of writeablebitmap for print.>
        /// </summary>
        /// <param name="wb">image data</param>
        /// <param name="width">print width</param>
        /// <param name="isCompress">is compress</param>
        /// <param name="brightness">brightness</param>
        /// <param name="alignment">alignment</param>
        /// <param name="isDithering">is dithering</param>
        private async Task<byte[]> getPrintImageData(WriteableBitmap wb, int width, bool isCompress, int brightness, int alignment, bool isDithering) {
            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START");

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : WriteableBitmap");
            // getResizedPixelData fills this array; its two elements are then passed to the
            // command builder as the image width and height.
            uint[] outputResult = new uint[2] { 0, 0 };
            byte[] result = null;
            byte[] cmd = null;
            StorageFile file = null;
            Guid encoderId = BitmapEncoder.BmpEncoderId;
            Guid decoderId = BitmapDecoder.BmpDecoderId;

            // A null bitmap returns null before any temporary file is created.
            if (wb == null) {
                MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
                return null;
            }
            // ビットマップから画像ファイル作成
            for (int n = 0; n < 6; n++) {
                switch (n) {
                    case 0: encoderId = BitmapEncoder.BmpEncoderId; decoderId = BitmapDecoder.BmpDecoderId; break;

                    case 1: encoderId = BitmapEncoder.PngEncoderId; decoderId = BitmapDecoder.PngDecoderId; break;

                    case 2: encoderId = BitmapEncoder.JpegEncoderId; decoderId = BitmapDecoder.JpegDecoderId; break;

                    case 3: encoderId = BitmapEncoder.GifEncoderId; decoderId = BitmapDecoder.GifDecoderId; break;

                    case 4: encoderId = BitmapEncoder.TiffEncoderId; decoderId = BitmapDecoder.TiffDecoderId; break;

                    case 5: encoderId = BitmapEncoder.JpegXREncoderId; decoderId = BitmapDecoder.JpegXRDecoderId; break;
                }
                // Each pair uses the same format for encoding and decoding, so the file written
                // here can be read back by getResizedPixelData.
                file = await MPosImagePrintCommand.writeableBitmapToStorageFile(wb, encoderId);
                if (file != null) {
                    result = await MPosImagePrintCommand.getResizedPixelData(file, decoderId, width, outputResult);
                    file = null;
                    // The temporary file is deleted after every attempt that created one, even
                    // when no pixel data came back.
                    await MPosImagePrintCommand.deleteTempImageFile();// 生成した画像の一時ファイルが不要になったら消す
                }

                // This runs on every pass, so once isCompress becomes false it stays false. In
                // page mode the GS v 0 command is always used.
                isCompress = !_PageModeInOut && isCompress;// ページモードは圧縮モードLのみサポート。

                if (result != null) {
                    if (isCompress) {
                        // The threshold is fixed at 128 here, while the int compressType overload
                        // takes it as a parameter.
                        cmd = MPosImagePrintCommand.getRleCmd(result, outputResult[0], outputResult[1], (uint)brightness, alignment, isDithering, 128);
                    } else {
                        cmd = MPosImagePrintCommand.getGSv0Cmd(result, outputResult[0], outputResult[1], (uint)brightness, alignment, isDithering, 128);
                    }
                    break;
                }
                result = null;
            }

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
            return cmd;
        }

        /// <summary>
        /// <convert the data of bitmapdecoder for print...>
        /// </summary>
        /// <param name="decoder">image data</param>
        /// <param name="width">print width</param>
        /// <param name="compressType">compress type</param>
        /// <param name="brightness">brightness</param>
        /// <param name="alignment">alignment</param>
        /// <param name="threshold">threshold</param>
        /// <param name="isDithering">is dithering</param>
        private async Task<byte[]> getPrintImageData(BitmapDecoder decoder, int width, int compressType, int brightness, int alignment, int threshold, bool isDithering) {
            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START");
            byte[] result = null;

            try {
                uint outputWidth = 0;
                uint outputHeight = 0;
                // A width of -2 keeps the decoder's own size. Any other width scales the height in
                // proportion, using integer division. For example, a 1200x800 image at width 576
                // gives 800*576/1200 = 384 rows.
                if (width == -2) {
                    outputWidth = decoder.PixelWidth;
                    outputHeight = decoder.PixelHeight;
                } else {
                    outputWidth = (uint)width;
                    outputHeight = ((decoder.PixelHeight * outputWidth) / decoder.PixelWidth);
                }
                BitmapTransform transform = new BitmapTransform { ScaledWidth = outputWidth, ScaledHeight = outputHeight };
                // Pixels come back as Bgra8 with straight alpha, 4 bytes per pixel. EXIF
                // orientation and colour management are ignored, so the builders get the raw
                // scaled pixels.
                PixelDataProvider pixelData = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, transform, ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);

                byte[] dataArray = pixelData.DetachPixelData();

                // Page mode forces compressType to 0, which selects the GS v 0 branch below.
                compressType = _PageModeInOut ? 0 : compressType;// ページモードは圧縮モードLのみサポート

                // A compressType of 1 selects RLE and 2 selects LZMA. Any other value, negative
                // ones included, falls through to the uncompressed GS v 0 command.
                if (1 == compressType) {
                    result = MPosImagePrintCommand.getRleCmd(dataArray, outputWidth, outputHeight, (uint)brightness, alignment, isDithering, threshold);
                } else if (2 == compressType) {
                    result = MPosImagePrintCommand.getLZMACmd(dataArray, outputWidth, outputHeight, (uint)brightness, alignment, isDithering, threshold);
                } else {
                    result = MPosImagePrintCommand.getGSv0Cmd(dataArray, outputWidth, outputHeight, (uint)brightness, alignment, isDithering, threshold);
                }
            } catch (Exception e) {
                // Any failure in decoding or building is only logged, and the method returns null.
                MPosDebug.WriteLine("PrinterImplementation getPrintImageData : ex = " + e.Message);
            }

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
            return result;
        }

        /// <summary>
        /// <convert the data of bitmapdecoder for print...>
        /// </summary>
        /// <param name="decoder">image data</param>
        /// <param name="width">print width</param>
        /// <param name="isCompress">is compress</param>
        /// <param name="brightness">brightness</param>
        /// <param name="alignment">alignment</param>
        /// <param name="isDithering">is dithering</param>
        private async Task<byte[]> getPrintImageData(BitmapDecoder decoder, int width, bool isCompress, int brightness, int alignment, bool isDithering) {
            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : START");
            byte[] result = null;

            try {
                uint outputWidth = 0;
                uint outputHeight = 0;
                if (width == -2) {
                    outputWidth = decoder.PixelWidth;
                    outputHeight = decoder.PixelHeight;
                } else {
                    outputWidth = (uint)width;
                    outputHeight = ((decoder.PixelHeight * outputWidth) / decoder.PixelWidth);
                }
                BitmapTransform transform = new BitmapTransform { ScaledWidth = outputWidth, ScaledHeight = outputHeight };
                PixelDataProvider pixelData = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, transform, ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);

                byte[] dataArray = pixelData.DetachPixelData();

                // This matches the WriteableBitmap overload: page mode turns compression off, and
                // the threshold below is fixed at 128.
                isCompress = !_PageModeInOut && isCompress;// ページモードは圧縮モードLのみサポート。

                if (isCompress == true) {
                    result = MPosImagePrintCommand.getRleCmd(dataArray, outputWidth, outputHeight, (uint)brightness, alignment, isDithering, 128);
                } else {
                    result = MPosImagePrintCommand.getGSv0Cmd(dataArray, outputWidth, outputHeight, (uint)brightness, alignment, isDithering, 128);
                }
            } catch (Exception e) {
                MPosDebug.WriteLine("PrinterImplementation getPrintImageData : ex = " + e.Message);
            }

            MPosDebug.WriteLine("PrinterImplementation getPrintImageData : END");
            return result;
        }

        /// <summary>
        /// 接続完了通知を処理します。
        /// </summary>
        public async void onConnectedEvent() {
            // As an async void method, it cannot be awaited, and callers never see its exceptions.
            MPosDebug.WriteLine("PrinterImplementation onConnectedEvent");

            // 通過量制限を無効にする
            {
                byte[] cmd = null;
                // In BGATE mode the command builder makes the read-mode command. Otherwise a
                // five-byte command carrying the device ID is sent, and only when DeviceID is
                // below 0xFF.
                if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE) {
                    cmd = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
                } else if (DeviceID < 0xFF) {
                    cmd = new byte[5] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };
                }

                // This write is awaited, so the read-mode command goes out before the ASB setting
                // that follows.
                await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000);
            }

            // 残量警告モードを送信
            await asbEnable(_AsbEnable);
        }

        /// <summary>
        /// <Status update event notification.>
        /// </summary>
        /// <param name="deviceId">status device id</param>
        /// <param name="data">status data</param>
        public async void onStatusUpdateEvent(int deviceId, byte[] data) {
            MPosDevicePrinterImplementation self = this;
            MPosDebug.WriteLine("PrinterImplementation onStatusUpdateEvent : deviceId = " + deviceId + ", DeviceID = " + DeviceID);

            // Status data shorter than four bytes is ignored.
            if (data != null && data.Length >= 4) {
                // Only BGATE mode checks the reporting device ID against this printer's DeviceID.
                // In other modes, every status update is interpreted.
                if ((CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE && deviceId != DeviceID)) {
                    // 互換性モード時にデバイスIDが一致しない時は処理せず終了
                } else {
                    uint status = interpreteStatusData(data);
                    // The event fires only when the interpreted status differs from _lastStatus.
                    // fireStatusUpdateEvent runs on the thread pool, and that work is awaited.
                    if (_lastStatus != status) {
                        await Task.Run(() => {
                            self.fireStatusUpdateEvent(status, false);
                        });
                    }
                }
            }
        }

        public async Task<int> openDrawer(int pinNumber = cyrovia_drawer.CYROVIA_DRAWER_1, int onTimePulse = 0x32, int offTimePulse = 0xC8) {
            MPosDebug.WriteLine("PrinterImplementation openDrawer : START");
            int ret = MPosResult.MPOS_SUCCESS;
            byte[] cmd = null;

            // If the device is not open or has no connection, MPOS_FAIL_NO_OPEN is returned and
            // nothing is written.
            if (!IsOpen || _MPosConnection == null) {
                MPosDebug.WriteLine("PrinterImplementation openDrawer : MPosResult.MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation openDrawer : END");
                ret = MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // The write happens only while ret is still 0, that is, when the open check above did
            // not record a failure.
            if (ret == 0) {
                // ESC p is followed by the pin number and the on and off pulse times. Each value
                // is cast to a single byte, so anything above 255 keeps only its low byte.
                cmd = new byte[5] { 0x1B, 0x70, (byte)pinNumber, (byte)onTimePulse, (byte)offTimePulse };

                int size = await _MPosConnection.writeAsync(DeviceID, cmd, true, true, 3000);
                MPosDebug.WriteLine("PrinterImplementation openDrawer : written bytes = " + size);
                MPosDebug.WriteLine("PrinterImplementation openDrawer : END", _DebugId);
                // A partial write counts as MPOS_FAIL_WRITE. Only writing all five bytes gives
                // MPOS_SUCCESS.
                if (size == cmd.Length) {
                    ret = MPosResult.MPOS_SUCCESS;
                } else {
                    ret = MPosResult.MPOS_FAIL_WRITE;
                }
            }

            return ret;
        }
    }
}
