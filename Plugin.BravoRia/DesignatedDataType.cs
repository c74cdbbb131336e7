/*
 * The four data modes for a code's content, numbered 0 to 3.
 */
namespace Plugin.BravoRia
{
    internal enum DesignatedDataType
    {
        NUMERIC = 0,
        ALPHANUMERIC = 1,
        BINARY = 2,
        KANJI = 3
    }
}
