/*
 * Adds display output to the shared controller contract. A caller writes strings to a line, clears
 * the screen, and stores images from a bitmap object or file under a number. That number is then
 * used to show or clear the image.
 */
using System.Threading.Tasks;

namespace Plugin.BravoRia.Abstractions
{
    public interface MPosControllerBCD : MPosControllerDevices
    {
        Task<int> displayString(string data, int codePage, int internationalChracterSet, int line);
        Task<int> clearScreen();
        Task<int> storeImage(object bitmap, int width, int imageNumber);
        Task<int> storeImageFile(string filepath, int width, int imageNumber);
        Task<int> displayImage(int imageNumber, int xPos, int yPos);
        Task<int> clearImage(int imageNumber);
        Task<int> showCursor(int cursor);
    }
}
