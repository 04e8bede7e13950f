/*
 * Builds the PDF font resources for drawn text: a font dictionary (a composite Type0 font or a
 * simple TrueType font), its descendant CIDFontType2 font, a font descriptor, and, when embedding,
 * a font file stream and a ToUnicode stream. Each instance opens or shares a FontReader.
 * LoadFontData then reads the metrics and creates the CID font, and SetFontData adds the dependent
 * objects to the collection. SetUseText turns strings into text-showing operators: for each
 * character it picks a font from this font's link list and records the glyphs it uses. Commit then
 * writes the dictionary entries that depend on those recorded characters. Link face names are read
 * once from the system font-link registry key and kept in a static table that all instances share
 * under a lock.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using JalvoRia.PDF.Font;
using Microsoft.Win32;

namespace JalvoRia.PDF.Objects
{
	public class FontObject : PDFObject
	{
		#region Comment
		//==================================================================================
		// タイプ、サブタイプ、ツールチップ
		//==================================================================================
		//
		// (1) パブリックキー
		//	1) 一般
		//		Type		/Font
		//		Subtype		/Type0, /TrueType, ...
		//		Name		/F1, ...
		//
		//
		// (2) プライベートキー
		//	1) Type0
		//		BaseFont	/MSGothic, ...
		//		Encoding
		//		ToUnicode
		//		DescendantFonts
		//	2) TrueType
		//		BaseFont	/MSGothic, ...
		//		FirstChar	31
		//		LastChar	126
		//		Widths
		//		Encoding	/WinAnsiEncoding
		//		FontDescriptor
		//
		//==================================================================================
		// フォントディスクリプタ
		//==================================================================================
		//
		// (1) パブリックキー
		//	1) 一般
		//		Type		/FontDescriptor
		//		FontName	/XXXXXX
		//
		// (2) プライベートキー
		//	1) 一般
		//		FontName	/MSGothic
		//		Flags		32
		//		FontBBox	[0, -200, 1000, 800]
		//		ItalicAngle	0
  		//	2) TrueType, Type0
		//		Ascent		841
		//		CapHeight	500
		//		Descent		-158
		//		StemV		0
		//		FontFile2
		//
		//==================================================================================
		// リソースのフォント
		//==================================================================================
		//
		// (1) TrueType
		//	/Resources
		//		/Font
		//			/Name
		//				/Type			/Font
		//				/Subtype		/TrueType
		//				/BaseFont		/TradGothicHEAD03-Bl
		//				/FirstChar		31
		//				/LastChar		126
		//				/Widths			[335 225        335 335 671 612 791 127 335 335 335 587 225 335 225 335 557 557 557
		//								557 557 557 557 557 557 557 225 225 587 587 587 612 1006 674 670 682 751 621 556 753
		//								737 251 432 677 557 863 731 762 619 765 674 558 682 730 668 1007 647 614 688 335 335
		//								335 469]
		//				/Encoding		/WinAnsiEncoding
		//				/FontDescriptor	0 R
		//
		// (2) Type0
		//	/Resources
		//		/Font
		//			/Name
		//				/Type			/Font
		//				/Subtype		/Type0
		//				/BaseFont		/MSGothic
		//				/Encoding		/UniJIS-UCS2-HW-H
		//				/DescendantFonts[/Name] 0 R
		//		/CIDFont
		//			/Name
		//				/Type			/Font
		//				/Subtype		/CIDFontType0
		//				/BaseFont		MSGothic
		//				/CIDSystemInfo
		//					/Registry	(Adobe)
		//					/Ordering	(Japan1)
		//					/Supplement	5
		//				/DW			500
		//				/W			[650(632) [900(901)] 8206(8207) [500 500 1000]]
		//				/CIDToGIDMap	/Identity
		//				/FontDescriptor	0 R
		#endregion

		#region Define
		internal FontStyle m_IsEmulateFontStyle;
		#endregion

		#region Member

		/// <summary>
		/// Bit flags for this font's character collection. Zero means not decided yet. SetUseText
		/// sets it the first time a non-embedded font is chosen for a character. Commit narrows it
		/// to a single flag to pick the CMap encoding, and passes it on so widths are keyed by CMap
		/// codes.
		/// </summary>
		public AdobeCmap.OrderingType CurrebtOrdering;

		PDFObjectCollection m_PDFObjectCollection;
		/// <summary>
		/// Guard flag that makes LoadFontData run only once per instance, because SetUseText calls
		/// it for every character it tries.
		/// </summary>
		private bool isLoadFontData;
		/// <summary>
		/// Guard flag that makes SetFontData run only once per instance, so dependent objects are
		/// added to the collection a single time.
		/// </summary>
		private bool isSetFontData;
		#endregion

		#region Property

		protected string m_Name;
		protected string m_FontName;
		protected int m_BaseLine;
		protected int m_Descent;
		#endregion

		#region Property

		protected bool m_StandardFont;				// Standard14の場合はtrueにする。
		protected bool m_Embed;						// フォントを埋め込む場合はtrue
		protected bool m_IsReplaceYenSign;			// 半角バックスラッシュを「\」から「¥」に自動変換する
		private FontObject[] m_LinkFonts = null;	// リンクフォント

		/// <summary>
		/// Maps a resolved face name to its ordered array of link face names. It is built once, on
		/// first use, and is guarded by s_LinkFontNamesSync.
		/// </summary>
		private static Hashtable s_LinkFontNames = null;

		protected ToUnicodeObject m_ToUnicode;
		protected CIDFontType2Object m_CIDFontType2;

		/// <summary>
		/// Keyed by code point. Each value packs the index returned by the CID font into the upper
		/// 16 bits and the glyph id into the lower 16 bits. For example, idx 3 with gidx 0x41 is
		/// stored as 0x00030041. Commit reads the keys from here.
		/// </summary>
		protected Hashtable m_UseChars;
		/// <summary>
		/// Keyed by code point, holding the FontObject chosen to draw that character. A repeated
		/// character then skips the link-font search.
		/// </summary>
		protected Hashtable m_UseFonts;

		internal FontReader m_FontReader;
		
		protected Hashtable m_fontFiles;
		#endregion

		#region Constructor

		internal  FontObject() {}
		/// <summary>
		/// The resource name comes from the number: no 3 gives "F3", which is later written as /F3.
		/// Names containing ":EUDC" reuse the parent's reader, so parentFont must be non-null for
		/// them. Any other name opens its own FontReader, which is given the parent's reader when
		/// one exists.
		/// </summary>
		internal FontObject(int no, string fontName, PDFObjectCollection objs, bool embed, FontObject parentFont, Hashtable fontFiles)
		{
			m_fontFiles = fontFiles;

			m_PDFObjectCollection = objs;

			m_Embed = embed;
			m_Name = "F" + no.ToString();
			m_FontName = fontName;

			m_UseChars = new Hashtable();
			m_UseFonts = new Hashtable();

			if(fontName.IndexOf(":EUDC") != -1) {
				m_FontReader = parentFont.m_FontReader;
			} else {
				m_FontReader = new FontReader(m_FontName, (parentFont == null) ? null : parentFont.m_FontReader, fontFiles);
			}

			m_IsReplaceYenSign = true;
		}
        /// <summary>
        /// LoadFontData sets this from FontReader.Load and resets it to Regular whenever the font
        /// is not embedded.
        /// </summary>
        public FontStyle IsEmulateFontStyle
        {
            get { return m_IsEmulateFontStyle; }
        }

        /// <summary>
        /// Copies the embed flag, face name and FontReader from the parent and takes the given
        /// resource name. Both objects therefore read through one reader instance.
        /// </summary>
        internal FontObject(string name, PDFObjectCollection objs, FontObject parentFont, Hashtable fontFiles)
		{
			m_fontFiles = fontFiles;

			m_PDFObjectCollection = objs;

			m_Embed = parentFont.m_Embed;
			m_Name = name;
			m_FontName = parentFont.m_FontName;

			m_UseChars = new Hashtable();
			m_UseFonts = new Hashtable();

			m_FontReader = parentFont.m_FontReader;

			m_IsReplaceYenSign = true;
		}
		#endregion

		#region Method

		/// <summary>
		/// Disposes the reader, which may be shared with fonts built by the second constructor or
		/// through the ":EUDC" path.
		/// </summary>
		public override void Dispose()
		{
			m_FontReader.Dispose();
		}
		public override string ToString()
		{
			return base.ToString() + "(Font)";
		}

		// フォントデータのロード
		// フォント使用前に必ず呼び出す
		// この時点で提供されているフォント情報以外は読み取る
		public void LoadFontData(bool embed)
		{
			// Loads the font file and metrics and must run before SetFontData, Commit or
			// GetGlyphIndex. Those three use the Dictionary and CID font created here.
			if(isLoadFontData) { return; }
			isLoadFontData = true;

			// An embed request can only switch embedding on; once m_Embed is true it stays true.
			m_Embed = (m_Embed) ? m_Embed : embed;
            m_IsEmulateFontStyle = m_FontReader.Load(m_Embed);
			if(!m_Embed) {
                m_IsEmulateFontStyle = FontStyle.Regular;
			}

			// Metrics are scaled to the 1000-unit glyph space with integer division. For example,
			// ascent 1802 with unitsPerE 2048 gives 1802*1000/2048 = 879.
			m_BaseLine = m_FontReader.hhea.ascent * 1000 / m_FontReader.head.unitsPerE;
			m_Descent = m_FontReader.hhea.descent  * 1000 / m_FontReader.head.unitsPerE;
			m_CIDFontType2 = new CIDFontType2Object(m_FontReader, m_PDFObjectCollection, m_Embed);
			// Reset here, and SetUseText may later set it to true for a non-embedded font that
			// needs only ASCII. It must be set before SetFontData, which branches on it.
			m_StandardFont = false;
			
			Dictionary = new DictionaryObject();
		}
		public void SetFontData()
		{
			if(isSetFontData) { return; }
			isSetFontData = true;

			// A standard (simple TrueType) font gets only a font descriptor and no descendant font
			// or ToUnicode stream.
			if(m_StandardFont) {
				FontDescriptorObject fontDescriptor = new FontDescriptorObject(m_FontReader);
				m_PDFObjectCollection.Add(fontDescriptor);
				Dictionary["FontDescriptor"] = new ReferenceObject(fontDescriptor);
				return;
			}
			// Under Identity-H the two-byte codes written by SetUseText are the idx values from
			// GetGlyphIndex. The ToUnicode stream lets those codes be mapped back to text.
			if(m_Embed) {
				Dictionary["Encoding"] = "/Identity-H";
			
				m_ToUnicode = new ToUnicodeObject(m_FontReader, Name);
				m_PDFObjectCollection.Add(m_ToUnicode);
				Dictionary["ToUnicode"] = new ReferenceObject(m_ToUnicode);
			} 

			// Non-embedded Type0 fonts get their Encoding later, in Commit, once the ordering is
			// known.
			m_PDFObjectCollection.Add(m_CIDFontType2);
			Dictionary["DescendantFonts"] = new ArrayObject(
				new object[]{new ReferenceObject(m_CIDFontType2)});
		}

		public override void Commit()
		{
			if(m_UseChars == null) { return; }

			Dictionary["Type"] = "/Font";
			Dictionary["Subtype"] = (m_StandardFont) ? "/TrueType" : "/Type0";
			Dictionary["Name"] = "/" + m_Name;
			Dictionary["BaseFont"] = "/" + m_FontReader.AsciiName;

			// Checks the orderings in the fixed priority Japan1, GB1, CNS1, Korea1 and collapses
			// CurrebtOrdering to the first match. For example, Japan1|GB1 selects /UniJIS-UCS2-H
			// and becomes Japan1 alone. With no CJK flag set, WinAnsiEncoding is used.
			if(!m_Embed) {
				if((CurrebtOrdering & AdobeCmap.OrderingType.Japan1) != 0) {
					Dictionary["Encoding"] = "/UniJIS-UCS2-H";
					CurrebtOrdering = AdobeCmap.OrderingType.Japan1;
				} else if((CurrebtOrdering & AdobeCmap.OrderingType.GB1) != 0) {
					Dictionary["Encoding"] = "/UniGB-UCS2-H";
					CurrebtOrdering = AdobeCmap.OrderingType.GB1;
				} else if((CurrebtOrdering & AdobeCmap.OrderingType.CNS1) != 0) {
					Dictionary["Encoding"] = "/UniCNS-UCS2-H";
					CurrebtOrdering = AdobeCmap.OrderingType.CNS1;
				} else if((CurrebtOrdering & AdobeCmap.OrderingType.Korea1) != 0) {
					Dictionary["Encoding"] = "/UniKS-UCS2-H";
					CurrebtOrdering = AdobeCmap.OrderingType.Korea1;
				} else {
					Dictionary["Encoding"] = "/WinAnsiEncoding";
				}
			}

			// Widths covers every code from the lowest used code to the highest, including codes
			// that were never used. For example, using 65 and 67 gives FirstChar 65, LastChar 67
			// and three widths. A glyph without a width falls back to advanceWidthMax scaled to
			// 1000 units.
			if(m_StandardFont) {
				char minChar = (char)0xFFFF;
				char maxChar = (char)0;
				foreach(uint word in m_UseChars.Keys) {
					if(minChar > word) { minChar = (char)word; }
					if(maxChar < word) { maxChar = (char)word; }
				}
				Dictionary["FirstChar"] = (int)minChar;
				Dictionary["LastChar"] = (int)maxChar;

				object[] widths = new object[maxChar - minChar + 1];
				HmtxTable hmtx = m_FontReader.hmtx;
				CmapTable cmap = m_FontReader.cmap;
				int unitsPerE = m_FontReader.head.unitsPerE;
				int defWidth = m_FontReader.hhea.advanceWidthMax * 1000 / m_FontReader.head.unitsPerE;
				int index = 0;
				for(char c = minChar; c <= maxChar; c++) {
					int width = hmtx.GetWidth(cmap.GetGlyphIndex(c));
					if(width == -1) {
						width = defWidth;
					} else {
						width = width * 1000 / unitsPerE;
					}
					widths[index++] = width;
				}
				Dictionary["Widths"] = widths;
			} else {
				if(m_Embed) {
					m_CIDFontType2.SetOrdering("Identity");
				} else {
					m_CIDFontType2.SetOrdering(CurrebtOrdering.ToString());
				}

				// The keys are sorted ascending, and the upper 16 bits of each packed value form a
				// glyph index array that runs parallel to the sorted code points.
				ArrayList arrayList = new ArrayList(m_UseChars.Keys);
				arrayList.Sort();
				uint[] uniChars = (uint[])arrayList.ToArray(typeof(uint));
				int[] glyphIdxs = new int[uniChars.Length];
				int count = 0;
				foreach(uint i in uniChars) {
					glyphIdxs[count++] = (int)((uint)m_UseChars[i] >> 16);
				}
				if(m_Embed) {
					m_ToUnicode.Commit(uniChars, glyphIdxs);
				}
				// Embedded fonts pass an ordering of 0, so CIDFontType2Object.Commit keys the
				// widths by the idx values rather than by CMap codes.
				m_CIDFontType2.Commit(uniChars, glyphIdxs, (m_Embed) ? 0 : CurrebtOrdering);
			}
		}
		#endregion

		#region Property
		public string Name
		{
			get {return m_Name;}
		}
		public string FontName
		{
			get {return m_FontName;}
		}
		public int BaseLine
		{
			get {return m_BaseLine;}
		}
		public int Descent
		{
			get {return m_Descent;}
		}
		internal FontReader FontReader
		{
			get {return m_FontReader;}
		}
		public bool IsStandardFont
		{
			get {return m_StandardFont;}
		}
		public bool Embed
		{
			get {return m_Embed;}
		}
		internal bool IsReplaceYenSign
		{
			set {m_IsReplaceYenSign = value;}
		}
		/// <summary>
		/// Returns the code to write for character c (or -1) and sets gidx to the glyph id. The
		/// first lookup asks the CID font's descriptor and records the packed result in m_UseChars.
		/// Later lookups unpack the recorded value. Standard fonts accept only codes 32 to 255. A
		/// failed lookup records nothing.
		/// </summary>
		public int GetGlyphIndex(uint c, out int gidx)
		{
			gidx = -1;
			int idx = -1;
			object obj = m_UseChars[c];
			if(obj == null) {
				if(m_StandardFont) {
					if(c < 32 || c > 255) { return idx; }
				}
				idx = m_CIDFontType2.GetGlyphIndex(c, out gidx);
				if(idx != -1) {
					m_UseChars.Add(c, (uint)((idx << 16) | gidx));
				}
			} else {
				idx = (int)((uint)obj >> 16);
				gidx = (int)(uint)obj & 0xFFFF;
			}
			return idx;
		}
		// QU文字列を文字と変換する。
		// 使用したグリフはチェックしてリストに保存
		internal string SetUseTextMultiLine(string text, ResourcesObject res, out int width)
		{
			// Removes carriage returns and splits on newlines. After each line except the last it
			// appends " 1 TL T*" to move to the next line. The returned width is the widest line.
			// For example, "ab\r\ncde" gives conv("ab") + " 1 TL T*\n" + conv("cde").
			width = 0;
			StringBuilder sb = new StringBuilder();
			string converted = null;
			foreach(string line in text.Replace("\r", "").Split('\n')) {
				int w = 0;
				if(converted != null) {
					sb.Append(converted + " 1 TL T*\n");
				}
				converted = SetUseText(line, res, out w);
				if(width < w) { width = w; }
			}
			sb.Append(converted);
			return sb.ToString();
		}
		internal string SetUseText(string text, ResourcesObject res, out int width)
		{
			// The backslash is replaced unless IsReplaceYenSign was set to false; both
			// constructors default it to true. embFont is the font whose string is currently open
			// in the output. fontList starts as the link fonts and grows when embedded substitutes
			// are added.
			if(m_IsReplaceYenSign) { text = text.Replace(@"\", "¥"); }
			width = 0;
			StringBuilder sb = new StringBuilder();
			FontObject embFont = null;
			FontObject useFont = null;
			ArrayList fontList = new ArrayList();
			fontList.AddRange(GetLinkFonts(res.ResourceManager));
			uint c = 0;
			UVSString str = new UVSString(text, false);
			for(int strCount = 0; strCount < str.Length; strCount++) {
				c = str[strCount];
				// baseChar is the first element returned for c, cast to a char. It is what gets
				// written for standard and non-embedded fonts.
				char baseChar = (char)UVSString.GetCodeWithUVS(c)[0];
				bool hasUVS = UVSString.IsCodeWithUVS(c);

				int gidx = -1;
				int idx = -1;
				// First tries the font already cached for c, then each font in the list in order.
				// If a UVS sequence is found nowhere, the loop runs once more with its base code
				// point.
				while(true) {
					useFont = (FontObject)m_UseFonts[c];
					gidx = -1;
					idx = (useFont == null) ? -1 : useFont.GetGlyphIndex(c, out gidx);
					if(idx != -1) { break; }
					for(int n = 0; n < fontList.Count; n++) {
						FontObject font = (FontObject)fontList[n];
						font.LoadFontData(m_Embed);
						if((idx = font.GetGlyphIndex(c, out gidx)) != -1) {
							// An embedded font that has the glyph is accepted at once.
							if(font.m_Embed) {
								font.SetFontData();
								m_UseFonts.Add(c, font);
								useFont = font;
								break;
							} else {
								// For a non-embedded font, checks whether c survives a round trip
								// through one of the font's code pages. The matching code page
								// sets the ordering, except that a base character with no code in
								// that CMap undoes the glyph record and moves on to the next code
								// page.
								AdobeCmap.OrderingType ordering = 0;
								bool isAnci = false;
								bool isCjk = false;
								foreach(int codePage in font.m_FontReader.CodePage) {
									// Only BMP code points are tested, and isAnci stops further
									// testing once one code page round-trips.
									if(!isAnci && c < 0x10000) {
										byte[] b = Encoding.GetEncoding(codePage).GetBytes(new char[] {(char)c});
										char[] chars = Encoding.GetEncoding(codePage).GetChars(b);
										if(chars == null) { continue; }
										if((char)c == chars[0]) {
											if(codePage == 932) {ordering = AdobeCmap.OrderingType.Japan1;
											} else if(codePage == 936) {ordering = AdobeCmap.OrderingType.GB1;
											} else if(codePage == 949) {ordering = AdobeCmap.OrderingType.Korea1;
											} else if(codePage == 950) {ordering = AdobeCmap.OrderingType.CNS1;}

											if(ordering != 0 && AdobeCmap.GetCode(baseChar, ordering) == 0) {
												ordering = 0;
												font.m_UseChars.Remove(c);
												continue;
											}
											isAnci = true;
										}
									}
									if(codePage == 932 || codePage == 936 || codePage == 949 || codePage == 950) {
										isCjk = true;
									}
								}
								// The character fits none of the font's code pages, so an embedded
								// copy of the same face is inserted right after this font and
								// tried. For example, [A, B] becomes [A, A embedded, B]. If an
								// embedded copy is already listed, this font is skipped.
								if(!isAnci) {
									int x = 0;
									for(; x < fontList.Count; x++) {
										if(((FontObject)fontList[x]).FontName == font.FontName &&
											((FontObject)fontList[x]).Embed) { break; }
									}
									if(x < fontList.Count) { continue; }
									font = res.ResourceManager.GetFontObject(font.FontName, true, this);
									fontList.Insert(n + 1, font);
									font.LoadFontData(true);
									font.SetFontData();
									if((idx = font.GetGlyphIndex(c, out gidx)) != -1) {
										m_UseFonts.Add(c, font);
										useFont = font;
										break;
									} else {
										continue;
									}
								}
								// No ordering comes from either the font or the code pages, so one
								// is derived from the character. CJK bits are dropped when the
								// font has no CJK code page. If nothing remains, the glyph record
								// is undone and the next font is tried.
								if(font.CurrebtOrdering == 0 && ordering == 0) {
									ordering = AdobeCmap.CheckOrderingType(c, true);
									if(!isCjk) { ordering &= ~AdobeCmap.OrderingType.Mask_CJK; }
									if(ordering == 0) {
										font.m_UseChars.Remove(c);
										continue;
									}
								}
								// The ordering is fixed on the first accepted character. Later
								// characters skip this block and keep the ordering already set. It
								// combines every CJK ordering of the font's code pages with the
								// character's non-CJK bits. A substitute bit rejects the font, and
								// ASCII in a non-CJK font makes it a standard font.
								if(font.CurrebtOrdering == 0) {
									AdobeCmap.OrderingType fType = 0;
									foreach(int codePage in font.m_FontReader.CodePage) {
										if(codePage == 932) {
											fType |= AdobeCmap.OrderingType.Japan1;
										} else if(codePage == 936) {
											fType |= AdobeCmap.OrderingType.GB1;
										} else if(codePage == 949) {
											fType |= AdobeCmap.OrderingType.Korea1;
										} else if(codePage == 950) {
											fType |= AdobeCmap.OrderingType.CNS1;
										}
									}
									ordering = fType | (ordering & ~AdobeCmap.OrderingType.Mask_CJK);
									if((ordering & AdobeCmap.OrderingType.Mask_Substitute) != 0) {
										font.m_UseChars.Remove(c);
										continue;
									}
									if((ordering & AdobeCmap.OrderingType.Ascii) != 0 && !isCjk) {
										font.m_StandardFont = true;
										ordering = AdobeCmap.OrderingType.Ascii;
									}
									font.CurrebtOrdering = ordering;
								}
								// Runs after m_StandardFont is decided, so SetFontData takes the
								// matching branch.
								font.SetFontData();
								m_UseFonts.Add(c, font);
								useFont = font;
								break;
							}
						} else if(hasUVS) {
							// For a UVS sequence, the first font that lacks it ends the search,
							// and the outer loop then retries with the base code point.
							break;
						}
					}
					if(idx != -1 || !hasUVS) { break; }
					hasUVS = false;
					c = UVSString.GetBaseCodePoint(c);
				}
				// No listed font had the glyph, so an embedded font chosen for the character's
				// ordering is appended and tried, unless an embedded font of that face is already
				// listed. If that fails too, the character is left out of both the output and the
				// width.
				if(idx == -1) {
					AdobeCmap.OrderingType ordering = AdobeCmap.CheckOrderingType(c, false);
					string fontName = AdobeCmap.GetFontName(ordering);
					if(fontName != null) {
						int x = 0;
						for(; x < fontList.Count; x++) {
							if(((FontObject)fontList[x]).FontName == fontName &&
								((FontObject)fontList[x]).Embed) { break; }
						}
						if(x >= fontList.Count) {
							FontObject font = res.ResourceManager.GetFontObject(fontName, true, this);
							font.CurrebtOrdering = ordering;
							fontList.Add(font);
							font.LoadFontData(true);
							font.SetFontData();
							if((idx = font.GetGlyphIndex(c, out gidx)) != -1) {
								m_UseFonts.Add(c, font);
								useFont = font;
							}
						}
					}
				}
				// When the font changes, the open string is closed with ")Tj " or ">Tj " and "/Fn
				// 1 Tf " is written. Then "(" opens a literal string for standard fonts and "<"
				// opens a hex string otherwise. For example, the output can read "/F2 1 Tf (A)Tj
				// /F3 1 Tf <0005>Tj ".
				if(idx != -1) {
					if(!object.ReferenceEquals(embFont, useFont)) {
						res.UseFontObject(useFont);
						if(embFont != null) {
							sb.Append(((embFont.IsStandardFont) ? ")" : ">") + "Tj ");
						}
						sb.Append("/" + useFont.Name + " 1 Tf " + ((useFont.IsStandardFont) ? "(" : "<"));
						embFont = useFont;
					}
					// The advance width, or advanceWidthMax when it is missing, is scaled to 1000
					// units to match the font size of 1. For example, 1024 with unitsPerE 2048
					// gives 500.
					int w = useFont.m_FontReader.hmtx.GetWidth(gidx);
					if(w < 0) {
						w = useFont.m_FontReader.hhea.advanceWidthMax;
					}
					w = w * 1000 / useFont.m_FontReader.head.unitsPerE;
					width += w;
					// Backslash and both parentheses are escaped in literal strings.
					if(useFont.IsStandardFont) {
						if(baseChar == '\\' || baseChar == '(' || baseChar == ')') {
							sb.Append('\\');
						}
						sb.Append(baseChar);
					} else if(useFont.m_Embed) {
						sb.Append(idx.ToString("X4"));
					} else {
						sb.Append(((int)baseChar).ToString("X4"));
					}
				}
				c = 0;
			}
			// Closes the last open string. embFont is non-null whenever anything was written.
			if(0 < sb.Length) {
				sb.Append(((embFont.IsStandardFont) ? ")" : ">") + "Tj ");
			}

			return sb.ToString();
		}

		private FontObject[] GetLinkFonts(ResourceManager res)
		{
			// Built once per instance. A ",BoldItalic", ",Italic" or ",Bold" suffix is removed for
			// the lookup and added back to each link face. For example, "Face,Bold" yields
			// "L,Bold" for a link face L.
			if(m_LinkFonts == null) {
				ArrayList fontList = new ArrayList();

				// checking for a style suffix. like a "Arial,BoldItalic"
				string styleSuffix = "";
				string fName = m_FontName;
				if(fName.EndsWith(",BoldItalic")) {		styleSuffix = ",BoldItalic";
				} else if(fName.EndsWith(",Italic")) {	styleSuffix = ",Italic";
				} else if(fName.EndsWith(",Bold")) {	styleSuffix = ",Bold";}
				if(styleSuffix != "") {
					fName = fName.Replace(styleSuffix, "");
				}

				foreach(string s in GetLinkFontNames(fName, m_fontFiles)) {
					fontList.Add(res.GetFontObject(s + styleSuffix, m_Embed));
				}

				// Both ":LINK" fonts are inserted at index 1, and the face-specific one is
				// inserted second, so it comes first. For example, [Base, L1] becomes [Base,
				// Base:LINK, SystemDefault:LINK, L1].
				if(FontReader.GetFilename("SystemDefault:LINK", m_fontFiles) != null) {
					fontList.Insert(1, res.GetFontObject("SystemDefault:LINK", true));
				}

				if(FontReader.GetFilename(m_FontName + ":LINK", m_fontFiles) != null) {
					fontList.Insert(1, res.GetFontObject(m_FontName + ":LINK", true, this));
				}

				m_LinkFonts = (FontObject[])fontList.ToArray(typeof(FontObject));
			}
			return m_LinkFonts;
		}

		private static object s_LinkFontNamesSync = new object();

        private static string[] GetLinkFontNames(string fontName, Hashtable fontFiles)
		{
			string[] fontNames = null;

			// The lock covers both the one-time build and the lookup, so concurrent callers see a
			// complete table.
			lock(s_LinkFontNamesSync) {
				if(s_LinkFontNames == null) {
					s_LinkFontNames = new Hashtable();

					// Each value name in this key is a face, and its data is a string array of
					// link entries.
					RegistryKey key = Registry.LocalMachine.OpenSubKey(
						@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\FontLink\SystemLink");
					if(key != null) {
						Hashtable hash = new Hashtable();
						string[] names;
						foreach(string name in key.GetValueNames()) {
							names = null;
							try {
								// Values that cannot be read as a string array are skipped.
								names = (string[])key.GetValue(name);
							} catch {}
							if(names == null) { continue; }
							ArrayList nameList = new ArrayList();
							// Every list is seeded with this fixed fallback face. It ends up
							// second once the value's own face is inserted at index 0.
							nameList.Add("Microsoft Sans Serif");
							System.Drawing.Font font;
							foreach(string suffixName in names) {
								string[] namePair = suffixName.Split(',');
								// Only entries that split into exactly two parts use their second
								// part as a face name. It is resolved through System.Drawing to
								// the family name the library reports.
								if(namePair.Length == 2) {
									try {
										font = new System.Drawing.Font(namePair[1], 10);
										nameList.Add(font.Name);
										font.Dispose();
									} catch {}
								} else if(namePair[0].ToLower().IndexOf(".ttf") != -1) {
									string fn = (string)hash[namePair[0]];
									if(fn == null) {
										FontReader fontReader = null;
										try {
											fontReader = new FontReader(namePair[0], null, fontFiles);
											fontReader.Load(false);
											font = new System.Drawing.Font(fontReader.FullName, 10);
											fn = font.Name;
											fontReader.Dispose();
											font.Dispose();
											hash.Add(namePair[0], fn);
										} catch {
											if(fontReader != null) { fontReader.Dispose(); }
										}
									}
									if(fn != null) { nameList.Add(fn); }
								}
							}
							try {
								font = new System.Drawing.Font(name, 10);
								nameList.Insert(0, font.Name);
								// If several values resolve to the same face, the first one wins.
								if(!s_LinkFontNames.Contains(font.Name)) {
									string[] linkNames = CheckLinkFontNames((string[])nameList.ToArray(typeof(string)));
									s_LinkFontNames.Add(font.Name, linkNames);
								}
								font.Dispose();
							} catch {}
						}
						key.Close();
					}
				}
				// A clone is returned so callers cannot alter the cached array.
				if(s_LinkFontNames[fontName] != null) {
					fontNames = (string[])((string[])s_LinkFontNames[fontName]).Clone();
				} else {
                    // For an unlisted face, the list becomes the face itself followed by the
                    // cached list of the fixed fallback face named here, if that face is cached.
                    // For example, a fallback list [P, Q] gives [fontName, P, Q]. If checking
                    // throws, the unchecked names are used.
                    string[] names;
                    if (s_LinkFontNames.ContainsKey("MS UI Gothic"))
                    {
                        int len = ((string[])s_LinkFontNames["MS UI Gothic"]).Length;
                        names = new string[1 + len];
                        if (len > 0)
                        {
                            Array.Copy((string[])s_LinkFontNames["MS UI Gothic"], 0, names, 1, len);
                        }
                    }
                    else
                    {
                        names = new string[1];
                    }
					names[0] = fontName;
					fontNames = names;
					try {
						fontNames = CheckLinkFontNames(names);
					} catch {
					}
				}
			}
			return fontNames;
		}

		private static string[] CheckLinkFontNames(string[] chkFontNames)
		{
			// Removes duplicates and keeps the first occurrence, so [A, B, A] becomes [A, B].
			string[] names = (string[])chkFontNames.Clone();

			Hashtable addedNames = new Hashtable();
			ArrayList nameList = new ArrayList();
			foreach(string name in names) {
				if(!addedNames.Contains(name)) {
					addedNames.Add(name, name);
					nameList.Add(name);
				}
			}

			names = (string[])nameList.ToArray(typeof(string));
			nameList.Clear();

			// For each base name, probes name-ExtA and name-ExtB. A Font built for a face that is
			// not installed reports a substituted family, so a probe is kept only when the
			// reported name differs from the fallback face. For example, [A] can become [A,
			// A-ExtA, A-ExtB].
			foreach(string name in names) {
				nameList.Add(name);
				// Sun Fallback
				if(!name.EndsWith("-ExtA") && !name.EndsWith("-ExtB") &&
					name != "Microsoft Sans Serif") {
					string extName = name + "-ExtA";
					if(!addedNames.Contains(extName)) {
						System.Drawing.Font font = new System.Drawing.Font(extName, 10);
						if(font.Name != "Microsoft Sans Serif") {
							addedNames.Add(extName, extName);
							nameList.Add(extName);
						}
						font.Dispose();
					}
					extName = name + "-ExtB";
					if(!addedNames.Contains(extName)) {
						System.Drawing.Font font = new System.Drawing.Font(extName, 10);
						if(font.Name != "Microsoft Sans Serif") {
							addedNames.Add(extName, extName);
							nameList.Add(extName);
						}
						font.Dispose();
					}
				}
			}
			return (string[])nameList.ToArray(typeof(string));
		}
		#endregion

		#region ToUnicode
		// cmpa[cid] = unicode
		public class ToUnicodeObject : StreamObject
		{
			/// <summary>
			/// Length starts at 0. Commit keeps references to the two parallel arrays from
			/// FontObject.Commit: code points sorted ascending and their matching upper-16-bit
			/// indices.
			/// </summary>
			internal FontReader m_FontReader;
			protected string m_FontName;
			protected uint[] m_useChars = null;
			protected int[] m_glyphIdxs = null;

			internal ToUnicodeObject() {}
			internal ToUnicodeObject(FontReader fontReader, string fontName)
			{
				m_FontReader = fontReader;
				m_FontName = fontName;

				Dictionary = new DictionaryObject();
				Dictionary["Length"] = 0;
			}
			public override string ToString()
			{
				return base.ToString() + "(ToUnicode)";
			}

			internal void Commit(uint[] useChars, int[] glyphIdxs)
			{
				m_useChars = useChars;
				m_glyphIdxs = glyphIdxs;
			}
		}
		#endregion

		#region CIDFontType2
		/// <summary>
		/// The descriptor is the embedding subclass when embedding. Ordering starts as (UCS2) and
		/// is overwritten by SetOrdering in FontObject.Commit. DW is advanceWidthMax in 1000 units:
		/// 2048 with unitsPerE 2048 gives 1000.
		/// </summary>
		public class CIDFontType2Object : PDFObject
		{
			protected FontDescriptorObject m_FontDescriptor;
			internal FontReader m_FontReader;

			internal CIDFontType2Object() {}
			internal CIDFontType2Object(FontReader fontReader, PDFObjectCollection objs, bool embed)
			{
				m_FontReader = fontReader;

				m_FontDescriptor = (embed)
					? new FontEmbedDescriptorObject(fontReader, objs)
					: new FontDescriptorObject(fontReader);
				objs.Add(m_FontDescriptor);

				DictionaryObject cidFontSystemInfo = new DictionaryObject();
				cidFontSystemInfo["Registry"] = "(Adobe)";
				cidFontSystemInfo["Ordering"] = "(UCS2)";
				cidFontSystemInfo["Supplement"] = 0;

				Dictionary = new DictionaryObject();
				Dictionary["Type"] = "/Font";
				Dictionary["Subtype"] = "/CIDFontType2";
				Dictionary["BaseFont"] = "/" + m_FontReader.AsciiName;
				Dictionary["CIDSystemInfo"] = cidFontSystemInfo;
				Dictionary["DW"] = m_FontReader.hhea.advanceWidthMax * 1000 / m_FontReader.head.unitsPerE;
				Dictionary["FontDescriptor"] = new ReferenceObject(m_FontDescriptor);
			}
			public override string ToString()
			{
				return base.ToString() + "(CIDFontType2)";
			}

			public void SetOrdering(string ordering)
			{
				((DictionaryObject)Dictionary["CIDSystemInfo"])["Ordering"] = "(" + ordering + ")";
			}

			/// <summary>
			/// Builds the W string, listing only widths that differ from DW, as index[width] pairs
			/// such as "[5[500]12[1000]]". Widths are looked up through the cmap from the code
			/// point, and glyphs without a width are skipped. A repeated index is written once.
			/// </summary>
			internal void Commit(uint[] useChars, int[] glyphIdxs, AdobeCmap.OrderingType type)
			{
				int defWidth = (int)Dictionary["DW"];
				HmtxTable hmtx = m_FontReader.hmtx;
				CmapTable cmap = m_FontReader.cmap;
				int unitsPerE = m_FontReader.head.unitsPerE;

				Dictionary<int, int> wList = new Dictionary<int, int>();
				StringBuilder sb = new StringBuilder();
				sb.Append('[');
				for(int cnt = 0; cnt < useChars.Length; cnt++) {
					int gi = cmap.GetGlyphIndex(useChars[cnt]);
					int w = hmtx.GetWidth(gi);
					if(w == -1) { continue; }
					w = w * 1000 / unitsPerE;
					if(w == defWidth) { continue; }
					int index = -1;
					// CJK orderings key widths by the CMap code of the low 16 bits of the code
					// point. Otherwise the idx from glyphIdxs is used.
					if((type & AdobeCmap.OrderingType.Mask_CJK) != 0) {
						index = AdobeCmap.GetCode((ushort)useChars[cnt], type);
					} else {
						index = glyphIdxs[cnt];
					}
					if(!wList.ContainsKey(index)) {
						wList.Add(index, 0);
						sb.AppendFormat("{0}[{1}]", index, w);
					}
				}
				sb.Append(']');
				Dictionary["W"] = sb.ToString();

				m_FontDescriptor.Commit(useChars, glyphIdxs);
			}
			
			/// <summary>
			/// Delegates to the descriptor, so embedded fonts get the renumbering override.
			/// </summary>
			public int GetGlyphIndex(uint c, out int gidx)
			{
				return m_FontDescriptor.GetGlyphIndex(c, out gidx);
			}

			public FontDescriptorObject FontDescriptor
			{
				get {return m_FontDescriptor;}
			}
		}
		#endregion

		#region FontDescriptor
		public class FontDescriptorObject : PDFObject
		{
			internal FontReader m_FontReader;

			internal FontDescriptorObject() {}
			/// <summary>
			/// The metrics and FontBBox are scaled to 1000 units. For example, yMin -434 with
			/// unitsPerE 2048 gives -211. CapHeight, Flags, ItalicAngle and StemV are fixed values.
			/// </summary>
			internal FontDescriptorObject(FontReader fontReader)
			{
				m_FontReader = fontReader;

				int unitsPerE = m_FontReader.head.unitsPerE;
				HeadTable head = m_FontReader.head;

				Dictionary = new DictionaryObject();
				Dictionary["Type"] = "/FontDescriptor";
				Dictionary["FontName"] = "/" + m_FontReader.AsciiName;
				Dictionary["Ascent"] = (m_FontReader.hhea.ascent * 1000 / unitsPerE);
				Dictionary["CapHeight"] = 500;
				Dictionary["Descent"] = (m_FontReader.hhea.descent * 1000 / unitsPerE);
				Dictionary["Flags"] = 0x20;
				Dictionary["FontBBox"] = new ArrayObject(new object[] {
					head.xMin * 1000 / unitsPerE,
					head.yMin * 1000 / unitsPerE,
					head.xMax * 1000 / unitsPerE,
					head.yMax * 1000 / unitsPerE,
				});
				Dictionary["ItalicAngle"] = 0;
				Dictionary["StemV"] = 0;
			}
			public override string ToString()
			{
				return base.ToString() + "(FontDescriptor)";
			}

			/// <summary>
			/// Does nothing here. The embedding subclass forwards the arrays to its font file.
			/// </summary>
			public virtual void Commit(uint[] useChars, int[] glyphIdxs) {}

			// CIDFontType2用
			public virtual int GetGlyphIndex(uint c, out int gidx)
			{
				return GetGlyphIndex(c, false, out gidx);
			}
			/// <summary>
			/// When chkEudc is true, the Private Use Area U+E000 to U+F8FF returns -1. A glyph with
			/// no outline data, where the two loca offsets are equal, counts as missing. The
			/// exceptions are U+0020, U+3000 and U+2000 to U+200A, whose glyphs may legitimately be
			/// empty.
			/// </summary>
			protected int GetGlyphIndex(uint c, bool chkEudc, out int gidx)
			{
				gidx = -1;
				if(!chkEudc || c < 0xE000 || c > 0xF8FF) {
					gidx = m_FontReader.cmap.GetGlyphIndex(c);
					if(gidx != -1 && c != 0x20 && c != 0x3000) {
						if(c < 0x2000 || c > 0x200A) {
							if(m_FontReader.loca.glyphDataOffset(gidx + 1) - m_FontReader.loca.glyphDataOffset(gidx) == 0) {
								gidx = -1;
							}
						}
					}
				}
				return gidx;
			}
		}
		#endregion

		#region FontEmbedDescriptor
		public class FontEmbedDescriptorObject : FontDescriptorObject
		{
			protected FontFileObject m_FontFile;
			protected Hashtable m_UseChars;
			protected bool m_DontOptimize;

			internal FontEmbedDescriptorObject(FontReader fontReader, PDFObjectCollection objs) : base(fontReader)
			{
				// Below PDF 1.5 the real glyph id is returned as the code, and no renumbering
				// takes place.
				m_DontOptimize = (objs.VersionNumber < 1.5);
				m_FontFile = new FontFileObject(m_FontReader, m_DontOptimize);
				m_UseChars = new Hashtable();

				objs.Add(m_FontFile);

				// Overrides the base Flags value and links the embedded font file stream.
				Dictionary["Flags"] = 0x00000004;
				Dictionary["FontFile2"] = new ReferenceObject(m_FontFile);
			}

			public override void Commit(uint[] useChars, int[] glyphIdxs)
			{
				m_FontFile.Commit(useChars, glyphIdxs);
			}

			public override int GetGlyphIndex(uint c, out int gidx)
			{
				gidx = -1;
				if(m_DontOptimize) {
					return base.GetGlyphIndex(c, out gidx);
				}
				object obj = m_UseChars[c];
				if(obj == null) {
					if(GetGlyphIndex(c, false, out gidx) == -1) {
						return -1;
					}
					// New codes are handed out in order of first use, starting at 2. The first
					// character gets 2 and the second gets 3. The code is then reused on every
					// later request for that character.
					obj = ((m_UseChars.Count) + 2);
					m_UseChars.Add(c, obj);
				}
				return (int)obj;
			}
		}
		#endregion

		#region FontFile2
		// GIDごとの文字情報を登録
		public class FontFileObject : StreamObject
		{
			/// <summary>
			/// Keeps the reader and the optimize flag. Commit stores the sorted code points and the
			/// parallel index arrays passed down from the descriptor.
			/// </summary>
			internal FontReader m_FontReader;
			protected uint[] m_useChars = null;
			protected int[] m_glyphIdxs = null;
			protected bool m_DontOptimize;

			internal FontFileObject() {}
			internal FontFileObject(FontReader fontReader, bool dontOptimize)
			{
				m_FontReader = fontReader;
				m_DontOptimize = dontOptimize;
			}
			public override string ToString()
			{
				return base.ToString() + "(FontFile2)";
			}

			public void Commit(uint[] useChars, int[] glyphIdxs)
			{
				m_useChars = useChars;
				m_glyphIdxs = glyphIdxs;
			}
		}
		#endregion
	}
}
