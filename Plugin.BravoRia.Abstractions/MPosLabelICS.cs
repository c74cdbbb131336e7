/*
 * International character sets for the label printer, numbered 0 to 15 with no gaps. They match
 * LabelInternationalCharset member for member, so a cast between the two keeps the same country.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelICS
    {
        MPOS_LABEL_ICS_USA = 0,
        MPOS_LABEL_ICS_FRANCE = 1,
        MPOS_LABEL_ICS_GERMANY = 2,
        MPOS_LABEL_ICS_UK = 3,
        MPOS_LABEL_ICS_DENMARK_I = 4,
        MPOS_LABEL_ICS_SWEDEN = 5,
        MPOS_LABEL_ICS_ITALY = 6,
        MPOS_LABEL_ICS_SPAIN_I = 7,
        MPOS_LABEL_ICS_JAPAN = 8,
        MPOS_LABEL_ICS_NORWAY = 9,
        MPOS_LABEL_ICS_DENMARK_II = 10,
        MPOS_LABEL_ICS_SPAIN_II = 11,
        MPOS_LABEL_ICS_LATIN_AMERICA = 12,
        MPOS_LABEL_ICS_KOREA = 13,
        MPOS_LABEL_ICS_SLOVENIA_CROATIA = 14,
        MPOS_LABEL_ICS_CHINA = 15
    }
}
