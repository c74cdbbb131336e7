namespace Plugin.BravoRia.Abstractions
{
    public enum MPosICS
    {
        /// <summary>
        /// Values run 0 to 15 without gaps; Denmark and Spain each have two variants.
        /// </summary>
        MPOS_ICS_USA = 0,
        MPOS_ICS_FRANCE = 1,
        MPOS_ICS_GERMANY = 2,
        MPOS_ICS_UK = 3,
        MPOS_ICS_DENMARK_I = 4,
        MPOS_ICS_SWEDEN = 5,
        MPOS_ICS_ITALY = 6,
        MPOS_ICS_SPAIN_I = 7,
        MPOS_ICS_JAPAN = 8,
        MPOS_ICS_NORWAY = 9,
        MPOS_ICS_DENMARK_II = 10,
        MPOS_ICS_SPAIN_II = 11,
        MPOS_ICS_LATIN_AMERICA = 12,
        MPOS_ICS_KOREA = 13,
        MPOS_ICS_SLOVENIA_CROATIA = 14,
        MPOS_ICS_CHINA = 15
    }
}
