/*
 * Holds a world-transform change: an XFORM matrix and a mode, defaulting to 0.
 */
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	// [2.3.14]
	public class EMR_MODIFYWORLDTRANSFORM : Record 
	{
		public XFORM xform;
		public uint iMode = 0;
	}
}
