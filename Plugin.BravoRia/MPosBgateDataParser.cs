/*
 * Reassembles frames that start with the ASCII bytes 'B','X','L' from chunks that may arrive over
 * several calls, and passes each frame's payload to the base parser. A frame has a six-byte
 * header: the three marker bytes, a device id at offset 3 and a big-endian payload length at
 * offsets 4–5, followed by that many payload bytes. Incoming chunks are appended to _MemStream.
 * Once a header is found, the buffer is rebuilt to hold only an unfinished last frame, so bytes
 * before the first header are dropped. The device id is stored in the inherited _DeviceId before
 * dispatch.
 */
using System;
using System.IO;
using System.Linq;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
  internal class MPosBgateDataParser : MPosDataParser
  {
    /// <summary>
    /// Holds bytes received but not yet parsed into a complete frame; it carries a partial frame
    /// from one call to the next.
    /// </summary>
    private MemoryStream _MemStream;

    public MPosBgateDataParser(Action<int> statusDataEvent = null, Action<int> normalDataEvent = null) : base(statusDataEvent, normalDataEvent)
    {
      MPosDebug.WriteLine("MPosDataParser MPosBgateDataParser : constructor");
      this._MemStream = new MemoryStream();
    }

    public override void dataEnqueue(Byte[] readByteArray, Boolean isNormalData = false)
    {
      MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : START");

      if (readByteArray != null)
        this._MemStream.Write(readByteArray, 0, readByteArray.Length);

      // An empty buffer only logs here; the pattern search below then finds nothing and the method
      // returns at the no-match branch.
      if(this._MemStream.Length == 0)
      {
        MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : ZERO LENGTH");
        MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : END");
      }

      var byteArray = this._MemStream.ToArray();
      // Every offset of the marker in the whole buffer, including any inside payloads; these are
      // filtered next.
      var positions = MPosByteArrayHelper.searchBytePattern(new byte[] { (Byte)'B', (Byte)'X', (Byte)'L' }, byteArray);
      // Example: a header at 0 with length bytes 0x00 0x05 spans 0..10, so a marker found at 8 is
      // dropped and one at 11 is kept.
      for (int ip = 1; ip < positions.Count; ip++) // a pattern inside the previous frame's header or payload is data, not a frame
        if (positions[ip] < positions[ip - 1] + 6 + byteArray[positions[ip - 1] + 4] * 256 + byteArray[positions[ip - 1] + 5])
          positions.RemoveAt(ip--);
      MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : positions.Count = " + positions.Count);
      if (positions.Count == 0)
      {
        MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : no patterns matched");
        MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : END");
        return;
      }

      MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : _MemStream.Position = " + this._MemStream.Position.ToString());

      // From here the buffer is rebuilt; only the unfinished last frame is written back below.
      this._MemStream.Dispose();
      this._MemStream = new MemoryStream();

      for (int ic = 0; ic < positions.Count; ic++)
      {
        byte[] subArray = null;

        // A frame that is followed by another header is bounded by that header and is not
        // length-checked; its payload is still cut to the declared length.
        if (ic + 1 < positions.Count)
        {
          subArray = MPosByteArrayHelper.getSubDataArray(byteArray, positions[ic], positions[ic + 1] - positions[ic]);
        }
        else
        {
          subArray = MPosByteArrayHelper.getSubDataArray(byteArray, positions[ic], byteArray.Length);
          // A tail of six bytes or fewer is written back and waits for more data.
          if (subArray.Length <= 6)
          {
            MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : NEED MORE DATA-1");
            this._MemStream.Write(subArray, 0, subArray.Length);
            break;
          }

          // The last frame needs 6 + declared length bytes; with length bytes 0x01 0x02 that is
          // 258 + 6 = 264, and a shorter tail is written back and kept.
          if (subArray.Length < (subArray[4] * 256 + subArray[5] + 6))
          {
            MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : subArray.Length = " + subArray.Length + ", size needed = " + (subArray[4] * 256 + subArray[5]) + 6);
            MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : NEED MORE DATA-2");
            this._MemStream.Write(subArray, 0, subArray.Length);
            break;
          }
        }


        // Also sets the inherited _DeviceId, which the base parser passes to its callbacks.
        var DeviceId = (_DeviceId = subArray[3]);
        var dataLength = subArray[4] * 256 + subArray[5];

        MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : deviceId = " + DeviceId.ToString() + ", dataLength = " + dataLength.ToString());

        switch (DeviceId)
        {
          case 0x00:
            {
              MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : Command");
              base.dataEnqueue(subArray.Skip(6).Take(dataLength).ToArray(), true);
              break;
            }
          case 0xFF:
            {
              MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : PnP");
              base.dataEnqueue(subArray.Skip(6).Take(dataLength).ToArray(), true);
              break;
            }
          default:
            {
              // Only ids 10 to 19 go through the base parser's status-block scanning; ids 0x00,
              // 0xFF and any others are queued as plain data.
              if (DeviceId >= 10 && DeviceId < 20)
                base.dataEnqueue(subArray.Skip(6).Take(dataLength).ToArray());
              else
                base.dataEnqueue(subArray.Skip(6).Take(dataLength).ToArray(), true);

              break;
            }
        }
      }

      MPosDebug.WriteLine("MPosBgateDataParser dataEnqueue : END");
    }
  }
}
