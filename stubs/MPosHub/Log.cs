// A stand-in for the mPOS hub device: console log helpers (time-stamped lines, bytes as text plus hex).
using System.Text;

namespace MPosHub;

static class Log
{
    const int MaxShown = 256;
    static readonly object Lock = new();

    public static void Line(string text)
    {
        lock (Lock) Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {text}");
    }

    // "printable text" | hex, both cut after MaxShown bytes.
    public static string Bytes(byte[] data)
    {
        int n = Math.Min(data.Length, MaxShown);
        var text = new StringBuilder();
        for (int i = 0; i < n; i++)
            text.Append(data[i] >= 0x20 && data[i] < 0x7F ? (char)data[i] : '.');
        string more = data.Length > n ? $" ... (+{data.Length - n} bytes)" : "";
        return $"\"{text}\"{more} | {Hex(data, n)}{more}";
    }

    public static string Hex(byte[] data, int count = -1)
    {
        if (count < 0) count = data.Length;
        return string.Join(" ", data.Take(count).Select(b => b.ToString("X2")));
    }
}
