// A stand-in for the mPOS hub device: the TCP side. One client at a time; reads B-gate frames
// ("BXL" + device id + 2-byte BE length + payload), direct-mode headers (08 7E 52/64/50) and raw bytes,
// logs them, answers the queries, and sends device data typed on standard input.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MPosHub;

class TcpHub
{
    readonly Hub _hub;
    readonly object _sendLock = new();
    NetworkStream? _stream;
    bool _bgate;       // a B-gate frame was seen on this connection (else: direct mode)
    bool _pnp;         // plug-and-play enabled (BXL FF 00 01 01)

    public TcpHub(Hub hub) => _hub = hub;

    public void Run()
    {
        // This binds to the loopback address only, so only a client on this same machine can
        // connect, unlike a hub device reached over the network.
        var listener = new TcpListener(IPAddress.Loopback, _hub.Port);
        try { listener.Start(); }
        catch (SocketException e)
        {
            Log.Line($"cannot listen on 127.0.0.1:{_hub.Port} ({e.Message})");
            Environment.Exit(1);
        }
        Log.Line($"TCP listening on 127.0.0.1:{_hub.Port}");
        while (true)
        {
            using var client = listener.AcceptTcpClient();
            client.NoDelay = true;
            Log.Line($"client connected from {client.Client.RemoteEndPoint}");
            _bgate = false;
            _pnp = false;
            lock (_sendLock) _stream = client.GetStream();
            try { Serve(client.GetStream()); }
            catch (Exception e) when (e is IOException or SocketException) { Log.Line($"connection error: {e.Message}"); }
            lock (_sendLock) _stream = null;
            Log.Line("client disconnected; waiting for the next one");
        }
    }

    void Serve(NetworkStream stream)
    {
        var buf = new List<byte>();
        var chunk = new byte[4096];
        int n;
        while ((n = stream.Read(chunk, 0, chunk.Length)) > 0)
        {
            buf.AddRange(chunk.Take(n));
            Parse(buf);
        }
    }

    // Takes every complete unit off the front of buf; leaves an incomplete one for the next read.
    void Parse(List<byte> buf)
    {
        while (buf.Count > 0)
        {
            if (buf[0] == 'B' && (buf.Count < 2 || buf[1] == 'X') && (buf.Count < 3 || buf[2] == 'L'))
            {
                if (buf.Count < 6) return;
                int len = buf[4] * 256 + buf[5];
                if (buf.Count < 6 + len) return;
                int dev = buf[3];
                byte[] payload = buf.GetRange(6, len).ToArray();
                buf.RemoveRange(0, 6 + len);
                _bgate = true;
                OnFrame(dev, payload);
            }
            else if (buf[0] == 0x08 && (buf.Count < 2 || buf[1] == 0x7E))
            {
                if (buf.Count < 3) return;
                int need = buf[2] switch { 0x64 => 8, 0x52 => 5, 0x50 => 4, _ => 2 };
                if (buf.Count < need) return;
                if (buf[2] == 0x64)
                {
                    int len = buf[4] | buf[5] << 8 | buf[6] << 16 | buf[7] << 24;
                    if (buf.Count < 8 + len) return;
                    int dev = buf[3];
                    byte[] data = buf.GetRange(8, len).ToArray();
                    buf.RemoveRange(0, 8 + len);
                    Log.Line($"[rx direct] device {dev} ({Hub.DeviceName(dev)}) data, {len} bytes: {Log.Bytes(data)}");
                    Reply(dev, _hub.DeviceQuery(dev, data, _bgate));
                }
                else if (buf[2] == 0x52)
                {
                    Log.Line($"[rx direct] read mode: device {buf[3]} ({Hub.DeviceName(buf[3])}), mode {buf[4]:X2} | {Log.Hex(buf.GetRange(0, 5).ToArray())}");
                    buf.RemoveRange(0, 5);
                }
                else if (buf[2] == 0x50)
                {
                    Log.Line($"[rx direct] device list request | {Log.Hex(buf.GetRange(0, 4).ToArray())}");
                    buf.RemoveRange(0, 4);
                    if (_bgate)
                    {
                        if (_pnp) SendDeviceList();
                    }
                    else
                    {
                        var list = new List<byte> { 0x08, 0x7E, 0x50, 0x01, (byte)_hub.DeviceIds.Count };
                        list.AddRange(_hub.DeviceIds.Select(x => (byte)x));
                        Send(list.ToArray(), "[tx direct] device list");
                    }
                }
                else
                {
                    TakeRaw(buf, 2);
                }
            }
            else
            {
                TakeRaw(buf, 1);
            }
        }
    }

    // Raw bytes up to the next "BXL" or 08 7E (at least min bytes).
    void TakeRaw(List<byte> buf, int min)
    {
        int end = min;
        while (end < buf.Count && !(end + 1 < buf.Count && ((buf[end] == 'B' && buf[end + 1] == 'X') || (buf[end] == 0x08 && buf[end + 1] == 0x7E))))
            end++;
        byte[] raw = buf.GetRange(0, end).ToArray();
        buf.RemoveRange(0, end);
        if (_bgate)
        {
            Log.Line($"[rx raw] {raw.Length} bytes, not a B-gate frame (no device id, not answered): {Log.Bytes(raw)}");
            return;
        }
        Log.Line($"[rx raw] {raw.Length} bytes (direct mode, no header): {Log.Bytes(raw)}");
        Reply(-1, _hub.DeviceQuery(-1, raw, false));
    }

    void OnFrame(int dev, byte[] payload)
    {
        if (dev == 0x00)
        {
            byte[]? reply = _hub.Command(payload, out string name);
            Log.Line($"[rx] device 00 (hub command) {name} | {Log.Hex(payload)}");
            if (reply != null) Send(Frame(0x00, reply), $"[tx] device 00 (hub command) reply: {Log.Bytes(reply)}");
        }
        else if (dev == 0xFF)
        {
            _pnp = payload.Length > 0 && payload[0] == 0x01;
            Log.Line($"[rx] device FF plug-and-play {(_pnp ? "enable" : "disable")} | {Log.Hex(payload)}");
            if (_pnp) SendDeviceList();
        }
        else
        {
            Log.Line($"[rx] device {dev} ({Hub.DeviceName(dev)}) data, {payload.Length} bytes: {Log.Bytes(payload)}");
            if (Encoding.ASCII.GetString(payload).Contains("BXL"))
            {
                // a B-gate frame inside the data (a header added by the caller and again by the connection):
                // a hub hands a frame's payload to its device as it is, so this is data, not a query
                Log.Line("    (holds a nested B-gate frame: passed to the device as data, not answered)");
                return;
            }
            Reply(dev, _hub.DeviceQuery(dev, payload, true));
        }
    }

    void SendDeviceList()
    {
        byte[] ids = _hub.DeviceIds.Select(x => (byte)x).ToArray();
        Send(Frame(0xFF, ids), $"[tx] device FF device list: {string.Join(",", _hub.DeviceIds)}");
    }

    // A reply to a device's query, in the connection's form.
    void Reply(int dev, byte[]? reply)
    {
        if (reply == null) return;
        SendDeviceData(dev, reply, "reply");
    }

    // Data from a device: B-gate frame; direct mode: 08 7E 44 dev len32-LE data (raw when dev is -1).
    public void SendDeviceData(int dev, byte[] data, string what)
    {
        string name = dev < 0 ? "" : $"device {dev} ({Hub.DeviceName(dev)}) ";
        if (_bgate)
        {
            if (Encoding.ASCII.GetString(data).Contains("BXL"))
                Log.Line("warning: the data holds \"BXL\"; the plug-in's parser splits frames there");
            Send(Frame(dev, data), $"[tx] {name}{what}: {Log.Bytes(data)}");
        }
        else if (dev < 0)
        {
            Send(data, $"[tx raw] {what}: {Log.Bytes(data)}");
        }
        else
        {
            int n = data.Length;
            var header = new byte[] { 0x08, 0x7E, 0x44, (byte)dev, (byte)n, (byte)(n >> 8), (byte)(n >> 16), (byte)(n >> 24) };
            Send(Hub.Concat(header, data), $"[tx direct] {name}{what}: {Log.Bytes(data)}");
        }
    }

    // Bytes as they are, in any mode.
    public void SendRaw(byte[] data) => Send(data, $"[tx raw] {Log.Bytes(data)}");

    public void PushDeviceList()
    {
        if (_bgate) SendDeviceList();
        else Log.Line("no B-gate client: device list not sent");
    }

    static byte[] Frame(int dev, byte[] payload) =>
        Hub.Concat(new byte[] { (byte)'B', (byte)'X', (byte)'L', (byte)dev, (byte)(payload.Length >> 8), (byte)payload.Length }, payload);

    void Send(byte[] bytes, string logText)
    {
        lock (_sendLock)
        {
            if (_stream == null) { Log.Line("no client connected: not sent"); return; }
            try
            {
                _stream.Write(bytes);
                Log.Line(logText);
            }
            catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException)
            {
                Log.Line($"send failed: {e.Message}");
            }
        }
    }
}
