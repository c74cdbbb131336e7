/*
 * Printer operations for a partial device class: building command bytes, sending them over the
 * shared _MPosConnection, and reporting status. Most public operations first check IsOpen and the
 * connection and return MPOS_FAIL_NO_OPEN if either fails; checkPrinterStatus and closeService
 * skip that check. Status is shared through _lastStatus and _AsbEnable, which the ASB, battery and
 * printer-status methods read or set before raising status update events. The battery query writes
 * a request and then reads its reply from _DeviceDataProcessor. closeService clears this shared
 * state and closes the connection, so the guarded methods return not open afterwards.
 */
using System;
using System.Threading.Tasks;

using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        public int setPagemodePosition(int x, int y)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : START");

            if(!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Here the check throws an exception instead of returning a result code, so callers
            // must catch it.
            if(!_MPosConnection._PageModeInOut)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : END");
                throw new Exception("NOT IN PAGE MODE");
            }
            
            byte[] cmdData = {0x1b, 0x24, 0x00, 0x00, 0x1d, 0x24, 0x00, 0x00};
            // Each coordinate is stored as a low byte then a high byte; for example x = 300 gives
            // 300 % 256 = 44 and 300 / 256 = 1.
            cmdData[2] = (byte)(x % 256);
            cmdData[3] = (byte)(x / 256);
            // The vertical value is doubled before it is split, so y = 150 becomes 300 and is
            // stored as 44, 1.
            cmdData[6] = (byte)((y * 2) % 256);
            cmdData[7] = (byte)((y * 2) / 256);

            // The command is handed to setBufferStored rather than writeAsync, so no written-byte
            // count is checked and the method reports success once the command is passed on.
            _MPosConnection.setBufferStored(cmdData, true);

            MPosDebug.WriteLine("PrinterImplementation setPagemodePosition : END");
            return MPosResult.MPOS_SUCCESS;
        }


        /// <summary>
        /// Because of the null-conditional call, nothing happens when no handler is attached,
        /// including after closeService sets _dataEvent to null.
        /// </summary>
        private void fireDataEvent(byte[] dataArray)
        {
            _dataEvent?.Invoke(dataArray);
        }

        public async Task<int> printBitmapWithBase64(int width, int alignment, int brightness, bool isDithering, bool isCompress, string base64String)
        {
            int ret = MPosResult.MPOS_FAIL;
            byte [] imgPrintCmd = null;

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : START");

            if(!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : width = " + width.ToString() + ", alignment = " + alignment.ToString() + ", brightness = " + brightness.ToString());
            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : isDithering = " + isDithering.ToString() + ", isCompress = " + isCompress.ToString());

            try
            {
                // The base64 text is decoded into an in-memory stream so that BitmapDecoder can
                // read it as an image.
                InMemoryRandomAccessStream imageStream = new InMemoryRandomAccessStream();
                using (DataWriter dataWriter = new DataWriter(imageStream))
                {
                    dataWriter.WriteBytes(Convert.FromBase64String(base64String));

                    #pragma warning disable 4014
                    await dataWriter.StoreAsync();
                    #pragma warning restore 4014

                    // After writing, the stream position is at the end, so it is rewound to let
                    // the decoder read from the first byte.
                    imageStream.Seek(0);
                    var decoder = await BitmapDecoder.CreateAsync(imageStream);
                    var orgBmp = await decoder.GetSoftwareBitmapAsync();

                    MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : PixelHeight = " + orgBmp.PixelHeight.ToString() + ", PixelWidth = " + orgBmp.PixelWidth.ToString());

                    uint resizeWidth = 0;
                    uint resizeHeight = 0;
                    // Any negative width, not only -2, keeps the image at its decoded size.
                    if(width == -2 || width < 0)
                    {
                        resizeWidth = decoder.PixelWidth;
                        resizeHeight = decoder.PixelHeight;
                    }
                    else
                    {
                        resizeWidth = (uint)width;
                        // The height is scaled in proportion to the new width, using unsigned
                        // integer division. For example, a 400x300 image with width 200 gives 300
                        // * 200 / 400 = 150.
                        resizeHeight = decoder.PixelHeight * resizeWidth / decoder.PixelWidth;
                    }

                    BitmapTransform transform = new BitmapTransform()
                    {
                        ScaledWidth = resizeWidth,
                        ScaledHeight = resizeHeight,
                    };

                    MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : PixelWidth = " + decoder.PixelWidth.ToString() + ", PixelHeight = " + decoder.PixelHeight.ToString());
                    MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : resizeWidth = " + resizeWidth.ToString() + ", resizeHeight = " + resizeHeight.ToString());
                    
                    var pixeldata = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8, BitmapAlphaMode.Straight, transform, 
                                                                    ExifOrientationMode.IgnoreExifOrientation, ColorManagementMode.DoNotColorManage);

                    if(pixeldata != null)
                    {
                        // The RLE command is chosen only when the class is not in page mode and
                        // compression was requested. Otherwise the GS v0 builder is used, so in
                        // page mode compression is ignored.
                        if(!_PageModeInOut && isCompress)
                        {
                            //In standard mode, compress function is available.
                            imgPrintCmd = MPosImagePrintCommand.getRleCmd(pixeldata.DetachPixelData(), transform.ScaledWidth, transform.ScaledHeight,
                                                                    (uint)brightness, alignment, isDithering, 128);
                        }
                        else
                        {
                            imgPrintCmd = MPosImagePrintCommand.getGSv0Cmd(pixeldata.DetachPixelData(), transform.ScaledWidth, transform.ScaledHeight,
                                                                    (uint)brightness, alignment, isDithering, 128);
                        }
                        
                        // The method succeeds only if the connection reports writing the whole
                        // command. A short write leaves ret at MPOS_FAIL.
                        int writtenBytes = await _MPosConnection.writeAsync(DeviceID, imgPrintCmd, true, true, 3000);

                        MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : written bytes = " + writtenBytes.ToString() + ", imgPrintCmd = " + imgPrintCmd.Length.ToString());

                        if (writtenBytes == imgPrintCmd.Length)
                        {
                            ret = MPosResult.MPOS_SUCCESS;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : ex = " + e.Message);
                ret = MPosResult.MPOS_FAIL_IMAGE;
            }

            MPosDebug.WriteLine("PrinterImplementation printBitmapWithBase64 : END");
            return ret;
        }

        public async Task<int> asbEnable(bool enable)
        {
            MPosDebug.WriteLine("PrinterImplementation asbEnable : START");

            if(!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation asbEnable : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation asbEnable : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            
            byte[] cmdData = {0x1d, 0x61, 0xff};
            // The flag is set before the write, so status handling can see it during the call. It
            // is reset below if nothing was written.
            _AsbEnable = enable;

            // Disabling sends no command: it only clears the flag and returns success.
            if(enable)
            {
                // Only a zero written-byte count is treated as failure here; a partial write still
                // counts as success.
                if((await _MPosConnection.writeAsync(DeviceID, cmdData, true, true, 3000)) == 0)
                {
                    _AsbEnable = false;
                    MPosDebug.WriteLine("PrinterImplementation asbEnable : failed to write ASB-Enable data");
                    MPosDebug.WriteLine("PrinterImplementation asbEnable : END");
                    return MPosResult.MPOS_FAIL_WRITE;
                }
                else
                {
                    // On success, the current _lastStatus is sent out at once so listeners start
                    // from a known value.
                    fireStatusUpdateEvent(_lastStatus, true);
                }
            }

            MPosDebug.WriteLine("PrinterImplementation asbEnable : END");
            return MPosResult.MPOS_SUCCESS;
        }

        public async Task<uint> checkBattStatus()
        {
            byte[] readData = null;
            // This starting value is returned unchanged when no reply arrives, when the reply is
            // too short or when its marker byte does not match a known case.
            uint battStatus = 1000;
            int indexStart = -1;

            MPosDebug.WriteLine("PrinterImplementation checkBattStatus : START");

            if(!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation checkBattStatus : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation checkBattStatus : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // When bit 64 is already set in _lastStatus, the device is not queried and the full
            // cached status is returned.
            if((_lastStatus & 64) != 0)
            {
                MPosDebug.WriteLine("PrinterImplementation checkBattStatus : MPOS_STATUS_BATT_LOW");
                MPosDebug.WriteLine("PrinterImplementation checkBattStatus : END");
                return _lastStatus;
            }
            
            byte[]cmdData = {0x1d, 0x49, 0x62, 0x1d, 0x49, 0x42 };

            if((await _MPosConnection.writeAsync(DeviceID, cmdData, true, true, 3000)) > 0)
            {
                if((readData = await _DeviceDataProcessor.getDataFromMemoryStream(0x0b, null, 2000)) == null)
                {
                    MPosDebug.WriteLine("PrinterImplementation checkBattStatus : writeAsync failed.");
                    MPosDebug.WriteLine("PrinterImplementation checkBattStatus : END");
                    return battStatus;
                }

                // The scan looks for the first 0x37 that is directly followed by 0x45. The bounds
                // check stops the loop before reading past the end when 0x37 is the last byte.
                for(int ii = 0; ii < readData.Length; ii ++)
                {
                    if(readData[ii] == 0x37)
                    {
                        if(ii + 1 >= readData.Length)
                        {
                            break;
                        }

                        if(readData[ii + 1] == 0x45)
                        {
                            indexStart = ii;
                            break;
                        }
                    }
                }
            }

            // This also covers a failed write, where readData stays null because the read was
            // never attempted.
            if(readData == null)
            {
                MPosDebug.WriteLine("PrinterImplementation checkBattStatus : writeAsync failed.");
                MPosDebug.WriteLine("PrinterImplementation checkBattStatus : END");
                return battStatus;
            }

            MPosDebug.WriteLine("PrinterImplementation checkBattStatus : readData.Length = " + readData.Length.ToString());
            
            if(readData.Length < 4)
            {
                MPosDebug.WriteLine("PrinterImplementation checkBattStatus : Less than 4 bytes");
                return battStatus;
            }
            
            // A reply of at least four bytes without the 0x37, 0x45 pair returns 0, the same value
            // as the 0x30 case below.
            if(indexStart == -1)
            {
                MPosDebug.WriteLine("0x37, 0x45 not found. indexStart : " + indexStart.ToString());
                return 0;
            }
            
            // The pair must be followed by a value byte and then a 0x00 byte. For example, the
            // reply 0x37, 0x45, 0x32, 0x00 gives indexStart 0, reads 0x32 and returns 32.
            if(readData[indexStart] == 0x37 && readData[indexStart + 1] == 0x45 && indexStart + 3 < readData.Length && readData[indexStart + 3] == 0x00)
            {
                MPosDebug.WriteLine("PrinterImplementation checkBattStatus : readData = " + readData[indexStart + 2].ToString());
                switch(readData[indexStart + 2])
                {
                    // Only the 0x30 case returns without raising a status update event; the other
                    // three matched cases raise one with the mapped value.
                    case 0x30:
                        battStatus = 0;
                        break;

                    case 0x31:
                        battStatus = 16;
                        fireStatusUpdateEvent(battStatus, false);
                        break;

                    case 0x32:
                        battStatus = 32;
                        fireStatusUpdateEvent(battStatus, false);
                        break;

                    case 0x33:
                        battStatus = 64;
                        fireStatusUpdateEvent(battStatus, false);
                        break;
                }
            }

            MPosDebug.WriteLine("PrinterImplementation checkBattStatus : END");
            return battStatus;
        }

        public async Task<uint> checkPrinterStatus()
        {
            MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : START");

            // With ASB enabled, the cached status is pushed through fireStatusUpdateEvent before
            // the handler is called directly below.
            if(_AsbEnable)
            {
                fireStatusUpdateEvent(_lastStatus, false);
                MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : _AsbEnable");
            }

            MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : _lastStatus = 0x" + _lastStatus.ToString("X2"));
            MPosDebug.WriteLine("PrinterImplementation checkPrinterStatus : END");

            // The handler is called on every call, whether or not ASB is enabled. Without ASB it
            // gets the cached _lastStatus, since nothing here queries the device.
            _statusUpdateEvent?.Invoke(_lastStatus);

            return _lastStatus;
        }
        
        public async Task<int> closeService(uint closeTimeout = 30000)
        {
            MPosDebug.WriteLine("PrinterImplementation closeService : START", _DebugId);

            // The device is removed from the connection builder's registry and the local state is
            // cleared before the connection is closed, so the guarded methods return not open even
            // while closeAsync is still pending.
            MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);

            IsOpen = false;
            _AsbEnable = false;
            _statusUpdateEvent = null;
            _dataEvent = null;
            _DeviceDataProcessor.clearDataStream();

            if(_MPosConnection != null)
            {
                // All four connection handlers are detached before closing, so the closing
                // connection no longer calls back into this object.
                _MPosConnection.removeStatusUpdateEvent(new Action<int, byte[]>(onStatusUpdateEvent));
                _MPosConnection.removeDataReadEvent(new Action<int, byte[]>(onDataReadEvent));
                _MPosConnection.removeDisconnectedEvent(new Action(onDisconnectedEvent));
                _MPosConnection.removeConnectedEvent(new Action(onConnectedEvent));

                // After the awaited close, the connection reference is dropped so later calls see
                // a null connection.
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }

            MPosDebug.WriteLine("PrinterImplementation closeService : END", _DebugId);
            return MPosResult.MPOS_SUCCESS;
        }
    }
}
