using System;
using System.Text;
using System.Threading.Tasks;
using Plugin.BravoRia.Abstractions;

namespace Plugin.BravoRia
{
    internal partial class MPosDevicePrinterImplementation : MPosControllerPrinter, MPosControllerDevices
    {
        /// <summary>
        /// Draws a line (isBox false) from (x1, y1) to (x2, y2), or the outline of the box with those corners, with
        /// the given thickness in dots, into the page: the page position (ESC $ / GS $ as setPagemodePosition sets it)
        /// at the top left of the figure, then the figure as a raster image (GS v 0).
        /// param: x1, y1, x2, y2 (then unused).
        /// </summary>
        private int setPagemodeDrawing(bool isBox, int[] param, int thickness)
        {
            MPosDebug.WriteLine("PrinterImplementation setPagemodeDrawing : START");

            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDrawing : MPOS_FAIL_NO_OPEN");
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDrawing : END");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Drawing requires page mode. Outside it this throws instead of returning a code, and
            // it does so before thickness is checked.
            if (!_MPosConnection._PageModeInOut)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDrawing : MPOS_FAIL");
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDrawing : END");
                throw new Exception("NOT IN PAGE MODE");
            }

            if (thickness <= 0)
            {
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDrawing : MPOS_FAIL_INVALID_PARAMETER");
                MPosDebug.WriteLine("PrinterImplementation setPagemodeDrawing : END");
                return MPosResult.MPOS_FAIL_INVALID_PARAMETER;
            }

            // The bounding box of the figure. Each side is the span between the end points plus
            // the thickness, so the square stamped at the far end still fits. Example: (10, 5) to
            // (30, 5) with thickness 3 gives left 10, top 5, width 23, height 3.
            int left = Math.Min(param[0], param[2]);
            int top = Math.Min(param[1], param[3]);
            int width = Math.Abs(param[2] - param[0]) + thickness;
            int height = Math.Abs(param[3] - param[1]) + thickness;
            // Rows are padded to whole bytes, so a width of 23 dots gives 3 bytes per row.
            int bytesPerRow = (width + 7) / 8;
            byte[] raster = new byte[bytesPerRow * height];

            Action<int, int> stamp = (px, py) =>
            {
                // Sets a thickness-by-thickness square with its top left at (px, py), most
                // significant bit first in each byte. Dots beyond the raster are clipped.
                for (int y = py; y < py + thickness && y < height; y++)
                    for (int x = px; x < px + thickness && x < width; x++)
                        raster[y * bytesPerRow + x / 8] |= (byte)(0x80 >> (x % 8));
            };

            if (isBox)
            {
                // Top and bottom edges first, then left and right. Corners are stamped more than
                // once, which changes nothing because the bits are ORed.
                for (int x = 0; x + thickness <= width; x++)
                {
                    stamp(x, 0);
                    stamp(x, height - thickness);
                }
                for (int y = 0; y + thickness <= height; y++)
                {
                    stamp(0, y);
                    stamp(width - thickness, y);
                }
            }
            else
            {
                // Bresenham from (x1, y1) to (x2, y2), relative to the top left
                int x0 = param[0] - left, y0 = param[1] - top, xEnd = param[2] - left, yEnd = param[3] - top;
                // Integer Bresenham. dy is kept negative so that a single error term covers every
                // direction, and the loop ends exactly on the end point.
                int dx = Math.Abs(xEnd - x0), dy = -Math.Abs(yEnd - y0);
                int sx = x0 < xEnd ? 1 : -1, sy = y0 < yEnd ? 1 : -1;
                int error = dx + dy;
                while (true)
                {
                    stamp(x0, y0);
                    if (x0 == xEnd && y0 == yEnd) break;
                    int e2 = 2 * error;
                    if (e2 >= dy) { error += dy; x0 += sx; }
                    if (e2 <= dx) { error += dx; y0 += sy; }
                }
            }

            byte[] cmd = new byte[16 + raster.Length];
            // ESC $ takes the left position in low/high byte order. The vertical position sent
            // with GS $ is twice top. GS v 0 in mode 0 takes the width in bytes and the height in
            // dots. Values of 65536 or more wrap.
            byte[] header = { 0x1b, 0x24, (byte)(left % 256), (byte)(left / 256), 0x1d, 0x24, (byte)((top * 2) % 256), (byte)((top * 2) / 256),
                              0x1d, 0x76, 0x30, 0x00, (byte)(bytesPerRow % 256), (byte)(bytesPerRow / 256), (byte)(height % 256), (byte)(height / 256) };
            Buffer.BlockCopy(header, 0, cmd, 0, header.Length);
            Buffer.BlockCopy(raster, 0, cmd, header.Length, raster.Length);

            // Appended to the stored page buffer, not sent at once.
            _MPosConnection.setBufferStored(cmd, true);

            MPosDebug.WriteLine("PrinterImplementation setPagemodeDrawing : END");
            return MPosResult.MPOS_SUCCESS;
        }

        /// <summary>
        /// Prints a DataMatrix symbol with GS ( k (cn 0x36): ESC a alignment, module size (fn 0x43), store the data
        /// (fn 0x50), print it (fn 0x51), as printQRCode does for a QR Code.
        /// </summary>
        private async Task<int> writeDataMatrix(string data, int alignment, int moduleSize)
        {
            if (!IsOpen || _MPosConnection == null)
            {
                MPosDebug.WriteLine("PrinterImplementation printDataMatrix : MPOS_FAIL_NO_OPEN");
                return MPosResult.MPOS_FAIL_NO_OPEN;
            }

            // Null data stores an empty symbol. The length field counts the data plus the three
            // bytes cn, fn and m; for example, 10 data bytes give pL 13, pH 0.
            byte[] encodedData = Encoding.UTF8.GetBytes(data ?? "");
            // 19 header bytes plus the data plus the 8-byte print function, so the buffer is
            // filled exactly.
            byte[] cmd = new byte[3 + 8 + 8 + encodedData.Length + 8];
            // A negative alignment becomes 0, and moduleSize is cut to its low byte.
            byte[] head = { 0x1b, 0x61, (byte)(alignment < 0 ? 0 : alignment),
                            0x1d, 0x28, 0x6b, 0x03, 0x00, 0x36, 0x43, (byte)moduleSize,
                            0x1d, 0x28, 0x6b, (byte)((encodedData.Length + 3) % 256), (byte)((encodedData.Length + 3) / 256), 0x36, 0x50, 0x30 };
            byte[] print = { 0x1d, 0x28, 0x6b, 0x03, 0x00, 0x36, 0x51, 0x30 };
            Buffer.BlockCopy(head, 0, cmd, 0, head.Length);
            Buffer.BlockCopy(encodedData, 0, cmd, head.Length, encodedData.Length);
            Buffer.BlockCopy(print, 0, cmd, head.Length + encodedData.Length, print.Length);

            int written = await _MPosConnection.writeAsync(DeviceID, cmd, true, true, 3000);
            MPosDebug.WriteLine("PrinterImplementation printDataMatrix : written bytes = " + written);

            // Any positive byte count counts as success, even a partial write.
            return written <= 0 ? MPosResult.MPOS_FAIL_WRITE : MPosResult.MPOS_SUCCESS;
        }
    }
}
