/*
 * Holds a stretch-DIB record. Read first calls base.Read, which returns a byte count. It then
 * copies the next cbBitsSrc bytes into BitsSrc and returns both counts summed.
 */
using System;

using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	// [2.3.1.4]
	public class EMR_STRETCHDIBITS : Record 
	{
		public RECTL rclBounds;
		public int xDest;
		public int yDest;
		public int xSrc;
		public int ySrc;
		public int cxSrc;
		public int cySrc;
		public uint offBmiSrc;
		public int cbBmiSrc;
		public uint offBitsSrc;
		public int cbBitsSrc;
		public uint iUsageSrc;
		public uint dwRop;
		public int cxDest;
		public int cyDest;
		public BITMAPINFOHEADER BmiSrc;
		public byte[] BitsSrc;

		public override int Read(byte[] buf, int pos, int len)
		{
			int nRead = 0;
			int n = base.Read(buf, pos, len);
			pos += n;
			nRead += n;

			// pos is range-checked first, so buf.Length - pos cannot overflow; with 100 bytes and
			// pos 60, a cbBitsSrc of 50 exceeds 40 and throws.
			if (cbBitsSrc < 0 || pos < 0 || pos > buf.Length || cbBitsSrc > buf.Length - pos)
			{
				throw new ArgumentException("Bitmap data size exceeds the record buffer.");
			}

			BitsSrc = new byte[cbBitsSrc];
			Array.Copy(buf, pos, BitsSrc, 0, cbBitsSrc);
			pos += cbBitsSrc;
			nRead += cbBitsSrc;

			return nRead;
		}
	}
}
