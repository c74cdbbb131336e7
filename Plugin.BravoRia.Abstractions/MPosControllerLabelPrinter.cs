/*
 * Adds a label printer to the shared controller contract. It covers media and print settings, and
 * drawing text, many barcode symbologies, blocks, circles, images and PDF pages at x/y positions.
 * It also prints the buffer or raw bytes, answers printer queries through callbacks, and sets up
 * and writes RFID. Parameters are plain ints, chars and bools, not the enums of this namespace, so
 * enum members must be cast explicitly to pass them.
 */
using System;
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    public interface MPosControllerLabelPrinter : MPosControllerDevices
    {
        Task<int> setPrintingType(char printingType);
        Task<int> setMargin(int horizontalMargin, int verticalMargin);
        /// <summary>
        /// stepQuantity defaults to 0 when only the enable flag is given.
        /// </summary>
        Task<int> setBackFeedOption(bool bEnable, int stepQuantity = 0);
        Task<int> setLength(int labelLength, int gapLength, char mediaType, int offsetLength);
        Task<int> setWidth(int labelWidth);
        Task<int> setBufferMode(bool doubleBufferEnable);
        Task<int> setDensity(int density);
        Task<int> setSpeed(int speed);
        Task<int> setOrientation(char orientation);
        Task<int> setOffset(int offset);
        Task<int> setCuttingPosition(int cuttingPosition);
        /// <summary>
        /// period defaults to 1 when only the enable flag is given.
        /// </summary>
        Task<int> setAutoCutter(bool enable, int period = 1);
        /// <summary>
        /// Returns int directly, not a Task, unlike every other setter in this interface.
        /// </summary>
        int setTextEncoding(int textEncoding);
        /// <summary>
        /// Takes both the character set and the international set in one call. The printer
        /// interface splits them into setCharacterset and setInternationalCharacterset.
        /// </summary>
        Task<int> setCharacterset(int charset, int internationalCharset);
        Task<int> setPDFLicenseKey(string key);
        /// <summary>
        /// Returns a uint status word, the same type that statusUpdateEvent delivers.
        /// </summary>
        Task<uint> checkPrinterStatus();
        Task<int> printRawData(byte[] data);
        /// <summary>
        /// The copy count is given only here; no draw call takes one.
        /// </summary>
        Task<int> printBuffer(int numberOfCopies);
        Task<int> drawTextDeviceFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool rightToLeft, int alignment);
        /// <summary>
        /// Same parameters as drawTextDeviceFont, plus an italic flag between bold and rightToLeft.
        /// </summary>
        Task<int> drawTextVectorFont(string data, int xPos, int yPos, char fontSelection, int fontWidth, int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool italic, bool rightToLeft, int alignment);
        /// <summary>
        /// hri is an int here and in the Code49, MSI and Plessey calls, but a bool in the PDF417
        /// and IMB calls.
        /// </summary>
        Task<int> drawBarcode1D(string data, int xPos, int yPos, int barcodeType, int widthNarrow, int widthWide, int height, int hri, int quietZoneWidth, int rotation);
        Task<int> drawBarcodeMaxiCode(string data, int xPos, int yPos, int mode);
        Task<int> drawBarcodePDF417(string data, int xPos, int yPos, int maximumRowCount, int maximumColumnCount, int errorCorrectionLevel, int dataCompressionMethod, bool hri, int barcodeOriginPoint, int moduleWidth, int barHeight, int rotation);
        Task<int> drawBarcodeQRCode(string data, int xPos, int yPos, int size, int model, int errorCorrectionLevel, int rotation);
        Task<int> drawBarcodeDataMatrix(string data, int xPos, int yPos, int size, bool reverse, int rotation);
        Task<int> drawBarcodeAztec(string data, int xPos, int yPos, int size, bool extendedChannel, int errorCorrectionLevel, bool menuSymbol, int numberOfSymbols, string optionalID, int rotation);
        Task<int> drawBarcodeCode49(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, int hri, int startingMode, int rotation);
        /// <summary>
        /// mode is a char. MPosLabelCodaBlockMode members hold 'A', 'E' and 'F' but have an int
        /// underlying type, so cast a member to char to pass it.
        /// </summary>
        Task<int> drawBarcodeCodaBlock(string data, int xPos, int yPos, int widthNarrow, int widthWide, int height, bool securityLevel, int numberOfCharactersPerRow, char mode, int numberOfRowToEncode);
        Task<int> drawBarcodeMicroPDF(string data, int xPos, int yPos, int moduleWidth, int moduleHeight, int mode, int rotation);
        Task<int> drawBarcodeIMB(string data, int xPos, int yPos, bool hri, int rotation);
        Task<int> drawBarcodeMSI(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int checkDigitSelection, bool printCheckDigit, int hri, int rotation);
        Task<int> drawBarcodePlessey(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, bool printCheckDigit, int hri, int rotation);
        Task<int> drawBarcodeTLC39(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int rowHeightOfMicroPDF417, int narrowWidthOfMicroPDF417, int rotation);
        Task<int> drawBarcodeRSS(string data, int xPos, int yPos, int barcodeType, int magnification, int separatorHeight, int barcodeHeight, int segmentWidth, int rotation);
        /// <summary>
        /// The default option 'B' equals MPosLabelBlock's box member. To pass one of the other
        /// modes, cast that member to char.
        /// </summary>
        Task<int> drawBlock(int startPosX, int startPosY, int endPosX, int endPosY, char option = 'B', int thickness = 2);
        /// <summary>
        /// sizeSelection is an int; MPosLabelCircle supplies the values 1 to 6 under their size
        /// names.
        /// </summary>
        Task<int> drawCircle(int startPosX, int startPosY, int sizeSelection, int multiplier);
        /// <summary>
        /// The two overloads differ only in the types of their last three arguments. This one takes
        /// brightness with bool dithering and compression flags; the other takes threshold with int
        /// dithering and compress types. Passing bools selects this one.
        /// </summary>
        Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width,
            int brightness = 50, bool isDithering = true, bool isCompress = true);
        /// <summary>
        /// threshold defaults to 128, and compressType defaults to 1, which is the value
        /// MPosLabelCompressType gives RLE.
        /// </summary>
        Task<int> drawImageFile(string filePath, int startPosX, int startPosY, int width,
            int threshold = 128, int ditheringType = 1, int compressType = 1);

        /// <summary>
        /// The image is typed object, so any platform bitmap passes without a cast; the overloads
        /// are told apart as for drawImageFile.
        /// </summary>
        Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width,
            int brightness = 50, bool isDithering = true, bool isCompress = true);
        Task<int> drawImage(object bitmapSrc, int startPosX, int startPosY, int width,
            int threshold = 128, int ditheringType = 1, int compressType = 1);

        /// <summary>
        /// Has no defaults, so all seven arguments, including both bool flags, must be given.
        /// </summary>
        Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width, int brightness, bool isDithering, bool isCompress);
        /// <summary>
        /// Unlike the int-typed drawImage overload, this one names its fifth argument brightness,
        /// with a default of 50.
        /// </summary>
        Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width,
            int brightness = 50, int ditheringType = 1, int compressType = 1);

        /// <summary>
        /// Draws the single page chosen by pageNumber, using threshold with int dithering and
        /// compress types; no bool-flag form exists.
        /// </summary>
        Task<int> drawPDFFile(string filePath, int xPos, int yPos, int width, int pageNumber, int threshold, int ditheringType, int compressType);
        /// <summary>
        /// The version text is handed to versionDelegate; the task's int is a separate result.
        /// </summary>
        Task<int> getFirmwareVersion(Action<string> versionDelegate);
        Task<int> getModelName(Action<string> modelDelegate);
        /// <summary>
        /// item selects what is asked for, and the answer is handed to infoDelegate as a string.
        /// </summary>
        Task<int> getPrinterInformation(int item, Action<string> infoDelegate);
        Task<int> setupRFID(int rfidType, int numberOfRetries, int numberofLabel, int radioPower);
        Task<int> calibrateRFID();
        Task<int> setRFIDPosition(int transPosition);
        /// <summary>
        /// data is a string sent with an explicit dataLength, starting at startingBlockNumber.
        /// </summary>
        Task<int> writeRFID(int dataType, int startingBlockNumber, int dataLength, String data);
        Task<int> setRFIDPassword(string oldAccessPwd, string oldKillPwd, string newAccessPwd, string newKillPwd);
        Task<int> lockRFID();
        /// <summary>
        /// fieldSizes is a single string, given together with totalSize.
        /// </summary>
        Task<int> setEPCDataStructure(int totalSize, string fieldSizes);
    }
}
