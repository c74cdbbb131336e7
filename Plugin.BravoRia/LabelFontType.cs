/*
 * Font sizes stored as the digit characters '0' to '9', so a cast to char gives the digit. The
 * digit order is not the size order, since 30PT is '6' and 14PT is '7'.
 */
namespace Plugin.BravoRia
{
    internal enum LabelFontType
    {
        FONT_6PT = '0',
        FONT_8PT = '1',
        FONT_10PT = '2',
        FONT_12PT = '3',
        FONT_15PT = '4',
        FONT_20PT = '5',
        FONT_30PT = '6',
        FONT_14PT = '7',
        FONT_18PT = '8',
        FONT_24PT = '9'
    }
}
