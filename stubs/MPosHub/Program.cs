// A stand-in for the mPOS hub device (B-gate hub), for running the plug-in and its example by hand.
// Usage: dotnet run -- [port (9100)] [device ids, comma list (1,10,20,30,40,60,70,80,110,120,130)]
// Each line typed on standard input is sent as data from a device (see Help below).
using System.Globalization;
using System.Text;

namespace MPosHub;

static class Program
{
    const string Help = """
        standard input, one line each:
          <deviceId> <text>              data from a device, e.g. "30 %B4111111111111111^DOE/JOHN^2512?" or "40 0123456789012"
                                         (text escapes: \r \n \t \\ \xHH)
          hex <deviceId> <hex bytes>     binary data from a device, e.g. "hex 120 01 02 0D"
          status <deviceId> <hex bytes>  status from a device, kept as its status, e.g. "status 10 14 20 00 0F" (printer ASB, cover open)
                                         or "status 1 40 00" (label printer, 2 bytes for ^cp)
          raw <hex bytes>                bytes as they are, with no header
          list                           push the device list again (device FF)
          name <text> | name -           Wi-Fi discovery system name (- : the short reply, without a name)
          help
        B-gate clients get data in a B-gate frame; direct-mode clients get 08 7E 44 <dev> <len32-LE> <data>.
        """;

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 9100;
        var ids = args.Length > 1
            ? args[1].Split(',', StringSplitOptions.RemoveEmptyEntries).Select(s => int.Parse(s.Trim())).ToList()
            : new List<int> { 1, 10, 20, 30, 40, 60, 70, 80, 110, 120, 130 };

        var hub = new Hub(port, ids);
        var tcp = new TcpHub(hub);
        var discovery = new Discovery(hub);

        Log.Line("mPOS hub stand-in");
        Log.Line("devices: " + string.Join(", ", ids.Select(i => $"{i} {Hub.DeviceName(i)}")));
        discovery.Start();
        new Thread(tcp.Run) { IsBackground = true }.Start();
        Console.WriteLine(Help);

        string? line;
        while ((line = Console.ReadLine()) != null)
        {
            try { Input(line.Trim(), hub, tcp, discovery); }
            catch (Exception e) when (e is FormatException or OverflowException or ArgumentException)
            {
                Log.Line($"bad line ({e.Message}); type help");
            }
        }
        Thread.Sleep(Timeout.Infinite);   // standard input closed: go on serving
    }

    static void Input(string line, Hub hub, TcpHub tcp, Discovery discovery)
    {
        if (line.Length == 0) return;
        string[] parts = line.Split(' ', 2);
        string rest = parts.Length > 1 ? parts[1] : "";
        switch (parts[0])
        {
            case "help":
                Console.WriteLine(Help);
                return;
            case "list":
                tcp.PushDeviceList();
                return;
            case "name":
                discovery.SystemName = rest == "-" ? null : rest;
                Log.Line(discovery.SystemName == null ? "Wi-Fi discovery: no system name" : $"Wi-Fi discovery system name: {rest}");
                return;
            case "raw":
                tcp.SendRaw(ParseHex(rest));
                return;
            case "hex":
            case "status":
                string[] p = rest.Split(' ', 2);
                int dev = ParseId(p[0]);
                byte[] data = ParseHex(p.Length > 1 ? p[1] : "");
                if (parts[0] == "status") hub.SetStatus(dev, data);
                tcp.SendDeviceData(dev, data, parts[0] == "status" ? "status" : "data");
                return;
            default:
                int id = ParseId(parts[0]);
                // A typed line stands in for what an attached device would send through a real
                // hub: the text after the id, with its escapes undone, goes out as that device's
                // data.
                tcp.SendDeviceData(id, Unescape(rest), "data");
                return;
        }
    }

    static int ParseId(string s)
    {
        int id = s.StartsWith("0x") ? int.Parse(s[2..], NumberStyles.HexNumber) : int.Parse(s);
        if (id < 1 || id > 254) throw new ArgumentException($"device id {id} is not 1..254");
        return id;
    }

    static byte[] ParseHex(string s)
    {
        string hex = s.Replace(" ", "").Replace(",", "");
        if (hex.Length == 0 || hex.Length % 2 != 0) throw new FormatException("hex bytes expected, e.g. 14 00 00 0F");
        return Convert.FromHexString(hex);
    }

    static byte[] Unescape(string s)
    {
        var bytes = new List<byte>();
        for (int i = 0; i < s.Length; i++)
        {
            if (s[i] == '\\' && i + 1 < s.Length)
            {
                char c = s[++i];
                if (c == 'x' && i + 2 < s.Length)
                {
                    bytes.Add(Convert.FromHexString(s.Substring(i + 1, 2))[0]);
                    i += 2;
                    continue;
                }
                bytes.Add(c switch { 'r' => (byte)'\r', 'n' => (byte)'\n', 't' => (byte)'\t', _ => (byte)c });
                continue;
            }
            bytes.AddRange(Encoding.UTF8.GetBytes(s[i].ToString()));
        }
        return bytes.ToArray();
    }
}
