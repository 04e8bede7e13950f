/*
 * Checks that page content is Flate-compressed when that makes it smaller and written raw
 * otherwise. Both tests read object 4 as the page's content stream.
 */
using System.Drawing;
using System.Text.RegularExpressions;
using JalvoRia.PDF;
using Xunit;

namespace JalvoRia.PDF.Tests
{
    public class FlateTests
    {
        [Fact]
        public void PageContentIsFlateCompressedAndDecodes()
        {
            Document doc = new Document();
            JalvoRia.PDF.Drawing.Graphics g = doc.Pages.CreatePage().GetGraphics();
            // Two hundred near-identical lines repeat the same operators, so Flate shrinks the
            // stream.
            for (int i = 0; i < 200; i++)
            {
                g.DrawLine(Pens.Black, 10, 10 + i, 300, 10 + i);
            }
            string path = Pdf.Write(doc);
            // QDF output holds streams uncompressed, so the drawing operators can be counted as
            // text.
            string qdf = Pdf.Run("qpdf", "--qdf", "--object-streams=disable", path, "-");
            Assert.Matches("/Filter /FlateDecode", Pdf.Run("qpdf", "--show-object=4", path));
            // Each DrawLine must give one lineto followed by a stroke; the pattern allows either a
            // space or a newline between them.
            Assert.Equal(200, Regex.Matches(qdf, @"\bl\s+S\b|\bl\nS\b").Count);
            Pdf.Run("qpdf", "--check", path);
        }

        [Fact]
        public void StreamThatDoesNotShrinkIsWrittenRaw()
        {
            Document doc = new Document();
            // A single short line is too little data for Flate to make it smaller.
            doc.Pages.CreatePage().GetGraphics().DrawLine(Pens.Black, 1, 2, 3, 4);
            string path = Pdf.Write(doc);
            Assert.DoesNotContain("/Filter", Pdf.Run("qpdf", "--show-object=4", path));
            Pdf.Run("qpdf", "--check", path);
        }
    }
}
