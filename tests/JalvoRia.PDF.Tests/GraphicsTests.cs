/*
 * Checks the Graphics drawing API against rendered output. NewPage makes a 200 x 200 pt page and
 * Render rasterises it with pdftoppm at 72 dpi, so one pixel is one point. AssertPixel then
 * compares colours with a tolerance of 40 per channel. Other tests read word positions from
 * pdftotext -bbox or operators from qpdf's QDF output. Together they cover strokes, dashes, fills,
 * text placement, emulated bold and italic, texture patterns under another dpi and culture,
 * clipping, transforms compared with System.Drawing, and Save/Restore.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using JalvoRia.PDF;
using JalvoRia.PDF.Objects;
using Xunit;

namespace JalvoRia.PDF.Tests
{
    public class GraphicsTests
    {
        /// <summary>A 200 x 200 pt page and its Graphics.</summary>
        private static JalvoRia.PDF.Drawing.Graphics NewPage(Document doc)
        {
            PageObject page = doc.Pages.CreatePage();
            page.PaperSize = new SizeF(200, 200);
            return page.GetGraphics();
        }

        /// <summary>Renders the first page at 72 dpi (1 pixel a point).</summary>
        private static Bitmap Render(Document doc)
        {
            return Render(Pdf.Write(doc));
        }

        private static Bitmap Render(string pdf)
        {
            string png = Path.ChangeExtension(pdf, null);
            Pdf.Run("pdftoppm", "-r", "72", "-png", "-singlefile", pdf, png);
            using (Bitmap bmp = new Bitmap(png + ".png"))
            {
                // Copying the loaded bitmap lets the using block dispose the one that holds the
                // file open.
                return new Bitmap(bmp);
            }
        }

        private static void AssertPixel(Color expected, Bitmap bmp, int x, int y)
        {
            Color c = bmp.GetPixel(x, y);
            Assert.True(Math.Abs(c.R - expected.R) < 40 && Math.Abs(c.G - expected.G) < 40 && Math.Abs(c.B - expected.B) < 40,
                "pixel (" + x + "," + y + ") is " + c + ", expected " + expected);
        }

        [Fact]
        public void LinesRectanglesAndFills()
        {
            Document doc = new Document();
            var g = NewPage(doc);
            // The 80 pt wide line along y 140 from x 100 to 180 covers y 100 to 180, so (110,110)
            // stays black while the white fill covers 120 to 160.
            g.DrawLine(new Pen(Color.Black, 80), 100, 140, 180, 140);
            g.FillRectangle(Brushes.White, 120, 120, 40, 40);   // the first fill
            Pen dashed = new Pen(Color.Red, 4);
            dashed.DashStyle = DashStyle.Dash;    // 12 on, 4 off
            dashed.MiterLimit = 4;
            g.DrawLine(dashed, 10, 20, 190, 20);
            // The rectangle's top edge runs along y 40 from x 10 to 70, so (40,40) is on the
            // stroke and (40,60) inside it.
            g.DrawRectangle(new Pen(Color.Blue, 4), 10, 40, 60, 40);

            Bitmap bmp = Render(doc);
            // The dash starts at x 10: red to 22, a gap to 26, red again to 38, so x 16, 24 and 32
            // land on dash, gap and dash.
            AssertPixel(Color.Red, bmp, 16, 20);
            AssertPixel(Color.White, bmp, 24, 20);      // a gap of the dash
            AssertPixel(Color.Red, bmp, 32, 20);
            AssertPixel(Color.Blue, bmp, 40, 40);
            AssertPixel(Color.White, bmp, 40, 60);      // a stroke is not filled
            AssertPixel(Color.Black, bmp, 110, 110);
            AssertPixel(Color.White, bmp, 140, 140);    // white although PDF starts filling black
        }

        /// <summary>The box pdftotext -bbox gives a word: xMin, yMin.</summary>
        private static float[] WordBox(string pdf, string word)
        {
            // The pattern takes the first word element whose text is exactly the word, capturing
            // its xMin and yMin.
            Match m = Regex.Match(Pdf.Run("pdftotext", "-bbox", pdf, "-"),
                "<word xMin=\"([0-9.]+)\" yMin=\"([0-9.]+)\"[^>]*>" + word + "</word>");
            Assert.True(m.Success, word + " not found");
            // pdftotext writes a dot decimal point, so parsing uses the invariant culture.
            return new float[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) };
        }

        [Fact]
        public void TextInANotEmbeddedTrueTypeFontComesBackAtItsPlace()
        {
            Document doc = new Document();
            var g = NewPage(doc);
            g.DrawString("Hello\n\nWorld", new System.Drawing.Font("DejaVu Sans", 20), Brushes.Black, 30, 40);

            string pdf = Pdf.Write(doc);
            // Not embedded, DejaVu Sans stays a simple TrueType font with WinAnsi encoding.
            Assert.Matches(@"DejaVuSans\s+TrueType\s+WinAnsi\s+no", Pdf.Run("pdffonts", pdf));
            float[] hello = WordBox(pdf, "Hello"), world = WordBox(pdf, "World");
            Assert.InRange(hello[0], 29.5f, 30.5f);
            Assert.InRange(hello[1], 39.5f, 40.5f);     // the line's top at y
            Assert.InRange(world[0], 29.5f, 30.5f);
            Assert.InRange(world[1], 79.5f, 80.5f);     // an em a line, the blank one too
        }

        /// <summary>IPAGothic has no bold or italic face: embedded, both are emulated.</summary>
        [Fact]
        public void EmulatedBoldIsStrokedAndItalicSlantedWithoutShiftingLines()
        {
            Document doc = new Document();
            doc.Resources.EmbedFonts = new[] { "*" };
            var g = NewPage(doc);
            g.DrawString("Bold\nTwo", new System.Drawing.Font("IPAGothic", 20, FontStyle.Bold | FontStyle.Italic), Brushes.Blue, 30, 40);

            string pdf = Pdf.Write(doc);
            string content = Pdf.Run("qpdf", "--qdf", "--object-streams=disable", pdf, "-");
            // Blue must also be set as the stroke colour, because emulated bold (2 Tr) strokes the
            // glyph outlines as well as filling them.
            Assert.Contains("0 0 1 RG", content);
            Assert.Contains("2 Tr", content);
            // The text matrix has size 20 and shear 4.2, a slant of 4.2 / 20 = 0.21. Its -20
            // matches the Graphics' downward y axis.
            Assert.Contains("20 0 4.2 -20 ", content);
            // The second line starts at the first one's x within half a point, so the slant does
            // not push later lines sideways.
            Assert.InRange(WordBox(pdf, "Two")[0], WordBox(pdf, "Bold")[0] - 0.5f, WordBox(pdf, "Bold")[0] + 0.5f);
        }

        [Fact]
        public void TextureBrushFillsWithATilingPattern()
        {
            Bitmap tile = new Bitmap(8, 8);
            using (System.Drawing.Graphics tg = System.Drawing.Graphics.FromImage(tile))
            {
                tg.Clear(Color.Lime);
            }
            Document doc = new Document();
            PageObject page = doc.Pages.CreatePage();
            page.PaperSize = new SizeF(200, 200);
            Bitmap printer = new Bitmap(1, 1);
            printer.SetResolution(192, 192);    // a printer's dpi: the step is 8 * 0.96
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");    // a comma decimal separator
            try
            {
                // The printer bitmap's Graphics is passed in so the page works at its 192 dpi.
                page.GetGraphics(System.Drawing.Graphics.FromImage(printer)).FillRectangle(new TextureBrush(tile), 50, 50, 100, 100);
                string pdf = Pdf.Write(doc);
                string qdf = Pdf.Run("qpdf", "--qdf", "--object-streams=disable", pdf, "-");
                Assert.Contains("/PatternType 1", qdf);
                Assert.Contains("q 7.68 0 0 7.68 0 0 cm", qdf);
                Bitmap bmp = Render(pdf);
                // (100,100) lies inside the filled square from 50 to 150 and (30,100) outside it.
                AssertPixel(Color.Lime, bmp, 100, 100);
                AssertPixel(Color.White, bmp, 30, 100);
            }
            finally
            {
                // The culture is restored in finally so a failure does not leave the thread in
                // de-DE.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ClipCutsAFill()
        {
            Document doc = new Document();
            var g = NewPage(doc);
            g.SetClip(new Region(new RectangleF(50, 60, 40, 30)));
            g.FillRectangle(Brushes.Black, 0, 0, 200, 200);

            Bitmap bmp = Render(doc);
            // The clip spans x 50 to 90 and y 60 to 90: two points just inside its corners stay
            // black, and one point 3 pt past each edge stays white.
            AssertPixel(Color.Black, bmp, 52, 62);
            AssertPixel(Color.Black, bmp, 87, 87);
            AssertPixel(Color.White, bmp, 47, 75);
            AssertPixel(Color.White, bmp, 93, 75);
            AssertPixel(Color.White, bmp, 70, 57);
            AssertPixel(Color.White, bmp, 70, 93);
        }

        /// <summary>Applies the same steps to a PDF page and to a System.Drawing bitmap, fills a red square
        /// and looks for red where System.Drawing put the centre of its square.</summary>
        [Theory]
        [InlineData("translate")]
        [InlineData("scale")]
        [InlineData("rotate")]
        [InlineData("multiply")]
        [InlineData("reset")]
        [InlineData("millimeter")]
        [InlineData("clone")]
        public void TransformsMoveAFillAsSystemDrawingDoes(string steps)
        {
            Document doc = new Document();
            var g = NewPage(doc);
            Bitmap reference = new Bitmap(200, 200);
            // With PageUnit set to Point, a 72 dpi bitmap has the same one pixel per point as the
            // render.
            reference.SetResolution(72, 72);
            using (System.Drawing.Graphics sd = System.Drawing.Graphics.FromImage(reference))
            {
                sd.PageUnit = GraphicsUnit.Point;
                // The lambda moves both transforms together so the PDF and the reference stay in
                // step.
                Action<float, float> translate = (dx, dy) => { g.Transform.Translate(dx, dy); sd.TranslateTransform(dx, dy); };
                translate(120, 30);
                switch (steps)
                {
                    case "scale": g.Transform.Scale(2, 3); sd.ScaleTransform(2, 3); break;
                    case "rotate": g.Transform.Rotate(60); sd.RotateTransform(60); break;
                    case "multiply":
                        using (Matrix m = new Matrix(0, 1, -1, 0, 10, 20))
                        {
                            g.Transform.Multiply(m); sd.MultiplyTransform(m);
                        }
                        break;
                    // Reset drops the first translation, so the square ends at (20,150).
                    case "reset": g.Transform.Reset(); sd.ResetTransform(); translate(20, 150); break;
                    case "millimeter":
                        g.Transform.Reset(); sd.ResetTransform();
                        // In millimetres the translation is about 56.7, 113.4 pt and the square
                        // about 28.3 pt wide.
                        g.PageUnit = GraphicsUnit.Millimeter; sd.PageUnit = GraphicsUnit.Millimeter;
                        translate(20, 40);
                        break;
                    case "clone":   // moving and disposing a clone leaves the page's transform alone
                        using (JalvoRia.PDF.Drawing.Matrix c = (JalvoRia.PDF.Drawing.Matrix)g.Transform.Clone()) c.Translate(50, 50);
                        break;
                }
                g.FillRectangle(Brushes.Red, 0, 0, 10, 10);
                sd.FillRectangle(Brushes.Red, 0, 0, 10, 10);

                // The centroid of the reference's red pixels gives a point that must be red in the
                // PDF too; more than 20 pixels proves the square landed on the bitmap.
                int n = 0, sx = 0, sy = 0;
                for (int y = 0; y < 200; y++)
                    for (int x = 0; x < 200; x++)
                        if (reference.GetPixel(x, y).R > 128) { n++; sx += x; sy += y; }
                Assert.True(n > 20);
                Bitmap bmp = Render(doc);
                AssertPixel(Color.Red, bmp, sx / n, sy / n);
                // Every case moves the square away from the origin, so (5,5) must stay white.
                AssertPixel(Color.White, bmp, 5, 5);
            }
        }

        [Fact]
        public void RestoreEndsColourAndTransformSetAfterSave()
        {
            Document doc = new Document();
            var g = NewPage(doc);
            // The red 1 x 1 fill makes red the current fill colour before Save.
            g.FillRectangle(Brushes.Red, 0, 0, 1, 1);
            g.Save();
            g.Transform.Translate(100, 0);
            g.FillRectangle(Brushes.Blue, 10, 10, 40, 40);
            g.Restore();
            g.FillRectangle(Brushes.Blue, 10, 100, 40, 40);         // Q made it red: blue is written again
            g.Transform.Translate(0, 40);
            g.FillRectangle(new SolidBrush(Color.Lime), 10, 110, 40, 40);

            Bitmap bmp = Render(doc);
            // The 100 pt translation puts the first blue square at x 110 to 150, so (130,30) is
            // blue and (30,30) white.
            AssertPixel(Color.Blue, bmp, 130, 30);
            AssertPixel(Color.White, bmp, 30, 30);
            AssertPixel(Color.Blue, bmp, 30, 120);
            // After Restore only the later 40 pt shift applies, so the lime square covers y 150 to
            // 190 at x 10 to 50, and (130,170) stays white.
            AssertPixel(Color.Lime, bmp, 30, 170);
            AssertPixel(Color.White, bmp, 130, 170);
        }
    }
}
