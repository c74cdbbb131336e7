namespace Plugin.BravoRia
{
    // Named by the label printer's B1-B9 / T8 / T9 commands (MPosDeviceLabelPrinterImplementation.Commands.cs).
    internal enum IUIocsBarcodeHriLocation
    {
        NONE = 0,
        BELOW = 1,
        ABOVE = 2
    }
}
