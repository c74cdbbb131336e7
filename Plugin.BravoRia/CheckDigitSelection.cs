/*
 * Whether a barcode gets a check digit: 0 for none and 1 for a check digit.
 */
namespace Plugin.BravoRia
{
    internal enum CheckDigitSelection
    {
        NONE = 0,
        CHECK_DIGIT = 1
    }
}
