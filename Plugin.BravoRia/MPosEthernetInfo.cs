/*
 * Parses a raw byte buffer into Ethernet settings by copying fixed-width slices at fixed offsets.
 * The constructor holds all the logic. It walks one running offset through the buffer in field
 * order, so each field's position depends on the widths of every field before it. If the buffer is
 * null or shorter than 30 bytes, nothing is set: array properties stay null and byte properties
 * stay 0.
 */
using System;

namespace Plugin.BravoRia
{
    internal class MPosEthernetInfo
    {
        public byte[] MacAddr
        {
            get;
            set;
        }
        public byte[] Ip
        {
            get;
            set;
        }
        public byte[] Subnet
        {
            get;
            set;
        }
        public byte[] Gateway
        {
            get;
            set;
        }
        public byte[] Port
        {
            get;
            set;
        }
        public byte Baudrate
        {
            get;
            set;
        }
        public byte[] FwVer
        {
            get;
            set;
        }
        public byte Dhcp
        {
            get;
            set;
        }
        public byte[] I_activeTime
        {
            get;
            set;
        }
        public byte Http
        {
            get;
            set;
        }

        public MPosEthernetInfo(byte[] data)
        {
            // Thirty bytes are exactly enough for the required fields, which start at offset 4 and
            // end with the active time at offsets 28 and 29.
            if (data != null && data.Length >= 30)
            {
                MacAddr = new byte[6];
                Ip = new byte[4];
                Subnet = new byte[4];
                Gateway = new byte[4];
                Port = new byte[2];
                FwVer = new byte[2];
                I_activeTime = new byte[2];

                // コピー開始位置
                int dataPos = 4;

                // macAddress
                Buffer.BlockCopy(data, dataPos, this.MacAddr, 0, 6);
                dataPos += 6;

                // ip
                Buffer.BlockCopy(data, dataPos, this.Ip, 0, 4);
                dataPos += 4;

                // subnet
                Buffer.BlockCopy(data, dataPos, this.Subnet, 0, 4);
                dataPos += 4;

                // gateway
                Buffer.BlockCopy(data, dataPos, this.Gateway, 0, 4);
                dataPos += 4;

                // port
                Buffer.BlockCopy(data, dataPos, this.Port, 0, 2);
                dataPos += 2;

                // baudrate
                Baudrate = data[dataPos];
                dataPos++;

                // fwVer
                Buffer.BlockCopy(data, dataPos, this.FwVer, 0, 2);
                dataPos += 2;

                // dhcp
                Dhcp = data[dataPos];
                dataPos++;

                //activeTime
                Buffer.BlockCopy(data, dataPos, this.I_activeTime, 0, 2);
                dataPos += 2;

                //http
                if (data.Length > 30)
                {
                    Http = data[dataPos];
                }
            }
        }
    }
}
