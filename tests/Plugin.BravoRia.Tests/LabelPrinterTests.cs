/*
 * Tests the label printer controller that the factory creates, opened in hub-framed mode on device
 * 1 of a loopback hub, or in direct mode with no id. Most checks run through WithPrinter, which
 * opens the printer with the model reply arranged, runs a body and closes the printer. They also
 * use AssertSent, which compares what device 1 received with the model query followed by the
 * expected command. Jobs feeds one theory with a row for each setting, drawing, image and RFID
 * call, so a new command needs only a new row. The other tests cover failed opens, transactions,
 * status bits, directIO, PDF drawing, refused arguments and calls made before open.
 */
using System.Text;
using Plugin.BravoRia.Abstractions;
using Windows.Storage;
using Windows.UI.Xaml.Media.Imaging;
using Xunit;

namespace Plugin.BravoRia.Tests;

/// <summary>Issue 4: the label printer (MPosControllerLabelPrinter) on hub device 1.</summary>
public class LabelPrinterTests
{
    /// <summary>
    /// Every AssertSent and Received(1) comparison starts with this text, because the open in
    /// WithPrinter sends it before any job runs.
    /// </summary>
    private const string Query = "CB@^PI0\r\n^PI02\r\n";   // the model query every open sends
    // 16 x 2 grey PNG: the left 8 columns black, the right 8 white.
    private const string Png = "iVBORw0KGgoAAAANSUhEUgAAABAAAAACCAAAAAB0hgMtAAAAEUlEQVR42mNggIL/UMCALgAAz1IP8btqvyMAAAAASUVORK5CYII=";
    // One page, 12 x 1.5 pt (16 x 2 pixels at 96 dpi), its left half black.
    private const string Pdf = "JVBERi0xLjQKMSAwIG9iago8PCAvVHlwZSAvQ2F0YWxvZyAvUGFnZXMgMiAwIFIgPj4KZW5kb2JqCjIgMCBvYmoKPDwgL1R5cGUgL1BhZ2VzIC9LaWRzIFszIDAgUl0gL0NvdW50IDEgPj4KZW5kb2JqCjMgMCBvYmoKPDwgL1R5cGUgL1BhZ2UgL1BhcmVudCAyIDAgUiAvTWVkaWFCb3ggWzAgMCAxMiAxLjVdIC9Db250ZW50cyA0IDAgUiA+PgplbmRvYmoKNCAwIG9iago8PCAvTGVuZ3RoIDIzID4+CnN0cmVhbQowIDAgMCByZyAwIDAgNiAxLjUgcmUgZgplbmRzdHJlYW0KZW5kb2JqCnhyZWYKMCA1CjAwMDAwMDAwMDAgNjU1MzUgZiAKMDAwMDAwMDAwOSAwMDAwMCBuIAowMDAwMDAwMDU4IDAwMDAwIG4gCjAwMDAwMDAxMTUgMDAwMDAgbiAKMDAwMDAwMDIwMSAwMDAwMCBuIAp0cmFpbGVyCjw8IC9TaXplIDUgL1Jvb3QgMSAwIFIgPj4Kc3RhcnR4cmVmCjI3NAolJUVPRgo=";
    /// <summary>
    /// Traced from the PNG: 16 pixels across gives 16 / 8 = 2 bytes a row. The black left 8 columns
    /// give FF and the white right 8 give 00. Two rows make the 4 data bytes counted before them,
    /// after a 0 that the RLE form changes to 1.
    /// </summary>
    private const string Image = "LD10,20,2,2,0,4,\u00FF\0\u00FF\0\r\n";              // 2 bytes a row, 2 rows, black = 1
    /// <summary>
    /// Each row FF 00 becomes the PackBits run 01 FF 00, where the header 1 means two literal bytes
    /// follow. Two rows therefore give 6 bytes.
    /// </summary>
    private const string ImageRle = "LD10,20,2,2,1,6,\u0001\u00FF\0\u0001\u00FF\0\r\n"; // PackBits rows

    /// <summary>
    /// Latin-1 maps each char from U+0000 to U+00FF to the single byte of the same value. This lets
    /// these strings carry raw bytes such as FF and 00 and compare back equal after GetString.
    /// </summary>
    private static byte[] A(string s) => Encoding.Latin1.GetBytes(s);

    /// <summary>
    /// Builds the label printer through the factory and selects Wi-Fi with the given address and
    /// command mode, without opening it.
    /// </summary>
    private static MPosControllerLabelPrinter Create(string address, MPosCommandMode mode = MPosCommandMode.MPOS_COMMAND_MODE_BGATE)
    {
        var printer = (MPosControllerLabelPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_LABEL_PRINTER);
        printer.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, address);
        printer.selectCommandMode((int)mode);
        return printer;
    }

    // Opens the printer on device 1 (the hub answers the model query), runs body, and always closes it.
    private static async Task WithPrinter(Func<MPosControllerLabelPrinter, LoopbackHub, Task> body)
    {
        using var hub = new LoopbackHub();
        // Answers the model query on device 1 with a label printer model.
        // Open_FailsWhenTheReplyNamesNoLabelPrinter shows that a reply naming another model makes
        // open fail.
        hub.Reply(1, A("CB@^PI0"), A("SPP-L3000\r\n"));
        var printer = Create(hub.Address);
        Assert.Equal(0, await printer.openService(1));
        // closeService runs even when the body throws, so a failing job still closes the printer.
        try { await body(printer, hub); }
        finally { await printer.closeService(); }
    }

    // Device 1 got the model query and then exactly expected (or, for an expected without CR LF, that start).
    private static async Task AssertSent(LoopbackHub hub, string expected)
    {
        // The wait's result is not asserted. If the bytes never arrive, the comparison below fails
        // and shows the text that was actually received.
        await hub.WaitFor(1, A(Query + expected));
        string got = Encoding.Latin1.GetString(hub.Received(1));
        // An expected text that ends in CR LF must equal all of device 1's bytes, so nothing may
        // follow it. Otherwise only the start is compared: for LD10,20,2,2,2, the image bytes
        // after it go unchecked, and an empty text checks only the model query.
        if (expected.EndsWith("\r\n")) Assert.Equal(Query + expected, got);
        else Assert.StartsWith(Query + expected, got);
    }

    private static async Task<string> TempFile(string base64, string extension)
    {
        // The GUID in the file name keeps tests that run at the same time from writing to the same
        // path.
        string path = Path.Combine(Path.GetTempPath(), "label-test-" + Guid.NewGuid() + extension);
        await File.WriteAllBytesAsync(path, Convert.FromBase64String(base64));
        return path;
    }

    /// <summary>
    /// Lazy writes the PNG once, on first use, and every image job shares that path. .Result waits
    /// for the asynchronous write to finish.
    /// </summary>
    private static readonly Lazy<string> PngFile = new(() => TempFile(Png, ".png").Result);

    private static async Task<WriteableBitmap> Bitmap()
    {
        // Created at 1 x 1, then SetSourceAsync fills it from the shared PNG file, so drawImage
        // gets the same picture as the file and base64 jobs.
        var bitmap = new WriteableBitmap(1, 1);
        using (var stream = await (await StorageFile.GetFileFromPathAsync(PngFile.Value)).OpenAsync(FileAccessMode.Read))
            await bitmap.SetSourceAsync(stream);
        return bitmap;
    }

    /// <summary>
    /// The order name, call, expected must match the parameters of Job_SendsItsCommandToDevice1,
    /// because xUnit passes MemberData rows by position.
    /// </summary>
    private static object[] Job(string name, Func<MPosControllerLabelPrinter, Task<int>> call, string expected) => new object[] { name, call, expected };

    /// <summary>
    /// Each row runs on a fresh hub and printer, and each call must return 0. setTextEncoding(437)
    /// sends é as 82 after a CS0,0 line, while 7 sends no CS line and keeps E9. A font draw with no
    /// encoding set sends CS0,6 first. In the image rows, the last argument chooses the LD field 0,
    /// 1 or 2.
    /// </summary>
    public static IEnumerable<object[]> Jobs() => new[]
    {
        Job("setPrintingType", p => p.setPrintingType('D'), "STD\r\n"),
        Job("setMargin", p => p.setMargin(10, 20), "SM10,20\r\n"),
        Job("setBackFeedOption", p => p.setBackFeedOption(true, 5), "SF1,5\r\n"),
        Job("setLength", p => p.setLength(600, 24, 'G', 0), "SL600,24,G,0\r\n"),
        Job("setWidth", p => p.setWidth(400), "SW400\r\n"),
        Job("setBufferMode", p => p.setBufferMode(true), "SB1\r\n"),
        Job("setDensity", p => p.setDensity(14), "SD14\r\n"),
        Job("setSpeed", p => p.setSpeed(4), "SS4\r\n"),
        Job("setOrientation", p => p.setOrientation('R'), "SOR\r\n"),
        Job("setOffset", p => p.setOffset(-5), "SA-5\r\n"),
        Job("setCuttingPosition", p => p.setCuttingPosition(10), "TA10\r\n"),
        Job("setAutoCutter", p => p.setAutoCutter(true, 2), "CUTy,2\r\n"),
        Job("setCharacterset", p => p.setCharacterset(850, 1), "CS1,1\r\n"),
        Job("setTextEncoding", p => p.setTextEncoding(437) == 0 ? p.drawTextVectorFont("é", 10, 50, 'U', 1, 1, 0, 0, false, false, false, false, 0) : Task.FromResult(-9),
            "CS0,0\r\nV10,50,U,1,1,+0,N,N,N,0,L,0,'\u0082'\r\n"),
        Job("setTextEncoding 7", p => p.setTextEncoding(7) == 0 ? p.drawTextVectorFont("é", 10, 50, 'U', 1, 1, 0, 0, false, false, false, false, 0) : Task.FromResult(-9),
            "V10,50,U,1,1,+0,N,N,N,0,L,0,'\u00E9'\r\n"),
        Job("drawTextVectorFont", p => p.drawTextVectorFont("ABC", 10, 50, 'U', 2, 2, 0, 0, false, false, false, false, 0), "CS0,6\r\nV10,50,U,2,2,+0,N,N,N,0,L,0,'ABC'\r\n"),
        Job("drawTextDeviceFont", p => p.drawTextDeviceFont("ABC", 10, 50, '3', 1, 2, 1, 1, false, true, false, 2), "CS0,6\r\nT10,50,3,1,2,+1,B,N,N,1,C,0,'ABC'\r\n"),
        Job("drawBarcode1D", p => p.drawBarcode1D("1234", 10, 20, (int)MPosLabel1dCodeType.MPOS_LABEL_1D_BARCODE_TYPE_CODE128, 2, 6, 100, 1, 0, 0), "B110,20,1,2,6,100,0,1,0,'1234'\r\n"),
        Job("drawBarcodeMaxiCode", p => p.drawBarcodeMaxiCode("ABC", 10, 20, 4), "B210,20,M,4,'ABC'\r\n"),
        Job("drawBarcodePDF417", p => p.drawBarcodePDF417("ABC", 10, 20, 5, 3, 2, 1, false, 'U', 2, 10, 0), "B210,20,P,5,3,2,1,0,U,2,10,0,'ABC'\r\n"),
        Job("drawBarcodePDF417 binary mode", p => p.drawBarcodePDF417("ABC", 10, 20, 5, 3, 2, 0, false, 'U', 2, 10, 0), "B210,20,P,5,3,2,0,0,U,2,10,0,'ABC'\r\n"),
        Job("drawBarcodeQRCode", p => p.drawBarcodeQRCode("ABC", 10, 20, 4, '2', 1, 0), "B210,20,Q,2,M,4,0,'ABC'\r\n"),
        Job("drawBarcodeDataMatrix", p => p.drawBarcodeDataMatrix("ABC", 10, 20, 2, true, 1), "B210,20,D,2,R,1,'ABC'\r\n"),
        Job("drawBarcodeAztec", p => p.drawBarcodeAztec("ABC", 10, 20, 3, false, 10, false, 1, null, 0), "B210,20,A,3,0,10,0,1,,0,'ABC'\r\n"),
        Job("drawBarcodeCode49", p => p.drawBarcodeCode49("ABC", 10, 20, 2, 4, 50, 1, 7, 0), "B310,20,C,2,4,50,7,0,1,'ABC'\r\n"),
        Job("drawBarcodeCodaBlock", p => p.drawBarcodeCodaBlock("ABC", 10, 10, 2, 4, 50, false, 5, 'A', 1), "B210,10,C,2,4,50,0,5,A,1,0,'ABC'\r\n"),
        Job("drawBarcodeCodaBlock 10 rows", p => p.drawBarcodeCodaBlock("ABC", 10, 10, 2, 4, 50, false, 5, 'A', 10), "B210,10,C,2,4,50,0,5,A,10,0,'ABC'\r\n"),
        Job("drawBarcodeMicroPDF", p => p.drawBarcodeMicroPDF("ABC", 10, 20, 2, 4, 0, 0), "B210,20,B,2,4,0,0,'ABC'\r\n"),
        Job("drawBarcodeIMB", p => p.drawBarcodeIMB("01234567094987654321", 10, 20, true, 0), "B310,20,I,0,1,'01234567094987654321'\r\n"),
        Job("drawBarcodeMSI", p => p.drawBarcodeMSI("1234", 10, 20, 2, 4, 50, 1, true, 2, 0), "B310,20,M,2,4,50,1,1,0,1,'1234'\r\n"),
        Job("drawBarcodePlessey", p => p.drawBarcodePlessey("1234", 10, 10, 2, 4, 50, true, 1, 0), "B310,10,P,2,4,50,1,0,2,'1234'\r\n"),
        Job("drawBarcodeTLC39", p => p.drawBarcodeTLC39("ABC", 10, 20, 2, 4, 50, 3, 2, 0), "B310,20,T,2,4,50,3,2,0,'ABC'\r\n"),
        Job("drawBarcodeRSS", p => p.drawBarcodeRSS("1234567890123", 10, 20, 0, 2, 1, 50, 22, 0), "B310,20,R,0,2,1,50,22,0,'1234567890123'\r\n"),
        Job("drawBlock", p => p.drawBlock(10, 10, 300, 300, 'B', 2), "BD10,10,300,300,B,2\r\n"),
        Job("drawCircle", p => p.drawCircle(50, 50, 1, 2), "CD50,50,1,2\r\n"),
        Job("drawImage brightness", async p => await p.drawImage(await Bitmap(), 10, 20, 16, 50, false, false), Image),
        Job("drawImage threshold", async p => await p.drawImage(await Bitmap(), 10, 20, 16, 128, 0, 2), "LD10,20,2,2,2,"),
        Job("drawImageFile brightness", p => p.drawImageFile(PngFile.Value, 10, 20, 16, 50, false, true), ImageRle),
        Job("drawImageFile threshold", p => p.drawImageFile(PngFile.Value, 10, 20, 16, 128, 0, 0), Image),
        Job("drawImageWithBase64", p => ((MPosDeviceLabelPrinterImplementation)p).drawImageWithBase64(Png, 10, 20, 16, 50, false, false), Image),
        Job("drawImageWithBase64 types", p => ((MPosDeviceLabelPrinterImplementation)p).drawImageWithBase64(Png, 10, 20, 16, 50, 0, 1), ImageRle),
        Job("commonCommand", p => ((MPosDeviceLabelPrinterImplementation)p).commonCommand(true, "ABC"), "M1,ABC\r\n"),
        Job("commonCommand off", p => ((MPosDeviceLabelPrinterImplementation)p).commonCommand(false, null), "M0,\r\n"),
        Job("drawText9 code page", p => ((MPosDeviceLabelPrinterImplementation)p).drawText9(0, '0', 0, 0, 1, "é", 10, 20, 1, 1, false),
            "T90,0,0,0,0010,0020,1,1,0,1,+000000,'\u0082'\r\n"),                           // CS index 1 is CP850: é is 82
        Job("printBuffer", p => p.printBuffer(1), "P1\r\n"),
        Job("printRawData", p => p.printRawData(A("SW200\r\n")), "SW200\r\n"),
        Job("setupRFID", p => p.setupRFID(1, 3, 1, 10), ">RFS,1,3,1,10\r\n"),
        Job("calibrateRFID", p => p.calibrateRFID(), ">RFCP,\r\n"),
        Job("setRFIDPosition", p => p.setRFIDPosition(5), ">RFTP,5\r\n"),
        Job("writeRFID", p => p.writeRFID('H', 4, 8, "0123456789ABCDEF"), ">RFW,H,4,8,'0123456789ABCDEF'\r\n"),
        Job("setRFIDPassword", p => p.setRFIDPassword("1", "2", "3", "4"), ">RFZ,'1,2,3,4'\r\n"),
        Job("lockRFID", p => p.lockRFID(), ">RFLK,\r\n"),
        Job("setEPCDataStructure", p => p.setEPCDataStructure(96, "8,88"), ">RFES,96,'8,88'\r\n"),
    };

    /// <summary>
    /// Each Jobs row becomes its own case. The row name is passed on as the failure message.
    /// </summary>
    [Theory]
    [MemberData(nameof(Jobs))]
    public Task Job_SendsItsCommandToDevice1(string job, Func<MPosControllerLabelPrinter, Task<int>> call, string expected) =>
        WithPrinter(async (printer, hub) =>
        {
            // Assert.True carries the job name, so a non-zero return reports which command failed.
            Assert.True(0 == await call(printer), job);
            await AssertSent(hub, expected);
        });

    /// <summary>
    /// Checks both steps of a hub-mode open: the read-mode command for device 1 on hub id 0, then
    /// the model query on device 1.
    /// </summary>
    [Fact]
    public async Task OpenB_gate_SetsReadModeAsksTheModel_CloseCloses()
    {
        using var hub = new LoopbackHub();
        hub.Reply(1, A("CB@^PI0"), A("SLP-TX400\r\n"));
        var printer = Create(hub.Address);
        Assert.Equal(0, await printer.openService(1));
        // Same shape as the input devices' read-mode command: 0x72, the device id, then 1.
        Assert.True(await hub.WaitFor(0, new byte[] { 0x72, 1, 1 }));
        await AssertSent(hub, "");
        string model = null;
        // The delegate gets the reply without its CR LF, so SLP-TX400\r\n arrives as SLP-TX400.
        Assert.Equal(0, await printer.getModelName(m => model = m));
        Assert.Equal("SLP-TX400", model);
        Assert.Equal(0, await printer.closeService());
        Assert.False(printer.isOpen());
    }

    [Fact]
    public async Task OpenDirect_WithoutDeviceId_WritesRaw()
    {
        // In direct mode the hub has Bgate off, and both the reply and the wait below use id -1
        // rather than a device id.
        using var hub = new LoopbackHub { Bgate = false };
        hub.Reply(-1, A("CB@^PI0"), A("XL5-40\r\n"));
        var printer = Create(hub.Address, MPosCommandMode.MPOS_COMMAND_MODE_DIRECT);
        // openService takes no id here, since direct mode names no hub device.
        Assert.Equal(0, await printer.openService());
        try
        {
            Assert.Equal(0, await printer.setWidth(400));
            // The model query still goes out first in direct mode, directly before SW400.
            Assert.True(await hub.WaitFor(-1, A(Query + "SW400\r\n")));
        }
        finally { await printer.closeService(); }
    }

    // A failed open leaves nothing behind: a later open on another hub works.
    [Fact]
    public async Task Open_FailsWhenTheReplyNamesNoLabelPrinter()
    {
        // The reply names an MSR model, so open returns 1006 and isOpen stays false. This hub is
        // disposed before WithPrinter starts a second one.
        using (var hub = new LoopbackHub())
        {
            hub.Reply(1, A("CB@^PI0"), A("MSR-100\r\n"));
            var printer = Create(hub.Address);
            Assert.Equal(1006, await printer.openService(1));
            Assert.False(printer.isOpen());
        }
        // The empty expected text checks only that the second open sent the model query.
        await WithPrinter((printer, hub) => AssertSent(hub, ""));
    }

    // The firmware and information queries go out once framed (not wrapped twice, not kept by a transaction) and their replies reach the delegate.
    [Fact]
    public Task Info_ReadsFirmwareAndPrinterInformation() => WithPrinter(async (printer, hub) =>
    {
        // Both replies are arranged on device 1 before the transaction begins.
        hub.Reply(1, A("CB@^PI2"), A("V02.01\r\n"));
        hub.Reply(1, A("CB@^PI4,2"), A("85\r\n"));
        string version = null, info = null;
        Assert.Equal(0, await printer.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
        Assert.Equal(0, await printer.getFirmwareVersion(v => version = v));
        Assert.Equal(0, await printer.getPrinterInformation((int)MPosLabelPrinterInfoType.MPOS_PRINTER_INFO_TYPE_BATTERIRY, i => info = i));
        // Both replies reach their delegates without CR LF.
        Assert.Equal(("V02.01", "85"), (version, info));
        Assert.Equal(0, await printer.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_OUT));
        // The exact text device 1 received: the model query, then each query once in its own form,
        // with nothing more sent when the transaction ended.
        Assert.Equal(Query + "CB@^PI2\r\n^PI0\r\nCB@^PI4,2\r\n", Encoding.Latin1.GetString(hub.Received(1)));
    });

    // The model query is not kept by another device's transaction on the shared hub connection: open reads the model.
    [Fact]
    public async Task GetModelName_ReadsTheModel_WhileTheReceiptPrinterIsInATransaction()
    {
        // A receipt printer on device 10 and the label printer on device 1 share this hub.
        using var hub = new LoopbackHub();
        hub.Reply(10, new byte[] { 0x1D, 0x49, 0x43 }, A("SRP-350III\0"));
        hub.Reply(1, A("CB@^PI0"), A("SPP-L3000\r\n"));
        var receipt = (MPosControllerPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_PRINTER);
        receipt.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, hub.Address);
        receipt.selectCommandMode((int)MPosCommandMode.MPOS_COMMAND_MODE_BGATE);
        Assert.Equal(0, await receipt.openService(10));
        var printer = Create(hub.Address);
        try
        {
            // The receipt printer enters its transaction before the label printer opens, so the
            // label's model query is sent while another device holds one.
            Assert.Equal(0, await receipt.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
            Assert.Equal(0, await printer.openService(1));
            string model = null;
            Assert.Equal(0, await printer.getModelName(m => model = m));
            Assert.Equal("SPP-L3000", model);
            // Device 1 received the model query exactly once and nothing else.
            Assert.Equal(Query, Encoding.Latin1.GetString(hub.Received(1)));
        }
        finally
        {
            // Ends the receipt transaction first, then closes the label printer before the receipt
            // printer.
            await receipt.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_OUT);
            await printer.closeService();
            await receipt.closeService();
        }
    }

    // ^cp answers 2 bytes; their bits become the status value, returned and raised on statusUpdateEvent.
    [Theory]
    [InlineData(0x00, 0x00, 0u)]
    [InlineData(0x80, 0x00, 1u)]
    [InlineData(0x24, 0x20, 292u)]
    [InlineData(0x10, 0xC0, 200u)]
    public Task CheckPrinterStatus_MapsTheReplyBits(byte first, byte second, uint expected) => WithPrinter(async (printer, hub) =>
    {
        // The two bytes are the raw answer to ^cp. The InlineData rows give the value each byte
        // pair must map to, for example 80 00 to 1 and 10 C0 to 200.
        hub.Reply(1, A("^cp"), new[] { first, second });
        var statuses = new List<uint>();
        // Subscribing after open means only statuses raised by checkPrinterStatus are counted.
        printer.statusUpdateEvent += s => statuses.Add(s);
        Assert.Equal(expected, await printer.checkPrinterStatus());
        // Exactly one event, carrying the same value the call returned.
        Assert.Equal(new[] { expected }, statuses);
    });

    // directIO sends the bytes; a status request's reply comes back on dataEvent.
    [Fact]
    public Task DirectIO_SendsAndRaisesTheReply() => WithPrinter(async (printer, hub) =>
    {
        hub.Reply(1, A("^cp"), new byte[] { 0x40, 0x80 });
        var received = new List<byte[]>();
        printer.dataEvent += d => received.Add(d);
        // directIO returns only 0. The answer to the status request arrives through dataEvent.
        Assert.Equal(0, await printer.directIO(A("^cp\r\n")));
        await AssertSent(hub, "^cp\r\n");
        // Exactly one dataEvent, holding the two reply bytes unchanged.
        Assert.Equal(new[] { new byte[] { 0x40, 0x80 } }, received);
    });

    // The PDF key is refused as the code says; drawPDFFile needs none, draws the page and leaves the file.
    [Fact]
    public Task DrawPDFFile_DrawsThePage_WithoutAKey() => WithPrinter(async (printer, hub) =>
    {
        // Any key string gets a non-zero code; the test does not depend on which one.
        Assert.NotEqual(0, await printer.setPDFLicenseKey("ANY-KEY"));
        string path = await TempFile(Pdf, ".pdf");
        Assert.Equal(0, await printer.drawPDFFile(path, 10, 20, 16, 0, 128, 0, 0));
        // Only the first row is compared: position 10,20, 2 bytes a row, 2 rows, field 0, 4 bytes,
        // then FF 00 for a half-black row, as in the PNG jobs.
        await AssertSent(hub, "LD10,20,2,2,0,4,\u00FF\0");
        Assert.True(File.Exists(path));
        File.Delete(path);
    });

    // In a transaction the commands are kept; leaving it sends them.
    [Fact]
    public Task SetTransaction_KeepsCommandsUntilItEnds() => WithPrinter(async (printer, hub) =>
    {
        Assert.Equal(0, await printer.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_IN));
        Assert.Equal(0, await printer.setWidth(400));
        // The third argument bounds the wait at 300 so this negative check ends. False means SW400
        // did not reach device 1 while the transaction was open.
        Assert.False(await hub.WaitFor(1, A("SW400"), 300));
        Assert.Equal(0, await printer.setTransaction((int)MPosTransactionMode.MPOS_TRANSACTION_OUT));
        // Leaving the transaction sends the held command, and the exact match shows it went out
        // only once.
        await AssertSent(hub, "SW400\r\n");
    });

    // Bad values are refused with 1004 (the facades of MPosDeviceLabelPrinterImplementation.Drawing.cs with -1) and nothing is sent.
    [Fact]
    public Task InvalidParameters_AreRefused() => WithPrinter(async (printer, hub) =>
    {
        // Each refused call returns 1004, and the check at the end shows none of them sent
        // anything. The Code 49 call differs from its job row only in passing 6 where the row
        // passes 7.
        Assert.Equal(1004, await printer.setPrintingType('X'));
        Assert.Equal(1004, await printer.setOrientation('X'));
        Assert.Equal(1004, await printer.setLength(600, 24, 'X', 0));
        Assert.Equal(1004, await printer.setCharacterset(864, 0));   // no CS index for CP864
        Assert.Equal(1004, await printer.setCharacterset(437, 16));
        // setTextEncoding is synchronous and returns its int directly, so it is not awaited.
        Assert.Equal(1004, printer.setTextEncoding(1));
        Assert.Equal(1004, await printer.setTransaction(5));
        Assert.Equal(1004, await printer.drawCircle(0, 0, 9, 1));
        Assert.Equal(1004, await printer.drawBlock(0, 0, 10, 10, 'Z', 1));
        Assert.Equal(1004, await printer.drawTextVectorFont("A", 0, 0, 'Z', 1, 1, 0, 0, false, false, false, false, 0));
        Assert.Equal(1004, await printer.drawBarcodeCode49("A", 0, 0, 1, 1, 1, 0, 6, 0));
        Assert.Equal(1004, await printer.drawImage(new object(), 0, 0, 16, 50, false, false));
        Assert.Equal(1004, await printer.setupRFID(9, 1, 1, 1));
        Assert.Equal(1004, await printer.writeRFID('Z', 4, 1, "A"));
        Assert.Equal(1004, await printer.setEPCDataStructure(96, "8,8"));
        // 99 is not one of the 1D types. The QR call passes 1 and 4 where its job row passes 4 and
        // 1.
        Assert.Equal(-1, await printer.drawBarcode1D("1", 0, 0, 99, 1, 1, 1, 0, 0, 0));
        Assert.Equal(-1, await printer.drawBarcodeQRCode("1", 0, 0, 1, '2', 4, 0));
        // The pause gives any bytes these calls sent time to reach the hub before the comparison.
        await Task.Delay(200);
        // Only the model query from open: none of the refused calls wrote anything.
        Assert.Equal(Query, Encoding.Latin1.GetString(hub.Received(1)));
    });

    [Fact]
    public async Task Calls_BeforeOpen_Return1002()
    {
        // Never opened, so every call below returns 1002 whatever its arguments.
        var printer = Create("127.0.0.1:1");
        Assert.Equal(1002, await printer.setWidth(400));
        Assert.Equal(1002, await printer.setCharacterset(850, 0));
        Assert.Equal(1002, await printer.drawTextDeviceFont("A", 0, 0, '0', 1, 1, 0, 0, false, false, false, 0));
        Assert.Equal(1002, await printer.drawBarcodeQRCode("A", 0, 0, 1, '2', 0, 0));
        // checkPrinterStatus returns a uint, so the same code is compared as 1002u.
        Assert.Equal(1002u, await printer.checkPrinterStatus());
        Assert.Equal(1002, await printer.printBuffer(1));
        // Even with a null delegate, the call returns 1002.
        Assert.Equal(1002, await printer.getModelName(null));
    }
}
