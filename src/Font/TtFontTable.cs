/*
 * Reads and writes TrueType font tables in big-endian form and builds a subset font from a source
 * FontReader. The reader classes take fixed fields out of head, hhea, maxp and OS/2 at known byte
 * offsets. They also serve glyph widths and glyph bytes through hmtx, loca and glyf.
 * FontWriter.SetUsedChar chooses the output tables and swaps in writer subclasses that renumber or
 * blank glyphs, and FontWriter.Write lays them out as an sfnt file with a table directory. The
 * writer glyf table has to be written before loca, hmtx and hhea, because writing it is what fills
 * those tables.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Drawing;

namespace JalvoRia.PDF.Font
{
	#region HeadTable
	/// <summary>
	/// Keeps the head fields used elsewhere; FontWriter's loca writer reads indexToLocFormat to
	/// choose 2- or 4-byte entries.
	/// </summary>
	internal class HeadTable : FontTable
	{
		public HeadTable(string id) : base(id)
		{
		}

		public ushort unitsPerE;
		public short xMin;
		public short yMin;
		public short xMax;
		public short yMax;
		public short indexToLocFormat;

		public override void SetFileInfo(Stream strm, uint checkSum, int off, int len)
		{
			base.SetFileInfo(strm, checkSum, off, len);
			byte[] buf = new byte[2];
			// In the TrueType head layout unitsPerEm sits at byte 18. After reading it the
			// position is 20, and skipping the 16 bytes of the two timestamps lands on xMin at 36.
			m_Stream.Seek(18, SeekOrigin.Begin);
			m_Stream.Read(buf, 0, 2);
			unitsPerE = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Seek(16, SeekOrigin.Current);
			m_Stream.Read(buf, 0, 2);
			xMin = BitConverter2.ToInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			yMin = BitConverter2.ToInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			xMax = BitConverter2.ToInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			yMax = BitConverter2.ToInt16(buf, 0);
			// After yMax the position is 44; skipping macStyle, lowestRecPPEM and
			// fontDirectionHint (6 bytes) reaches indexToLocFormat at 50.
			m_Stream.Seek(6, SeekOrigin.Current);
			m_Stream.Read(buf, 0, 2);
			indexToLocFormat = BitConverter2.ToInt16(buf, 0);
		}
	}
	#endregion

	#region HheaTable
	internal class HheaTable : FontTable
	{
		public HheaTable(string id) : base(id)
		{
		}

		public short ascent;
		public short descent;
		public short lineGap;
		public ushort advanceWidthMax;
		public ushort prevHMetricCount;

		public override void SetFileInfo(Stream strm, uint checkSum, int off, int len)
		{
			base.SetFileInfo(strm, checkSum, off, len);
			byte[] buf = new byte[2];
			// ascender, descender, lineGap and advanceWidthMax sit back to back at bytes 4 to 11.
			m_Stream.Seek(4, SeekOrigin.Begin);
			m_Stream.Read(buf, 0, 2);
			ascent = BitConverter2.ToInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			descent = BitConverter2.ToInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			lineGap = BitConverter2.ToInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			advanceWidthMax = BitConverter2.ToUInt16(buf, 0);
			// From 12, skipping 22 bytes reaches numberOfHMetrics at 34, the same offset
			// WriterHheaTable patches.
			m_Stream.Seek(22, SeekOrigin.Current);
			m_Stream.Read(buf, 0, 2);
			prevHMetricCount = BitConverter2.ToUInt16(buf, 0);
		}
	}
	#endregion

	#region HmtxTable
	internal class HmtxTable : FontTable
	{
		public HmtxTable(string id) : base(id)
		{
		}

		/// <summary>
		/// Count of full 4-byte width/bearing entries; it stays 0 until Load runs, and until then
		/// GetWidth returns -1 for every index.
		/// </summary>
		protected ushort m_prevHMetricCount;
		protected byte[] m_Buf;

		internal void Load(HheaTable hhea)
		{
			m_prevHMetricCount = hhea.prevHMetricCount;
		}

		/// <summary>
		/// Returns the advance width of glyph idx, read from the first two bytes of its 4-byte
		/// entry. With 100 full entries, glyph 150 is clamped to entry 99 at byte 396. A negative
		/// index, or a table with no entries (where the clamp gives -1), returns -1. The whole
		/// table is read once and cached in m_Buf.
		/// </summary>
		public int GetWidth(int idx)
		{
			// 等幅部分(numberOfHMetrics以降)のグリフは最後の項目の幅
			if(idx >= m_prevHMetricCount)
			{
				idx = m_prevHMetricCount - 1;
			}
			if(idx < 0 || idx >= m_prevHMetricCount)
			{
				return -1;
			}
			if(m_Buf == null)
			{
				m_Buf = Read(0, Length);
			}
			return BitConverter2.ToUInt16(m_Buf, idx * 4);
		}
	}
	#endregion

	#region MaxpTable
	internal class MaxpTable : FontTable
	{
		public MaxpTable(string id) : base(id)
		{
		}

		public ushort numGlyphs;
		public ushort maxPoints;
		public ushort maxContours;
		public ushort maxComponentPoints;
		public ushort maxComponentContours;
		public ushort maxZones;
		public ushort maxTwilightPoints;
		public ushort maxStorage;
		/// <summary>
		/// These two start at 1 and keep that value only if SetFileInfo never runs.
		/// </summary>
		public ushort maxFunctionDefs = 1;
		public ushort maxInstructionDefs;
		public ushort maxStackElements;
		public ushort maxSizeOfInstructions = 1;
		public ushort maxComponentElements;
		public ushort maxComponentDepth;

		public override void SetFileInfo(Stream strm, uint checkSum, int off, int len)
		{
			base.SetFileInfo(strm, checkSum, off, len);
			byte[] buf = new byte[2];
			// numGlyphs follows the 4-byte version at byte 4; the remaining fields are consecutive
			// 16-bit values read in order.
			m_Stream.Seek(4, SeekOrigin.Begin);
			m_Stream.Read(buf, 0, 2);
			numGlyphs = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxPoints = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxContours = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxComponentPoints = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxComponentContours = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxZones = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxTwilightPoints = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxStorage = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxFunctionDefs = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxInstructionDefs = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxStackElements = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxSizeOfInstructions = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxComponentElements = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			maxComponentDepth = BitConverter2.ToUInt16(buf, 0);
		}
	}
	#endregion

	#region LocaTable
	internal class LocaTable : FontTable
	{
		public LocaTable(string id) : base(id)
		{
		}

		protected byte[] m_Buf;
		/// <summary>
		/// Entry size in bytes: 2 for the short format, 4 for the long one; it stays 2 until
		/// indexToLocFormat is called.
		/// </summary>
		protected int DataSize = 2;

		/// <summary>
		/// Returns glyph idx's byte offset into glyf. Short entries store half the offset, so a
		/// stored 0x0010 gives 32; long entries are used as is. The table is read once into m_Buf.
		/// idx is not range-checked, so an index past the last entry throws
		/// IndexOutOfRangeException in the byte lookup.
		/// </summary>
		public int glyphDataOffset(int idx)
		{
			if(m_Buf == null)
			{
				m_Buf = Read(0, Length);
			}
			if(DataSize != 2)
			{
				return BitConverter2.ToInt32(m_Buf, idx * DataSize);
			}
			return BitConverter2.ToUInt16(m_Buf, idx * DataSize) * 2;
		}

		/// <summary>
		/// Takes head.indexToLocFormat: 0 selects 2-byte entries, and any other value selects
		/// 4-byte ones.
		/// </summary>
		public void indexToLocFormat(short val)
		{
			DataSize = (val == 0) ? 2 : 4; 
		}
	}
	#endregion

	#region GlyfTable
	internal class GlyfTable : FontTable
	{
		public GlyfTable(string id) : base(id)
		{
		}

		protected LocaTable m_LocaTable;

		/// <summary>
		/// Returns glyph idx's bytes, measured as the gap between loca entries idx and idx+1, so
		/// SetLocaTable must be called first. An empty glyph (equal offsets) yields a zero-length
		/// array without touching the stream; a decreasing pair throws ErrIncorrectFontData.
		/// </summary>
		public byte[] GetData(int idx)
		{
			int offset = m_LocaTable.glyphDataOffset(idx);
			int offset2 = m_LocaTable.glyphDataOffset(idx+1);
			if(offset > offset2)
			{
				throw new Exception.ErrIncorrectFontData();
			}
			byte[] data = new byte[offset2-offset];
			if(data.Length != 0)
			{
				m_Stream.Seek(offset, SeekOrigin.Begin);
				m_Stream.Read(data, 0, data.Length);
			}
			return data;
		}

		public void SetLocaTable(LocaTable table)
		{
			m_LocaTable = table;
		}
	}
	#endregion

	#region Os_2Table
	internal class Os_2Table : FontTable
	{
		public Os_2Table(string id) : base(id)
		{
		}

		public short yStrikeoutSize;
		public short yStrikeoutPosition;
		public short xAvgCharWidth;
		public short usWeightClass;
		public ushort usWinAscent;
		public ushort usWinDescent;
		public ulong ulCodePageRange;

		public override void SetFileInfo(Stream strm, uint checkSum, int off, int len)
		{
			base.SetFileInfo(strm, checkSum, off, len);
			byte[] buf = new byte[2];
			// xAvgCharWidth and usWeightClass sit at bytes 2 and 4; from 6, skipping 20 bytes
			// reaches yStrikeoutSize at 26.
			m_Stream.Seek(2, SeekOrigin.Begin);
			m_Stream.Read(buf, 0, 2);
			xAvgCharWidth = BitConverter2.ToInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			usWeightClass = BitConverter2.ToInt16(buf, 0);
			m_Stream.Seek(20, SeekOrigin.Current);
			m_Stream.Read(buf, 0, 2);
			yStrikeoutSize = BitConverter2.ToInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			yStrikeoutPosition = BitConverter2.ToInt16(buf, 0);
			// From 30, skipping 44 bytes reaches usWinAscent at 74 and usWinDescent at 76.
			m_Stream.Seek(44, SeekOrigin.Current);
			m_Stream.Read(buf, 0, 2);
			usWinAscent = BitConverter2.ToUInt16(buf, 0);
			m_Stream.Read(buf, 0, 2);
			usWinDescent = BitConverter2.ToUInt16(buf, 0);
			// The two code page words at 78 and 82 exist only in tables of at least 86 bytes;
			// otherwise ulCodePageRange stays 0. The second word becomes the high 32 bits.
			if(Length >= 86)
			{
				byte[] buf4 = new byte[4];
				m_Stream.Read(buf4, 0, 4);
				ulong ulCodePageRange1 = BitConverter2.ToUInt32(buf4, 0);
				m_Stream.Read(buf4, 0, 4);
				ulong ulCodePageRange2 = BitConverter2.ToUInt32(buf4, 0);
				ulCodePageRange = ulCodePageRange2<<32 | ulCodePageRange1;
			}
		}
	}
	#endregion

	#region BitConverter2
	/// <summary>
	/// Converts between big-endian font bytes and integers. The readers hand BitConverter the bytes
	/// in reverse order, so on a little-endian machine bytes 0x01 0x02 at startIndex give 258.
	/// </summary>
	internal class BitConverter2
	{
		#region ToInt16
		public static short ToInt16(byte[] dat, int startIndex)
		{
      return BitConverter.ToInt16(new[] { dat[startIndex + 1], dat[startIndex] }, 0);
		}
		#endregion

		#region ToUInt16
		public static ushort ToUInt16(byte[] dat, int startIndex)
		{
      return BitConverter.ToUInt16(new[] { dat[startIndex + 1], dat[startIndex] }, 0);
		}
		#endregion

		#region ToInt32
		public static int ToInt32(byte[] dat, int startIndex)
		{
      return BitConverter.ToInt32(new[] { dat[startIndex + 3], dat[startIndex + 2], dat[startIndex + 1], dat[startIndex] }, 0);
		}
		#endregion

		#region ToUInt32
		public static uint ToUInt32(byte[] dat, int startIndex)
		{
      return BitConverter.ToUInt32(new[] { dat[startIndex + 3], dat[startIndex + 2], dat[startIndex + 1], dat[startIndex] }, 0);
		}
		#endregion

		#region Write
		/// <summary>
		/// Writes val as 4 big-endian bytes; 0x00010000 becomes 00 01 00 00.
		/// </summary>
		public static void Write(Stream strm, uint val)
		{
			strm.Write(GetBytes(val), 0, 4);
		}

		public static void Write(Stream strm, ushort val)
		{
			strm.Write(GetBytes(val), 0, 2);
		}
		#endregion
		#region GetBytes
		public static byte[] GetBytes(uint val)
		{
			byte[] dat = new byte[4];
			SetBytes(dat, 0, val);
			return dat;
		}

		public static byte[] GetBytes(ushort val)
		{
			byte[] dat = new byte[2];
			SetBytes(dat, 0, val);
			return dat;
		}
		#endregion

		#region SetBytes
		/// <summary>
		/// Stores val high byte first at buf[pos] through buf[pos+3]; buf must have room for all
		/// four bytes.
		/// </summary>
		public static void SetBytes(byte[] buf, int pos, uint val)
		{
			buf[pos++] = (byte)(val>>24);
			buf[pos++] = (byte)(val>>16);
			buf[pos++] = (byte)(val>>8);
			buf[pos++] = (byte)(val);
		}

		public static void SetBytes(byte[] buf, int pos, ushort val)
		{
			buf[pos++] = (byte)(val>>8);
			buf[pos++] = (byte)(val);
		}
		#endregion
	}
	#endregion

	/// <summary>
	/// ファイルを書き出す。サブセット化で余分なデータは削除する
	/// </summary>
	internal class FontWriter
	{
		#region 宣言
		/// <summary>
		/// Tables in output order; both the table data and the directory entries follow this order.
		/// </summary>
		protected ArrayList m_FontTables;
		protected FontReader m_FontReader;
		#endregion

		public FontWriter(FontReader fontReader)
		{
			m_FontReader = fontReader;
			m_FontTables = new ArrayList();
		}

		/// <summary>
		/// Builds the output table list. glyf holds references to the writer maxp, loca and hmtx,
		/// and hmtx holds the writer hhea, so these tables share state. The glyf constructor sets
		/// maxp.numGlyphs, and writing glyf fills loca, hmtx and the hhea metric count, which is
		/// why glyf is added ahead of them. useChars and glyphIdxs are matched by position.
		/// </summary>
		public void SetUsedChar(uint[] useChars, int[] glyphIdxs, bool dontOptimize)
		{
			var maxp = new WriterMaxpTable(m_FontReader);
			var loca = new WriterLocaTable(m_FontReader);
			var hhea = new WriterHheaTable(m_FontReader);
			var hmtx = new WriterHmtxTable(m_FontReader, hhea);
			var glyf = new WriterGlyfTable(m_FontReader, dontOptimize, useChars, glyphIdxs, maxp, loca, hmtx);

			Add(m_FontReader.head);
			Add(glyf);
			Add(loca);

			// Here glyph numbering stays as in the source, so the original hhea, maxp and hmtx
			// still fit and post is kept as well; only glyf and loca are rebuilt.
			if(dontOptimize)
			{
				//変更しない
				Add(m_FontReader.hhea);
				Add(m_FontReader.maxp);
				Add(m_FontReader.hmtx);
				Add(m_FontReader.cvt);
				Add(m_FontReader.fpgm);
				Add(m_FontReader.prep);
				Add(m_FontReader.post);
			}
			else
			{
				Add(hhea);
				Add(maxp);			// グリフ数が変わる
				Add(hmtx);
				Add(m_FontReader.cvt);		// グリフの命令が使う
				Add(m_FontReader.fpgm);
				Add(m_FontReader.prep);
			}
		}

		/// <summary>
		/// Null tables are skipped, so an absent cvt, fpgm, prep or post simply leaves no entry.
		/// </summary>
		public void Add(FontTable table)
		{
			if(table != null)
			{
				m_FontTables.Add(table);
			}
		}
		
		/// <summary>
		/// Writes the 12-byte sfnt header and reserves room for the directory. It then writes each
		/// table padded to 4 bytes and seeks back to fill the directory. Offsets are relative to
		/// the stream position on entry, and the stream must be seekable. On return the stream sits
		/// just after the directory, not at the end of the data.
		/// </summary>
		public void Write(Stream strm)
		{
			int offBase = (int)strm.Seek(0, SeekOrigin.Current);

			int numTables = m_FontTables.Count;
			// The loop leaves tmpNum as the smallest power of two above numTables, for example 16
			// for 9 tables. After the decrement, entrySelector is 3 and tmpNum / 2 = 8 is the
			// largest power of two not above numTables.
			int entrySelector = 0;
			int tmpNum = 1;
			for(int i = 0; i < 32; i++)
			{
				if(tmpNum > numTables)
				{
					break;
				}
				tmpNum <<= 1;
				entrySelector++;
			}
			entrySelector--;

			// With 9 tables, searchRange is 8*16 = 128 and rangeShift is 9*16-128 = 16.
			int searchLange = tmpNum / 2 * 16;
			int rangeShift = numTables * 16 - searchLange;

			// write 
			BitConverter2.Write(strm, (uint)0x00010000);
			BitConverter2.Write(strm, (ushort)numTables);
			BitConverter2.Write(strm, (ushort)(tmpNum / 2 * 16));
			BitConverter2.Write(strm, (ushort)entrySelector);
			BitConverter2.Write(strm, (ushort)rangeShift);

			int i2 = 0;
			int[] offs = new int[m_FontTables.Count];
			int[] lens = new int[m_FontTables.Count];
			// wp marks where the 16-byte directory entries go; seeking past them leaves that space
			// to be filled after the tables are written.
			long wp = strm.Seek(0, SeekOrigin.Current);

			strm.Seek(numTables * 16, SeekOrigin.Current);
			foreach(FontTable v in m_FontTables)
			{
				int off = (int)strm.Seek(0, SeekOrigin.Current);
				// Each table's length comes from the stream position, not from Write's return
				// value.
				v.Write(strm);
				int off2 = (int)strm.Seek(0, SeekOrigin.Current);
				int tableOff = off - offBase;
				int tableLen = off2 - off;
				offs[i2] = tableOff;
				lens[i2] = tableLen;
				i2++;

				// 4byteの倍数にそろえる
				int len = 4-(tableOff + tableLen) % 4;
				// Padding is based on the end offset relative to offBase: a table ending at 210
				// gets 2 zero bytes. When the end is already a multiple of 4, len is 4 and nothing
				// is written.
				byte[] pads = new byte[len];
				if(pads.Length != 4)
				{
					strm.Write(pads, 0, pads.Length);
				}
			}

			i2 = 0;
			// Each entry is the 4-byte tag from the table ID, the checksum, the offset and the
			// length, in the order the tables were written.
			strm.Seek(wp, SeekOrigin.Begin);
			foreach(FontTable v in m_FontTables)
			{
				strm.Write(Encoding.ASCII.GetBytes(v.ID), 0, 4);
				BitConverter2.Write(strm, v.CheckSum);
				BitConverter2.Write(strm, (uint)offs[i2]);
				BitConverter2.Write(strm, (uint)lens[i2]);
				i2++;
			}
		}

		#region WriterMaxpTable
		/// <summary>
		/// Copies the source maxp; on write it patches numGlyphs at byte 4 of the bytes from Read()
		/// so the count matches the subset.
		/// </summary>
		private class WriterMaxpTable : MaxpTable
		{
			public WriterMaxpTable(FontReader fontReader) : base(fontReader.maxp.ID)
			{
				fontReader.maxp.CloneTo(this);
			}

			public override int Write(Stream strm)
			{
				var buf = Read();
				BitConverter2.SetBytes(buf, 4, numGlyphs);
				strm.Write(buf, 0, buf.Length);
				return buf.Length;
			}
		}
		#endregion

		#region WriterCmapTable
		/// <summary>
		/// Builds a cmap with two subtables: format 0 for platform 1 encoding 0, and format 4 for
		/// platform 3 encoding 1.
		/// </summary>
		private class WriterCmapTable : FontTable
		{
			protected ArrayList m_Formats;

			public WriterCmapTable(FontReader fontReader, char[] useChars, int[] glyphIdxs) : base(fontReader.cmap.ID)
			{
				m_Formats = new ArrayList();
				m_Formats.Add(new Format0(1, 0));
				m_Formats.Add(new Format4(3, 1, useChars, glyphIdxs));
			}

			public override int Write(Stream strm)
			{
				int off = (int)strm.Seek(0, SeekOrigin.Current);

				BitConverter2.Write(strm, (ushort)0);
				BitConverter2.Write(strm, (ushort)(m_Formats.Count));
				// Subtable offsets start after the 4-byte header and the 8-byte encoding records.
				// With two records the first subtable is at 20, and the second at 20 + 262 = 282,
				// since format 0 is 6 + 256 bytes.
				int tmpOff = 4 + m_Formats.Count * 8;
				
				// セットしていく
				foreach(FormatBase format in m_Formats)
				{
					BitConverter2.Write(strm, format.platformID);
					BitConverter2.Write(strm, format.platformSpecificID);
					BitConverter2.Write(strm, (uint)tmpOff);
					tmpOff += format.length;
				}

				foreach(FormatBase format in m_Formats)
				{
					format.Write(strm);
				}

				return (int)strm.Seek(0, SeekOrigin.Current)-off;
			}

			#region FormatBase
			/// <summary>
			/// length starts at 6 for the format, length and language fields. Subclasses add their
			/// own size in the constructor, so the offsets are known before anything is written.
			/// </summary>
			private class FormatBase
			{
				public ushort platformID;
				public ushort platformSpecificID;
				public ushort format;
				public ushort length;
				public ushort language;

				public FormatBase(
					ushort platformID, ushort platformSpecificID, 
					ushort format, ushort language)
				{
					this.platformID = platformID;
					this.platformSpecificID = platformSpecificID;
					this.format = format;
					this.length = 6;
					this.language = language;
				}
				public virtual int Write(Stream strm)
				{
					BitConverter2.Write(strm, format);
					BitConverter2.Write(strm, length);
					BitConverter2.Write(strm, language);
					return length;
				}
			}
			#endregion

			#region Format0
			private class Format0 : FormatBase
			{
				/// <summary>
				/// All zeros, so every one-byte code maps to glyph 0.
				/// </summary>
				public byte[] glyphIndexArray = new byte[256];

				public Format0(ushort platformID, ushort platformSpecificID) :
					base(platformID, platformSpecificID, (ushort)0, (ushort)0)
				{
					length += (ushort)(glyphIndexArray.Length);
				}

				public override int Write(Stream strm)
				{
					base.Write(strm);
					strm.Write(glyphIndexArray, 0, glyphIndexArray.Length);
					return length;
				}
			}
			#endregion

			#region Format4
			private class Format4 : FormatBase
			{
				protected int m_SegmentCount;
				protected ArrayList m_endCount;
				protected ushort[]  m_startCount;
				protected short[]   m_idDelta;
				protected ushort[]  m_idRangeOffset;
				protected byte[] m_glyphIdArray;

				/// <summary>
				/// Groups the used characters into runs where both the code and the glyph index
				/// rise by one, and each run becomes a segment. useChars must already be ascending
				/// and line up with glyphIdxs. For example, codes 65,66,67,69 with glyphs 5,6,7,9
				/// make runs 65–67 and 69–69, both with idDelta 5-65 = -60. Adding the closing
				/// segment gives m_SegmentCount 3.
				/// </summary>
				public Format4(ushort platformID, ushort platformSpecificID, char[] useChars, int[] glyphIdxs) :
					base(platformID, platformSpecificID, (ushort)4, (ushort)0)
				{
					int i1 = 0;
					var arr_startCode = new ArrayList();
					var arr_segCount = new ArrayList();
					var arr_endCode = new ArrayList();
					while(i1 < useChars.Length)
					{
						int i2 = i1;
						int segCount = 0;
						while(i2 < useChars.Length-1)
						{
							if(useChars[i2]+1 != useChars[i2+1] ||
								glyphIdxs[i2]+1 != glyphIdxs[i2+1])
							{
								break;
							}
							i2++;
							segCount++;
						}
						// arr_startCode and arr_endCode hold positions in useChars, not character
						// codes; the codes are looked up in the next loop.
						arr_startCode.Add((ushort)i1);
						arr_segCount.Add((ushort)(segCount+1));
						arr_endCode.Add((ushort)i2);
						i1+=(segCount+1);
					}

					m_SegmentCount = arr_startCode.Count+1;
					m_endCount = new ArrayList(m_SegmentCount);
					m_startCount = new ushort[m_SegmentCount];
					m_idDelta = new short[m_SegmentCount];
					m_idRangeOffset = new ushort[m_SegmentCount];
					int i = 0;
					for(;i < m_SegmentCount-1; i++)
					{
						m_startCount[i] = (ushort)useChars[(ushort)arr_startCode[i]];
						m_endCount.Add((ushort)(m_startCount[i]+(ushort)arr_segCount[i]-1));
						int idxOff = 24+(ushort)arr_endCode[i]*2;
						int idRangeOffset = 8+m_SegmentCount*3+i;
						idRangeOffset*=2;
						int idDelta = glyphIdxs[(ushort)arr_startCode[i]]-m_startCount[i];
						// A delta within ±32767 maps the whole run through idDelta with
						// idRangeOffset 0. Otherwise idDelta is 0 and idRangeOffset is idxOff
						// minus the segment's doubled position value.
						if(idDelta >= -32767 && idDelta <= 32767)
						{
							m_idDelta[i] = (short)idDelta;
							m_idRangeOffset[i] = 0;
						}
						else
						{
							m_idRangeOffset[i] = (ushort)(idxOff-idRangeOffset);
							m_idDelta[i] = 0;
						}
					}
					// The last segment is the 0xFFFF terminator that format 4 requires; idDelta 1
					// maps 0xFFFF to glyph 0, because 0xFFFF + 1 wraps to 0.
					m_startCount[i] = 0xFFFF;
					m_endCount.Add((ushort)0xFFFF);
					m_idRangeOffset[i] = 0;
					m_idDelta[i] = 1;
					m_glyphIdArray = new byte[8];
					BitConverter2.SetBytes(m_glyphIdArray, 0, (ushort)0);
					BitConverter2.SetBytes(m_glyphIdArray, 2, (ushort)53249);
					BitConverter2.SetBytes(m_glyphIdArray, 4, (ushort)13824);
					BitConverter2.SetBytes(m_glyphIdArray, 6, (ushort)0);
          // The 10 bytes cover segCountX2, searchRange, entrySelector, rangeShift and the reserved
          // pad. Each segment adds 8 bytes across the four arrays, plus the glyph id array: 3
          // segments give 6 + 10 + 24 + 8 = 48.
          length += (ushort)(10 + (m_SegmentCount * 2) * 4 + m_glyphIdArray.Length);
        }

        public override int Write(Stream strm)
				{
					base.Write(strm);
					int searchRange = 0;
					int entrySelector = 0;

					// The loop settles on the highest set bit of m_SegmentCount. For 3 segments
					// entrySelector is 1 and searchRange is 4, twice the largest power of two not
					// above the count, so rangeShift is 6 - 4 = 2.
					int range = 2;
					int shiftedCount = m_SegmentCount;
					for(int i = 0; i < 16; i++)
					{
						if((shiftedCount & 1) == 1)
						{
							entrySelector = i;
							searchRange = range;
						}
						shiftedCount >>= 1;
						range <<= 1;
					}

					int rangeShift = m_SegmentCount*2-searchRange;

					BitConverter2.Write(strm, (ushort)(m_SegmentCount*2));
					BitConverter2.Write(strm, (ushort)searchRange);
					BitConverter2.Write(strm, (ushort)entrySelector);
					BitConverter2.Write(strm, (ushort)rangeShift);
					foreach(ushort v in m_endCount)
					{
						BitConverter2.Write(strm, v);
					}
					// reservedPad, which sits between the end-code and start-code arrays.
					BitConverter2.Write(strm, (ushort)0);
					foreach(ushort v in m_startCount)
					{
						BitConverter2.Write(strm, v);
					}
					foreach(short v in m_idDelta)
					{
						BitConverter2.Write(strm, (ushort)v);
					}
					foreach(ushort v in m_idRangeOffset)
					{
						BitConverter2.Write(strm, v);
					}
					strm.Write(m_glyphIdArray, 0, m_glyphIdArray.Length);
					return length;
				}
			}

			#endregion
		}
		#endregion


		#region WriterLocaTable
		/// <summary>
		/// Collects glyph offsets during the glyf write and emits them in the source head's loca
		/// format.
		/// </summary>
		private class WriterLocaTable : FontTable
		{
			protected FontReader m_FontReader;
			protected ArrayList m_Offsets;

			public WriterLocaTable(FontReader fontReader) : base(fontReader.loca.ID)
			{
				m_FontReader = fontReader;
				m_Offsets = new ArrayList(m_FontReader.maxp.numGlyphs);
			}

			public void Add(int off)
			{
				m_Offsets.Add(off);
			}

			public override int Write(Stream strm)
			{
				int pos = 0;
				int dataSize = (m_FontReader.head.indexToLocFormat == 0) ? 2 : 4;
				byte[] buf = new byte[m_Offsets.Count * dataSize];
				foreach(int val in m_Offsets)
				{
					if(dataSize == 2)
					{
						// The short format stores half the offset, so a glyph offset must be even
						// to be stored exactly; 34 is stored as 17.
						BitConverter2.SetBytes(buf, pos, (ushort)(val / 2));
					}
					else
					{
						BitConverter2.SetBytes(buf, pos, (uint)val);
					}
					pos += dataSize;
				}
				strm.Write(buf, 0, buf.Length);
				return buf.Length;
			}
		}
		#endregion

		#region WriterHheaTable
		/// <summary>
		/// numberOfHMetrics is reset to 0 and then counted up by WriterHmtxTable.Add, once per
		/// glyph written; Write patches it at byte 34.
		/// </summary>
		private class WriterHheaTable : HheaTable
		{
			public WriterHheaTable(FontReader fontReader) : base(fontReader.hhea.ID)
			{
				fontReader.hhea.CloneTo(this);
				this.prevHMetricCount = 0;
			}

			public override int Write(Stream strm)
			{
				var buf = Read();
				BitConverter2.SetBytes(buf, 34, prevHMetricCount);
				strm.Write(buf, 0, buf.Length);
				return buf.Length;
			}
		}
		#endregion

		#region WriterHmtxTable
		private class WriterHmtxTable : FontTable
		{
			protected FontReader m_FontReader;
			protected ArrayList m_Datas;
			protected Hashtable m_leftSideBearing;
			protected ushort m_prevHMetricCount;
			protected WriterHheaTable m_HheaTable;
			protected int m_MaxIndex;

			public WriterHmtxTable(FontReader fontReader, WriterHheaTable hhea) : base(fontReader.hmtx.ID)
			{
				m_FontReader = fontReader;
				m_HheaTable = hhea;
				m_Datas = new ArrayList();
				m_leftSideBearing = new Hashtable();
				m_prevHMetricCount = m_FontReader.hhea.prevHMetricCount;
				m_MaxIndex = 0;
			}

			/// <summary>
			/// Appends a full 4-byte metric for source glyph idx. Glyphs inside the source's full
			/// entries are copied directly. Later glyphs take the last full entry's width and their
			/// own leftSideBearing: with 100 full entries, glyph 105 uses the width at byte 396 and
			/// the bearing at 400 + 5*2 = 410. Every glyph therefore gets a full entry, and hhea
			/// counts each one.
			/// </summary>
			public void Add(int idx, int newIdx)
			{
				if(m_prevHMetricCount > idx)
				{
					m_Datas.Add(m_FontReader.hmtx.Read(idx*4, 4));
					m_HheaTable.prevHMetricCount++;
				}
				else
				{
					// 等幅部分のグリフも後に他のグリフが続くので、最後の幅と自身のleftSideBearingで完全な項目にする
					byte[] data = m_FontReader.hmtx.Read((m_prevHMetricCount-1)*4, 4);
					Array.Copy(m_FontReader.hmtx.Read(m_prevHMetricCount*4 + (idx-m_prevHMetricCount)*2, 2), 0, data, 2, 2);
					m_Datas.Add(data);
					m_HheaTable.prevHMetricCount++;
				}
			}

			public override int Write(Stream strm)
			{
				foreach(byte[] data in m_Datas)
				{
					strm.Write(data, 0, 4);
				}

				byte[] zero = new byte[2] {0, 0};
				// Positions from m_Datas.Count through m_MaxIndex get a 2-byte bearing from
				// m_leftSideBearing, or zero when none is stored.
				for(int i = m_Datas.Count; i <= m_MaxIndex; i++)
				{
					byte[] data = (byte[])m_leftSideBearing[i];
					if(data == null)
					{
						data = zero;
					}
					strm.Write(data, 0, 2);
				}
				return m_Datas.Count * 4 + m_MaxIndex * 2;
			}
		}
		#endregion

		#region WriterGlyfTable
		private class WriterGlyfTable : FontTable
		{
			protected FontReader m_FontReader;
			protected ArrayList m_NewGlyph;
			protected Hashtable m_CompositeData;
			protected WriterLocaTable m_LocaTable;
			protected WriterHmtxTable m_HmtxTable;
			protected bool m_DontOptimize;

			/// <summary>
			/// Decides which source glyphs go into the subset, with glyphs 0 and 1 always first.
			/// hash maps a source index to its new index; with optimization, num2idx maps each new
			/// index back to a source index. Composite glyphs are expanded breadth-first through
			/// parts, so their components, and those components' components, are included too.
			/// </summary>
			public WriterGlyfTable(FontReader fontReader, 
				bool dontOptimize, uint[] useChars, int[] glyphIdxs, 
				WriterMaxpTable maxp, WriterLocaTable loca, WriterHmtxTable hmtx) : base(fontReader.glyf.ID)
			{
				m_FontReader = fontReader;
				m_DontOptimize = dontOptimize;
				m_LocaTable = loca;
				m_HmtxTable = hmtx;
				m_CompositeData = new Hashtable();
				m_NewGlyph = new ArrayList(glyphIdxs.Length+2);
				m_NewGlyph.Add(0);
				m_NewGlyph.Add(1);
				Hashtable hash = new Hashtable();
				hash.Add(0, 0);
				hash.Add(1, 1);
				// New indices are expected to be 2 through glyphIdxs.Length + 1. Components found
				// later get lastNum + 1 onward, so with three used characters the first extra
				// component is 5.
				int lastNum = glyphIdxs.Length + 1;
				Hashtable num2idx = new Hashtable();
				CmapTable cmap = m_FontReader.cmap;
				for(int i = 0; i < useChars.Length; i++)
				{
					int glyphIdx = 0;
					object obj;
					if(m_DontOptimize)
					{
						glyphIdx = glyphIdxs[i];
						// これまでに処理済みのならスルー
						if(hash.Contains(glyphIdx))
						{
							continue;
						}
						m_NewGlyph.Add(glyphIdx);
					}
					else
					{
						// The source glyph comes from the font's cmap. The Hashtable.Add that
						// follows throws on a repeated key, so each glyphIdxs value must be
						// distinct.
						glyphIdx = cmap.GetGlyphIndex(useChars[i]);
						// 新しい番号には、処理済みのグリフでも必ず割り当てる
						num2idx.Add(glyphIdxs[i], glyphIdx);
						// これまでに処理済みのならスルー
						if(hash.Contains(glyphIdx))
						{
							continue;
						}
					}
					if(!hash.Contains(glyphIdx))
					{
						hash.Add(glyphIdx, glyphIdxs[i]);
						// 部品がまたcompositeなら、その部品も続けて処理する
						ArrayList parts = new ArrayList();
						parts.Add(glyphIdx);
						for(int n = 0; n < parts.Count; n++)
						{
							glyphIdx = (int)parts[n];
							byte[] data = m_FontReader.glyf.GetData(glyphIdx);
							// A numberOfContours of -1 marks a composite glyph; its components
							// start at byte 10, after the count and the bounding box.
							if(data.Length != 0 && BitConverter2.ToInt16(data, 0) == -1)
							{
								// compositeで使われているなら、変更して再書き込み
								int pos = 10;
								short flag;
								do
								{
									// Each component holds flags and a glyph index. Its arguments
									// take 4 bytes if bit 0 is set, 2 otherwise. A scale of 2, 4
									// or 8 bytes follows for bit 3, 6 or 7, and bit 5 says another
									// component follows.
									flag = BitConverter2.ToInt16(data, pos);
									pos += 2;
									int oldIdx = BitConverter2.ToUInt16(data, pos);
									obj = hash[oldIdx];
									if(m_DontOptimize)
									{
										if(obj == null)
										{
											parts.Add(oldIdx);
											m_NewGlyph.Add(oldIdx);
											hash.Add(oldIdx, oldIdx);
										}
									}
									else
									{
										if(obj == null)
										{
											parts.Add(oldIdx);
											lastNum++;
											hash.Add(oldIdx, lastNum);
											num2idx.Add(lastNum, oldIdx);
											obj = lastNum;
										}
										// The component's glyph index is rewritten in place to the
										// new numbering.
										BitConverter2.SetBytes(data, pos, (ushort)(int)obj);
									}
									pos += 2;
									if((flag & 1) != 0)
									{
										pos += 4;
									}
									else
									{
										pos += 2;
									}
									if((flag & 8) != 0)
									{
										pos += 2;
									}
									else if((flag & 64) != 0)
									{
										pos += 4;
									}
									else if((flag & 128) != 0)
									{
										pos += 8;
									}
								}
								while((flag & (1<<5)) != 0);
								// Stored data replaces the source bytes when this glyph is
								// written; without optimization it is stored unchanged.
								m_CompositeData.Add(glyphIdx, data);
							}
						}
					}
				}

				if(!m_DontOptimize)
				{
					// もとの順でならべる
					for(int i = 0; i < (lastNum-1); i++)
					{
						// Appends the source glyphs for new indices 2 through lastNum in order. A
						// missing key makes the unboxing cast throw.
						m_NewGlyph.Add((int)num2idx[i+2]);
					}
					// numGlyphs becomes 2 + (lastNum - 1), matching the glyphs Write will emit.
					maxp.numGlyphs = (ushort)m_NewGlyph.Count;
				}
			}

			/// <summary>
			/// Writes glyph data and fills loca as it goes, and hmtx too with optimization. It ends
			/// with one extra loca offset that closes the last glyph. Each call appends again, so
			/// it should run once per instance.
			/// </summary>
			public override int Write(Stream strm)
			{
				int off = (int)strm.Seek(0, SeekOrigin.Current);
				int off2 = 0;
				int i = 0;
				GlyfTable glyf = m_FontReader.glyf;
				// Without optimization every source index keeps its place: listed glyphs get their
				// data, and all others are left empty by repeating the same loca offset.
				if(m_DontOptimize)
				{
					// 昇順にならべて順に書き出す
					m_NewGlyph.Add(0x10000);
					// The 0x10000 sentinel is above any 16-bit index, so nextPos never runs past
					// the list. nextGlyph is read before Sort, but element 0 is glyph 0, the
					// smallest value, so it is the same after sorting.
					int nextPos = 0;
					int nextGlyph = (int)m_NewGlyph[nextPos++];
					m_NewGlyph.Sort();
					i = m_FontReader.maxp.numGlyphs;
					for(int t = 0; t < i; t++)
					{
						m_LocaTable.Add(off2);
						if(t == nextGlyph)
						{
							byte[] ptr = (byte[])m_CompositeData[t];
							if(ptr == null)
							{
								ptr = glyf.GetData(t);
							}
							strm.Write(ptr, 0, ptr.Length);
							off2 += ptr.Length;
							nextGlyph = (int)m_NewGlyph[nextPos++];
						}
					}
				}
				else
				{
					// Glyphs are written in m_NewGlyph order, so each glyph's position here
					// becomes its new index.
					foreach(int index in m_NewGlyph)
					{
						m_HmtxTable.Add(index, i);
						m_LocaTable.Add(off2);
						// glyphデータ書き出し
						byte[] ptr = (byte[])m_CompositeData[index];
						if(ptr == null)
						{
							ptr = glyf.GetData(index);
						}
						strm.Write(ptr, 0, ptr.Length);
						off2 += ptr.Length;
						i++;
					}
				}
				m_LocaTable.Add(off2);
				return (int)strm.Seek(0, SeekOrigin.Current)-off;
			}
		}
		#endregion
	}
}
