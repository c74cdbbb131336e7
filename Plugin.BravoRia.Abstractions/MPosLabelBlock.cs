namespace Plugin.BravoRia.Abstractions
{
    /// <summary>
    /// Values are ASCII letters, so each casts to its character code, e.g. 'O' is 79.
    /// </summary>
    public enum MPosLabelBlock
    {
        // "O" - Overwriting mode
        MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_OVERWRITING = 'O',

        // "E" - Exclusive setting mode
        MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_EXCLUSIVE_OR = 'E',

        // "D" - Deletion mode
        MPOS_LABEL_DRAW_BLOCK_OPTION_LINE_DELETE = 'D',

        // "S" - Inclined angle mode
        MPOS_LABEL_DRAW_BLOCK_OPTION_SLOPE = 'S',

        //"B" - Box mode
        MPOS_LABEL_DRAW_BLOCK_OPTION_BOX = 'B'
    }
}
