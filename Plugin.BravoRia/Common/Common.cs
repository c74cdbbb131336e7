namespace Plugin.BravoRia.Common
{
    /// <summary>
    /// Result codes of the label printer's drawing calls (MPosDeviceLabelPrinterImplementation.Drawing.cs).
    /// </summary>
    internal static class Common
    {
        // Non-zero: the call failed (a rejected parameter returns its negative).
        public const int BPL_FAILURE = 1;
    }
}
