// A stand-in for the mPOS hub device: answers the plug-in's network discovery on UDP.
// Ethernet: "FIND" on port 48781 -> "IMIN" + MAC, IP, subnet, gateway, port (BE), baud, firmware, DHCP, active time, HTTP.
// Wi-Fi: "__[I_F]__[PRT_REG]" on port 3337 -> "__[I_F]__[REG_RSP]" + the same fields + mask (+ 64-byte system name).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace MPosHub;

class Discovery
{
    public static readonly byte[] EthernetMac = { 0x02, 0x4D, 0x50, 0x4F, 0x53, 0x01 };
    public static readonly byte[] WifiMac = { 0x02, 0x4D, 0x50, 0x4F, 0x53, 0x02 };
    static readonly byte[] Ip = { 127, 0, 0, 1 }, Subnet = { 255, 0, 0, 0 }, Gateway = { 127, 0, 0, 1 };

    readonly Hub _hub;

    // Wi-Fi system name (sent with mask bit 0x80); null or empty: the short reply without a name.
    public string? SystemName { get; set; } = "mPOS Hub stand-in";

    public Discovery(Hub hub) => _hub = hub;

    public void Start()
    {
        Listen(48781, "FIND", "Ethernet", EthernetReply);
        Listen(3337, "__[I_F]__[PRT_REG]", "Wi-Fi", WifiReply);
    }

    void Listen(int port, string request, string kind, Func<byte[]> reply)
    {
        UdpClient udp;
        try
        {
            udp = new UdpClient(new IPEndPoint(IPAddress.Any, port)) { EnableBroadcast = true };
        }
        catch (SocketException e)
        {
            Log.Line($"{kind} discovery: UDP port {port} not available ({e.Message}); going on without it");
            return;
        }
        Log.Line($"{kind} discovery: listening on UDP 0.0.0.0:{port} for \"{request}\"");
        new Thread(() =>
        {
            while (true)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] data = udp.Receive(ref from);
                    Log.Line($"[udp {port}] from {from}: {Log.Bytes(data)}");
                    if (!Encoding.ASCII.GetString(data).StartsWith(request)) continue;
                    byte[] answer = reply();
                    udp.Send(answer, answer.Length, from);
                    Log.Line($"[udp {port}] {kind} discovery reply to {from}, {answer.Length} bytes: {Log.Bytes(answer)}");
                }
                catch (SocketException e)
                {
                    Log.Line($"[udp {port}] {e.Message}");
                }
            }
        }) { IsBackground = true }.Start();
    }

    // IP, subnet, gateway, port BE, baud, firmware (2), DHCP, active time (2), HTTP
    byte[] Fields() =>
        Ip.Concat(Subnet).Concat(Gateway)
          .Concat(new byte[] { (byte)(_hub.Port >> 8), (byte)_hub.Port, 0x03, 0x01, 0x07, 0x00, 0x00, 0x00, 0x01 })
          .ToArray();

    byte[] EthernetReply() => Encoding.ASCII.GetBytes("IMIN").Concat(EthernetMac).Concat(Fields()).ToArray();   // 31 bytes

    byte[] WifiReply()
    {
        bool named = !string.IsNullOrEmpty(SystemName);
        var reply = Encoding.ASCII.GetBytes("__[I_F]__[REG_RSP]").Concat(WifiMac).Concat(Fields())
                            .Concat(new byte[] { (byte)(named ? 0x80 : 0x00), 0x00 });   // 47 bytes
        if (named)
        {
            var name = new byte[64];
            Encoding.ASCII.GetBytes(SystemName!, 0, Math.Min(63, SystemName!.Length), name, 0);
            reply = reply.Concat(name);   // 111 bytes
        }
        return reply.ToArray();
    }
}
