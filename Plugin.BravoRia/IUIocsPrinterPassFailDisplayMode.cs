namespace Plugin.BravoRia
{
    // Named by the label printer's B1-B9 / T8 / T9 commands (MPosDeviceLabelPrinterImplementation.Commands.cs).
    internal enum IUIocsPrinterPassFailDisplayMode
    {
        // ">RRIE," pass/fail label display: off / on
        DISABLE = '0',
        ENABLE = '1'
    }
}
