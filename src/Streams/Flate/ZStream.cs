/*
 * Produces a zlib stream around SharpZipLib's raw deflater. deflateInit must be called first: it
 * creates the deflater and queues the two header bytes. Each deflate call takes all available
 * input, updates the running Adler-32, drains compressed bytes into a pending buffer, appends the
 * big-endian checksum once the deflater finishes, and copies as much as fits into next_out,
 * keeping the rest for the next call.
 */
using System;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;

namespace JalvoRia.PDF.Streams.Flate
{
    /// <summary>
    /// zlib-style deflate stream. The deflating itself is SharpZipLib's raw Deflater;
    /// this class adds the zlib header and the Adler-32 trailer.
    /// </summary>
    sealed class ZStream
    {
        public sbyte[] next_in;
        public int next_in_index;
        public int avail_in;
        public long total_in;

        public sbyte[] next_out;
        public int next_out_index;
        public int avail_out;
        public long total_out;

        private Deflater m_Deflater;
        private Adler32 m_Adler = new Adler32();
        /// <summary>
        /// Adler-32 starts from 1 by definition.
        /// </summary>
        private long m_Checksum = 1;
        private MemoryStream m_Pending = new MemoryStream();
        private bool m_Finished;

        public int deflateInit(int level)
        {
            // With the second argument true the deflater emits no header or trailer of its own;
            // this class writes both.
            m_Deflater = new Deflater(level, true);
            m_Pending.WriteByte(0x78);
            m_Pending.WriteByte(0x9C);
            return 0;
        }

        public int deflate(int flush)
        {
            if (avail_in > 0)
            {
                byte[] input = new byte[avail_in];
                Buffer.BlockCopy(next_in, next_in_index, input, 0, avail_in);
                m_Checksum = m_Adler.adler32(m_Checksum, next_in, next_in_index, avail_in);
                m_Deflater.SetInput(input);
                next_in_index += avail_in;
                total_in += avail_in;
                avail_in = 0;
            }
            // A flush value of 4 finishes the stream, any other nonzero value only flushes, and 0
            // just compresses what is buffered.
            if (flush == 4)
            {
                m_Deflater.Finish();
            }
            else if (flush != 0)
            {
                m_Deflater.Flush();
            }

            byte[] buf = new byte[4096];
            int len;
            while ((len = m_Deflater.Deflate(buf)) > 0)
            {
                m_Pending.Write(buf, 0, len);
            }
            if (m_Deflater.IsFinished && !m_Finished)
            {
                m_Finished = true;
                for (int shift = 24; shift >= 0; shift -= 8)
                {
                    m_Pending.WriteByte((byte)(m_Checksum >> shift));
                }
            }

            // 出力先に入るだけ渡し、残りは次の呼び出しまで保持する
            byte[] pending = m_Pending.ToArray();
            int copy = Math.Min(avail_out, pending.Length);
            Buffer.BlockCopy(pending, 0, next_out, next_out_index, copy);
            next_out_index += copy;
            avail_out -= copy;
            total_out += copy;
            m_Pending = new MemoryStream();
            m_Pending.Write(pending, copy, pending.Length - copy);
            // Returns 0 even when output is still queued, so a small next_out buffer needs further
            // calls to collect the rest.
            return 0;
        }
    }
}
