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
        Assert.Null(factory.createDevice((MPosDeviceType)5));
    }

    [Fact]
    public async Task Printer_OverWifiInBgateMode_SendsHelloFramedForDevice10()
    {
        using var hub = new LoopbackHub();
        hub.Reply(10, new byte[] { 0x1D, 0x49, 0x43 }, Encoding.ASCII.GetBytes("SRP-350III\0"));
        var printer = (MPosControllerPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_PRINTER);
        printer.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, hub.Address);
        printer.selectCommandMode((int)MPosCommandMode.MPOS_COMMAND_MODE_BGATE);
        Assert.Equal(0, await printer.openService(10));
        try
        {
            int before = hub.Raw.Length;
            Assert.Equal(0, await printer.printText("Hello"));
            byte[] hello = Encoding.ASCII.GetBytes("Hello");
            Assert.True(await hub.WaitFor(0, new byte[] { 0x71, 10 }));
            byte[] sent = hub.Raw.Skip(before).ToArray();
            int data = LoopbackHub.IndexOf(sent, hello);
            int start = LoopbackHub.IndexOf(sent, new byte[] { 0x42, 0x58, 0x4C, 0, 0, 2, 0x70, 10, 0x42, 0x58, 0x4C, 10 });
            int end = LoopbackHub.IndexOf(sent, new byte[] { 0x42, 0x58, 0x4C, 0, 0, 2, 0x71, 10 });
            Assert.True(start >= 0 && start < data && data < end, BitConverter.ToString(sent));
        }
        finally
        {
            await printer.closeService();
        }
    }
}
