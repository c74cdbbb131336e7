/*
 * Adds a printer to the shared controller contract. It prints text, lines, boxes, 1D, QR and
 * PDF417 barcodes, bitmaps and PDF page ranges. It also checks printer and battery status, sets
 * character sets and encoding, cuts paper, lays out page mode, queries the buffer, and opens a
 * drawer.
 */
using System;
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    public interface MPosControllerPrinter : MPosControllerDevices
    {
        /// <summary>
        /// attribute defaults to null; the string and byte[] overloads take the same optional
        /// MPosFontAttribute.
        /// </summary>
        Task<int> printText(string data, MPosFontAttribute attribute = null);
        Task<int> printText(byte[] data, MPosFontAttribute attribute = null);
        Task<int> printLine(int x1, int y1, int x2, int y2, int thickness);
        Task<int> printBox(int left, int top, int right, int bottom, int thickness);
        /// <summary>
        /// symbology, alignment and textPosition are ints, so members of MPos1dCodeType,
        /// MPosAlignment and MPosBarcodeTextPosition need an explicit cast.
        /// </summary>
        Task<int> print1DBarcode(string data, int symbology, int width, int height, int alignment, int textPosition);
        Task<int> printQRCode(string data, int model, int alignment, int moduleSize, int eccLevel);
        Task<int> printPDF417(string data, int symbology, int alignment, int columnNumber, int rowNumber, int moduleWidth, int moduleHeight, int eccLevel);
        Task<uint> checkPrinterStatus();
        Task<uint> checkBattStatus();
        Task<int> setInternationalCharacterset(int internationalCharacterset);
        int setTextEncoding(int textEncoding);
        Task<int> setCharacterset(int characterset);
        Task<int> setPDFLicenseKey(string key);
        Task<int> asbEnable(bool enable);
        Task<int> cutPaper(bool feed, bool fullCut);
        /// <summary>
        /// As with the other image calls, overloads are told apart by brightness with bool flags
        /// versus threshold with int types; none have defaults.
        /// </summary>
        Task<int> printBitmapFile(string path, int width, int alignment, int brightness, bool isDithering, bool isCompress);
        Task<int> printBitmapFile(string path, int width, int alignment, int threshold, int ditheringType, int compressType);
        Task<int> printBitmap(object platformImage, int width, int alignment, int brightness, bool isDithering, bool isCompress);
        Task<int> printBitmap(object platformImage, int width, int alignment, int threshold, int ditheringType, int compressType);
        /// <summary>
        /// Only this page mode call is async; the area, direction and position setters return int
        /// directly.
        /// </summary>
        Task<int> setPagemode(int pageMode);
        int setPagemodePrintArea(int x, int y, int width, int height);
        int setPagemodeDirection(int direction);
        int setPagemodePosition(int x, int y);
        Task<int> getFirmwareVersion(Action<string> versionDelegate);
        Task<int> getPrintBufferSize(Action<int> bufferSizeDelegate);
        Task<int> clearPrintBuffer(Action<int> clearBufferResultDelegate);
        Task<int> printPdfFile(string filePath, int startPage, int endPage, int width, int alignment,
            int brightness, bool isDithering, bool isCompress);
        Task<int> printPdfFile(string filePath, int startPage, int endPage, int width, int alignment,
            int threshold, int ditheringType, int compressType);
        Task<int> openDrawer(int pinNumber, int onTimePulse, int offTimePulse);
    }
}
