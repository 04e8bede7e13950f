/*
 * Turns a System.Drawing region into lists of integer points, scaled by magnification, for use as
 * clip outlines. For a region that is not the simple case, it records a black fill clipped to the
 * region into an in-memory metafile, parses that with Reader and keeps the polygon records as
 * point lists. The simple case, a run that finds no polygons, and a failure each fall back to a
 * rectangle outline.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;

using JalvoRia.PDF.Drawing.EMF.Records;

namespace JalvoRia.PDF.Drawing.EMF
{
	/// <summary>
	/// Converts a clipping region into point outlines.
	/// </summary>
	public class Region
	{
		/// <summary>
		/// Passes the list through unchanged.
		/// </summary>
		static ArrayList OptimizePoints(ArrayList pts)
		{
			return pts;
		}

		public static ArrayList[] GetClipPath(System.Drawing.Region rgn, int magnification, SizeF paperSize)
		{
			System.Drawing.Graphics g;
			RectangleF bounds;
			ArrayList paths = new ArrayList();

			// A screen Graphics supplies the device context for the metafile and the context for
			// measuring bounds.
			g = System.Drawing.Graphics.FromHwnd(System.IntPtr.Zero);
			GraphicsState state = g.Save();

			if( rgn.GetRegionData().Data.Length == 36 )
			{
				// ｸﾘｯﾌﾟ領域が四角形の場合は簡単なのでそっちで対応する。
				g.PageUnit = GraphicsUnit.Pixel;
				// Bounds are taken in pixels; no path is added here, so the outline comes from the
				// fallback at the end.
				bounds = rgn.GetBounds(g);
				g.Restore(state);
				g.Dispose();
			}
			else
			{
				bounds = rgn.GetBounds(g);

				// EmfにクリップさせてRecordを得る。
				g.SetClip(rgn, System.Drawing.Drawing2D.CombineMode.Replace);
				// 全体を描画対象にするには、境界からはみ出すようにするとよい。
				RectangleF rc = bounds;

				// Grows the frame one unit on every side: x 10, y 10, width 100, height 50 becomes
				// 9, 9, 102, 52.
				rc.Offset(-1, -1);
				rc.Width += 2;
				rc.Height += 2;

				try
				{
					IntPtr hdc = g.GetHdc();

					MemoryStream strm = new MemoryStream();
					Metafile emf = new Metafile(strm, hdc, rc, MetafileFrameUnit.Pixel);

					g.ReleaseHdc(hdc);
					g.Restore(state);
					g.Dispose();
					g = System.Drawing.Graphics.FromImage(emf);
					// Scaling before drawing makes the recorded coordinates already multiplied by
					// magnification.
					g.ScaleTransform(magnification, magnification);

					g.SetClip(rgn, System.Drawing.Drawing2D.CombineMode.Replace);
					g.IntersectClip(rc);
					g.FillRectangle(Brushes.Black, rc);
					emf.Dispose();
					g.Dispose();

					// Emfストリームの先頭へ戻る。
					strm.Seek(0, SeekOrigin.Begin);
					// Only the four polygon kinds and EMR_MODIFYWORLDTRANSFORM are built.
					foreach( Record rec in EMF.Reader.Read(strm, 
						new Type[]{ typeof(EMR_POLYGON16), typeof(EMR_POLYPOLYGON16), 
									typeof(EMR_POLYGON),   typeof(EMR_POLYPOLYGON), typeof(EMR_MODIFYWORLDTRANSFORM)}) )
					{
						if( rec is EMR_MODIFYWORLDTRANSFORM ) break;	// 終わり
						else if( rec is EMR_POLYGON16 )
						{
							//嘘座標を含んでいる場合の対策
							int invalid = 0;
							EMR_POLYGON16 rec16 = (EMR_POLYGON16)rec;
							ArrayList aryPoints = new ArrayList();
							foreach( POINTS pt in rec16.apts )
							{
								// A point is invalid outside 0 to bounds times magnification; with
								// magnification 2 and bounds.Right 100, x 201 is invalid.
								if( pt.x < 0 || bounds.Right  * magnification < pt.x
									|| pt.y < 0 || bounds.Bottom * magnification < pt.y )
								{
									invalid++;
								}

								aryPoints.Add(new Point(pt.x, pt.y));
							}

							// The polygon is dropped only when every point is invalid.
							if( invalid < rec16.apts.Length )
							{
								paths.Add(OptimizePoints(aryPoints));
							}
						}
						else if( rec is EMR_POLYGON )
						{
							EMR_POLYGON rec32 = (EMR_POLYGON)rec;
							ArrayList aryPoints = new ArrayList();

							foreach( POINTL pt in rec32.apts )
							{
								aryPoints.Add(new Point(pt.x, pt.y));
							}

							paths.Add(OptimizePoints(aryPoints));
						}
						else if( rec is EMR_POLYPOLYGON16 )
						{
							EMR_POLYPOLYGON16 rec16 = (EMR_POLYPOLYGON16)rec;

							// p walks the shared point array across all polygons, each taking
							// aPolyCounts[i] points in turn.
							int p = 0;
							for( int i = 0; i < rec16.nPolys; i++ )
							{
								ArrayList aryPoints = new ArrayList();
								for( int j = 0; j < rec16.aPolyCounts[i]; j++, p++ )
								{
									POINTS p16 = rec16.apts[p];

									aryPoints.Add(new Point(p16.x, p16.y));
								}
								paths.Add(OptimizePoints(aryPoints));
							}
						}
						else if( rec is EMR_POLYPOLYGON )
						{
							EMR_POLYPOLYGON rec32 = (EMR_POLYPOLYGON)rec;
							int p = 0;
							foreach( uint polyCount in rec32.aPolyCounts )
							{
								ArrayList aryPoints = new ArrayList();
								for( int j = 0; j < polyCount; j++, p++ )
								{
									POINTL p32 = rec32.apts[p];

									aryPoints.Add(new Point(p32.x, p32.y));
								}
								paths.Add(OptimizePoints(aryPoints));
							}
						}
					}
					strm.Close();
				}
				catch
				{
					// Any failure adds the scaled rc as a closed five-point rectangle.
					ArrayList aryPoints = new ArrayList();
					aryPoints.Add(new Point((int)(rc.Left*magnification), (int)(rc.Top*magnification)));
					aryPoints.Add(new Point((int)(rc.Left*magnification), (int)(rc.Bottom*magnification)));
					aryPoints.Add(new Point((int)(rc.Right*magnification), (int)(rc.Bottom*magnification)));
					aryPoints.Add(new Point((int)(rc.Right*magnification), (int)(rc.Top*magnification)));
					aryPoints.Add(new Point((int)(rc.Left*magnification), (int)(rc.Top*magnification)));
					paths.Add(aryPoints);
				}
			}

			// When nothing was added, the scaled bounds become a four-point outline whose top edge
			// is raised one unit.
			if( paths.Count == 0 )
			{
				ArrayList aryPoints = new ArrayList();
				aryPoints.Add(new Point((int)(bounds.Left*magnification), (int)(bounds.Top*magnification) - 1));
				aryPoints.Add(new Point((int)(bounds.Left*magnification), (int)(bounds.Bottom*magnification)));
				aryPoints.Add(new Point((int)(bounds.Right*magnification), (int)(bounds.Bottom*magnification)));
				aryPoints.Add(new Point((int)(bounds.Right*magnification), (int)(bounds.Top*magnification) - 1));
				paths.Add(aryPoints);
			}
			// Each element is an ArrayList of Point.
			return (ArrayList[])paths.ToArray(typeof(ArrayList));
		}
	}
}
