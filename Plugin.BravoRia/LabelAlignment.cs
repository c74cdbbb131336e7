/*
 * Label alignment values, where CENTER is 2 and comes after RIGHT (1).
 */
namespace Plugin.BravoRia
{
    internal enum LabelAlignment
    {
        LEFT = 0,
        RIGHT = 1,
        CENTER = 2
    }
}
