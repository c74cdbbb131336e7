namespace Plugin.BravoRia
{
    // Named by the label printer's B1-B9 / T8 / T9 commands (MPosDeviceLabelPrinterImplementation.Commands.cs).
    internal enum IUIocsErrorCorrectionLevel
    {
        LOW = 0,
        MEDIUM = 1,
        QUARTILE = 2,
        HIGH = 3
    }
}
