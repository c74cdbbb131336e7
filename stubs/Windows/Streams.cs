// Stand-in for the Windows Runtime, for Linux: Windows.Storage.Streams.
// Buffers are byte arrays; random-access streams hand on to a System.IO.Stream; DataReader and
// DataWriter read and write through the IInputStream / IOutputStream they are given (a socket,
// a datagram target, a file or memory).
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
	public interface IBuffer
	{
	}

	// The one IBuffer: a byte array and how much of it holds data.
	internal sealed class ByteBuffer : IBuffer
	{
		public ByteBuffer(byte[] bytes, uint length) { Bytes = bytes; Length = length; }
		public byte[] Bytes { get; }
		public uint Length { get; set; }
	}

	public enum InputStreamOptions
	{
		None = 0,
		Partial = 1,
	}

	public interface IInputStream : IDisposable
	{
		// Reads at most count bytes into the buffer from its start; the buffer's Length tells how
		// many came (0 at the end of the stream). Without Partial it waits for all count bytes.
		internal IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
	}

	public interface IOutputStream : IDisposable
	{
		internal IAsyncOperation<uint> WriteAsync(IBuffer buffer);
		internal IAsyncOperation<bool> FlushAsync();
	}

	public interface IRandomAccessStream : IInputStream, IOutputStream
	{
	}

	public interface IRandomAccessStreamWithContentType : IRandomAccessStream
	{
	}

	// A random-access stream over a seekable System.IO.Stream (a file or memory).
	internal sealed class RandomAccessStream : IRandomAccessStreamWithContentType
	{
		public RandomAccessStream(Stream stream) { Stream = stream; }

		public static RandomAccessStream Of(IRandomAccessStream stream) =>
			stream is InMemoryRandomAccessStream memory ? memory.Inner : (RandomAccessStream)stream;

		public Stream Stream { get; }

		IAsyncOperation<IBuffer> IInputStream.ReadAsync(IBuffer buffer, uint count, InputStreamOptions options) =>
			AsyncInfo.Run<IBuffer>(async token =>
			{
				ByteBuffer target = (ByteBuffer)buffer;
				int total = 0;
				while (total < count)
				{
					int n = await Stream.ReadAsync(target.Bytes, total, (int)count - total, token);
					total += n;
					if (n == 0 || options == InputStreamOptions.Partial) break;
				}
				target.Length = (uint)total;
				return target;
			});

		IAsyncOperation<uint> IOutputStream.WriteAsync(IBuffer buffer) =>
			AsyncInfo.Run(async token =>
			{
				ByteBuffer source = (ByteBuffer)buffer;
				await Stream.WriteAsync(source.Bytes, 0, (int)source.Length, token);
				return source.Length;
			});

		IAsyncOperation<bool> IOutputStream.FlushAsync() =>
			AsyncInfo.Run(async token => { await Stream.FlushAsync(token); return true; });

		// Everything the stream holds, from its start, whatever the current position.
		public byte[] ReadAll()
		{
			var copy = new MemoryStream();
			Stream.Position = 0;
			Stream.CopyTo(copy);
			return copy.ToArray();
		}

		public void Dispose() => Stream.Dispose();
	}

	public sealed class InMemoryRandomAccessStream : IRandomAccessStream
	{
		internal RandomAccessStream Inner { get; } = new RandomAccessStream(new MemoryStream());

		public void Seek(ulong position) => Inner.Stream.Position = (long)position;
		public void Dispose() => Inner.Dispose();

		IAsyncOperation<IBuffer> IInputStream.ReadAsync(IBuffer buffer, uint count, InputStreamOptions options) =>
			((IInputStream)Inner).ReadAsync(buffer, count, options);
		IAsyncOperation<uint> IOutputStream.WriteAsync(IBuffer buffer) => ((IOutputStream)Inner).WriteAsync(buffer);
		IAsyncOperation<bool> IOutputStream.FlushAsync() => ((IOutputStream)Inner).FlushAsync();
	}

	public sealed class RandomAccessStreamReference
	{
		private readonly Uri _uri;

		private RandomAccessStreamReference(Uri uri) { _uri = uri; }

		// The URI forms StorageFile knows (file:, ms-appx:).
		public static RandomAccessStreamReference CreateFromUri(Uri uri) => new RandomAccessStreamReference(uri);

		public IAsyncOperation<IRandomAccessStreamWithContentType> OpenReadAsync() =>
			AsyncInfo.Run<IRandomAccessStreamWithContentType>(async token =>
			{
				StorageFile file = await StorageFile.GetFileFromApplicationUriAsync(_uri);
				return await file.OpenReadAsync();
			});
	}

	public sealed class DataReader : IDisposable
	{
		private IInputStream _stream;
		private byte[] _data = new byte[0];
		private int _offset;

		public DataReader(IInputStream inputStream) { _stream = inputStream; }

		// A reader over bytes already received (a datagram).
		internal DataReader(byte[] data) { _data = data; }

		public InputStreamOptions InputStreamOptions { get; set; }

		public uint UnconsumedBufferLength => (uint)(_data.Length - _offset);

		// Reads up to count more bytes from the stream into the reader; gives how many came.
		public IAsyncOperation<uint> LoadAsync(uint count) =>
			AsyncInfo.Run(async token =>
			{
				var buffer = new ByteBuffer(new byte[count], 0);
				IAsyncOperation<IBuffer> read = _stream.ReadAsync(buffer, count, InputStreamOptions);
				await read.AsTask(token);
				var joined = new byte[UnconsumedBufferLength + buffer.Length];
				Array.Copy(_data, _offset, joined, 0, UnconsumedBufferLength);
				Array.Copy(buffer.Bytes, 0, joined, UnconsumedBufferLength, buffer.Length);
				_data = joined;
				_offset = 0;
				return buffer.Length;
			});

		public void ReadBytes(byte[] value)
		{
			if (value.Length > UnconsumedBufferLength)
				throw new InvalidOperationException("The reader holds fewer bytes than asked for.");
			Array.Copy(_data, _offset, value, 0, value.Length);
			_offset += value.Length;
		}

		public IInputStream DetachStream()
		{
			IInputStream stream = _stream;
			_stream = null;
			return stream;
		}

		// Closes the stream unless it was detached.
		public void Dispose() => _stream?.Dispose();
	}

	public sealed class DataWriter : IDisposable
	{
		private IOutputStream _stream;
		private readonly MemoryStream _pending = new MemoryStream();

		public DataWriter(IOutputStream outputStream) { _stream = outputStream; }

		public void WriteBytes(byte[] value) => _pending.Write(value, 0, value.Length);

		// Writes what was buffered to the stream; gives how many bytes went.
		public IAsyncOperation<uint> StoreAsync()
		{
			byte[] bytes = _pending.ToArray();
			_pending.SetLength(0);
			return _stream.WriteAsync(new ByteBuffer(bytes, (uint)bytes.Length));
		}

		public IAsyncOperation<bool> FlushAsync() => _stream.FlushAsync();

		public IOutputStream DetachStream()
		{
			IOutputStream stream = _stream;
			_stream = null;
			return stream;
		}

		// Closes the stream unless it was detached.
		public void Dispose() => _stream?.Dispose();
	}
}
