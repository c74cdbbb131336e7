namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Cash drawer pins, as the first parameter of ESC p (0: drawer kick-out connector pin 2).
    /// </summary>
    internal static class cyrovia_drawer
    {
        public const int CYROVIA_DRAWER_1 = 0;
    }
}
