using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using JalvoRia.PDF;
using JalvoRia.PDF.Objects;
using Xunit;

namespace JalvoRia.PDF.Tests
{
    public class ImageTests
    {
        /// <summary>
        /// A 16 x 16 picture in the given format, reloaded with Image.FromStream: the left half is blue,
        /// the top right quarter green, the bottom right quarter red, transparent in GIF (palette index 0)
        /// and PNG (alpha 0).
        /// </summary>
        private static Image Picture(string format)
        {
            MemoryStream ms = new MemoryStream();
            if (format == "Gif")
            {
                Bitmap b = new Bitmap(16, 16, PixelFormat.Format8bppIndexed);
                ColorPalette pal = b.Palette;
                pal.Entries[0] = Color.Red;
                pal.Entries[1] = Color.Blue;
                pal.Entries[2] = Color.Lime;
                b.Palette = pal;
                BitmapData data = b.LockBits(new Rectangle(0, 0, 16, 16), ImageLockMode.WriteOnly, PixelFormat.Format8bppIndexed);
                byte[] px = new byte[data.Stride * 16];
                for (int y = 0; y < 16; y++)
                    for (int x = 0; x < 16; x++)
                        px[y * data.Stride + x] = (byte)(x < 8 ? 1 : y < 8 ? 2 : 0);
                Marshal.Copy(px, 0, data.Scan0, px.Length);
                b.UnlockBits(data);
                b.Save(ms, ImageFormat.Gif);
                // libgdiplus writes no transparent index for a new bitmap: insert a graphic control
                // extension (transparent index 0) before the image descriptor, after the global table
                byte[] gif = ms.ToArray();
                int pos = 13 + (3 << ((gif[10] & 7) + 1));
                ms = new MemoryStream();
                ms.Write(gif, 0, pos);
                ms.Write(new byte[] { 0x21, 0xF9, 4, 1, 0, 0, 0, 0 }, 0, 8);
                ms.Write(gif, pos, gif.Length - pos);
                ms.GetBuffer()[4] = (byte)'9';  // GIF89a
            }
            else
            {
                Bitmap b = new Bitmap(16, 16, PixelFormat.Format32bppArgb);
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b))
                {
                    g.Clear(format == "Png" ? Color.FromArgb(0, 255, 0, 0) : Color.Red);
                    g.FillRectangle(Brushes.Blue, 0, 0, 8, 16);
                    g.FillRectangle(Brushes.Lime, 8, 0, 8, 8);
                }
                b.Save(ms, (ImageFormat)typeof(ImageFormat).GetProperty(format).GetValue(null));
            }
            ms.Position = 0;
            return Image.FromStream(ms);
        }

        private static Document NewDocument(ImageObject.ImageType type, bool disableTransparent)
        {
            Document doc = new Document();
            doc.Resources.ImageType = type;
            doc.Resources.DisableTransparent = disableTransparent;
            return doc;
        }

        /// <summary>Draws the image at (20,20) 80 x 80 on a new 200 x 200 pt page.</summary>
        private static void Draw(Document doc, Image image)
        {
            PageObject page = doc.Pages.CreatePage();
            page.PaperSize = new SizeF(200, 200);
            page.GetGraphics().DrawImage(image, 20, 20, 80, 80);
        }

        /// <summary>The rows of pdfimages -list: "type color comp bpc enc", object number.</summary>
        private static List<string[]> Images(string pdf)
        {
            return Pdf.Run("pdfimages", "-list", pdf).Split('\n').Skip(2)
                .Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)).Where(c => c.Length > 10)
                .Select(c => new[] { c[2] + " " + string.Join(" ", c, 5, 4), c[10] }).ToList();
        }

        /// <summary>Checks the first page (rendered at 72 dpi) at the centres of the picture's parts.</summary>
        private static void AssertRendered(string pdf, Color left, Color topRight, Color bottomRight)
        {
            string png = Path.ChangeExtension(pdf, null);
            Pdf.Run("pdftoppm", "-r", "72", "-png", "-singlefile", "-f", "1", "-l", "1", pdf, png);
            using (Bitmap bmp = new Bitmap(png + ".png"))
            {
                foreach (var p in new[] { Tuple.Create(left, 40, 60), Tuple.Create(topRight, 80, 40), Tuple.Create(bottomRight, 80, 80) })
                {
                    Color c = bmp.GetPixel(p.Item2, p.Item3);
                    Assert.True(Math.Abs(c.R - p.Item1.R) < 40 && Math.Abs(c.G - p.Item1.G) < 40 && Math.Abs(c.B - p.Item1.B) < 40,
                        "pixel (" + p.Item2 + "," + p.Item3 + ") is " + c + ", expected " + p.Item1);
                }
            }
        }

        [Fact]
        public void OnePictureDrawnTwiceIsStoredOnce()
        {
            Document doc = NewDocument(ImageObject.ImageType.AUTO, false);
            Image picture = Picture("Png");
            Draw(doc, picture);
            Draw(doc, picture);
            Draw(doc, Picture("Png"));    // an equal copy in another Image object
            Draw(doc, Picture("Bmp"));    // another picture
            string pdf = Pdf.Write(doc);
            Pdf.Run("qpdf", "--check", pdf);

            List<string[]> rows = Images(pdf);
            Assert.Equal(7, rows.Count);
            Assert.Equal(2, rows.Where(r => r[0].StartsWith("image")).Select(r => r[1]).Distinct().Count());
            Assert.Single(rows.Where(r => r[0].StartsWith("smask")).Select(r => r[1]).Distinct());
        }

        [Fact]
        public void AnImageThatCannotBeEncodedIsEmbeddedAsTheDummy()
        {
            // libgdiplus encodes an RGB565 bitmap neither as PNG (ImageBinary's hash) nor as JPEG (ImageObject)
            Document doc = NewDocument(ImageObject.ImageType.AUTO, false);
            Draw(doc, new Bitmap(4, 4, PixelFormat.Format16bppRgb565));
            Assert.Matches(@"image +1 +1 +rgb +3 +8 +jpeg", Pdf.Run("pdfimages", "-list", Pdf.Write(doc)));
        }

        [Theory]
        [InlineData("Jpeg", "image rgb 3 8 jpeg", "Red")]
        [InlineData("Gif", "image index 1 8 image", "White")]            // /Mask [0 0]: the page shows through
        [InlineData("Png", "image rgb 3 8 image;smask gray 1 8 image", "White")]
        [InlineData("Bmp", "image rgb 3 8 image", "Red")]
        public void EachFormatKeepsItsKind(string format, string expected, string bottomRight)
        {
            Document doc = NewDocument(ImageObject.ImageType.AUTO, false);
            Draw(doc, Picture(format));
            string pdf = Pdf.Write(doc);

            Assert.Equal(expected, string.Join(";", Images(pdf).Select(r => r[0])));
            AssertRendered(pdf, Color.Blue, Color.Lime, Color.FromName(bottomRight));
            Assert.NotEmpty(doc.Resources.GetImageObject(new ImageBinary(Picture(format))).ColorSpace);
        }

        [Theory]
        [InlineData("Png", ImageObject.ImageType.AUTO, true, "image rgb 3 8 jpeg")]
        [InlineData("Png", ImageObject.ImageType.BMP, true, "image rgb 3 8 image")]
        [InlineData("Png", ImageObject.ImageType.JPEG, false, "image rgb 3 8 jpeg")]
        [InlineData("Gif", ImageObject.ImageType.JPEG, false, "image rgb 3 8 jpeg")]
        [InlineData("Jpeg", ImageObject.ImageType.BMP, false, "image rgb 3 8 image")]
        [InlineData("Bmp", ImageObject.ImageType.GIF, false, "image index 1 2 image")]
        public void ImageTypeAndDisableTransparentAreHonoured(string format, ImageObject.ImageType type, bool disable, string expected)
        {
            Document doc = NewDocument(type, disable);
            Draw(doc, Picture(format));
            string pdf = Pdf.Write(doc);

            Assert.Equal(expected, string.Join(";", Images(pdf).Select(r => r[0])));
            Pdf.Run("qpdf", "--check", pdf);    // a GIF's colour space left behind is written as null
            // no mask: the transparent part is drawn in its colour (libgdiplus keeps none under alpha 0)
            AssertRendered(pdf, Color.Blue, Color.Lime, format == "Png" ? Color.Black : Color.Red);
        }
    }
}
