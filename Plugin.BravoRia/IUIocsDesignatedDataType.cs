namespace Plugin.BravoRia
{
    // Named by the label printer's B1-B9 / T8 / T9 commands (MPosDeviceLabelPrinterImplementation.Commands.cs).
    internal enum IUIocsDesignatedDataType
    {
        NUMERIC = 0,
        ALPHANUMERIC = 1,
        BINARY = 2,
        KANJI = 3
    }
}
