/*
 * Label printer code pages numbered 0 to 22, with 19 unused, so a cast from 19 gives an unnamed
 * value. This numbering is separate from the ESC t bytes used by the receipt printer.
 */
namespace Plugin.BravoRia
{
    internal enum LabelCodePage
    {
        // index of the "CS" command's code page
        PC437 = 0,
        LATIN_I = 1,
        LATIN_II = 2,
        PORTUGUESE = 3,
        CANADIAN_FRENCH = 4,
        NORDIC = 5,
        MULTILINGUAL = 6,
        PC865_WPC1252 = 7,
        TURKISH = 8,
        GREEK = 9,
        EUROPE = 10,
        GREECE = 11,
        TURKISH_II = 12,
        CYRILLIC = 13,
        ISRAEL = 14,
        CYRILLIC_II = 15,
        BULGARIA = 16,
        HEBREW = 17,
        CHINA = 18,
        WINDOWS = 20,
        BALTIC = 21,
        PC858 = 22
    }
}
