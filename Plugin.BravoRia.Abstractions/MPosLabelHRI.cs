namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Odd values put text below, even nonzero values above; font size is (value + 1) / 2 in
    /// integer division, so 6 gives 3.
    /// </summary>
    public enum MPosLabelHRI
    {
        // No envirobments
        MPOS_BARCODE_TEXTNONE = 0,
        // Below the bar, font size 1
        MPOS_BARCODE_TEXTBELOW = 1,
        // Above the bard, font size 1
        MPOS_BARCODE_TEXTABOVE = 2,
        // Below the bar, font size 2
        MPOS_BARCODE_TEXTBELOW_FONTSIZE2 = 3,
        // Above the bar, font size 2
        MPOS_BARCODE_TEXTABOVE_FONTSIZE2 = 4,
        // Below the bar, font size 3
        MPOS_BARCODE_TEXTBELOW_FONTSIZE3 = 5,
        // Above the bar, font size 3
        MPOS_BARCODE_TEXTABOVE_FONTSIZE3 = 6,
        // Below the bar, font size 4
        MPOS_BARCODE_TEXTBELOW_FONTSIZE4 = 7,
        // Above the bar, font size 4
        MPOS_BARCODE_TEXTABOVE_FONTSIZE4 = 8
    }
}
