/*
 * Holds a bit-block transfer record: destination box, raster operation, source origin and
 * transform, background colour, and source bitmap offsets and sizes.
 */
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	// [2.3.1.2]
	public class EMR_BITBLT : Record 
	{
		public RECTL rclBounds;
		public int xDest;
		public int yDest;
		public int cxDest;
		public int cyDest;
		public uint dwRop;
		public int xSrc;
		public int ySrc;
		public XFORM xformSrc;
		public uint crBkColorSrc;
		public uint iUsageSrc;
		public uint offBmiSrc;
		public uint cbBmiSrc;
		public uint offBitsSrc;
		public uint cbBitsSrc;
	}
}
