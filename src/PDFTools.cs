/*
 * Compresses and decompresses raw deflate data with DeflateStream. Compress writes into the
 * caller's stream, leaves it open and rewinds it to position 0 so it can be read back. Decompress
 * reads the whole deflate stream into memory and returns the bytes as an array. A null argument
 * makes Compress do nothing and Decompress return null.
 */
using System.IO.Compression;
namespace JalvoRia.PDF {
    public class PDFTools {
        public static void Compress(byte[] binary, System.IO.Stream ofs) {
            if (ofs == null) return;
            if (binary == null) return;
            // leaveOpen is true, so ending the using block flushes the final deflate block into
            // ofs without closing it, and ofs is rewound only after that.
            using (DeflateStream output = new DeflateStream(ofs, CompressionMode.Compress, true)) {
                int nWriteLength = 1024 * 64;
                for(int i = 0; i < binary.Length; ) {
                    // Writes in 64 KB pieces; for 100000 bytes the first write is 65536 and the
                    // second is shortened to 34464.
                    if (i + nWriteLength >= binary.Length) nWriteLength = binary.Length - i;
                    output.Write(binary, i, nWriteLength);
                    i += nWriteLength;
                }
            }
            ofs.Position = 0;
        }
        public static void Compress(System.IO.Stream ifs, System.IO.Stream ofs) {
            if (ifs == null) return;
            if (ofs == null) return;
            using (DeflateStream output = new DeflateStream(ofs, CompressionMode.Compress, true)) {
                byte[] buff;
                while(true) {
                    buff = new byte[8192];
                    int nReadLength = ifs.Read(buff, 0, buff.Length);
                    if (nReadLength == 0) break;
                    output.Write(buff, 0, nReadLength);
                    buff = null;
                }
            }
            // Both streams must be seekable, since each is rewound to the start and not to where
            // it was before the call.
            ifs.Position = 0;
            ofs.Position = 0;
        }
        public static byte[] Decompress(byte[] compressBinary) {
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            if (compressBinary == null) return null;
            System.IO.MemoryStream input = new System.IO.MemoryStream(compressBinary);
            using (DeflateStream ds = new DeflateStream(input, CompressionMode.Decompress, true)) {
                byte[] buff = new byte[8192];
                while(true) {
                    int nReadCnt = ds.Read(buff, 0, buff.Length);
                    if (nReadCnt == 0) break;
                    ms.Write(buff, 0, nReadCnt);
                }
                buff = null;
            }
            input.Close();
            input.Dispose();
            input = null;
            ms.Position = 0;
            byte[] buf = ms.ToArray();
            ms.Close();
            ms.Dispose();
            ms = null;
            return buf;
        }
        public static byte[] Decompress(System.IO.Stream ifs) {
            if (ifs == null) return null;
            // Decompression always starts from the beginning of ifs, whatever its position, and
            // ifs is rewound again afterwards.
            ifs.Position = 0;
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            using (DeflateStream input = new DeflateStream(ifs, CompressionMode.Decompress, true)) {
                byte[] buff = new byte[8192];
                while(true) {
                    int nReadCnt = input.Read(buff, 0, buff.Length);
                    if (nReadCnt == 0) break;
                    ms.Write(buff, 0, nReadCnt);
                }
                buff = null;
            }
            ifs.Position = 0;
            ms.Position = 0;
            byte[] buf = ms.ToArray();
            ms.Close();
            ms.Dispose();
            ms = null;
            return buf;
        }
    }
}
