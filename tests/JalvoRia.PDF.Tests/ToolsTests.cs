/*
 * Tests that compression round-trips, that CRC32 matches the standard check value, and that the
 * EMF reader parses records hand-built here byte by byte. They also cover a rectangular region's
 * clip outline, UVSString's counting by code point and the message of the TrueType font error.
 * Record, Body and Rect build raw records, SmallEmf joins them into one stream, and the two reader
 * tests parse it in full and filtered.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using JalvoRia.PDF;
using JalvoRia.PDF.Drawing.EMF.Records;
using JalvoRia.PDF.Font;
using Xunit;

namespace JalvoRia.PDF.Tests
{
    public class ToolsTests
    {
        // Over 64 KB, so Compress(byte[]) writes more than one chunk.
        private static readonly byte[] Input = Encoding.ASCII.GetBytes(string.Join(",", Array.ConvertAll(new int[20000], _ => Guid.NewGuid().ToString("N").Substring(0, 6))));

        /// <summary>
        /// Input is 20000 six-digit hex pieces joined by commas, 20000 × 6 + 19999 = 139,999 bytes,
        /// so it compresses well yet spans several chunks.
        /// </summary>
        [Fact]
        public void CompressThenDecompressGivesTheInputBack()
        {
            MemoryStream packed = new MemoryStream();
            PDFTools.Compress(Input, packed);
            Assert.True(packed.Length < Input.Length);
            Assert.Equal(Input, PDFTools.Decompress(packed.ToArray()));

            // The second round trip goes through the stream overloads of Compress and Decompress
            // instead of the byte-array ones.
            MemoryStream packedFromStream = new MemoryStream();
            PDFTools.Compress(new MemoryStream(Input), packedFromStream);
            Assert.Equal(Input, PDFTools.Decompress(packedFromStream));
        }

        /// <summary>
        /// 0xCBF43926 is the published CRC-32 of "123456789". Feeding 4 then 5 bytes shows Set
        /// accumulates across calls, and getting the same value after Clear shows Clear restores
        /// the starting state.
        /// </summary>
        [Fact]
        public void Crc32OfTheCheckStringAndClear()
        {
            byte[] check = Encoding.ASCII.GetBytes("123456789");
            JalvoRia.Zip.CRC32 crc = new JalvoRia.Zip.CRC32();
            crc.Set(check, 0, 4);
            crc.Set(check, 4, 5);
            Assert.Equal(0xCBF43926u, crc.Value);
            crc.Clear();
            crc.Set(check, 0, check.Length);
            Assert.Equal(0xCBF43926u, crc.Value);
        }

        #region EMF
        /// <summary>
        /// Every EMF record starts with its type and its total size, header included, so a 12-byte
        /// body gets a size of 20.
        /// </summary>
        private static void Record(BinaryWriter w, RecordType type, byte[] body)
        {
            w.Write((int)type);
            w.Write(8 + body.Length);
            w.Write(body);
        }

        /// <summary>
        /// Collects the writes into an array so Record can learn the body length before writing it;
        /// the Flush makes sure all bytes reach the stream before ToArray.
        /// </summary>
        private static byte[] Body(Action<BinaryWriter> write)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            write(w);
            w.Flush();
            return ms.ToArray();
        }

        /// <summary>
        /// A RECTL is four int32 values in left, top, right, bottom order.
        /// </summary>
        private static void Rect(BinaryWriter w, int left, int top, int right, int bottom)
        {
            w.Write(left); w.Write(top); w.Write(right); w.Write(bottom);
        }

        /// <summary>A small EMF as [MS-EMF] lays it out: header, polygon16, exttextoutw, eof.</summary>
        private static MemoryStream SmallEmf()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            Record(w, RecordType.EMR_HEADER, Body(b =>
            {
                // rclBounds, then rclFrame.
                Rect(b, 0, 0, 99, 49);
                Rect(b, 0, 0, 2646, 1323);
                // Signature, version, total bytes, record count (four records follow), then handle
                // count and a reserved word.
                b.Write(0x464D4520u); b.Write(0x10000u); b.Write(0u); b.Write(4u);
                b.Write((ushort)1); b.Write((ushort)0);
                b.Write(0u); b.Write(0u); b.Write(0u);
                // Device size in pixels, then szlMillimeters, whose cy of 240 the reader test
                // checks.
                b.Write(1024); b.Write(768); b.Write(320); b.Write(240);
            }));
            Record(w, RecordType.EMR_POLYGON16, Body(b =>
            {
                // Bounds, point count, then three 16-bit points; the last y is negative to check
                // it is read as signed.
                Rect(b, 10, 20, 40, 60);
                b.Write(3u);
                b.Write((short)10); b.Write((short)20);
                b.Write((short)40); b.Write((short)20);
                b.Write((short)25); b.Write((short)-60);
            }));
            Record(w, RecordType.EMR_EXTTEXTOUTW, Body(b =>
            {
                Rect(b, 5, 6, 30, 18);
                // Graphics mode, then the x and y scales.
                b.Write(1u); b.Write(1f); b.Write(1f);
                b.Write(5); b.Write(18);                 // ptlReference
                // offString counts from the record start: 8 header + 16 bounds + 12 mode and
                // scales + 8 reference + 12 for these three + 16 rectangle + 4 offDx = 76.
                b.Write(4); b.Write(76u); b.Write(0u);  // nChars, offString, fOptions
                Rect(b, 0, 0, -1, -1);
                b.Write(76u + 8);                       // offDx: the string takes 8 bytes, no padding
                b.Write(Encoding.Unicode.GetBytes("Text"));
                // The four widths sit at offDx, one int32 per character.
                b.Write(7); b.Write(6); b.Write(4); b.Write(5);
            }));
            // The last value is the record's own size, 8 + 12 = 20.
            Record(w, RecordType.EMR_EOF, Body(b => { b.Write(0u); b.Write(16u); b.Write(20u); }));
            w.Flush();
            // Rewound so the reader starts at the header.
            ms.Position = 0;
            return ms;
        }

        [Fact]
        public void ReaderGivesTheRecordsAndTheirFields()
        {
            // A null type list reads every record, so all four come back.
            JalvoRia.PDF.Drawing.EMF.Document doc = JalvoRia.PDF.Drawing.EMF.Reader.Read(SmallEmf(), null);
            Assert.Equal(4, doc.Count);
            EMR_HEADER header = Assert.IsType<EMR_HEADER>(doc[0]);
            Assert.Equal(0x464D4520u, header.dSignature);
            Assert.Equal(99, header.rclBounds.right);
            Assert.Equal(240, header.szlMillimeters.cy);

            EMR_POLYGON16 polygon = Assert.IsType<EMR_POLYGON16>(doc[1]);
            Assert.Equal(3u, polygon.cpts);
            Assert.Equal(new[] { new Point(10, 20), new Point(40, 20), new Point(25, -60) }, Array.ConvertAll(polygon.apts, p => new Point(p.x, p.y)));

            EMR_EXTTEXTOUTW text = Assert.IsType<EMR_EXTTEXTOUTW>(doc[2]);
            Assert.Equal(30, text.rclBounds.right);
            Assert.Equal(18, text.emrtext.ptlReference.y);
            Assert.Equal("Text", text.emrtext.strText);
            Assert.Equal(new[] { 7, 6, 4, 5 }, text.emrtext.Dxs);
            Assert.IsType<EMR_EOF>(doc[3]);

            // ToString prints each field as a name and value, with integers also shown in hex.
            string shown = text.ToString();
            Assert.StartsWith("EMR_EXTTEXTOUTW = {", shown);
            Assert.Contains("emrtext EMRTEXT = {", shown);
            Assert.Contains("nChars = 4 (00000004)", shown);
            Assert.Contains("strText = Text", shown);

            MemoryStream fontEmf = new MemoryStream();     // a font of height 0, the default size
            // Face handle, 28 zero bytes for the LOGFONTW fields ahead of the face name (height
            // zero), then the name padded with NULs to 32 UTF-16 characters.
            Record(new BinaryWriter(fontEmf), RecordType.EMR_EXTCREATEFONTINDIRECTW, Body(b => { b.Write(1u); b.Write(new byte[28]); b.Write(Encoding.Unicode.GetBytes("DejaVu Sans".PadRight(32, '\0'))); }));
            fontEmf.Position = 0;
            JalvoRia.PDF.Drawing.EMF.Document fonts = JalvoRia.PDF.Drawing.EMF.Reader.Read(fontEmf, null);
            Assert.Equal("DejaVu Sans", Assert.IsType<EMR_EXTCREATEFONTINDIRECTW>(fonts[0]).elfw.lfFaceName);
            // The font record is played on a fresh page; the test passes as long as this does not
            // throw.
            fonts.Play(new Document().Pages.CreatePage().GetGraphics());
        }

        [Fact]
        public void ReaderKeepsOnlyTheAskedTypes()
        {
            // Only the listed types are kept, in their order in the file.
            JalvoRia.PDF.Drawing.EMF.Document doc = JalvoRia.PDF.Drawing.EMF.Reader.Read(SmallEmf(), new[] { typeof(EMR_POLYGON16), typeof(EMR_EOF) });
            Assert.Equal(2, doc.Count);
            Assert.IsType<EMR_POLYGON16>(doc[0]);
            Assert.IsType<EMR_EOF>(doc[1]);
        }
        #endregion

        [Fact]
        public void ClipPathOfARectangularRegionIsItsOutlineMagnified()
        {
            // Rectangle 10,20 sized 30×40 at scale 2: x runs 20 to 80, bottom is (20 + 40) × 2 =
            // 120, top is 40 less one, 39.
            ArrayList[] paths = JalvoRia.PDF.Drawing.EMF.Region.GetClipPath(new Region(new Rectangle(10, 20, 30, 40)), 2, new SizeF(595, 842));
            ArrayList outline = Assert.Single(paths);
            // The top edge is taken one unit higher (the first commit's own rule).
            Assert.Equal(new object[] { new Point(20, 39), new Point(20, 120), new Point(80, 120), new Point(80, 39) }, outline.ToArray());
        }

        [Fact]
        public void UVSStringCountsCodePoints()
        {
            // U+845B with the variation selector U+E0100, a surrogate pair U+20BB7, then "a".
            string text = "\u845B\uDB40\uDD00\uD842\uDFB7a";
            // The base character and its selector count as one element, and the surrogate pair as
            // another.
            UVSString s = new UVSString(text);
            Assert.Equal(3, s.Length);
            Assert.Equal(0x845Bu, UVSString.GetBaseCodePoint(s[0]));
            Assert.Equal(new uint[] { 0x845B, 0xE0100 }, UVSString.GetCodeWithUVS(s[0]));
            Assert.Equal(0x20BB7u, s[1]);
            Assert.Equal((uint)'a', s[2]);
            Assert.Equal(text, s.ToString());
            Assert.Equal("\uD842\uDFB7a", s.Substring(1).ToString());
            Assert.Equal(1, s.IndexOf("\uD842\uDFB7"));
            Assert.Equal(2, s.IndexOf('a'));
            Assert.Equal(-1, s.IndexOf('b'));
            // Concatenation and == compare by content, while text lacking the selector differs and
            // hashing agrees with equality.
            Assert.True(s.Substring(0, 1) + s.Substring(1, 1) + "a" == s);
            Assert.False(new UVSString("\u845B\uD842\uDFB7a") == s);
            Assert.Contains(s, new System.Collections.Generic.HashSet<UVSString> { new UVSString(text) });
        }

        [Fact]
        public void NotTrueTypeFontNamesTheFont()
        {
            Document doc = new Document();
            JalvoRia.PDF.Drawing.Graphics g = doc.Pages.CreatePage().GetGraphics();
            // DrawString throws ErrNotTrueTypeFont, and its message quotes the family name.
            Exception.ErrNotTrueTypeFont e = Assert.Throws<Exception.ErrNotTrueTypeFont>(
                () => g.DrawString("x", new System.Drawing.Font("C059", 12), Brushes.Black, 50, 50));
            Assert.Equal("The font 'C059' is not a TrueType font.", e.Message);
        }
    }
}
