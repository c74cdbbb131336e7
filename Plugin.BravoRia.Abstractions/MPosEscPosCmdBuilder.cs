/*
 * Static entry points for the print commands named by each method. Every call creates a new
 * MPosEscPosCmdBuilderHelper and returns the bytes from its same-named method, so no helper state
 * carries over between calls.
 */
namespace Plugin.BravoRia.Abstractions
{
    public class MPosEscPosCmdBuilder
    {
        public static byte[] getPrintTextCmd(byte[] data, MPosFontAttribute attribute)
        {
            return new MPosEscPosCmdBuilderHelper().getPrintTextCmd(data, attribute);
        }

        public static byte[] getPrintFarsiTextCmd(string data, MPosFontAttribute attribute)
        {
            return new MPosEscPosCmdBuilderHelper().getPrintFarsiTextCmd(data, attribute);
        }

        public static byte[] getPrint1DBarcodeCmd(string data, int symbology, int width, int height, int alignment, int textPosition)
        {
            return new MPosEscPosCmdBuilderHelper().getPrint1DBarcodeCmd(data, symbology, width, height, alignment, textPosition);
        }

        public static byte[] getSecurityCode()
        {
            return new MPosEscPosCmdBuilderHelper().getSecurityCode();
        }

    }
}
