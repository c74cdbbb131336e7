// A stand-in for the mPOS hub device: its own state (devices, USB ids, serial settings, custom devices,
// device status) and the answers to the queries the plug-in waits for.
using System.Text;

namespace MPosHub;

class Hub
{
    public const string PrinterModel = "SRP-350plusIII";   // GS I C
    public const string PrinterFirmware = "V01.07";       // GS I A
    public const string PrinterMaker = "BIXOLON";          // GS I B
    public const string PrinterCodePage = "PC437";         // GS I E
    public const string LabelModel = "SPP-L410";           // ^PI0 (SPP: getPrinterInformation answers only for SPP/XM7 models)
    public const string LabelFirmware = "V01.02";          // ^PI2
    public const string SerialNumber = "HUB0123456789";    // hub command 18

    public List<int> DeviceIds { get; }
    public int Port { get; }

    // hub command 0C/0D: baud, data, stop, parity, flow per device id
    readonly Dictionary<int, byte[]> _serialConfig = new();
    // hub commands @/A/B/C: custom devices (vid hi, vid lo, pid hi, pid lo) per device type (0 printer .. 9 scale)
    readonly Dictionary<int, List<byte[]>> _customDevices = new();
    // last status set per device (printer: 4-byte ASB; label printer: 2 bytes for ^cp)
    readonly Dictionary<int, byte[]> _status = new();
    readonly object _lock = new();

    public Hub(int port, List<int> deviceIds)
    {
        Port = port;
        DeviceIds = deviceIds;
    }

    public static string DeviceName(int id) => id switch
    {
        0 => "hub command",
        255 => "plug-and-play",
        >= 1 and <= 9 => "label printer",
        >= 10 and <= 19 => "printer",
        >= 20 and <= 29 => "HID",
        >= 30 and <= 39 => "MSR",
        >= 40 and <= 49 => "scanner",
        >= 60 and <= 69 => "RFID",
        >= 70 and <= 79 => "Dallas key",
        >= 80 and <= 89 => "NFC",
        >= 110 and <= 119 => "display",
        >= 120 and <= 129 => "USB-serial",
        >= 130 and <= 139 => "scale",
        _ => "device",
    };

    // A fixed VID/PID per kind of device.
    static (int vid, int pid) UsbId(int id) => id switch
    {
        >= 1 and <= 9 => (0x1504, 0x0028),
        >= 10 and <= 19 => (0x1504, 0x0006),
        >= 20 and <= 29 => (0x04D9, 0x1503),
        >= 30 and <= 39 => (0x0801, 0x0002),
        >= 40 and <= 49 => (0x05E0, 0x1200),
        >= 60 and <= 69 => (0x0C27, 0x3BFA),
        >= 70 and <= 79 => (0x04FA, 0x2490),
        >= 80 and <= 89 => (0x072F, 0x2200),
        >= 110 and <= 119 => (0x1504, 0x0011),
        >= 120 and <= 129 => (0x0403, 0x6001),
        >= 130 and <= 139 => (0x0EB8, 0xF000),
        _ => (0x1504, 0x00FF),
    };

    static byte[] UsbBytes(int id)
    {
        var (vid, pid) = UsbId(id);
        return new[] { (byte)(vid >> 8), (byte)vid, (byte)(pid >> 8), (byte)pid };
    }

    public void SetStatus(int id, byte[] status)
    {
        lock (_lock) _status[id] = status;
    }

    byte[] GetStatus(int id, byte[] initial)
    {
        lock (_lock) return _status.TryGetValue(id, out var s) ? s : initial;
    }

    // Hub command channel (device 00). Returns the reply payload (sent on device 00) or null; name is for the log.
    public byte[]? Command(byte[] p, out string name)
    {
        name = "empty";
        if (p.Length == 0) return null;
        int Arg(int i) => i < p.Length ? p[i] : 0;
        lock (_lock)
        {
            switch (p[0])
            {
                case (byte)'p':
                    name = $"'p' page start, device {Arg(1)}";
                    return null;
                case (byte)'q':
                    name = $"'q' page end, device {Arg(1)}";
                    return null;
                case (byte)'r':
                    string mode = Arg(2) switch { 0 => "ONETIME", 1 => "AUTO_ENABLE", 2 => "AUTO_DISABLE", _ => "?" };
                    name = $"'r' read mode, device {Arg(1)}, mode {Arg(2):X2} ({mode})";
                    return null;
                case 0x18:
                    name = "18 serial number read";
                    return Concat(new byte[] { 0x18 }, Encoding.ASCII.GetBytes(SerialNumber));
                case 0x0C:
                    _serialConfig[Arg(1)] = new[] { (byte)Arg(2), (byte)Arg(3), (byte)Arg(4), (byte)Arg(5), (byte)Arg(6) };
                    name = $"0C serial configuration write, device {Arg(1)}: baud {Arg(2)}, data {Arg(3)}, stop {Arg(4)}, parity {Arg(5)}, flow {Arg(6)}";
                    return null;
                case 0x0D:
                    // default: baud index 3, 8 data bits (1), 1 stop bit (0), no parity, no flow control
                    var cfg = _serialConfig.TryGetValue(Arg(1), out var c) ? c : new byte[] { 3, 1, 0, 0, 0 };
                    name = $"0D serial configuration read, device {Arg(1)}";
                    return Concat(new byte[] { 0x0D, (byte)Arg(1) }, cfg);
                case (byte)'D':
                    name = "'D' USB id list";
                    var list = new List<byte> { (byte)'D' };
                    foreach (int id in DeviceIds) { list.Add((byte)id); list.AddRange(UsbBytes(id)); }
                    return list.ToArray();
                case (byte)'E':
                    name = $"'E' USB id, device {Arg(1)}";
                    var usb = DeviceIds.Contains(Arg(1)) ? UsbBytes(Arg(1)) : new byte[4];
                    return Concat(new byte[] { (byte)'E', (byte)Arg(1) }, usb);
                case (byte)'@':
                    name = $"'@' custom devices, type {Arg(1)}";
                    var reply = new List<byte> { (byte)'@', (byte)Arg(1) };
                    if (_customDevices.TryGetValue(Arg(1), out var devs)) foreach (var d in devs) reply.AddRange(d);
                    return reply.ToArray();
                case (byte)'A':
                case (byte)'B':
                    var entry = new[] { (byte)Arg(2), (byte)Arg(3), (byte)Arg(4), (byte)Arg(5) };
                    if (!_customDevices.TryGetValue(Arg(1), out var l)) _customDevices[Arg(1)] = l = new List<byte[]>();
                    l.RemoveAll(x => x.SequenceEqual(entry));
                    if (p[0] == 'A') l.Add(entry);
                    name = $"'{(char)p[0]}' {(p[0] == 'A' ? "add" : "delete")} custom device, type {Arg(1)}, VID {Arg(2):X2}{Arg(3):X2} PID {Arg(4):X2}{Arg(5):X2}";
                    return null;
                case (byte)'C':
                    _customDevices.Remove(Arg(1));
                    name = $"'C' re-init custom devices, type {Arg(1)}";
                    return null;
                default:
                    name = $"unknown command {p[0]:X2}";
                    return null;
            }
        }
    }

    // Queries inside data sent to a device (dev -1: direct mode without a device id). Replies in the order asked.
    // Only short payloads are searched, so image data is never taken for a query.
    public byte[]? DeviceQuery(int dev, byte[] data, bool bgate)
    {
        if (data.Length > 256) return null;
        var reply = new List<byte>();
        bool printer = dev == -1 || (dev >= 10 && dev <= 19);
        bool label = dev == -1 || (dev >= 1 && dev <= 9);

        for (int i = 0; i < data.Length; i++)
        {
            if (printer && i + 2 < data.Length && data[i] == 0x1D && data[i + 1] == 0x49)   // GS I n
            {
                string? answer = data[i + 2] switch
                {
                    0x43 => PrinterModel, 0x41 => PrinterFirmware, 0x42 => PrinterMaker, 0x45 => PrinterCodePage,
                    0x62 => "7E0",   // battery: 37 45 <level '0'..'3'> 00
                    _ => null,
                };
                if (answer != null) { reply.AddRange(Encoding.ASCII.GetBytes(answer)); reply.Add(0x00); }
            }
            else if (printer && i + 2 < data.Length && data[i] == 0x10 && data[i + 1] == 0x04)   // DLE EOT n
            {
                reply.Add(RealTimeStatus(GetStatus(dev, DefaultAsb), data[i + 2]));
            }
            else if (printer && bgate && i + 2 < data.Length && data[i] == 0x1D && data[i + 1] == 0x61 && data[i + 2] != 0)
            {
                // GS a n: automatic status back, sent at once (B-gate only: in direct mode the plug-in reads a
                // printer's bytes as data, so an ASB there would land in the model-name reply)
                reply.AddRange(GetStatus(dev, DefaultAsb));
            }
            else if (label && Match(data, i, "^PI"))
            {
                int end = i + 3;
                while (end < data.Length && data[end] != '\r' && data[end] != '\n' && data[end] != '^') end++;
                string arg = Encoding.ASCII.GetString(data, i + 3, end - i - 3);
                string? answer = arg switch
                {
                    "0" => LabelModel,
                    "2" => LabelFirmware,
                    "4,0" => "AC",          // power
                    "4,1" => "127.0.0.1",   // IP address
                    "4,2" => "100",         // battery
                    "4,3" => "25",          // thermistor
                    "4,4" => "0",           // RFID
                    "4,5" => "1",           // cutter
                    _ => null,
                };
                if (answer != null) reply.AddRange(Encoding.ASCII.GetBytes(answer + "\r\n"));
            }
            else if (label && Match(data, i, "^cp"))
            {
                reply.AddRange(GetStatus(dev, new byte[] { 0x00, 0x00 }));
            }
        }
        return reply.Count > 0 ? reply.ToArray() : null;
    }

    static readonly byte[] DefaultAsb = { 0x14, 0x00, 0x00, 0x0F };   // printer online, no error

    // DLE EOT n from the 4-byte ASB: 0x12 = fixed bits, nothing set.
    static byte RealTimeStatus(byte[] asb, byte n)
    {
        if (asb.Length < 4) return 0x12;
        bool coverOpen = (asb[1] & 0x20) != 0, cutterError = (asb[1] & 0x01) != 0;
        bool paperEnd = (asb[2] & 0x0C) != 0, nearEnd = (asb[2] & 0x03) != 0;
        return n switch
        {
            1 => (byte)(0x12 | (coverOpen || cutterError || paperEnd ? 0x08 : 0)),
            2 => (byte)(0x12 | (coverOpen ? 0x04 : 0) | (paperEnd ? 0x20 : 0) | (cutterError ? 0x40 : 0)),
            3 => (byte)(0x12 | (cutterError ? 0x08 : 0)),
            4 => (byte)(0x12 | (nearEnd ? 0x0C : 0) | (paperEnd ? 0x60 : 0)),
            _ => 0x12,
        };
    }

    static bool Match(byte[] data, int at, string s) =>
        at + s.Length <= data.Length && Encoding.ASCII.GetString(data, at, s.Length) == s;

    public static byte[] Concat(byte[] a, byte[] b) => a.Concat(b).ToArray();
}
