/*
 * Two QR code models, numbered 1 and 2.
 */
namespace Plugin.BravoRia
{
    internal enum QrCodeModel
    {
        MODEL1 = 1,
        MODEL2 = 2
    }
}
