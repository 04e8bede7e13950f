using System;
using System.IO;
using JalvoRia.PDF.Objects;

namespace JalvoRia.PDF.Font
{
	/// <summary>
	/// One table of a TrueType font.
	/// The fields are not private: FontWriter copies a table with CloneTo.
	/// </summary>
	internal class FontTable : ObjectBase
	{
		#region 宣言
		protected string m_ID;
		protected uint m_CheckSum;
		protected int m_Length;
		// the bytes of this table alone; position 0 is the table's start
		protected Stream m_Stream;
		#endregion

		public FontTable(string id)
		{
			m_ID = id;
		}

		#region Property
		public string ID
		{
			get {return m_ID;}
		}

		public uint CheckSum
		{
			get {return m_CheckSum;}
		}

		public int Length
		{
			get {return m_Length;}
		}
		#endregion

		#region Method
		// reads the table at off (from the start of the file) into memory
		public virtual void SetFileInfo(Stream strm, uint checkSum, int off, int len)
		{
			m_CheckSum = checkSum;
			m_Length = len;
			m_Stream = new MemoryStream(FontReader.ReadBytes(strm, off, len), false);
		}

		public byte[] Read()
		{
			return Read(0, m_Length);
		}

		public byte[] Read(int off, int len)
		{
			byte[] buf = new byte[len];
			m_Stream.Seek(off, SeekOrigin.Begin);
			m_Stream.Read(buf, 0, len);
			return buf;
		}

		public virtual int Write(Stream strm)
		{
			byte[] buf = Read();
			strm.Write(buf, 0, buf.Length);
			return buf.Length;
		}
		#endregion
	}
}
