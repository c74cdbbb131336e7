/*
 * Splits incoming bytes into a data queue and a status queue and notifies the owner through two
 * callbacks. It first unwraps packets that begin 0x08 0x7E, using the third byte to choose the
 * header layout. With isNormalData, every byte goes to the data queue. Otherwise a state machine
 * looks for four-byte status blocks, checking each position against its own set of allowed values.
 * The match state lives in fields, so a block split across calls is still recognised. Matched
 * blocks go to _statusQueue, and all other bytes keep their order in _dataQueue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
  internal class MPosDataParser
  {
    /// <summary>
    /// Completed four-byte status blocks. The queue is cleared before adding once it holds more
    /// than 12 bytes, so it holds at most 16.
    /// </summary>
    public Queue<Byte> _statusQueue { get; private set; } = new Queue<Byte>();
    public Queue<Byte> _dataQueue { get; private set; } = new Queue<Byte>();
    /// <summary>
    /// Staging area for non-status bytes; it is drained into _dataQueue on each loop pass, so
    /// arrival order is kept.
    /// </summary>
    protected Queue<Byte> _tempDataQueue { get; set; } = new Queue<Byte>();

    protected static readonly Object _Locker = new Object();
    /// <summary>
    /// Receives the device id each time a full status block is queued.
    /// </summary>
    protected event Action<int> _StatusDataEnQueueEvent;
    /// <summary>
    /// Receives a device id or 0xff whenever data bytes are queued.
    /// </summary>
    protected event Action<int> _NormalDataEnQueueEvent;


    /// <summary>
    /// Position (0–3) of the next byte expected in a status block; it is 0 when no block is in
    /// progress.
    /// </summary>
    protected int _statusIdxToCompare = 0;
    /// <summary>
    /// Count of bytes held in _dbASBTemp for the current partial match; it is incremented together
    /// with _statusIdxToCompare.
    /// </summary>
    protected int _tempDataIdx = 0;
    protected int _DeviceId = -1;

    /// <summary>
    /// Counts down the loop passes spent inside a partial match; at zero the match position
    /// restarts at 0.
    /// </summary>
    protected int _nRepeatCount = 4;
    /// <summary>
    /// The four matched bytes of a status block, copied into _statusQueue when the block completes.
    /// </summary>
    protected Byte[] _dbAsBSave = new Byte[4];
    /// <summary>
    /// Copies of the partially matched bytes, written back as ordinary data if the match fails.
    /// </summary>
    protected Byte[] _dbASBTemp = new Byte[8];

    public MPosDataParser(Action<int> statusDataEvent = null, Action<int> normalDataEvent = null)
    {
      MPosDebug.WriteLine("MPosDataParser MPosDataParser : constructor");

      if (statusDataEvent != null)
        this._StatusDataEnQueueEvent += statusDataEvent;
      if (normalDataEvent != null)
        this._NormalDataEnQueueEvent += normalDataEvent;
    }


    /// <summary>
    /// Allowed values for the first byte of a status block; the next three methods cover positions
    /// 1 to 3.
    /// </summary>
    protected bool is1stASB(Byte dbData)
    {
      switch (dbData)
      {
        case 0x14:
        case 0x5c:
        case 0x3c:
        case 0x1c:
        case 0x10:
        case 0x58:
        case 0x38:
        case 0x18:
        case 0x30:
        case 0x34:
        case 0x54:
          return true;
      }

      return false;
    }
    protected bool is2stASB(Byte dbData)
    {
      switch (dbData)
      {
        case 0b0110_0000:
        case 0b0100_0000:
        case 0b0010_0000:
        case 0b0000_0000:
        case 0x2:
        case 0x08:
        case 0x4:
        case 0x1:
          return true;
      }

      return false;
    }
    protected bool is3stASB(Byte dbData)
    {
		switch ((int)dbData)
		{
			case 0b0000_0000:
			case 0b0000_0011:
			case 0b0000_1100:
			case 0b0000_1111:
			case 0b1000_0000:
				return true;
			default:
				return false;
		}
    }
    protected bool is4stASB(Byte dbData)
    {
      switch (dbData)
      {
        case 0b0000_1111:
        case 0b0100_1111 :
        case 0b0000_0000:
          return true;
      }

      return false;
    }

    /// <summary>
    /// Dispatches on the block position; any position outside 0–3 never matches.
    /// </summary>
    protected bool compareASB(Byte dbByte, int np)
    {
      switch (np)
      {
        case 0:
          return is1stASB(dbByte);
        case 1:
          return is2stASB(dbByte);
        case 2:
          return is3stASB(dbByte);
        case 3:
          return is4stASB(dbByte);
      }

      return false;
    }

    protected bool isPeripheralData(Byte[] readByteArray, int idx)
    {
      if (readByteArray[idx] == 0x08 && idx + 3 <= readByteArray.Length)
      {
        if (readByteArray[idx + 1] != 0x7E)
          return false;

        switch (readByteArray[idx + 2])
        {
          case 0x42:
          case 0x44:
          case 0x49:
          case 0x50:
          case 0x52:
          case 0x53:
            return false;
        }
      }

      return false;
    }

    public virtual void dataEnqueue(Byte[] readByteArray, Boolean isNormalData = false)
    {
      var idx = 0;

      if (readByteArray != null)
        MPosDebug.WriteLine("MPosDataParser dataEnqueue : readByteArray.Length = " + readByteArray.Length.ToString());

      // Only the start of the array is checked for a 0x08 0x7E packet; at most one such packet is
      // unwrapped per call.
      if (readByteArray.Length > 0 && readByteArray[idx] == 0x08)
      {
        byte[] printerStatusData = new byte[] { 0x8, 0x7e, 0x50 };
        byte[] encryptedPinData = new byte[] { 0x8, 0x7e, 0x44 };
        byte[] readerStatusData = new byte[] { 0x8, 0x7e, 0x52 };

        if (readByteArray.Length >= 5 && readByteArray.Take(printerStatusData.Length).SequenceEqual(printerStatusData))
        {
          // The one-byte length at offset 4 is clamped to the bytes present after the five-byte
          // header; a declared length of 10 in a 12-byte array yields 7 bytes.
          var nDataSize = Math.Min(readByteArray[0x04], readByteArray.Length - 5);

          for (int ic = 0; ic < nDataSize; ic++)
            this._dataQueue.Enqueue(readByteArray[0x05 + ic]);
          this._NormalDataEnQueueEvent?.Invoke(0xff);

          idx += 5 + nDataSize;
        }
        else if (readByteArray.Length >= 8 && readByteArray.Take(encryptedPinData.Length).SequenceEqual(encryptedPinData))
        {
          var DeviceID = (int)readByteArray[0x03];
          // Little-endian 32-bit length at offsets 4–7, computed as long; bytes 04 01 00 00 give 4
          // + 1·256 = 260, then clamped to the bytes after the eight-byte header.
          var nDeclaredSize = readByteArray[0x04] + readByteArray[0x05] * (0x100L) + readByteArray[0x06] * (0x100L * 0x100L) + readByteArray[0x07] * (0x100L * 0x100L * 0x100L);
          var nDataSize = (int)Math.Min(nDeclaredSize, readByteArray.Length - 8);

          for (int ic = 0; ic < nDataSize; ic++)
            this._dataQueue.Enqueue(readByteArray[0x08 + ic]);
          this._NormalDataEnQueueEvent?.Invoke(DeviceID);

          idx += 8 + nDataSize;
        }
        else if (readByteArray.Take(readerStatusData.Length).SequenceEqual(readerStatusData))
        {
          // This packet is skipped as six bytes and nothing is queued from it.
          idx += 6;
        }

        // Whatever follows the consumed packet falls through to the normal or status path below;
        // if no packet type matched, idx is still 0 and the whole array continues.
        readByteArray = readByteArray.Skip(idx).ToArray();
        idx = 0;
      }

      if (isNormalData)
      {
        // The subclass uses this path for framed payloads, and the callback is raised even when
        // the array is empty.
        foreach (var dataByte in readByteArray) this._dataQueue.Enqueue(dataByte);
        this._NormalDataEnQueueEvent?.Invoke(this._DeviceId);
        return;
      }

      while (idx < readByteArray.Length)
      {
        // Example: 0x14 matches position 0 and 0x60 matches position 1; if the next byte fails
        // position 2, both saved bytes are flushed as data.
        if (this.compareASB(readByteArray[idx], this._statusIdxToCompare))
        {
          this._dbAsBSave[this._statusIdxToCompare++] = readByteArray[idx];
          this._dbASBTemp[this._tempDataIdx++] = readByteArray[idx];
          idx++;
          MPosDebug.WriteLine("MPosDataParser dataEnqueue : (1) _tempDataIdx = " + this._tempDataIdx.ToString() + ", _statusIdxToCompare = " + this._statusIdxToCompare.ToString());
        }
        else
        {
          // A failed match after a partial one flushes the saved bytes; the continue leaves idx
          // unchanged, so the current byte is tested again as a possible first byte.
          if (this._statusIdxToCompare != 0)
          {
            for (int ic = 0 ; ic < this._tempDataIdx ; ic++)
            {
              MPosDebug.WriteLine("MPosDataParser dataEnqueue : (1) ic = " + ic.ToString());
              this._tempDataQueue.Enqueue(this._dbASBTemp[ic]);
            }
            this._statusIdxToCompare = 0;
            this._tempDataIdx        = 0;
            this._nRepeatCount       = 4;

            MPosDebug.WriteLine("MPosDataParser dataEnqueue : continue ");
            // The flushed bytes stay in _tempDataQueue and move to _dataQueue on the next pass,
            // still ahead of later bytes.
            continue;
          }
          else
          {
            MPosDebug.WriteLine("MPosDataParser dataEnqueue : _tempDataQueue.Enqueue, readByteArray[" + idx.ToString() + "] = " + readByteArray[idx].ToString("X2"));
            this._tempDataQueue.Enqueue(readByteArray[idx++]);
          }
        }

        // If the position and the saved-byte count ever disagree, the saved bytes are flushed as
        // data and the state restarts.
        if (this._statusIdxToCompare != 0 && this._statusIdxToCompare != this._tempDataIdx)
        {
          MPosDebug.WriteLine("MPosDataParser dataEnqueue : (2) _tempDataIdx = " + this._tempDataIdx.ToString() + ", _statusIdxToCompare = " + this._statusIdxToCompare.ToString());

          for(int ic = 0 ; ic < this._tempDataIdx ; ic++)
          {
            MPosDebug.WriteLine("MPosDataParser dataEnqueue : (2) ic = " + ic.ToString());
            this._tempDataQueue.Enqueue(this._dbASBTemp[ic]);
          }
          this._statusIdxToCompare = 0;
          this._tempDataIdx        = 0;
          this._nRepeatCount       = 4;
        }

        // All four positions have matched, so the block is complete; the state is reset before the
        // block is published.
        if (this._statusIdxToCompare == 0x04)
        {
          MPosDebug.WriteLine("MPosDataParser dataEnqueue : _statusIdxToCompare = 4");
    
          this._tempDataIdx        = 0;
          this._nRepeatCount       = 4;
          this._statusIdxToCompare = 0;

          if (_statusQueue.Count > 12)
          {
            MPosDebug.WriteLine("MPosDataParser dataEnqueue : _statusQueue.clear()");
            _statusQueue.Clear();
          }

          // Reads from _dbAsBSave, not _dbASBTemp, so only the four matched bytes enter the status
          // queue.
          for (int ic = 0; ic < 4; ic++)
          {
            MPosDebug.WriteLine("MPosDataParser dataEnqueue : (3) ic = " + ic.ToString());
            this._statusQueue.Enqueue(_dbAsBSave[ic]);
          }

          // Built only for the debug log.
          var hexaString = _dbAsBSave.Select(d => d.ToString("X2")).Aggregate((current, next) => current + " " + next);
          MPosDebug.WriteLine("MPosDataParser dataEnqueue : _statusQueue Count = " + this._statusQueue.Count.ToString() + ", hexaString = " + hexaString);

          _StatusDataEnQueueEvent?.Invoke(_DeviceId);
        }

        if (this._statusIdxToCompare != 0)
        {
          MPosDebug.WriteLine("MPosDataParser dataEnqueue : _statusIdxToCompare != 0,  _nRepeatCount = " + this._nRepeatCount.ToString());

          if (this._nRepeatCount == 0)
          {
            this._statusIdxToCompare = 0;
            this._nRepeatCount = 4;
          }
          else
            this._nRepeatCount--;
        }

        // Moves this pass's plain bytes into the public data queue.
        while (this._tempDataQueue.Count > 0)
        {
          this._dataQueue.Enqueue(this._tempDataQueue.Dequeue());
        }
        this._tempDataQueue.Clear();
      }

      MPosDebug.WriteLine("MPosDataParser dataEnqueue : _dataQueue.Count = " + this._dataQueue.Count.ToString() + " _statusQueue.Count = " + this._statusQueue.Count.ToString());
      // Raised whenever the data queue is non-empty, including bytes left from earlier calls that
      // have not been dequeued.
      if (this._dataQueue.Count > 0)
        this._NormalDataEnQueueEvent?.Invoke(_DeviceId);  
    }
  }
}
