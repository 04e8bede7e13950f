/*
 * Supplies a string constant to the nested partial class AdobeCmapGB1.
 */
namespace JalvoRia.PDF.Font
{
	public partial class AdobeCmap
	{
		internal partial class AdobeCmapGB1 : AdobeCmapBase
		{
			/// <summary>
			/// As a const, this value is copied into each referencing assembly.
			/// </summary>
			public const string c_MapData =
@"";
		}
	}
}
