/*
 * Resolves a font name to a TrueType file and face, then reads that face's tables for PDF output.
 * The constructor tries a link-font table given by the caller, then a file name, then family
 * lookups in a process-wide cache. BuildCache fills that cache once, under a lock, by scanning the
 * system font folders and indexing every face's names. Load reads the metric and mapping tables on
 * its first call and the outline and hinting tables on the first call that asks to embed, and it
 * reports the styles the face lacks so callers can emulate them.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;

namespace JalvoRia.PDF.Font
{
	/// <summary>
	/// Finds the file of a TrueType font and reads its tables.
	/// </summary>
	internal class FontReader : IDisposable
	{
		#region 宣言
		/// <summary>
		/// head, hhea, hmtx, maxp and cmap are set by the first Load, which throws without them.
		/// glyf, cvt, fpgm, prep and post wait for a Load with embed and stay null when the font
		/// lacks them.
		/// </summary>
		public HeadTable head;
		public HheaTable hhea;
		public HmtxTable hmtx;
		public MaxpTable maxp;
		public LocaTable loca;
		public GlyfTable glyf;
		public CmapTable cmap;
		public FontTable cvt;
		public FontTable fpgm;
		public FontTable prep;
		public FontTable post;

		/// <summary>
		/// Kept whole, with any style or :LINK suffix, for the exceptions thrown later.
		/// </summary>
		protected string m_FontName;		// the name asked for
		protected FontStyle m_Style;		// bold/italic asked for
		protected string m_FileName;
		/// <summary>
		/// Stays 0 for a link font and for a name given as a file, so those always read the first
		/// face of a collection.
		/// </summary>
		protected int m_FaceIndex;			// the face in a TrueType collection
		/// <summary>
		/// Set only by LoadTables; until then, Load's result treats the face as regular.
		/// </summary>
		protected FontStyle m_FaceStyle;	// bold/italic of the face found
		protected string m_AsciiName;
		protected string m_FullName;
		/// <summary>
		/// Stays empty until LoadTables reads the OS/2 code-page bits.
		/// </summary>
		protected int[] m_CodePage = new int[0];
		protected bool m_Loaded;
		protected bool m_EmbedLoaded;
		protected bool m_Disposed;

		// lower-cased family name -> ArrayList of FaceInfo
		private static Hashtable s_Families;
		// names of other kinds (typographic family, full name) -> ArrayList of FaceInfo
		private static Hashtable s_OtherNames;
		// lower-cased file name -> path
		private static Hashtable s_Files;
		private static object s_Sync = new object();
		/// <summary>
		/// Counts embedded subsets across all readers; each embedding load takes the next value for
		/// its name tag.
		/// </summary>
		private static int s_SubsetCount;

		// code pages of OS/2 ulCodePageRange: bit, code page
		private static readonly int[,] s_CodePageBits = { {0, 1252}, {17, 932}, {18, 936}, {19, 949}, {20, 950} };
		#endregion

		#region FaceInfo
		/// <summary>
		/// One face of a font file as the cache records it; the same object is shared by every name
		/// key it is listed under.
		/// </summary>
		private class FaceInfo
		{
			public string FileName;
			public int Index;
			public FontStyle Style;
			public int Weight;
			/// <summary>
			/// True when the face has glyf and loca; FindFace ranks these faces first.
			/// </summary>
			public bool TrueType;
		}
		#endregion

		#region Constructor
		public FontReader(string fontName, FontReader parent, Hashtable fontFiles)
		{
			m_FontName = fontName;
			string name = fontName;
			// The :LINK suffix is matched case-insensitively and its five characters are removed
			// from the working name.
			bool isLink = name.ToUpper().EndsWith(":LINK");
			if(isLink)
			{
				name = name.Substring(0, name.Length - 5);
			}
			// The style comes from a trailing ",Bold", ",Italic" or ",BoldItalic" only.
			m_Style = GetStyle(ref name);
			// a link or fallback font of a bold/italic font is drawn so too
			if(parent != null)
			{
				m_Style |= parent.m_Style;
			}

			string lower = name.ToLower();
			if(isLink)
			{
				// Uses the unstripped name, because GetFilename does its own normalising.
				m_FileName = GetFilename(fontName, fontFiles);
			}
			else if(lower.EndsWith(".ttf") || lower.EndsWith(".ttc") || lower.EndsWith(".tte"))
			{
				// A rooted path that exists is used as given. Any other file name is matched
				// against the scanned folders by its lower-cased file name alone, and a miss
				// leaves m_FileName null.
				m_FileName = (Path.IsPathRooted(name) && File.Exists(name)) ? name : (string)GetFiles()[Path.GetFileName(lower)];
			}
			else
			{
				// an installed family is itself; any other name as System.Drawing resolves it
				FaceInfo face = FindFace(name, m_Style, true);
				if(face == null)
				{
					string family = name;
					try
					{
						// The family that System.Drawing resolves the name to is tried next; if
						// the Font constructor throws, the name stays unchanged.
						using(System.Drawing.Font font = new System.Drawing.Font(name, 10))
						{
							family = font.FontFamily.Name;
						}
					}
					catch {}
					face = FindFace(family, m_Style, false);
				}
				if(face == null)
				{
					// As a last resort, the name is matched against typographic family and full
					// names too.
					face = FindFace(name, m_Style, false);
				}
				if(face != null)
				{
					m_FileName = face.FileName;
					m_FaceIndex = face.Index;
				}
			}
			// Every path that finds no file ends here, so a reader that constructs successfully
			// always has a file.
			if(m_FileName == null)
			{
				throw new Exception.ErrNotTrueTypeFont(fontName);
			}
		}
		#endregion

		#region Property
		// /BaseFont and /FontName
		public string AsciiName
		{
			get {return m_AsciiName;}
		}

		public string FullName
		{
			get {return m_FullName;}
		}

		public int[] CodePage
		{
			get {return m_CodePage;}
		}
		#endregion

		#region Method
		// reads the tables; returns the styles to emulate (asked for but not in the face)
		public FontStyle Load(bool embed)
		{
			// The tables are read at most twice: the basic ones on the first call and the
			// embedding ones on the first call with embed. Later calls only compute the result.
			if(!m_Loaded || (embed && !m_EmbedLoaded))
			{
				using(FileStream fs = new FileStream(m_FileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					Hashtable dir = ReadTableDirectory(fs, m_FaceIndex);
					// A face without glyf or loca, such as one with CFF outlines, is rejected
					// here.
					if(dir == null || !dir.Contains("glyf") || !dir.Contains("loca"))
					{
						throw new Exception.ErrNotTrueTypeFont(m_FontName);
					}
					if(!m_Loaded)
					{
						LoadTables(fs, dir);
						m_Loaded = true;
					}
					if(embed && !m_EmbedLoaded)
					{
						// glyf is given the loca table that LoadTables read.
						glyf = (GlyfTable)LoadTable(fs, dir, new GlyfTable("glyf"));
						glyf.SetLocaTable(loca);
						cvt = LoadTable(fs, dir, new FontTable("cvt "));
						fpgm = LoadTable(fs, dir, new FontTable("fpgm"));
						prep = LoadTable(fs, dir, new FontTable("prep"));
						post = LoadTable(fs, dir, new FontTable("post"));
						m_EmbedLoaded = true;
						// an embedded font is a subset: its name begins with a tag of six capital letters
						int n = System.Threading.Interlocked.Increment(ref s_SubsetCount);
						char[] tag = new char[6];
						// The value is written as six base-26 letters from the right, so 1 gives
						// AAAAAB and 27 gives AAAABB.
						for(int i = 5; i >= 0; i--, n /= 26)
						{
							tag[i] = (char)('A' + n % 26);
						}
						// The tag is prefixed once per reader, because m_EmbedLoaded gates this
						// block.
						m_AsciiName = new string(tag) + "+" + m_AsciiName;
					}
				}
			}
			// Asking for Bold|Italic from a bold face returns Italic.
			return m_Style & ~m_FaceStyle;
		}

		protected void LoadTables(Stream strm, Hashtable dir)
		{
			head = (HeadTable)LoadTable(strm, dir, new HeadTable("head"));
			hhea = (HheaTable)LoadTable(strm, dir, new HheaTable("hhea"));
			hmtx = (HmtxTable)LoadTable(strm, dir, new HmtxTable("hmtx"));
			maxp = (MaxpTable)LoadTable(strm, dir, new MaxpTable("maxp"));
			loca = (LocaTable)LoadTable(strm, dir, new LocaTable("loca"));
			cmap = (CmapTable)LoadTable(strm, dir, new CmapTable("cmap"));
			// Load checks glyf and loca itself, so this test covers the remaining required tables.
			if(head == null || hhea == null || hmtx == null || maxp == null || cmap == null)
			{
				throw new Exception.ErrIncorrectFontData();
			}
			// hmtx needs the counts in hhea, and loca needs the offset format in head, so both
			// calls come after the null check.
			hmtx.Load(hhea);
			loca.indexToLocFormat(head.indexToLocFormat);

			Os_2Table os2 = (Os_2Table)LoadTable(strm, dir, new Os_2Table("OS/2"));
			ArrayList codePages = new ArrayList();
			if(os2 != null)
			{
				for(int i = 0; i < s_CodePageBits.GetLength(0); i++)
				{
					// Each listed bit is tested in the 64-bit range; a font without OS/2 ends up
					// with an empty list.
					if((os2.ulCodePageRange & (1UL << s_CodePageBits[i, 0])) != 0)
					{
						codePages.Add(s_CodePageBits[i, 1]);
					}
				}
			}
			m_CodePage = (int[])codePages.ToArray(typeof(int));
			m_FaceStyle = GetFaceStyle(strm, dir);

			// names
			string family = null;
			string psName = null;
			string fullName = null;
			// The record holds checkSum, offset and length, as built by ReadTableDirectory.
			int[] rec = (int[])dir["name"];
			if(rec != null)
			{
				byte[] buf = ReadBytes(strm, rec[1], rec[2]);
				family = GetName(buf, 1, true);
				psName = GetName(buf, 6, false);
				fullName = GetName(buf, 4, true);
				if(fullName == null)
				{
					fullName = GetName(buf, 4, false);
				}
			}
			// A family "Foo Sans" asked for bold gives "FooSans,Bold". A non-ASCII family falls
			// back to the PostScript name, then to the file name.
			string ascii = (family != null && IsAscii(family)) ? family : psName;
			if(ascii == null)
			{
				ascii = Path.GetFileNameWithoutExtension(m_FileName);
			}
			m_AsciiName = ascii.Replace(" ", "") + GetStyleSuffix(m_Style);
			m_FullName = (fullName != null) ? fullName : ascii;
		}

		protected FontTable LoadTable(Stream strm, Hashtable dir, FontTable table)
		{
			int[] rec = (int[])dir[table.ID];
			if(rec == null)
			{
				return null;
			}
			// SetFileInfo copies the table's bytes into memory, so the file can be closed
			// afterwards.
			table.SetFileInfo(strm, (uint)rec[0], rec[1], rec[2]);
			return table;
		}

		public void Dispose()
		{
			if(m_Disposed)
			{
				return;
			}
			m_Disposed = true;
			head = null;
			hhea = null;
			hmtx = null;
			maxp = null;
			loca = null;
			glyf = null;
			cmap = null;
			cvt = null;
			fpgm = null;
			prep = null;
			post = null;
		}

		// the file of a link (EUDC) font that ResourceManager.SetFontFiles registered, or null
		public static string GetFilename(string fontName, Hashtable fontFiles)
		{
			// Returns null without a table or name, as it does for an unregistered key.
			if(fontFiles == null || fontName == null)
			{
				return null;
			}
			string key = fontName.ToLower();
			// the link font of "Arial,Bold" is the one of "Arial"
			foreach(string suffix in new string[] {",bolditalic:link", ",italic:link", ",bold:link"})
			{
				if(key.EndsWith(suffix))
				{
					key = key.Substring(0, key.Length - suffix.Length) + ":link";
					break;
				}
			}
			return (string)fontFiles[key];
		}
		#endregion

		#region Style
		// strips a style suffix ("Arial,Bold") from the name and gives its style
		private static FontStyle GetStyle(ref string name)
		{
			// The match is case-sensitive, and only one suffix is removed.
			if(name.EndsWith(",BoldItalic"))
			{
				name = name.Substring(0, name.Length - 11);
				return FontStyle.Bold | FontStyle.Italic;
			}
			if(name.EndsWith(",Italic"))
			{
				name = name.Substring(0, name.Length - 7);
				return FontStyle.Italic;
			}
			if(name.EndsWith(",Bold"))
			{
				name = name.Substring(0, name.Length - 5);
				return FontStyle.Bold;
			}
			return FontStyle.Regular;
		}

		private static string GetStyleSuffix(FontStyle style)
		{
			// Underline and strikeout are ignored, so a regular face gives "".
			switch(style & (FontStyle.Bold | FontStyle.Italic))
			{
				case FontStyle.Bold | FontStyle.Italic:
					return ",BoldItalic";
				case FontStyle.Bold:
					return ",Bold";
				case FontStyle.Italic:
					return ",Italic";
			}
			return "";
		}

		// bold/italic of a face: OS/2 fsSelection, else head macStyle
		private static FontStyle GetFaceStyle(Stream strm, Hashtable dir)
		{
			FontStyle style = FontStyle.Regular;
			int[] rec = (int[])dir["OS/2"];
			// 64 bytes cover fsSelection at offset 62, where bit 5 means bold and bit 0 italic. A
			// usable OS/2 table decides alone, without head.
			if(rec != null && rec[2] >= 64)
			{
				int fsSelection = BitConverter2.ToUInt16(ReadBytes(strm, rec[1] + 62, 2), 0);
				if((fsSelection & 0x20) != 0) { style |= FontStyle.Bold; }
				if((fsSelection & 0x01) != 0) { style |= FontStyle.Italic; }
				return style;
			}
			rec = (int[])dir["head"];
			// Otherwise macStyle at offset 44 is used, where bit 0 means bold and bit 1 italic.
			if(rec != null && rec[2] >= 46)
			{
				int macStyle = BitConverter2.ToUInt16(ReadBytes(strm, rec[1] + 44, 2), 0);
				if((macStyle & 0x01) != 0) { style |= FontStyle.Bold; }
				if((macStyle & 0x02) != 0) { style |= FontStyle.Italic; }
			}
			return style;
		}
		#endregion

		#region File
		// the table directory of a face: tag -> int[] {checkSum, offset, length}; null when not a font
		private static Hashtable ReadTableDirectory(Stream strm, int faceIndex)
		{
			// A file too short for the offset table gives null.
			if(strm.Length < 12)
			{
				return null;
			}
			byte[] buf = ReadBytes(strm, 0, 12);
			int off = 0;
			// A collection holds its face count at offset 8 and 4-byte face offsets from 12. For a
			// single font, faceIndex is ignored.
			if(Encoding.ASCII.GetString(buf, 0, 4) == "ttcf")
			{
				if(faceIndex >= (int)BitConverter2.ToUInt32(buf, 8))
				{
					return null;
				}
				off = (int)BitConverter2.ToUInt32(ReadBytes(strm, 12 + faceIndex * 4, 4), 0);
				buf = ReadBytes(strm, off, 12);
			}
			int numTables = BitConverter2.ToUInt16(buf, 4);
			// Each table record is 16 bytes: tag, checksum, offset and length.
			buf = ReadBytes(strm, off + 12, numTables * 16);
			Hashtable dir = new Hashtable();
			for(int i = 0; i < numTables; i++)
			{
				int pos = i * 16;
				string tag = Encoding.ASCII.GetString(buf, pos, 4);
				int[] rec = new int[] {
					(int)BitConverter2.ToUInt32(buf, pos + 4),
					(int)BitConverter2.ToUInt32(buf, pos + 8),
					(int)BitConverter2.ToUInt32(buf, pos + 12) };
				// The first record of a tag wins, and records whose data would end past the file
				// are dropped, so later reads stay inside the file.
				if(!dir.Contains(tag) && (long)rec[1] + rec[2] <= strm.Length)
				{
					dir.Add(tag, rec);
				}
			}
			return dir;
		}

		private static int GetFaceCount(Stream strm)
		{
			byte[] buf = ReadBytes(strm, 0, 12);
			if(Encoding.ASCII.GetString(buf, 0, 4) == "ttcf")
			{
				return (int)BitConverter2.ToUInt32(buf, 8);
			}
			return 1;
		}

		internal static byte[] ReadBytes(Stream strm, long off, int len)
		{
			byte[] buf = new byte[len];
			strm.Seek(off, SeekOrigin.Begin);
			int pos = 0;
			// Read may return fewer bytes than asked, hence the loop; if the data ends before len
			// bytes, the method throws.
			while(pos < len)
			{
				int n = strm.Read(buf, pos, len - pos);
				if(n <= 0)
				{
					throw new Exception.ErrIncorrectFontData();
				}
				pos += n;
			}
			return buf;
		}
		#endregion

		#region Name
		// a name of the name table: in English when english, else the first found
		private static string GetName(byte[] buf, int nameID, bool english)
		{
			// With english false, the first entry is returned, which is an English Windows name
			// whenever one exists.
			foreach(string[] rec in GetNames(buf, nameID))
			{
				if(!english || rec[1] == "en")
				{
					return rec[0];
				}
			}
			return null;
		}

		// every name of an id, English ones first: string[] {name, "en" when English}
		private static ArrayList GetNames(byte[] buf, int nameID)
		{
			ArrayList list = new ArrayList();
			ArrayList others = new ArrayList();
			// The name table header holds the record count at offset 2 and the string storage
			// offset at 4; the 12-byte records start at 6.
			int count = BitConverter2.ToUInt16(buf, 2);
			int strOff = BitConverter2.ToUInt16(buf, 4);
			for(int i = 0; i < count; i++)
			{
				int pos = 6 + i * 12;
				if(pos + 12 > buf.Length)
				{
					break;
				}
				int platformID = BitConverter2.ToUInt16(buf, pos);
				int encodingID = BitConverter2.ToUInt16(buf, pos + 2);
				int languageID = BitConverter2.ToUInt16(buf, pos + 4);
				int id = BitConverter2.ToUInt16(buf, pos + 6);
				int len = BitConverter2.ToUInt16(buf, pos + 8);
				int off = strOff + BitConverter2.ToUInt16(buf, pos + 10);
				// Records of other IDs, and strings that would run past the buffer, are skipped.
				if(id != nameID || off + len > buf.Length)
				{
					continue;
				}
				// Windows and Unicode platform names are UTF-16 big-endian; only Windows language
				// 0x409 counts as English.
				if(platformID == 3 || platformID == 0)
				{
					string name = Encoding.BigEndianUnicode.GetString(buf, off, len);
					if(platformID == 3 && languageID == 0x409)
					{
						list.Add(new string[] {name, "en"});
					}
					else
					{
						others.Add(new string[] {name, ""});
					}
				}
				else if(platformID == 1 && encodingID == 0)
				{
					// Mac Roman; English is language 0
					others.Add(new string[] {Encoding.GetEncoding(10000).GetString(buf, off, len), (languageID == 0) ? "en" : ""});
				}
			}
			// English Windows names come first and everything else follows in record order, so a
			// Mac English name wins only when no English Windows name exists.
			list.AddRange(others);
			return list;
		}

		private static bool IsAscii(string s)
		{
			foreach(char c in s)
			{
				if((c < 0x20) || (c >= 0x7F))
				{
					return false;
				}
			}
			// Only printable ASCII from 0x20 to 0x7E passes; an empty string is false.
			return s.Length != 0;
		}
		#endregion

		#region System fonts
		// the face of a family that suits the asked style best, or null
		private static FaceInfo FindFace(string family, FontStyle style, bool familyOnly)
		{
			BuildCache();
			string key = family.ToLower();
			ArrayList faces = (ArrayList)s_Families[key];
			// familyOnly limits the lookup to family (ID 1) names.
			if(faces == null && !familyOnly)
			{
				faces = (ArrayList)s_OtherNames[key];
			}
			if(faces == null)
			{
				return null;
			}
			FaceInfo best = null;
			int bestScore = int.MinValue;
			bool bold = (style & FontStyle.Bold) != 0;
			bool italic = (style & FontStyle.Italic) != 0;
			foreach(FaceInfo face in faces)
			{
				int score = 0;
				// Outlines outweigh bold, bold outweighs italic, and italic outweighs nearness of
				// weight. Asked for bold, a TrueType bold face of weight 700 scores 14000, while a
				// TrueType regular face of weight 400 scores 9700. Ties keep the earlier face.
				if(face.TrueType) { score += 8000; }
				if(((face.Style & FontStyle.Bold) != 0) == bold) { score += 4000; }
				if(((face.Style & FontStyle.Italic) != 0) == italic) { score += 2000; }
				score -= Math.Abs(face.Weight - ((bold) ? 700 : 400));
				if(score > bestScore)
				{
					best = face;
					bestScore = score;
				}
			}
			return best;
		}

		private static Hashtable GetFiles()
		{
			BuildCache();
			return s_Files;
		}

		// scans the system font folders once
		private static void BuildCache()
		{
			lock(s_Sync)
			{
				// A non-null s_Families marks the cache as built, so the scan runs once per
				// process.
				if(s_Families != null)
				{
					return;
				}
				Hashtable families = new Hashtable();
				Hashtable others = new Hashtable();
				Hashtable files = new Hashtable();
				ArrayList dirs = new ArrayList();
				dirs.Add(Environment.GetFolderPath(Environment.SpecialFolder.Fonts));
				// On Unix-style systems, two shared font folders are scanned as well.
				if(Path.DirectorySeparatorChar == '/')
				{
					dirs.Add("/usr/share/fonts");
					dirs.Add("/usr/local/share/fonts");
				}
				foreach(string dir in dirs)
				{
					string[] paths;
					try
					{
						if(dir == null || dir == "" || !Directory.Exists(dir))
						{
							continue;
						}
						// A folder that cannot be listed is skipped.
						paths = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
					}
					catch
					{
						continue;
					}
					// The ordinal sort fixes the order, and with it which path is kept for a
					// repeated file name and which face wins a tie in FindFace.
					Array.Sort(paths, StringComparer.Ordinal);
					foreach(string path in paths)
					{
						string ext = Path.GetExtension(path).ToLower();
						// .otf files are indexed too, but Load rejects their faces when glyf or
						// loca is missing.
						if(ext != ".ttf" && ext != ".ttc" && ext != ".tte" && ext != ".otf")
						{
							continue;
						}
						string fileKey = Path.GetFileName(path).ToLower();
						if(!files.Contains(fileKey))
						{
							files.Add(fileKey, path);
						}
						try
						{
							// A file that fails to parse is skipped, and the other files are still
							// indexed.
							AddFaces(path, families, others);
						}
						catch {}
					}
				}
				s_Files = files;
				s_OtherNames = others;
				// Assigned last, after the other two tables are in place, because it is the mark
				// checked at the top.
				s_Families = families;
			}
		}

		private static void AddFaces(string path, Hashtable families, Hashtable others)
		{
			using(FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				int count = GetFaceCount(fs);
				for(int i = 0; i < count; i++)
				{
					Hashtable dir = ReadTableDirectory(fs, i);
					int[] rec = (dir == null) ? null : (int[])dir["name"];
					if(rec == null)
					{
						continue;
					}
					FaceInfo face = new FaceInfo();
					face.FileName = path;
					face.Index = i;
					face.Style = GetFaceStyle(fs, dir);
					// The weight defaults to 700 for bold and 400 otherwise.
					face.Weight = ((face.Style & FontStyle.Bold) != 0) ? 700 : 400;
					int[] os2 = (int[])dir["OS/2"];
					if(os2 != null && os2[2] >= 6)
					{
						// usWeightClass at offset 4 replaces the default when the OS/2 table is
						// long enough to hold it.
						face.Weight = BitConverter2.ToUInt16(ReadBytes(fs, os2[1] + 4, 2), 0);
					}
					face.TrueType = dir.Contains("glyf") && dir.Contains("loca");

					byte[] buf = ReadBytes(fs, rec[1], rec[2]);
					// Every family name in every language becomes a key, so localised names find
					// the same face.
					foreach(string[] name in GetNames(buf, 1))
					{
						AddFace(families, name[0], face);
					}
					// The typographic family (16) and the full name (4) go into the second table.
					foreach(int id in new int[] {16, 4})
					{
						foreach(string[] name in GetNames(buf, id))
						{
							AddFace(others, name[0], face);
						}
					}
				}
			}
		}

		private static void AddFace(Hashtable table, string name, FaceInfo face)
		{
			string key = name.ToLower();
			ArrayList faces = (ArrayList)table[key];
			if(faces == null)
			{
				faces = new ArrayList();
				table.Add(key, faces);
			}
			// Compared by reference, so a face listed twice under one name is stored once.
			if(!faces.Contains(face))
			{
				faces.Add(face);
			}
		}
		#endregion
	}
}
