/*
 * Parses a raw byte buffer into wireless settings. It uses the same field order and widths as the
 * Ethernet layout, but starts at offset 18 and adds Http, a two-byte Mask and an optional 64-byte
 * SystemName. The constructor walks one running offset through the buffer, so inserting or
 * resizing a field shifts every later one. Buffers that are null or under 47 bytes leave every
 * property unset.
 */
using System;

namespace Plugin.BravoRia
{
    internal class MPosWifiInfo
    {
        /// <summary>
        /// MACアドレス
        /// </summary>
        public byte[] MacAddr
        {
            get;
            set;
        }

        /// <summary>
        /// IPアドレス
        /// </summary>
        public byte[] Ip
        {
            get;
            set;
        }

        /// <summary>
        /// サブネットマスク
        /// </summary>
        public byte[] Subnet
        {
            get;
            set;
        }

        /// <summary>
        /// ゲートウェイ
        /// </summary>
        public byte[] Gateway
        {
            get;
            set;
        }

        /// <summary>
        /// ポート番号
        /// </summary>
        public byte[] Port
        {
            get;
            set;
        }

        /// <summary>
        /// ボーレート
        /// </summary>
        public byte Baudrate
        {
            get;
            set;
        }

        /// <summary>
        /// ファームウェアバージョン
        /// </summary>
        public byte[] FwVer
        {
            get;
            set;
        }

        /// <summary>
        /// DHCPフラグ
        /// </summary>
        public byte Dhcp
        {
            get;
            set;
        }

        /// <summary>
        /// 無線通信タイムアウト
        /// </summary>
        public byte[] I_activeTime
        {
            get;
            set;
        }

        /// <summary>
        /// Http
        /// </summary>
        public byte Http
        {
            get;
            set;
        }

        /// <summary>
        /// WPA-EAP/Personal選択パラメータ
        /// </summary>
        public byte[] Mask
        {
            get;
            set;
        }

        /// <summary>
        /// SystemName
        /// </summary>
        public byte[] SystemName
        {
            get;
            set;
        }

        public MPosWifiInfo(byte[] data)
        {
            // Forty-seven bytes cover the fixed fields exactly: MacAddr starts at offset 18 and
            // Mask ends at offset 46.
            if (data != null && data.Length >= 47)
            {
                MacAddr = new byte[6];
                Ip = new byte[4];
                Subnet = new byte[4];
                Gateway = new byte[4];
                Port = new byte[2];
                FwVer = new byte[2];
                I_activeTime = new byte[2];
                Mask = new byte[2];
                // SystemName is allocated here but replaced with null below unless the name is
                // present.
                SystemName = new byte[64];

                // コピー開始位置
                int dataPos = 18;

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
                Http = data[dataPos];
                dataPos++;

                //mask
                Buffer.BlockCopy(data, dataPos, this.Mask, 0, 2);
                dataPos += 2;

                //systemName
                if ((Mask[0] & 0x80) != 0 && data.Length >= (17 + 30 + 64)) //17=パラメータたち, 30=withoutSystemNameData, 64=systemName
                {
                    Buffer.BlockCopy(data, dataPos, this.SystemName, 0, 64);
                }
                else
                {
                    // Callers must treat null as no name. This happens when the flag bit is clear,
                    // and also when the bit is set but the buffer is too short.
                    SystemName = null;
                }
            }
        }
    }
}
