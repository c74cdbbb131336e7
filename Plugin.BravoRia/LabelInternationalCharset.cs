/*
 * International character sets numbered 0 to 15 with no gaps. They match the public MPosLabelICS
 * value for value, member for member.
 */
namespace Plugin.BravoRia
{
    internal enum LabelInternationalCharset
    {
        USA = 0,
        FRANCE = 1,
        GERMANY = 2,
        UK = 3,
        DENMARK_I = 4,
        SWEDEN = 5,
        ITALY = 6,
        SPAIN_I = 7,
        JAPAN = 8,
        NORWAY = 9,
        DENMARK_II = 10,
        SPAIN_II = 11,
        LATIN_AMERICA = 12,
        KOREA = 13,
        SLOVENIA_CROATIA = 14,
        CHINA = 15
    }
}
