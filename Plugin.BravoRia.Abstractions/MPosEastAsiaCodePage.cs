/*
 * East Asian code pages, each valued at its standard code page number, such as 949 for KSC5601.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosEastAsiaCodePage
    {
        MPOS_CODEPAGE_KSC5601 = 949,
        MPOS_CODEPAGE_SHIFTJIS = 932,
        MPOS_CODEPAGE_BIG5 = 950,
        MPOS_CODEPAGE_GB2312 = 936,
        MPOS_CODEPAGE_GB18030 = 54936
    }
}
