/*
 * MaxiCode modes 2 to 6, where each value equals its mode number; the default value 0 names no
 * member.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelMaxicodeMode
    {
        MPOS_LABEL_MAXICODE_MODE_2 = 2,
        MPOS_LABEL_MAXICODE_MODE_3 = 3,
        MPOS_LABEL_MAXICODE_MODE_4 = 4,
        MPOS_LABEL_MAXICODE_MODE_5 = 5,
        MPOS_LABEL_MAXICODE_MODE_6 = 6
    }
}
