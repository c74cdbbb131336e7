using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Text;
using System.Linq;

namespace Plugin.BravoRia
{
    internal partial class MPosDeviceLabelPrinterImplementation : MPosControllerLabelPrinter, MPosControllerDevices
    {
        #region Draw Extension.







        /// <summary>
        /// Print line command on device. The inputting base64 string is decoded. 
        /// You cannot use this function only single sheet of a order.
        /// For IMZ panel device, the printable width value is 384 pixels (3 inches).
        /// Only print when data is sent to printer by using "flush" command.
        /// Using 1 bit bitmap data.
        /// </summary>
        /// <param name="base64String"> Bitmap data that is required to encoding Base64</param>
        /// <param name="xPos">X coordinate start point.</param>
        /// <param name="yPos">Y coordinate start point.</param>
        /// <param name="width"> Rendering target image width. When it is zero,this function is disabled.</param>
        /// <param name="brightness">The integer number from 0 to 255.</param>
        /// <param name="ditheringType"> 0: No dithering, 1: Binary encoding dithering</param>
        /// <param name="compressType"> 0: No compression, 1: Score method, 2: Binary encoding, 3: Differential Binary encoding</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawImageWithBase64(string base64String, int xPos, int yPos, int width,
            int brightness = 50, int ditheringType = 1, int compressType = 1)
        {
            // Starting from the failure code lets the validation branch return it without a
            // further assignment.
            Int32 result = Common.Common.BPL_FAILURE;

            // Only null is rejected for base64String; an empty string goes on to
            // storeImageDataWithBase64. width may be zero, and brightness is passed through
            // without a range check. ditheringType accepts 0 to 2 here, and compressType accepts 0
            // to 3.
            if ((base64String == null)
              || (xPos < 0) || (xPos > 3839)
              || (yPos < 0) || (yPos > 3839)
              || (width < 0)
              || (!new Int32[] { 0, 1, 2 }.Contains(ditheringType))
              || (!new Int32[] { 0, 1, 2, 3 }.Contains(compressType)))
            {
                // result still holds BPL_FAILURE here, so rejected input returns its negation
                // rather than the -1 used by the barcode methods.
                return -result;
            }

            // Validation passed, so the value returned by storeImageDataWithBase64 is returned
            // unchanged.
            result = await storeImageDataWithBase64(base64String, xPos, yPos, width, brightness, ditheringType, compressType);

            return result;
        }

        #endregion

        #region Draw Block

        /// <summary>
        /// Print block command on device.
        /// Only print when data is sent to printer by using "flush" command.
        /// Each printer only supports some block styles. Check printer documentation for your printer to see which block styles are supported.
        /// </summary>
        /// <param name="startPosX">X coordinate start point.</param>
        /// <param name="startPosY">Y coordinate start point.</param>
        /// <param name="endPosX">X ccordinate end point.</param>
        /// <param name="endPosY">Y ccordinate end point.</param>
        /// <param name="option">B or b: Black Thick Line, X or x: White Thick Line, L or l: Black Line, S or s: White Line,
        /// D or d: Black Diagonal, E or e: White Diagonal, R or r: Black Round Corner, Q or q: White Round Corner.</param>
        /// <param name="thickness"> Illustrates thickness in dots as a value from 1 to 32767.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBlock(int startPosX, int startPosY, int endPosX, int endPosY, char option = 'B', int thickness = 2)
        {

            // Starts as BPL_FAILURE so that the validation branch reports failure.
            Int32 result = Common.Common.BPL_FAILURE;

            // Every coordinate, start and end alike, must be 0 to 3839. option is a char, so it is
            // compared by its character code against the listed integers. Repeated entries in the
            // list do not change the outcome. Rejected input returns BPL_FAILURE unchanged, not
            // negated as in drawImageWithBase64.
            if ((startPosX < 0) || (startPosX > 3839)
                || (startPosY < 0) || (startPosY > 3839)
                || (endPosX < 0) || (endPosX > 3839)
                || (endPosY < 0) || (endPosY > 3839)
                || (!new Int32[] { 75, 76, 77, 78, 79, 80, 81, 82, 72, 73, 74, 66, 67, 68, 69, 70, 71, 88, 89, 90, 113, 114, 115, 116, 117, 118, 119, 120, 101, 102, 103, 104, 105, 106, 107, 108, 98, 99, 100, 81, 82, 83, 84, 85, 86, 97, 98, 99, 84, 85, 86, 87, 88, 89, 110, 111, 112 }.Contains(option))
                || (thickness < 0) || (thickness > 32767))
            {
                return result;
            }

            // Calls the overload that takes option first. The differing parameter order keeps the
            // two drawBlock signatures distinct.
            result = await drawBlock(option, startPosX, startPosY, endPosX, endPosY, thickness);

            return result;
        }


        #endregion
        #region Draw Barcode

        /// <summary>
        /// Creates Barcode characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="barcodeType">Barcode data</param>
        /// <param name="widthNarrow">Narrow width</param>
        /// <param name="widthWide">Wide width (Width for 3 and more lines)</param>
        /// <param name="height">Barcode height. value must be from 0 to 32,767.</param>
        /// <param name="hri"> Readable HRI characters are printed in 96 (0x97), 99 (0x9a), and 101 (0x9c).</param>
        /// <param name="quietZoneWidth">Quiet Zone width: 1 to 32,767 (unit: dot). When nQuietZoneWidth is 0, the font width of HRI is adjusted.</param>
        /// <param name="rotation">Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcode1D(string data, int xPos, int yPos, int barcodeType, int widthNarrow,
            int widthWide, int height, int hri, int quietZoneWidth, int rotation)
        {
            // Enum.GetValues(...).Cast<int>() unboxes each enum value as int. That works only
            // while the enum's underlying type is int, and any other underlying type throws
            // InvalidCastException. Adding a member to MPosLabel1dCodeType or MPosLabelHRI widens
            // what this check accepts with no change here.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (!Enum.GetValues(typeof(MPosLabel1dCodeType)).Cast<int>().Contains(barcodeType))
                || (widthNarrow < 0) || (widthNarrow > 32767)
                || (widthWide < 0) || (widthWide > 32767)
                || (height < 0) || (height > 32767)
                || (!Enum.GetValues(typeof(MPosLabelHRI)).Cast<int>().Contains(hri))
                || (quietZoneWidth < 0) || (quietZoneWidth > 32767)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            // The overload takes barcodeType first, and rotation moves ahead of hri and
            // quietZoneWidth. Keep the argument order matched to that signature when editing
            // either method.
            return await drawBarcode1D(barcodeType, data, xPos, yPos, widthNarrow,
            widthWide, height, rotation, hri, quietZoneWidth);
        }

        /// <summary>
        /// Creates MaxiCode characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="mode"> A Maxi Code has two types of mode: Standard mode and Reader Programming mode.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeMaxiCode(string data, int xPos, int yPos, int mode)
        {
            // mode must be one of the MPosLabelMaxicodeMode values. data is not checked here and
            // goes to the overload as given.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (!Enum.GetValues(typeof(MPosLabelMaxicodeMode)).Cast<int>().Contains(mode)))
            {
                return -1;

            }

            // Calls the overload that takes mode first, so the two signatures stay distinct.
            return await drawBarcodeMaxiCode(mode, data, xPos, yPos);
        }

        /// <summary>
        /// Creates PDF417 Code characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="maximumRowCount">Maximum Row count</param>
        /// <param name="maximumColumnCount">Maxium column count</param>
        /// <param name="errorCorrectionLevel">Error Correction Level</param>
        /// <param name="dataCompressionMethod"> Turns on Data Compression Mode. 0: Binary mode, 1: Numerical compaction mode </param>
        /// <param name="hri"> Readable HRI characters are printed in ASCII code 95 (0x97), 98 (0x9a), and 100 (0x9c).</param>
        /// <param name="barcodeOriginPoint"> UL(Upper Left) : Prints starting from the upper left of a printing position.
        /// CENTER : Prints starting from the center at a printing position.</param>
        /// <param name="moduleWidth"> Specify the width (single) of narrow bar and the width (double) of narrow bar</param>
        /// <param name="barHeight"> Specify the bar height. value must be from 0 to 32767,</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodePDF417(string data, int xPos, int yPos, int maximumRowCount,
            int maximumColumnCount, int errorCorrectionLevel, int dataCompressionMethod, bool hri,
            int barcodeOriginPoint, int moduleWidth, int barHeight, int rotation)
        {
            // barcodeOriginPoint is an int checked against the character codes of 'U' and 'C',
            // then cast back to char for the overload. Passing 'U' works; passing 0 or 1 is
            // rejected. The row count is limited to 0 to 90, the column count to 0 to 30, and
            // moduleWidth to 0 to 255.
            if ((xPos < 0) || (xPos > 3839)
               || (yPos < 0) || (yPos > 3839)
               || (maximumRowCount < 0) || (maximumRowCount > 90)
               || (maximumColumnCount < 0) || (maximumColumnCount > 30)
               || (!new Int32[] { 0, 1, 2, 3, 4, 5, 6, 7, 8 }.Contains(errorCorrectionLevel))
               || (!new Int32[] { 0, 1 }.Contains(dataCompressionMethod))
               || (!new Int32[] { 0, 1 }.Contains(hri ? 1 : 0))
               || (!new Int32[] { 'U', 'C' }.Contains(barcodeOriginPoint))
               || (moduleWidth < 0) || (moduleWidth > 255)
               || (barHeight < 0) || (barHeight > 32767)
               || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }
            // Calls the overload that takes rotation first. Here hri stays a bool and the origin
            // point is narrowed to char.
            return await drawBarcodePDF417(rotation, data, xPos, yPos, maximumRowCount, maximumColumnCount,
                errorCorrectionLevel, dataCompressionMethod, hri, (char)barcodeOriginPoint, moduleWidth, barHeight);
        }

        /// <summary>
        /// Creates QR Code characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="size"> Specify the size (height and width) of one cell.  The value must be from 0 to 255.</param>
        /// <param name="model">nModel specifies the model.</param>
        /// <param name="errorCorrectionLevel">nErrorCorrectionLevel specifies the error correction level.</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeQRCode(string data, int xPos, int yPos, int size,
            int model, int errorCorrectionLevel, int rotation)
        {
            // model is compared by character code, so callers must pass the characters '1', 'M' or
            // '2'. The integer 1 fails, while '1' (code 49) passes. It is cast back to char for
            // the overload.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (size < 0) || (size > 255)
                || (!new Int32[] { '1', 'M', '2' }.Contains(model))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(errorCorrectionLevel))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            return await drawBarcodeQRCode(rotation, data, xPos, yPos, size, (char)model, errorCorrectionLevel);
        }

        /// <summary>
        /// Creates Data Matrix characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="size"> Specify the size (height and width) of one cell.  The value must be from 0 to 255.</param>
        /// <param name="reverse"> Change the value to true to inverse data matrix barcode.</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeDataMatrix(string data, int xPos, int yPos, int size,
            bool reverse, int rotation)
        {
            // size is 0 to 255 and rotation 0 to 3. data is not checked here, including for null.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (size < 0) || (size > 255)
                || (!new Int32[] { 0, 1 }.Contains(reverse ? 1 : 0))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            // Calls the overload that takes rotation first, with reverse forwarded as a bool.
            return await drawBarcodeDataMatrix(rotation, data, xPos, yPos, size, reverse);
        }


        /// <summary>
        /// Creates Aztec characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="size"> Specify the size (height and width) of one cell.  The value must be from 0 to 255.</param>
        /// <param name="extendedChannel">If true, extended channel (ECI) is decoded to General Purpose type.</param>
        /// <param name="errorCorrectionLevel"> Set error correction level. It is set to 0 automatically if this value is more than 100.</param>
        /// <param name="menuSymbol"> Set to Aztec Runes. If it is true, the "iErrorCorrectionLevel" and "optionalID" are not used.
        /// "sData" must be from 0 to 255 for all characters. 
        /// It is set to Aztec Code suitable for specified data automatically if data does not meet Aztec Runes
        /// specificataions.</param>
        /// <param name="numberOfSymbols"> Add numbers "sData" characters Structured Append. Set 1 to 26.
        /// When one of the following conditions them print Aztec Code is output except Structured Append: 
        /// (1) Less than 2 before 26,
        /// (2) Exceed 27, 
        /// (3) Specification existing of Aztec Runes</param>
        /// <param name="optionalID"> Set ID for Structured Append.  Set all number or up to 32 characters from "a" to "z" and "A" to "Z".</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeAztec(string data, int xPos, int yPos, int size,
            bool extendedChannel, int errorCorrectionLevel, bool menuSymbol,
            int numberOfSymbols, string optionalID, int rotation)
        {
            // numberOfSymbols passes either inside 1 to 26 or when its decimal text is exactly
            // four digits. For example, 5 and 1234 pass, while 0, 27 and 12345 fail. The
            // four-digit test can only accept 1000 to 9999, because a negative number's text
            // starts with a minus sign and int text has no leading zeros. optionalID may be null:
            // the lifted comparison 32 < null is false, so a null ID passes and only a length over
            // 32 is rejected. errorCorrectionLevel is limited to 0 to 100 here, and size must be
            // at least 1, unlike the 0 lower bound in the other 2D codes.
            if ((xPos < 0) || (xPos > 3839)
               || (yPos < 0) || (yPos > 3839)
               || (size < 1) || (size > 255)
               || (!new Int32[] { 0, 1 }.Contains(extendedChannel ? 1 : 0))
               || (errorCorrectionLevel < 0) || (errorCorrectionLevel > 100)
               || (!new Int32[] { 0, 1 }.Contains(menuSymbol ? 1 : 0))
               || (
               ((numberOfSymbols < 1) || (numberOfSymbols > 26))
               &&
               (!Regex.Match(numberOfSymbols.ToString(), @"^([0-9]{4})$").Success)
               )
               || (32 < optionalID?.Length)
               || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            // Calls the overload that takes rotation first. optionalID is forwarded as given,
            // including null.
            return await drawBarcodeAztec(rotation, data, xPos, yPos, size, extendedChannel, errorCorrectionLevel,
                menuSymbol, numberOfSymbols, optionalID);
        }

        /// <summary>
        /// Creates Code49 characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="widthNarrow"> Specify the width of narrow bars.</param>
        /// <param name="widthWide"> Specify the width of wide bars.</param>
        /// <param name="height"> Specify the height of Code49 barcode.</param>
        /// <param name="hri"> Readable HRI characters are printed in ASCII code 89 (0x89), 92 (0x9c), and 94 (0x9e).</param>
        /// <param name="startingMode"> Specify Starting Mode 0 ~ 17 </param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeCode49(string data, int xPos, int yPos, int widthNarrow, int widthWide,
            int height, int hri, int startingMode, int rotation)
        {
            // hri must be one of the MPosLabelHRI values, and startingMode must be 0 to 17. Widths
            // and height share the 0 to 32767 range.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (widthNarrow < 0) || (widthNarrow > 32767)
                || (widthWide < 0) || (widthWide > 32767)
                || (height < 0) || (height > 32767)
                || (!Enum.GetValues(typeof(MPosLabelHRI)).Cast<int>().Contains(hri))
                || (startingMode < 0) || (startingMode > 17)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            // Calls the overload that takes rotation first, with hri forwarded as an int.
            return await drawBarcodeCode49(rotation, data, xPos, yPos, widthNarrow, widthWide, height, hri,
                startingMode);
        }

        /// <summary>
        /// Creates CodaBlock characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="widthNarrow"> Specify the width of narrow bars.</param>
        /// <param name="widthWide"> Specify the width of wide bars.</param>
        /// <param name="height"> Specify the height of CodaBlock barcode.</param>
        /// <param name="securityLevel">true is enable, false is disable.</param>
        /// <param name="numberOfCharactersPerRow"> Specify the number of characters per row. To be adjusted to the label size and orientation.
        /// Specify between 1 to 62.</param>
        /// <param name="mode">'A' or 'a' is Code128rules,'B' or 'b' is Code 77 rules</param>
        /// <param name="numberOfRowToEncode">Specify the number of rows except the start bars, stop bars, and row indicators.
        /// If the specified row is blank or insufficient, the wrong barcode is output.
        /// Specify between 2 to 44.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeCodaBlock(string data, int xPos, int yPos, int widthNarrow, int widthWide,
            int height, bool securityLevel, int numberOfCharactersPerRow, char mode, int numberOfRowToEncode)
        {
            // mode is a char compared by its character code against the MPosLabelCodaBlockMode
            // values, so the enum values must be character codes for a match. Narrow and wide
            // widths are limited to 1 to 10 and height to 1 to 32767. numberOfRowToEncode accepts
            // 0 to 44 here.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (widthNarrow < 1) || (widthNarrow > 10)
                || (widthWide < 1) || (widthWide > 10)
                || (height < 1) || (height > 32767)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(securityLevel ? 1 : 0))
                || (numberOfCharactersPerRow < 1) || (numberOfCharactersPerRow > 62)
                || (!Enum.GetValues(typeof(MPosLabelCodaBlockMode)).Cast<int>().Contains(mode))
                || (numberOfRowToEncode < 0) || (numberOfRowToEncode > 44))
            {
                return -1;
            }

            // Calls the overload that takes mode first. securityLevel is forwarded as a bool.
            return await drawBarcodeCodaBlock(mode, data, xPos, yPos, widthNarrow, widthWide,
                height, securityLevel, numberOfCharactersPerRow, numberOfRowToEncode);
        }

        /// <summary>
        /// Creates MicroPDF417 characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="moduleWidth"> Specify the width of module.</param>
        /// <param name="moduleHeight"> Specify the height of MicroPDF417 barcode.</param>
        /// <param name="mode"> Specify Encoding mode, M or m, C or c, F or f </param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeMicroPDF(string data, int xPos, int yPos, int moduleWidth,
            int moduleHeight, int mode, int rotation)
        {
            // moduleWidth starts at 1 but moduleHeight may be 0. mode is an int from 0 to 33, not
            // a character code, unlike CodaBlock's mode.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (moduleWidth < 1) || (moduleWidth > 255)
                || (moduleHeight < 0) || (moduleHeight > 255)
                || (mode < 0) || (mode > 33)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -1;
            }

            // Calls the overload that takes rotation first.
            return await drawBarcodeMicroPDF(rotation, data, xPos, yPos, moduleWidth, moduleHeight, mode);
        }

        /// <summary>
        /// Creates IMB characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="hri">Enables printing of HRI characters. 
        /// Enclose dash character with parenthesis at the right and left of IMB data to print
        /// In this mode, encode string cannot be longer than 35 bytes.</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeIMB(string data, int xPos, int yPos, bool hri,
            int rotation)
        {
            int result = Common.Common.BPL_FAILURE;

            // Only coordinates and rotation constrain the result here. data is not checked for
            // length or null before the call.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (!new Int32[] { 0, 1 }.Contains(hri ? 1 : 0))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                // Returns the negated BPL_FAILURE, not -1.
                return -result;
            }

            // The overload's result replaces the failure code and is returned as is.
            result = await drawBarcodeIMB(rotation, data, xPos, yPos, hri);
            return result;
        }

        /// <summary>
        /// Creates MSI characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="narrowWidth">Specify the width of narrow bars.</param>
        /// <param name="wideWidth">Specify the width of wide bars.</param>
        /// <param name="height"> Specify the height of MSI barcode.</param>
        /// <param name="checkDigitSelection">1: MOD 10 is selected for this check digit calculation method</param>
        /// <param name="printCheckDigit">Specify whether a check digit is printed with the input data or not.
        /// Select "true" to print it, select "false" not to print it.</param>
        /// <param name="hri">Enables printing of HRI characters. Select to print HRI characters or not.</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeMSI(string data, int xPos, int yPos, int narrowWidth, int wideWidth,
            int height, int checkDigitSelection, bool printCheckDigit, int hri, int rotation)
        {
            int result = Common.Common.BPL_FAILURE;

            // hri is range-checked as a plain integer from 0 to 32767, not against MPosLabelHRI as
            // in drawBarcode1D. checkDigitSelection accepts only 0 or 1.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (narrowWidth < 0) || (narrowWidth > 32767)
                || (wideWidth < 0) || (wideWidth > 32767)
                || (height < 0) || (height > 32767)
                || (!new Int32[] { 0, 1 }.Contains(checkDigitSelection))
                || (!new Int32[] { 0, 1 }.Contains(printCheckDigit ? 1 : 0))
                || (hri < 0) || (hri > 32767)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                return -result;
            }

            // The overload takes rotation and hri before data, so the order differs from this
            // method's parameters.
            result = await drawBarcodeMSI(rotation, hri, data, xPos, yPos, narrowWidth, wideWidth, height, checkDigitSelection,
                printCheckDigit);

            return result;
        }

        /// <summary>
        /// Creates Plessey characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="narrowWidth">Specify the width of narrow bars.</param>
        /// <param name="wideWidth">Specify the width of wide bars.</param>
        /// <param name="height"> Specify the height of Plessey barcode.</param>
        /// <param name="printCheckDigit">Specify whether a check digit is printed with the input data or not.
        /// Select "true" to print it, select "false" not to print it.</param>
        /// <param name="hri">Enables printing of HRI characters. Select to print HRI characters or not.</param>
        /// <param name="rotation"> Rotate Barcode</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodePlessey(string data, int xPos, int yPos, int narrowWidth, int wideWidth,
            int height, bool printCheckDigit, int hri, int rotation)
        {
            int result = Common.Common.BPL_FAILURE;

            // As in drawBarcodeMSI, hri is range-checked as an integer from 0 to 32767 rather than
            // against the enum.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (narrowWidth < 0) || (narrowWidth > 32767)
                || (wideWidth < 0) || (wideWidth > 32767)
                || (height < 0) || (height > 32767)
                || (!new Int32[] { 0, 1 }.Contains(printCheckDigit ? 1 : 0))
                || (hri < 0) || (hri > 32767)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                // Returns the negated BPL_FAILURE for rejected input.
                return -result;
            }

            // Calls the overload that takes rotation and hri first.
            result = await drawBarcodePlessey(rotation, hri, data, xPos, yPos, narrowWidth, wideWidth, height,
                printCheckDigit);

            return result;
        }

        /// <summary>
        /// Creates TLC39 characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="narrowWidth">Specify the width of narrow bars.</param>
        /// <param name="wideWidth">Specify the width of wide bars.</param>
        /// <param name="height">Specify the height of TLC39 barcode.</param>
        /// <param name="rowHeightOfMicroPDF417">Specify the height of row which composes MicroPDF417.</param>
        /// <param name="narrowWidthOfMicroPDF417">Specify the width of narrow bar which composes MicroPDF417.</param>
        /// <param name="rotation">Rotate Barcode.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeTLC39(string data, int xPos, int yPos, int narrowWidth, int wideWidth, int height, int rowHeightOfMicroPDF417,
            int narrowWidthOfMicroPDF417, int rotation)
        {

            int result = Common.Common.BPL_FAILURE;

            // The MicroPDF417 row height and narrow width are each limited to 0 to 255. The main
            // bar sizes are limited to 0 to 32767.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (narrowWidth < 0) || (narrowWidth > 32767)
                || (wideWidth < 0) || (wideWidth > 32767)
                || (height < 0) || (height > 32767)
                || (rowHeightOfMicroPDF417 < 0) || (rowHeightOfMicroPDF417 > 255)
                || (narrowWidthOfMicroPDF417 < 0) || (narrowWidthOfMicroPDF417 > 255)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                // Returns the negated BPL_FAILURE for rejected input.
                return -result;
            }

            // The three zeros are fixed arguments of the overload that callers of this method
            // cannot set. Both MicroPDF417 values are passed after the bar height, with the narrow
            // width before the row height.
            result = await drawBarcodeTLC39(rotation, 0, 0, 0, data, xPos, yPos, narrowWidth, wideWidth,
                height, narrowWidthOfMicroPDF417, rowHeightOfMicroPDF417);

            return result;
        }

        /// <summary>
        /// Creates RSS characters.Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">Barcode data</param>
        /// <param name="xPos">X-coordinate print start position.</param>
        /// <param name="yPos"> Y-coordinate print start position.</param>
        /// <param name="barcodeType">RSS barcode type.</param>
        /// <param name="magnification">Magnification from 1 to 10.</param>
        /// <param name="separatorHeight">Separator height from 0 to 7.</param>
        /// <param name="barcodeHeight">Barcode height from 1 to 255.</param>
        /// <param name="segmentWidth">Segment width from 0 to 22.</param>
        /// <param name="rotation">Rotate Barcode.</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawBarcodeRSS(string data, int xPos, int yPos, int barcodeType,
            int magnification, int separatorHeight, int barcodeHeight, int segmentWidth, int rotation)
        {
            int result = Common.Common.BPL_FAILURE;

            // barcodeType must be an MPosLabelRSSType value. segmentWidth must be a whole number
            // from 0 to 22 inclusive. magnification is 1 to 10, separatorHeight 0 to 7, and
            // barcodeHeight 1 to 255.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (!Enum.GetValues(typeof(MPosLabelRSSType)).Cast<int>().Contains(barcodeType))
                || (magnification < 1) || (magnification > 10)
                || (separatorHeight < 0) || (separatorHeight > 7)
                || (barcodeHeight < 1) || (barcodeHeight > 255)
                || (!new Int32[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22 }.Contains(segmentWidth))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation)))
            {
                // Returns the negated BPL_FAILURE for rejected input.
                return -result;
            }

            // Calls the overload that takes barcodeType and rotation ahead of data.
            result = await drawBarcodeRSS(barcodeType, rotation, data, xPos, yPos, magnification, separatorHeight,
                barcodeHeight, segmentWidth);

            return result;
        }
        #endregion

        #region Font and String


        /// <summary>
        /// Illustrates text directly on the print area you set by using SetDrawingArea command.
        /// Please note that your Android tablet doesn't support to draw Korean text.
        /// Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="data">The text to be drawn.</param>
        /// <param name="xPos">X coordinate. This function start point</param>
        /// <param name="yPos">Y coordinate. This function start point.</param>
        /// <param name="fontSelection">Bit map font type: A or a, B or b, C or c, D or d, E or e.
        /// This parameter is determinant of printed size.</param>
        /// <param name="fontWidth">Expansion scale on X-axis direction from 1 to 5.</param>
        /// <param name="fontHeight">Expansion scale on Y-axisH direction from 1 to 5.</param>
        /// <param name="rightSpace">The spaces width which is printed on right side of character.</param>
        /// <param name="rotation"> Illustrates degree to rotate text.
        /// 0: ROTATION_NONE
        /// 1: 90 degrees clockwise rotation.
        /// 2: 180 degrees clockwise rotation.
        /// 3: 270 degrees clockwise rotation.</param>
        /// <param name="reverse"> Change the value to true to inverse locate text.</param>
        /// <param name="bold"> Change the value to true to bold locate text.</param>
        /// <param name="rightToLeft"> Change the value to true to rightToLeft locate text.</param>
        /// <param name="alignment"> Specify alignment TEXT_POS_NONE=0, TEXT_POS_CENTER=1/* "TEXT_POS_CENTER(1)" for center alignment.*/ 
        /// TEXT_POS_RIGHT=2/* "TEXT_POS_RIGHT(2)" for right alignment.*/</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawTextDeviceFont(string data, int xPos, int yPos, char fontSelection, int fontWidth,
            int fontHeight, int rightSpace, int rotation, bool reverse, bool bold, bool rightToLeft,
            int alignment)
        {
            int result = Common.Common.BPL_FAILURE;

            // fontSelection is a char compared by character code against the MPosLabelBitmapFont
            // values. The font and expansion checks run before any drawing, so a single bad
            // argument stops the whole text command. Width and height expansion are 1 to 5,
            // rightSpace is 0 to 255, and alignment is 0 to 2.
            if ((xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (!Enum.GetValues(typeof(MPosLabelBitmapFont)).Cast<int>().Contains(fontSelection))
                || (fontWidth < 1) || (fontWidth > 5)
                || (fontHeight < 1) || (fontHeight > 5)
                || (rightSpace < 0) || (rightSpace > 255)
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(rotation))
                || (!new Int32[] { 0, 1 }.Contains(reverse ? 1 : 0))
                || (!new Int32[] { 0, 1 }.Contains(bold ? 1 : 0))
                || (!new Int32[] { 0, 1 }.Contains(rightToLeft ? 1 : 0))
                || (!new Int32[] { 0, 1, 2 }.Contains(alignment)))
            {
                // Returns the negated BPL_FAILURE for rejected input.
                return -result;
            }

            // _drawText takes fontSelection, rotation and alignment first, so the argument order
            // differs from this method's parameters.
            result = await _drawText(fontSelection, rotation, alignment, data, xPos, yPos, fontWidth, fontHeight, rightSpace, reverse, bold,
                            rightToLeft);

            return result;
        }

        #endregion

        #region RFID







        #endregion

        #region SVG Drawing

        /// <summary>
        /// Accepts a license key for PDF drawing. The key is not applied on this platform.
        /// </summary>
        /// <param name="key">License key.</param>
        /// <returns>Int that contains function result data. BPL_SUCCESS(0) successful. Others are ERROR.</returns>
        public async Task<int> setPDFLicenseKey(string key)
        {
            // key is never read. This method always returns BPL_FAILURE, so callers should not
            // treat a nonzero result as a bad key.
            int result = Common.Common.BPL_FAILURE;

            return result;
        }

        /// <summary>
        /// Print data of SVG file format at the position of designation coordinates.  (The xPos and the yPos are position of left top)
        /// It does the width of output SVG not beyond designation width, execute the reduction assignment.
        /// But it does execution of expanded assignment when it is smaller than originally file.
        /// The finally print size, both length and breadth are reduced / expanded
        /// at same ratio so that it will not exceed less than either width or height of SVG file.
        /// If it has multiple pages, data of all pages is printed at once.
        /// Only print when data is sent to printer by using "flush" command.
        /// </summary>
        /// <param name="filePath"> File name from the root directory is loaded.  (Ex) "/storage/emulated/0/mypdf.pdf"</param>
        /// <param name="xPos">X coordinate which shows the top left of assigned printing area</param>
        /// <param name="yPos">Y coordinate which shows the top left of assigned printing area</param>
        /// <param name="width">Assigned printing width. When it is zero,this function is disabled.</param>
        /// <param name="pageNumber">It is printed assigned to single page.
        /// When it is under the number of zero, it is specified from the beginning.
        /// When this value is zero, it is output from the first page to the last page.
        /// When data of the number of pages and specification is inappropriate, it is output from first page to the last page. </param>
        /// <param name="threshold">Not used.</param>
        /// <param name="ditheringType">0: No dithering, 1: Binary encoding dithering</param>
        /// <param name="compressType">0: No compression, 1: Score method, 2: Binary encoding, 3: Differential Binary encoding</param>
        /// <returns>Int that contains print status. 
        /// If print process is successful, return 0. 
        /// If it is not successful, logical OR is returned by following table.</returns>
        public async Task<int> drawPDFFile(string filePath, int xPos, int yPos, int width, int pageNumber,
            int threshold, int ditheringType, int compressType)
        {
            int result = Common.Common.BPL_FAILURE;

            // ditheringType accepts only 0 or 1 here, narrower than the 0 to 2 accepted by
            // drawImageWithBase64. pageNumber has no range check, and threshold is not forwarded.
            if ((filePath == null)
                || (xPos < 0) || (xPos > 3839)
                || (yPos < 0) || (yPos > 3839)
                || (width < 0)
                || (!new Int32[] { 0, 1 }.Contains(ditheringType))
                || (!new Int32[] { 0, 1, 2, 3 }.Contains(compressType)))
            {
                // Rejected input returns -1 here, not the negated BPL_FAILURE.
                return -1;
            }

            // pageNumber moves ahead of the coordinates in the overload's parameter order.
            result = await drawPDFFile(filePath, pageNumber, xPos, yPos, width,
                ditheringType, compressType);

            return result;
        }


        #endregion

        #region StatusDataEvent
        /// <summary>
        /// Function to Manage Data on Data Received Event on Device
        /// </summary>
        /// <param name="dataArray"></param>
        private void DataReceivedOnDevice(byte[] dataArray)
        {
            // Data arriving while no handler is attached is dropped, with nothing buffered for a
            // handler attached later.
            if (_dataEvent != null)
                _dataEvent(dataArray);
        }
        #endregion
    }
}
