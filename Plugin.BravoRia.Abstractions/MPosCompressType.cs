/*
 * Image compression choices: none, RLE or LZMA, as 0 to 2.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosCompressType
    {
        MPOS_IMAGE_COMPRESS_NONE = 0,
        MPOS_IMAGE_COMPRESS_RLE = 1,
        MPOS_IMAGE_COMPRESS_LZMA = 2
    }
}
