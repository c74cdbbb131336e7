namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Empty: the printer's page-mode/transaction part imports it with "using static" and reads no member of it.
    /// </summary>
    internal static class MPosStatic
    {
    }
}
