/*
 * RSS (GS1 DataBar) variants for label barcodes, numbered 0 to 7 in declaration order with no
 * gaps.
 */
namespace Plugin.BravoRia.Abstractions
{
    public enum MPosLabelRSSType
    {
        MPOS_LABEL_RSS_14 = 0,
        MPOS_LABEL_RSS_14_TRUNCATED = 1,
        MPOS_LABEL_RSS_14_STACKED = 2,
        MPOS_LABEL_RSS_14_STACKED_OMNIDIRECTIONAL = 3,
        MPOS_LABEL_RSS_LIMITED = 4,
        MPOS_LABEL_RSS_EXPANDED_STACKED = 5,
        MPOS_LABEL_RSS_UPC_A = 6,
        MPOS_LABEL_RSS_UPC_E = 7
    }
}
