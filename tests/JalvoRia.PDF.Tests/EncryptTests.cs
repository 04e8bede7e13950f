/*
 * Checks EncryptObject end to end. WriteEncrypted builds a one-page document with embedded fonts,
 * encrypted with a chosen type, owner password and metadata flag. qpdf, pdftotext and pdfinfo must
 * then open it with either password and recover the text and the Info strings. They must also
 * report the expected revision and permissions and reject a wrong password. A last test compares
 * the string and byte forms of Encrypt.
 */
using System;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using JalvoRia.PDF;
using JalvoRia.PDF.Objects;
using Xunit;

namespace JalvoRia.PDF.Tests
{
    public class EncryptTests
    {
        /// <summary>
        /// Parentheses, a backslash and a non-ASCII letter all need escaping or special encoding,
        /// so the title checks that encrypted strings keep every character.
        /// </summary>
        private const string Title = "Secret (title) \\ \u00E9";

        private static string WriteEncrypted(EncryptObject.EncryptionType type, bool infoFirst = false, string owner = "owner", bool encryptMetadata = true)
        {
            Document doc = new Document();
            if (infoFirst)
            {
                doc.Info.Title = Title;
            }
            doc.Encrypt = new EncryptObject
            {
                PDFEncryptionType = type,
                UserPassword = "user",
                OwnerPassword = owner,
                PDFPermit = EncryptObject.Permit.Copy | EncryptObject.Permit.Change,
                EncryptMetadata = encryptMetadata,
            };
            // The key is made after the type and passwords are set and before any content is
            // drawn.
            doc.Encrypt.MakeKey();
            doc.Info.Title = Title;
            // The tab checks that a control character survives encryption.
            doc.Info.Author = "Tab\tAuthor";
            // embedded, so the font file and ToUnicode streams are encrypted too
            doc.Resources.EmbedFonts = new[] { "*" };
            doc.Pages.CreatePage().GetGraphics().DrawString("Secret text", new System.Drawing.Font("DejaVu Sans", 12), Brushes.Black, 50, 50);
            return Pdf.Write(doc);
        }

        [Theory]
        [InlineData(EncryptObject.EncryptionType.Acrobat3_RC4_40, "R = 2", false)]
        [InlineData(EncryptObject.EncryptionType.Acrobat5_RC4_128, "R = 3", false)]
        [InlineData(EncryptObject.EncryptionType.Acrobat6_RC4_128, "R = 4", false)]
        [InlineData(EncryptObject.EncryptionType.Acrobat7_AES_128, "R = 4", false)]
        [InlineData(EncryptObject.EncryptionType.Acrobat10_AES_256, "R = 6", false)]
        [InlineData(EncryptObject.EncryptionType.Acrobat3_RC4_40, "R = 2", true)]
        public void EncryptedFileOpensWithEitherPassword(EncryptObject.EncryptionType type, string revision, bool infoFirst)
        {
            string path = WriteEncrypted(type, infoFirst);
            Pdf.Run("qpdf", "--password=user", "--check", path);
            Pdf.Run("qpdf", "--password=owner", "--check", path);

            string text = Pdf.Run("pdftotext", "-upw", "user", path, "-");
            Assert.Contains("Secret text", text);
            string info = Pdf.Run("pdfinfo", "-upw", "user", path);
            Assert.Contains(Title, info);
            Assert.Contains("Tab\tAuthor", info);
            // the decrypted content stream ends with its own bytes, not with unused buffer
            string content = Regex.Match(Pdf.Run("qpdf", "--password=user", "--show-pages", path), @"content:\s+(\d+) 0 R").Groups[1].Value;
            Assert.False(Pdf.Run("qpdf", "--password=user", "--show-object=" + content, "--raw-stream-data", path).EndsWith("\0\0\0\0"));

            string shown = Pdf.Run("qpdf", "--password=user", "--show-encryption", path);
            // Expected revisions: 2 for 40-bit RC4, 3 for the Acrobat 5 128-bit RC4, 4 for both
            // crypt-filter types (Acrobat 6 RC4 and AES-128), and 6 for AES-256.
            Assert.Contains(revision, shown);
            Assert.Contains("print low resolution: not allowed", shown);
            Assert.Contains("extract for any purpose: allowed", shown);

            string output, error;
            // This overload returns qpdf's exit code and captures stderr, so the test can require
            // a failure and the reason for it.
            Assert.NotEqual(0, Pdf.Run("qpdf", new[] { "--password=wrong", "--check", path }, out output, out error));
            Assert.Contains("invalid password", error);
        }

        [Theory]
        [InlineData(EncryptObject.EncryptionType.Acrobat5_RC4_128, "owner")]
        [InlineData(EncryptObject.EncryptionType.Acrobat6_RC4_128, null)]
        public void UnencryptedMetadataKeepsTheUserPassword(EncryptObject.EncryptionType type, string owner)
        {
            // Metadata is left unencrypted here, once with an owner password and once with none;
            // the user password must still open the text.
            string path = WriteEncrypted(type, false, owner, false);
            Assert.Contains("Secret text", Pdf.Run("pdftotext", "-upw", "user", path, "-"));
        }

        [Fact]
        public void EncryptedStringKeepsEveryByte()
        {
            EncryptObject encrypt = new EncryptObject { PDFEncryptionType = EncryptObject.EncryptionType.Acrobat5_RC4_128, UserPassword = "user" };
            encrypt.MakeKey();
            // The string overload's result is compared char by char, as bytes, with the encryption
            // of the text's UTF-16BE bytes; they match only if each encrypted byte becomes one
            // char.
            byte[] expected = encrypt.Encrypt(Encoding.BigEndianUnicode.GetBytes("Secret text"), true);
            Assert.Equal(expected, Array.ConvertAll(encrypt.Encrypt("Secret text").ToCharArray(), c => (byte)c));
        }
    }
}
