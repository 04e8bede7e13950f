/*
 * Holds the stroke, fill, line, dash and text settings of one graphics state, defaulting to black
 * stroke, white paint, line width 1 and limit 10.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace JalvoRia.PDF.Drawing
{
	/// <summary>
	/// Graphic state that is defined by PDF specification.
	/// </summary>
	internal class GraphicState : ICloneable
	{
		public Color StrokeColor = Color.Black;
		public Color PaintColor  = Color.White;
		public float LineWidth = 1.0f;
		public float MilterLimit = 10.0f;

		public float DashOffset;
		public float[] DashArray;
		public DashStyle DashStyle;
		public float[] DashPattern;
		public TextState TState = new TextState();

		public GraphicState()
		{ }

		public object Clone()
		{
			// The copy is shallow, so DashArray and DashPattern are shared with the original;
			// TState is replaced, and only TextRenderMode is carried over.
			GraphicState state = (GraphicState)MemberwiseClone();
			state.TState = new TextState();
			state.TState.TextRenderMode = TState.TextRenderMode;
			return state;
		}
	}

	internal class TextState
	{
		public int TextRenderMode;
		public TextState()
		{ }
	}
}
