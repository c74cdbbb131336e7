namespace Plugin.BravoRia
{
    // Named by the label printer's B1-B9 / T8 / T9 commands (MPosDeviceLabelPrinterImplementation.Commands.cs).
    internal enum IUIocsCheckDigitSelection
    {
        NONE = 0,
        CHECK_DIGIT = 1
    }
}
