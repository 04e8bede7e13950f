using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using JalvoRia.PDF;
using Xunit;

namespace JalvoRia.PDF.Tests
{
    public class FontTests
    {
        private const string FontAwesome = "/usr/share/fonts/truetype/font-awesome/fontawesome-webfont.ttf";

        // one page per line of (font, text)
        private static string Write(Action<Document> setup, params object[] lines)
        {
            Document doc = new Document();
            setup?.Invoke(doc);
            for (int i = 0; i < lines.Length; i += 2)
            {
                doc.Pages.CreatePage().GetGraphics().DrawString((string)lines[i + 1], (System.Drawing.Font)lines[i], Brushes.Black, 50, 50);
            }
            return Pdf.Write(doc);
        }

        private static System.Drawing.Font F(string name, FontStyle style = FontStyle.Regular)
        {
            return new System.Drawing.Font(name, 12, style);
        }

        // the pdffonts line of a font (subset tag left out): name, type, encoding, emb, sub, uni, ...
        private static string[] FontLine(string pdf, string name, string type)
        {
            return Pdf.Run("pdffonts", pdf).Split('\n')
                .Select(l => Regex.Split(l.Trim(), @"\s{2,}|\s(?=yes|no)"))
                .FirstOrDefault(c => Regex.Replace(c[0], "^[A-Z]{6}\\+", "") == name && c.Length > 2 && c[1] == type);
        }

        // the content streams, one per page
        private static string[] Contents(string pdf)
        {
            string qdf = Pdf.Run("qpdf", "--qdf", "--object-streams=disable", pdf, "-");
            return Regex.Split(qdf, "%% Contents for page").Skip(1).ToArray();
        }

        [Fact]
        public void EmbeddedFontsGiveTheTextBack()
        {
            // a plain TrueType file, a large CJK one and a face of a collection (.ttc)
            string pdf = Write(d => d.Resources.EmbedFonts = new[] { "*" },
                F("DejaVu Sans"), "Hello World", F("IPAGothic"), "日本語テキスト", F("AR PL UMing TW"), "繁體中文");
            foreach (string name in new[] { "DejaVuSans", "IPAGothic", "ARPLUMingTW" })
            {
                string[] line = FontLine(pdf, name, "CID TrueType");
                Assert.True(line != null, name + " missing");
                Assert.Equal(new[] { "Identity-H", "yes", "yes" }, line.Skip(2).Take(3));
            }
            string text = Pdf.Text(pdf);
            Assert.Contains("Hello World", text);
            Assert.Contains("日本語テキスト", text);
            Assert.Contains("繁體中文", text);
            Pdf.Run("qpdf", "--check", pdf);

            // a 1.5 file numbers the subset's glyphs anew and must draw as a 1.3 one: ı is also a part of î, a part
            // of ǖ is itself composite, and the glyphs of DejaVu Sans Mono are in the monospaced tail of hmtx
            string[] png = new[] { "1.3", "1.5" }.Select(v =>
            {
                string file = Write(d => { d.Resources.EmbedFonts = new[] { "*" }; d.Version = v; }, F("DejaVu Sans Mono"), "îı ǖ");
                Pdf.Run("pdftoppm", "-r", "72", "-png", "-singlefile", file, file);
                return file + ".png";
            }).ToArray();
            Assert.True(File.ReadAllBytes(png[0]).SequenceEqual(File.ReadAllBytes(png[1])), "the 1.5 subset draws otherwise");
        }

        [Fact]
        public void CharactersOutsideTheCodePagesOfTheFontEmbed()
        {
            // DejaVu Sans marks only code page 1252: Latin stays a simple font, Greek and Cyrillic embed
            string pdf = Write(null, F("DejaVu Sans"), "Latin Ελληνικά Кириллица");
            Assert.Equal("no", FontLine(pdf, "DejaVuSans", "TrueType")[3]);
            Assert.Equal("yes", FontLine(pdf, "DejaVuSans", "CID TrueType")[3]);
            Assert.Contains("Latin Ελληνικά Кириллица", Pdf.Text(pdf));
        }

        [Fact]
        public void EudcCharactersComeFromTheLinkFile()
        {
            // the link font of "DejaVu Sans,Bold" is the one registered for "DejaVu Sans"
            string pdf = Write(d => d.EUDCFiles = new[] { new[] { "DejaVu Sans", FontAwesome } },
                F("DejaVu Sans"), "User \uF007 icon", F("DejaVu Sans", FontStyle.Bold), "Bold \uF007");
            Assert.Equal("yes", FontLine(pdf, "FontAwesome", "CID TrueType")[3]);
            Assert.Equal("yes", FontLine(pdf, "FontAwesome,Bold", "CID TrueType")[3]);
            string text = Pdf.Text(pdf);
            Assert.Contains("User \uF007 icon", text);
            Assert.Contains("Bold \uF007", text);
        }

        [Fact]
        public void BoldIsEmulatedOnlyWithoutABoldFace()
        {
            string pdf = Write(d => d.Resources.EmbedFonts = new[] { "*" },
                F("DejaVu Sans", FontStyle.Bold), "Bold", F("IPAGothic", FontStyle.Bold), "太字");
            Assert.NotNull(FontLine(pdf, "DejaVuSans,Bold", "CID TrueType"));
            string[] pages = Contents(pdf);
            Assert.DoesNotContain("2 Tr", pages[0]);	// DejaVuSans-Bold.ttf
            Assert.Contains("2 Tr", pages[1]);			// IPAGothic has no bold face
            Assert.Contains("太字", Pdf.Text(pdf));
        }

        [Fact]
        public void VariationSequenceDrawsTheVariantWhereTheFontHasOne()
        {
            // U+845B U+E0102 is a non-default sequence of IPAmjMincho; IPAGothic has no format 14 cmap
            const string text = "葛\U000E0102葛";
            string pdf = Write(d => d.Resources.EmbedFonts = new[] { "*" }, F("IPAmjMincho"), text, F("IPAGothic"), text);
            string[] pages = Contents(pdf);
            Match mj = Regex.Match(pages[0], @"Tf <([0-9A-Fa-f]{4})([0-9A-Fa-f]{4})>");
            Match gothic = Regex.Match(pages[1], @"Tf <([0-9A-Fa-f]{4})([0-9A-Fa-f]{4})>");
            Assert.True(mj.Success && gothic.Success);
            Assert.NotEqual(mj.Groups[1].Value, mj.Groups[2].Value);
            Assert.Equal(gothic.Groups[1].Value, gothic.Groups[2].Value);
        }

        [Fact]
        public void UnknownFamilyFallsBack()
        {
            Assert.Contains("Fallback text", Pdf.Text(Write(null, F("No Such Family Zq"), "Fallback text")));
        }

        [Fact]
        public void FileWithoutTrueTypeOutlinesIsRefused()
        {
            // an sfnt of CFF kind with no glyf/loca, linked as EUDC font
            string path = Path.Combine(Path.GetTempPath(), "jalvoria-cff-" + Guid.NewGuid().ToString("N") + ".otf");
            File.WriteAllBytes(path, new byte[] { (byte)'O', (byte)'T', (byte)'T', (byte)'O', 0, 0, 0, 0, 0, 0, 0, 0 });
            var e = Assert.Throws<JalvoRia.PDF.Exception.ErrNotTrueTypeFont>(() =>
                Write(d => d.EUDCFiles = new[] { new[] { "DejaVu Sans", path } }, F("DejaVu Sans"), "\uF007"));
            Assert.Contains("DejaVu Sans:LINK", e.Message);
        }
    }
}
