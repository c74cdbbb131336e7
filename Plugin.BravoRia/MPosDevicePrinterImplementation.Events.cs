/*
 * Handles event wiring, status translation and several device-level print operations for the
 * printer implementation. Subscriptions to the data and status events go through custom accessors
 * that ignore a handler already in the list. A status value is stored in _lastStatus, the drawer
 * bits are removed for models whose name contains "SPP", and handlers are then notified only when
 * _AsbEnable is set or the caller forces it. Incoming bytes are filtered by device ID in BGATE
 * command mode and then handed to _DeviceDataProcessor. The public print methods run their helpers
 * on the default thread-pool scheduler, and the page-mode setters append raw command bytes to the
 * connection's stored buffer.
 */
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


        /// <summary>
        /// Backing delegate for dataEvent; the public accessors below control how handlers are
        /// added and removed.
        /// </summary>
        private event Action<byte[]> _dataEvent;

        public event Action<byte[]> dataEvent
        {
            add
            {
                // A handler that is already registered is not added a second time, so a repeated
                // subscription still gets one call per data event.
                if (!isDataEventHandlerRegistered(value))
                {
                    _dataEvent += value;
                }
            }
            remove
            {
                // Removal is skipped when nothing is registered; removing a handler that is not in
                // the list leaves the delegate unchanged.
                if (_dataEvent != null)
                {
                    _dataEvent -= value;
                }
            }
        }

        /// <summary>
        /// Delegate equality compares target and method, so two separately created delegates for
        /// the same method on the same object count as the same handler.
        /// </summary>
        private bool isDataEventHandlerRegistered(Delegate prospectiveHandler)
        {
            if (_dataEvent != null)
            {
                // The invocation list holds every single-cast handler in the combined delegate, so
                // the scan takes time in proportion to the number of subscribers.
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

        /// <summary>
        /// Backing delegate for statusUpdateEvent; it uses the same duplicate-suppressing add
        /// pattern as _dataEvent.
        /// </summary>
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

        /// <summary>
        /// Same scan as isDataEventHandlerRegistered, but over the status event's invocation list.
        /// </summary>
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

        /// <summary>
        /// Folds bits from the first three status bytes into one mask, so the array must hold at
        /// least three bytes or indexing throws. Example: {0x00, 0x21, 0x03} gives 0x80 from byte 1
        /// bit 0x20, 0x40 from byte 1 bit 0x01, and 0x04 from byte 2 bits 0x03, for a result of
        /// 0xC4.
        /// </summary>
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
                // Bit 0x02 is added only when 0x01 is not already set. For {0x20, 0x00, 0x0C} the
                // result stays 0x01, and the else branch is never reached because byte 2 matched
                // 0x0C.
                if ((convertedStatus & 0x01) == 0)
                {
                    convertedStatus |= 0x02;
                }
            }
            else if ((statusBufferArray[2] & 0x03) != 0)
            {
                // Paper nearend
                convertedStatus |= 0x04;
            }

            // Bits from different bytes are combined with OR, so several conditions can be
            // reported in one value.
            return convertedStatus;
        }

        // For Cashdrawer information, not used on these models
        private void removeCashDrawerStatus()
        {
            // Check if the printer is a kiosk printer and not able to use the cash drawer.
            if (!string.IsNullOrWhiteSpace(_ModelName) && _ModelName.Contains("SPP"))
            {
                // The constants are long, so ~ gives a negative long; the unchecked cast to uint
                // keeps the low 32 bits, for example ~0x100 becomes 0xFFFFFEFF, which clears only
                // that bit when ANDed.
                const long DrawerOpenEventNonKiosk = 0x00000100;
                const long DrawerOpenEventKiosk = 0x00000200;
                // unchecked is required because converting a negative constant long to uint would
                // otherwise fail to compile.
                _lastStatus &= unchecked((uint)~DrawerOpenEventNonKiosk);
                _lastStatus &= unchecked((uint)~DrawerOpenEventKiosk);
            }
        }

        /// <summary>
        /// Stores the status, strips the drawer bits, and then notifies subscribers. _lastStatus is
        /// updated even when the notification is suppressed, so later reads see the newest value.
        /// </summary>
        private void fireStatusUpdateEvent(uint status, bool forceFireEvent = false)
        {

            MPosDebug.WriteLine("PrinterImplementation: status = " + status);

            // Must come before removeCashDrawerStatus, which works on _lastStatus rather than on
            // the parameter.
            _lastStatus = status;
            removeCashDrawerStatus();
            // With _AsbEnable off, only calls that pass forceFireEvent reach subscribers.
            if (!_AsbEnable && !forceFireEvent)
            {
                return;
            }

            if (_statusUpdateEvent == null)
            {
                MPosDebug.WriteLine("PrinterImplementation statusUpdateEvent is null");
            }

            MPosDebug.WriteLine("PrinterImplementation fireStatusUpdateEvent");

            // Handlers receive the filtered _lastStatus, not the raw status argument; the
            // null-conditional makes the call a no-op when no one is subscribed.
            _statusUpdateEvent?.Invoke(_lastStatus);
        }



        /// <summary>
        /// A disconnect is reported as an offline status. It is not forced, so it is suppressed
        /// while _AsbEnable is false.
        /// </summary>
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("PrinterImplementation onDisconnectedEvent");

            fireStatusUpdateEvent(MPosResult.MPOS_STATUS_OFFLINE);
        }

        /// <summary>
        /// Null data is dropped. In BGATE mode, bytes for other devices are discarded; in every
        /// other mode all bytes are passed on.
        /// </summary>
        private void onDataReadEvent(int deviceId, byte[] data)
        {

            MPosDebug.WriteLine("PrinterImplementation onDataReadEvent" + " : deviceId = " + deviceId + ", DeviceID = " + DeviceID);

            if (data == null)
            {
                return;
            }

            switch (CommandMode)
            {
                case MPosCommandMode.MPOS_COMMAND_MODE_BGATE:
                    // Accepts data addressed to this device's own ID or to the all-devices ID.
                    if (deviceId != DeviceID && deviceId != MPosResult.MPOS_ALL_DEVICE_ID)
                    {
                        return;
                    }
                    break;

                default:
                    break;
            }
            // Accepted bytes go to the device data processor for parsing.
            _DeviceDataProcessor.writeData(data);
        }

        // MPosControllerDevices









        public async Task<int> getPrintBufferSize(Action<int> bufferSizeDelegate)
        {
            MPosDebug.WriteLine("PrinterImplementation getPrintBufferSize : START");
            // Returns MPOS_FAIL_NO_OPEN without calling the delegate when the device is not open
            // or has no connection.
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation getPrintBufferSize : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation getPrintBufferSize : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // The size passed to the callback is the length in bytes of what is stored in the
            // connection's buffer; a null buffer reports 0. The method contains no await, so it
            // completes synchronously.
            byte[] stored = _MPosConnection.getBufferStored();
            bufferSizeDelegate?.Invoke(stored == null ? 0 : stored.Length);
            MPosDebug.WriteLine("PrinterImplementation getPrintBufferSize : END");
            return MPosResult.MPOS_SUCCESS;
        }

        public async Task<int> clearPrintBuffer(Action<int> clearBufferResultDelegate)
        {
            MPosDebug.WriteLine("PrinterImplementation clearPrintBuffer : START");
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation clearPrintBuffer : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation clearPrintBuffer : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // The connection's result goes to the callback before the method returns, so the
            // caller sees the same value twice.
            int result = await _MPosConnection.clearBufferStored(DeviceID);
            clearBufferResultDelegate?.Invoke(result);
            MPosDebug.WriteLine("PrinterImplementation clearPrintBuffer : END");
            // Both branches return result, so the return value always equals what the callback
            // received.
            if (result != MPosResult.MPOS_SUCCESS)
                return result;
            return MPosResult.MPOS_SUCCESS;
        }


       

        public async Task<int> printDataMatrix(string data, int alignment, int moduleSize)
        {
            // StartNew with an async lambda yields Task<Task<int>>; the first await gets the inner
            // task and the second gets its int. Passing TaskScheduler.Default runs the work on the
            // thread pool rather than on the caller's scheduler.
            return await await Task.Factory.StartNew(async () =>
            {
                MPosDebug.WriteLine("PrinterImplementation printDataMatrix : START");

                int ret = await writeDataMatrix(data, alignment, moduleSize);

                MPosDebug.WriteLine("PrinterImplementation printDataMatrix : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                TaskScheduler.Default
            );
        }


        public async Task<int> printPDF417(string data, int symbology, int alignment, int columnNumber, int rowNumber, int moduleWidth, int moduleHeight, int eccLevel)
        {
            return await await Task.Factory.StartNew(async () =>
            {
                MPosDebug.WriteLine("PrinterImplementation printPDF417 : START");

                /* PDF417(Truncated PDF417) info */
                int[] param = { alignment, columnNumber, rowNumber, moduleWidth, moduleHeight, eccLevel };

                // Calls a different printPDF417 overload whose parameter order differs: symbology
                // first, eccLevel third, and data last.
                int ret = await printPDF417(symbology, alignment, eccLevel, columnNumber, rowNumber, moduleWidth, moduleHeight, data);

                MPosDebug.WriteLine("PrinterImplementation printPDF417 : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                TaskScheduler.Default
            );
        }



        public async Task<int> printBitmapFile(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            return await await Task.Factory.StartNew(async () =>
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : START");

                // Forwards all arguments unchanged to printBitmap inside the thread-pool task.
                int ret = await printBitmap(filePath, width, alignment, brightness, isDithering, isCompress);

                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                TaskScheduler.Default
            );
        }

        public async Task<int> printBitmapFile(string filePath, int width, int alignment, int threshold, int ditheringType, int compressType)
        {
            return await await Task.Factory.StartNew(async () =>
            {
                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : START");

                // Brightness is fixed at 50; any nonzero ditheringType or compressType is treated
                // as true.
                int ret = await printBitmap(filePath, width, alignment, 50, (ditheringType == 0) ? false : true, (compressType == 0) ? false : true);

                MPosDebug.WriteLine("PrinterImplementation printBitmapFile : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                TaskScheduler.Default
            );
        }



        public async Task<int> PrintBitmapWithBase64(string base64String, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            // Unwrap() does the job of the double await used elsewhere. An exception from
            // printBitmapWithBase64 is logged and caught, and the method then returns MPOS_FAIL.
            return await Task.Factory.StartNew(async () =>
            {
                const int defaultThreshold = 0;

                MPosDebug.WriteLine("PrinterImplementation PrintBitmapWithBase64 : START");

                var base64Image = base64String;
                var errCode = MPosResult.MPOS_FAIL;

                try
                {
                    errCode = await printBitmapWithBase64(width, alignment, brightness, isDithering, isCompress, base64Image);
                }
                catch (Exception e)
                {
                    MPosDebug.WriteLine("PrinterImplementation PrintBitmapWithBase64 : Exception = " + e);
                }

                MPosDebug.WriteLine("PrinterImplementation PrintBitmapWithBase64 : END");

                return errCode;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                TaskScheduler.Default
            ).Unwrap();
        }

        public async Task<int> printLine(int x1, int y1, int x2, int y2, int thickness)
        {
            // The lambda is synchronous, so StartNew returns Task<int> and a single await is
            // enough.
            return await Task.Factory.StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printLine : START");

                /* Draw line info */
                int[] param = { x1, y1, x2, y2, 0, 0, 0, 0, 0 };

                // The first argument false selects a line drawing. The parameter array carries the
                // four coordinates followed by five zeros.
                int ret = setPagemodeDrawing(false, param, thickness);

                MPosDebug.WriteLine("PrinterImplementation printLine : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                TaskScheduler.Default
            );
        }

        public async Task<int> printBox(int x1, int y1, int x2, int y2, int thickness)
        {
            return await Task.Factory.StartNew(() =>
            {
                MPosDebug.WriteLine("PrinterImplementation printBox : START");

                /* Draw box info */
                int[] param = { x1, y1, x2, y2, 0, 0, 0, 0, 0 };

                // Same call as printLine, but true selects a box built from the same nine-value
                // array.
                int ret = setPagemodeDrawing(true, param, thickness);


                MPosDebug.WriteLine("PrinterImplementation printBox : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                TaskScheduler.Default
            );
        }

        /// <summary>
        /// Does nothing with the key and always reports success.
        /// </summary>
        public async Task<int> setPDFLicenseKey(string key)
        {
            return MPosResult.MPOS_SUCCESS;
        }

        public async Task<int> printPdfFile(string filePath, int startPage, int endPage, int width, int alignment, int brightness, bool isDithering, bool isCompress)
        {
            return await await Task.Factory.StartNew(async () =>
            {
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : START");

                /* If isDithering is TRUE, then it is error diffusion method */
                int ditheringType = 0;
                if (isDithering)
                {
                    ditheringType = 3;
                }

                // Forwards to the helper overload that takes the page range as its last two
                // arguments.
                int ret = await printPdfFile(filePath, width, alignment, brightness, isDithering, isCompress, startPage, endPage);

                MPosDebug.WriteLine("PrinterImplementation printPdfFile : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                TaskScheduler.Default
            );
        }

        public async Task<int> printPdfFile(string filePath, int startPage, int endPage, int width, int alignment, int threshold, int ditheringType, int compressType)
        {
            return await await Task.Factory.StartNew(async () =>
            {
                MPosDebug.WriteLine("PrinterImplementation printPdfFile : START");

                // Forwards the page range, size, alignment and the integer dithering and
                // compression types to printPdf.
                int ret = await printPdf(filePath, startPage, endPage, width, alignment, ditheringType, compressType);

                MPosDebug.WriteLine("PrinterImplementation printPdfFile : END");

                return ret;
            }
            ,
                System.Threading.CancellationToken.None,
                System.Threading.Tasks.TaskCreationOptions.None,
                TaskScheduler.Default
            );
        }


        /// <summary>
        /// The value must match a member of at least one of the three code-page enums. The
        /// non-short-circuit | evaluates all three checks. Validation happens before the open
        /// check, so an unknown value returns 1012 even when the device is closed.
        /// </summary>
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
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }
            // If a device is connected, set the code page value
            else
            {
                // The encoding is stored only while a connection is open; a closed device leaves
                // the previous value in place.
                _TextEncoding = textEncoding;

                MPosDebug.WriteLine("PrinterImplementation setTextEncoding : TextEncoding = " + _TextEncoding, _DebugId);
                MPosDebug.WriteLine("PrinterImplementation setTextEncoding : END", _DebugId);
            }

            return MPosResult.MPOS_SUCCESS;
        }





        /// <summary>
        /// Builds the 10-byte command 0x1B 0x57 followed by x, y, width and height, each as a low
        /// byte then a high byte. Example: x = 300 gives 300 % 256 = 44 and 300 / 256 = 1.
        /// </summary>
        public int setPagemodePrintArea(int x, int y, int width, int height)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : START");

            // If a device is not connected, MPOS_FAIL_NO_OPEN return
            if ((IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Outside page mode this throws instead of returning an error code, so callers must
            // catch it.
            if (!(_MPosConnection._PageModeInOut))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodePrintArea : END");

                throw new Exception("NOT IN PAGE MODE");
            }

            // The command is appended to the stored buffer and is not sent here; it reaches the
            // printer only when the buffer is transmitted.
            byte[] printareaCommand = new byte[10];
            printareaCommand[0] = 0x1b;
            printareaCommand[1] = 0x57;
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

            return MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Appends a three-byte 0x1B 0x54 command whose last byte is the direction value. Unknown
        /// values return MPOS_FAIL_INVALID_PARAMETER and nothing is buffered.
        /// </summary>
        public int setPagemodeDirection(int direction)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : START");

            // If a device is not connected, MPOS_FAIL_NO_OPEN return
            if ((IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");

                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            if (!(_MPosConnection._PageModeInOut))
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");
                // Like setPagemodePrintArea, this throws rather than returning a code when the
                // connection is not in page mode.
                throw new Exception("NOT IN PAGE MODE");
            }

            // The third byte starts at 0 and is overwritten only for an accepted direction.
            byte[] directionCommand = new byte[3];
            directionCommand[0] = 0x1B;
            directionCommand[1] = 0x54;
            directionCommand[2] = 0x00;

            /* Check the direction */
            switch ((MPosPageModeDirection)direction)
            {
                /* Put the value in the second index of the direciton buffer */
                case MPosPageModeDirection.LEFT_TO_RIGHT:
                // Casting an int to the enum does not validate it, so the default branch is what
                // rejects integers that match none of the four listed directions.
                case MPosPageModeDirection.BOTTOM_TO_TOP:
                case MPosPageModeDirection.RIGHT_TO_LEFT:
                case MPosPageModeDirection.TOP_TO_BOTTOM:
                    // The raw integer is written as the command byte, so the enum's numeric values
                    // are the values sent to the printer.
                    directionCommand[2] = (byte)direction;

                    /* Save to the print buffer */
                    _MPosConnection.setBufferStored(directionCommand, true);
                    break;

                default:
                    MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");
                    return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            MPosDebug.WriteLine("PrinterImplementation setPagemodeDirection : END");

            return MPosResult.MPOS_SUCCESS;
        }

    }
}
