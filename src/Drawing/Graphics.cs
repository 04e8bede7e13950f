/*
 * Turns System.Drawing-style drawing calls into PDF content-stream operators for one page, after a
 * flip written by the constructor puts the origin at the top-left with y growing down. A stack of
 * graphic states mirrors the PDF state, so colour, width, miter and dash operators are written
 * only when they change. Save and Restore push and pop that stack together with q/Q and a snapshot
 * of the transform. Changes to the world transform arrive through the Transformed event, and
 * OnTransformed writes only the cm that takes the matrix already in the stream to the new one.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using JalvoRia.PDF.Objects;

namespace JalvoRia.PDF.Drawing
{
	/// <summary>
	/// Draws on a page the way System.Drawing.Graphics does (origin top-left, y down, point unit)
	/// and writes the PDF operators into the page's content stream.
	/// </summary>
	public class Graphics : ContentObject
	{
		#region Field
		/// <summary>
		/// May be null; only its horizontal DPI is read, for texture brushes, with 96 used when it
		/// is null.
		/// </summary>
		protected System.Drawing.Graphics m_Graphics;
		protected Matrix m_Transform;
		/// <summary>
		/// Starts as identity because it tracks the matrix relative to the flip; OnTransformed and
		/// Restore keep it equal to what the cm operators written since then have built up.
		/// </summary>
		protected System.Drawing.Drawing2D.Matrix m_StreamMatrix;	// matrix already written with cm (after the page flip)
		protected GraphicsUnit m_PageUnit = GraphicsUnit.Point;
		/// <summary>
		/// Points per page unit, 1 for points; DrawString divides the font size by it and
		/// OnTransformed appends it to the transform.
		/// </summary>
		protected float m_PageScale = 1f;
		/// <summary>
		/// Its top element mirrors the current PDF state; the setters compare against it to skip
		/// operators that would repeat the current value.
		/// </summary>
		private GraphicStateStack m_States;
		/// <summary>
		/// Holds one entry per Save: the transform, a copy of the stream matrix, the unit and the
		/// scale. Restore pops it in step with m_States.
		/// </summary>
		private Stack m_SavedTransforms;

		/// <summary>
		/// Clip points come back as integers at ten times their size, so clip coordinates keep one
		/// decimal; for example, 123.4 is carried as 1234.
		/// </summary>
		private const int CLIP_MAGNIFICATION = 10;
		private const float ITALIC_SLANT = 0.21f;	// tan 12 degrees
		private const float BOLD_STROKE = 0.03f;	// stroke width in em for emulated bold
		#endregion

		#region Constructor
		/// <summary>
		/// The flip "1 0 0 -1 0 H cm" maps y to H − y; with a page height of 842, y = 0 lands on
		/// the top edge.
		/// </summary>
		internal Graphics(PageObject page, System.Drawing.Graphics g) : base(page)
		{
			m_Graphics = g;
			m_States = new GraphicStateStack();
			m_SavedTransforms = new Stack();
			m_StreamMatrix = new System.Drawing.Drawing2D.Matrix();
			m_Transform = new Matrix();
			// Subscribing here makes every later change to the transform write its own cm through
			// OnTransformed.
			m_Transform.Transformed += new Matrix.TransformEventHandler(OnTransformed);

			// flip the page: origin at the top-left, y down
			m_Writer.Write("1 0 0 -1 0 " + F(page.PaperSize.Height) + " cm\n");
			// the state starts with a white paint colour; make the stream agree
			WriteFillColor(m_States.TopElement.PaintColor);
		}
		#endregion

		#region Property
		/// <summary>
		/// World transform of this page.
		/// </summary>
		public Matrix Transform
		{
			get { return m_Transform; }
		}

		/// <summary>
		/// Unit of the coordinates.
		/// </summary>
		public GraphicsUnit PageUnit
		{
			get { return m_PageUnit; }
			set
			{
				float scale = GetUnitScale(value);
				m_PageUnit = value;
				// Only the change from the old scale is handed to the transform. Going from points
				// to millimetres gives 2.83465 / 1, and then going on to inches gives 72 / 2.83465
				// = 25.4.
				float ratio = scale / m_PageScale;
				m_PageScale = scale;
				m_Transform.PageUnitScale(ratio, ratio);
			}
		}
		#endregion

		#region State
		public void Save()
		{
			GraphicState top = m_States.TopElement;
			GraphicState state = (GraphicState)top.Clone();
			m_States.Push(state);
			// Each Save pushes exactly one state and one snapshot, and Restore pops both together
			// with its Q.
			m_SavedTransforms.Push(new object[] { m_Transform.TransformMatrix, m_StreamMatrix.Clone(), m_PageUnit, m_PageScale });
			Writer.Write("q\n");
		}

		public void Restore()
		{
			// An unmatched Restore writes nothing, so the stream never gets a Q without a q.
			if(m_SavedTransforms.Count == 0) return;
			m_States.Pop();
			Writer.Write("Q\n");

			object[] saved = (object[])m_SavedTransforms.Pop();
			m_StreamMatrix = (System.Drawing.Drawing2D.Matrix)saved[1];
			m_PageUnit = (GraphicsUnit)saved[2];
			m_PageScale = (float)saved[3];
			// put the matrix back without writing (Q already did it)
			m_Transform.Transformed -= new Matrix.TransformEventHandler(OnTransformed);
			m_Transform.Reset();
			m_Transform.Multiply((System.Drawing.Drawing2D.Matrix)saved[0]);
			// The page-unit scale is applied again only when the saved unit was not points or
			// world.
			if(m_PageScale != 1f) m_Transform.PageUnitScale(m_PageScale, m_PageScale);
			m_Transform.Transformed += new Matrix.TransformEventHandler(OnTransformed);
		}
		#endregion

		#region Drawing
		public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
		{
			// SetPen writes only the stroke settings that differ from the current state, before
			// the path is stroked.
			SetPen(pen);
			Writer.Write(F(x1) + " " + F(y1) + " m " + F(x2) + " " + F(y2) + " l S\n");
		}

		public void DrawRectangle(Pen pen, float x, float y, float width, float height)
		{
			SetPen(pen);
			// re adds a rectangle from x, y with the given width and height, and the page flip
			// makes it extend downward.
			Writer.Write(F(x) + " " + F(y) + " " + F(width) + " " + F(height) + " re S\n");
		}

		public void FillRectangle(Brush brush, float x, float y, float width, float height)
		{
			// A solid brush sets the fill colour. A brush of any other type than these two fills
			// with whatever colour is already current.
			if(brush is SolidBrush)
			{
				SetFillColor(((SolidBrush)brush).Color);
			}
			else if(brush is TextureBrush)
			{
				short dpi = (m_Graphics == null) ? (short)96 : (short)m_Graphics.DpiX;
				// The texture becomes a pattern resource, and scn selects it in the Pattern colour
				// space.
				PatternObject pattern = m_Page.Resource.UsePatternObject((TextureBrush)brush, dpi);
				Writer.Write("/Pattern cs /" + pattern.Name + " scn\n");
				// Marking the colour empty makes the next SetFillColor write rg even for the same
				// colour, which also brings the fill back to DeviceRGB.
				m_States.TopElement.PaintColor = Color.Empty;	// the colour space is no longer DeviceRGB
			}
			Writer.Write(F(x) + " " + F(y) + " " + F(width) + " " + F(height) + " re f\n");
		}

		public void DrawString(string s, System.Drawing.Font font, Brush brush, float x, float y)
		{
			ResourcesObject res = m_Page.Resource;
			FontObject fontObj = res.GetFontObject(font);
			fontObj.LoadFontData(res.ResourceManager.IsEmbed(font.Name));

			int width;
			// The returned text already holds the text operators for all its lines. An empty
			// result means there is nothing to draw, so not even BT/ET is written.
			string text = fontObj.SetUseTextMultiLine(s, res, out width);
			if(text.Length == 0) return;

			// Any brush other than a solid one draws text in black.
			Color color = (brush is SolidBrush) ? ((SolidBrush)brush).Color : Color.Black;
			// Tm works in the current user space, so the size is divided by the page scale; 12 pt
			// in millimetres gives 12 / 2.83465 ≈ 4.2333 units.
			float size = font.SizeInPoints / m_PageScale;
			GraphicState state = m_States.TopElement;

			SetFillColor(color);
			int mode = 0;
			// Bold that the face lacks is emulated with render mode 2 (fill, then stroke), using a
			// stroke in the text colour 3 % of the size wide, which is 0.36 at size 12.
			if((fontObj.IsEmulateFontStyle & FontStyle.Bold) == FontStyle.Bold)
			{
				mode = 2;
				SetStrokeColor(color);
				SetLineWidth(size * BOLD_STROKE);
			}
			float slant = 0f;
			if((fontObj.IsEmulateFontStyle & FontStyle.Italic) == FontStyle.Italic)
			{
				// The slant goes into the c entry of Tm, 2.52 at size 12. With a = size and c =
				// size × 0.21, a Td of 0.21, −1 moves x by size × 0.21 − size × 0.21 = 0, so the
				// replacement only affects the exact sequence shown.
				slant = size * ITALIC_SLANT;
				// T* would follow the slanted y axis; step straight down instead
				text = text.Replace(" 1 TL T*\n", " " + F(ITALIC_SLANT) + " -1 Td\n");
			}

			Writer.Write("BT\n");
			// Tr is written only when the mode changes, and the text state is then replaced by a
			// fresh one that holds only the new mode.
			if(state.TState.TextRenderMode != mode)
			{
				Writer.Write(mode.ToString(CultureInfo.InvariantCulture) + " Tr\n");
				state.TState = new TextState();
				state.TState.TextRenderMode = mode;
			}
			// y is the top of the text, and BaseLine is in thousandths of the em; a BaseLine of
			// 880 at size 12 puts the baseline 10.56 below y.
			float baseLine = y + fontObj.BaseLine * size / 1000f;
			// The negative d entry turns the glyphs upright again inside the flipped page.
			Writer.Write(F(size) + " 0 " + F(slant) + " " + F(-size) + " " + F(x) + " " + F(baseLine) + " Tm\n");
			Writer.Write(text);
			Writer.Write("\nET\n");
		}

		public void DrawImage(Image image, float x, float y, float width, float height)
		{
			// The image is added to the page resources and drawn by name with Do. The q and Q
			// around its cm keep the matrix that OnTransformed tracks unchanged, and the unit
			// square lands on x..x+width, y..y+height with its top row at y.
			ImageObject img = m_Page.Resource.UseImageObject(new ImageBinary(image));
			// image space is y up: flip it back inside the y-down page
			Writer.Write("q " + F(width) + " 0 0 " + F(-height) + " " + F(x) + " " + F(y + height) + " cm /" + img.Name + " Do Q\n");
		}

		public void SetClip(System.Drawing.Region region)
		{
			// The region is turned into integer outline points at CLIP_MAGNIFICATION times their
			// size, laid out on the page's paper size.
			ArrayList[] paths = EMF.Region.GetClipPath(region, CLIP_MAGNIFICATION, m_Page.PaperSize);
			foreach(ArrayList path in paths)
			{
				for(int i = 0; i < path.Count; i++)
				{
					Point pt = (Point)path[i];
					// The first point of each path starts it with m, and the remaining points add
					// lines; h then closes the path.
					Writer.Write(F((float)pt.X / CLIP_MAGNIFICATION) + " " + F((float)pt.Y / CLIP_MAGNIFICATION) + ((i == 0) ? " m\n" : " l\n"));
				}
				Writer.Write("h\n");
			}
			// W makes all the paths together the clip under the nonzero rule, and n ends the path
			// without painting. Since only a Q can widen the clip again, it lasts until the
			// enclosing Restore.
			Writer.Write("W n\n");
		}
		#endregion

		#region Internal
		// writes the cm that brings the stream's matrix to the transform (world x page unit)
		private void OnTransformed(object sender, Matrix.TranformedEventArgs e)
		{
			System.Drawing.Drawing2D.Matrix target = m_Transform.TransformMatrix;
			// The target is the world transform with the page-unit scale appended.
			target.Scale(m_PageScale, m_PageScale, MatrixOrder.Append);

			System.Drawing.Drawing2D.Matrix inverse = m_StreamMatrix.Clone();
			inverse.Invert();
			System.Drawing.Drawing2D.Matrix diff = target.Clone();
			// diff is the target times the inverse of the stream matrix, so prepending diff to the
			// stream matrix gives the target, as cm does. A stream at translate 10,0 and a target
			// at translate 30,0 give 1 0 0 1 20 0 cm.
			diff.Multiply(inverse, MatrixOrder.Append);
			// The matrix is updated before the identity test, so a change that cancels out writes
			// nothing.
			m_StreamMatrix = target;
			if(diff.IsIdentity) return;

			float[] el = diff.Elements;
			Writer.Write(F(el[0]) + " " + F(el[1]) + " " + F(el[2]) + " " + F(el[3]) + " " + F(el[4]) + " " + F(el[5]) + " cm\n");
		}

		private static float GetUnitScale(GraphicsUnit unit)
		{
			// Points per unit: inch 72, millimetre 72 / 25.4 ≈ 2.835, document 72 / 300 = 0.24,
			// and pixel or display at 96 per inch 0.75.
			switch(unit)
			{
				case GraphicsUnit.Inch:			return 72f;
				case GraphicsUnit.Millimeter:	return 72f / 25.4f;
				case GraphicsUnit.Document:		return 72f / 300f;
				case GraphicsUnit.Pixel:
				case GraphicsUnit.Display:		return 72f / 96f;
				default:						return 1f;	// Point, World
			}
		}

		private void SetPen(Pen pen)
		{
			GraphicState state = m_States.TopElement;
			SetStrokeColor(pen.Color);
			SetLineWidth(pen.Width);
			if(state.MilterLimit != pen.MiterLimit)
			{
				state.MilterLimit = pen.MiterLimit;
				Writer.Write(F(pen.MiterLimit) + " M\n");
			}

			float[] pattern = null;
			switch(pen.DashStyle)
			{
				// Dash lengths are counted in pen widths, so Dash with a pen 2 wide writes [6 2] 0
				// d. Solid keeps no pattern and writes [] 0 d.
				case DashStyle.Dash:		pattern = new float[] { 3, 1 }; break;
				case DashStyle.Dot:			pattern = new float[] { 1, 1 }; break;
				case DashStyle.DashDot:		pattern = new float[] { 3, 1, 1, 1 }; break;
				case DashStyle.DashDotDot:	pattern = new float[] { 3, 1, 1, 1, 1, 1 }; break;
				case DashStyle.Custom:		pattern = pen.DashPattern; break;
			}
			// System.Drawing scales the dash by the pen width
			float[] dash = new float[(pattern == null) ? 0 : pattern.Length];
			for(int i = 0; i < dash.Length; i++) dash[i] = pattern[i] * pen.Width;
			float offset = (pattern == null) ? 0f : pen.DashOffset * pen.Width;

			// The comparison is by value, so an unchanged pen writes no d operator; the state
			// keeps the style, the pattern and the scaled array for later calls.
			if(!SameDash(state.DashArray, dash) || state.DashOffset != offset)
			{
				state.DashStyle = pen.DashStyle;
				state.DashPattern = pattern;
				state.DashArray = dash;
				state.DashOffset = offset;
				string s = "[";
				for(int i = 0; i < dash.Length; i++) s += ((i == 0) ? "" : " ") + F(dash[i]);
				Writer.Write(s + "] " + F(offset) + " d\n");
			}
		}

		private static bool SameDash(float[] a, float[] b)
		{
			// A null array and an empty one count as the same.
			int na = (a == null) ? 0 : a.Length;
			int nb = (b == null) ? 0 : b.Length;
			if(na != nb) return false;
			for(int i = 0; i < na; i++)
			{
				if(a[i] != b[i]) return false;
			}
			return true;
		}

		private void SetLineWidth(float width)
		{
			GraphicState state = m_States.TopElement;
			if(state.LineWidth == width) return;
			state.LineWidth = width;
			Writer.Write(F(width) + " w\n");
		}

		private void SetStrokeColor(Color color)
		{
			GraphicState state = m_States.TopElement;
			// The IsEmpty test forces a write after a pattern fill. Alpha plays no part in the
			// comparison that matters, since RGB writes only red, green and blue.
			if(state.StrokeColor.ToArgb() == color.ToArgb() && !state.StrokeColor.IsEmpty) return;
			state.StrokeColor = color;
			Writer.Write(RGB(color) + " RG\n");
		}

		private void SetFillColor(Color color)
		{
			GraphicState state = m_States.TopElement;
			if(state.PaintColor.ToArgb() == color.ToArgb() && !state.PaintColor.IsEmpty) return;
			state.PaintColor = color;
			WriteFillColor(color);
		}

		/// <summary>
		/// Writes without comparing, for the constructor, which must make the stream match the
		/// state's starting colour.
		/// </summary>
		private void WriteFillColor(Color color)
		{
			Writer.Write(RGB(color) + " rg\n");
		}

		private static string RGB(Color color)
		{
			// Each channel is scaled to 0..1, so 128 becomes 0.50196.
			return F(color.R / 255f) + " " + F(color.G / 255f) + " " + F(color.B / 255f);
		}

		private static string F(float value)
		{
			// The invariant culture keeps a dot as the decimal separator in any locale. Up to five
			// decimals are written with no trailing zeros, so 2 gives "2" and 1/3 gives "0.33333".
			return value.ToString("0.#####", CultureInfo.InvariantCulture);
		}
		#endregion
	}
}
