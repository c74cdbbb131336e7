namespace Plugin.BravoRia.Abstractions{
    public class MPosCharacterEncoder{

        /// <summary>
        /// Encode data to print Vietnam characters in the given code page.
        /// </summary>
        /// <param name="data">data</param>
        /// <param name="CodePage">CodePage</param>
        public static byte[] getVietnamEncodingData(string data, MPosCodePage CodePage = MPosCodePage.MPOS_CODEPAGE_TCVN) {
            // Each call builds a new encoder, so no encoder state is shared between calls.
            return new MPosVietnamEncoder().getVietnamEncodingData(data, CodePage);
        }    

        /// <summary>
        /// Encode data to print Farsi characters; MPOS_CODEPAGE_FARSI_II is used when no code page
        /// is given.
        /// </summary>
        public static byte[] getFarsiEncodingData(string data, MPosCodePage CodePage = MPosCodePage.MPOS_CODEPAGE_FARSI_II) {
            return new MPosFarsiEncoder().getFarsiEncodingData(data, CodePage);
    }

  }
}
