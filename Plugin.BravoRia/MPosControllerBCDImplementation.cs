/*
 * Drives a display device over an IMPosConnection by sending it raw byte commands. Callers pick an
 * interface and address with selectInterface and a command mode with selectCommandMode, then call
 * openService. openService builds the connection from those settings, subscribes four connection
 * callbacks and sets IsOpen; closeService unsubscribes them, drops the caller's event handlers and
 * closes the connection. Every output method except setTransaction first checks IsOpen and the
 * connection, then builds a command (text, cursor, screen clear, stored image), writes it tagged
 * with DeviceID and turns the write result into an MPosErrorCode value. Incoming data and
 * connection changes for this DeviceID are passed on through dataEvent and statusUpdateEvent.
 */
using Plugin.BravoRia.Abstractions;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Windows.Storage;
using Windows.Graphics.Imaging;
using System.Linq;
using Windows.UI.Xaml.Media.Imaging;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Holds one device's connection state and implements both the generic device interface (open,
    /// close, mode and interface selection) and the display command interface. Each instance owns
    /// its own connection and callback subscriptions.
    /// </summary>
    internal class MPosControllerBCDImplementation :
        MPosControllerBCD, MPosControllerDevices
    {
        /// <summary>
        /// Tag from DebugHelper.GetId, passed to some debug lines so output from several instances
        /// can be told apart.
        /// </summary>
        string _DebugId;

        /// <summary>
        /// Target id for every writeAsync call and the filter for incoming data. After construction
        /// it changes only when openService succeeds with a new deviceId.
        /// </summary>
        public int DeviceID { get; private set; }                                   //	Device ID for Bluetooth
        public MPosDeviceType DeviceType { get; private set; }                      //	Printer or Display
        public MPosInterfaceType InterfaceType { get; private set; }
        public bool IsOpen { get; private set; }                                    //	A flag indicates whether the printer opened or not
        public MPosCommandMode CommandMode { get; private set; }
        /// <summary>
        /// Null until openService builds it. It is set back to null when an open fails and in
        /// closeService, so the write methods test it together with IsOpen.
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; } = null;           //	Connection class instance
        /// <summary>
        /// Address given to selectInterface and handed unchanged to the connection builder on open.
        /// </summary>
        public string _ConnectionString { get; private set; } = null;
        /// <summary>
        /// openService calls initDataStream on this processor before each open attempt.
        /// </summary>
        private MPosDeviceDataProcessor _DeviceDataProcessor =
            new MPosDeviceDataProcessor();  //	Device data processor

        /// <summary>
        /// deviceType is cast to MPosDeviceType without range checking. Interface, address and
        /// command mode keep their defaults until the select methods are called.
        /// </summary>
        public MPosControllerBCDImplementation(int deviceType, int deviceId)
        {
            MPosDebug.WriteLine($"BCDImplementation Constructor : START");
            DeviceID = deviceId;
            DeviceType = (MPosDeviceType)deviceType;
            _DebugId = DebugHelper.GetId(this);
            MPosDebug.WriteLine($"BCDImplementation Constructor : DeviceID = {DeviceID}");
            MPosDebug.WriteLine($"BCDImplementation Constructor : DeviceType = {DeviceType}");
            MPosDebug.WriteLine($"BCDImplementation Constructor : END", _DebugId);
            MPosDebug.WriteLine($"BCDImplementation Constructor : END");
        }

        //========= MPosControllerDevices I/F implements =========

        public async Task<int> openService(uint timeout = 5)
        {
            // Same check as in the two-argument overload. Here it returns before any start-of-call
            // debug output is written.
            if (IsOpen)
            {
                MPosDebug.WriteLine($"BCDImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine($"BCDImplementation openService : END");
                return MPosResult.MPOS_ALREADY_OPEN;   // already open
            }
            // Reopens with the current DeviceID. With an int and a uint argument, this call binds
            // to the two-parameter overload.
            return await openService(DeviceID, timeout);
        }

        /// <summary>
        /// Reads InterfaceType, _ConnectionString and CommandMode, so selectInterface and
        /// selectCommandMode must be called first. Returns MPOS_SUCCESS, MPOS_ALREADY_OPEN or
        /// MPOS_FAIL_CONNECT.
        /// </summary>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            int ret = MPosErrorCode.MPOS_SUCCESS;
            MPosDebug.WriteLine($"BCDImplementation openService : START");
            MPosDebug.WriteLine($"BCDImplementation openService : ConnectionString = {_ConnectionString}");
            MPosDebug.WriteLine($"BCDImplementation openService : CommandMode = {CommandMode}");
            if (IsOpen)
            {
                MPosDebug.WriteLine($"BCDImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine($"BCDImplementation openService : END");
                return MPosResult.MPOS_ALREADY_OPEN;   // already open
            }
            // Builds a new connection on every open attempt. The command mode is passed as its
            // integer value.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(
                InterfaceType, _ConnectionString,
                (int)CommandMode);

            // A null result returns before any handler is attached, so there is nothing to undo.
            if (_MPosConnection == null)     //	Method call on while connection is not set up.
            {
                MPosDebug.WriteLine($"BCDImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine($"BCDImplementation openService : END");
                return MPosResult.MPOS_FAIL_CONNECT;   // open failed
            }

            try
            {
                _DeviceDataProcessor.initDataStream();

                // Handlers are attached before openAsync so that callbacks the connection raises
                // while opening reach this instance.
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);
                _MPosConnection.addDeviceListUpdateEvent(onDeviceListUpdateEvent);

                // openAsync returning false leaves IsOpen false without an exception, and the same
                // cleanup below runs.
                if (await _MPosConnection.openAsync(DeviceType, timeout) == true)
                {
                    IsOpen = true;
                    // DeviceID is replaced only after a successful open. A failed attempt keeps
                    // the previous id, and the cleanup below uses that id.
                    DeviceID = deviceId;
                    // Called directly because the connection is already up. onConnectedEvent is
                    // async void, so the read-mode write and the NORMAL status it sends may still
                    // be running when openService returns.
                    onConnectedEvent();
                }
            }
            catch(Exception ex)
            {
                MPosDebug.WriteLine($"BCDImplementation openService : ex.Message = {ex.Message}");
                // Any exception from opening is logged and turned into a normal failure, which the
                // cleanup below handles.
                IsOpen = false;
            }

            // Undoes every subscription made above, closes the connection with a fixed timeout of
            // 10 and drops it, so a later openService starts fresh.
            if (IsOpen == false)
            {
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(10);
                _MPosConnection = null;
                ret = MPosResult.MPOS_FAIL_CONNECT;   // open failed
            }
            else
            {
                ret = MPosErrorCode.MPOS_SUCCESS;
            }
            // Only in BGATE mode is the device registered with the builder. closeService removes
            // it again in the same mode.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE &&
                    ret == MPosErrorCode.MPOS_SUCCESS)
            {
                //	Add the device
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }

            MPosDebug.WriteLine($"BCDImplementation openService : END");
            return ret;
        }

        /// <summary>
        /// Returns MPOS_SUCCESS in every case, including when nothing is open; it still clears
        /// IsOpen and the event handlers.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)     //	Close operation
        {
            MPosDebug.WriteLine($"BCDImplementation closeService : START");
            // Mirrors the AddDevice call that openService makes in BGATE mode.
            if(CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);

            IsOpen = false;
            // Removes all caller subscriptions, so callers must subscribe again after reopening.
            statusUpdateEvent = null;
            dataEvent = null;
            // Detaches the same four handlers openService attached before closing, so no callback
            // reaches this instance afterwards.
            if (_MPosConnection != null)
            {
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                _MPosConnection.removeDeviceListUpdateEvent(onDeviceListUpdateEvent);
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }

            MPosDebug.WriteLine($"BCDImplementation closeService : END");
            return MPosErrorCode.MPOS_SUCCESS;
        }

        public bool isOpen()
        {
            return IsOpen;
        }

        /// <summary>
        /// The value is cast without validation and always returns success. It takes effect at the
        /// next openService, and onConnectedEvent and closeService also read it.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine($"BCDImplementation selectCommandMode : START");
            MPosDebug.WriteLine($"BCDImplementation selectCommandMode : commandMode = {commandMode}");
            CommandMode = (MPosCommandMode)commandMode;
            MPosDebug.WriteLine($"ScannerImplementation selectCommandMode : END");
            return MPosErrorCode.MPOS_SUCCESS;
        }

        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine($"BCDImplementation selectInterface : START");
            MPosDebug.WriteLine($"BCDImplementation selectInterface : interfaceType = {interfaceType} address = {address}");
            // Accepts only values that are defined members of MPosInterfaceType. For example, an
            // undefined 99 returns MPOS_FAIL_INVALID_PARAMETER and keeps the earlier interface and
            // address. The address itself is not checked.
            if ((Enum.GetValues(typeof(MPosInterfaceType))).Cast<int>().Any(x => x == interfaceType))
            {
                InterfaceType = (MPosInterfaceType)interfaceType;
                _ConnectionString = address;
                MPosDebug.WriteLine($"BCDImplementation selectInterface : _ConnectionString = {_ConnectionString}");
                MPosDebug.WriteLine($"BCDImplementation selectInterface : END");
                return MPosErrorCode.MPOS_SUCCESS;
            }
            else
            {
                MPosDebug.WriteLine($"BCDImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine($"BCDImplementation selectInterface : END");
                return MPosErrorCode.MPOS_FAIL_INVALID_PARAMETER;
            }
        }

        //========= MPosControllerBCD I/F implements =========

        public async Task<int> setTransaction(int transactionMode)
        {
            return MPosErrorCode.MPOS_FAIL_UNRECOGNIZED_COMMAND;
        }

        /// <summary>
        /// Sends the caller's bytes unchanged. The two flags are false, true here, while the other
        /// write methods pass true, true.
        /// </summary>
        public async Task<int> directIO(byte[] data)
        {
            MPosDebug.WriteLine($"BCDImplementation directIO : START");

            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine($"BCDImplementation directIO : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine($"BCDImplementation directIO : END");
                return MPosErrorCode.MPOS_FAIL_NO_OPEN;
            }

            int writeLength = 0;

            // Null data skips the write, so writeLength stays 0 and the method reports
            // MPOS_FAIL_WRITE_TIMEOUT.
            if (data != null)
            {
                MPosDebug.WriteLine($"BCDImplementation directIO : data.Length = {data.Length}");
                writeLength = await _MPosConnection.writeAsync(DeviceID, data,
                    false, true);
                MPosDebug.WriteLine($"BCDImplementation directIO : written bytes = {writeLength}");
            }

            // Any positive count counts as success, even if fewer bytes than data.Length were
            // written.
            if (writeLength <= 0)
            {
                MPosDebug.WriteLine($"BCDImplementation directIO : END");
                return MPosErrorCode.MPOS_FAIL_WRITE_TIMEOUT;
            }

            MPosDebug.WriteLine($"BCDImplementation directIO : END");
            return MPosErrorCode.MPOS_SUCCESS;
        }

        public async Task<int> displayString(String data, int codePage, int internationalCharacterSet, int line)
        {
            MPosDebug.WriteLine($"BCDImplementation displayString : START", _DebugId);
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine($"BCDImplementation displayString : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine($"BCDImplementation displayString : END");
                return MPosErrorCode.MPOS_FAIL_NO_OPEN;
            }

            List<byte> cmdList = new List<byte>();
            cmdList.AddRange(getMoveCursorPosCmd(1, (byte)line));
            cmdList.AddRange(getInternationalCharSetCmd(internationalCharacterSet));
            // Can throw if codePage has no .NET encoding. Nothing here catches that, so the
            // exception reaches the caller.
            cmdList.AddRange(getEncodedTextData(data, codePage));

            int writeLength = 0;

            // The cursor and character set commands always add 7 bytes, so the write runs even for
            // an empty string.
            if (cmdList.Count != 0)
            {
                writeLength = await _MPosConnection.writeAsync(DeviceID, cmdList.ToArray(),
                    true, true);
            }

            MPosDebug.WriteLine($"BCDImplementation displayString : written bytes = {writeLength}");
            if (writeLength <= 0)
            {
                MPosDebug.WriteLine($"BCDImplementation displayString : END");
                return MPosErrorCode.MPOS_FAIL_WRITE_TIMEOUT;
            }

            MPosDebug.WriteLine($"BCDImplementation displayString : END");
            return MPosErrorCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// Returns the code page select command followed by the text bytes. An empty string returns
        /// an empty array, and no select command is sent.
        /// </summary>
        private byte[] getEncodedTextData(String data, int codepage)
        {
            byte[] encodedTextdata = null;

            if (data.Length <= 0)
                return new byte[0];

            // Registers the code pages provider so Encoding.GetEncoding can return legacy code
            // pages such as 437, 874 and 1253. The registration repeats on every call.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

            byte[] charsetCmd = null;
            // Null when the code page is rejected. The text is then sent without a select command.
            charsetCmd = getCharactersetCmd(codepage);

            byte[] textData = null;
            switch ((MPosCodePage)codepage)
            {
                // These two code page values go to the package's own encoder instead of a .NET
                // encoding.
                case MPosCodePage.BCD_27:
                case MPosCodePage.BCD_28:
                    textData = MPosCharacterEncoder.getFarsiEncodingData(data, (MPosCodePage)codepage);
                    break;

                case MPosCodePage.BCD_49:
                case MPosCodePage.BCD_50:
                case MPosCodePage.BCD_51:
                    textData = MPosCharacterEncoder.getVietnamEncodingData(data, (MPosCodePage)codepage);
                    break;

                case MPosCodePage.BCD_864:
                case MPosCodePage.BCD_1256:
                    // For these two code pages the caller's text is replaced by a fixed message
                    // encoded with code page 437.
                    textData = Encoding.GetEncoding(437).GetBytes("NOT SUPPORTED CODEPAGE");
                    break;

                case MPosCodePage.BCD_928:
                    // The select command for this value comes from getCharactersetCmd, but the
                    // text bytes are produced with code page 1253.
                    textData = Encoding.GetEncoding(1253).GetBytes(data);
                    break;

                // Five code page values share code page 874 for their text bytes. Each still gets
                // its own select byte in getCharactersetCmd.
                case MPosCodePage.BCD_23:
                case MPosCodePage.BCD_31:
                case MPosCodePage.BCD_34:
                case MPosCodePage.BCD_35:
                case MPosCodePage.BCD_39:
                    textData = Encoding.GetEncoding(874).GetBytes(data);
                    break;

                default:
                    // The integer is passed straight to GetEncoding, so it must be a code page
                    // number .NET knows. For example, 850 encodes with code page 850.
                    textData = Encoding.GetEncoding(codepage).GetBytes(data);
                    break;
            }

            // Joins the two arrays with the command first. A 3-byte command and 5 text bytes give
            // 8 bytes.
            if (charsetCmd != null)
            {
                encodedTextdata = new byte[charsetCmd.Length + textData.Length];
                System.Buffer.BlockCopy(charsetCmd, 0, encodedTextdata, 0, charsetCmd.Length);
                System.Buffer.BlockCopy(textData, 0, encodedTextdata, charsetCmd.Length, textData.Length);
            }
            else
            {
                encodedTextdata = textData;
            }

            return encodedTextdata;
        }

        //===========================================
        public async Task<int> storeImage(Object platformImage, int width, int imageNumber)
        {
            // Stores a WriteableBitmap, or a BitmapImage loaded from an application URI, under
            // imageNumber. A width of -2 keeps the native size; any other nonzero width scales the
            // image to that width. Unlike the simpler commands, success requires that the whole
            // command is written.
            MPosDebug.WriteLine($"BCDImplementation storeImage : START");
            MPosDebug.WriteLine($"BCDImplementation storeImage : width = {width}, imageNumber = {imageNumber}");

            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine($"BCDImplementation storeImage : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine($"BCDImplementation storeImage : END");
                return MPosErrorCode.MPOS_FAIL_NO_OPEN;
            }

            // Zero is rejected because the scaled height is computed by multiplying by width,
            // which would give a height of zero.
            if (width == 0)
            {
                MPosDebug.WriteLine($"BCDImplementation storeImage : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine($"BCDImplementation storeImage : END");
                return MPosErrorCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Any other object type, including null, is rejected before any conversion work
            // starts.
            if (!(platformImage is BitmapImage || platformImage is WriteableBitmap))
            {
                MPosDebug.WriteLine($"BCDImplementation storeImage : Type not supported");
                MPosDebug.WriteLine($"BCDImplementation storeImage : END");
                return MPosErrorCode.MPOS_FAIL_INVALID_PARAMETER;                
            }

            int writelength = 0;
            byte[] printImage = null;
            try
            {
                // A WriteableBitmap has no source file, so it goes through the re-encoding
                // overload.
                if (platformImage is WriteableBitmap)
                {
                    printImage =
                            await getPrintImageData(platformImage as WriteableBitmap,
                            width, imageNumber);
                }
                else
                {
                    // Resolves the BitmapImage's UriSource with GetFileFromApplicationUriAsync, so
                    // only images created from application URIs can be read. Others throw, and the
                    // catch below handles them.
                    StorageFile imageFile =
                        await StorageFile.GetFileFromApplicationUriAsync((platformImage as BitmapImage).UriSource);
                    using (var stream = await imageFile.OpenAsync(FileAccessMode.Read))
                    {
                        printImage =
                            await getPrintImageData(await BitmapDecoder.CreateAsync(stream),
                            width, imageNumber);
                    }
                }
            }
            catch(Exception ex)
            {
                // Exceptions are only logged. printImage stays null, and the check below reports
                // MPOS_FAIL_WRITE_TIMEOUT.
                MPosDebug.WriteLine($"BCDImplementation storeImage : Exception = {ex}");
            }
            if (printImage != null)
                writelength = await _MPosConnection.writeAsync(DeviceID, printImage,
                        true, true
                );
            MPosDebug.WriteLine($"BCDImplementation storeImage : written bytes = {writelength}");

            // A conversion failure and a short write both return MPOS_FAIL_WRITE_TIMEOUT.
            if (printImage == null ||
                    writelength != printImage.Length)
            {
                MPosDebug.WriteLine($"BCDImplementation storeImage : END");
                return MPosErrorCode.MPOS_FAIL_WRITE_TIMEOUT;
            }

            MPosDebug.WriteLine($"BCDImplementation storeImage : END");
            return MPosErrorCode.MPOS_SUCCESS;
        }

        /// <summary>
        /// Reads an image file by app URI or by path, decodes it with a decoder chosen from its
        /// extension and stores it under imageNumber. Access-denied and file-not-found errors map
        /// to their own codes; other failures map to MPOS_FAIL_WRITE_TIMEOUT.
        /// </summary>
        public async Task<int> storeImageFile(string filePath, int width, int imageNumber)
        {
            // Default result. It is kept when an exception does not match either of the HResults
            // handled below.
            int result = MPosErrorCode.MPOS_FAIL_WRITE_TIMEOUT;
            MPosDebug.WriteLine($"BCDImplementation storeImageFile : START");
            MPosDebug.WriteLine($"BCDImplementation storeImageFile : filePath = {filePath}, width = {width}, imageNumber = {imageNumber}");

            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine($"BCDImplementation storeImageFile : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine($"BCDImplementation storeImageFile : END");
                return MPosErrorCode.MPOS_FAIL_NO_OPEN;
            }

            MPosDebug.WriteLine($"BCDImplementation storeImageFile : filePath = {filePath}");
            MPosDebug.WriteLine($"BCDImplementation storeImageFile : width = {width}");

            // check if Image Type is supported
            Guid bitmapDecoderGuid;
            // ToUpper makes the extension test case-insensitive, so photo.Jpg is accepted.
            string format = filePath.ToUpper();
            if (format.EndsWith(".JPG"))
            {
                bitmapDecoderGuid = BitmapDecoder.JpegDecoderId;
            }
            else if (format.EndsWith(".JPEG"))
            {
                bitmapDecoderGuid = BitmapDecoder.JpegDecoderId;
            }
            else if (format.EndsWith(".GIF"))
            {
                bitmapDecoderGuid = BitmapDecoder.GifDecoderId;
            }
            else if (format.EndsWith(".PNG"))
            {
                bitmapDecoderGuid = BitmapDecoder.PngDecoderId;
            }
            else if (format.EndsWith(".BMP"))
            {
                bitmapDecoderGuid = BitmapDecoder.BmpDecoderId;
            }
            else
            {
                MPosDebug.WriteLine($"BCDImplementation storeImageFile : MPOS_FAIL_NOT_SUPPORTED_IMAGE_TYPE");
                MPosDebug.WriteLine($"BCDImplementation storeImageFile : END");
                // An unsupported extension throws instead of returning a code. It is outside the
                // try block, so it reaches the caller, and it is checked before width.
                throw new Exception("NOT SUPPORTED IMAGE TYPE");
            }

            if (width == 0)
            {
                MPosDebug.WriteLine($"BCDImplementation storeImageFile : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine($"BCDImplementation storeImageFile : END");
                return MPosErrorCode.MPOS_FAIL_INVALID_PARAMETER;
            }

            int writelength = 0;
            byte[] printImage = null;
            try
            {
                StorageFile imageFile = null;
                // Paths containing one of the application URI schemes are resolved as URIs.
                // Anything else is treated as a file system path.
                if (filePath.Contains("ms-appx:///") ||
                    filePath.Contains("ms-appdata:///") ||
                    filePath.Contains("ms-appx-web:///"))
                    imageFile =
                        await StorageFile.GetFileFromApplicationUriAsync(new Uri(filePath));
                else
                    imageFile =
                        await StorageFile.GetFileFromPathAsync(filePath);

                if (imageFile != null)
                {
                    //	open stream for the image
                    using (var stream = await imageFile.OpenAsync(FileAccessMode.Read))
                    {
                        // The decoder is forced to the format named by the extension. A file whose
                        // content does not match fails here, and the catch below handles it.
                        BitmapDecoder decoder =
                            await BitmapDecoder.CreateAsync(bitmapDecoderGuid, stream);

                        printImage =
                        await getPrintImageData(decoder,
                            width, imageNumber);
                        if (printImage != null)
                            writelength = await _MPosConnection.writeAsync(DeviceID, printImage, true, true);
                    }
                }
                MPosDebug.WriteLine($"BCDImplementation storeImageFile : written bytes = {writelength}");
                // Success is set first and then undone if conversion returned nothing or the write
                // was short.
                result = MPosErrorCode.MPOS_SUCCESS;
                if (printImage == null ||
                    writelength != printImage.Length)
                {
                    result = MPosErrorCode.MPOS_FAIL_WRITE_TIMEOUT;
                }
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine($"BCDImplementation storeImageFile : Exception Code = 0x{ex.HResult:X2}");
                MPosDebug.WriteLine($"BCDImplementation storeImageFile : Exception = {ex}");
                MPosDebug.WriteLine($"BCDImplementation storeImageFile : END");
                // 0x80070005 is logged as an UnauthorizedAccessException and reported as
                // MPOS_FAIL_WRITE_PERMISSION. 0x80070002 is logged as a FileNotFoundException and
                // reported as MPOS_FAIL_FILE_NOT_FOUND.
                if (ex.HResult == unchecked((int)0x80070005))
                {
                    result = MPosErrorCode.MPOS_FAIL_WRITE_PERMISSION;
                    MPosDebug.WriteLine($"BCDImplementation storeImageFile : UnauthorizedAccessException");
                }
                else if (ex.HResult == unchecked((int)0x80070002))
                {
                    MPosDebug.WriteLine($"BCDImplementation storeImageFile : FileNotFoundException");
                    result = MPosErrorCode.MPOS_FAIL_FILE_NOT_FOUND;
                }
            }

            MPosDebug.WriteLine($"BCDImplementation storeImageFile : END");
            return result;
        }

        /// <summary>
        /// Converts a WriteableBitmap into a store command by writing it to a temporary file and
        /// reading it back resized. It tries the formats in order BMP, PNG, JPEG, GIF, TIFF and
        /// JPEG XR and stops at the first that yields a command. Returns null for a null bitmap or
        /// when all six attempts fail.
        /// </summary>
        async Task<byte[]> getPrintImageData(WriteableBitmap wb, int width, int num)
        {
            MPosDebug.WriteLine($"BCDImplementation getPrintImageData : START");
            MPosDebug.WriteLine($"BCDImplementation getPrintImageData : WriteableBitmap");
            // Filled by getResizedPixelData; index 0 is passed as the width and index 1 as the
            // height.
            uint[] pixelSize = new uint[2];
            byte[] pixelData = null;
            byte[] escIcmd = null;
            StorageFile file = null;
            Guid bitmapEncoder = BitmapEncoder.BmpEncoderId;
            Guid bitmapDecoder = BitmapDecoder.BmpDecoderId;

            if (wb == null)
            {
                MPosDebug.WriteLine($"BCDImplementation getPrintImageData : END");
                return escIcmd;
            }

            // The loop stops as soon as escIcmd is set, so later formats are tried only when
            // earlier ones fail.
            for (int index = 0; index < 6 && escIcmd == null; index++)
            {
                switch (index)
                {
                    case 0:
                        bitmapEncoder = BitmapEncoder.BmpEncoderId;
                        bitmapDecoder = BitmapDecoder.BmpDecoderId;
                        break;
                    case 1:
                        bitmapEncoder = BitmapEncoder.PngEncoderId;
                        bitmapDecoder = BitmapDecoder.PngDecoderId;
                        break;
                    case 2:
                        bitmapEncoder = BitmapEncoder.JpegEncoderId;
                        bitmapDecoder = BitmapDecoder.JpegDecoderId;
                        break;
                    case 3:
                        bitmapEncoder = BitmapEncoder.GifEncoderId;
                        bitmapDecoder = BitmapDecoder.GifDecoderId;
                        break;
                    case 4:
                        bitmapEncoder = BitmapEncoder.TiffEncoderId;
                        bitmapDecoder = BitmapDecoder.TiffDecoderId;
                        break;
                    case 5:
                        bitmapEncoder = BitmapEncoder.JpegXREncoderId;
                        bitmapDecoder = BitmapDecoder.JpegXRDecoderId;
                        break;
                }

                file = await MPosImagePrintCommand.writeableBitmapToStorageFile(wb, bitmapEncoder);
                // The temporary file is deleted only when one was created. The file reference is
                // cleared before the next attempt.
                if (file != null)
                {
                    pixelData =
                        await MPosImagePrintCommand.getResizedPixelData(file, bitmapDecoder, width, pixelSize);
                    file = null;
                    await MPosImagePrintCommand.deleteTempImageFile();
                }

                // Uses the same fixed trailing arguments as the decoder overload, so both paths
                // produce the same command layout.
                if ((pixelData != null))
                    escIcmd = MPosImagePrintCommand.getEscICmd(pixelData,
                        pixelSize[0], pixelSize[1],
                        num, 50, 0, false, 128
                    );
                // Cleared so that a later attempt never reuses pixels from an earlier one.
                pixelData = null;
            }
            MPosDebug.WriteLine($"BCDImplementation getPrintImageData : END");
            return escIcmd;
        }

        /// <summary>
        /// Decodes the image to BGRA pixels at the target size and builds the store command from
        /// them. Returns null on any exception, which callers report as MPOS_FAIL_WRITE_TIMEOUT.
        /// </summary>
        async Task<byte[]> getPrintImageData(BitmapDecoder decoder, int width, int imageNumer)
        {
            byte[] escIcmd = null;
            MPosDebug.WriteLine($"BCDImplementation getPrintImageData : START");
            try
            {
                uint pixelWidth;
                uint pixelHeight;

                // -2 keeps the decoder's native size and skips scaling.
                if (width == -2)
                {
                    pixelWidth = decoder.PixelWidth;
                    pixelHeight = decoder.PixelHeight;
                }
                else // in case of width == user specified
                {
                    pixelWidth = (uint)width;
                    // Keeps the aspect ratio using integer division. For example, a 400x300 image
                    // at width 200 gives 300*200/400 = 150 rows.
                    pixelHeight = (decoder.PixelHeight * pixelWidth) / decoder.PixelWidth;
                }

                BitmapTransform transform = new BitmapTransform()
                {
                    ScaledWidth = pixelWidth,
                    ScaledHeight = pixelHeight
                };

                // Requests 4 bytes per pixel with straight alpha. EXIF orientation is ignored, so
                // a rotated photo is stored as its pixels lie in the file.
                PixelDataProvider pixelData = await decoder.GetPixelDataAsync(
                    BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Straight,
                    transform,
                    ExifOrientationMode.IgnoreExifOrientation,
                    ColorManagementMode.DoNotColorManage);
                // The buffer has width*height*4 bytes. For example, 200x150 gives 120000 bytes.
                byte[] srcPixels = pixelData.DetachPixelData();
                escIcmd =
                    MPosImagePrintCommand.getEscICmd(srcPixels,
                        pixelWidth, pixelHeight,
                        imageNumer, 50, 0, false, 128
                    );
            }
            catch (Exception ex)
            {
                MPosDebug.WriteLine($"BCDImplementation getPrintImageData : ex = {ex.Message}");
            }
            MPosDebug.WriteLine($"BCDImplementation getPrintImageData : END");
            return escIcmd;
        }

        //===========================================
        public async Task<int> displayImage(int imageNumber, int xPos, int yPos)
        {
            // Shows a stored image with a single 6-byte command. result starts as success and
            // changes only when the write returns zero or less.
            int result = MPosErrorCode.MPOS_SUCCESS;
            MPosDebug.WriteLine($"BCDImplementation displayImage : START", _DebugId);
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine($"BCDImplementation displayImage : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine($"BCDImplementation displayImage : END");
                return MPosErrorCode.MPOS_FAIL_NO_OPEN;
            }
            List<byte> cmdList = new List<byte>();
            cmdList.AddRange(getImageDisplayCmd(imageNumber, xPos, yPos));

            int writeLength = 0;
            // The command is always 6 bytes, so the write always runs.
            if (cmdList.Count != 0)
            {
                writeLength =
                    await _MPosConnection.writeAsync(DeviceID, cmdList.ToArray(),
                        true, true);

                MPosDebug.WriteLine($"BCDImplementation displayImage : written bytes = {writeLength}");
                if (writeLength <= 0)
                {
                    result = MPosErrorCode.MPOS_FAIL_WRITE_TIMEOUT;
                }
            }

            MPosDebug.WriteLine($"BCDImplementation displayImage : END");

            return result;
        }

        public async Task<int> clearImage(int imageNumber)
        {
            // Deletes one stored image with a 4-byte command. imageNumber is cut to one byte.
            MPosDebug.WriteLine($"BCDImplementation clearImage : START", _DebugId);
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine($"BCDImplementation clearImage : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine($"BCDImplementation clearImage : END");
                return MPosErrorCode.MPOS_FAIL_NO_OPEN;
            }
            int writeLength = await _MPosConnection.writeAsync(DeviceID, getClearImageCmd(imageNumber), true, true);

            MPosDebug.WriteLine($"BCDImplementation clearImage : written bytes = {writeLength}");
            if (writeLength <= 0)
            {
                MPosDebug.WriteLine($"BCDImplementation clearImage : END");
                return MPosErrorCode.MPOS_FAIL_WRITE_TIMEOUT;
            }

            MPosDebug.WriteLine($"BCDImplementation clearImage : END");
            return MPosErrorCode.MPOS_SUCCESS;
        }
        //===========================================
        public async Task<int> showCursor(int cursor)
        {
            // Sends a 3-byte cursor mode command. The cursor value is cut to one byte, and no
            // range check is made.
            MPosDebug.WriteLine($"BCDImplementation showCursor : START", _DebugId);
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine($"BCDImplementation showCursor : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine($"BCDImplementation showCursor : END");
                return MPosErrorCode.MPOS_FAIL_NO_OPEN;
            }
            int writeLength = await _MPosConnection
                .writeAsync(DeviceID, getShowCursorCmd(cursor), true, true);

            MPosDebug.WriteLine($"BCDImplementation showCursor : written bytes = {writeLength}");
            if (writeLength <= 0)
            {
                MPosDebug.WriteLine($"BCDImplementation showCursor : END");
                return MPosErrorCode.MPOS_FAIL_WRITE_TIMEOUT;
            }

            MPosDebug.WriteLine($"BCDImplementation showCursor : END");
            return MPosErrorCode.MPOS_SUCCESS;
        }
        //===========================================
        public async Task<int> clearScreen()
        {
            // Sends the single clear byte. Any positive write count counts as success.
            MPosDebug.WriteLine($"BCDImplementation clearScreen : START", _DebugId);
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine($"BCDImplementation clearScreen : MPOS_FAIL_NO_OPEN", _DebugId);
                MPosDebug.WriteLine($"BCDImplementation clearScreen : END");
                return MPosErrorCode.MPOS_FAIL_NO_OPEN;
            }
            int writeLength = await _MPosConnection
                .writeAsync(DeviceID, getClearScreenCmd(), true, true);

            MPosDebug.WriteLine($"BCDImplementation clearScreen : written bytes = {writeLength}");
            if (writeLength <= 0)
            {
                MPosDebug.WriteLine($"BCDImplementation clearScreen : END");
                return MPosErrorCode.MPOS_FAIL_WRITE_TIMEOUT;
            }

            MPosDebug.WriteLine($"BCDImplementation clearScreen : END");
            return MPosErrorCode.MPOS_SUCCESS;
        }

        //================================================================
        /*
         *	Event connector
         *	
         */
        //================================================================

        public event Action<byte[]> dataEvent;
        /// <summary>
        /// dataEvent and statusUpdateEvent are raised from the connection callbacks below.
        /// statusUpdateEvent gets CONNECTION_STATUS_NORMAL or CONNECTION_STATUS_DISCONNECT.
        /// closeService clears both, so callers must subscribe again after every open.
        /// </summary>
        public event Action<uint> statusUpdateEvent;

        /// <summary>
        /// Runs both as a connection callback and directly from openService. It sends a read-mode
        /// command with AUTO_ENABLE for this DeviceID, then reports NORMAL. It is async void, so
        /// its exceptions are not returned to any caller.
        /// </summary>
        private async void onConnectedEvent()
        {
            MPosDebug.WriteLine($"BCDImplementation onConnectedEvent");
            byte[] connectCmd = null;
            // In BGATE mode the builder produces the command from DeviceID. Otherwise the fixed
            // 5-byte form is used, which carries DeviceID in one byte and so is built only when
            // DeviceID is below 255.
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                connectCmd = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID,
                    BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if (DeviceID < 255)
            {
                connectCmd = new byte[]
                {
                        0x08, 0x7E, 0x52, (byte)DeviceID, (byte)BgateDeviceReadMode.AUTO_ENABLE //	READ MODE
                };
            }

            // The status is raised only after this write has been awaited.
            await _MPosConnection.writeAsync(DeviceID, connectCmd, false, false);
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine($"BCDImplementation onConnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine($"BCDImplementation onConnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke(MPosConnectionStatus.CONNECTION_STATUS_NORMAL);
        }

        /// <summary>
        /// Only forwards the disconnect as a status. IsOpen and the connection stay as they are
        /// until closeService.
        /// </summary>
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine($"BCDImplementation onDisconnectedEvent");
            if (statusUpdateEvent == null)
            {
                MPosDebug.WriteLine($"BCDImplementation onDisconnectedEvent : statusUpdateEvent is null");
            }
            MPosDebug.WriteLine($"BCDImplementation onDisconnectedEvent : fireStatusUpdateEvent");
            statusUpdateEvent?.Invoke(MPosConnectionStatus.CONNECTION_STATUS_DISCONNECT);
        }

        /// <summary>
        /// Drops null data and data tagged with another device id, so dataEvent receives only bytes
        /// for this DeviceID.
        /// </summary>
        private void onDataReadEvent(Int32 deviceId, Byte[] data)
        {
            MPosDebug.WriteLine($"BCDImplementation onDataReadEvent : deviceId = {deviceId}, DeviceID = {DeviceID}");
            if (data == null)
                return;

            if (deviceId != DeviceID)
                return;

            if (dataEvent == null)
            {
                MPosDebug.WriteLine($"BCDImplementation onDataReadEvent : dataEvent is null");
            }
            dataEvent?.Invoke(data);
        }

        /// <summary>
        /// Reports NORMAL when the updated list contains DeviceID and DISCONNECT otherwise. For
        /// example, DeviceID 3 with the list {1, 2} reports DISCONNECT.
        /// </summary>
        private void onDeviceListUpdateEvent(int[] devList)
        {
            if (!(devList.Any(x => x == DeviceID)))
            {
                statusUpdateEvent?.Invoke(MPosConnectionStatus.CONNECTION_STATUS_DISCONNECT);
                return;
            }
            statusUpdateEvent?.Invoke(MPosConnectionStatus.CONNECTION_STATUS_NORMAL);
        }

        #region Private methods
        /// <summary>
        /// Builds the 4-byte cursor move command: US, '$', column, row. displayString always passes
        /// column 1.
        /// </summary>
        private byte[] getMoveCursorPosCmd(byte posX, byte posY)
        {
            byte[] moveCursorPosCmd = new byte[4];
            /* US  |  U1  |  U2  |  U3  */
            moveCursorPosCmd[0] = 0x1F;      // 0x1F : US
            moveCursorPosCmd[1] = 0x24;      // 0x24 : '$'
            moveCursorPosCmd[2] = posX;
            moveCursorPosCmd[3] = posY;
            return moveCursorPosCmd;
        }

        /* 4.1.6  Selection of international character sets */
        /* ESC  |  U1  |  U2  */
        /*  1B    52     N    */
        private byte[] getInternationalCharSetCmd(int interCharSet)
        {
            // Builds a 3-byte command. The third byte is the character set number cut to one byte,
            // so 256 becomes 0.
            byte[] interCharSetCmd = new byte[3];

            interCharSetCmd[0] = 0x1B;     // 0x1B : ESC
            interCharSetCmd[1] = 0x52;     // 0x52 : 'R'
            interCharSetCmd[2] = (byte)interCharSet;  // n : 0 ~ 13(U.S.A~Turkey)
            return interCharSetCmd;
        }

        /// <summary>
        /// A single 0x0C byte, the ASCII form feed.
        /// </summary>
        private byte[] getClearScreenCmd()
        {
            byte[] clearCmd = new byte[1];
            clearCmd[0] = 0xC;
            return clearCmd;
        }

        /// <summary>
        /// Builds a 4-byte command. The last byte carries the image number, cut to one byte.
        /// </summary>
        private byte[] getClearImageCmd(int imageNumber)
        {
            byte[] clearCmd = new byte[4];

            /* ESC  | U1 | U2 |  U3 | */
            /* 0x1B | 'I'| 0x01 | (1-8) */
            clearCmd[0] = 0x1B;      /* ESC */
            clearCmd[1] = (byte)'I';
            clearCmd[2] = 0x01;
            clearCmd[3] = (byte)imageNumber;

            return clearCmd;
        }

        /// <summary>
        /// Builds a 3-byte command: US, 'C' and the cursor mode in one byte.
        /// </summary>
        private byte[] getShowCursorCmd(int cursor)
        {
            byte[] showCursorInfoCmd = new byte[3];

            /* US  |  U1  |   U2  |   U3   */
            showCursorInfoCmd[0] = 0x1F;               //US
            showCursorInfoCmd[1] = (byte)'C';                //'C'
            showCursorInfoCmd[2] = (byte)cursor;             //0(CURSOR_ON), 1(CURSOR_OFF), 2(CURSOR_BLKN)
            return showCursorInfoCmd;
        }

        /// <summary>
        /// Returns ESC 't' followed by a selector byte, or null when the value is neither a member
        /// of MPosCodePage nor between 0 and 100. A null result makes getEncodedTextData send the
        /// text without this command.
        /// </summary>
        private byte[] getCharactersetCmd(int characterset)
        {
            MPosDebug.WriteLine($"BCDImplementation getCharactersetCmd : START", _DebugId);
            MPosDebug.WriteLine($"BCDImplementation getCharactersetCmd : characterset = {characterset}", _DebugId);

            bool isSupported = (Enum.GetValues(typeof(MPosCodePage))).Cast<int>().Any(x => x == characterset);
            if (characterset >= 0 && characterset <= 100)
                isSupported = true;
            if ( isSupported == false )
            {
                MPosDebug.WriteLine($"BCDImplementation getCharactersetCmd : END", _DebugId);
                return null;
            }

            byte[] setCharsetCmd = new byte[3];

            setCharsetCmd[0] = 0x1B;
            setCharsetCmd[1] = 0x74;
            // Each listed code page has its own selector byte; BCD_27 and BCD_28 share one. An
            // accepted value that matches no case is sent as its own low byte.
            switch((MPosCodePage)characterset)
            {
                case MPosCodePage.BCD_437:
                    setCharsetCmd[2] = 0x00;
                    break;
                case MPosCodePage.BCD_932:
                    setCharsetCmd[2] = 0x01;
                    break;
                case MPosCodePage.BCD_850:
                    setCharsetCmd[2] = 0x02;
                    break;
                case MPosCodePage.BCD_860:
                    setCharsetCmd[2] = 0x03;
                    break;
                case MPosCodePage.BCD_863:
                    setCharsetCmd[2] = 0x04;
                    break;
                case MPosCodePage.BCD_865:
                    setCharsetCmd[2] = 0x05;
                    break;
                case MPosCodePage.BCD_1252:
                    setCharsetCmd[2] = 0x10;
                    break;
                case MPosCodePage.BCD_866:
                    setCharsetCmd[2] = 0x11;
                    break;
                case MPosCodePage.BCD_852:
                    setCharsetCmd[2] = 0x12;
                    break;
                case MPosCodePage.BCD_858:
                    setCharsetCmd[2] = 0x13;
                    break;
                case MPosCodePage.BCD_862:
                    setCharsetCmd[2] = 0x15;
                    break;
                case MPosCodePage.BCD_864:
                    setCharsetCmd[2] = 0x16;
                    break;
                case MPosCodePage.BCD_1253:
                    setCharsetCmd[2] = 0x18;
                    break;
                case MPosCodePage.BCD_1254:
                    setCharsetCmd[2] = 0x19;
                    break;
                case MPosCodePage.BCD_1257:
                    setCharsetCmd[2] = 0x1A;
                    break;
                case MPosCodePage.BCD_27:
                    setCharsetCmd[2] = 0x1B;
                    break;
                case MPosCodePage.BCD_28:
                    setCharsetCmd[2] = 0x1B;
                    break;
                case MPosCodePage.BCD_1251:
                    setCharsetCmd[2] = 0x1C;
                    break;
                case MPosCodePage.BCD_737:
                    setCharsetCmd[2] = 0x1D;
                    break;
                case MPosCodePage.BCD_775:
                    setCharsetCmd[2] = 0x1E;
                    break;
                case MPosCodePage.BCD_1255:
                    setCharsetCmd[2] = 0x21;
                    break;
                case MPosCodePage.BCD_855:
                    setCharsetCmd[2] = 0x24;
                    break;
                case MPosCodePage.BCD_857:
                    setCharsetCmd[2] = 0x25;
                    break;
                case MPosCodePage.BCD_928:
                    setCharsetCmd[2] = 0x26;
                    break;
                case MPosCodePage.BCD_1256:
                    setCharsetCmd[2] = 0x28;
                    break;
                case MPosCodePage.BCD_1258:
                    setCharsetCmd[2] = 0x29;
                    break;
                case MPosCodePage.BCD_1250:
                    setCharsetCmd[2] = 0x2F;
                    break;
                case MPosCodePage.BCD_28605:
                    setCharsetCmd[2] = 0x30;
                    break;
                case MPosCodePage.BCD_49:
                    setCharsetCmd[2] = 0x31;
                    break;
                case MPosCodePage.BCD_50:
                    setCharsetCmd[2] = 0x32;
                    break;
                case MPosCodePage.BCD_51:
                    setCharsetCmd[2] = 0x33;
                    break;
                case MPosCodePage.BCD_23:
                    setCharsetCmd[2] = 0x17;
                    break;
                case MPosCodePage.BCD_31:
                    setCharsetCmd[2] = 0x1F;
                    break;
                case MPosCodePage.BCD_34:
                    setCharsetCmd[2] = 0x22;
                    break;
                case MPosCodePage.BCD_35:
                    setCharsetCmd[2] = 0x23;
                    break;
                case MPosCodePage.BCD_39:
                    setCharsetCmd[2] = 0x27;
                    break;
                default:
                    setCharsetCmd[2] = (byte)characterset;
                    break;
            }

            if ( setCharsetCmd != null )
                MPosDebug.WriteLine($"BCDImplementation getCharactersetCmd : command[2] = {setCharsetCmd[2]}", _DebugId);
            MPosDebug.WriteLine($"BCDImplementation getCharactersetCmd : END", _DebugId);
            return setCharsetCmd;
        }

        /// <summary>
        /// Builds a 6-byte command: ESC, 'I', 0x03, then X position, line and image number. Each of
        /// the three values is cut to one byte.
        /// </summary>
        byte[] getImageDisplayCmd(int nImageNumber, int posX, int posY)
        {
            byte[] showImageCmd = new byte[6];
            /* ESC  | U1 | U2 |  U3 | U4 | U5 | U6*/
            /* 0x1B | 'I'| 0x03 | X(0~128) | LinNM(max=10) | Image NUM(1-8) */
            showImageCmd[0] = 0x1B;  /* ESC */
            showImageCmd[1] = (byte)'I';
            showImageCmd[2] = 0x03;
            showImageCmd[3] = (byte)posX;
            showImageCmd[4] = (byte)posY;
            showImageCmd[5] = (byte)nImageNumber;
            return showImageCmd;
        }
#endregion
    }
}
