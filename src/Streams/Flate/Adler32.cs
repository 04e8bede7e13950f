/*
 * Computes the Adler-32 checksum of the zlib format, continuing from a previous checksum so data
 * can be fed in pieces. The low 16 bits hold the byte sum s1 and the high 16 bits hold the running
 * sum of those sums, s2.
 */
namespace JalvoRia.PDF.Streams.Flate
{
    sealed class Adler32
    {
        const int BASE = 65521; /* largest prime smaller than 65536 */
        /// <summary>
        /// Number of bytes summed between modulo reductions: the remainders are taken once per
        /// block of at most this many bytes rather than after every byte.
        /// </summary>
        const int NMAX = 5552;

        internal long adler32(long adler, sbyte[] buf, int index, int len)
        {
            // A null buffer yields 1, the starting checksum value.
            if (buf == null) return 1L;

            long s1 = adler & 0xffff;
            long s2 = (adler >> 16) & 0xffff;

            while (len > 0)
            {
                int k = len < NMAX ? len : NMAX;
                len -= k;
                while (k >= 16)
                {
                    // Masking with 0xff turns a signed byte such as -1 into 255. Example from
                    // adler 1 over the single byte 97: s1 = 98 and s2 = 98, so the result is
                    // 0x00620062.
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    s1 += (buf[index++] & 0xff); s2 += s1;
                    k -= 16;
                }
                if (k != 0)
                {
                    do
                    {
                        s1 += (buf[index++] & 0xff); s2 += s1;
                    }
                    while (--k != 0);
                }
                s1 %= BASE;
                s2 %= BASE;
            }
            return (s2 << 16) | s1;
        }
    }
}
