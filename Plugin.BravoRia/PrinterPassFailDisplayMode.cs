namespace Plugin.BravoRia
{
    internal enum PrinterPassFailDisplayMode
    {
        // ">RRIE," pass/fail label display: off / on
        DISABLE = '0',
        ENABLE = '1'
    }
}
