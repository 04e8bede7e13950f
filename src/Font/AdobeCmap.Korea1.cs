using JalvoRia.PDF.Font;
using System.IO.Compression;

namespace JalvoRia.PDF.Font
{
    /// <summary>
    /// Constains code to use Adobe Cmaps to encode fonts
    /// </summary>
    public partial class AdobeCmap
    {
        /// <summary>
        /// Korean Cmap data derived from Korean cmap files from Adobe Source Han Sans Project
        /// </summary>
        internal class AdobeCmapKorea1 : AdobeCmapBase
        {

            /// <summary>
            /// Passes the UniKS-UCS2-H text to the base; every new instance decompresses the
            /// resource again.
            /// </summary>
            internal AdobeCmapKorea1() : base(Resource.UniKS_UCS2_H) { }

        }
    }
}
