/*
 * Supplies the text of four CMaps, each read from a gzip-compressed resource in this assembly.
 * Every property access decompresses the resource again, because nothing is cached.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace JalvoRia.PDF.Font
{
	// <summary>
	// Adobe UCS2-H CMaps (Adobe cmap-resources, BSD-3-Clause), embedded gzip-compressed
	// </summary>
	internal static class Resource
	{
		// Adobe-Japan1 UniJIS-UCS2-H
		internal static string UniJIS_UCS2_H
		{
			get { return GetString("JalvoRia.PDF.Font.Resources.UniJIS-UCS2-H.gz"); }
		}
		// Adobe-GB1 UniGB-UCS2-H
		internal static string UniGB_UCS2_H
		{
			get { return GetString("JalvoRia.PDF.Font.Resources.UniGB-UCS2-H.gz"); }
		}
		// Adobe-CNS1 UniCNS-UCS2-H
		internal static string UniCNS_UCS2_H
		{
			get { return GetString("JalvoRia.PDF.Font.Resources.UniCNS-UCS2-H.gz"); }
		}
		// Adobe-Korea1 UniKS-UCS2-H
		internal static string UniKS_UCS2_H
		{
			get { return GetString("JalvoRia.PDF.Font.Resources.UniKS-UCS2-H.gz"); }
		}

		private static string GetString(string name)
		{
			// The resource stream, the gzip decoder and the reader are all disposed once the whole
			// text has been read as ASCII.
			using(Stream strm = typeof(Resource).Assembly.GetManifestResourceStream(name))
			using(GZipStream gzip = new GZipStream(strm, CompressionMode.Decompress))
			using(StreamReader reader = new StreamReader(gzip, Encoding.ASCII)) {
				return reader.ReadToEnd();
			}
		}
	}
}
