/*
 * Font settings for receipt text, each with a default. MPosEscPosCmdBuilderHelper turns them into
 * ESC/GS commands and ORs Width and Height into one GS ! byte.
 */
namespace Plugin.BravoRia.Abstractions
{
    public class MPosFontAttribute
    {
        /// <summary>
        /// This is an int rather than an enum, so MPosEastAsiaCodePage values also fit here; those
        /// values make the helper send no ESC t.
        /// </summary>
        public int CodePage { get; set; } = (int)MPosCodePage.MPOS_CODEPAGE_WPC1252;
        public MPosAlignment Alignment { get; set; } = MPosAlignment.MPOS_ALIGNMENT_DEFAULT;
        public MPosFontType FontType { get; set; } = MPosFontType.MPOS_FONT_TYPE_A;
        public bool Bold { get; set; }
        public MPosFontUnderline Underline { get; set; } = MPosFontUnderline.MPOS_FONT_UNDERLINE_NONE;
        public bool Reverse { get; set; }
        public MPosFontSizeWidth Width { get; set; } = MPosFontSizeWidth.MPOS_FONT_SIZE_WIDTH_0;
        public MPosFontSizeHeight Height { get; set; } = MPosFontSizeHeight.MPOS_FONT_SIZE_HEIGHT_0;
    }
}
