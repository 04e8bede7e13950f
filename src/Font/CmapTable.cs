/*
 * Maps code points, alone or paired with a variation selector, to glyph indices of a TrueType
 * font. SetFileInfo must run first: it loads the whole cmap table into m_Buf and records where the
 * usable format 4, 12 and 14 subtables start. GetGlyphIndex then reads big-endian values straight
 * from that buffer, using format 12 or 4 for plain code points and format 14 for selector pairs,
 * which can fall back to the plain lookup.
 */
using System;
using System.IO;

namespace JalvoRia.PDF.Font
{
	/// <summary>
	/// cmap table: code point to glyph index.
	/// Reads formats 4 (3,1) and 12 (3,10), and format 14 (0,5) for variation sequences.
	/// </summary>
	internal class CmapTable : FontTable
	{
		#region 宣言
		protected byte[] m_Buf;
		protected int m_Format4 = -1;		// subtable offsets, -1 when absent
		protected int m_Format12 = -1;
		protected int m_Format14 = -1;
		#endregion

		public CmapTable(string id) : base(id)
		{
		}

		public override void SetFileInfo(Stream strm, uint checkSum, int off, int len)
		{
			base.SetFileInfo(strm, checkSum, off, len);
			m_Buf = Read();
			int numTables = BitConverter2.ToUInt16(m_Buf, 2);
			for(int i = 0; i < numTables; i++)
			{
				// Encoding records follow the 4-byte header, 8 bytes each: platform ID, encoding
				// ID and a 32-bit subtable offset from the table start.
				int pos = 4 + i * 8;
				int platformID = BitConverter2.ToUInt16(m_Buf, pos);
				int encodingID = BitConverter2.ToUInt16(m_Buf, pos + 2);
				int subOff = (int)BitConverter2.ToUInt32(m_Buf, pos + 4);
				if(subOff + 2 > m_Buf.Length)
				{
					continue;
				}
				int format = BitConverter2.ToUInt16(m_Buf, subOff);
				// Only the first format 4 and first format 12 subtable under platform 3 are kept,
				// while a later matching format 14 record replaces an earlier one.
				if(platformID == 3 && (encodingID == 1 || encodingID == 10))
				{
					if(format == 4 && m_Format4 == -1)
					{
						m_Format4 = subOff;
					}
					else if(format == 12 && m_Format12 == -1)
					{
						m_Format12 = subOff;
					}
				}
				else if(platformID == 0 && encodingID == 5 && format == 14)
				{
					m_Format14 = subOff;
				}
			}
		}

		// the glyph of c (a code point, maybe with a variation selector), -1 when the font has none
		public int GetGlyphIndex(uint c)
		{
			int gid;
			if(UVSString.IsCodeWithUVS(c))
			{
				gid = GetVariantGlyphIndex(UVSString.GetBaseCodePoint(c), UVSString.GetCodeWithUVS(c)[1]);
			}
			else
			{
				gid = GetBaseGlyphIndex(c);
			}
			// Glyph 0 is the missing glyph, so it and any negative value become -1.
			return (gid <= 0) ? -1 : gid;
		}

		#region Formats
		protected int GetBaseGlyphIndex(uint c)
		{
			if(m_Format12 != -1)
			{
				return GetGlyphIndex12(c);
			}
			if(m_Format4 != -1 && c <= 0xFFFF)
			{
				return GetGlyphIndex4(c);
			}
			return 0;
		}

		protected int GetGlyphIndex4(uint c)
		{
			int segCountX2 = BitConverter2.ToUInt16(m_Buf, m_Format4 + 6);
			int endPos = m_Format4 + 14;
			// segCountX2 is twice the segment count; the end codes are followed by a 2-byte pad,
			// then the start codes, deltas and range offsets, each array segCountX2 bytes long.
			int startPos = endPos + segCountX2 + 2;
			int deltaPos = startPos + segCountX2;
			int rangePos = deltaPos + segCountX2;
			// first segment whose endCode >= c
			int lo = 0;
			int hi = segCountX2 / 2 - 1;
			while(lo < hi)
			{
				int mid = (lo + hi) / 2;
				if(BitConverter2.ToUInt16(m_Buf, endPos + mid * 2) < c)
				{
					lo = mid + 1;
				}
				else
				{
					hi = mid;
				}
			}
			int seg = lo * 2;
			uint start = BitConverter2.ToUInt16(m_Buf, startPos + seg);
			if(BitConverter2.ToUInt16(m_Buf, endPos + seg) < c || start > c)
			{
				return 0;
			}
			int delta = BitConverter2.ToUInt16(m_Buf, deltaPos + seg);
			int rangeOffset = BitConverter2.ToUInt16(m_Buf, rangePos + seg);
			if(rangeOffset == 0)
			{
				// Adding the 16-bit delta and masking wraps modulo 65536, so a delta of 0xFFE3
				// acts as -29: c = 0x41 gives (65 + 65507) & 0xFFFF = 36.
				return (int)((c + delta) & 0xFFFF);
			}
			// The range offset counts from its own slot in the range-offset array, so adding it
			// and 2 × (c − start) lands on c's entry in the glyph array that follows.
			int addr = rangePos + seg + rangeOffset + (int)(c - start) * 2;
			if(addr + 2 > m_Buf.Length)
			{
				return 0;
			}
			int gid = BitConverter2.ToUInt16(m_Buf, addr);
			return (gid == 0) ? 0 : ((gid + delta) & 0xFFFF);
		}

		protected int GetGlyphIndex12(uint c)
		{
			uint numGroups = BitConverter2.ToUInt32(m_Buf, m_Format12 + 12);
			int groupPos = m_Format12 + 16;
			int lo = 0;
			int hi = (int)numGroups - 1;
			while(lo <= hi)
			{
				int mid = (lo + hi) / 2;
				int pos = groupPos + mid * 12;
				uint startCode = BitConverter2.ToUInt32(m_Buf, pos);
				uint endCode = BitConverter2.ToUInt32(m_Buf, pos + 4);
				if(c < startCode)
				{
					hi = mid - 1;
				}
				else if(c > endCode)
				{
					lo = mid + 1;
				}
				else
				{
					// Groups are 12 bytes (start code, end code, start glyph) sorted by code; a
					// group starting at 0x4E00 with glyph 500 maps 0x4E05 to 505.
					return (int)(BitConverter2.ToUInt32(m_Buf, pos + 8) + (c - startCode));
				}
			}
			return 0;
		}

		// format 14: a default sequence gives the base glyph, a non-default one its own glyph
		protected int GetVariantGlyphIndex(uint c, uint vs)
		{
			if(m_Format14 == -1)
			{
				return 0;
			}
			uint numRecords = BitConverter2.ToUInt32(m_Buf, m_Format14 + 6);
			// Selector records start at offset 10, 11 bytes each: a 24-bit selector, then 32-bit
			// offsets of the default and non-default tables relative to the subtable start, where
			// zero means that table is absent.
			int rec = FindUInt24(m_Format14 + 10, (int)numRecords, 11, vs);
			if(rec == -1)
			{
				return 0;
			}
			int defaultOff = (int)BitConverter2.ToUInt32(m_Buf, rec + 3);
			int nonDefaultOff = (int)BitConverter2.ToUInt32(m_Buf, rec + 7);
			if(defaultOff != 0)
			{
				int pos = m_Format14 + defaultOff;
				int num = (int)BitConverter2.ToUInt32(m_Buf, pos);
				pos += 4;
				// last range that starts at or before c
				int lo = 0;
				int hi = num - 1;
				while(lo <= hi)
				{
					int mid = (lo + hi) / 2;
					int p = pos + mid * 4;
					uint start = ToUInt24(p);
					if(c < start)
					{
						hi = mid - 1;
					}
					else if(c > start + m_Buf[p + 3])
					{
						lo = mid + 1;
					}
					else
					{
						return GetBaseGlyphIndex(c);
					}
				}
			}
			if(nonDefaultOff != 0)
			{
				int pos = m_Format14 + nonDefaultOff;
				int num = (int)BitConverter2.ToUInt32(m_Buf, pos);
				// Non-default mappings are 5 bytes each, a 24-bit code point followed by a 16-bit
				// glyph index.
				int p = FindUInt24(pos + 4, num, 5, c);
				if(p != -1)
				{
					return BitConverter2.ToUInt16(m_Buf, p + 3);
				}
			}
			return 0;
		}

		// binary search of sorted records that begin with a uint24; the record's position or -1
		private int FindUInt24(int pos, int num, int size, uint val)
		{
			int lo = 0;
			int hi = num - 1;
			while(lo <= hi)
			{
				int mid = (lo + hi) / 2;
				uint v = ToUInt24(pos + mid * size);
				if(val < v)
				{
					hi = mid - 1;
				}
				else if(val > v)
				{
					lo = mid + 1;
				}
				else
				{
					return pos + mid * size;
				}
			}
			return -1;
		}

		private uint ToUInt24(int pos)
		{
			return (uint)((m_Buf[pos] << 16) | (m_Buf[pos + 1] << 8) | m_Buf[pos + 2]);
		}
		#endregion
	}
}
