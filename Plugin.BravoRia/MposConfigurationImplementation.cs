/*
 * Holds the connection settings for one MPOS device, opens and closes its connection, and sends
 * configuration commands to it. It also files asynchronous replies so request methods can collect
 * them. Callers set the interface, address and command mode first, then call openService, which
 * builds the connection from those values, registers onDataReadEvent, sends a reset, queries the
 * lowest device id and only then marks the instance open. Every command method checks IsOpen and
 * the connection first, writes a command built by MPosBgateCmdBuilder to DeviceID, and, for reads,
 * polls _CmdDictionary until onDataReadEvent has stored a reply under the expected first byte.
 * closeService undoes registration, closes the connection and drops all event subscribers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    /// <summary>
    /// Implements both the controller configuration and the device-list interfaces, so one instance
    /// serves as configuration object and command channel for the same connection.
    /// </summary>
    class MposConfigurationImplementation : MPosControllerConfig, MPosControllerDevices
    {
        private MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();

        private String _DebugId = null;

        /// <summary>
        /// Fixed at construction; openService(uint) and every command write use this id, not the id
        /// passed to the two-argument openService.
        /// </summary>
        public int DeviceID { get; private set; } = 0;

        public MPosDeviceType DeviceType { get; private set; }

        /// <summary>
        /// Becomes true only after openAsync succeeds and the reset write and lowest-id query
        /// finish without throwing; closeService and any failed open set it back to false.
        /// </summary>
        public Boolean IsOpen { get; private set; } = false;

        public MPosCommandMode CommandMode { get; private set; }

        public IMPosConnection _MPosConnection { get; private set; } = null;

        public String _ConnectionString { get; private set; } = null;

        public MPosInterfaceType InterfaceType { get; private set; }

        /// <summary>
        /// Mailbox between onDataReadEvent, which stores each reply payload keyed by its first
        /// byte, and the read methods, which poll for their key and remove the entry after reading
        /// it.
        /// </summary>
        public Dictionary<byte, byte[]> _CmdDictionary { get; private set; } = new Dictionary<byte, byte[]>();

        /// <summary>
        /// Stores only the id and type; interface, address and command mode keep their defaults
        /// until selectInterface and selectCommandMode are called.
        /// </summary>
        public MposConfigurationImplementation(MPosDeviceType deviceType, int deviceId)
        {
            MPosDebug.WriteLine("ConfigurationImplementation Constructor : START");

            this.DeviceID = deviceId;

            this.DeviceType = deviceType;

            MPosDebug.WriteLine("ConfigurationImplementation Constructor : DeviceID = " + DeviceID.ToString());

            MPosDebug.WriteLine("ConfigurationImplementation Constructor : DeviceType = " + DeviceType.ToString());

            MPosDebug.WriteLine("ConfigurationImplementation Constructor : END");
        }

        /// <summary>
        /// Short-circuits when already open, otherwise opens using the stored DeviceID.
        /// </summary>
        public async Task<int> openService(uint timeout = 5)
        {
            if (IsOpen == true) {
                MPosDebug.WriteLine("ConfigurationImplementation openService : MPOS_ALREADY_OPEN");

                MPosDebug.WriteLine("ConfigurationImplementation openService : END");

                return MPosFunctionResultCode.Already_Open;
            }

            return await openService(DeviceID, timeout);
        }

        /// <summary>
        /// The deviceId argument is written to the log only; the connection is built from
        /// InterfaceType, _ConnectionString and CommandMode, so those must be set before this call.
        /// </summary>
        public async Task<int> openService(int deviceId = 0, uint timeout = 5)
        {
            MPosDebug.WriteLine("ConfigurationImplementation openService : START");

            int result = MPosFunctionResultCode.Success;

            MPosDebug.WriteLine("ConfigurationImplementation openService : deviceId = " + deviceId.ToString() + ", timeout = " + timeout.ToString());

            MPosDebug.WriteLine("ConfigurationImplementation openService : InterfaceType = " + InterfaceType.ToString() + ", _ConnectionString = " + _ConnectionString);

            MPosDebug.WriteLine("ConfigurationImplementation openService : CommandMode = " + CommandMode.ToString());

            if (IsOpen == true) {
                MPosDebug.WriteLine("ConfigurationImplementation openService : MPOS_ALREADY_OPEN");

                MPosDebug.WriteLine("ConfigurationImplementation openService : END");

                return MPosFunctionResultCode.Already_Open;
            }

            // A null result means no connection could be built for the selected interface and
            // address, reported as device not found.
            _MPosConnection = MPosConnectionBuilderImplementation.Build(InterfaceType, _ConnectionString, (int)CommandMode);

            if (_MPosConnection == null) {
                MPosDebug.WriteLine("ConfigurationImplementation openService : MPosConnectionBuilder.Current.Build failed.");

                MPosDebug.WriteLine("ConfigurationImplementation openService : END");

                return MPosFunctionResultCode.Fail_Device_Not_Found;
            }

            try
            {
                // The handler is registered before opening so replies that arrive during the reset
                // and id query are already routed into _CmdDictionary.
                _MPosConnection.addDataReadEvent(onDataReadEvent);

                if (await _MPosConnection.openAsync(DeviceType, timeout) == true)
                {
                    // Sent to id 255 with a 3000 ms timeout right after the port opens; its bytes
                    // are passed through as they stand.
                    byte[] bgateResetCmd = new byte[] { 0x08, 0x7E, 0x50, 0x01 };

                    await _MPosConnection.writeAsync(255, bgateResetCmd, false, false, 3000);

                    // Awaited before IsOpen is set, so an exception here also counts as a failed
                    // open.
                    await _MPosConnection.getLowestDeviceId();

                    IsOpen = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception from registration, open, reset or id query is logged and treated
                // as not open, so callers get a result code instead of an exception.
                MPosDebug.WriteLine("ConfigurationImplementation openService : ex.Message = " + ex.Message);

                IsOpen = false;
            }

            // On failure closeService tears down the half-built connection, which also removes the
            // handler and clears all event subscribers.
            if (IsOpen == false) {
                result = MPosFunctionResultCode.Fail_Device_Not_Found;

                await closeService();
            }
            else {
                result = MPosFunctionResultCode.Success;
                // Only BGATE mode registers the device id with the builder; closeService removes
                // it under the same condition, so CommandMode must not change between open and
                // close.
                if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
                    MPosConnectionBuilderImplementation.AddDevice(DeviceID);
            }

            MPosDebug.WriteLine("ConfigurationImplementation openService : END");

            return result;
        }

        /// <summary>
        /// Returns Success even when no connection exists, so it can be called from openService's
        /// failure path and repeatedly.
        /// </summary>
        public async Task<int> closeService(uint closeTimeout = 0)
        {
            MPosDebug.WriteLine("ConfigurationImplementation closeService : START");
            if (_MPosConnection != null)
            {
                // Unregisters from the builder before the handler is removed and the connection
                // closed, mirroring the order of openService.
                if (CommandMode == MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
                    MPosConnectionBuilderImplementation.RemoveDevice(DeviceID);
                _MPosConnection.removeDataReadEvent(onDataReadEvent);
                await _MPosConnection.closeAsync(closeTimeout);
                _MPosConnection = null;
            }

            IsOpen = false;

            // Clearing both events means subscribers must attach again after every reopen.
            statusUpdateEvent = null;
            dataEvent = null;

            MPosDebug.WriteLine("ConfigurationImplementation closeService : END");
            return MPosFunctionResultCode.Success;
        }

        public Boolean isOpen()
        {
            return IsOpen;
        }

        /// <summary>
        /// Accepts any int and casts it without a range check; the value takes effect at the next
        /// openService, which passes it to the connection builder.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine("ConfigurationImplementation selectCommandMode : START");
            MPosDebug.WriteLine("ConfigurationImplementation selectCommandMode : commandMode = " + commandMode.ToString());

            this.CommandMode = (MPosCommandMode)commandMode;

            MPosDebug.WriteLine("ConfigurationImplementation selectCommandMode : END");
            return MPosFunctionResultCode.Success;
        }

        /// <summary>
        /// Rejects interface values that are not defined members of MPosInterfaceType and in that
        /// case leaves the previous interface and address untouched.
        /// </summary>
        public int selectInterface(int interfaceType, String address)
        {
            MPosDebug.WriteLine("ConfigurationImplementation selectInterface : START");
            MPosDebug.WriteLine("ConfigurationImplementation selectInterface : interfaceType = " + interfaceType.ToString() + " address = " + address);

            // Compares against every defined enum value, so for example a value that equals one
            // defined member passes and one past the last member is refused.
            if (Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType))
            {
                this.InterfaceType = (MPosInterfaceType)interfaceType;

                this._ConnectionString = address;

                MPosDebug.WriteLine("ConfigurationImplementation selectInterface : _ConnectionString = " + _ConnectionString);

                MPosDebug.WriteLine("ConfigurationImplementation selectInterface : END");

                return MPosFunctionResultCode.Success;
            }

            MPosDebug.WriteLine("ConfigurationImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");



            MPosDebug.WriteLine("ConfigurationImplementation selectInterface : END");

            return MPosFunctionResultCode.Fail_Invalid_Parameter;
        }

        /// <summary>
        /// Not supported: returns MPOS_FAIL_NOT_SUPPORT for any mode without touching the
        /// connection.
        /// </summary>
        public async Task<int> setTransaction(int transactionMode)
        {
            return MPosResult.MPOS_FAIL_NOT_SUPPORT;
        }

        public async Task<int> directIO(byte[] data)
        {
            return MPosResult.MPOS_FAIL_NOT_SUPPORT;
        }

        /// <summary>
        /// Returns null rather than an empty array when the service is not open.
        /// </summary>
        public async Task<int[]> searchDevices()
        {
            MPosDebug.WriteLine("ConfigurationImplementation searchDevices : START");

            if (IsOpen == false || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("ConfigurationImplementation searchDevices : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("ConfigurationImplementation searchDevices : END");

                return null;
            }

            // Asks the open connection for the device ids it currently knows, as gathered since
            // open.
            int[] devIdList = _MPosConnection.getAllDeviceId();

            MPosDebug.WriteLine("ConfigurationImplementation searchDevices : devIdList.Length = " + devIdList.Length.ToString());

            MPosDebug.WriteLine("ConfigurationImplementation searchDevices : END");

            return devIdList;
        }

        /// <summary>
        /// Writes a serial configuration for the device devID through the controller at DeviceID;
        /// each setting is an index, not a raw value.
        /// </summary>
        public async Task<int> setSerialConfiguration(int devID, int baudRate, int dataBit, int stopBit, int parityBit, int flowControl)
        {
            MPosDebug.WriteLine("ConfigurationImplementation setSerialConfiguration : START");
            MPosDebug.WriteLine("ConfigurationImplementation setSerialConfiguration : devID = " + devID.ToString() + " baudRate = " + baudRate.ToString() + " dataBit = " + dataBit.ToString());

            MPosDebug.WriteLine("ConfigurationImplementation setSerialConfiguration : stopBit = " + stopBit.ToString() + " parityBit = " + parityBit.ToString()
                                 + " flowControl = " + flowControl.ToString());

            if (IsOpen == false || (_MPosConnection == null)) {
                MPosDebug.WriteLine("ConfigurationImplementation setSerialConfiguration : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("ConfigurationImplementation setSerialConfiguration : END");

                return MPosFunctionResultCode.Fail_No_Open;
            }

            // Allowed ranges are baudRate 0–7, dataBit 0–1, stopBit 0–1, parityBit 0–2 and
            // flowControl 0–1; the open check runs first, so an unopened service reports
            // Fail_No_Open even for bad values.
            if ( baudRate < 0 || baudRate > 7 || dataBit < 0 || dataBit > 1 || stopBit < 0 || stopBit > 1 || parityBit < 0 || parityBit > 2 || flowControl < 0 || flowControl > 1)
            {
                MPosDebug.WriteLine("ConfigurationImplementation setSerialConfiguration : END");

                return MPosFunctionResultCode.Fail_Invalid_Parameter;
            }

            byte[] cmd     = null;

            cmd = MPosBgateCmdBuilder.getTTYUSBSerialConfigWriteCmd(devID, baudRate, dataBit, stopBit, parityBit, flowControl);

            // Success means only that the write returned a positive count; no reply is awaited for
            // this command.
            if (await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000) > 0)
            {
                MPosDebug.WriteLine("ConfigurationImplementation setSerialConfiguration : END");

                return MPosFunctionResultCode.Success;
            }

            MPosDebug.WriteLine("ConfigurationImplementation setSerialConfiguration : END");

            return MPosFunctionResultCode.Fail;
        }

        /// <summary>
        /// Returns null for each failure: not open, unknown devID, failed write or no reply within
        /// about 1.5 seconds.
        /// </summary>
        public async Task<int[]> getSerialConfiguration(int devID)
        {
            MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : START");

            if (IsOpen == false || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : END");

                return null;
            }

            // devID must be one of the ids the connection reports, otherwise no command is sent.
            if (_MPosConnection.getAllDeviceId().Any(x => x == devID) == false)
            {
                MPosDebug.WriteLine("\"ConfigurationImplementation getSerialConfig : MPOS_FAIL_INVALID_PARAMETER");

                MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : END");

                return null;

            }

            byte[] cmd = null;

            cmd = MPosBgateCmdBuilder.getTTYUSBSerialConfigReadCmd(devID);

            if (await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000) <= 0)
            {
                MPosDebug.WriteLine("\"ConfigurationImplementation getSerialConfig : MPOS_FAIL");

                MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : END");

                return null;
            }

            // The first byte of the expected reply, under which onDataReadEvent stores it.
            byte KEY = 0x0D;

            Stopwatch sw = new Stopwatch();

            sw.Start();

            // Polls every 10 ms and stops after roughly 1500 ms; an entry stored earlier under the
            // same key would be accepted at once.
            while (_CmdDictionary.ContainsKey(KEY) == false) { await Task.Delay(10); if (sw.ElapsedMilliseconds > 1500) break; }

            if (_CmdDictionary.ContainsKey(KEY))
            {
                int idx = 0;

                // The stored payload already lacks the key byte and one more byte is skipped here,
                // so a stored payload of 5 bytes yields 4 ints, each widened from a byte to 0–255.
                int[] ret = new int[_CmdDictionary[KEY].Skip(1).ToArray().Length];

                foreach (byte data in _CmdDictionary[KEY].Skip(1).ToArray())
                {
                    ret[idx++] = data;
                }

                // Removing the entry after reading keeps a later call from picking up this reply.
                _CmdDictionary.Remove(KEY);

                MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : END");

                return ret;
            }


            MPosDebug.WriteLine("ConfigurationImplementation getSerialConfig : END");

            return null;
        }

        /// <summary>
        /// Takes no device id; the query goes to the controller at DeviceID and returns null on any
        /// failure or timeout.
        /// </summary>
        public async Task<string> getBgateSerialNumber()
        {
            MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : START");

            if (IsOpen == false || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : END");

                return null;
            }

            byte[] cmd = null;

            cmd = MPosBgateCmdBuilder.getBgateSerialNumberReadCmd();

            if (await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000) <= 0)
            {
                MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : MPOS_FAIL");

                MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : END");

                return null;
            }

            // Reply key for this query; the wait and removal follow the same pattern as
            // getSerialConfiguration.
            byte KEY = 0x18;

            Stopwatch sw = new Stopwatch();

            sw.Start();

            while (_CmdDictionary.ContainsKey(KEY) == false) { await Task.Delay(10); if (sw.ElapsedMilliseconds > 1500) break; }

            if (_CmdDictionary.ContainsKey(KEY))
            {
                // Decodes the whole stored payload as ASCII, so the result's length equals the
                // payload length.
                string sn = System.Text.Encoding.ASCII.GetString(_CmdDictionary[KEY].ToArray());

                MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : sn = " + sn);

                _CmdDictionary.Remove(KEY);

                MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : END");

                return sn;
            }

            MPosDebug.WriteLine("ConfigurationImplementation getBgateSerialNumber : END");

            return null;
        }

        /// <summary>
        /// Returns null when not open, when the write fails or when no reply comes, but an empty
        /// string when a reply arrives with an unexpected length.
        /// </summary>
        public async Task<string> getUSBDevice(int deviceId)
        {
            MPosDebug.WriteLine("ConfigurationImplementation getUSBDevice : START");

            if (IsOpen == false || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("ConfigurationImplementation getUSBDevice : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("ConfigurationImplementation getUSBDevice : END");

                return null;
            }

            byte[] cmd = null;

            cmd = MPosBgateCmdBuilder.getUSBDeviceReadCmd(deviceId);

            if (await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000) <= 0)
            {
                MPosDebug.WriteLine("ConfigurationImplementation getUSBDevice : MPOS_FAIL");

                MPosDebug.WriteLine("ConfigurationImplementation getUSBDevice : END");

                return null;
            }

            byte KEY = 0x45;

            Stopwatch sw = new Stopwatch();

            sw.Start();

            while (_CmdDictionary.ContainsKey(KEY) == false) { await Task.Delay(10); if (sw.ElapsedMilliseconds > 1500) break; }

            if (_CmdDictionary.ContainsKey(KEY))
            {
                string vidPid = "";

                byte[] buf = _CmdDictionary[KEY].ToArray();

                // Only a 5-byte payload is formatted; byte 0 is skipped and bytes 1–4 form two hex
                // pairs, so {0x00, 0x1A, 0x2B, 0x3C, 0x4D} gives "VID_1A2B&PID_3C4D".
                if (buf.Length == 5)
                { 
                    vidPid = string.Format("VID_{0:X2}{1:X2}&PID_{2:X2}{3:X2}", buf[1], buf[2], buf[3], buf[4]);
                }

                MPosDebug.WriteLine("ConfigurationImplementation getUSBDevice : sn = " + vidPid);

                _CmdDictionary.Remove(KEY);

                MPosDebug.WriteLine("ConfigurationImplementation getUSBDevice : END");

                return vidPid;
            }

            MPosDebug.WriteLine("ConfigurationImplementation getUSBDevice : END");

            return null;
        }

        /// <summary>
        /// Returns an empty string for any deviceId without sending a command.
        /// </summary>
        public async Task<string> getSerialNumber(int deviceId)
        {
            return "";
        }

        /// <summary>
        /// Unlike the other reads, every failure returns an empty string, never null.
        /// </summary>
        public async Task<String> getCustomDevices(int deviceType)
        {
            MPosDebug.WriteLine("ConfigurationImplementation getCustomDevices : START");

            if (IsOpen == false || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("ConfigurationImplementation getCustomDevices : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("ConfigurationImplementation getCustomDevices : END");

                return "";
            }

            byte[] cmd = null;

            cmd = MPosBgateCmdBuilder.getCustomDevicesReadCmd(deviceType);

            if (await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000) <= 0)
            {
                MPosDebug.WriteLine("ConfigurationImplementation getCustomDevices : MPOS_FAIL");

                MPosDebug.WriteLine("ConfigurationImplementation getCustomDevices : END");

                return "";
            }

            byte KEY = 0x40;

            Stopwatch sw = new Stopwatch();

            sw.Start();

            while (_CmdDictionary.ContainsKey(KEY) == false) { await Task.Delay(10); if (sw.ElapsedMilliseconds > 1500) break; }

            if (_CmdDictionary.ContainsKey(KEY))
            {
                String vidPidSerial = "";

                byte[] buf = _CmdDictionary[KEY].ToArray();

                // After the first byte the payload must split into 4-byte groups; for other
                // lengths the reply is consumed but an empty string is returned.
                if ((buf.Length - 1 ) % 4 == 0)
                {
                    for (int i = 1; i < buf.Length; i += 4)
                    {
                        if (vidPidSerial.Length != 0) vidPidSerial += "|";

                        // Each group becomes "AABB&CCDD" and groups are joined with "|", so a
                        // 9-byte payload {0x00, 0x12, 0x34, 0x56, 0x78, 0x9A, 0xBC, 0xDE, 0xF0}
                        // gives "1234&5678|9ABC&DEF0"; a 1-byte payload gives "".
                        vidPidSerial += string.Format("{0:X2}{1:X2}&{2:X2}{3:X2}", buf[i], buf[i + 1], buf[i + 2], buf[i + 3]);
                    }
                }

                MPosDebug.WriteLine("ConfigurationImplementation getCustomDevices : sn = " + vidPidSerial);

                _CmdDictionary.Remove(KEY);

                MPosDebug.WriteLine("ConfigurationImplementation getCustomDevices : END");

                return vidPidSerial;
            }

            MPosDebug.WriteLine("ConfigurationImplementation getCustomDevices : END");

            return "";
        }

        /// <summary>
        /// vid and pid are handed to the command builder as strings; success means only a positive
        /// write count, with no reply checked.
        /// </summary>
        public async Task<int> addCustomDevice(int deviceType, String vid, String pid)
        {
            MPosDebug.WriteLine("ConfigurationImplementation addCustomDevices : START");

            if ( (IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("ConfigurationImplementation addCustomDevices : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("ConfigurationImplementation addCustomDevices : END");

                return MPosFunctionResultCode.Fail_No_Open;
            }

            byte[] cmd = null;

            cmd = MPosBgateCmdBuilder.getAddCustomDeviceWriteCmd(deviceType, vid, pid);

            if ( (await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000) ) > 0)
            {
                MPosDebug.WriteLine("ConfigurationImplementation addCustomDevices : END");

                return MPosFunctionResultCode.Success;
            }

            MPosDebug.WriteLine("ConfigurationImplementation addCustomDevices : END");

            return MPosFunctionResultCode.Fail;
        }

        /// <summary>
        /// Same flow as addCustomDevice with the delete command; no reply is awaited to confirm
        /// removal.
        /// </summary>
        public async Task<int> deleteCustomDevice(int deviceType, String vid, String pid)
        {
            MPosDebug.WriteLine("ConfigurationImplementation deleteCustomDevices : START");

            if ((IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("ConfigurationImplementation deleteCustomDevices : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("ConfigurationImplementation deleteCustomDevices : END");

                return MPosFunctionResultCode.Fail_No_Open;
            }

            byte[] cmd = null;

            cmd = MPosBgateCmdBuilder.getDeleteCustomDeviceWriteCmd(deviceType, vid, pid);

            if ((await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000)) > 0)
            {
                MPosDebug.WriteLine("ConfigurationImplementation deleteCustomDevices : END");

                return MPosFunctionResultCode.Success;
            }

            MPosDebug.WriteLine("ConfigurationImplementation deleteCustomDevices : END");

            return MPosFunctionResultCode.Fail;
        }

        /// <summary>
        /// Sends the reinitialise command for one custom device type and reports success on a
        /// positive write count.
        /// </summary>
        public async Task<int> reInitCustomDeviceType(int deviceType)
        {
            MPosDebug.WriteLine("ConfigurationImplementation reInitCustomDevicesType : START");

            if ((IsOpen == false) || (_MPosConnection == null))
            {
                MPosDebug.WriteLine("ConfigurationImplementation reInitCustomDevicesType : MPOS_FAIL_NO_OPEN");

                MPosDebug.WriteLine("ConfigurationImplementation reInitCustomDevicesType : END");

                return MPosFunctionResultCode.Fail_No_Open;
            }

            byte[] cmd = null;

            cmd = MPosBgateCmdBuilder.getReInitCustomDevicesTypeWriteCmd(deviceType);

            if ((await _MPosConnection.writeAsync(DeviceID, cmd, false, false, 3000)) > 0)
            {
                MPosDebug.WriteLine("ConfigurationImplementation reInitCustomDevicesType : END");

                return MPosFunctionResultCode.Success;
            }

            MPosDebug.WriteLine("ConfigurationImplementation reInitCustomDevicesType : END");

            return MPosFunctionResultCode.Fail;
        }

        /// <summary>
        /// Neither event is raised in this class; closeService sets both to null, dropping every
        /// subscriber.
        /// </summary>
        public event Action<byte[]> dataEvent;
        public event Action<UInt32> statusUpdateEvent;

        /// <summary>
        /// Runs on the connection's read callback and is the only writer of _CmdDictionary besides
        /// the removals in the read methods.
        /// </summary>
        private void onDataReadEvent(int deviceId, byte[] data)
        {
            MPosDebug.WriteLine("ConfigurationImplementation onDataReadEvent : deviceId = " + deviceId.ToString());

            // Replies are kept only in BGATE mode and only from device id 0; everything else is
            // dropped without storing.
            if (data == null) return;

            if (CommandMode != MPosCommandMode.MPOS_COMMAND_MODE_BGATE) return;

            if (deviceId != 0) return;

            foreach (byte rd in data)
            {
                MPosDebug.WriteLine("ConfigurationImplementation onDataReadEvent : 0x" + rd.ToString("X2"));
            }

            // Reads data[0], so data needs at least one byte for the key.
            MPosDebug.WriteLine("ConfigurationImplementation onDataReadEvent : KEY = 0x" + data[0].ToString("X2") + " , Length = " + data.Length.ToString());

            // An older reply with the same key is replaced, so only the newest reply per key is
            // kept.
            if (_CmdDictionary.ContainsKey(data[0]))
            {
                _CmdDictionary.Remove(data[0]);
            }

            // The key byte is stripped before storing, so data {0x40, 0x01, 0x02} is stored as key
            // 0x40 with payload {0x01, 0x02}.
            _CmdDictionary.Add(data[0], data.Skip(1).Take(data.Length - 1).ToArray());
        }
    }
}
