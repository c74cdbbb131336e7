// Stand-in for the Windows Runtime, for Linux: the buffer extension of
// System.Runtime.InteropServices.WindowsRuntime that reads and writes an IBuffer as a System.IO stream.
using System.IO;

namespace System.Runtime.InteropServices.WindowsRuntime
{
	public static class WindowsRuntimeBufferExtensions
	{
		// A stream over the buffer's own bytes: writing to it changes the buffer.
		public static Stream AsStream(this global::Windows.Storage.Streams.IBuffer source)
		{
			// Only ByteBuffer works here; the real extension takes any IBuffer.
			var buffer = (global::Windows.Storage.Streams.ByteBuffer)source;
			return new MemoryStream(buffer.Bytes, 0, (int)buffer.Length, true);
		}
	}
}
