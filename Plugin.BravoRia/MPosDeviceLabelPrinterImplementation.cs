/*
 * Implements the label-printer controller. It stores the interface type, address and command mode
 * chosen before opening, ignores duplicate subscriptions to its two public events, and passes
 * incoming bytes for this device (or for all devices) to a data processor. setTextEncoding only
 * records the code page that getEncodedTextData later uses to turn strings into bytes.
 * setCharacterset records both the code page and the international character set, then writes an
 * ASCII "CS" command to the connection. selectInterface works only while the device is closed, and
 * both text setters work only while it is open.
 */
using System;
using System.Text;
using Plugin.BravoRia.Abstractions;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Linq;

namespace Plugin.BravoRia
{
    partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        #region Members
        /// <summary>
        /// Set once in the constructor from DebugHelper.GetId and kept for the life of the
        /// instance.
        /// </summary>
        private string _DebugId;
        /// <summary>
        /// onDataReadEvent passes each non-null packet addressed to this device, or to all devices,
        /// to this processor; it is created with the instance and never replaced here.
        /// </summary>
        private MPosDeviceDataProcessor _DeviceDataProcessor = new MPosDeviceDataProcessor();
        /// <summary>
        /// Backing delegate for dataEvent; the public add accessor skips a handler already in its
        /// invocation list, so each handler runs at most once per raised event.
        /// </summary>
        private event Action<byte[]> _dataEvent;
        /// <summary>
        /// Backing delegate for statusUpdateEvent, with the same duplicate rule as the data event.
        /// </summary>
        private event Action<uint> _statusUpdateEvent;
        /// <summary>
        /// International character set last accepted by setCharacterset; it is assigned before the
        /// command is written, so it changes even when that write then fails.
        /// </summary>
        public MPosLabelICS ICS { get; set; }

        /// <summary>
        /// Model name, firmware version and status text have private setters, so only this class
        /// writes them.
        /// </summary>
        public string _ModelName { private set; get; }
        public string _FirmwareVersion { private set; get; }
        public string _PrinterStatus { private set; get; }

        /// <summary>
        /// Used by onDataReadEvent to filter incoming packets, and passed to writeAsync as the
        /// write target.
        /// </summary>
        public int DeviceID { private set; get; }
        public MPosDeviceType DeviceType { private set; get; }
        /// <summary>
        /// Private setter, so only this class changes it. selectInterface refuses to run while it
        /// is true, and setTextEncoding and setCharacterset refuse to run while it is false.
        /// </summary>
        public bool IsOpen { private set; get; }

        public bool TransactionModeInOut { private set; get; }


        /// <summary>
        /// Stays USB until selectInterface accepts another value defined in MPosInterfaceType.
        /// </summary>
        public MPosInterfaceType InterfaceType { private set; get; } = MPosInterfaceType.MPOS_INTERFACE_USB;
        public MPosCommandMode CommandMode { private set; get; }
        /// <summary>
        /// Code page used by getEncodedTextData when no code page is passed; setTextEncoding and
        /// setCharacterset overwrite it.
        /// </summary>
        public MPosLabelCodePage CodePage { get; set; } = MPosLabelCodePage.MULTILINGUAL;
        /// <summary>
        /// Address given to selectInterface, stored as passed, together with the interface type.
        /// </summary>
        public string _ConnectionString { private set; get; }
        /// <summary>
        /// setCharacterset writes through this connection; that method dereferences it once the
        /// IsOpen check has passed.
        /// </summary>
        public IMPosConnection _MPosConnection { get; private set; }


        /// <summary>
        /// Adding the same handler twice is ignored: subscribing h and then h again leaves one
        /// copy, so h runs once per raised event.
        /// </summary>
        public event Action<byte[]> dataEvent {
            add {
                if (this.isDataEventHandlerRegistered (value) == false)
                    this._dataEvent += value;
            }
            // The removal runs only when at least one handler exists; removing a handler that was
            // never added leaves the list unchanged.
            remove {
                if (this._dataEvent != null)
                    this._dataEvent -= value;
            }
        }


        /// <summary>
        /// Applies the same duplicate rule as dataEvent to status update handlers.
        /// </summary>
        public event Action<uint> statusUpdateEvent {
            add {
                if (this.isStatusEventHandlerRegistered (value) == false)
                    this._statusUpdateEvent += value;
            }
            remove {
                if (this._statusUpdateEvent != null)
                    this._statusUpdateEvent -= value;
            }
        }


        /// <summary>
        /// Walks the current invocation list with delegate equality, which matches when both the
        /// target object and the method are the same.
        /// </summary>
        private bool isDataEventHandlerRegistered (Delegate prospectiveHandler)
        {
            // A null backing delegate means there are no subscribers, so nothing can match.
            if (this._dataEvent != null) {
                foreach (Delegate existingHandler in this._dataEvent.GetInvocationList())
                {
                    if (existingHandler == prospectiveHandler)
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        private bool isStatusEventHandlerRegistered (Delegate prospectiveHandler)
        {
            if (this._statusUpdateEvent != null) {
                foreach (Delegate existingHandler in this._statusUpdateEvent.GetInvocationList())
                {
                    if (existingHandler == prospectiveHandler)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        #endregion
        #region Constractor
        /// <summary>
        /// Records identity only: nothing is opened here, and the interface, address and command
        /// mode keep their defaults until selectInterface and selectCommandMode are called.
        /// </summary>
        public MPosDeviceLabelPrinterImplementation(MPosDeviceType deviceType, int deviceId)
        {
            this.DeviceID = deviceId;
            this.DeviceType = deviceType;
            this._DebugId = DebugHelper.GetId(this);
        }
        #endregion
        #region Intarface Implementation
            
        /// <summary>
        /// Delegates to connect with the same timeout, which defaults to 5, and returns its result
        /// code unchanged.
        /// </summary>
        public async Task<int> openService(uint timeout = 5)
        {
            return await connect(timeout);
        }


        /// <summary>
        /// Does not check IsOpen, so the mode can be changed before or after opening.
        /// </summary>
        public int selectCommandMode(int commandMode)
        {
            MPosDebug.WriteLine ("LabelPrinterImplementation selectCommandMode : START");
            MPosDebug.WriteLine ("LabelPrinterImplementation selectCommandMode : commandMode = " + commandMode.ToString());

            // Accepts only integers equal to a defined MPosCommandMode value; any other number
            // leaves CommandMode unchanged and returns MPOS_FAIL_INVALID_PARAMETER.
            if ((System.Enum.GetValues(typeof(MPosCommandMode)).Cast<int>().Any(x => x == commandMode)) == true) {
                this.CommandMode = (MPosCommandMode)commandMode;
                MPosDebug.WriteLine ("LabelPrinterImplementation selectCommandMode : END");
                return MPosResult.MPOS_SUCCESS;

            } else {
                MPosDebug.WriteLine ("LabelPrinterImplementation selectCommandMode : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine ("LabelPrinterImplementation selectCommandMode : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
        }


        /// <summary>
        /// The open state is checked first, then the interface value; if either check fails,
        /// neither InterfaceType nor the stored address is changed.
        /// </summary>
        public int selectInterface(int interfaceType, string address)
        {
            MPosDebug.WriteLine ("LabelPrinterImplementation selectInterface : START");
            MPosDebug.WriteLine ("LabelPrinterImplementation selectInterface : interfaceType = " + interfaceType.ToString());
            MPosDebug.WriteLine ("LabelPrinterImplementation selectInterface : address = " + address.ToString());

            // An interface change is rejected with MPOS_FAIL_OPENED while the device is open.
            if (this.IsOpen) {
                MPosDebug.WriteLine ("LabelPrinterImplementation selectInterface : MPOS_FAIL_OPENED");
                MPosDebug.WriteLine ("LabelPrinterImplementation selectInterface : END");

                return MPosResult.MPOS_FAIL_OPENED;
            }

            // Only the interface value is validated; the address is stored without any check
            // alongside any type defined in MPosInterfaceType.
            if ((System.Enum.GetValues(typeof(MPosInterfaceType)).Cast<int>().Any(x => x == interfaceType)) == true) {

                this.InterfaceType = (MPosInterfaceType)interfaceType;
                this._ConnectionString = address;
                MPosDebug.WriteLine ("LabelPrinterImplementation selectInterface : END");
                return MPosResult.MPOS_SUCCESS;

            } else {
                MPosDebug.WriteLine ("LabelPrinterImplementation selectInterface : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine ("LabelPrinterImplementation selectInterface : END");

                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }
        }


        /// <summary>
        /// Method form of the IsOpen property.
        /// </summary>
        public bool isOpen()
        {
            return this.IsOpen;
        }



        #endregion
        #region Event Handler


        /// <summary>
        /// Only writes a debug line; it changes neither IsOpen nor the connection.
        /// </summary>
        private void onDisconnectedEvent()
        {
            MPosDebug.WriteLine("LabelPrinterImplementation onDisconnectedEvent");
        }

        private void onDataReadEvent(int deviceId, byte[] data)
        {
            // Null packets are dropped before the device check.
            if (data == null)
            {
                return ;
            }
            // Packets tagged with another device's ID are ignored, and MPOS_ALL_DEVICE_ID is
            // accepted by every instance. With DeviceID 2, packets tagged 2 or MPOS_ALL_DEVICE_ID
            // are kept, and a packet tagged 3 is dropped.
            if (deviceId != this.DeviceID && deviceId != MPosResult.MPOS_ALL_DEVICE_ID)
            {
                return;
            }
            this._DeviceDataProcessor.writeData(data);
        }
        #endregion
        #region normal method


        /// <summary>
        /// Builds the ASCII text "CS&lt;ics&gt;,&lt;n&gt;" followed by CR LF, where n is the
        /// printer's number for the code page. For example, internationalCharSet 3 with
        /// MULTILINGUAL gives "CS3,6\r\n", and with LATIN_II gives "CS3,2\r\n". The international
        /// character set is inserted without a check; setCharacterset validates it.
        /// </summary>
        private string getCharSetSelectCommand(int internationalCharSet, int codepage)
        {
            string cs = "CS" + internationalCharSet.ToString() + ",";

            switch ((MPosLabelCodePage)codepage)
            {
                case MPosLabelCodePage.PC437:
                    cs = cs + "0";
                    break;
                case MPosLabelCodePage.LATIN_I:
                    cs = cs + "1";
                    break;
                case MPosLabelCodePage.LATIN_II:
                    cs = cs + "2";
                    break;
                case MPosLabelCodePage.PO_RTUGUESE:
                    cs = cs + "3";
                    break;
                case MPosLabelCodePage.CANADIAN_FRENCH:
                    cs = cs + "4";
                    break;
                case MPosLabelCodePage.NORDIC:
                    cs = cs + "5";
                    break;
                case MPosLabelCodePage.MULTILINGUAL:
                    cs = cs + "6";
                    break;
                case MPosLabelCodePage.TURKISH:
                    cs = cs + "8";
                    break;
                case MPosLabelCodePage.GREEK:
                    cs = cs + "9";
                    break;
                case MPosLabelCodePage.EUROPE:
                    cs = cs + "10";
                    break;
                case MPosLabelCodePage.GREECE:
                    cs = cs + "11";
                    break;
                case MPosLabelCodePage.TURKISH_II:
                    cs = cs + "12";
                    break;
                case MPosLabelCodePage.CYRILLIC:
                    cs = cs + "13";
                    break;
                case MPosLabelCodePage.ISRAEL:
                    cs = cs + "14";
                    break;
                case MPosLabelCodePage.CYRILLIC_II:
                    cs = cs + "15";
                    break;
                case MPosLabelCodePage.BULGARIA:
                    cs = cs + "16";
                    break;
                case MPosLabelCodePage.HEBREW:
                    cs = cs + "17";
                    break;
                case MPosLabelCodePage.CHINA:
                    cs = cs + "18";
                    break;
                case MPosLabelCodePage.WINDOWS:
                    cs = cs + "20";
                    break;
                case MPosLabelCodePage.BALTIC:
                    cs = cs + "21";
                    break;
                case MPosLabelCodePage.PC858:
                    cs = cs + "22";
                    break;
                // Any code page not listed above yields an empty string, which setCharacterset
                // reports as an invalid parameter.
                default:
                    return "";
            }

            cs = cs + "\r\n";

            return cs;
        }

        /// <summary>
        /// Uses the MPosLabelCodePage value itself as the .NET code page number when encoding text.
        /// A codepage below zero means the CodePage property is used instead.
        /// </summary>
        private byte[] getEncodedTextData(string data, int codepage = -1)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : START");
            byte[] encodedData = null;
            // Empty text returns null rather than an empty array, so callers must handle a null
            // result.
            if (data.Length <= 0)
                return null;

            // Registering the code-pages provider makes legacy code pages available to
            // Encoding.GetEncoding on .NET Core and later.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            if (codepage < 0)
                codepage = (int)this.CodePage;

            // Two values are remapped before encoding: CHINA uses the GREECE value as its code
            // page, and MPOS_CODEPAGE_CP865_WPC1252 uses the MULTILINGUAL value. All other values
            // go straight to GetEncoding, which throws if no encoding has that number.
            if (codepage == (int)MPosLabelCodePage.CHINA)
                encodedData = System.Text.Encoding.GetEncoding((int)MPosLabelCodePage.GREECE).GetBytes(data);
            else if (codepage == (int)MPosLabelCodePage.MPOS_CODEPAGE_CP865_WPC1252)
                encodedData = System.Text.Encoding.GetEncoding((int)MPosLabelCodePage.MULTILINGUAL).GetBytes(data);
            else
                encodedData = System.Text.Encoding.GetEncoding(codepage).GetBytes(data);

            if (encodedData != null)
                MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : encodedData.Length = " + encodedData.Length.ToString());

            MPosDebug.WriteLine("LabelPrinterImplementation getEncodedTextData : END");
            return encodedData;
        }



        #endregion
        #region set command


        /// <summary>
        /// Only records the code page for later encoding; unlike setCharacterset, it sends nothing
        /// to the printer, so the printer's own character set is not changed.
        /// </summary>
        public int setTextEncoding(int textEncoding)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : textEncoding = " + textEncoding.ToString());
            if (this.IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // A value not defined in MPosLabelCodePage is rejected, and CodePage keeps its
            // previous value.
            if ((System.Enum.GetValues(typeof(MPosLabelCodePage)).Cast<int>().Any(x => x == textEncoding)) == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            this.CodePage = (MPosLabelCodePage)textEncoding;
          
            MPosDebug.WriteLine("LabelPrinterImplementation setTextEncoding : END");
            return MPosResult.MPOS_SUCCESS;
        }



        /// <summary>
        /// charset is the code page and internationalCharset is the ICS; getCharSetSelectCommand
        /// takes them in the opposite order, so the call below swaps them.
        /// </summary>
        public async Task<int> setCharacterset(int charset, int internationalCharset)
        {
            MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : START");
            MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : charset = " + charset.ToString() + ", internationalCharset = " + internationalCharset.ToString());
            if (this.IsOpen == false)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // The command is built before validation so that an empty result also serves as the
            // code page check.
            string printCommand = getCharSetSelectCommand(internationalCharset, charset);
            // Rejected when the ICS is not a defined MPosLabelICS value or when the code page has
            // no printer number; in either case nothing is stored or sent.
            if ((System.Enum.GetValues(typeof(MPosLabelICS)).Cast<int>().Any(x => x == internationalCharset)) == false || printCommand.Length == 0)
            {
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // Both settings are stored before the write, so after a failed write they hold the
            // requested values, not what the printer actually uses.
            this.ICS = (MPosLabelICS)internationalCharset;
            this.CodePage = (MPosLabelCodePage)charset;

            // The command is pure ASCII, so Encoding.ASCII gives one byte per character; it is
            // written to this DeviceID with the WRITE_TIMEOUT_ANK_INSTRUCTION timeout.
            int writtenBytes = await _MPosConnection.writeAsync(DeviceID, Encoding.ASCII.GetBytes(printCommand), true, true, WRITE_TIMEOUT_ANK_INSTRUCTION);
            MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : written bytes = " + writtenBytes.ToString());
            MPosDebug.WriteLine("LabelPrinterImplementation setCharacterset : END");
            // A count of zero or less becomes MPOS_FAIL_WRITE; any positive count is treated as
            // success.
            if (writtenBytes <= 0)
            {
                return MPosResult.MPOS_FAIL_WRITE;
            }

            return MPosResult.MPOS_SUCCESS;
        }








        /// <summary>
        /// Looks up a per-model byte limit by exact, case-sensitive match on the trimmed model
        /// name. For example, " SLP-DX420 " trims to "SLP-DX420" and gives 11820, "SRP-770" gives
        /// 2600, and an unknown or lowercased name gets the default 32000.
        /// </summary>
        private int getMaxLength(string modelName)
        {
            int MAXLENGTH = 32000;

            // Trim is called on modelName, so the name must not be null.
            switch (modelName.Trim())
            {
                case "SLP-TX220":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-TX223":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-TX420":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-TX423":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-DX420":
                    MAXLENGTH = 11820;
                    break;
                case "SLP-DX423":
                    MAXLENGTH = 11820;
                    break;
                case "SLP-DX220":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-DX223":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-DL410":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-DL413":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-TX400":
                    MAXLENGTH = 11820;
                    break;
                case "SLP-TX403":
                    MAXLENGTH = 11820;
                    break;
                case "SRP-770III":
                    MAXLENGTH = 8000;
                    break;
                case "SRP-E770III":
                    MAXLENGTH = 8000;
                    break;
                case "SLP-TX220B":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-TX223B":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-TX420B":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-TX423B":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-DX420B":
                    MAXLENGTH = 11820;
                    break;
                case "SLP-DX423B":
                    MAXLENGTH = 11820;
                    break;
                case "SLP-DX220B":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-DX223B":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-DL410B":
                    MAXLENGTH = 23640;
                    break;
                case "SLP-DL413B":
                    MAXLENGTH = 23640;
                    break;
                case "XD3-40d":
                    MAXLENGTH = 8000;
                    break;
                case "XD3-40t":
                    MAXLENGTH = 8000;
                    break;
                case "XD5-40d":
                    MAXLENGTH = 11820;
                    break;
                case "XD5-43d":
                    MAXLENGTH = 11820;
                    break;
                case "XD5-40t":
                    MAXLENGTH = 11820;
                    break;
                case "XD5-43t":
                    MAXLENGTH = 11820;
                    break;
                case "XL5-40":
                    MAXLENGTH = 11820;
                    break;
                case "XL5-43":
                    MAXLENGTH = 11820;
                    break;
                case "XD5-40tR":
                    MAXLENGTH = 11820;
                    break;
                case "XD5-43tR":
                    MAXLENGTH = 11820;
                    break;
                case "XT3-40":
                    MAXLENGTH = 32000;
                    break;
                case "XT3-43":
                    MAXLENGTH = 24000;
                    break;
                case "XT5-40":
                    MAXLENGTH = 32000;
                    break;
                case "XT5-43":
                    MAXLENGTH = 32000;
                    break;
                case "XT5-46":
                    MAXLENGTH = 24000;
                    break;
                case "XT5-40NR":
                    MAXLENGTH = 32000;
                    break;
                case "XT5-43NR":
                    MAXLENGTH = 32000;
                    break;
                case "XT5-46NR":
                    MAXLENGTH = 24000;
                    break;
                case "SRP-S3000_LABEL":
                    MAXLENGTH = 8000;
                    break;
                case "SPP-L3000":
                    MAXLENGTH = 8000;
                    break;
                case "SPP-L4000":
                    MAXLENGTH = 8000;
                    break;
                case "SPP-L310":
                    MAXLENGTH = 8000;
                    break;
                case "SPP-C200":
                    MAXLENGTH = 8000;
                    break;
                case "SPP-C300":
                    MAXLENGTH = 8000;
                    break;
                case "SPP-L410":
                    MAXLENGTH = 8000;
                    break;
                case "SPP-L410II":
                    MAXLENGTH = 8000;
                    break;
                case "XM7-40":
                    MAXLENGTH = 8000;
                    break;
                case "XM7-30":
                    MAXLENGTH = 8000;
                    break;
                case "XM7-20":
                    MAXLENGTH = 8000;
                    break;
                case "XM7-40R":
                    MAXLENGTH = 8000;
                    break;
                case "SRP-770":
                    MAXLENGTH = 2600;
                    break;
                case "SRP-770II":
                    MAXLENGTH = 2600;
                    break;
                case "SLP-T400":
                    MAXLENGTH = 8000;
                    break;
                case "SLP-D400":
                    MAXLENGTH = 8000;
                    break;
                case "SLP-T403":
                    MAXLENGTH = 5200;
                    break;
                case "SLP-D403":
                    MAXLENGTH = 5200;
                    break;
                case "SLP-D420":
                    MAXLENGTH = 8000;
                    break;
                case "SLP-D423":
                    MAXLENGTH = 5200;
                    break;
                case "SLP-D220":
                    MAXLENGTH = 8000;
                    break;
                case "SLP-D223":
                    MAXLENGTH = 5200;
                    break;
                // Unlisted models get the same value as the initial assignment, so they receive
                // 32000 either way.
                default:
                    MAXLENGTH = 32000;
                    break;
            }
            return MAXLENGTH;
        }

        /// <summary>
        /// Reorders the arguments so the media type comes first, forwards them to the other
        /// setLength overload, and returns its result code unchanged.
        /// </summary>
        public async Task<int> setLength(int labelLength, int gapLength, char mediaType, int offsetLength)
        {

            return await setLength(mediaType, labelLength, gapLength, offsetLength);
        }











        #endregion
    }
}
