/*
 * Builds raw printer command byte sequences and sends them over the shared `_MPosConnection` for
 * the device in `DeviceID`, covering two jobs: printing a PDF417 barcode from string data, and
 * printing pages of a PDF file as bitmaps. Both entry points first check that the printer is open
 * and has a connection, and otherwise return `MPOS_FAIL_NO_OPEN` without sending anything. The
 * barcode path fills a fixed settings template, appends the encoded data and a print block, then
 * writes everything in one call. The PDF path renders each chosen page to an image and hands it to
 * `printBitmap`. `printPdf` is a thin wrapper over `printPdfFile` with fixed brightness.
 */
namespace Plugin.BravoRia
{
  using Plugin.BravoRia.Abstractions;
  using System;
  using System.Diagnostics.CodeAnalysis;
  using System.IO;
  using System.Runtime.InteropServices.WindowsRuntime;
  using System.Text;
  using System.Threading.Tasks;
  using Windows.Data.Pdf;
  using Windows.Devices;
  using Windows.Foundation;
  using Windows.Graphics.Imaging;
  using Windows.Storage;
  using Windows.Storage.Streams;
  using Windows.UI.Xaml.Media.Imaging;

  /// <summary>
  /// Implementation for MPosControllerPrinter and MPosControllerDevices.
  /// </summary>
  internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
  {
    /// <summary>
    /// 印刷 symbology 設定指定の QR Code／PDF417
    /// </summary>
    /// <param name="symbology">シンボル種別</param>
    /// <param name="alignment">配置</param>
    /// <param name="eccLevel">誤り訂正レベル（PDF417）</param>
    /// <param name="columnNumber">列数（PDF417）</param>
    /// <param name="rowNumber">行数（PDF417）</param>
    /// <param name="moduleWidth">バーコードの横幅（PDF417）</param>
    /// <param name="moduleHeight">モジュールサイズ（PDF417）</param>
    /// <param name="data">バーコードデータ（PDF417）</param>
    /// <returns>NaN：HResult.MPOS_FAIL_NO_OPEN, NaN：HResult.MPOS_FAIL_COMMUNICATION, NaN：HResult.MPOS_FAIL_INVALID_PARAMETER</returns>
    internal async Task<int> printPDF417(int symbology, int alignment, int eccLevel, int columnNumber, int rowNumber, int moduleWidth, int moduleHeight, string data)
    {
      // Both buffers are only assigned inside the try block below, so a failure while building
      // them is logged instead of thrown.
      byte[] barcodeCommand;
      byte[] command;

      MPosDebug.WriteLine("PrinterImplementation printPDF417 : START");

      MPosDebug.WriteLine("PrinterImplementation printPDF417 : symbology = " + symbology + ", alignment = " + alignment);
      MPosDebug.WriteLine("PrinterImplementation printPDF417 : columnNumber = " + columnNumber + ", rowNumber = " + rowNumber);
      MPosDebug.WriteLine("PrinterImplementation printPDF417 : moduleWidth = " + moduleWidth + ", moduleHeight = " + moduleHeight);
      MPosDebug.WriteLine("PrinterImplementation printPDF417 : eccLevel = " + eccLevel);

      // Checked before any buffer is built, so a closed printer returns at once without touching
      // the connection.
      if (this.IsOpen == false || this._MPosConnection == null)
      {
        MPosDebug.WriteLine("PrinterImplementation printPDF417 : MPOS_FAIL_NO_OPEN");
        MPosDebug.WriteLine("PrinterImplementation printPDF417 : END");
        return HResult.MPOS_FAIL_NO_OPEN;
      }

      // マルチバイト文字の送信データを作成
      byte[] dataBuffer = new byte[] { 0x1d, 0x28, 0x6b, 0x00, 0x00, 0x30, 0x50, 0x30 };
      // This fixed block is appended after the barcode data, so it always follows the data in the
      // final command.
      byte[] printSymbolBuffer = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x51, 0x30 };
      // Settings template made of several 8-byte blocks plus one 9-byte block and a final 3-byte
      // block, 52 bytes in all. The code overwrites the last byte of the blocks at indexes 7, 15,
      // 23 and 31, the last byte of the 9-byte block at index 40, index 48, and the final byte for
      // alignment.
      byte[] byteString = new byte[] { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x41, 0x00,
                                         0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x42, 0x00,
                                         0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x43, 0x03,
                                         0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x44, 0x03,
                                         0x1d, 0x28, 0x6b, 0x04, 0x00, 0x30, 0x45, 0x30, 0x30,
                                         0x1d, 0x28, 0x6b, 0x03, 0x00, 0x30, 0x46, 0x00,
                                         0x1b, 0x61, 0x00 };

      // Only the two PDF417 kinds are accepted; any other symbology returns
      // `MPOS_FAIL_INVALID_PARAMETER` before anything is written.
      switch ((MPos2dCodeType)symbology)
      {
        case MPos2dCodeType.MPOS_BARCODE_PDF417:
          byteString[48] = 0x00;
          break;
        case MPos2dCodeType.MPOS_BARCODE_PDF417_SIMPLIFIED:
          byteString[48] = 0x01;
          break;
        default:
          MPosDebug.WriteLine("PrinterImplementation printPDF417 : MPOS_FAIL_INVALID_PARAMETER");
          MPosDebug.WriteLine("PrinterImplementation printPDF417 : END");
          return HResult.MPOS_FAIL_INVALID_PARAMETER;
      }

      byteString[7] = (byte)columnNumber;
      if (byteString[7] < 0)
      {
        byteString[7] = 0;
      }
      else if (byteString[7] > 30)
      {
        byteString[7] = 30;
      }

      byteString[15] = (byte)rowNumber;
      if (byteString[15] < 3)
      {
        byteString[15] = 0;
      }
      else if (byteString[15] > 90)
      {
        byteString[15] = 90;
      }

      // The module width ends up between 1 and 4 after the byte cast, e.g. 0 becomes 1 and 6
      // becomes 4.
      byteString[23] = (byte)moduleWidth;
      if (byteString[23] < 1)
      {
        byteString[23] = 1;
      }
      else if (byteString[23] > 4)
      {
        byteString[23] = 4;
      }

      // The module height ends up between 2 and 8, e.g. 1 becomes 2 and 12 becomes 8.
      byteString[31] = (byte)moduleHeight;
      if (byteString[31] < 2)
      {
        byteString[31] = 2;
      }
      else if (byteString[31] > 8)
      {
        byteString[31] = 8;
      }

      // There is no default case, so an `eccLevel` outside `ERR_CORR_0`..`ERR_CORR_8` keeps the
      // template's preset byte `0x30`, the same value as `ERR_CORR_0`.
      switch ((MPosPDF417ECCLevel)eccLevel)
      {
        case MPosPDF417ECCLevel.ERR_CORR_0:
          byteString[40] = 0x30;
          break;
        case MPosPDF417ECCLevel.ERR_CORR_1:
          byteString[40] = 0x31;
          break;
        case MPosPDF417ECCLevel.ERR_CORR_2:
          byteString[40] = 0x32;
          break;
        case MPosPDF417ECCLevel.ERR_CORR_3:
          byteString[40] = 0x33;
          break;
        case MPosPDF417ECCLevel.ERR_CORR_4:
          byteString[40] = 0x34;
          break;
        case MPosPDF417ECCLevel.ERR_CORR_5:
          byteString[40] = 0x35;
          break;
        case MPosPDF417ECCLevel.ERR_CORR_6:
          byteString[40] = 0x36;
          break;
        case MPosPDF417ECCLevel.ERR_CORR_7:
          byteString[40] = 0x37;
          break;
        case MPosPDF417ECCLevel.ERR_CORR_8:
          byteString[40] = 0x38;
          break;
      }

      // Left, center and right write 0, 1 or 2 into the last byte of the template.
      switch ((MPosAlignment)alignment)
      {
        case MPosAlignment.MPOS_ALIGNMENT_LEFT:
          byteString[byteString.Length - 1] = 0x00;
          break;
        case MPosAlignment.MPOS_ALIGNMENT_CENTER:
          byteString[byteString.Length - 1] = 0x01;
          break;
        case MPosAlignment.MPOS_ALIGNMENT_RIGHT:
          byteString[byteString.Length - 1] = 0x02;
          break;
        default:
          byteString[byteString.Length - 2] = 0x00;
          byteString[byteString.Length - 3] = 0x00;
          break;
      }

      // The length is counted in UTF-8 bytes rather than characters, so multibyte text produces a
      // longer payload than its string length.
      byte[] dataBarcode = Encoding.UTF8.GetBytes(data);
      // The payload length plus 3 is stored little-endian in two bytes, e.g. 10 data bytes give 13
      // and 0, and 300 data bytes give 303, stored as 47 and 1.
      dataBuffer[3] = (byte)((dataBarcode.Length + 3) % 256);
      dataBuffer[4] = (byte)((dataBarcode.Length + 3) / 256);
      int writeDataResult = 0;

      try
      {
        // The data block is laid out as the length header, then the data bytes, then the print
        // block.
        barcodeCommand = new byte[dataBuffer.Length + dataBarcode.Length + printSymbolBuffer.Length];
        Buffer.BlockCopy(dataBuffer, 0, barcodeCommand, 0, dataBuffer.Length);
        Buffer.BlockCopy(dataBarcode, 0, barcodeCommand, dataBuffer.Length, dataBarcode.Length);
        Buffer.BlockCopy(printSymbolBuffer, 0, barcodeCommand, dataBuffer.Length + dataBarcode.Length, printSymbolBuffer.Length);

        // The settings template is placed first, so every setting reaches the printer before the
        // data and the print block.
        command = new byte[barcodeCommand.Length + byteString.Length];
        Buffer.BlockCopy(byteString, 0, command, 0, byteString.Length);
        Buffer.BlockCopy(barcodeCommand, 0, command, byteString.Length, barcodeCommand.Length);

        // The whole command goes out in a single write with a timeout of 3000; the returned byte
        // count decides success below.
        writeDataResult = await this._MPosConnection.writeAsync(this.DeviceID, command, true, true, 3000);
      }
      catch (Exception e)
      {
        // A failed write is only logged, which leaves `writeDataResult` at 0 so the method reports
        // a communication failure.
        MPosDebug.WriteLine("PrinterImplementation printPDF417 : Exception = " + e);
      }

      MPosDebug.WriteLine("PrinterImplementation printPDF417 : written bytes = " + writeDataResult);
      MPosDebug.WriteLine("PrinterImplementation printPDF417 : END");

      // Zero or a negative count means nothing was confirmed as written.
      if (writeDataResult <= 0)
      {
        return HResult.MPOS_FAIL_COMMUNICATION;
      }

      return HResult.SUCCESS;
    }

    /// <summary>
    /// 図形印刷
    /// </summary>
    /// <param name="filePath">図形ファイル（PDF）のフルパス</param>
    /// <param name="width">印刷幅（mm）</param>
    /// <param name="alignment">配置</param>
    /// <param name="brightness">輝度(%)</param>
    /// <param name="isDithering">拡散の有無</param>
    /// <param name="isCompress">圧縮の有無</param>
    /// <param name="startPage">開始ページ</param>
    /// <param name="endPage">終了ページ</param>
    /// <returns>NaN：0, NaN：HResult.MPOS_FAIL_NO_OPEN, NaN：HResult.MPOS_FAIL_COMMUNICATION, NaN：HResult.MPOS_FAIL_INVALID_PARAMETER, NaN：HResult.MPOS_FAIL_FILE_NOT_FOUND, NaN：HResult.MPOS_FAIL_UNAUTHORIZED</returns>
    [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.Uri.#ctor(System.String)")]
    [SuppressMessage("Microsoft.Globalization", "CA2234:PassSystemUriObjectsInsteadOfStrings", MessageId = "System.Uri.#ctor(System.String)")]
    [SuppressMessage("Microsoft.Globalization", "CA1307:SpecifyStringComparison", MessageId = "System.String.Replace(System.String,System.String)")]
    internal async Task<int> printPdfFile(string filePath, int width, int alignment, int brightness, bool isDithering, bool isCompress, int startPage, int endPage)
    {
      // Starts as a communication failure and is then replaced by the result of each page sent to
      // `printBitmap`.
      int result = HResult.MPOS_FAIL_COMMUNICATION;

      MPosDebug.WriteLine("PrinterImplementation printPdfFile : START");

      if (this.IsOpen == false || this._MPosConnection == null)
      {
        MPosDebug.WriteLine("PrinterImplementation printPdfFile : MPOS_FAIL_NO_OPEN");
        MPosDebug.WriteLine("PrinterImplementation printPdfFile : END");
        return HResult.MPOS_FAIL_NO_OPEN;
      }

      MPosDebug.WriteLine("PrinterImplementation printPdfFile : filePath = " + filePath);
      MPosDebug.WriteLine("PrinterImplementation printPdfFile : width = " + width + ", alignment = " + alignment + ", brightness = " + brightness);
      MPosDebug.WriteLine("PrinterImplementation printPdfFile : isDithering = " + isDithering + ", isCompress = " + isCompress);

      // These locals are declared outside the try blocks so the `finally` blocks can dispose the
      // streams and pages they opened.
      StorageFile fileToRead = null;
      IRandomAccessStreamWithContentType readingStream = null;
      PdfDocument pdfDocument = null;
      PdfPage pdfPage = null;

      try
      {
        // A missing or inaccessible path throws here, and the outer catch turns that into a result
        // code.
        fileToRead = await StorageFile.GetFileFromPathAsync(filePath);

        readingStream = await fileToRead.OpenReadAsync();

        try
        {
          pdfDocument = await PdfDocument.LoadFromStreamAsync(readingStream);

          // Page numbers are zero-based and clamped into the document's range, e.g. with 5 pages a
          // start of -1 becomes 0, an end of -1 or 9 becomes 4, and a start of 3 with an end of 2
          // makes the start 2.
          if (0 >= startPage)
          {
            startPage = 0;
          }

          if (startPage >= pdfDocument.PageCount)
          {
            startPage = (int)(pdfDocument.PageCount - 1);
          }

          if (0 > endPage)
          {
            endPage = (int)(pdfDocument.PageCount - 1);
          }

          if (endPage >= pdfDocument.PageCount)
          {
            endPage = (int)(pdfDocument.PageCount - 1);
          }

          if (startPage > endPage)
          {
            startPage = endPage;
          }

          // Pages are printed one at a time in order, and each is fully sent before the next one
          // is rendered.
          for (uint page = (uint)startPage; page <= endPage; page++)
          {
            pdfPage = pdfDocument.GetPage(page);

            // The bitmap is first sized to the page's natural size, then loaded from the rendered
            // stream.
            WriteableBitmap bitmapImage = new WriteableBitmap((int)pdfPage.Size.Width, (int)pdfPage.Size.Height);
            InMemoryRandomAccessStream stream = new InMemoryRandomAccessStream();

            try
            {
              PdfPageRenderOptions renderOptions = new PdfPageRenderOptions();
              // The page is rendered at the requested width, and the renderer derives the height
              // from the page's proportions.
              renderOptions.DestinationWidth = (uint)width;

              await pdfPage.RenderToStreamAsync(stream, renderOptions);
              await bitmapImage.SetSourceAsync(stream);

              // The printed result of this page becomes the method's result, so after the loop it
              // holds the outcome of the last page that was attempted.
              result = await printBitmap(bitmapImage, width, alignment, brightness, isDithering, isCompress);
            }
            finally
            {
              // Runs even if rendering or printing throws, so each page and its stream are
              // released before the exception reaches the outer catch.
              if (stream != null)
              {
                stream.Dispose();
              }
              pdfPage.Dispose();
            }

            stream = null;

            // The first page that fails stops the loop, and later pages are not printed.
            if (result != HResult.SUCCESS)
            {
              MPosDebug.WriteLine("PrinterImplementation printPdfFile : printBitmap failed, break the loop");
              break;
            }

            bitmapImage = null;
          }

          pdfDocument = null;
        }
        finally
        {
          // The file stream is closed whether or not loading or printing succeeded.
          if (readingStream != null)
          {
            readingStream.Dispose();
          }
        }


        readingStream = null;
        fileToRead = null;
      }
      catch (Exception exception)
      {
        MPosDebug.WriteLine("PrinterImplementation printPdfFile : Exception Code = 0x" + exception.HResult.ToString("X2"));
        MPosDebug.WriteLine("PrinterImplementation printPdfFile : Exception = " + exception);
        MPosDebug.WriteLine("PrinterImplementation printPdfFile : END");

        // The HResult is mapped to `MPOS_FAIL_UNAUTHORIZED` here and to `MPOS_FAIL_FILE_NOT_FOUND`
        // below, matching the logged exception names; any other exception leaves `result` as it
        // was.
        if (exception.HResult == -2147024891)
        {
          result = HResult.MPOS_FAIL_UNAUTHORIZED;
          MPosDebug.WriteLine("PrinterImplementation printPdfFile : UnauthorizedAccessException");
        }

        if (exception.HResult == -2147024894)
        {
          MPosDebug.WriteLine("PrinterImplementation printPdfFile : FileNotFoundException");
          result = HResult.MPOS_FAIL_FILE_NOT_FOUND;
        }
      }

      return result;
    }

    /// <summary>
    /// 図形印刷
    /// </summary>
    /// <param name="filePath">図形ファイル（PDF）のフルパス</param>
    /// <param name="startPage">開始ページ</param>
    /// <param name="endPage">終了ページ</param>
    /// <param name="width">印刷幅（mm）</param>
    /// <param name="alignment">配置</param>
    /// <param name="ditheringType">拡散（0：なし, 1：あり※デフォルト）</param>
    /// <param name="compressType">圧縮（0：なし, 1：あり※デフォルト）</param>
    /// <returns>NaN：0, NaN：HResult.MPOS_FAIL_NO_OPEN, NaN：HResult.MPOS_FAIL_COMMUNICATION, NaN：HResult.MPOS_FAIL_INVALID_PARAMETER, NaN：HResult.MPOS_FAIL_FILE_NOT_FOUND, NaN：HResult.MPOS_FAIL_UNAUTHORIZED</returns>
    internal async Task<int> printPdf(string filePath, int startPage, int endPage, int width, int alignment, int ditheringType, int compressType)
    {
      // Brightness is fixed at 50, and any non-zero `ditheringType` or `compressType` (e.g. 2)
      // counts as true. The page range moves to the last two arguments of `printPdfFile`.
      return await this.printPdfFile(filePath, width, alignment, 50, (ditheringType == 0) ? false : true, (compressType == 0) ? false : true, startPage, endPage);
    }
  }
}
