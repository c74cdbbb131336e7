/*
 * Label image compression: none, RLE or LZMA, as 0 to 2, matching MPosCompressType.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelCompressType
    {
        MPOS_LABEL_IMAGE_COMPRESS_NONE = 0,
        MPOS_LABEL_IMAGE_COMPRESS_RLE = 1,
        MPOS_LABEL_IMAGE_COMPRESS_LZMA = 2
    }
}
