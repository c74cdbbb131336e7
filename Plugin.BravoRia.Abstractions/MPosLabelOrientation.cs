namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Values are char codes, 'R' 82 and 'L' 76. The default value 0 names neither member.
    /// </summary>
    public enum MPosLabelOrientation
    {
        // "R" - Right to left
        MPOS_LABEL_ORIENTATION_RIGHT_TO_LEFT = 'R',

        // "L" - Left to right
        MPOS_LABEL_ORIENTATION_LEFT_TO_RIGHT = 'L'
    }
}
