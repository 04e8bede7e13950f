/*
 * Holds a set-background-colour record with one packed colour value, crColor.
 */
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	// [2.3.3]
	public class EMR_SETBKCOLOR : Record 
	{
		public uint crColor = 0;
	}
}
