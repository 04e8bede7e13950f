/*
 * Defines metafile record types whose binary layout is decoded by reflection. Record.Read walks
 * the public instance fields and decodes each supported primitive or nested record from a byte
 * buffer, moving one cursor forward. Structure classes are field-only layouts, while the region,
 * font, text and polygon records override Read to decode the variable-length data after their
 * fixed fields. Each Read returns the bytes it consumed, so a caller can move on to the next field
 * or element. ToString dumps fields and properties by reflection, adding hex forms for integer
 * fields.
 */
using System;
using System.Collections;
using System.ComponentModel.Design.Serialization;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;

namespace JalvoRia.PDF.Drawing.EMF.Records
{
	/// <summary>
	/// Marks an int or uint field whose decoded value Read also copies into ObjectID.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	internal class ObjectIDAttribute : System.Attribute
	{
	}

	/// <summary>
	/// メタファイルレコードであるクラス
	/// </summary>
	public class Record : IDisposable
	{
		/// <summary>
		/// Stays -1 unless Read decodes a field marked with ObjectIDAttribute.
		/// </summary>
		protected int m_ObjectID = -1;
		public int ObjectID
		{
			get {return m_ObjectID;}
		}

		/// <summary>
		/// Only clears the document link set by SetDocument.
		/// </summary>
		public virtual void Dispose()
		{
			m_Document = null;
		}

		IDocument	m_Document;

		/// <summary>
		/// Reader calls this before Read; records created inside Read for nested fields are never
		/// given a document.
		/// </summary>
		internal void SetDocument(IDocument doc)
		{
			m_Document = doc;
		}

		/// <summary>
		/// バイナリデータを読み込む
		/// </summary>
		/// <param name="buf"></param>
		/// <param name="pos"></param>
		/// <param name="len"></param>
		/// <returns></returns>
		public virtual int Read(byte[] buf, int pos, int len)
		{
			// The byte layout is the order in which GetFields returns the public instance fields;
			// the buffer must hold every fixed field from pos on, because len is tracked but never
			// used to stop.
			int read = 0;

			// Arrays and other unlisted field types match no branch, add zero bytes and keep their
			// value; apts in the polygon records is left for the override.
			foreach( FieldInfo fi in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public) )
			{
				int sz = 0;
				object val = fi.GetValue(this);

				// Inherited attributes count too, because the lookup passes true.
				bool objectID = fi.GetCustomAttributes(typeof(ObjectIDAttribute), true).Length != 0;

				// Only direct subclasses of Record are decoded recursively; the nested record's
				// byte count moves the cursor, so a RECTL field consumes 16 bytes.
				if( fi.FieldType.BaseType == typeof(Record) )
				{
					ConstructorInfo ctor = fi.FieldType.GetConstructor(new Type[0]);
					Record rec = (Record)(new InstanceDescriptor(ctor, new ArrayList()).Invoke());
					sz = rec.Read(buf, pos, len);
					fi.SetValue(this, rec);
				}
				else if( fi.FieldType == typeof(byte) )
				{
					// A byte field takes one byte; the wider values use BitConverter, which
					// follows the machine's byte order.
					fi.SetValue(this, buf[pos]);
					sz = 1;
				}
				else if( fi.FieldType == typeof(short) )
				{
					fi.SetValue(this, System.BitConverter.ToInt16(buf, pos));
					sz = 2;
				}
				else if( fi.FieldType == typeof(ushort) )
				{
					fi.SetValue(this, System.BitConverter.ToUInt16(buf, pos));
					sz = 2;
				}
				else if( fi.FieldType == typeof(int) )
				{
					int val2 = System.BitConverter.ToInt32(buf, pos);
					fi.SetValue(this, val2);

					if( objectID ) m_ObjectID = val2;
					sz = 4;
				}
				else if( fi.FieldType == typeof(uint) )
				{
					uint val2 = System.BitConverter.ToUInt32(buf, pos);
					fi.SetValue(this, val2);

					// The cast is unchecked, so a marked uint of 0xFFFFFFFF becomes ObjectID -1.
					if( objectID ) m_ObjectID = (int)val2;
					sz = 4;
				}
				else if( fi.FieldType == typeof(float) )
				{
					fi.SetValue(this, System.BitConverter.ToSingle(buf, pos));
					sz = 4;
				}

				// Cursor, remaining length and total advance together; an unmatched field leaves
				// all three unchanged.
				pos  += sz;
				len  -= sz;
				read += sz;
			}

			return read;
		}

		/// <summary>
		/// 描画要求を行う。
		/// </summary>
		/// <param name="g">描画デバイス</param>
		public virtual void Play(Graphics g)
		{
		}

		#region ToString()
		/// <summary>
		/// Builds an indented dump: each name line starts with spc, and nested records recurse with
		/// two more spaces.
		/// </summary>
		private string ToString(string spc)
		{
			string ret = "";
			ret += GetType().Name + " = {\n";
			// GetMembers also returns methods, constructors and events, which match neither branch
			// and are skipped.
			foreach( MemberInfo mi in GetType().GetMembers(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField | BindingFlags.GetProperty) )
			{
				// フィールド？
				if( mi is FieldInfo )
				{
					FieldInfo fi = (FieldInfo)mi;
					object val = fi.GetValue(this);

					// The nested dump ends with its own newline, so none is added here.
					if( fi.FieldType.BaseType == typeof(Record) )
					{
						ret += (spc + "  " + fi.Name + " " + ((Record)val).ToString(spc + "  "));
					}
					else if( fi.FieldType == typeof(byte) )
					{
						// A byte 10 prints as "10 (0A)".
						ret += (spc + "  " + fi.Name + " = " + val +
							string.Format(" ({0:X2})\n", val));
					}
					else if( fi.FieldType == typeof(short) || fi.FieldType == typeof(ushort) )
					{
						ret += (spc + "  " + fi.Name + " = " + val +
							string.Format(" ({0:X4})\n", val));
					}
					else if( fi.FieldType == typeof(int) || fi.FieldType == typeof(uint) )
					{
						// Signed values show their two's complement hex, so an int -1 prints as
						// "-1 (FFFFFFFF)".
						ret += (spc + "  " + fi.Name + " = " + val +
							string.Format(" ({0:X8})\n", val));
					}
					else
					{
						// Floats, strings and arrays use their default string form, so an array
						// shows its type name.
						ret += (spc + "  " + fi.Name + " = " + val + "\n");
					}
				}
				// プロパティ
				else if( mi is PropertyInfo )
				{
					PropertyInfo pi = (PropertyInfo)mi;
					try
					{	// 引数つきのプロパティでエラーになるのでキャプチャする
						object val = pi.GetValue(this, null);
						ret += (spc + "  " + pi.Name + " = " + val + "\n");
					}
					catch( Exception )
					{
						ret += (spc + "  " + pi.Name + " = " + pi.DeclaringType.Name + "[]\n");
					}
				}
			}
			ret += (spc + "}\n");
			return ret;
		}

		/// <summary>
		/// この記録情報を文字列に変換する
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return ToString("");
		}
		#endregion
	}

	#region Structures
	/// <summary>
	/// 32ビット座標の矩形（left, top, right, bottom）。
	/// </summary>
	public class RECTL : Record
	{
		/// <summary>
		/// Four 32-bit fields, so the base Read consumes 16 bytes.
		/// </summary>
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	/// <summary>
	/// 16ビット座標の点。
	/// </summary>
	public class POINTS : Record
	{
		/// <summary>
		/// Two 16-bit fields, 4 bytes in all.
		/// </summary>
		public short x;
		public short y;
	}

	public class POINTL : Record
	{
		/// <summary>
		/// Two 32-bit fields, 8 bytes: x then y.
		/// </summary>
		public int x;
		public int y;
	}

	public class SIZEL : Record
	{
		/// <summary>
		/// 8 bytes: width then height.
		/// </summary>
		public int cx;

		public int cy;
	}

	public class XFORM : Record
	{
		/// <summary>
		/// Six floats in declaration order, 24 bytes in all.
		/// </summary>
		public float eM11;
		public float eM12;
		public float M21;
		public float M22;
		public float eDx;
		public float eDy;
	}


	/// <summary>
	/// Four uints plus a RECTL make a 32-byte header.
	/// </summary>
	public class RGNDATAHEADER : Record
	{
		public uint dwSize;
		public uint iType;
		public uint nCount;
		public uint nRgnSize;
		public RECTL rcBound;
	}


	public class RGNDATA : Record
	{
		public RGNDATAHEADER rdh;

		private ArrayList m_Rects = new ArrayList();

		/// <summary>
		/// Indexes the rectangles in read order; an index outside the list throws as ArrayList
		/// does.
		/// </summary>
		public RECTL this[int idx]
		{
			get
			{
				return (RECTL)m_Rects[idx];
			}
		}

		/// <summary>
		/// After the 32-byte header, reads 16-byte rectangles while at least 16 bytes remain, so
		/// the count comes from len, not from the header; with len 72 it reads two rectangles and
		/// returns 64, leaving 8 bytes unread.
		/// </summary>
		public override int Read(byte[] buf, int pos, int len)
		{
			int read, rc;

			read = base.Read(buf, pos, len);
			pos  += read;
			len  -= read;

			rc    = read;
			while( len >= 16 )
			{
				RECTL r = new RECTL();
				read = r.Read(buf, pos, len);
				m_Rects.Add(r);

				pos  += read;
				len  -= read;
				rc   += read;
			}

			return rc;
		}
	}

	/// <summary>
	/// Win32構造体
	/// </summary>
	public class LOGFONT : Record
	{
		public int		lfHeight;	//				Height of font
		public int		lfWidth;	//				Average character width
		public int		lfEscapement;	//				Angle of escapement
		public int		lfOrientation;	//				Base-line orientation angle
		public int		lfWeight;	//				Font weight
		public byte		lfItalic;	//				Italic attribute flag
		public byte		lfUnderline;	//				Underline attribute flag
		public byte		lfStrikeOut;	//				Strikeout attribute flag
		public byte		lfCharSet;	//				Character set identifier
		public byte		lfOutPrecision;	//				Output precision
		public byte		lfClipPrecision;	//				Clipping precision
		public byte		lfQuality;	//				Output quality
		public byte		lfPitchAndFamily;	//Pitch and family
		/// <summary>
		/// Not public, so the reflective base Read skips it and the override fills it.
		/// </summary>
		string	m_lfFaceName;		// Typeface name
		public string	lfFaceName
		{
			get {return m_lfFaceName;}
		}

		public override int Read(byte[] buf, int pos, int len)
		{
			int size = 0;
			int read;

			// The base reads five ints and eight bytes, 28 bytes in all.
			read = base.Read(buf, pos, len);
			pos  += read;
			size += read;

			// lfFaceName
			{
				// The next 64 bytes are decoded as UTF-16, 32 characters, and cut at the first
				// NUL, so a five-character name followed by zeros gives those five characters.
				m_lfFaceName = System.Text.Encoding.Unicode.GetString(buf, pos, 64);
				if( m_lfFaceName.IndexOf('\0') >= 0 ) m_lfFaceName = m_lfFaceName.Substring(0, m_lfFaceName.IndexOf('\0'));
				// The cursor moves 72 bytes past the base fields, so the total returned is 28 + 72
				// = 100.
				read = 72;
				pos  += read;
				size += read;
			}

			return size;
		}
	}

	public class EMRTEXT : Record
	{
		public POINTL		ptlReference;
		public int		nChars;
		public uint		offString;
		public uint		fOptions;
		public RECTL		rcl;
		public uint		offDx;
		/// <summary>
		/// m_strText and m_Dxs are private, so the base Read leaves them to the override.
		/// </summary>
		string	m_strText;
		ArrayList m_Dxs = new ArrayList();

		public string strText
		{
			get {return m_strText;}
		}

		/// <summary>
		/// 文字毎のDistanceX
		/// </summary>
		public int[] Dxs
		{
			// Builds a fresh int array on each call.
			get {return (int[])m_Dxs.ToArray(typeof(int));}
		}

		public override int Read(byte[] buf, int pos, int len)
		{
			int sz = 0;
			int read;

			// ベースの読み込み
			read = base.Read(buf, pos, len);
			// The base reads 40 bytes: ptlReference 8, nChars, offString and fOptions 4 each, rcl
			// 16 and offDx 4; the string is taken at the cursor right after them.
			pos  += read;
			sz   += read;

			// 文字列の読み取り
			m_strText = System.Text.Encoding.Unicode.GetString(buf, pos, nChars*2);
			// nChars 3 gives 6 bytes of text, rounded up to 8.
			read = (nChars * 2 + 3) & ~3;	// the string is padded to 4 bytes
			pos  += read;
			sz   += read;

			// Dx配列の読み込み
			for( int i = 0; i < nChars; i++ )
			{
				// One 32-bit advance per character, read straight after the padded string.
				m_Dxs.Add(System.BitConverter.ToInt32(buf, pos+i*4));
			}
			// For nChars 3 the total is 40 + 8 + 12 = 60 bytes.
			read = nChars * 4;
			pos  += read;
			sz   += read;
			return sz;
		}
	}

	public class BITMAPINFOHEADER : Record
	{
		/// <summary>
		/// Eleven fields, 40 bytes in all.
		/// </summary>
		public uint biSize;
		public int biWidth;
		public int biHeight;
		public ushort biPlanes;
		public ushort biBitCount;
		public uint biCompression;
		public uint biSizeImage;
		public int biXPelsPerMeter;
		public int biYPelsPerMeter;
		public uint biClrUsed;
		public uint biClrImportant;
	}
	#endregion

	public class EMR_POLYGON : Record
	{
		public RECTL		rclBounds;
		public uint		cpts;
		public POINTL[]	apts;

		/// <summary>
		/// The base reads rclBounds and cpts, 20 bytes, and skips the array field; then cpts points
		/// of 8 bytes each follow, so cpts 3 returns 44.
		/// </summary>
		public override int Read(byte[] buf, int pos, int len)
		{
			int rc = 0;
			int read;

			read = base.Read(buf, pos, len);
			pos += read;
			len -= read;
			rc  += read;

			// cpts 0 gives an empty array and a result of 20.
			apts = new POINTL[cpts];
			for( uint i = 0; i < cpts; i++ )
			{
				apts[i] = new POINTL();
				read = apts[i].Read(buf, pos, len);
				pos += read;
				len -= read;
				rc  += read;
			}
			return rc;
		}
	}

	public class EMR_POLYGON16 : Record
	{
		public RECTL		rclBounds;
		public uint		cpts;
		public POINTS[]	apts;

		/// <summary>
		/// Same steps as EMR_POLYGON with 4-byte points: cpts 3 returns 20 + 12 = 32.
		/// </summary>
		public override int Read(byte[] buf, int pos, int len)
		{
			int rc = 0;
			int read;

			read = base.Read(buf, pos, len);
			pos += read;
			len -= read;
			rc  += read;

			apts = new POINTS[cpts];
			for( uint i = 0; i < cpts; i++ )
			{
				apts[i] = new POINTS();
				read = apts[i].Read(buf, pos, len);
				pos += read;
				len -= read;
				rc  += read;
			}
			return rc;
		}
	}

	public class EMR_POLYPOLYGON : Record
	{
		public RECTL	rclBounds;
		public uint	nPolys;
		public uint	cpts;
		public uint[]	aPolyCounts;
		public POINTL[]	apts;

		/// <summary>
		/// Reads nPolys 32-bit counts, then cpts points shared by all polygons: nPolys 2 and cpts 7
		/// give 24 + 8 + 56 = 88 bytes.
		/// </summary>
		public override int Read(byte[] buf, int pos, int len)
		{
			int rc = 0;
			int read;

			read = base.Read(buf, pos, len);
			pos += read;
			len -= read;
			rc  += read;

			aPolyCounts = new uint[nPolys];
			for( uint i = 0; i < nPolys; i++ )
			{
				aPolyCounts[i] = System.BitConverter.ToUInt32(buf, pos);
				read = 4;
				pos += read;
				len -= read;
				rc  += read;
			}

			apts = new POINTL[cpts];
			for( uint i = 0; i < cpts; i++ )
			{
				apts[i] = new POINTL();
				read = apts[i].Read(buf, pos, len);
				pos += read;
				len -= read;
				rc  += read;
			}
			return rc;
		}
	}

	public class EMR_POLYPOLYGON16 : Record
	{
		public RECTL	rclBounds;
		public uint	nPolys;
		public uint	cpts;
		public uint[]	aPolyCounts;
		public POINTS[]	apts;

		/// <summary>
		/// Same layout with 4-byte points: nPolys 2 and cpts 7 give 24 + 8 + 28 = 60 bytes.
		/// </summary>
		public override int Read(byte[] buf, int pos, int len)
		{
			int rc = 0;
			int read;

			read = base.Read(buf, pos, len);
			pos += read;
			len -= read;
			rc  += read;

			aPolyCounts = new uint[nPolys];
			for( uint i = 0; i < nPolys; i++ )
			{
				aPolyCounts[i] = System.BitConverter.ToUInt32(buf, pos);
				read = 4;
				pos += read;
				len -= read;
				rc  += read;
			}

			apts = new POINTS[cpts];
			for( uint i = 0; i < cpts; i++ )
			{
				apts[i] = new POINTS();
				read = apts[i].Read(buf, pos, len);
				pos += read;
				len -= read;
				rc  += read;
			}
			return rc;
		}
	}


	public class EMR_SETPOLYFILLMODE : Record
	{
		public uint iMode;
	}

	/// <summary>
	/// A class with no public fields reads zero bytes, but Reader still creates and keeps it when
	/// its type is wanted.
	/// </summary>
	public class EMR_SAVEDC : Record
	{
	}

	public class EMR_GDICOMMENT : Record
	{
	}

	public class EMR_SETICMMODE : Record
	{
	}

	public class EMR_SETMITERLIMIT : Record
	{
	}

	public class EMR_BEGINPATH : Record
	{
	}

	public class EMR_ENDPATH : Record
	{
	}

	/// <summary>
	/// The fixed fields decode to 80 bytes.
	/// </summary>
	public class EMR_HEADER : Record
	{
		public RECTL rclBounds;
		public RECTL rclFrame;
		public uint dSignature;
		public uint nVersion;
		public uint nBytes;
		public uint nRecords;
		public ushort nHandles;
		public ushort sReserved;
		public uint nDescription;
		public uint offDescription;
		public uint nPalEntries;
		public SIZEL szlDevice;
		public SIZEL szlMillimeters;
	}

	public class EMR_SETWINDOWEXTEX : Record
	{
		public SIZEL szlExtent;
	}

	public class EMR_SETVIEWPORTEXTEX : Record
	{
		public SIZEL szlExtent;
	}

	public class EMR_SETWINDOWORGEX : Record
	{
		public POINTL ptlOrigin;
	}

	public class EMR_EOF : Record
	{
	}

	public class EMR_SETMAPMODE : Record
	{
		public uint iMode;
	}

	public class EMR_SETBKMODE : Record
	{
		public uint iMode;
	}

	public class EMR_SETROP2 : Record
	{
		public ROP2 iMode;
	}

	public class EMR_SETSTRETCHBLTMODE : Record
	{
		public uint iMode;
	}

	public class EMR_SETTEXTALIGN : Record
	{
		public uint iMode;
	}

	public class EMR_SETTEXTCOLOR : Record
	{
		public uint crColor;
	}
}
