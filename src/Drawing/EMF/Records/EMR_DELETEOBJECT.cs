/*
 * Holds a delete-object record carrying one object index, ihObject.
 */
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	// [2.3.16]
	public class EMR_DELETEOBJECT : Record 
	{
		public uint ihObject;
	}
}
