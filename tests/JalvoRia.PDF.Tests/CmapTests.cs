/*
 * Checks CJK text output end to end, along with the code-point tables behind it. The first tests
 * draw a string through Draw and inspect the result with the Pdf helper: the text must come back
 * out, the font listing must show the expected encoding and embedding, and in one case a run must
 * have the right width. The remaining tests call AdobeCmap's lookups directly with fixed inputs.
 */
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using JalvoRia.PDF;
using JalvoRia.PDF.Font;
using JalvoRia.PDF.Objects;
using Xunit;
using Ordering = JalvoRia.PDF.Font.AdobeCmap.OrderingType;

namespace JalvoRia.PDF.Tests
{
    public class CmapTests
    {
        /// <summary>
        /// Draws at size 12 at (50, 50) in black on one new page; the returned value is what the
        /// helper's Text and Run take as the file.
        /// </summary>
        private static string Draw(string fontName, string text)
        {
            Document doc = new Document();
            PageObject page = doc.Pages.CreatePage();
            page.GetGraphics().DrawString(text, new System.Drawing.Font(fontName, 12), Brushes.Black, 50, 50);
            return Pdf.Write(doc);
        }

        // job 9: CJK text in a CJK font, not embedded, goes through the ordering's UCS2 CMap
        [Theory]
        [InlineData("IPAGothic", "日本語のテキスト", "UniJIS-UCS2-H")]
        [InlineData("NanumGothic", "한국어텍스트", "UniKS-UCS2-H")]
        [InlineData("SimSun", "简体中文文本", "UniGB-UCS2-H")]
        [InlineData("MingLiU", "繁體中文文字", "UniCNS-UCS2-H")]
        public void CjkTextWithoutEmbedding(string fontName, string text, string encoding)
        {
            string path = Draw(fontName, text);
            Assert.Contains(text, Pdf.Text(path));
            string fonts = Pdf.Run("pdffonts", path);
            // The listing line must show a CID TrueType font with the given CMap name and "no" in
            // the embedded column.
            Assert.Matches("CID TrueType +" + encoding + " +no ", fonts);
        }

        // job 10: characters that the line's font lacks come from the ordering's default font, embedded,
        // with their own widths (/W keyed by glyph, not by CMap CID: half-width kana are 6 pt wide at 12 pt)
        [Fact]
        public void MissingCharactersComeFromTheDefaultFont()
        {
            string text = "Hello 日本語 ｱｲｳ World";
            string path = Draw("DejaVu Sans", text);
            Assert.Contains(text, Pdf.Text(path));
            // The fallback font must appear embedded with Identity-H, because it is not the line's
            // own font.
            Assert.Matches("IPAGothic +CID TrueType +Identity-H +yes ", Pdf.Run("pdffonts", path));
            // Captures xMin and xMax of the word made of the three half-width kana in the
            // bounding-box output.
            Match kana = Regex.Match(Pdf.Run("pdftotext", "-bbox", path, "-"), "xMin=\"([0-9.]+)\" yMin=\"[0-9.]+\" xMax=\"([0-9.]+)\"[^>]*>ｱｲｳ<");
            Assert.True(kana.Success);
            // 18 is 3 glyphs × 6 pt each; a precision of 1 compares both values rounded to one
            // decimal.
            Assert.Equal(18.0, double.Parse(kana.Groups[2].Value, CultureInfo.InvariantCulture) - double.Parse(kana.Groups[1].Value, CultureInfo.InvariantCulture), 1);
        }

        // CIDs of the Adobe UCS2-H CMaps; 0 outside the CMap (or outside UCS-2)
        [Theory]
        [InlineData(0x3041, Ordering.Japan1, 842)]
        [InlineData(0xAC00, Ordering.Korea1, 1086)]
        [InlineData(0x4E00, Ordering.GB1, 4162)]
        [InlineData(0x4E00, Ordering.CNS1, 595)]
        [InlineData(0x4E00, Ordering.Japan1 | Ordering.Korea1, 1200)]
        [InlineData(0xAC00, Ordering.Japan1, 0)]
        [InlineData(0x20000, Ordering.Japan1, 0)]
        [InlineData(0x3041, Ordering.Ascii, 0)]
        public void GetCode(uint c, Ordering ordering, int cid)
        {
            // Code points outside a CMap or above 0xFFFF must give 0, as the last rows expect.
            Assert.Equal(cid, AdobeCmap.GetCode(c, ordering));
        }

        [Theory]
        [InlineData(0x41, true, Ordering.Ascii | Ordering.Mask_CJK)]
        [InlineData(0x41, false, Ordering.Mask_CJK)]
        [InlineData(0x20AC, true, Ordering.Ascii | Ordering.Japan1 | Ordering.GB1 | Ordering.CNS1)]
        [InlineData(0xAC00, true, Ordering.Korea1)]
        [InlineData(0xE000, false, Ordering.CNS1 | Ordering.Mask_Substitute)]
        [InlineData(0xF8FF, true, Ordering.Mask_Substitute)]
        public void CheckOrderingType(uint c, bool ascii, Ordering expected)
        {
            // The ascii argument decides whether Ascii is part of the result, as the first two
            // rows show for 0x41.
            Assert.Equal(expected, AdobeCmap.CheckOrderingType(c, ascii));
        }

        [Theory]
        [InlineData(Ordering.Mask_CJK, "MS Gothic")]
        [InlineData(Ordering.GB1 | Ordering.CNS1, "SimSun")]
        [InlineData(Ordering.CNS1 | Ordering.Korea1, "MingLiU")]
        [InlineData(Ordering.Korea1 | Ordering.Mask_Substitute, "Gulim")]
        [InlineData(Ordering.Ascii | Ordering.Mask_Substitute, null)]
        public void GetFontName(Ordering ordering, string fontName)
        {
            // null is expected when no font is listed for the ordering mask.
            Assert.Equal(fontName, AdobeCmap.GetFontName(ordering));
        }
    }
}
