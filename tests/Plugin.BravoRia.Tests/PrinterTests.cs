using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using Plugin.BravoRia.Abstractions;
using SkiaSharp;
using Windows.UI.Xaml.Media.Imaging;
using Xunit;

namespace Plugin.BravoRia.Tests;

/// <summary>Issue 3: the receipt printer (MPosControllerPrinter) against the loopback hub, on hub device 10.</summary>
public class PrinterTests
{
    private const int Id = 10;
    private static readonly byte[] ModelQuery = { 0x1D, 0x49, 0x43 };

    private static byte[] B(params int[] bytes) => bytes.Select(b => (byte)b).ToArray();

    private static async Task<MPosControllerPrinter> Open(LoopbackHub hub, bool bgate = true, int directId = -1)
    {
        hub.Bgate = bgate;
        // In direct mode the model reply is registered on the raw bytes (-1), as nothing is
        // framed.
        hub.Reply(bgate ? Id : -1, ModelQuery, Encoding.ASCII.GetBytes("SRP-350III\0"));
        var printer = (MPosControllerPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_PRINTER);
        printer.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, hub.Address);
        printer.selectCommandMode((int)(bgate ? MPosCommandMode.MPOS_COMMAND_MODE_BGATE : MPosCommandMode.MPOS_COMMAND_MODE_DIRECT));
        // A directId of -1 takes the overload without an id.
        Assert.Equal(0, bgate ? await printer.openService(Id) : directId < 0 ? await printer.openService() : await printer.openService(directId));
        return printer;
    }

    // Runs the call on an open printer and returns what device 10 got from it.
    private static async Task<byte[]> Sent(Func<MPosControllerPrinter, Task<int>> call, int result = 0)
    {
        using var hub = new LoopbackHub();
        var printer = await Open(hub);
        try
        {
            // Counted first so the result holds only what the call sent, not what openService
            // wrote.
            int before = hub.Received(Id).Length;
            Assert.Equal(result, await call(printer));
            // The call can return before the hub has read its bytes, and this pause lets them
            // arrive.
            await Task.Delay(100);
            return hub.Received(Id).Skip(before).ToArray();
        }
        finally { await printer.closeService(); }
    }

    // Written anew at each use (the tests run one at a time).
    private static string TempFile(string extension, byte[] content)
    {
        string path = Path.Combine(Path.GetTempPath(), "printer_test_half_black" + extension);
        File.WriteAllBytes(path, content);
        return path;
    }

    // 16 x 2 dots: the left half black, the right half white, as a PNG file.
    private static string HalfBlackPng()
    {
        using var bitmap = new SKBitmap(16, 2);
        for (int x = 0; x < 16; x++) for (int y = 0; y < 2; y++) bitmap.SetPixel(x, y, x < 8 ? SKColors.Black : SKColors.White);
        using var data = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        return TempFile(".png", data.ToArray());
    }

    // GS v 0 of HalfBlackPng: 2 bytes a row, 2 rows, between ESC a n and ESC a 0.
    private static byte[] HalfBlackRaster(int alignment) => B(0x1B, 0x61, alignment, 0x1D, 0x76, 0x30, 0, 2, 0, 2, 0, 0xFF, 0, 0xFF, 0, 0x1B, 0x61, 0);

    // One page of 72 x 36 points (96 x 48 dots), its left half filled black.
    private static string HalfBlackPdf()
    {
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        // Fills 36 × 36 points from the origin, which is the left half of the 72-point-wide page.
        string content = "0 0 36 36 re f\n";
        foreach (string obj in new[] {
            "<</Type/Catalog/Pages 2 0 R>>", "<</Type/Pages/Kids[3 0 R]/Count 1>>",
            "<</Type/Page/Parent 2 0 R/MediaBox[0 0 72 36]/Contents 4 0 R>>",
            "<</Length " + content.Length + ">>\nstream\n" + content + "endstream" })
        {
            // These offsets are byte positions only because the document is all ASCII, so string
            // length equals byte count.
            offsets.Add(pdf.Length);
            pdf.Append(offsets.Count + " 0 obj\n" + obj + "\nendobj\n");
        }
        int xref = pdf.Length;
        pdf.Append("xref\n0 5\n0000000000 65535 f \n");
        // Each xref entry is exactly 20 bytes: 10 digits, a space, 5 digits, a space, n, a space
        // and a newline.
        foreach (int o in offsets) pdf.Append(o.ToString("D10") + " 00000 n \n");
        pdf.Append("trailer\n<</Size 5/Root 1 0 R>>\nstartxref\n" + xref + "\n%%EOF\n");
        return TempFile(".pdf", Encoding.ASCII.GetBytes(pdf.ToString()));
    }

    [Fact]
    public async Task OpenService_Bgate_SetsReadModeAsksModelAndCloses()
    {
        using var hub = new LoopbackHub();
        var printer = await Open(hub);
        Assert.True(await hub.WaitFor(0, B(0x72, Id, 0x01)));
        Assert.Equal(B(0x1D, 0x61, 0xFF, 0x1D, 0x49, 0x43, 0x1D, 0x49, 0x42), hub.Received(Id).Take(9).ToArray());
        Assert.Equal(0, await printer.closeService());
        Assert.False(printer.isOpen());
    }

    // An id the hub does not list (or a printer id out of 10-19) fails with 1006 and closes its connection:
    // a later open on the same hub works, and a second open of an open printer answers MPOS_ALREADY_OPEN.
    [Fact]
    public async Task OpenService_UnknownId_Fails_ThenAnOpenWorks()
    {
        using var hub = new LoopbackHub();
        var failed = (MPosControllerPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_PRINTER);
        failed.selectInterface((int)MPosInterfaceType.MPOS_INTERFACE_WIFI, hub.Address);
        failed.selectCommandMode((int)MPosCommandMode.MPOS_COMMAND_MODE_BGATE);
        // 11 lies in the printer range but is not in the hub's default device list.
        Assert.Equal(1006, await failed.openService(11));
        Assert.False(failed.isOpen());

        var printer = await Open(hub);
        Assert.Equal(1, await printer.openService(Id));
        Assert.Equal(0, await printer.printText("ok", null));
        Assert.True(await hub.WaitFor(Id, Encoding.ASCII.GetBytes("ok")));
        Assert.Equal(0, await printer.closeService());
    }

    // Direct mode: the factory's own id (>= 255) is written without any header.
    [Fact]
    public async Task OpenService_Direct_WritesRawBytes()
    {
        using var hub = new LoopbackHub();
        var printer = await Open(hub, bgate: false);
        Assert.Equal(0, await printer.cutPaper(false, true));
        Assert.True(await hub.WaitFor(-1, B(0x1D, 0x56, 0, 0)));
        Assert.Equal(B(0x1D, 0x56, 0, 0), hub.Raw.Skip(hub.Raw.Length - 4).ToArray());
        // No B-gate magic appears anywhere in the raw stream.
        Assert.Equal(-1, LoopbackHub.IndexOf(hub.Raw, B(0x42, 0x58, 0x4C)));
        Assert.Equal(0, await printer.closeService());
    }

    // Direct mode to a hub id: each chunk of at most 1024 bytes gets its own 08 7E 64 header, and the
    // count written (headers not counted) matches what was asked.
    [Fact]
    public async Task DirectMode_HubId_FramesEachChunk()
    {
        using var hub = new LoopbackHub();
        var printer = await Open(hub, bgate: false, directId: Id);
        Assert.True(await hub.WaitFor(-1, B(0x08, 0x7E, 0x52, Id, 0x01)));
        byte[] text = Enumerable.Range(0, 1500).Select(i => (byte)('a' + i % 26)).ToArray();
        int before = hub.Raw.Length;
        Assert.Equal(0, await printer.printText(text, null));
        Assert.Equal(0, await printer.cutPaper(false, true));
        // The 1500 bytes split as 1024 + 476. Each header carries its chunk length little-endian:
        // 1024 gives 00 04, 476 gives DC 01, and the 4-byte cut gives 04 00.
        var expected = B(0x08, 0x7E, 0x64, Id, 0x00, 0x04, 0, 0).Concat(text.Take(1024)).Concat(B(0x08, 0x7E, 0x64, Id, 0xDC, 0x01, 0, 0))
            .Concat(text.Skip(1024)).Concat(B(0x08, 0x7E, 0x64, Id, 4, 0, 0, 0, 0x1D, 0x56, 0, 0)).ToArray();
        Assert.True(await hub.WaitFor(-1, expected));
        // An exact match: nothing but the framed chunks follows the count taken before printing.
        Assert.Equal(expected, hub.Raw.Skip(before).ToArray());
        Assert.Equal(0, await printer.closeService());
    }

    [Fact]
    public async Task PrintText_WithFontAttribute()
    {
        var attribute = new MPosFontAttribute
        {
            Alignment = MPosAlignment.MPOS_ALIGNMENT_CENTER, Bold = true,
            Width = MPosFontSizeWidth.MPOS_FONT_SIZE_WIDTH_1, Height = MPosFontSizeHeight.MPOS_FONT_SIZE_HEIGHT_1,
        };
        // With no code page set, the attribute gets ESC t 0x10, the same table the WPC1252 case
        // picks. Width and height 1 make GS ! 0x11.
        var expected = B(0x1B, 0x61, 1, 0x1B, 0x4D, 0, 0x1B, 0x45, 1, 0x1B, 0x2D, 0, 0x1D, 0x42, 0, 0x1D, 0x21, 0x11, 0x1B, 0x74, 0x10)
            .Concat(Encoding.ASCII.GetBytes("Hello")).ToArray();
        Assert.Equal(expected, await Sent(p => p.printText("Hello", attribute)));
        Assert.Equal(expected, await Sent(p => p.printText(Encoding.ASCII.GetBytes("Hello"), attribute)));
    }

    // The code page of the attribute picks the ESC t table and the text's encoding.
    [Theory]
    [InlineData(MPosCodePage.MPOS_CODEPAGE_WPC1252, "é", 0x10, 0xE9)]
    [InlineData(MPosCodePage.MPOS_CODEPAGE_CP866, "Ж", 0x11, 0x86)]
    [InlineData(MPosCodePage.MPOS_CODEPAGE_CP437, "é", 0x00, 0x82)]
    public async Task PrintText_EncodesInTheAttributesCodePage(MPosCodePage codePage, string text, int table, int encoded)
    {
        var attribute = new MPosFontAttribute { CodePage = (int)codePage };
        byte[] sent = await Sent(p => p.printText(text, attribute));
        // Each text is one character, so the output ends with ESC t n and one encoded byte.
        Assert.Equal(B(0x1B, 0x74, table, encoded), sent.Skip(sent.Length - 4).ToArray());
    }

    // setCharacterset / setTextEncoding set the code page of text printed without an attribute:
    // Farsi through the Farsi encoder, Vietnamese (TCVN) through the TCVN3 table.
    [Fact]
    public async Task PrintText_FarsiAndVietnameseEncoders()
    {
        byte[] farsi = await Sent(async p =>
        {
            Assert.Equal(0, await p.setCharacterset((int)MPosCodePage.MPOS_CODEPAGE_FARSI_II));
            return await p.printText("سلام", null);
        });
        // ESC t 1B appears twice: setCharacterset sends it, and printText sends it again before
        // the text.
        Assert.Equal(B(0x1B, 0x74, 0x1B, 0x1B, 0x74, 0x1B).Concat(MPosCharacterEncoder.getFarsiEncodingData("سلام", MPosCodePage.MPOS_CODEPAGE_FARSI_II)), farsi);

        byte[] vietnamese = await Sent(async p =>
        {
            // setTextEncoding sends nothing itself, so only printText's ESC t 49 is captured.
            Assert.Equal(0, p.setTextEncoding((int)MPosCodePage.MPOS_CODEPAGE_TCVN));
            return await p.printText("đ", null);
        });
        Assert.Equal(B(0x1B, 0x74, 49, 0xAE, 0), vietnamese);   // the TCVN3 encoder ends its text with NUL
    }

    [Fact]
    public async Task SetInternationalCharacterset_SendsEscR()
    {
        Assert.Equal(B(0x1B, 0x52, 2), await Sent(p => p.setInternationalCharacterset((int)MPosICS.MPOS_ICS_GERMANY)));
        Assert.Empty(await Sent(p => p.setInternationalCharacterset(99), 1004));
    }

    [Fact]
    public async Task Print1DBarcode_Code128SubsetC()
    {
        // Subset C packs "123456" into 12 34 56, so the GS k length is 5: '{', 'C' and three
        // pairs.
        Assert.Equal(B(0x1B, 0x61, 1, 0x1D, 0x77, 2, 0x1D, 0x68, 80, 0x1D, 0x48, 2, 0x1D, 0x66, 0, 0x1D, 0x6B, 73, 5, '{', 'C', 12, 34, 56),
            await Sent(p => p.print1DBarcode("{C123456", (int)MPos1dCodeType.MPOS_BARCODE_CODE128, 2, 80, 1, 2)));
        // An unknown symbology is rejected with 1004 before anything is sent.
        Assert.Empty(await Sent(p => p.print1DBarcode("123", 105, 2, 80, 1, 2), 1004));
    }

    [Fact]
    public async Task PrintQRCode_Model2()
    {
        // Each store length counts the data plus 3 bytes, so "ABC" gives 6 0.
        Assert.Equal(B(0x1D, 0x28, 0x6B, 4, 0, 0x31, 0x41, 0x32, 0, 0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x43, 4, 0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x45, 0x31,
                0x1B, 0x61, 1, 0x1D, 0x28, 0x6B, 6, 0, 0x31, 0x50, 0x30, 'A', 'B', 'C', 0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x51, 0x30),
            await Sent(p => p.printQRCode("ABC", (int)MPos2dCodeType.MPOS_BARCODE_QRCODE_MODEL2, 1, 4, (int)MPosQRCodeECCLevel.MPOS_QR_CODE_ECC_LEVEL_M)));
    }

    [Fact]
    public async Task PrintPDF417_SetsSymbolThenStoresAndPrints()
    {
        // The arguments 2, 5, 3 and 4 go out in that order in functions 41 to 44. "PDF" again
        // gives a store length of 6.
        Assert.Equal(B(0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x41, 2, 0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x42, 5, 0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x43, 3,
                0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x44, 4, 0x1D, 0x28, 0x6B, 4, 0, 0x30, 0x45, 0x30, 0x31, 0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x46, 1,
                0x1B, 0x61, 0, 0x1D, 0x28, 0x6B, 6, 0, 0x30, 0x50, 0x30, 'P', 'D', 'F', 0x1D, 0x28, 0x6B, 3, 0, 0x30, 0x51, 0x30),
            await Sent(p => p.printPDF417("PDF", (int)MPos2dCodeType.MPOS_BARCODE_PDF417_SIMPLIFIED, 0, 2, 5, 3, 4, (int)MPosPDF417ECCLevel.ERR_CORR_1)));
    }

    [Fact]
    public async Task PrintBitmapFile_BothOverloads()
    {
        string png = HalfBlackPng();
        // Brightness 50 and 128 give the same raster because the image is pure black and white.
        // The alignment argument reaches ESC a.
        Assert.Equal(HalfBlackRaster(0), await Sent(p => p.printBitmapFile(png, 16, 0, 50, false, false)));
        Assert.Equal(HalfBlackRaster(1), await Sent(p => p.printBitmapFile(png, 16, 1, 128, 0, 0)));
    }

    // The RLE command: GS v 0 m=1, the image size, the length of the data, PackBits rows.
    [Fact]
    public async Task PrintBitmapFile_Compressed_IsPackBits()
    {
        string png = HalfBlackPng();
        // Each row is 01 FF 00, a PackBits literal of 2 bytes. 2 rows × 3 bytes give the length 6,
        // sent as 4 little-endian bytes.
        Assert.Equal(B(0x1B, 0x61, 0, 0x1D, 0x76, 0x30, 1, 2, 0, 2, 0, 6, 0, 0, 0, 1, 0xFF, 0, 1, 0xFF, 0, 0x1B, 0x61, 0),
            await Sent(p => p.printBitmapFile(png, 16, 0, 50, false, true)));
    }

    [Fact]
    public async Task PrintBitmap_WriteableBitmapAndBitmapImage()
    {
        var bitmap = new WriteableBitmap(16, 2);
        using (var pixels = bitmap.PixelBuffer.AsStream())
            for (int i = 0; i < 32; i++) pixels.Write(i % 16 < 8 ? B(0, 0, 0, 0xFF) : B(0xFF, 0xFF, 0xFF, 0xFF));
        Assert.Equal(HalfBlackRaster(2), await Sent(p => p.printBitmap(bitmap, 16, 2, 50, false, false)));

        var image = new BitmapImage(new Uri(HalfBlackPng()));
        Assert.Equal(HalfBlackRaster(0), await Sent(p => p.printBitmap(image, 16, 0, 128, 0, 0)));
        // LZMA: GS v 0 m=2, the image size, the data length, then the .lzma header (lc 3 lp 0 pb 2, 64 KiB, 4 bytes unpacked)
        byte[] lzma = await Sent(p => p.printBitmap(image, 16, 0, 128, 0, 2));
        Assert.Equal(B(0x1B, 0x61, 0, 0x1D, 0x76, 0x30, 2, 2, 0, 2, 0), lzma.Take(11).ToArray());
        // Bytes 11 to 14 hold the compressed length, which is left unchecked.
        Assert.Equal(B(0x5D, 0, 0, 1, 0, 4, 0, 0, 0, 0, 0, 0, 0), lzma.Skip(15).Take(13).ToArray());
    }

    // Each page is rendered and printed as a raster image; the caller's PDF file is left in place.
    [Fact]
    public async Task PrintPdfFile_BothOverloads_KeepTheFile()
    {
        string pdf = HalfBlackPdf();
        byte[] sent = await Sent(async p =>
        {
            Assert.Equal(0, await p.setPDFLicenseKey("key"));
            return await p.printPdfFile(pdf, 0, 0, 96, 0, 50, false, false);
        });
        // 96 dots make 12 bytes a row over 48 rows. The first row is 6 bytes of FF, then 6 of 00.
        Assert.Equal(B(0x1B, 0x61, 0, 0x1D, 0x76, 0x30, 0, 12, 0, 48, 0, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0, 0, 0, 0, 0, 0), sent.Take(23).ToArray());
        Assert.True(File.Exists(pdf));
        byte[] rle = await Sent(p => p.printPdfFile(pdf, 0, 0, 96, 0, 128, 0, 1));
        // Skip(3) passes over the ESC a n that comes before GS v 0.
        Assert.Equal(B(0x1D, 0x76, 0x30, 1, 12, 0, 48, 0), rle.Skip(3).Take(8).ToArray());
    }

    // Full and partial cuts are both GS V: m 0 full, 1 partial; with feed, 65 (A) full, 66 (B) partial.
    [Theory]
    [InlineData(true, true, 0x41)]
    [InlineData(true, false, 0x42)]
    [InlineData(false, true, 0x00)]
    [InlineData(false, false, 0x01)]
    public async Task CutPaper_SendsGsV(bool feed, bool fullCut, int m)
    {
        Assert.Equal(B(0x1D, 0x56, m, 0), await Sent(p => p.cutPaper(feed, fullCut)));
    }

    [Fact]
    public async Task OpenDrawer_SendsEscP()
    {
        Assert.Equal(B(0x1B, 0x70, 0, 0x32, 0xC8), await Sent(p => p.openDrawer(0, 0x32, 0xC8)));
    }

    // Automatic status back from the hub: each bit the printer reports reaches statusUpdateEvent once
    // ASB is on, and checkPrinterStatus returns it.
    [Theory]
    [InlineData(0x30, 0x00, 0x0C, 0x01u)]   // cover open (paper end not reported with it)
    [InlineData(0x10, 0x00, 0x0C, 0x02u)]   // paper end
    [InlineData(0x10, 0x00, 0x03, 0x04u)]   // paper near end
    [InlineData(0x10, 0x01, 0x00, 0x40u)]   // cutter error
    [InlineData(0x10, 0x20, 0x00, 0x80u)]
    public async Task StatusUpdate_FromHub(int b0, int b1, int b2, uint status)
    {
        using var hub = new LoopbackHub();
        var printer = await Open(hub);
        var statuses = new List<uint>();
        printer.statusUpdateEvent += s => { lock (statuses) statuses.Add(s); };
        Assert.Equal(0, await printer.asbEnable(true));
        hub.Send(Id, B(b0, b1, b2, 0x0F));
        // Polls for up to 100 × 20 ms = 2 s.
        for (int i = 0; i < 100 && !statuses.Contains(status); i++) await Task.Delay(20);
        // The event reports 0 when ASB is enabled, before the pushed status arrives.
        Assert.Equal(new[] { 0u, status }, statuses.ToArray());
        Assert.Equal(status, await printer.checkPrinterStatus());
        await printer.closeService();
    }

    [Fact]
    public async Task CheckBattStatus_ReadsTheBatteryLevel()
    {
        using var hub = new LoopbackHub();
        var printer = await Open(hub);
        // Registered after Open so that it answers only the battery query.
        hub.Reply(Id, B(0x1D, 0x49, 0x62), Encoding.ASCII.GetBytes("7E1\0BATTERY"));
        Assert.Equal(16u, await printer.checkBattStatus());
        Assert.True(await hub.WaitFor(Id, B(0x1D, 0x49, 0x62, 0x1D, 0x49, 0x42)));
        await printer.closeService();
    }

    // Before openService and after closeService there is no connection to ask.
    [Fact]
    public async Task CheckBattStatus_NotOpen_Returns1002()
    {
        var printer = (MPosControllerPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_PRINTER);
        Assert.Equal(1002u, await printer.checkBattStatus());
        using var hub = new LoopbackHub();
        printer = await Open(hub);
        await printer.closeService();
        Assert.Equal(1002u, await printer.checkBattStatus());
    }

    // A reply that ends with the 37 45 marker holds no level: the read fails (1000) and does not throw.
    [Fact]
    public async Task CheckBattStatus_MarkerAtTheEnd_Fails()
    {
        using var hub = new LoopbackHub();
        var printer = await Open(hub);
        hub.Reply(Id, B(0x1D, 0x49, 0x62), Encoding.ASCII.GetBytes("ABCDEFGHI7E"));
        Assert.Equal(1000u, await printer.checkBattStatus());
        await printer.closeService();
    }

    [Fact]
    public async Task GetFirmwareVersion_ReadsToTheFirstNul()
    {
        using var hub = new LoopbackHub();
        var printer = await Open(hub);
        hub.Reply(Id, B(0x1D, 0x49, 0x41), Encoding.ASCII.GetBytes("V02.01\0"));
        string version = null;
        Assert.Equal(0, await printer.getFirmwareVersion(v => version = v));
        Assert.Equal("V02.01", version);
        await printer.closeService();
    }

    // What a transaction stores is measured by getPrintBufferSize; clearPrintBuffer sends it in one frame and empties it.
    [Fact]
    public async Task PrintBuffer_SizeAndClear()
    {
        using var hub = new LoopbackHub();
        var printer = await Open(hub);
        int size = -1, cleared = -1;
        Assert.Equal(0, await printer.setTransaction(1));
        Assert.Equal(0, await printer.printText("AB", null));
        Assert.Equal(0, await printer.getPrintBufferSize(s => size = s));
        // 3 + 2 is ESC t 0x10 plus "AB".
        Assert.Equal(3 + 2, size);
        Assert.Equal(0, await printer.clearPrintBuffer(r => cleared = r));
        Assert.Equal(0, cleared);
        // Waits on the raw bytes because Received joins payloads and cannot show that the buffer
        // went out as one frame.
        Assert.True(await hub.WaitFor(-1, LoopbackHub.Frame(Id, B(0x1B, 0x74, 0x10, 'A', 'B'))));
        Assert.Equal(0, await printer.getPrintBufferSize(s => size = s));
        Assert.Equal(0, size);
        await printer.closeService();
    }

    // Page mode stores everything (area, direction, position, text, line, box) and sends it with FF when it ends.
    [Fact]
    public async Task PageMode_StoresUntilItEnds()
    {
        using var hub = new LoopbackHub();
        var printer = await Open(hub);
        int before = hub.Received(Id).Length;
        Assert.Equal(0, await printer.setPagemode(1));
        // In ESC W, 384 = 0x180 goes out as 80 01 and 200 as C8 00, little-endian.
        Assert.Equal(0, printer.setPagemodePrintArea(0, 0, 384, 200));
        Assert.Equal(0, printer.setPagemodeDirection(0));
        Assert.Equal(1004, printer.setPagemodeDirection(9));
        // Position 10, 20 goes out as ESC $ 10 0 and GS $ 40 0, with the vertical value doubled.
        Assert.Equal(0, printer.setPagemodePosition(10, 20));
        Assert.Equal(0, await printer.printText("Hi", null));
        // A 16-dot line is sent as a 2-byte, 1-row raster of FF FF at position 0, 0.
        Assert.Equal(0, await printer.printLine(0, 0, 15, 0, 1));
        // An 8 × 8 box becomes 8 one-byte rows: FF, six rows of 81, then FF.
        Assert.Equal(0, await printer.printBox(0, 0, 7, 7, 1));
        await Task.Delay(100);
        // Nothing reaches the device while page mode is on.
        Assert.Equal(before, hub.Received(Id).Length);

        Assert.Equal(0, await printer.setPagemode(0));
        var expected = B(0x1B, 0x4C, 0x1B, 0x57, 0, 0, 0, 0, 0x80, 1, 200, 0, 0x1B, 0x54, 0, 0x1B, 0x24, 10, 0, 0x1D, 0x24, 40, 0,
            0x1B, 0x74, 0x10, 'H', 'i',
            0x1B, 0x24, 0, 0, 0x1D, 0x24, 0, 0, 0x1D, 0x76, 0x30, 0, 2, 0, 1, 0, 0xFF, 0xFF,
            0x1B, 0x24, 0, 0, 0x1D, 0x24, 0, 0, 0x1D, 0x76, 0x30, 0, 1, 0, 8, 0, 0xFF, 0x81, 0x81, 0x81, 0x81, 0x81, 0x81, 0xFF, 0x0C);
        Assert.True(await hub.WaitFor(Id, expected));
        Assert.Equal(expected, hub.Received(Id).Skip(before).ToArray());

        // Once page mode has ended, page-mode calls throw instead of returning a code.
        Assert.Throws<Exception>(() => printer.setPagemodePosition(0, 0));
        await Assert.ThrowsAsync<Exception>(() => printer.printLine(0, 0, 1, 1, 1));
        await printer.closeService();
    }

    // A transaction stores what is printed and sends it when it ends.
    [Fact]
    public async Task SetTransaction_StoresUntilItEnds()
    {
        byte[] sent = await Sent(async p =>
        {
            // 5 is rejected with 1004 and opens no transaction.
            Assert.Equal(1004, await p.setTransaction(5));
            Assert.Equal(0, await p.setTransaction(1));
            Assert.Equal(0, await p.printText("T", null));
            Assert.Equal(0, await p.cutPaper(true, true));
            return await p.setTransaction(0);
        });
        // Nothing is sent before setTransaction(0). Then the text and the feed-and-full cut go out
        // together.
        Assert.Equal(B(0x1B, 0x74, 0x10, 'T', 0x1D, 0x56, 0x41, 0), sent);
    }

    [Fact]
    public async Task DirectIO_ReplyReachesDataEvent()
    {
        using var hub = new LoopbackHub();
        var printer = await Open(hub);
        var received = new List<byte[]>();
        printer.dataEvent += d => { lock (received) received.Add(d); };
        hub.Reply(Id, B(0x10, 0x04, 0x01), B(0x16));
        Assert.Equal(0, await printer.directIO(B(0x10, 0x04, 0x01)));
        // Polls for up to 150 × 20 ms = 3 s.
        for (int i = 0; i < 150 && received.Count == 0; i++) await Task.Delay(20);
        Assert.Equal(new[] { B(0x16) }, received);
        await printer.closeService();
    }

    /// <summary>
    /// These file paths do not exist. 1002 is still expected, so the open check comes before any
    /// file access.
    /// </summary>
    public static IEnumerable<object[]> Calls() => new Func<MPosControllerPrinter, Task<int>>[]
    {
        p => p.printText("A", null), p => p.cutPaper(true, true), p => p.openDrawer(0, 50, 200), p => p.printQRCode("A", 205, 0, 4, 'M'),
        p => p.print1DBarcode("1", 110, 2, 80, 0, 0), p => p.setPagemode(1), p => p.setTransaction(1), p => p.directIO(B(1)),
        p => p.getFirmwareVersion(null), p => p.getPrintBufferSize(null), p => p.clearPrintBuffer(null), p => p.asbEnable(true),
        p => p.printBitmapFile("none.png", 16, 0, 50, false, false), p => p.printPdfFile("none.pdf", 0, 0, 96, 0, 50, false, false),
        p => Task.FromResult(p.setPagemodePosition(0, 0)), p => Task.FromResult(p.setTextEncoding(1252)),
    }.Select(c => new object[] { c });

    // Every call on a printer that is not open answers MPOS_FAIL_NO_OPEN.
    [Theory]
    [MemberData(nameof(Calls))]
    public async Task NotOpen_Returns1002(Func<MPosControllerPrinter, Task<int>> call)
    {
        var printer = (MPosControllerPrinter)new MPosDeviceFactoryImplementation().createDevice(MPosDeviceType.MPOS_DEVICE_PRINTER);
        Assert.Equal(1002, await call(printer));
    }

    // Alef takes its final form after a letter that joins it (pe, and the Arabic kaf and yeh as their Farsi
    // twins) and stays isolated after one that does not (zal, vav), in both Farsi code pages; the Farsi comma
    // stays a comma; FARSI ends the line with LF.
    [Theory]
    [InlineData(MPosCodePage.MPOS_CODEPAGE_FARSI_II, "\u0648\u0627", new[] { 0x90, 0xF8 })]
    [InlineData(MPosCodePage.MPOS_CODEPAGE_FARSI_II, "\u0630\u0627", new[] { 0x90, 0xA3 })]
    [InlineData(MPosCodePage.MPOS_CODEPAGE_FARSI, "\u067E\u0627", new[] { 0x91, 0x95, 0x0A })]
    [InlineData(MPosCodePage.MPOS_CODEPAGE_FARSI_II, "\u0643\u0627", new[] { 0x91, 0xEE })]
    [InlineData(MPosCodePage.MPOS_CODEPAGE_FARSI, "\u064A\u0627", new[] { 0x91, 0xFE, 0x0A })]
    [InlineData(MPosCodePage.MPOS_CODEPAGE_FARSI, "\u060C", new[] { 0x8A, 0x0A })]
    public async Task PrintText_FarsiAlefJoinsOnlyAJoiningLetter(MPosCodePage codePage, string text, int[] encoded)
    {
        byte[] sent = await Sent(async p =>
        {
            Assert.Equal(0, await p.setCharacterset((int)codePage));
            return await p.printText(text, null);
        });
        Assert.Equal(B(0x1B, 0x74, 0x1B, 0x1B, 0x74, 0x1B).Concat(B(encoded)), sent);
    }
}
