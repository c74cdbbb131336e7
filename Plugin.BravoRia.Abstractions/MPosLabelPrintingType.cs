namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Values are char codes, 'D' 68 and 'T' 84. No member is 0.
    /// </summary>
    public enum MPosLabelPrintingType
    {
        // "D" - Direct thermal
        MPOS_LABEL_PRINTING_TYPE_DIRECT_THERMAL = 'D',

        // "T" - Thermal transfer
        MPOS_LABEL_PRINTING_TYPE_THERMAL_TRANSFER = 'T'
    }
}
