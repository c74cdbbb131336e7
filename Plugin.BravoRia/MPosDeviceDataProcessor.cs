/*
 * Collects raw bytes in a MemoryStream, guarded by _Locker, and hands them to callers that wait
 * for either a delimiter or a byte count. writeData appends each received chunk. Each
 * getDataFromMemoryStream overload polls every 10 ms until its condition holds or the timeout
 * passes. It then returns the bytes before the delimiter, or the first N bytes, or everything on
 * timeout, and null if nothing arrived. Each read ends in a finally block that calls
 * initDataStream, which replaces the stream with an empty one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
  internal class MPosDeviceDataProcessor
  {
    /// <summary>
    /// Null after clearDataStream until initDataStream runs again.
    /// </summary>
    private MemoryStream _DataStream = new MemoryStream();
    private readonly object _Locker = new object();
    public void clearDataStream()
    {
      lock (_Locker)
      {
        this._DataStream?.Dispose();
        _DataStream = null;
      }
    }
    public void initDataStream()
    {
      MPosDebug.WriteLine("MPosDeviceDataProcessor initDataStream :  START");

      lock (_Locker)
      {
        if (this._DataStream != null)
        {
          this._DataStream.Dispose();
          this._DataStream = null; 
        }

        this._DataStream = new MemoryStream();
        this._DataStream.Position = 0;
      }

      MPosDebug.WriteLine("MPosDeviceDataProcessor initDataStream :  END");
    }

    public void writeData(byte[] data)
    {
      lock(_Locker)
      {
        MPosDebug.WriteLine("MPosDeviceDataProcessor onDataReadEvent : data in Hexa = " + MPosByteArrayHelper.hexaString(data));

        // While the stream is null (after clearDataStream), incoming data is dropped.
        if (data != null && this._DataStream != null)
          this._DataStream.Write(data, 0, data.Length);
      }
    }

    /// <summary>
    /// Returns the bytes before the first occurrence of expectedData, leaving out the delimiter
    /// itself. With delimiter 0x0D 0x0A and buffered 41 42 0D 0A 43, it returns 41 42 and writes
    /// back 43.
    /// </summary>
    public async Task<Byte[]> getDataFromMemoryStream(Byte[] expectedData,  int timeout = 1500)
    {
      try
      {
        MPosDebug.WriteLine($"MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-1 = {(this._DataStream != null ? this._DataStream.Length : 0)}");

        List<int> positions = null;
        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();

        while (true)
        {
          await Task.Delay(10);

          // The stopwatch is paused while the buffer is searched, so only the delay time counts
          // toward the timeout.
          stopwatch.Stop();
          lock (_Locker) positions = MPosByteArrayHelper.searchBytePattern(expectedData, this._DataStream.ToArray());
          if (positions.Count > 0)
            break;
          // When the timeout passes with no match, positions stays empty and the whole buffer is
          // returned below.
          if (stopwatch.ElapsedMilliseconds > timeout)
          {
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : TIME-OUT ");
            break;
          }
          else
            stopwatch.Start();
        }

        Byte[] resultData = null;

        lock (_Locker)
        {
          if (this._DataStream.Length == 0)
          {
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : no data read");
            return null;
          }

          var totalData = this._DataStream.ToArray();
          this._DataStream.Dispose();
          this._DataStream = new MemoryStream();

          // The stream is swapped for a new one under the lock, so a concurrent writeData lands
          // either before the snapshot or in the new stream.
          if (positions.Count > 0)
          {
            resultData = totalData.Take(positions.First()).ToArray();
            // The Take after Skip uses the full length as its limit, so it keeps everything after
            // the delimiter.
            var remainData = totalData.Skip(positions.First() + expectedData.Length).Take(totalData.Length).ToArray();
            this._DataStream.Write(remainData, 0, remainData.Length);
          }
          else
            resultData = totalData;
        }

        MPosDebug.WriteLine($"MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-2 = {(this._DataStream != null ? this._DataStream.Length : 0)}");
        return resultData;
      }
      finally
      {
        this.initDataStream();
      }
    }

    /// <summary>
    /// Waits until at least expectedDataLength bytes have been written, then returns the first
    /// expectedDataLength bytes. With 5 expected and 8 buffered, it returns 5 and writes back 3. A
    /// value of zero or less waits for the full timeout and returns everything.
    /// </summary>
    public async Task<Byte[]> getDataFromMemoryStream(int expectedDataLength, Action<Byte[]> readEvent = null, int timeout = 1500)
    {
      try
      {
        MPosDebug.WriteLine($"MPosDeviceDataProcessor getDataFromMemoryStream : expectedDataLength = {expectedDataLength}, timeout = {timeout}");
        MPosDebug.WriteLine($"MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-1 = {(this._DataStream != null ? this._DataStream.Length : 0)}");

        Stopwatch stopwatch = new Stopwatch();
        stopwatch.Start();

        // Position equals the number of bytes written so far, because each Write advances it and
        // nothing reads or seeks.
        while (this._DataStream.Position < expectedDataLength || expectedDataLength <= 0)
        {
          await Task.Delay(10);

          stopwatch.Stop();

          if (stopwatch.ElapsedMilliseconds > timeout)
          {
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : TIME-OUT ");
            break;
          }

          stopwatch.Start();
        }

        Byte[] resultData = null;

        lock (_Locker)
        {
          if (this._DataStream.Length == 0)
          {
            MPosDebug.WriteLine("MPosDeviceDataProcessor getDataFromMemoryStream : no data read");
            return null;
          }

          var totalData = this._DataStream.ToArray();
          this._DataStream.Dispose();
          this._DataStream = new MemoryStream();

          if (expectedDataLength > 0)
          {
            resultData = totalData.Take(expectedDataLength).ToArray();
            var remainData = totalData.Skip(expectedDataLength).Take(totalData.Length).ToArray();
            this._DataStream.Write(remainData, 0, remainData.Length);
          }
          else
            resultData = totalData;
        }

        // Not raised when nothing was read, because that case returns null earlier inside the
        // lock.
        readEvent?.Invoke(resultData);

        MPosDebug.WriteLine($"MPosDeviceDataProcessor getDataFromMemoryStream : _DataStream.Length-2 = {(this._DataStream != null ? this._DataStream.Length : 0)}");
        return resultData;
      }
      finally
      {
        this.initDataStream();
      }
    }
  }
}
