namespace Plugin.BravoRia
{
    // Named by the label printer's B1-B9 / T8 / T9 commands (MPosDeviceLabelPrinterImplementation.Commands.cs).
    internal enum IUIocsLabelAlignment
    {
        LEFT = 0,
        RIGHT = 1,
        CENTER = 2
    }
}
