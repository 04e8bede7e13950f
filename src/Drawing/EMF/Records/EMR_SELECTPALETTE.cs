/*
 * Holds a select-palette record naming one palette index, ihPal, default 0.
 */
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	public class EMR_SELECTPALETTE : Record 
	{
		public uint ihPal = 0;
	}
}
