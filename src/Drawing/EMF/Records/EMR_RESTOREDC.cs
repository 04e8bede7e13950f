/*
 * Holds a restore-state record with one signed relative index, iRelative.
 */
using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	// [2.3.13]
	public class EMR_RESTOREDC : Record 
	{
		public int iRelative;

	}
}
