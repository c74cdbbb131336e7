/*
 * Tests the connection object directly, with plain TcpListeners on loopback ports acting as hubs.
 * The cases are an open that the peer ends at once, a chunked write whose later chunk times out,
 * two connections whose read loops stay apart, and two small helpers. Every test that opens a
 * connection closes it in a finally block.
 */
using System.Net;
using System.Net.Sockets;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests;

/// <summary>Issues 17-19: the connection that every device job rests on, and the byte-array helper.</summary>
public class ConnectionTests
{
    /// <summary>
    /// The actual port comes from LocalEndpoint, which for port 0 is the one the system picked at
    /// Start.
    /// </summary>
    private static MPosConnectionImplementation Connection(TcpListener listener) =>
        new MPosConnectionImplementation(MPosInterfaceType.MPOS_INTERFACE_WIFI, "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port,
                                         (int)MPosCommandMode.MPOS_COMMAND_MODE_BGATE);

    [Fact]
    public async Task Open_HubEndsTheConnectionAtOnce_IsNotReportedAsOpen()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The hub ends the connection at once and then resets it: the plug-and-play command, written 100 ms after
        // the connect, cannot go out (a dedicated thread, so that a busy pool does not delay the reset).
        var hub = new Thread(() =>
        {
            using var client = listener.AcceptTcpClient();
            // Shutdown(Send) ends the hub's side at once. The zero-timeout linger then makes the
            // disposal at the end of the thread reset the connection rather than close it gently.
            client.Client.Shutdown(SocketShutdown.Send);
            Thread.Sleep(40);
            client.LingerState = new LingerOption(true, 0);
        });
        hub.Start();
        var connection = Connection(listener);
        bool opened = await connection.openAsync(MPosDeviceType.MPOS_DEVICE_PRINTER, 3);
        // Joining before the asserts makes sure the reset has already happened when isConnected is
        // checked.
        hub.Join();
        try
        {
            Assert.False(opened);
            Assert.False(connection.isConnected());
        }
        finally { await connection.closeAsync(); }
    }

    [Fact]
    public async Task Write_ChunkAfterTheFirstTimesOut_CountsOnlyWhatWasWritten()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        // Accepted sockets take this small receive buffer from the listener, so the unread data
        // fills the window quickly and later writes stall.
        listener.Server.ReceiveBufferSize = 4096;
        listener.Start();
        var accept = listener.AcceptTcpClientAsync();
        var connection = Connection(listener);
        Assert.True(await connection.openAsync(MPosDeviceType.MPOS_DEVICE_PRINTER, 3));
        using var hub = await accept;
        try
        {
            // The hub reads nothing while 256 KB go to device 10, so a later 1024-byte chunk times out.
            int written = await connection.writeAsync(10, new byte[256 * 1024], false, true, 500);

            var raw = new List<byte>();
            var buffer = new byte[65536];
            var stream = hub.GetStream();
            while (true)
            {
                var read = stream.ReadAsync(buffer, 0, buffer.Length);
                // The drain stops after 500 ms without data or when the peer closes, so it
                // collects whatever the connection managed to send.
                if (await Task.WhenAny(read, Task.Delay(500)) != read) break;
                if (await read == 0) break;
                raw.AddRange(buffer.Take(await read));
            }
            int received = 0;   // payload bytes of the whole frames for device 10
            // Each frame is 0x42, two more bytes, the device id, a big-endian length and then the
            // payload; for example 42 .. .. 0A 04 00 is 1024 bytes for device 10. Parsing stops at
            // the first byte that is not 0x42 or at a frame cut short.
            for (int i = 0; i + 6 <= raw.Count && raw[i] == 0x42; )
            {
                int length = raw[i + 4] * 256 + raw[i + 5];
                if (i + 6 + length > raw.Count) break;
                if (raw[i + 3] == 10) received += length;
                i += 6 + length;
            }
            Assert.True(written < 256 * 1024, "written = " + written);
            // The count must fall short of the whole array, yet it must never exceed the payload
            // the hub got in complete frames.
            Assert.True(written <= received, "written = " + written + ", received = " + received);
        }
        finally { await connection.closeAsync(); }
    }

    // Two hubs open at once: each connection keeps its own read loop and hands its data to its own subscribers only.
    [Fact]
    public async Task TwoConnections_EachReadsAndDeliversItsOwnData()
    {
        using var listenerA = new TcpListener(IPAddress.Loopback, 0);
        using var listenerB = new TcpListener(IPAddress.Loopback, 0);
        listenerA.Start();
        listenerB.Start();
        var (a, b) = (Connection(listenerA), Connection(listenerB));
        var (gotA, gotB) = (new List<byte>(), new List<byte>());
        // The handlers lock their lists because the data may arrive on a read-loop thread rather
        // than the test's own.
        a.addDataReadEvent((id, data) => { lock (gotA) gotA.AddRange(data); });
        b.addDataReadEvent((id, data) => { lock (gotB) gotB.AddRange(data); });
        var acceptA = listenerA.AcceptTcpClientAsync();
        Assert.True(await a.openAsync(MPosDeviceType.MPOS_DEVICE_PRINTER, 3));
        using var hubA = await acceptA;
        var acceptB = listenerB.AcceptTcpClientAsync();
        Assert.True(await b.openAsync(MPosDeviceType.MPOS_DEVICE_PRINTER, 3));
        using var hubB = await acceptB;
        try
        {
            foreach (byte c in new[] { (byte)'1', (byte)'2' })
            {
                await Task.Delay(300);
                // Each write is one frame in the layout parsed above: device 40, length 00 01, one
                // payload byte. The 300 ms pause sends the two frames separately.
                await hubA.GetStream().WriteAsync(new byte[] { 0x42, 0x58, 0x4C, 40, 0, 1, c });
            }
            for (int i = 0; i < 100 && gotA.Count < 2; i++) await Task.Delay(20);
            Assert.Equal("12", System.Text.Encoding.ASCII.GetString(gotA.ToArray()));
            Assert.Empty(gotB);
        }
        finally { await a.closeAsync(); await b.closeAsync(); }
    }

    [Fact]
    public void SetBufferStored_Null_DoesNotThrow()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        var connection = Connection(listener);
        // Null must be accepted both before any buffer is stored and after one is.
        Assert.Null(Record.Exception(() => connection.setBufferStored(null)));
        connection.setBufferStored(new byte[] { 0x1B, 0x4C });
        Assert.Null(Record.Exception(() => connection.setBufferStored(null)));
    }

    [Fact]
    public void HexaString_EmptyArray_GivesItsLength()
    {
        // An empty array still gets the space and its count. In the second case 42 58 4C print as
        // letters and 0A as two hex digits.
        Assert.Equal(" (0)", MPosByteArrayHelper.hexaString(new byte[0]));
        Assert.Equal("B X L 0A (4)", MPosByteArrayHelper.hexaString(new byte[] { 0x42, 0x58, 0x4C, 0x0A }));
    }
}
