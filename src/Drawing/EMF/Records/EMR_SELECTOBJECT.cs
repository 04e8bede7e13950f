/*
 * Holds a select-object record naming one object index, zero by default.
 */
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	// [2.3.15]
	public class EMR_SELECTOBJECT : Record 
	{
		public uint ihObject = 0;
	}
}
