using System.Drawing;
using JalvoRia.PDF;
using JalvoRia.PDF.Objects;
using Xunit;

namespace JalvoRia.PDF.Tests
{
    public class EncryptTests
    {
        private static string WriteEncrypted(EncryptObject.EncryptionType type)
        {
            Document doc = new Document();
            doc.Encrypt = new EncryptObject
            {
                PDFEncryptionType = type,
                UserPassword = "user",
                OwnerPassword = "owner",
                PDFPermit = EncryptObject.Permit.Copy | EncryptObject.Permit.Change,
            };
            doc.Encrypt.MakeKey();
            doc.Info.Title = "Secret title \u00E9";
            // embedded, so the font file and ToUnicode streams are encrypted too
            doc.Resources.EmbedFonts = new[] { "*" };
            doc.Pages.CreatePage().GetGraphics().DrawString("Secret text", new System.Drawing.Font("DejaVu Sans", 12), Brushes.Black, 50, 50);
            return Pdf.Write(doc);
        }

        [Theory]
        [InlineData(EncryptObject.EncryptionType.Acrobat3_RC4_40, "R = 2")]
        [InlineData(EncryptObject.EncryptionType.Acrobat5_RC4_128, "R = 3")]
        [InlineData(EncryptObject.EncryptionType.Acrobat6_RC4_128, "R = 4")]
        [InlineData(EncryptObject.EncryptionType.Acrobat7_AES_128, "R = 4")]
        [InlineData(EncryptObject.EncryptionType.Acrobat10_AES_256, "R = 6")]
        public void EncryptedFileOpensWithEitherPassword(EncryptObject.EncryptionType type, string revision)
        {
            string path = WriteEncrypted(type);
            Pdf.Run("qpdf", "--password=user", "--check", path);
            Pdf.Run("qpdf", "--password=owner", "--check", path);

            string text = Pdf.Run("pdftotext", "-upw", "user", path, "-");
            Assert.Contains("Secret text", text);
            string info = Pdf.Run("pdfinfo", "-upw", "user", path);
            Assert.Contains("Secret title \u00E9", info);

            string shown = Pdf.Run("qpdf", "--password=user", "--show-encryption", path);
            Assert.Contains(revision, shown);
            Assert.Contains("print low resolution: not allowed", shown);
            Assert.Contains("extract for any purpose: allowed", shown);

            string output, error;
            Assert.NotEqual(0, Pdf.Run("qpdf", new[] { "--password=wrong", "--check", path }, out output, out error));
            Assert.Contains("invalid password", error);
        }
    }
}
