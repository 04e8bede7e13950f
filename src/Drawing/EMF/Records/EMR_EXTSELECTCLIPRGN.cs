/*
 * Holds a clip-region record: region data byte count, combine mode and region data.
 */
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	// [2.3.29]
	public class EMR_EXTSELECTCLIPRGN : Record 
	{
		public uint cbRgnData = 0;
		public int iMode = 0;
		public RGNDATA rgnData;
	}
}
