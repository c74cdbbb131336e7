/*
 * Sends text commands to a label printer over a connection that this class opens and configures.
 * openService builds the connection and attaches the read, disconnect and connect handlers. It
 * then opens the connection, sends a read-mode command through onConnectedEvent, and keeps the
 * device open only if the reported model name contains one of a fixed set of substrings; otherwise
 * it detaches the handlers, closes the connection and clears it. lockRFID, printBuffer,
 * setAutoCutter, setBackFeedOption and setBufferMode share one pattern: return MPOS_FAIL_NO_OPEN
 * unless IsOpen is true, build an ASCII command ending in CR LF, write it with a 3000 timeout, and
 * map a result of zero or less to MPOS_FAIL_WRITE.
 */
using System;
using System.Threading.Tasks;
using System.Text;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        /// <summary>
        /// The IsOpen guard matters because openService sets _MPosConnection to null when an open
        /// fails, so the connection must not be touched while closed.
        /// </summary>
        public async Task<int> lockRFID()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation lockRFID : START");

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation lockRFID : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation lockRFID : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            String printCommand = ">RFLK,";
            printCommand += "\r\n";
            MPosDebug.WriteLine("LabelPrinterImplementation lockRFID : printCommand = " + printCommand);

            // The full command ">RFLK,\r\n" is 8 ASCII bytes, but only a result of zero or less
            // counts as failure, so any positive count is reported as success.
            int iResult = await _MPosConnection.writeAsync(DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation lockRFID : written bytes = " + iResult);

            MPosDebug.WriteLine("PrinterImplementation lockRFID : END");
            return (iResult <= 0) ? MPosResult.MPOS_FAIL_WRITE : MPosResult.MPOS_SUCCESS;
        }



        /// <summary>
        /// Runs both as the connection's connected handler and as a direct call from openService.
        /// Being async void, it is not awaited, and its exceptions do not reach openService's try
        /// block. In BGATE mode the command comes from the builder. Otherwise a fixed five-byte
        /// command carries DeviceID in its fourth byte. When DeviceID is 255 or more outside BGATE
        /// mode, cmdAry stays null and null is passed to writeAsync.
        /// </summary>
        async void onConnectedEvent()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation onConnectedEvent");

            byte[] cmdAry = null;
            if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
            {
                cmdAry = MPosBgateCmdBuilder.getReadModeCmd((uint)DeviceID, BgateDeviceReadMode.AUTO_ENABLE);
            }
            else if (DeviceID < 255)
            {
                // The byte cast is reached only below 255, so the id is kept unchanged. For
                // example, DeviceID 3 gives {0x08, 0x7E, 0x52, 0x03, 0x01}.
                cmdAry = new byte[] { 0x08, 0x7E, 0x52, (byte)DeviceID, 0x01 };
            }
            await _MPosConnection.writeAsync(DeviceID, cmdAry, false, false, 3000);
        }


        public async Task<int> openService(int deviceId, uint timeout)
        {
            int result;
            MPosDebug.WriteLine("LabelPrinterImplementation openService : START");
            MPosDebug.WriteLine("LabelPrinterImplementation openService : ConnectionString = " + _ConnectionString);
            MPosDebug.WriteLine("LabelPrinterImplementation openService : CommandMode = " + CommandMode);

            // A null result returns MPOS_FAIL_CONNECT before any handler is attached, so there is
            // nothing to undo.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);
            if (_MPosConnection == null)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation openService : MPosConnectionBuilder.Current.Build failed.");
                MPosDebug.WriteLine("LabelPrinterImplementation openService : END");
                return MPosResult.MPOS_FAIL_CONNECT;
            }

            try
            {
                // The data stream is initialised before onDataReadEvent is attached, so the
                // handler starts against a freshly initialised stream.
                _DeviceDataProcessor.initDataStream();
                _MPosConnection.addDataReadEvent(onDataReadEvent);
                _MPosConnection.addDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.addConnectedEvent(onConnectedEvent);

                bool bConnect = await _MPosConnection.openAsync(DeviceType, timeout);
                if (bConnect == true)
                {
                    // DeviceID must be set before onConnectedEvent runs, because that method
                    // builds its command from DeviceID.
                    IsOpen = true;
                    DeviceID = deviceId;
                    onConnectedEvent();

                    if (IsOpen == true)
                    {
                        // The name is cleared before the query so a name from an earlier open
                        // cannot pass the model filter.
                        _ModelName = "";
                        // If getModelName returns anything but 0, the filter below is skipped and
                        // the device stays open.
                        if (await getModelName(null) == 0)
                        {
                            MPosDebug.WriteLine("LabelPrinterImplementation openService : _ModelName = " + _ModelName);
                            // Matching is by case-sensitive substring. "XD5-40t" passes through
                            // "XD5-", but a name holding only "XD5" without the hyphen fails and
                            // closes the device.
                            if (_ModelName.Contains("SLP") || _ModelName.Contains("SRP") || _ModelName.Contains("SPP") || _ModelName.Contains("XL5-") || _ModelName.Contains("XT5-") || _ModelName.Contains("XD3-") || _ModelName.Contains("XD5-") || _ModelName.Contains("XQ-") || _ModelName.Contains("XM7-") || _ModelName.Contains("XT3-"))
                            {
                                IsOpen = true;
                            }
                            else
                            {
                                IsOpen = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the open or the model query turns into a failed open through
                // the cleanup below.
                MPosDebug.WriteLine("LabelPrinterImplementation openService : ex.Message = " + ex.Message);
                IsOpen = false;
            }

            if (!IsOpen)
            {
                // If openAsync failed, DeviceID still holds its earlier value rather than
                // deviceId, and that earlier value is what gets removed.
                MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
                // Detaching mirrors the three registrations above, so a failed open leaves no
                // handler on the connection.
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                _MPosConnection.removeDisconnectedEvent(onDisconnectedEvent);
                _MPosConnection.removeConnectedEvent(onConnectedEvent);
                await _MPosConnection.closeAsync(10);
                _MPosConnection = null;
                result = MPosResult.MPOS_FAIL_CONNECT;
            }
            else
            {
                result = MPosResult.MPOS_SUCCESS;
            }

            // In BGATE mode a successful open registers the device id with the builder. A failure
            // in any mode calls RemoveDevice above instead.
            if ((CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE) && (result == MPosResult.MPOS_SUCCESS))
            {
                MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }

            MPosDebug.WriteLine("LabelPrinterImplementation openService : END");
            return result;
        }

        /// <summary>
        /// Reopens with the stored DeviceID, or returns MPOS_ALREADY_OPEN without touching the
        /// connection. Its log lines use the openService label.
        /// </summary>
        async Task<int> connect(uint timeout)
        {
            int result;
            if (IsOpen == true)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation openService : MPOS_ALREADY_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation openService : END");
                result = MPosResult.MPOS_ALREADY_OPEN;
            }
            else
            {
                result = await openService(DeviceID, timeout);
            }
            return result;
        }

        public async Task<int> printBuffer(int numberOfCopies)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : START");
            MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : numberOfCopies = " + numberOfCopies);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation printBuffer : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // The copy count is clamped to 1..65535 before formatting. For example, 0 gives "P1",
            // 70000 gives "P65535" and 3 gives "P3" followed by CR LF.
            if (1 > numberOfCopies)
            {
                numberOfCopies = 1;
            }

            if (65535 < numberOfCopies)
            {
                numberOfCopies = 65535;
            }

            String printCommand = "P";
            printCommand += numberOfCopies.ToString();

            int iResult = await _MPosConnection.writeAsync(DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation printBuffer : written bytes = " + iResult);

            MPosDebug.WriteLine("PrinterImplementation printBuffer : END");
            return (iResult <= 0) ? MPosResult.MPOS_FAIL_WRITE : MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Hands the bytes to directIO unchanged and returns its result. No IsOpen check or CR LF
        /// terminator is added here.
        /// </summary>
        public async Task<int> printRawData(byte[] data)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation printRawData : START");

            int result = await directIO(data);

            MPosDebug.WriteLine("LabelPrinterImplementation printRawData : END");

            return result;
        }

        public async Task<int> setAutoCutter(bool enable, int period)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : enable = " + enable + ", period = " + period);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setAutoCutter : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // A period of zero or less becomes 1 even when disabling, but the period is only sent
            // when enable is true. Enabling with 0 sends "CUTy,1", and disabling sends "CUTn".
            if (period <= 0)
            {
                period = 1;
            }

            String printCommand = "CUT";
            if (enable == true)
            {
                printCommand += "y,";
                printCommand += period;
            }
            else
            {
                printCommand += "n";
            }

            int iResult = await _MPosConnection.writeAsync(DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setAutoCutter : written bytes = " + iResult);

            MPosDebug.WriteLine("PrinterImplementation setAutoCutter : END");
            return (iResult <= 0) ? MPosResult.MPOS_FAIL_WRITE : MPosResult.MPOS_SUCCESS;
        }

        public async Task<int> setBackFeedOption(bool bEnable, int stepQuantity)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : bEnable = " + bEnable);
            MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : stepQuantity = " + stepQuantity);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setBackFeedOption : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // stepQuantity is sent as given, with no range check. Enabling with 5 sends "SF1,5",
            // enabling with -2 sends "SF1,-2", and disabling sends "SF0".
            String printCommand = "SF";
            if (bEnable == true)
            {
                printCommand += "1,";
                printCommand += stepQuantity;
            }
            else
            {
                printCommand += "0";
            }

            int iResult = await _MPosConnection.writeAsync(DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setBackFeedOption : written bytes = " + iResult);

            MPosDebug.WriteLine("PrinterImplementation setBackFeedOption : END");
            return (iResult <= 0) ? MPosResult.MPOS_FAIL_WRITE : MPosResult.MPOS_SUCCESS;
        }

        public async Task<int> setBufferMode(bool doubleBufferEnable)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : doubleBufferEnable = " + doubleBufferEnable);

            if (IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setBufferMode : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // The flag becomes a single digit, so true sends "SB1" and false sends "SB0", each
            // followed by CR LF.
            String printCommand = "SB";
            if (doubleBufferEnable == true)
            {
                printCommand += "1";
            }
            else
            {
                printCommand += "0";
            }

            int iResult = await _MPosConnection.writeAsync(DeviceID, System.Text.Encoding.ASCII.GetBytes(printCommand + "\r\n"), true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation setBufferMode : written bytes = " + iResult);

            MPosDebug.WriteLine("PrinterImplementation setBufferMode : END");
            return (iResult <= 0) ? MPosResult.MPOS_FAIL_WRITE : MPosResult.MPOS_SUCCESS;
        }
    }
}
