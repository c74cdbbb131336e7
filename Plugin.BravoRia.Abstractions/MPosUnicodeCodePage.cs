/*
 * The UTF-8 code page, numbered 65001 as in Windows code page identifiers.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosUnicodeCodePage
    {
        MPOS_CODEPAGE_UTF8 = 65001
    }
}
