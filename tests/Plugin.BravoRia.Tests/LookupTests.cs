/*
 * Runs the shared lookup instance through Ethernet, Wi-Fi and Bluetooth refreshes and reads the
 * list it keeps for each interface. A UdpResponder on loopback answers the discovery request with
 * one fixed hub record. Each test sets the MPOS_HOST_NAMES and MPOS_BT_DEVICES environment
 * variables it needs. One test opens a receipt printer by its Bluetooth MAC on a loopback hub.
 * Lookup is a single static instance, so a later test can read lists stored by an earlier refresh.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests;

/// <summary>Issue 7: lookup over Ethernet, Wi-Fi and Bluetooth, and a printer opened over Bluetooth.</summary>
public class LookupTests
{
    private const string Mac = "00:11:22:33:44:55";
    private static readonly MposLookupImplementation Lookup = MposLookupImplementation.Instance;

    /// <summary>Answers the discovery request on its UDP port as the hub does, with 127.0.0.1:9100 and MAC 00:11:22:33:44:55.</summary>
    private sealed class UdpResponder : IDisposable
    {
        private readonly UdpClient _udp;

        public UdpResponder(bool wifi, string systemName = null)
        {
            // Points the lookup's host list at loopback, where this responder listens.
            Environment.SetEnvironmentVariable("MPOS_HOST_NAMES", "127.0.0.1");
            // Wi-Fi and Ethernet requests are answered on separate fixed ports, so each responder
            // serves only the kind it was built for.
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, wifi ? 3337 : 48781));
            byte[] info = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55, 127, 0, 0, 1, 255, 0, 0, 0, 127, 0, 0, 1, 0x23, 0x8C, 0, 1, 0, 1, 0, 0 };
            // The Wi-Fi reply is the text prefix, the record, and three bytes whose middle one is
            // 0x80 when a system name follows. The Ethernet reply is IMIN followed by the record.
            byte[] reply = wifi
                ? Encoding.ASCII.GetBytes("__[I_F]__[REG_RSP]").Concat(info).Concat(new byte[] { 0, (byte)(systemName == null ? 0 : 0x80), 0 }).ToArray()
                : Encoding.ASCII.GetBytes("IMIN").Concat(info).ToArray();
            // The name is padded with NUL to 64 bytes. A name with a trailing space, such as
            // "mPOS-Hub ", is listed as mPOS-Hub(MAC); with no name the entry is listed as WiFi
            // (MAC).
            if (systemName != null) reply = reply.Concat(Encoding.ASCII.GetBytes(systemName.PadRight(64, '\0'))).ToArray();
            // The loop runs until Dispose closes the socket and the pending ReceiveAsync fails,
            // which ends the discarded task.
            _ = Task.Run(async () =>
            {
                while (true)
                {
                    var request = await _udp.ReceiveAsync();
                    string text = Encoding.ASCII.GetString(request.Buffer);
                    // Only the exact request text gets the reply; any other packet is read and
                    // ignored.
                    if (text == (wifi ? "__[I_F]__[PRT_REG]" : "FIND")) await _udp.SendAsync(reply, reply.Length, request.RemoteEndPoint);
                }
            });
        }

        public void Dispose() => _udp.Dispose();
    }

    [Fact]
    public async Task Ethernet_LookupListsTheHub()
    {
        // The responder is disposed as soon as refresh returns, so the list read next is the one
        // the refresh stored.
        using (new UdpResponder(wifi: false))
            Assert.Equal(0, await Lookup.refreshDevicesList((int)MPosInterfaceType.MPOS_INTERFACE_ETHERNET, 2));
        var info = Assert.Single(Lookup.getDeviceList((int)MPosInterfaceType.MPOS_INTERFACE_ETHERNET));
        Assert.Equal(("Ethernet (" + Mac + ")", Mac, "127.0.0.1:9100"), (info.Name, info.MacAddress, info.Address));
    }

    [Theory]
    [InlineData("mPOS-Hub ", "mPOS-Hub(" + Mac + ")")]
    [InlineData(null, "WiFi (" + Mac + ")")]
    public async Task Wifi_LookupListsTheHubWithItsSystemName(string systemName, string name)
    {
        using (new UdpResponder(wifi: true, systemName))
            Assert.Equal(0, await Lookup.refreshDevicesList((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, 2));
        var info = Assert.Single(Lookup.getWifiDevicesList());
        Assert.Equal((name, Mac, "127.0.0.1:9100"), (info.Name, info.MacAddress, info.Address));
    }

    [Fact]
    public async Task WifiRefresh_LeavesTheEthernetListItsOwn()
    {
        using (new UdpResponder(wifi: false))
            await Lookup.refreshDevicesList((int)MPosInterfaceType.MPOS_INTERFACE_ETHERNET, 2);
        using (new UdpResponder(wifi: true))
            await Lookup.refreshDevicesList((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, 2);
        // IntefaceType is the property's own spelling. Each list keeps the interface it was
        // refreshed for.
        Assert.Equal(MPosInterfaceType.MPOS_INTERFACE_ETHERNET, Assert.Single(Lookup.getEthernetDeviceList()).IntefaceType);
        Assert.Equal(MPosInterfaceType.MPOS_INTERFACE_WIFI, Assert.Single(Lookup.getWifiDevicesList()).IntefaceType);
    }

    /// <summary>A UI thread: one thread that runs the callbacks posted to it one after another.</summary>
    private sealed class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<(SendOrPostCallback, object)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

        /// <summary>
        /// The thread makes itself the current context, so awaits inside posted callbacks resume on
        /// this same thread, in queue order. IsBackground keeps the thread from holding the test
        /// process open.
        /// </summary>
        public UiThread() => new Thread(() =>
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in _queue.GetConsumingEnumerable()) callback(state);
        }) { IsBackground = true }.Start();

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));

        public Task<T> Run<T>(Func<Task<T>> job)
        {
            // Holds the task that job returns; Unwrap turns it into a task that completes with the
            // job's own result.
            var started = new TaskCompletionSource<Task<T>>();
            Post(_ => started.SetResult(job()), null);
            return started.Task.Unwrap();
        }
    }

    // An app starts a second lookup from its UI thread while the first still waits for replies: both end and find the hub.
    [Fact]
    public async Task Ethernet_SecondLookupFromTheUiThreadWhileTheFirstRuns_BothEnd()
    {
        int eth = (int)MPosInterfaceType.MPOS_INTERFACE_ETHERNET;
        using (new UdpResponder(wifi: false))
        {
            // Both refreshes start on the single UI thread and resume there, so a refresh that
            // blocked that thread would keep the other from finishing.
            var both = new UiThread().Run(() => Task.WhenAll(Lookup.refreshDevicesList(eth, 1), Lookup.refreshDevicesList(eth, 1)));
            // Racing against a 10000 ms delay turns a hang into a failed Same check instead of a
            // stuck test.
            Assert.Same(both, await Task.WhenAny(both, Task.Delay(10000)));
            Assert.Equal(new[] { 0, 0 }, await both);
        }
    }

    [Theory]
    [InlineData(MPosInterfaceType.MPOS_INTERFACE_ETHERNET)]
    [InlineData(MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH)]
    public async Task NothingAnswers_Returns5000AndNoList(MPosInterfaceType type)
    {
        Environment.SetEnvironmentVariable("MPOS_HOST_NAMES", "127.0.0.1");
        // With no paired devices and nothing answering on loopback, refresh returns 5000 and the
        // list is null, not empty.
        Environment.SetEnvironmentVariable("MPOS_BT_DEVICES", "");
        Assert.Equal(5000, await Lookup.refreshDevicesList((int)type, 1));
        Assert.Null(Lookup.getDeviceList((int)type));
    }

    [Fact]
    public async Task Bluetooth_LookupListsThePairedDevice()
    {
        Environment.SetEnvironmentVariable("MPOS_BT_DEVICES", "SPP-R200III|74:F0:7D:00:00:01|127.0.0.1:9100");
        Assert.Equal(0, await Lookup.refreshDevicesList((int)MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH));
        var info = Assert.Single(Lookup.getBluetoothDevicesList());
        // The MAC comes back in lower case and is also used as Address; the entry's third field
        // does not appear there.
        Assert.Equal(("SPP-R200III", "74:f0:7d:00:00:01", "74:f0:7d:00:00:01"), (info.Name, info.MacAddress, info.Address));
    }

    [Fact]
    public async Task Bluetooth_PrinterOpenedOnTheMacPrintsText()
    {
        using var hub = new LoopbackHub();
        hub.Reply(10, new byte[] { 0x1D, 0x49, 0x43 }, Encoding.ASCII.GetBytes("SRP-350III\0"));
        // Maps the MAC that the printer selects below to this hub's address, so the Bluetooth open
        // reaches the loopback hub.
        Environment.SetEnvironmentVariable("MPOS_BT_DEVICES", "Hub|74:F0:7D:00:00:02|" + hub.Address);
        var printer = (MPosControllerPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_PRINTER);
        printer.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_BLUETOOTH, "74:F0:7D:00:00:02");
        printer.selectCommandMode((int)MPosCommandMode.MPOS_COMMAND_MODE_BGATE);

        Assert.Equal(0, await printer.openService(10));
        Assert.Equal(0, await printer.printText("Hello"));
        Assert.True(await hub.WaitFor(10, Encoding.ASCII.GetBytes("Hello")));
        Assert.Equal(0, await printer.closeService());
    }
}
