using System;
using System.Text;

namespace JalvoRia.PDF.Font
{
	// <summary>
	// Adobe CMap parser
	// </summary>
	public partial class AdobeCmap
	{
		#region Define
		[Flags]
		public enum OrderingType
		{
			Ascii = 0x01,				// WinAnsiEncoding (cp1252)
			Japan1 = 0x02,				// Adobe-Japan1 (UniJIS-UCS2-H)
			GB1 = 0x04,					// Adobe-GB1 (UniGB-UCS2-H)
			CNS1 = 0x08,				// Adobe-CNS1 (UniCNS-UCS2-H)
			Korea1 = 0x10,				// Adobe-Korea1 (UniKS-UCS2-H)
			Mask_CJK = Japan1 | GB1 | CNS1 | Korea1,
			Mask_Substitute = 0x20,		// private use (EUDC): only an embedded or linked font can show it
		}
		#endregion

		#region Member
		private static AdobeCmapJapan1 m_Japan1;
		private static AdobeCmapGB1 m_GB1;
		private static AdobeCmapCNS1 m_CNS1;
		private static AdobeCmapKorea1 m_Korea1;
		private static Encoding m_WinAnsi;
		#endregion

		#region Method
		// <summary>
		// CID of c in the UCS2 CMap of the (first) ordering; 0 when it has none
		// </summary>
		public static int GetCode(uint c, OrderingType ordering)
		{
			AdobeCmapBase cmap;
			if((ordering & OrderingType.Japan1) != 0) {
				cmap = m_Japan1 ?? (m_Japan1 = new AdobeCmapJapan1());
			} else if((ordering & OrderingType.GB1) != 0) {
				cmap = m_GB1 ?? (m_GB1 = new AdobeCmapGB1());
			} else if((ordering & OrderingType.CNS1) != 0) {
				cmap = m_CNS1 ?? (m_CNS1 = new AdobeCmapCNS1());
			} else if((ordering & OrderingType.Korea1) != 0) {
				cmap = m_Korea1 ?? (m_Korea1 = new AdobeCmapKorea1());
			} else {
				return 0;
			}
			return cmap.GetCode(c);
		}

		// <summary>
		// Orderings whose CMap holds c (with ascii: also Ascii when cp1252 can write c)
		// </summary>
		public static OrderingType CheckOrderingType(uint c, bool ascii)
		{
			OrderingType ordering = 0;
			foreach(OrderingType type in new OrderingType[] {
				OrderingType.Japan1, OrderingType.GB1, OrderingType.CNS1, OrderingType.Korea1}) {
				if(GetCode(c, type) != 0) { ordering |= type; }
			}
			if(ascii && c < 0x10000) {
				if(m_WinAnsi == null) { m_WinAnsi = Encoding.GetEncoding(1252); }
				char[] chars = m_WinAnsi.GetChars(m_WinAnsi.GetBytes(new char[] {(char)c}));
				if(chars.Length == 1 && chars[0] == (char)c) { ordering |= OrderingType.Ascii; }
			}
			if(c >= 0xE000 && c <= 0xF8FF) {
				ordering |= OrderingType.Mask_Substitute;
			}
			return ordering;
		}

		// <summary>
		// Default font of the first ordering set; null when none is set
		// </summary>
		public static string GetFontName(OrderingType ordering)
		{
			if((ordering & OrderingType.Japan1) != 0) { return "MS Gothic"; }
			if((ordering & OrderingType.GB1) != 0) { return "SimSun"; }
			if((ordering & OrderingType.CNS1) != 0) { return "MingLiU"; }
			if((ordering & OrderingType.Korea1) != 0) { return "Gulim"; }
			return null;
		}
		#endregion

		#region AdobeCmapBase
		// <summary>
		// Reads the begincidrange / begincidchar sections of an Adobe CMap
		// </summary>
		internal class AdobeCmapBase
		{
			protected ushort[] m_Map = new ushort[0x10000];		// UCS2 code -> CID

			internal AdobeCmapBase(string mapData)
			{
				bool isRange = false;
				bool isChar = false;
				foreach(string line in mapData.Split('\n')) {
					string text = line.Trim();
					if(text.EndsWith("begincidrange")) {
						isRange = true;
					} else if(text.EndsWith("begincidchar")) {
						isChar = true;
					} else if(text == "endcidrange") {
						isRange = false;
					} else if(text == "endcidchar") {
						isChar = false;
					} else if((isRange || isChar) && text.StartsWith("<")) {
						// <start> <end> cid  or  <code> cid
						string[] item = text.Split(new char[] {' ', '\t'}, StringSplitOptions.RemoveEmptyEntries);
						int start = Convert.ToInt32(item[0].Trim('<', '>'), 16);
						int end = (isRange) ? Convert.ToInt32(item[1].Trim('<', '>'), 16) : start;
						int cid = int.Parse(item[item.Length - 1]);
						for(int c = start; c <= end; c++) {
							m_Map[c] = (ushort)cid++;
						}
					}
				}
			}

			internal int GetCode(uint c)
			{
				return (c < 0x10000) ? m_Map[c] : 0;
			}
		}
		#endregion
	}
}
