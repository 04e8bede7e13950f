/*
 * Holds a font-creation record, and on the first Play builds a System.Drawing font from its
 * LOGFONT, keeping it cached until Dispose releases it.
 */
using System;

using JalvoRia.PDF.Drawing;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	// [2.3.7.3]
	public class EMR_EXTCREATEFONTINDIRECTW : Record 
	{
		[ObjectID]
		public uint ihFont = 0;
		public LOGFONT elfw;
		private System.Drawing.Font m_Font;
		private const float DEFAULT_HEIGHT = 16f;	// pixels, the height of GDI's system font

		public override void Dispose()
		{
			if (m_Font != null) m_Font.Dispose();
			// Clearing the field makes a repeat Dispose a no-op.
			m_Font = null;
			base.Dispose();
		}

		public override void Play(Graphics g)
		{
			if (m_Font == null)
			{
				// A negative height such as -12 becomes size 12, measured in pixels.
				float size = Math.Abs(elfw.lfHeight);
				if (size == 0) size = DEFAULT_HEIGHT;	// height 0 asks for the default height
				System.Drawing.FontStyle style = System.Drawing.FontStyle.Regular;
				if (elfw.lfItalic != 0)
				{
					style |= System.Drawing.FontStyle.Italic;
				}
				if (elfw.lfStrikeOut != 0)
				{
					style |= System.Drawing.FontStyle.Strikeout;
				}
				if (elfw.lfUnderline != 0)
				{
					style |= System.Drawing.FontStyle.Underline;
				}
				// Only weights above 400 turn bold, so 700 does and 400 stays regular.
				if (elfw.lfWeight > 400)
				{
					style |= System.Drawing.FontStyle.Bold;
				}
				m_Font = new System.Drawing.Font(elfw.lfFaceName, size, style, System.Drawing.GraphicsUnit.Pixel, elfw.lfCharSet);
			}
		}
	}
}
