using System.Net;
using System.Net.Sockets;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.BravoRia.Tests;

/// <summary>
/// A loopback listener that plays the hub for the tests: it records what the plug-in writes
/// (B-gate frames per device id, and every raw byte), pushes the device list when plug-and-play
/// is enabled, sends frames from a device, and answers requests with the replies a test registers.
/// </summary>
public sealed class LoopbackHub : IDisposable
{
    /// <summary>
    /// Port 0 lets the system pick a free port, and Port reads it back after Start.
    /// </summary>
    private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
    private readonly object _lock = new object();
    private readonly List<byte> _raw = new List<byte>();
    private readonly Dictionary<int, List<byte>> _frames = new Dictionary<int, List<byte>>();
    private readonly List<(int Device, byte[] Request, byte[] Reply)> _replies = new List<(int, byte[], byte[])>();
    private readonly CancellationTokenSource _cts = new CancellationTokenSource();
    private NetworkStream _stream;
    private int _parsed;

    /// <summary>Device ids pushed on device FF when the plug-in enables plug-and-play.</summary>
    public byte[] DeviceIds { get; set; } = { 1, 10, 20, 30, 40, 60, 70, 80, 110, 120, 130 };

    /// <summary>False: direct mode, nothing is framed (replies and pushes go out raw).</summary>
    public bool Bgate { get; set; } = true;

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public string Address => "127.0.0.1:" + Port;

    // The plug-in waits on short timeouts (1 s for the device list) while its read loop and the
    // tests block pool threads; a cold pool on a loaded 2-core machine would starve the reads.
    static LoopbackHub() => ThreadPool.SetMinThreads(16, 16);

    public LoopbackHub()
    {
        _listener.Start();
        _ = AcceptLoop();
    }

    /// <summary>Payload bytes of every B-gate frame received for the device (0 = hub command channel).</summary>
    public byte[] Received(int deviceId)
    {
        lock (_lock) return _frames.TryGetValue(deviceId, out var l) ? l.ToArray() : Array.Empty<byte>();
    }

    /// <summary>Every byte received, as written.</summary>
    public byte[] Raw
    {
        get { lock (_lock) return _raw.ToArray(); }
    }

    /// <summary>When a frame for deviceId (B-gate) or the raw bytes (deviceId -1) contain request, send reply from deviceId.</summary>
    public void Reply(int deviceId, byte[] request, byte[] reply)
    {
        lock (_lock) _replies.Add((deviceId, request, reply));
    }

    /// <summary>Sends payload as data from the device: a B-gate frame, or raw in direct mode.</summary>
    public void Send(int deviceId, byte[] payload)
    {
        SendRaw(Bgate ? Frame(deviceId, payload) : payload);
    }

    public void SendRaw(byte[] bytes)
    {
        // Waits up to 100 × 20 ms = 2 s for the plug-in to connect.
        for (int i = 0; i < 100 && _stream == null; i++) Thread.Sleep(20);
        // Writing under the lock keeps a test's frame and a read-loop reply from interleaving.
        lock (_lock) _stream.Write(bytes, 0, bytes.Length);
    }

    public static byte[] Frame(int deviceId, byte[] payload)
    {
        // The header is the magic, the device id, then a big-endian 16-bit length. Device 10 with
        // a 3-byte payload gives 42 58 4C 0A 00 03.
        return new byte[] { 0x42, 0x58, 0x4C, (byte)deviceId, (byte)(payload.Length >> 8), (byte)payload.Length }.Concat(payload).ToArray();
    }

    public static int IndexOf(byte[] data, byte[] pattern)
    {
        for (int i = 0; i + pattern.Length <= data.Length; i++)
            if (data.AsSpan(i, pattern.Length).SequenceEqual(pattern)) return i;
        return -1;
    }

    /// <summary>Waits until the payloads for deviceId (or the raw bytes, deviceId -1) contain pattern.</summary>
    public async Task<bool> WaitFor(int deviceId, byte[] pattern, int timeoutMs = 3000)
    {
        for (int waited = 0; waited < timeoutMs; waited += 20)
        {
            if (IndexOf(deviceId < 0 ? Raw : Received(deviceId), pattern) >= 0) return true;
            await Task.Delay(20);
        }
        return false;
    }

    private async Task AcceptLoop()
    {
        while (!_cts.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_cts.Token); }
            catch { return; }
            // Only the raw bytes and the parse offset restart with each connection. Per-device
            // payloads keep adding up across connections.
            _stream = client.GetStream();
            _parsed = 0;
            lock (_lock) _raw.Clear();
            var buffer = new byte[4096];
            try
            {
                int n;
                while ((n = await _stream.ReadAsync(buffer, _cts.Token)) > 0) OnBytes(buffer.AsSpan(0, n).ToArray());
            }
            catch { }
            client.Dispose();
        }
    }

    private void OnBytes(byte[] bytes)
    {
        var answers = new List<byte[]>();
        lock (_lock)
        {
            _raw.AddRange(bytes);
            if (!Bgate)
            {
                // Direct mode matches a request only within this one read, and the reply goes out
                // unframed.
                foreach (var r in _replies.Where(r => r.Device < 0 && IndexOf(bytes, r.Request) >= 0)) answers.Add(r.Reply);
            }
            while (Bgate && _raw.Count - _parsed >= 6)
            {
                // Without the 42 58 4C magic at the offset, the parser skips one byte at a time,
                // so stray bytes before a header are stepped over.
                if (_raw[_parsed] != 0x42 || _raw[_parsed + 1] != 0x58 || _raw[_parsed + 2] != 0x4C)
                {
                    _parsed++;
                    continue;
                }
                int length = _raw[_parsed + 4] * 256 + _raw[_parsed + 5];
                // A frame whose payload has not fully arrived stays unparsed from its header. The
                // next read appends more bytes and the loop retries from the same offset.
                if (_raw.Count - _parsed < 6 + length) break;
                int device = _raw[_parsed + 3];
                byte[] payload = _raw.GetRange(_parsed + 6, length).ToArray();
                _parsed += 6 + length;
                if (!_frames.ContainsKey(device)) _frames[device] = new List<byte>();
                _frames[device].AddRange(payload);
                // Payload 01 on device FF enables plug-and-play, and the hub answers with
                // DeviceIds framed on FF.
                if (device == 0xFF && payload.SequenceEqual(new byte[] { 0x01 })) answers.Add(Frame(0xFF, DeviceIds));
                foreach (var r in _replies.Where(r => r.Device == device && IndexOf(payload, r.Request) >= 0)) answers.Add(Frame(device, r.Reply));
            }
        }
        // Replies are written after the lock is released, in this order: the device list first,
        // then the registered replies.
        foreach (var a in answers) SendRaw(a);
    }

    public void Dispose()
    {
        // Cancelling ends a pending accept or read, and Stop frees the port.
        _cts.Cancel();
        _listener.Stop();
    }
}
