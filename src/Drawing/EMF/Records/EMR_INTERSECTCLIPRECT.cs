/*
 * Holds an intersect-clip record whose only data is one clip rectangle.
 */
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	// [2.3.9]
	public class EMR_INTERSECTCLIPRECT : Record 
	{
		public RECTL rclClip;
	}
}
