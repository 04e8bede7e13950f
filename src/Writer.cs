/*
 * Serializes a Document's objects to a seekable Stream as a PDF file: a version header, each
 * object as a numbered indirect object, then the cross-reference table, the trailer and the
 * startxref pointer. m_FlushObjects maps each written object number to its byte offset. Flush
 * writes page and content objects early, and Close commits and writes everything not yet written,
 * then builds the xref table from that same map. WriteHeader runs once, on whichever of the two
 * comes first. The nested writer classes clone an object into a writable subclass and emit it,
 * applying Flate compression and the document's encryption where that is turned on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using JalvoRia.PDF.Objects;
using JalvoRia.PDF.Streams.Flate;
using JalvoRia.PDF.Font;

namespace JalvoRia.PDF
{
    /// <summary>
    /// Flush may be called any number of times, but only Close writes the xref table and trailer,
    /// and it also closes the stream.
    /// </summary>
    public class Writer
    {
        private Document m_Document;
        private Stream m_Stream;
        /// <summary>
        /// Set by WriteHeader so that the header and the free entry for object 0 are added only
        /// once.
        /// </summary>
        private bool m_WriteHeader = false;
        /// <summary>
        /// Maps an object number to the byte offset where that object begins, with entry 0 mapped
        /// to 0 for the free head of the xref table. A number found here marks the object as
        /// already written, so later Flush and Close calls skip it.
        /// </summary>
        private Hashtable m_FlushObjects = new Hashtable();

        /// <summary>
        /// Leaves Document and Stream unset; both must be assigned through the properties before
        /// Flush or Close is called.
        /// </summary>
        public Writer()
        {
        }

        public Writer(Document doc, Stream strm)
        {
            m_Document = doc;
            m_Stream = strm;
        }

        public Document Document
        {
            get { return m_Document; }
            set { m_Document = value; }
        }

        public Stream Stream
        {
            get { return m_Stream; }
            set { m_Stream = value; }
        }

        /// <summary>
        /// Writes only PageObject and ContentObject instances that have not been written yet, and
        /// disposes each one after writing; all other objects wait for Close.
        /// </summary>
        public void Flush()
        {
            WriteHeader();

            foreach (PDFObject obj in m_Document.Objects)
            {
                if (!m_FlushObjects.Contains(obj.Number))
                {
                    if ((obj is PageObject) || (obj is ContentObject))
                    {
                        obj.Commit();

                        // The offset comes from Seek(0, SeekOrigin.Current), so the stream must
                        // support seeking. The entry is added before the encryption dictionary
                        // branch continues, so that object still gets an xref entry.
                        m_FlushObjects.Add(obj.Number, (int)m_Stream.Seek(0, SeekOrigin.Current));

                        IWriter writer = null;
                        if (obj is StreamObject)
                        {
                            // The encryption is attached to the object before the writer clones
                            // it.
                            if ((m_Document.Encrypt != null) && m_Document.Encrypt.IsEncrypt)
                            {
                                obj.Encrypt = m_Document.Encrypt;
                            }
                            writer = new WriterStreamObject(obj);
                        }
                        else
                        {
                            if ((m_Document.Encrypt != null) && m_Document.Encrypt.IsEncrypt)
                            {
                                // The encryption dictionary is recognised by its object number and
                                // an "(Encrypt)" marker in its text. It is written by
                                // EncryptObject.WriteDictionary instead of a generic writer, so it
                                // is not itself encrypted.
                                if ((obj.Number == m_Document.Encrypt.Number) && (obj.ToString().IndexOf("(Encrypt)") > 0))
                                {
                                    m_Document.Encrypt.WriteDictionary(m_Stream);
                                    continue;
                                }
                                // Here only objects whose text contains "(Info)", "(Font)" or
                                // "(CIDFontType2)" after its first character are given the
                                // encryption; other dictionaries are written as plain text.
                                if ((obj.ToString().IndexOf("(Info)") > 0) ||
                                     (obj.ToString().IndexOf("(Font)") > 0) ||
                                     (obj.ToString().IndexOf("(CIDFontType2)") > 0))
                                {
                                    obj.Encrypt = m_Document.Encrypt;
                                }
                            }
                            writer = new WriterPDFObject(obj);
                        }
                        writer.Write(m_Stream);
                        // Close later skips a disposed object because its number is already in
                        // m_FlushObjects.
                        obj.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// A first pass commits every object not yet written, and only then does a second pass
        /// write them.
        /// </summary>
        public void Close()
        {
            WriteHeader();

            foreach (PDFObject obj in m_Document.Objects)
            {
                if (!m_FlushObjects.Contains(obj.Number))
                {
                    obj.Commit();
                }
            }

            foreach (PDFObject obj in m_Document.Objects)
            {
                if (!m_FlushObjects.Contains(obj.Number))
                {
                    m_FlushObjects.Add(obj.Number, (int)m_Stream.Seek(0, SeekOrigin.Current));

                    IWriter writer = null;
                    // The order of these type tests decides which writer handles an object: font
                    // files, ToUnicode maps and binary streams are tested before the general
                    // StreamObject case.
                    if (obj is FontObject.FontFileObject)
                    {
                        if ((m_Document.Encrypt != null) && m_Document.Encrypt.IsEncrypt)
                        {
                            obj.Encrypt = m_Document.Encrypt;
                        }
                        writer = new WriterFontFileObject(obj);
                    }
                    else if (obj is FontObject.ToUnicodeObject)
                    {
                        if ((m_Document.Encrypt != null) && m_Document.Encrypt.IsEncrypt)
                        {
                            obj.Encrypt = m_Document.Encrypt;
                        }
                        writer = new WriterToUnicodeObject(obj);
                    }
                    else if (obj is BinaryStreamObject)
                    {
                        if ((m_Document.Encrypt != null) && m_Document.Encrypt.IsEncrypt)
                        {
                            obj.Encrypt = m_Document.Encrypt;
                        }
                        writer = new WriterBinaryStreamObject(obj);
                    }
                    else if (obj is StreamObject)
                    {
                        if ((m_Document.Encrypt != null) && m_Document.Encrypt.IsEncrypt)
                        {
                            obj.Encrypt = m_Document.Encrypt;
                        }
                        writer = new WriterStreamObject(obj);
                    }
                    else
                    {
                        if ((m_Document.Encrypt != null) && m_Document.Encrypt.IsEncrypt)
                        {
                            if ((obj.Number == m_Document.Encrypt.Number) && (obj.ToString().IndexOf("(Encrypt)") > 0))
                            {
                                m_Document.Encrypt.WriteDictionary(m_Stream);
                                continue;
                            }
                            if ((obj.ToString().IndexOf("(Info)") > 0) ||
                                 (obj.ToString().IndexOf("(Font)") > 0) ||
                                 (obj.ToString().IndexOf("(CIDFontType2)") > 0)) 
                            {
                                 obj.Encrypt = m_Document.Encrypt;
                            }
                        }
                        writer = new WriterPDFObject(obj);
                    }
                    writer.Write(m_Stream);
                }
            }
            // Everything written so far comes before the table, and this position becomes the
            // startxref value.
            int offsetOfxref = (int)m_Stream.Seek(0, SeekOrigin.Current);
            StringBuilder sb = new StringBuilder();

            // The subsection starts at object 0 and counts the free entry as well, e.g. objects 1
            // to 3 give "0 4".
            sb.AppendFormat("xref\r\n0 {0}\r\n", m_FlushObjects.Count);
            // Entries are looked up by the integers 0 to Count-1, so object numbers are expected
            // to run from 1 with no gaps. Each offset is padded to ten digits, e.g. 1234 becomes
            // 0000001234. Entry 0 is the free head with generation 65535; the others are in-use
            // entries with generation 0.
            for (int count = 0; count < m_FlushObjects.Count; count++)
            {
                sb.AppendFormat("{0:D10} {1}\r\n", (int)m_FlushObjects[count], ((count == 0) ? "65535 f" : "00000 n"));
            }
            byte[] b = Encoding.ASCII.GetBytes(sb.ToString());
            m_Stream.Write(b, 0, b.Length);
            
            // The document must contain a RootObject, because rootRef.Number is read without a
            // null check.
            PDFObject rootRef = m_Document.Objects.FindObject(typeof(RootObject));
            sb = new StringBuilder();
            // /Size is the object count plus one for the free object 0.
            sb.Append("trailer\r\n<<\r\n" +
                     "/Size " + (m_Document.Objects.Count + 1).ToString() + "\r\n" +
                     "/Root " + rootRef.Number.ToString() + " 0 R\r\n");
            PDFObject infoRef = m_Document.Objects.FindObject(typeof(InfoObject));
            if (infoRef != null)
            {
                sb.Append("/Info " + infoRef.Number.ToString() + " 0 R\r\n");
            }
            if ((m_Document.Encrypt != null) && m_Document.Encrypt.IsEncrypt)
            {
                // The same FileID fills both elements of the /ID array.
                sb.Append("/ID [<" + m_Document.Encrypt.FileID + "> <" + m_Document.Encrypt.FileID + ">]\r\n");
                sb.Append("/Encrypt " + m_Document.Encrypt.Number.ToString() + " 0 R\r\n");
            }
            sb.Append(">>\r\n");

            sb.AppendFormat("startxref\r\n{0}\r\n%%EOF\r\n", offsetOfxref);

            b = Encoding.ASCII.GetBytes(sb.ToString());
            m_Stream.Write(b, 0, b.Length);

            m_Stream.Close();
        }

        /// <summary>
        /// Writes the whole document in one call and closes strm.
        /// </summary>
        public static void Write(Document doc, Stream strm)
        {
            Writer writer = new Writer(doc, strm);
            writer.Close();
        }

        /// <summary>
        /// Adds the xref free entry 0 at offset 0 and writes the version line; the {0:0.0} format
        /// keeps one decimal, e.g. Version 1.4 gives "%PDF-1.4".
        /// </summary>
        protected void WriteHeader()
        {
            if (m_WriteHeader)
            {
                return;
            }
            m_WriteHeader = true;

            m_FlushObjects.Add(0, 0);
            byte[] fileHeader = Encoding.ASCII.GetBytes(String.Format("%PDF-{0:0.0}\r\n", m_Document.Version));
            m_Stream.Write(fileHeader, 0, fileHeader.Length);
        }

        /// <summary>
        /// Each writer emits one complete indirect object, from "n 0 obj" to "endobj", at the
        /// stream's current position.
        /// </summary>
        internal interface IWriter
        {
            void Write(Stream strm);
        }

        /// <summary>
        /// Writes a non-stream object from a copy made by CloneTo, either as ASCII text or, under
        /// encryption, straight to the stream piece by piece.
        /// </summary>
        private class WriterPDFObject : PDFObject, IWriter
        {
            public WriterPDFObject(PDFObject obj)
            {
                obj.CloneTo(this);
            }

            #region IWriter Members

            /// <summary>
            /// A null value is written as the PDF keyword null.
            /// </summary>
            void IWriter.Write(Stream strm)
            {
                StringBuilder sb = new StringBuilder();

                sb.Append(m_Number.ToString() + " 0 obj\r\n");
                byte[] bytes;
                // Under encryption the header is written at once and the body is streamed
                // directly, because encrypted strings are raw bytes that would not survive being
                // built as text and ASCII-encoded. sb is then reset so that only endobj remains.
                // ObjectID is set first because PDF derives the per-object key from the object
                // number.
                if ((base.m_Encrypt != null) && (base.m_Encrypt.IsEncrypt))
                {
                    bytes = Encoding.ASCII.GetBytes(sb.ToString());
                    strm.Write(bytes, 0, bytes.Length);
                    base.m_Encrypt.ObjectID = m_Number;
                    BuildByEncryptObject(base.m_Value ?? "null", strm, base.m_Encrypt);
                    sb = new StringBuilder();
                }
                else
                {
                    BuildByObject(sb, this.m_Value ?? "null");
                }
                sb.Append("\r\nendobj\r\n");
                bytes = Encoding.ASCII.GetBytes(sb.ToString());
                strm.Write(bytes, 0, bytes.Length);
            }

            #endregion

            #region BuildString

            /// <summary>
            /// Dispatches on the runtime type, testing PDFObject only after the four specific
            /// kinds. A plain CLR array is wrapped in an ArrayObject through a cast to object[].
            /// Any other non-null value uses the invariant culture, so 1.5 stays "1.5" in every
            /// locale; null writes nothing.
            /// </summary>
            internal static void BuildByObject(StringBuilder sb, object obj)
            {
                if (obj is ReferenceObject)
                {
                    BuildByReference(sb, (ReferenceObject)obj);
                }
                else if (obj is ArrayObject)
                {
                    BuildByArray(sb, (ArrayObject)obj);
                }
                else if (obj is DictionaryObject)
                {
                    BuildByDictionary(sb, (DictionaryObject)obj);
                }
                else if (obj is StringObject)
                {
                    BuildByStringObject(sb, (StringObject)obj);
                }
                else if (obj is PDFObject)
                {
                    BuildByPDFObject(sb, (PDFObject)obj);
                }
                else if (obj is Array)
                {
                    BuildByArray(sb, new ArrayObject((object[])obj));
                }
                else if (obj != null)
                {
                    sb.Append(Convert.ToString(obj, CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// Writes an indirect reference with generation 0, e.g. object 7 gives "7 0 R".
            /// </summary>
            internal static void BuildByReference(StringBuilder sb, ReferenceObject obj)
            {
                sb.Append(obj.Object.Number.ToString() + " 0 R");
            }

            /// <summary>
            /// Opens the bracket before the first element and separates the rest with spaces, e.g.
            /// values 0, 0, 612, 792 give "[0 0 612 792]".
            /// </summary>
            internal static void BuildByArray(StringBuilder sb, ArrayObject obj)
            {
                bool first = true;
                foreach (object val in obj.Values)
                {
                    sb.Append(first ? "[" : " ");
                    first = false;
                    BuildByObject(sb, val);
                }
                sb.Append("]");
            }

            /// <summary>
            /// Each entry goes on its own line as /key, followed by a space and the value unless
            /// the value is null, e.g. Length 42 gives "/Length 42"; a null value leaves the bare
            /// key.
            /// </summary>
            internal static void BuildByDictionary(StringBuilder sb, DictionaryObject obj)
            {
                sb.Append("<<");
                foreach (string key in obj.Keys)
                {
                    object val = obj[key];
                    sb.Append("\r\n/" + key + (val == null ? "" : " "));
                    BuildByObject(sb, val);
                }
                sb.Append("\r\n>>");
            }

            internal static void BuildByStringObject(StringBuilder sb, StringObject obj)
            {
                Encoding encASCII = Encoding.ASCII;
                // Encoding.ASCII replaces non-ASCII characters, so the round trip differs from the
                // original exactly when the value holds a non-ASCII character.
                byte[] bytes = encASCII.GetBytes(obj.Value);
                String asciiStr = encASCII.GetString(bytes);
                if (asciiStr == obj.Value)
                {
                    // A character from 0x00 to 0x19 forces the hex form, e.g. "A\n" gives
                    // "<410A>".
                    if (Regex.Match(asciiStr, "[\x0-\x19]").Success)
                    {
                        sb.Append("<");
                        foreach (byte b in bytes)
                        {
                            sb.AppendFormat("{0:X2}", b);
                        }
                        sb.Append(">");
                    }
                    else
                    {
                        // Backslashes are escaped first, so the backslashes added before ( and )
                        // are not doubled.
                        sb.Append("(" + obj.Value.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ")");
                    }
                }
                else
                {
                    // 2 バイトフォントの処理
                    sb.Append("<FEFF");
                    // Each UTF-16 code unit becomes four hex digits after the FEFF byte-order
                    // mark, e.g. "é" gives "<FEFF00E9>".
                    foreach (char c in obj.Value.ToCharArray())
                    {
                        sb.AppendFormat("{0:X4}", (int)c);
                    }
                    sb.Append(">");
                }
            }

            /// <summary>
            /// Writes the wrapped value of the PDFObject, not a reference to it.
            /// </summary>
            internal static void BuildByPDFObject(StringBuilder sb, PDFObject obj)
            {
                BuildByObject(sb, obj.Value);
            }
            #endregion

            #region BuildEncryptString
            /// <summary>
            /// Encrypted counterpart of BuildByObject that writes directly to strm. Dictionaries
            /// and string objects are encrypted recursively; references, arrays and PDFObjects go
            /// through BuildByObject unencrypted; null writes nothing.
            /// </summary>
            internal void BuildByEncryptObject(object obj, Stream strm, EncryptObject eo)
            {
                if (obj is DictionaryObject)
                {
                    BuildByEncryptDictionary((DictionaryObject)obj, strm, eo);
                }
                else if (obj is StringObject)
                {
                    BuildByEncryptStringObject((StringObject)obj, strm, eo);
                }
                else if ((obj is ReferenceObject)||
                         (obj is ArrayObject)||
                         (obj is PDFObject)||
                         (obj is Array))
                {
                    StringBuilder sb = new StringBuilder();
                    BuildByObject(sb, obj);
                    byte[] bytes = Encoding.ASCII.GetBytes(sb.ToString());
                    strm.Write(bytes, 0, bytes.Length);
                }
                else if (obj != null)
                {
                    string str = Convert.ToString(obj, CultureInfo.InvariantCulture);
                    // A converted value wrapped in parentheses is treated as a literal string: the
                    // text between them is encrypted and written between new parentheses. Any
                    // other value, such as a name or number, is written unchanged.
                    if ((str[0] == '(') && (str[str.Length - 1] == ')'))
                    {
                        byte[] bytes = Encoding.ASCII.GetBytes("(");
                        strm.Write(bytes, 0, bytes.Length);
                        bytes = Encoding.ASCII.GetBytes(str.Substring(1, str.Length - 2));
                        bytes = eo.Encrypt(bytes, false);
                        strm.Write(bytes, 0, bytes.Length);
                        bytes = Encoding.ASCII.GetBytes(")");
                        strm.Write(bytes, 0, bytes.Length);
                    }
                    else 
                    {
                        byte[] bytes = Encoding.ASCII.GetBytes(str);
                        strm.Write(bytes, 0, bytes.Length);
                    }
                }
            }

            /// <summary>
            /// Same layout as BuildByDictionary, but each key is written to the stream before its
            /// value, so encrypted values can be emitted as raw bytes.
            /// </summary>
            internal void BuildByEncryptDictionary(DictionaryObject obj, Stream strm, EncryptObject eo)
            {
                byte[] bytes;
                StringBuilder sb = new StringBuilder();
                
                sb.Append("<<");
                bytes = Encoding.ASCII.GetBytes(sb.ToString());
                strm.Write(bytes, 0, bytes.Length);
                
                foreach (string key in obj.Keys)
                {
                    object val = obj[key];
                    sb = new StringBuilder();
                    sb.Append("\r\n/" + key + (val == null ? "" : " "));
                    bytes = Encoding.ASCII.GetBytes(sb.ToString());
                    strm.Write(bytes, 0, bytes.Length);
                    
                    BuildByEncryptObject(val, strm, eo);
                }
                sb = new StringBuilder();
                sb.Append("\r\n>>");
                bytes = Encoding.ASCII.GetBytes(sb.ToString());
                strm.Write(bytes, 0, bytes.Length);
            }

            /// <summary>
            /// Control-character ASCII is encrypted and written as hex so the output stays ASCII.
            /// Every other string, including printable ASCII, is converted to UTF-16BE, encrypted
            /// and written raw between parentheses.
            /// </summary>
            internal void BuildByEncryptStringObject(StringObject obj, Stream strm, EncryptObject eo)
            {
                byte[] bytes;
                StringBuilder sb = new StringBuilder();
                Encoding encASCII = Encoding.ASCII;

                bytes = encASCII.GetBytes(obj.Value);
                
                String asciiStr = encASCII.GetString(bytes);
                if (asciiStr == obj.Value)
                {
                    if (Regex.Match(asciiStr, "[\x0-\x19]").Success)
                    {
                        sb.Append("<");
                        foreach (byte b in eo.Encrypt(bytes, false, true))
                        {
                            sb.AppendFormat("{0:X2}", b);
                        }
                        sb.Append(">");
                        bytes = encASCII.GetBytes(sb.ToString());
                        strm.Write(bytes, 0, bytes.Length);
                    }
                    else
                    {
                        bytes = encASCII.GetBytes("(");
                        strm.Write(bytes, 0, bytes.Length);
                        string str = obj.Value;
                        bytes = Encoding.BigEndianUnicode.GetBytes(str);
                        bytes = eo.Encrypt(bytes, true);
                        strm.Write(bytes, 0, bytes.Length);
                        bytes = encASCII.GetBytes(")");
                        strm.Write(bytes, 0, bytes.Length);
                    }
                }
                else
                {
                    // 2 バイトフォントの処理
                    bytes = encASCII.GetBytes("(");
                    strm.Write(bytes, 0, bytes.Length);
                    string str = obj.Value;
                    bytes = Encoding.BigEndianUnicode.GetBytes(str);
                    bytes = eo.Encrypt(bytes, true);
                    strm.Write(bytes, 0, bytes.Length);
                    bytes = encASCII.GetBytes(")");
                    strm.Write(bytes, 0, bytes.Length);
                }
            }
            #endregion
        }

        /// <summary>
        /// Writes a stream object: its data, optionally Flate-compressed and encrypted, with a
        /// dictionary whose /Length and /Filter match those bytes. m_Object keeps the original
        /// object, which supplies the data through GetStream and GetStreamLength and receives
        /// CloseStream. The dictionary, filter type, number and encryption come from the clone.
        /// </summary>
        private class WriterStreamObject : StreamObject, IWriter
        {
            private StreamObject m_Object;

            public WriterStreamObject(PDFObject obj)
            {
                m_Object = (StreamObject)obj;
                obj.CloneTo(this);
            }

            #region IWriter Members

            void IWriter.Write(Stream strm)
            {
                byte[] bytes;

                bytes = Encoding.ASCII.GetBytes(m_Number.ToString() + " 0 obj\r\n");
                strm.Write(bytes, 0, bytes.Length);

                sbyte[] cbData = null;
                int nLength = 0;
                // A null stream writes only the dictionary, with no stream keyword.
                byte[] streamBytes = m_Object.GetStream();
                if (streamBytes != null)
                {
                    // The ZStream API takes sbyte arrays, so the data is copied into one.
                    cbData = ConvertToSByte(streamBytes, 0, streamBytes.Length);

                    // /Length starts as the uncompressed length and is replaced below if
                    // compression or encryption changes the byte count.
                    nLength = m_Object.GetStreamLength();
                    Dictionary["Length"] = nLength;
                    if (m_FilterType == enum_FilterType.Flate)
                    {
                        MemoryStream ostrm = new MemoryStream();

                        ZStream ztrm = new ZStream();

                        ztrm.deflateInit(-1);
                        ztrm.next_in = cbData;
                        ztrm.next_in_index = 0;

                        // Each pass feeds at most 4096 input bytes and collects at most 4096
                        // output bytes. The loop stops once the output reaches the input length,
                        // since the result could no longer be smaller. When no input is left, the
                        // deflate(4) call writes its output and leaves the loop.
                        while (ztrm.total_in <= nLength && ztrm.total_out < nLength)
                        {
                            int err = 0;

                            sbyte[] cbBuff = new sbyte[4096];
                            // Remaining input is measured from next_in_index, which deflate
                            // advances; e.g. 10000 bytes with 4096 consumed leave 5904.
                            int copy_len = nLength - ztrm.next_in_index;

                            ztrm.next_out = cbBuff;
                            ztrm.next_out_index = 0;

                            if (copy_len == 0)
                            {
                                err = ztrm.deflate(4);
                                ostrm.Write(ConvertToByte(cbBuff, 0, ztrm.next_out_index), 0, ztrm.next_out_index);
                                break;
                            }

                            ztrm.avail_in = (copy_len > 4096) ? 4096 : copy_len;
                            ztrm.avail_out = 4096;
                            err = ztrm.deflate(3);
                            // Any nonzero result from deflate aborts the write with
                            // ErrIncorrectFlateStream.
                            if (err != 0)
                            {
                                throw new Exception.ErrIncorrectFlateStream(err);
                            }
                            ostrm.Write(ConvertToByte(cbBuff, 0, ztrm.next_out_index), 0, ztrm.next_out_index);
                        }
                        ostrm.Flush();

                        // Compression is kept only when it saves bytes: e.g. 10000 bytes deflated
                        // to 3000 set /Length 3000 and /Filter /FlateDecode. Otherwise the raw
                        // data is written and any /Filter entry is removed.
                        if (ostrm.Length < nLength)
                        {
                            Dictionary["Length"] = ostrm.Length;
                            Dictionary["Filter"] = "/FlateDecode";
                            // GetBuffer returns the whole internal buffer, which can be longer
                            // than the data, so nLength, not the array length, governs every later
                            // write.
                            streamBytes = ostrm.GetBuffer();
                            nLength = (int)ostrm.Length;
                        }
                        else
                        {
                            Dictionary.Remove("Filter");
                        }
                        ostrm.Close();
                    }
                }

                // Encryption runs after compression, so it covers the bytes actually written. The
                // buffer is first trimmed to nLength so that no spare buffer space is encrypted,
                // and /Length then becomes the encrypted size.
                if ((m_Encrypt != null) && (m_Encrypt.IsEncrypt))
                {
                    m_Encrypt.ObjectID = m_Number;
                    Array.Resize(ref streamBytes, nLength);
                    streamBytes = m_Encrypt.Encrypt(streamBytes, false, true);
                    nLength = streamBytes.Length;
                    Dictionary["Length"] = (long)nLength;
                }

                // The dictionary is serialized only after /Length and /Filter are final.
                StringBuilder sb = new StringBuilder();
                WriterPDFObject.BuildByObject(sb, m_Dictionary);
                bytes = Encoding.ASCII.GetBytes(sb.ToString());
                strm.Write(bytes, 0, bytes.Length);
                if (streamBytes != null)
                {
                    bytes = Encoding.ASCII.GetBytes("\r\nstream\r\n");
                    strm.Write(bytes, 0, bytes.Length);
                    strm.Write(streamBytes, 0, nLength);
                    bytes = Encoding.ASCII.GetBytes("\r\nendstream");
                    strm.Write(bytes, 0, bytes.Length);
                    streamBytes = null;
                }

                bytes = Encoding.ASCII.GetBytes("\r\nendobj\r\n");
                strm.Write(bytes, 0, bytes.Length);

                m_Object.CloseStream();
            }

            /// <summary>
            /// Copies count elements to the same indices starting at startIndex, and every call
            /// here passes 0. Values above 127 wrap, e.g. 200 becomes -56.
            /// </summary>
            private sbyte[] ConvertToSByte(byte[] b, int startIndex, int count)
            {
                sbyte[] sb = new sbyte[count];
                for (int i = startIndex; i < count; i++)
                {
                    sb[i] = (sbyte)b[i];
                }
                return sb;
            }

            /// <summary>
            /// Reverses ConvertToSByte, e.g. -56 becomes 200, turning the first next_out_index
            /// bytes of a deflate buffer into output bytes.
            /// </summary>
            private byte[] ConvertToByte(sbyte[] b, int startIndex, int count)
            {
                byte[] bt = new byte[count];
                for (int i = startIndex; i < count; i++)
                {
                    bt[i] = (byte)b[i];
                }
                return bt;
            }

            #endregion
        }

        /// <summary>
        /// Repeats the compression and writing of WriterStreamObject through a public Write(Stream,
        /// EncryptObject) overload. It reads data from its own inherited GetStream and
        /// GetStreamLength, and has no encryption step and no CloseStream call.
        /// </summary>
        private class WriterEncryptStreamObject : WriterStreamObject, IWriter
        {

            public WriterEncryptStreamObject(PDFObject obj) : base(obj)
            {
            }

            #region IWriter Members

            public void Write(Stream strm, EncryptObject encrypt)
            {
                byte[] bytes;

                bytes = Encoding.ASCII.GetBytes(m_Number.ToString() + " 0 obj\r\n");
                strm.Write(bytes, 0, bytes.Length);

                sbyte[] cbData = null;
                int nLength = 0;
                byte[] streamBytes = GetStream();
                if (streamBytes != null)
                {
                    cbData = ConvertToSByte(streamBytes, 0, streamBytes.Length);

                    nLength = GetStreamLength();
                    Dictionary["Length"] = nLength;
                    if (m_FilterType == enum_FilterType.Flate)
                    {
                        MemoryStream ostrm = new MemoryStream();

                        ZStream ztrm = new ZStream();

                        ztrm.deflateInit(-1);
                        ztrm.next_in = cbData;
                        ztrm.next_in_index = 0;

                        while (ztrm.total_in <= nLength && ztrm.total_out < nLength )
                        {
                            int err = 0;

                            sbyte[] cbBuff = new sbyte[4096];
                            int copy_len = nLength - ztrm.next_in_index;

                            ztrm.next_out = cbBuff;
                            ztrm.next_out_index = 0;

                            if (copy_len == 0)
                            {
                                err = ztrm.deflate(4);
                                ostrm.Write(ConvertToByte(cbBuff, 0, ztrm.next_out_index), 0, ztrm.next_out_index);
                                break;
                            }

                            ztrm.avail_in = (copy_len > 4096) ? 4096 : copy_len;
                            ztrm.avail_out = 4096;
                            err = ztrm.deflate(3);
                            if (err != 0)
                            {
                                throw new Exception.ErrIncorrectFlateStream(err);
                            }
                            ostrm.Write(ConvertToByte(cbBuff, 0, ztrm.next_out_index), 0, ztrm.next_out_index);
                        }
                        ostrm.Flush();

                        if (ostrm.Length < nLength)
                        {
                            Dictionary["Length"] = ostrm.Length;
                            Dictionary["Filter"] = "/FlateDecode";
                            streamBytes = ostrm.GetBuffer();
                            nLength = (int)ostrm.Length;
                        }
                        else
                        {
                            Dictionary.Remove("Filter");
                        }
                        ostrm.Close();
                    }
                }

                // With no encryption step here, /Length holds the compressed or raw length set
                // above.
                StringBuilder sb = new StringBuilder();
                WriterPDFObject.BuildByObject(sb, m_Dictionary);
                bytes = Encoding.ASCII.GetBytes(sb.ToString());
                strm.Write(bytes, 0, bytes.Length);
                if (streamBytes != null)
                {
                    bytes = Encoding.ASCII.GetBytes("\r\nstream\r\n");
                    strm.Write(bytes, 0, bytes.Length);
                    strm.Write(streamBytes, 0, nLength);
                    bytes = Encoding.ASCII.GetBytes("\r\nendstream");
                    strm.Write(bytes, 0, bytes.Length);
                    streamBytes = null;
                }

                bytes = Encoding.ASCII.GetBytes("\r\nendobj\r\n");
                strm.Write(bytes, 0, bytes.Length);
            }

            private sbyte[] ConvertToSByte(byte[] b, int startIndex, int count)
            {
                sbyte[] sb = new sbyte[count];
                for (int i = startIndex; i < count; i++)
                {
                    sb[i] = (sbyte)b[i];
                }
                return sb;
            }

            private byte[] ConvertToByte(sbyte[] b, int startIndex, int count)
            {
                byte[] bt = new byte[count];
                for (int i = startIndex; i < count; i++)
                {
                    bt[i] = (byte)b[i];
                }
                return bt;
            }

            #endregion
        }

        /// <summary>
        /// Writes a byte value as an indexed colour space array [/Indexed /DeviceRGB hival
        /// (lookup)], where the lookup string holds three bytes per colour; m_Value must be a byte
        /// array.
        /// </summary>
        private class WriterBinaryStreamObject : BinaryStreamObject, IWriter
        {
            public WriterBinaryStreamObject(PDFObject obj)
            {
                obj.CloneTo(this);
            }

            #region IWriter Members

            void IWriter.Write(Stream strm)
            {
                byte[] bytes;

                bytes = Encoding.ASCII.GetBytes(m_Number.ToString() + " 0 obj\r\n");
                strm.Write(bytes, 0, bytes.Length);

                // hival is the highest palette index: 768 bytes hold 256 colours, which gives 255.
                string tmp = "[/Indexed /DeviceRGB " + (((byte[])m_Value).Length / 3 - 1).ToString() + " (";
                bytes = Encoding.ASCII.GetBytes(tmp);
                strm.Write(bytes, 0, bytes.Length);

                byte[] value = ((byte[])m_Value);
                if ((m_Encrypt == null) || (!m_Encrypt.IsEncrypt))
                {
                    // Each of (, ) and backslash is preceded by a backslash so the literal string
                    // stays balanced; every other byte, including non-ASCII ones, is written
                    // unchanged.
                    for (int i = 0; i < value.Length; i++)
                    {
                        if ((value[i] == '(') || (value[i] == ')') || (value[i] == '\\'))
                        {
                            strm.WriteByte((byte)'\\');
                        }
                        strm.WriteByte(value[i]);
                    }
                }
                else
                {
                    // The encrypted bytes are written raw, keyed to this object's number.
                    base.m_Encrypt.ObjectID = m_Number;
                    bytes = base.m_Encrypt.Encrypt(value, false, false);
                    strm.Write(bytes, 0, bytes.Length);
                }
                bytes = Encoding.ASCII.GetBytes(")]\r\nendobj\r\n");
                strm.Write(bytes, 0, bytes.Length);
                
            }

            #endregion

        }

        /// <summary>
        /// Before writing, the memory stream is emptied and FontWriter writes font data into it
        /// from the font reader, the used characters and their glyph indices. The object is then
        /// written through WriterStreamObject, so compression and encryption follow the stream
        /// path.
        /// </summary>
        private class WriterFontFileObject : FontObject.FontFileObject, IWriter
        {
            public WriterFontFileObject(PDFObject obj)
            {
                obj.CloneTo(this);
            }

            #region IWriter Members

            void IWriter.Write(Stream strm)
            {
                m_MemoryStream.SetLength(0);
                FontWriter writer = new FontWriter(m_FontReader);
                writer.SetUsedChar(m_useChars, m_glyphIdxs, m_DontOptimize);
                writer.Write(m_MemoryStream);
                IWriter sw = new WriterStreamObject(this);
                sw.Write(strm);
            }

            #endregion
        }

        /// <summary>
        /// Generates a ToUnicode CMap that maps each used glyph index to the Unicode text of its
        /// character, then writes it as a stream through WriterStreamObject.
        /// </summary>
        private class WriterToUnicodeObject : FontObject.ToUnicodeObject, IWriter
        {
            public WriterToUnicodeObject(PDFObject obj)
            {
                obj.CloneTo(this);
            }

            #region IWriter Members

            void IWriter.Write(Stream strm)
            {
                m_MemoryStream = new MemoryStream();
                // The StreamWriter is flushed but never closed, since closing it would also close
                // m_MemoryStream.
                TextWriter tw = new StreamWriter(m_MemoryStream);

                tw.Write("/CIDInit /ProcSet findresource begin 12 dict begin begincmap /CMapType 2 def\r\n");
                tw.Write("1 begincodespacerange <0000> <FFFF> endcodespacerange\r\n");
                // All mappings go into one bfchar block whose count is the number of used
                // characters; m_glyphIdxs[i] pairs with m_useChars[i].
                tw.Write(m_useChars.Length + " beginbfchar\r\n");
                for (int i = 0; i < m_useChars.Length; i++)
                {
                    // The glyph index is written as four lowercase hex digits, e.g. 42 gives
                    // <002a>.
                    tw.Write(String.Format("<{0:x4}><", m_glyphIdxs[i]));

                    // Every code point GetCodeWithUVS yields for a character is written into the
                    // same destination string.
                    foreach (uint c in UVSString.GetCodeWithUVS(m_useChars[i]))
                    {
                        if (c < 0x10000)
                        {
                            tw.Write(String.Format("{0:x4}", (int)c));
                        }
                        else
                        {
                            // Code points above 0xFFFF become a UTF-16 surrogate pair, e.g.
                            // U+20B9F: v = 0x10B9F, high = 0xD800 + 0x42 = d842, low = 0xDC00 +
                            // 0x39F = df9f.
                            uint v = c - 0x10000;
                            tw.Write(String.Format("{0:x4}{1:x4}", (0xd800 + (v >> 10)), (0xdc00 + (v & 0x3ff))));
                        }
                    }

                    tw.Write(">\r\n");
                }
                tw.Write("endbfchar\r\nendcmap CMapName currentdict /CMap defineresource pop end end");
                // Flush moves the buffered text into m_MemoryStream before the stream writer reads
                // it.
                tw.Flush();

                IWriter sw = new WriterStreamObject(this);
                sw.Write(strm);
            }

            #endregion
        }

        /// <summary>
        /// Clones an image object into a writable subclass, as the other writers do.
        /// </summary>
        private class WriterImageObject : ImageObject, IWriter
        {
            public WriterImageObject(PDFObject obj)
            {
                obj.CloneTo(this);
            }

            #region IWriter Members

            void IWriter.Write(Stream strm)
            {
                IWriter sw = new WriterStreamObject(this);
            }

            #endregion
        }

    }

}
