/*
 * Builds the byte commands sent to a Bgate device. Each public method packs a short payload, an
 * opcode byte or ASCII letter followed by argument bytes, and passes it to addMPosHeaderData,
 * which prefixes a six-byte header and joins the two with MPosByteArrayHelper.concat. Device-type
 * arguments go through convertDeviceType to get a one-byte code, and vid/pid strings go through
 * hexStringToByte. No state is kept, so the methods can be called in any order.
 */
using System;
using System.Globalization;

namespace Plugin.BravoRia.Abstractions
{
    public class MPosBgateCmdBuilder
    {

        public static byte[] getUsbIdListCmd()
        {
            return addMPosHeaderData(0x00, new byte[] { 0x44 });
        }

        /// <summary>
        /// Header layout: ASCII 'B','X','L', then the low 8 bits of deviceId, then the payload
        /// length as a two-byte big-endian count. The 0x0A in the template is always overwritten.
        /// </summary>
        public static byte[] addMPosHeaderData(uint deviceId, byte[] data)
        {
            byte[] mpos_header = new byte[] { (byte)'B', (byte)'X', (byte)'L', 0x0A, 0x00, 0x00 };
            mpos_header[3] = (byte)deviceId;
            // Example: a 300-byte payload gives 0x01 then 0x2C (1*256 + 44). Lengths of 65536 or
            // more lose their high bits because the high byte is masked.
            mpos_header[4] = (byte)((data.Length / 256) & 0xff);
            mpos_header[5] = (byte)((data.Length % 256) & 0xff);

            return MPosByteArrayHelper.concat(mpos_header, data);
        }

        public static byte[] getPnpEnableDisableCmd(bool enable)
        {
            if (enable)
            {
                // Unlike the other commands, this toggle uses header id 0xFF. Its single payload
                // byte is 0x01 to enable and 0x00 to disable.
                return addMPosHeaderData(0xff, new byte[] { 0x01 });
            }
            else
            {
                return addMPosHeaderData(0xff, new byte[] { 0x00 });
            }
        }

        public static byte[] getPageStartEndCmd(uint deviceId, BgateMultiConnectionPage page)
        {
            // Payload is [letter, deviceId]. The switch changes the letter only for END.
            byte[] data = new byte[] { (byte)'p', 0x0A };
            data[data.Length - 1] = (byte)deviceId;

            switch (page)
            {
                case BgateMultiConnectionPage.START:
                    data[data.Length - 2] = (byte)'p';
                    break;
                case BgateMultiConnectionPage.END:
                    data[data.Length - 2] = (byte)'q';
                    break;
                // Any other page value keeps the initial 'p', so it is sent the same as START.
                default:
                    break;
            }

            return addMPosHeaderData(0x00, data);
        }

        public static byte[] getReadModeCmd(uint deviceId, BgateDeviceReadMode mode)
        {
            byte[] data = new byte[] { (byte)'r', 0x00, 0x01 };
            data[data.Length - 2] = (byte)deviceId;
            switch (mode)
            {
                case BgateDeviceReadMode.ONETIME:
                    data[data.Length - 1] = 0x00;
                    break;
                case BgateDeviceReadMode.AUTO_ENABLE:
                    data[data.Length - 1] = 0x01;
                    break;
                case BgateDeviceReadMode.AUTO_DISABLE:
                    data[data.Length - 1] = 0x02;
                    break;
                // An unlisted mode is sent as 0x01, the same byte as AUTO_ENABLE.
                default:
                    data[data.Length - 1] = 0x01;
                    break;
            }

            return addMPosHeaderData(0x00, data);
        }

        public static byte[] getTTYUSBSerialConfigWriteCmd(int targetTTYUSBDevId, int baudrate, int databit, int stopbit, int paritybit, int flowcontrol)
        {
            // Opcode 0x0C is followed by six one-byte settings in this order. Each cast keeps only
            // the low 8 bits, so a baudrate of 9600 (0x2580) is sent as 0x80.
            byte[] data = new byte[] { 0x0c, 0, 0, 0, 0, 0 , 0};
            data[1] = (byte)targetTTYUSBDevId;
            data[2] = (byte)baudrate;
            data[3] = (byte)databit;
            data[4] = (byte)stopbit;
            data[5] = (byte)paritybit;
            data[6] = (byte)flowcontrol;

            return MPosBgateCmdBuilder.addMPosHeaderData(0x00, data);
        }

        public static byte[] getTTYUSBSerialConfigReadCmd(int targetTTYUSBDevId)
        {
            byte[] data = new byte[] { 0x0d, 0x00 };
            data[1] = (byte)targetTTYUSBDevId;
            return MPosBgateCmdBuilder.addMPosHeaderData(0x00, data);
        }

        public static byte[] getBgateSerialNumberReadCmd()
        {
            return addMPosHeaderData(0x00, new byte[] { 0x18 });
        }

        public static byte[] getUSBDeviceReadCmd(int deviceId)
        {
            byte[] data = new byte[] { (byte)'E', (byte)deviceId };
            return addMPosHeaderData(0x00, data);
        }

        public static byte[] getCustomDevicesReadCmd(int deviceType)
        {
            // The int is cast to the enum without a range check. An unmatched value is sent as 0.
            int type = MPosBgateCmdBuilder.convertDeviceType((MPosDeviceType)deviceType);
            byte[] data = new byte[] { (byte)'@', (byte)type };
            return MPosBgateCmdBuilder.addMPosHeaderData(0x00, data);
        }

        public static byte[] getAddCustomDeviceWriteCmd(int deviceType, string vid, string pid)
        {
            byte[] vidByte = MPosBgateCmdBuilder.hexStringToByte(vid);
            byte[] pidByte = MPosBgateCmdBuilder.hexStringToByte(pid);
            int type = convertDeviceType((MPosDeviceType)deviceType);

            // Payload is the letter, the type code, then vid and pid as two bytes each, in written
            // digit order. The delete command uses the same layout with 'B'.
            byte[] data = new byte[] { (byte)'A', (byte)type, vidByte[0], vidByte[1], pidByte[0], pidByte[1] };
            return addMPosHeaderData(0x00, data);
        }

        public static byte[] getDeleteCustomDeviceWriteCmd(int deviceType, string vid, string pid)
        {
            byte[] vidByte = MPosBgateCmdBuilder.hexStringToByte(vid);
            byte[] pidByte = MPosBgateCmdBuilder.hexStringToByte(pid);
            int type = convertDeviceType((MPosDeviceType)deviceType);

            byte[] data = new byte[] { (byte)'B', (byte)type, vidByte[0], vidByte[1], pidByte[0], pidByte[1] };
            return MPosBgateCmdBuilder.addMPosHeaderData(0x00, data);
        }

        public static byte[] getReInitCustomDevicesTypeWriteCmd(int deviceType)
        {
            int type = MPosBgateCmdBuilder.convertDeviceType((MPosDeviceType)deviceType);
            byte[] data = new byte[] { (byte)'C', (byte)type };
            return MPosBgateCmdBuilder.addMPosHeaderData(0x00, data);
        }

        /// <summary>
        /// Maps the enum to wire codes 0 to 11. Unlisted values also return 0, the printer code, so
        /// the two look the same on the wire.
        /// </summary>
        private static int convertDeviceType(MPosDeviceType deviceType)
        {
            switch (deviceType)
            {
                case MPosDeviceType.MPOS_DEVICE_PRINTER:
                    return 0;
                case MPosDeviceType.MPOS_DEVICE_LABEL_PRINTER:
                    return 1;
                case MPosDeviceType.MPOS_DEVICE_MSR:
                    return 2;
                case MPosDeviceType.MPOS_DEVICE_SCANNER:
                    return 3;
                case MPosDeviceType.MPOS_DEVICE_RFID:
                    return 4;
                case MPosDeviceType.MPOS_DEVICE_DALLAS_KEY:
                    return 5;
                case MPosDeviceType.MPOS_DEVICE_NFC:
                    return 6;
                case MPosDeviceType.MPOS_DEVICE_DISPLAY:
                    return 7;
                case MPosDeviceType.MPOS_DEVICE_USB_TO_SERIAL:
                    return 8;
                case MPosDeviceType.MPOS_DEVICE_SCALE:
                    return 9;
                case MPosDeviceType.MPOS_DEVICE_HID:
                    return 10;
                case MPosDeviceType.MPOS_DEVICE_CONFIG:
                    return 11;
                default:
                    break;
            }
            return 0;
        }

        /// <summary>
        /// Parses only the first four characters as two hex pairs, so "04B8" gives {0x04, 0xB8} and
        /// extra characters are ignored. Fewer than four characters throw from Substring, and
        /// non-hex digits throw FormatException.
        /// </summary>
        private static byte[] hexStringToByte(string hexString)
        {
            byte[] data = new byte[2];
            data[0] = (byte)Int32.Parse(hexString.Substring(0, 2), NumberStyles.HexNumber);
            data[1] = (byte)Int32.Parse(hexString.Substring(2, 2), NumberStyles.HexNumber);
            return data;
        }
    }
}
