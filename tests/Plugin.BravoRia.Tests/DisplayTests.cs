/*
 * Checks the customer display controller against a LoopbackHub on device 110. Most tests open it
 * in B-gate mode through WithDisplay, make one call and compare the bytes the hub recorded for
 * device 110 with an exact sequence. The image tests write the PNG to a temporary file and feed it
 * in three ways. Others cover failed opens, calls before open or with bad input, and direct
 * command mode with the hub's Bgate off.
 */
using Plugin.BravoRia.Abstractions;
using Windows.Storage;
using Windows.UI.Xaml.Media.Imaging;
using Xunit;

namespace Plugin.BravoRia.Tests;

/// <summary>Issue 5: the customer display (MPosControllerBCD) on hub device 110.</summary>
public class DisplayTests
{
    // 16 x 2 grey PNG: the left 8 columns black, the right 8 white.
    private const string Png = "iVBORw0KGgoAAAANSUhEUgAAABAAAAACCAAAAAB0hgMtAAAAEUlEQVR42mNggIL/UMCALgAAz1IP8btqvyMAAAAASUVORK5CYII=";

    private static byte[] Hex(string hex) => Convert.FromHexString(hex.Replace(" ", ""));

    private static MPosControllerBCD Create(string address, MPosCommandMode mode = MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
    {
        var display = (MPosControllerBCD)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_DISPLAY);
        display.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, address);
        display.selectCommandMode((int)mode);
        return display;
    }

    // Opens the display on device 110, runs body, and always closes it (the B-gate connection is shared).
    private static async Task WithDisplay(Func<MPosControllerBCD, LoopbackHub, Task> body)
    {
        using var hub = new LoopbackHub();
        var display = Create(hub.Address);
        // This assert is outside the try, so a failed open throws here and closeService is not
        // called.
        Assert.Equal(0, await display.openService(110));
        try { await body(display, hub); }
        finally { await display.closeService(); }
    }

    private static async Task AssertSent(LoopbackHub hub, byte[] expected)
    {
        // Waiting first lets the send arrive, and the failure message shows in hex what did
        // arrive. The exact comparison then rules out extra bytes.
        Assert.True(await hub.WaitFor(110, expected), "the hub got " + Convert.ToHexString(hub.Received(110)));
        Assert.Equal(expected, hub.Received(110));
    }

    [Fact]
    public async Task Open_SetsReadModeAndReportsOnline_CloseCloses()
    {
        using var hub = new LoopbackHub();
        var display = Create(hub.Address);
        var statuses = new List<uint>();
        // The handler is subscribed before openService so that a status raised while opening is
        // caught; the lock guards against the handler running on another thread.
        display.statusUpdateEvent += s => { lock (statuses) statuses.Add(s); };
        Assert.Equal(0, await display.openService(110));
        // 0x6E is 110, the device being opened.
        Assert.True(await hub.WaitFor(0, new byte[] { 0x72, 110, 0x01 }));
        Assert.Contains(0u, statuses);
        Assert.Equal(0, await display.closeService());
        Assert.False(display.isOpen());
    }

    // An open at a wrong address fails and leaves nothing behind: a later open at the hub's address
    // works, and the failed display reports no status from that connection.
    [Fact]
    public async Task FailedOpen_ReturnsOpenFailed_AndALaterOpenWorks()
    {
        var failed = Create("127.0.0.1:1");
        int failedStatuses = 0;
        failed.statusUpdateEvent += _ => Interlocked.Increment(ref failedStatuses);
        Assert.Equal(1006, await failed.openService(110));

        using var hub = new LoopbackHub();
        var good = Create(hub.Address);
        Assert.Equal(0, await good.openService(110));
        Assert.True(await hub.WaitFor(0xFF, new byte[] { 0x01 }));
        // The pause gives any stray status from the good connection time to reach the failed
        // display, whose count must stay 0.
        await Task.Delay(300);
        Assert.Equal(0, failedStatuses);
        await good.closeService();
    }

    // Cursor to (1, line), ESC R ics, ESC t <table>, then the text in the page's encoding.
    [Theory]
    [InlineData("Hi", 437, 0, 1, "1F240101 1B5200 1B7400 4869")]
    [InlineData("é", 1252, 1, 2, "1F240102 1B5201 1B7410 E9")]
    [InlineData("Ω", 928, 0, 1, "1F240101 1B5200 1B7426 D9")]           // CP928 text goes out as Windows-1253
    [InlineData("ก", 34, 0, 1, "1F240101 1B5200 1B7422 A1")]            // Thai 11: Windows Thai (874)
    [InlineData("ก", 23, 0, 2, "1F240102 1B5200 1B7417 A1")]            // Thai 42
    [InlineData("x", 864, 0, 1, "1F240101 1B5200 1B7416 4E4F5420535550504F5254454420434F4445504147 45")] // Arabic: not supported
    public async Task DisplayString_SendsCursorCharsetsAndEncodedText(string text, int codePage, int ics, int line, string expected)
    {
        await WithDisplay(async (display, hub) =>
        {
            Assert.Equal(0, await display.displayString(text, codePage, ics, line));
            await AssertSent(hub, Hex(expected));
        });
    }

    [Theory]
    [InlineData("clearScreen", "0C")]
    [InlineData("showCursor", "1F4302")]
    [InlineData("displayImage", "1B4903 0A02 03")]
    [InlineData("clearImage", "1B4901 03")]
    [InlineData("directIO", "1B40 55")]
    public async Task Command_SendsItsBytes(string call, string expected)
    {
        await WithDisplay(async (display, hub) =>
        {
            // directIO is handed the expected bytes themselves, so its case checks that they are
            // sent unchanged.
            int result = call switch
            {
                "clearScreen" => await display.clearScreen(),
                "showCursor" => await display.showCursor(2),
                "displayImage" => await display.displayImage(3, 10, 2),
                "clearImage" => await display.clearImage(3),
                _ => await display.directIO(Hex(expected)),
            };
            Assert.Equal(0, result);
            await AssertSent(hub, Hex(expected));
        });
    }

    // The three ways in (a file, a WriteableBitmap, a BitmapImage naming a file) store the same
    // ESC I 02 n xL xH yL yH image: 2 bytes a row, 2 rows, black = 1.
    [Theory]
    [InlineData("file")]
    [InlineData("WriteableBitmap")]
    [InlineData("BitmapImage")]
    public async Task StoreImage_SendsTheImageStoreCommand(string source)
    {
        // The file name is unique, and the finally block deletes the file even when an assertion
        // fails.
        string path = Path.Combine(Path.GetTempPath(), "bcd-test-" + Guid.NewGuid() + ".png");
        File.WriteAllBytes(path, Convert.FromBase64String(Png));
        try
        {
            await WithDisplay(async (display, hub) =>
            {
                int result;
                // new Uri(path) makes a file: URI from the absolute temporary path.
                if (source == "file")
                    result = await display.storeImageFile(path, 16, 1);
                else if (source == "BitmapImage")
                    result = await display.storeImage(new BitmapImage(new Uri(path)), 16, 1);
                else
                {
                    // The 1 x 1 size does not last: SetSourceAsync replaces it with the PNG's own
                    // 16 x 2 size and pixels.
                    var bitmap = new WriteableBitmap(1, 1);
                    using (var stream = await (await StorageFile.GetFileFromPathAsync(path)).OpenAsync(FileAccessMode.Read))
                        await bitmap.SetSourceAsync(stream);
                    result = await display.storeImage(bitmap, 16, 1);
                }
                Assert.Equal(0, result);
                // 16 columns make 2 bytes a row. The black left half sets every bit of the first
                // byte (FF) and the white right half none of the second (00), once for each of the
                // 2 rows.
                await AssertSent(hub, Hex("1B4902 01 0200 0200 FF00 FF00"));
            });
        }
        finally { File.Delete(path); }
    }

    [Fact]
    public async Task Calls_FailAsTheCodeSays_BeforeOpenAndOnBadInput()
    {
        var closed = Create("127.0.0.1:1");
        Assert.Equal(0, await closed.closeService());
        Assert.Equal(1002, await closed.displayString("x", 437, 0, 1));
        Assert.Equal(1002, await closed.clearScreen());
        // The not-open result wins over a missing file: "a.png" gets 1002 here, not the 1008 that
        // a missing file gets on an open display.
        Assert.Equal(1002, await closed.storeImageFile("a.png", 16, 1));
        Assert.Equal(1002, await closed.directIO(new byte[] { 1 }));

        await WithDisplay(async (display, hub) =>
        {
            // Bad input gives 1004 or 1008, and none of these calls sends anything to device 110.
            Assert.Equal(1004, await display.storeImage("not an image", 16, 1));
            Assert.Equal(1004, await display.storeImage(new WriteableBitmap(2, 2), 0, 1));
            Assert.Equal(1008, await display.storeImageFile("/nonexistent/image.png", 16, 1));
            Assert.Empty(hub.Received(110));
        });
    }

    [Fact]
    public async Task DirectMode_ReadModeAndDataGoWithTheDirectHeader()
    {
        using var hub = new LoopbackHub { Bgate = false };
        var display = Create(hub.Address, MPosCommandMode.MPOS_COMMAND_MODE_DIRECT);
        Assert.Equal(0, await display.openService(110));
        Assert.Equal(0, await display.clearScreen());
        // In direct mode the read-mode and clearScreen bytes arrive under -1 behind a 087E header.
        // 6E is again device 110, and the final 0C is the same byte that B-gate mode sends for
        // clearScreen.
        Assert.True(await hub.WaitFor(-1, Hex("087E526E01")));
        Assert.True(await hub.WaitFor(-1, Hex("087E646E01000000 0C")));
        await display.closeService();
    }
}
