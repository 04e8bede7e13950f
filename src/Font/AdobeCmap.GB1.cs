namespace JalvoRia.PDF.Font
{
    // <summary>
    // Adobe CMap parser
    // </summary>
    public partial class AdobeCmap
    {
        // <summary>
        // Adobe CMap GB1 parser
        // </summary>
        internal partial class AdobeCmapGB1 : AdobeCmapBase
        {
            /// <summary>
            /// Every instance decompresses the UniGB-UCS2-H CMap again through Resource.
            /// </summary>
            internal AdobeCmapGB1() : base(Resource.UniGB_UCS2_H)
            {
            }
        }
    }
}
