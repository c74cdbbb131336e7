/*
 * CodaBlock modes stored as the character codes 'A', 'E' and 'F'.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelCodaBlockMode
    {
        MPOS_LABEL_CODABLOCK_MODE_A = 'A',
        MPOS_LABEL_CODABLOCK_MODE_E = 'E',
        MPOS_LABEL_CODABLOCK_MODE_F = 'F'
    }
}
