using System.Text;
using Plugin.BravoRia.Abstractions;
using Xunit;

namespace Plugin.BravoRia.Tests;

/// <summary>Issue 6: the input-device controllers (MSR, HID, scanner, RFID, Dallas key, NFC, USB-serial, scale).</summary>
public class InputDeviceTests
{
    /// <summary>
    /// Interface and command mode are chosen before open, because open depends on both. Bgate mode
    /// is the default.
    /// </summary>
    private static MPosControllerDevices Create(MPosDeviceType type, string address, MPosCommandMode mode = MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
    {
        var device = new MPosDeviceFactoryImplementation().createDevice(type);
        device.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, address);
        device.selectCommandMode((int)mode);
        return device;
    }

    private static async Task Until(Func<bool> condition)
    {
        // Polls at most 150 times, 20 ms apart (about 3 s), and returns without failing. The
        // assert that follows reports the timeout.
        for (int i = 0; i < 150 && !condition(); i++) await Task.Delay(20);
    }

    // Each job: open on its hub id, the read-mode command names that id (and no other),
    // the device's frame reaches dataEvent (another id's does not), directIO reaches the id,
    // setTransaction answers as the controller is written, close.
    [Theory]
    [InlineData(MPosDeviceType.MPOS_DEVICE_MSR, 30, "%B4111111111111111^DOE/JOHN^2512?", 1003)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_HID, 20, "ABC123\r", 1003)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_SCANNER, 40, "4006381333931\r", 1003)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_RFID, 60, "E2000017221101441890", 1003)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_DALLAS_KEY, 70, "01A2B3C4D5E6F7", 1000)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_NFC, 80, "04A224B2C35E80", 1000)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_USB_TO_SERIAL, 120, "AT+OK\r\n", 1003)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_SCALE, 130, "ST,GS,+  1.234kg\r\n", 1003)]
    public async Task Device_OpensReceivesItsDataWritesAndCloses(MPosDeviceType type, int id, string input, int transactionResult)
    {
        using var hub = new LoopbackHub();
        var device = Create(type, hub.Address);
        var received = new List<byte[]>();
        // The handler may run off the test thread, so additions are locked.
        device.dataEvent += data => { lock (received) received.Add(data); };

        Assert.Equal(0, await device.openService(id));
        Assert.True(await hub.WaitFor(0, new byte[] { 0x72, (byte)id, 0x01 }));
        // Exact equality: the read-mode command for this id is the only thing hub id 0 received.
        Assert.Equal(new byte[] { 0x72, (byte)id, 0x01 }, hub.Received(0));

        byte[] frame = Encoding.ASCII.GetBytes(input);
        // The other id's frame goes first, so a controller that accepted any id would record it
        // and the single-frame check would fail.
        hub.Send(id + 1, Encoding.ASCII.GetBytes("not mine"));
        hub.Send(id, frame);
        await Until(() => received.Count > 0);
        Assert.Equal(new[] { frame }, received);

        // The id is in the bytes, so each row of the theory sends something different.
        byte[] io = { 0x1B, 0x40, (byte)id };
        Assert.Equal(0, await device.directIO(io));
        Assert.True(await hub.WaitFor(id, io));
        // The expected result differs by controller: 1000 for Dallas key and NFC, 1003 for the
        // others.
        Assert.Equal(transactionResult, await device.setTransaction(1));

        Assert.Equal(0, await device.closeService());
        Assert.False(device.isOpen());
    }

    // A failed open (wrong address) returns the controller's code and leaves nothing behind:
    // no handler on the connection's static events, no cached connection to the wrong address.
    [Theory]
    [InlineData(MPosDeviceType.MPOS_DEVICE_MSR, 1006)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_HID, 1006)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_SCANNER, 1006)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_RFID, 1006)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_DALLAS_KEY, 1006)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_NFC, 1000)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_USB_TO_SERIAL, 1006)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_SCALE, 1006)]
    public async Task FailedOpen_ReturnsItsCode_AndALaterOpenWorks(MPosDeviceType type, int failCode)
    {
        // An address where open fails. The id passed is the same for every type.
        var failed = Create(type, "127.0.0.1:1");
        int failedStatuses = 0, goodStatuses = 0;
        // Must stay 0 even after another device opens, which shows the failed open left no handler
        // on the shared static events.
        failed.statusUpdateEvent += _ => Interlocked.Increment(ref failedStatuses);
        Assert.Equal(failCode, await failed.openService(30));

        using var hub = new LoopbackHub();
        // The second open always uses the scanner on 40, so only state left over by the failed
        // device can disturb it.
        var good = Create(MPosDeviceType.MPOS_DEVICE_SCANNER, hub.Address);
        good.statusUpdateEvent += _ => Interlocked.Increment(ref goodStatuses);
        Assert.Equal(0, await good.openService(40));
        await Until(() => goodStatuses >= 2);   // connected, then the device list pushed by the hub
        // Exactly two after the wait; a leftover handler or cached connection would change the
        // count.
        Assert.Equal(2, goodStatuses);
        Assert.Equal(0, failedStatuses);
        await good.closeService();
    }

    [Theory]
    [InlineData(MPosDeviceType.MPOS_DEVICE_MSR, 30)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_HID, 20)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_SCANNER, 40)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_RFID, 60)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_DALLAS_KEY, 70)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_NFC, 80)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_USB_TO_SERIAL, 120)]
    [InlineData(MPosDeviceType.MPOS_DEVICE_SCALE, 130)]
    public async Task DirectMode_SendsTheReadModeCommandForItsId(MPosDeviceType type, int id)
    {
        using var hub = new LoopbackHub { Bgate = false };
        var device = Create(type, hub.Address, MPosCommandMode.MPOS_COMMAND_MODE_DIRECT);
        Assert.Equal(0, await device.openService(id));
        // In direct mode the read-mode command goes out raw with its own prefix, not to hub id 0.
        Assert.True(await hub.WaitFor(-1, new byte[] { 0x08, 0x7E, 0x52, (byte)id, 0x01 }));
        await device.closeService();
    }

    // The USB-serial (TTYUSB) controller, which the factory does not create: the direct mode
    // selected before opening is kept, so it opens without the hub's device list and writes raw.
    [Fact]
    public async Task Ttyusb_KeepsTheDirectModeSelectedBeforeOpening()
    {
        using var hub = new LoopbackHub { Bgate = false };
        // Built directly because the factory does not create this controller.
        MPosControllerTTYUSB device = new MPosControllerTTYUSBImplementation((int)MPosDeviceType.MPOS_DEVICE_USB_TO_SERIAL, 300);
        Assert.Equal(0, device.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, hub.Address));
        Assert.Equal(0, device.selectCommandMode((int)MPosCommandMode.MPOS_COMMAND_MODE_DIRECT));
        // Opens without a device id and without waiting for the hub's device list.
        Assert.Equal(0, await device.openService());
        byte[] io = { 0x41, 0x54, 0x0D, 0x0A };
        Assert.Equal(0, await device.directIO(io));
        Assert.True(await hub.WaitFor(-1, io));
        Assert.Equal(0, await device.closeService());
    }
}
