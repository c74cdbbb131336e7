/*
 * Checks the hub configuration controller against a LoopbackHub. Most tests build it over Wi-Fi in
 * B-gate mode, register canned request and reply bytes on hub channel 0, open it, assert and close
 * it in a finally block. The assertions cover both what the controller parses out of replies and
 * the exact bytes the hub recorded on channel 0. Other tests cover calls made before any open and
 * closing on a connection that a display shares.
 */
using System.Text;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests;

/// <summary>Issue 5: the hub configuration (MPosControllerConfig), commands and replies on hub channel 0.</summary>
public class ConfigTests
{
    private static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

    private static MPosControllerConfig Create(string address)
    {
        var config = (MPosControllerConfig)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_CONFIG);
        config.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, address);
        config.selectCommandMode((int)MPosCommandMode.MPOS_COMMAND_MODE_BGATE);
        return config;
    }

    // Opens the configuration on a new hub (replies registered first), runs body, always closes.
    private static async Task WithConfig(Func<MPosControllerConfig, LoopbackHub, Task> body, params (string Request, string Reply)[] replies)
    {
        using var hub = new LoopbackHub();
        foreach (var r in replies) hub.Reply(0, Hex(r.Request), Hex(r.Reply));
        var config = Create(hub.Address);
        // This assert sits outside the try, so a failed open throws before body runs and
        // closeService is not called.
        Assert.Equal(0, await config.openService());
        try { await body(config, hub); }
        finally { await config.closeService(); }
    }

    [Fact]
    public async Task Open_SearchDevices_SerialNumbers()
    {
        await WithConfig(async (config, hub) =>
        {
            Assert.True(await hub.WaitFor(-1, Hex("087E5001")));
            Assert.Equal(hub.DeviceIds.Select(x => (int)x), await config.searchDevices());
            Assert.Equal("BG123", await config.getBgateSerialNumber());
            Assert.Equal("", await config.getSerialNumber(10));
            Assert.Equal(1003, await config.directIO(new byte[] { 1 }));
        }, ("18", "18 4247313233"));
    }

    // Reply "E" + id vH vL pH pL; anything shorter gives "".
    [Theory]
    [InlineData("45 0A 04B8 0E15", "VID_04B8&PID_0E15")]
    [InlineData("45 0A 04", "")]
    public async Task GetUSBDevice_ParsesTheReply(string reply, string expected)
    {
        await WithConfig(async (config, hub) =>
        {
            // Worked case: after the echoed 45 0A, the bytes 04 B8 and 0E 15 become
            // "VID_04B8&PID_0E15"; the request must be exactly 45 0A, where 0A is the argument 10.
            Assert.Equal(expected, await config.getUSBDevice(10));
            Assert.Equal(Hex("450A"), hub.Received(0));
        }, ("450A", reply));
    }

    // Asks "@" + the hub's type number (HID is 10, not the printers' 0); reply "@" + type + 4 bytes a device.
    [Theory]
    [InlineData(MPosDeviceType.MPOS_DEVICE_HID, "400A", "40 0A 04B80E15 12345678", "04B8&0E15|1234&5678")]
    [InlineData(MPosDeviceType.MPOS_DEVICE_PRINTER, "4000", "40 00", "")]
    [InlineData(MPosDeviceType.MPOS_DEVICE_SCANNER, "4003", "40 03 04B80E", "")]
    public async Task GetCustomDevices_AsksForTheTypeAndParsesTheList(MPosDeviceType type, string request, string reply, string expected)
    {
        await WithConfig(async (config, hub) =>
        {
            // The HID reply carries eight bytes after 40 0A, which makes two four-byte devices
            // joined by "|". The printer reply has no device bytes and the scanner reply only
            // three, so both give an empty string.
            Assert.Equal(expected, await config.getCustomDevices((int)type));
            Assert.Equal(Hex(request), hub.Received(0));
        }, (request, reply));
    }

    // The hub echoes the device id before the five settings; the echo is not a setting.
    [Fact]
    public async Task SerialConfiguration_SetSendsAndGetParses()
    {
        await WithConfig(async (config, hub) =>
        {
            // 120 is 0x78, so this call sends 0C 78 03 01 00 02 01. The next call, with 8 in place
            // of 3, returns 1004 and sends nothing, as the recorded bytes show.
            Assert.Equal(0, await config.setSerialConfiguration(120, 3, 1, 0, 2, 1));
            Assert.Equal(1004, await config.setSerialConfiguration(120, 8, 1, 0, 2, 1));
            // The reply is read past its echoed 78, which leaves the five settings. For 99 no 0D
            // 63 is recorded, so that call sends nothing and gives null.
            Assert.Equal(new[] { 3, 1, 0, 2, 1 }, await config.getSerialConfiguration(120));
            Assert.Null(await config.getSerialConfiguration(99));   // not a device of the hub
            Assert.Equal(Hex("0C 78 0301000201 0D 78"), hub.Received(0));
        }, ("0D78", "0D 78 0301000201"));
    }

    // The type byte of the custom-device commands, one number per device type.
    [Theory]
    [InlineData(MPosDeviceType.MPOS_DEVICE_PRINTER, 0)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_LABEL_PRINTER, 1)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_DISPLAY, 7)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_HID, 10)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_CONFIG, 11)]
    public async Task CustomDeviceCommands_CarryTheTypeNumber(MPosDeviceType type, byte number)
    {
        await WithConfig(async (config, hub) =>
        {
            Assert.Equal(0, await config.addCustomDevice((int)type, "04B8", "0E15"));
            Assert.Equal(0, await config.deleteCustomDevice((int)type, "04B8", "0E15"));
            Assert.Equal(0, await config.reInitCustomDeviceType((int)type));
            // X2 gives two hex digits, so HID (10) expects 41 0A 04 B8 0E 15, then 42 0A 04 B8 0E
            // 15, then 43 0A. Waiting before the exact comparison lets all three commands arrive.
            byte[] expected = Hex($"41{number:X2}04B80E15 42{number:X2}04B80E15 43{number:X2}");
            Assert.True(await hub.WaitFor(0, expected));
            Assert.Equal(expected, hub.Received(0));
        });
    }

    [Fact]
    public async Task Calls_BeforeOpen_FailWithoutThrowing()
    {
        // Nothing is opened before the last line: closing returns 0, queries give null or an empty
        // string, a command gives 1002, and none of them throws. The open at port 1 must then fail
        // with 1006.
        var config = Create("127.0.0.1:1");
        Assert.Equal(0, await config.closeService());
        Assert.Null(await config.searchDevices());
        Assert.Null(await config.getBgateSerialNumber());
        Assert.Equal("", await config.getCustomDevices(20));
        Assert.Equal(1002, await config.addCustomDevice(20, "04B8", "0E15"));
        Assert.Equal(1006, await config.openService());
    }

    // Closing releases the hub connection (a later open reaches another hub), and a display
    // closing on the same connection does not cut the configuration off.
    [Fact]
    public async Task Close_ReleasesTheConnection_AndOthersClosingKeepIt()
    {
        await WithConfig(async (config, hub) =>
        {
            // The display joins the configuration's connection on the same hub address; after the
            // display closes, the configuration must still get its reply.
            var display = new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_DISPLAY);
            display.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, hub.Address);
            display.selectCommandMode((int)MPosCommandMode.MPOS_COMMAND_MODE_BGATE);
            Assert.Equal(0, await display.openService(110));
            Assert.Equal(0, await display.closeService());
            Assert.Equal("BG123", await config.getBgateSerialNumber());
        }, ("18", "18 4247313233"));

        // A new hub gives a different reply, so getting "SECOND" shows the new controller reached
        // it rather than a connection kept from the first hub.
        await WithConfig(async (config, hub) =>
        {
            Assert.Equal("SECOND", await config.getBgateSerialNumber());
        }, ("18", "18" + Convert.ToHexString(Encoding.ASCII.GetBytes("SECOND"))));
    }
}
