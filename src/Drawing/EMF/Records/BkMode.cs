/*
 * Enumerates the two background modes: transparent as 1, opaque as 2.
 */
namespace JalvoRia.PDF.Drawing.EMF.Records
{
	public enum BkMode
	{
		TRANSPARENT = 1,
		OPAQUE      = 2,
	}
}
