/*
 * Defines the Japan1 CMap, which passes the UniJIS_UCS2_H resource to its base class.
 */
namespace JalvoRia.PDF.Font 
{
    public partial class AdobeCmap
    {
        internal partial class AdobeCmapJapan1 : AdobeCmapBase
        {
            internal AdobeCmapJapan1() : base(Resource.UniJIS_UCS2_H)
            {
            }
        }
    }
}
