/*
 * Parses a stream of metafile records into a Document. Each 8-byte header gives a type number and
 * a total size, and the body is read into a reusable buffer. The type number is mapped by enum
 * name to a class in the Records namespace. Records whose type resolves to a class, and is in the
 * target list when one is given, are built, linked to the document, parsed and added.
 */
using System.Collections;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.IO;

namespace JalvoRia.PDF.Drawing.EMF
{
	public class Reader
	{
		public static Document Read(Stream strm, System.Type[] targetRecords)
		{
			Document doc = new Document();
			byte[] buf = new byte[4096];

			string assmName = typeof( Records.Record ).ToString();
			// Keeps the namespace of Record up to and including the last dot.
			assmName = assmName.Substring(0, assmName.LastIndexOf(".")+1);

			while( ReadFull(strm, buf, 8) == 8 )
			{
				int type = System.BitConverter.ToInt32(buf, 0);
				// The size field includes the 8-byte header, so a record of size 20 has a 12-byte
				// body.
				int size = System.BitConverter.ToInt32(buf, 4) - 0x08;

				if( buf.Length < size ) buf = new byte[size + 4096];
				ReadFull(strm, buf, size);

				// The type number becomes a RecordType name; a number with no enum member turns
				// into its digits, which name no class, so that record is skipped.
				System.Type t = System.Type.GetType(assmName+((Records.RecordType)type).ToString());
				if( t != null )
				{
					bool create = true;
					// A null or empty target list means every resolvable type is created.
					if( targetRecords != null && targetRecords.Length != 0 )
					{
						create = false;
						foreach( System.Type target in targetRecords )
						{
							if( target == t )
							{
								create = true;
								break;
							}
						}
					}

					if( create )
					{
						Records.Record rec = (Records.Record)new InstanceDescriptor(t.GetConstructor(new System.Type[0]),
							new System.Collections.ArrayList()).Invoke();

						rec.SetDocument(doc);
						rec.Read(buf, 0, size);
						doc.Add(rec);
					}
				}
			}
			return doc;
		}

		// Stream.Read may give fewer bytes than asked before the end: read until count or the end
		static int ReadFull(Stream strm, byte[] buf, int count)
		{
			int read = 0, n;
			do
			{
				n = strm.Read(buf, read, count - read);
				read += n;
			} while( n > 0 && read < count );
			return read;
		}
	}
}
