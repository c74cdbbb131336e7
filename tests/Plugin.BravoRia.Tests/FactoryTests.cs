/*
 * Checks that the device factory builds a controller for each device type and returns null for a
 * value that names none. It then takes a receipt printer from open to close through a loopback hub
 * over Wi-Fi in hub-framed mode, and compares the exact bytes that a text print puts on the wire.
 */
using System.Text;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests;

/// <summary>Issue 2: the plug-in as an app starts it — the factory and a first print through the hub.</summary>
public class FactoryTests
{
    [Fact]
    public void CreatesEveryDeviceType_AndNothingForAnUnknownType()
    {
        var factory = new MPosDeviceFactoryImplementation();
        foreach (var type in Enum.GetValues<MPosDeviceType>())
        {
            var device = factory.createDevice(type);
            Assert.NotNull(device);
            Assert.Equal(type, device.DeviceType);
        }
        // A cast value that names no device type: the factory must return null for it, not a
        // controller.
        Assert.Null(factory.createDevice((MPosDeviceType)5));
    }

    [Fact]
    public async Task Printer_OverWifiInBgateMode_SendsHelloFramedForDevice10()
    {
        using var hub = new LoopbackHub();
        // Arranges what the hub sends back on device 10 for the bytes 1D 49 43, before the printer
        // opens on that id.
        hub.Reply(10, new byte[] { 0x1D, 0x49, 0x43 }, Encoding.ASCII.GetBytes("SRP-350III\0"));
        var printer = (MPosControllerPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_PRINTER);
        printer.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, hub.Address);
        printer.selectCommandMode((int)MPosCommandMode.MPOS_COMMAND_MODE_BGATE);
        Assert.Equal(0, await printer.openService(10));
        // The finally block closes the printer even when a print assertion throws.
        try
        {
            Assert.Equal(0, await printer.printText("Hello"));
            // page start for 10, the data frame (code page 1252, "Hello"), page end for 10
            byte[] framed = { 0x42, 0x58, 0x4C, 0, 0, 2, 0x70, 10, 0x42, 0x58, 0x4C, 10, 0, 8, 0x1B, 0x74, 0x10,
                              0x48, 0x65, 0x6C, 0x6C, 0x6F, 0x42, 0x58, 0x4C, 0, 0, 2, 0x71, 10 };
            // WaitFor is given id -1 and the whole framed sequence. If the wait fails, the
            // assertion message shows the hub's Raw bytes in hex.
            Assert.True(await hub.WaitFor(-1, framed), BitConverter.ToString(hub.Raw));
        }
        finally
        {
            await printer.closeService();
        }
    }
}
