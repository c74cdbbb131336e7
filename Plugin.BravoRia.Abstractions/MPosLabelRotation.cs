namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Each step adds 90 degrees clockwise, so degrees = value * 90, e.g. LEFT 3 gives 270.
    /// </summary>
    public enum MPosLabelRotation
    {
        // 0 degree
        NORMAL = 0,
        // 90 degrees clockwise
        RIGHT = 1,
        // 180 degrees
        UPSIDE_DOWN = 2,
        // 270 degrees clockwise
        LEFT = 3
    }
}
