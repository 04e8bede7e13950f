/*
 * Holds a text-output record: bounds, graphics mode, x and y scale factors, and the text block.
 */
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	// [2.3.5.5]
	public class EMR_EXTTEXTOUTW : Record 
	{
		public RECTL rclBounds;
		public uint iGraphicsMode;
		public float exScale;
		public float eyScale;
		public EMRTEXT emrtext;
	}
}
