/*
 * Where a barcode's human-readable text goes: none is 0, below is 1 and above is 2.
 */
namespace Plugin.BravoRia
{
    internal enum BarcodeHriLocation
    {
        NONE = 0,
        BELOW = 1,
        ABOVE = 2
    }
}
