/*
 * Checks that a written Document passes outside PDF tools. The tests cover the page count,
 * document and page paper sizes, the Info entries, the creation date, and pages flushed through a
 * Writer before it is closed. Each test builds a Document, writes it with Pdf.Write, and reads
 * back the text output of qpdf, pdfinfo or Pdf.Text.
 */
using System.Drawing;
using System.Linq;
using System.IO;
using JalvoRia.PDF;
using JalvoRia.PDF.Objects;
using Xunit;

namespace JalvoRia.PDF.Tests
{
    public class DocumentTests
    {
        [Fact]
        public void SeveralPagesMakeAValidFile()
        {
            Document doc = new Document();
            doc.Pages.CreatePage();
            doc.Pages.CreatePage();
            doc.Pages.CreatePage();
            string path = Pdf.Write(doc);
            Pdf.Run("qpdf", "--check", path);
            Assert.Contains("Pages:           3", Pdf.Run("pdfinfo", path));

            Document other = new Document();
            other.Objects.Add(doc.Objects[5]);    // an object that keeps its number 5
            other.Pages.CreatePage();
            other.Pages.CreatePage();
            other.Pages.CreatePage();
            // The assertion counts distinct numbers, so a page object that took number 5 again
            // would bring the count below 6.
            Assert.Equal(6, other.Objects.Cast<PDFObject>().Select(o => o.Number).Distinct().Count());
        }

        [Fact]
        public void PaperSizeOfTheDocumentAndOfOnePage()
        {
            Document doc = new Document();
            // The document-wide size is set before any page exists, so the first page takes 612 x
            // 792 (US Letter in points); only the second page overrides it.
            doc.Pages.PaperSize = new SizeF(612, 792);
            doc.Pages.CreatePage();
            PageObject landscape = doc.Pages.CreatePage();
            landscape.PaperSize = new SizeF(842, 595);
            // -f 1 -l 2 makes pdfinfo print a size line for each of the first two pages; " +" in
            // the patterns allows for its column padding.
            string info = Pdf.Run("pdfinfo", "-f", "1", "-l", "2", Pdf.Write(doc));
            Assert.Matches(@"Page +1 size: +612 x 792 pts", info);
            Assert.Matches(@"Page +2 size: +842 x 595 pts", info);
        }

        [Fact]
        public void InformationComesBack()
        {
            Document doc = new Document();
            // Parentheses delimit PDF literal strings, so the title only comes back whole if the
            // writer handles them.
            doc.Info.Title = "A (title)";
            doc.Info.Author = "Author";
            doc.Info.Subject = "Subject";
            doc.Info.Creator = "Creator";
            doc.Info.Producer = "Producer";
            doc.Pages.CreatePage();
            string info = Pdf.Run("pdfinfo", "-isodates", Pdf.Write(doc));
            Assert.Contains("Title:           A (title)", info);
            Assert.Contains("Author:          Author", info);
            Assert.Contains("Subject:         Subject", info);
            Assert.Contains("Creator:         Creator", info);
            Assert.Contains("Producer:        Producer", info);
            Assert.Matches(@"CreationDate: +\d{4}-\d\d-\d\dT\d\d:\d\d:\d\d", info);
            // The Info object's own CreationDate must be within a minute of local now.
            Assert.True(System.Math.Abs((System.DateTime.Now - doc.Info.CreationDate).TotalMinutes) < 1);
        }

        [Fact]
        public void PagesWrittenEarlyStayInTheFile()
        {
            Document doc = new Document();
            // A unique name keeps runs from overwriting each other's file.
            string path = Path.Combine(Path.GetTempPath(), "jalvoria-flush-" + System.Guid.NewGuid().ToString("N") + ".pdf");
            using (FileStream fs = File.Create(path))
            {
                // The Writer is bound to the stream before any page exists, so Flush can write the
                // two pages made so far.
                Writer writer = new Writer(doc, fs);
                JalvoRia.PDF.Drawing.Graphics g = doc.Pages.CreatePage().GetGraphics();
                g.DrawString("kept", new System.Drawing.Font("DejaVu Sans", 12), Brushes.Black, 72, 100);
                doc.Pages.CreatePage();
                writer.Flush();
                Exception e = Assert.Throws<Exception.ErrAlreadyProcess>(() => g.DrawLine(Pens.Black, 0, 0, 10, 10));
                Assert.Equal("The page has already been written; it can no longer be drawn on.", e.Message);
                doc.Pages.CreatePage().GetGraphics().DrawLine(Pens.Red, 10, 10, 100, 100);
                writer.Close();
            }
            Pdf.Run("qpdf", "--check", path);
            Assert.Contains("Pages:           3", Pdf.Run("pdfinfo", path));
            // The text drawn before Flush must survive in the final three-page file.
            Assert.Contains("kept", Pdf.Text(path));
        }
    }
}
