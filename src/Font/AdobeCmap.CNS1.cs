/*
 * Builds the CNS1 ordering's table from the UniCNS UCS2-H CMap resource.
 */
namespace JalvoRia.PDF.Font
{
	public partial class AdobeCmap
	{
		internal partial class AdobeCmapCNS1 : AdobeCmapBase
		{
			internal AdobeCmapCNS1() : base(Resource.UniCNS_UCS2_H)
			{
			}
		}
	}
}
