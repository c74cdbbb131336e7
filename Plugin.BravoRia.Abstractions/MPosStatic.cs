namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Named by the printer's page-mode/transaction part through "using static"; it reads no member of it.
    /// </summary>
    internal static class MPosStatic
    {
    }
}
