/*
 * Label media types whose values are the ASCII letters C, G, M and W, so a cast to char gives the
 * letter.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelMediaType
    {
        MPOS_LABEL_MEDIA_TYPE_CONTINUOUS = 'C',
        MPOS_LABEL_MEDIA_TYPE_GAP = 'G',
        MPOS_LABEL_MEDIA_TYPE_BLACK_MARK = 'M',
        MPOS_LABEL_MEDIA_TYPE_WEB = 'W'
    }
}
