/*
 * Vector font choices whose values are single ASCII letters; OCR-A and OCR-B use lowercase a and
 * b, which are different codes from any uppercase letter.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelVectorFont
    {
        MPOS_LABEL_VECTOR_FONT_UNICODE = 'U',
        MPOS_LABEL_VECTOR_FONT_KOREAN = 'K',
        MPOS_LABEL_VECTOR_FONT_CHINEASE_TRADITIONAL = 'B',
        MPOS_LABEL_VECTOR_FONT_CHINEASE_SIMPLIFIED = 'G',
        MPOS_LABEL_VECTOR_FONT_JAPENESE = 'J',
        MPOS_LABEL_VECTOR_FONT_OCR_A = 'a',
        MPOS_LABEL_VECTOR_FONT_OCR_B = 'b'
    }
}
