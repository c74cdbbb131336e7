/*
 * Circle size choices 1 to 6, named by dimensions. The sizes grow by 16 up to 104X104, then jump
 * to 168X168.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelCircle
    {
        MPOS_LABEL_DRAW_CIRCLE_SIZE_40X40 = 1,
        MPOS_LABEL_DRAW_CIRCLE_SIZE_56X56 = 2,
        MPOS_LABEL_DRAW_CIRCLE_SIZE_72X72 = 3,
        MPOS_LABEL_DRAW_CIRCLE_SIZE_88X88 = 4,
        MPOS_LABEL_DRAW_CIRCLE_SIZE_104X104 = 5,
        MPOS_LABEL_DRAW_CIRCLE_SIZE_168X168 = 6
    }
}
