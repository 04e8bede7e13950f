/*
 * Names a subset of EMF record type codes, each with an explicit value. A code without a member,
 * such as 2, still casts to RecordType but matches no name.
 */
namespace JalvoRia.PDF.Drawing.EMF.Records
{
	/// <summary>
	/// [2.1.1]
	/// </summary>
	public enum RecordType
	{
		EMR_HEADER                     =  1,
		EMR_POLYGON                    =  3,
		EMR_POLYPOLYGON                =  8,
		EMR_SETWINDOWEXTEX             =  9,
		EMR_SETWINDOWORGEX             = 10,
		EMR_SETVIEWPORTEXTEX           = 11,
		EMR_EOF                        = 14,
		EMR_SETMAPMODE                 = 17,
		EMR_SETBKMODE                  = 18,
		EMR_SETPOLYFILLMODE            = 19,
		EMR_SETROP2                    = 20,
		EMR_SETSTRETCHBLTMODE          = 21,
		EMR_SETTEXTALIGN               = 22,
		EMR_SETTEXTCOLOR               = 24,
		EMR_SETBKCOLOR                 = 25,
		EMR_INTERSECTCLIPRECT          = 30,
		EMR_SAVEDC                     = 33,
		EMR_RESTOREDC                  = 34,
		EMR_MODIFYWORLDTRANSFORM       = 36,
		EMR_SELECTOBJECT               = 37,
		EMR_DELETEOBJECT               = 40,

		EMR_SELECTPALETTE              = 48,

		EMR_SETMITERLIMIT              = 58,
		EMR_BEGINPATH                  = 59,
		EMR_ENDPATH                    = 60,
		EMR_GDICOMMENT                 = 70,

		EMR_EXTSELECTCLIPRGN           = 75,
		EMR_BITBLT                     = 76,
		EMR_EXTCREATEFONTINDIRECTW     = 82,

		/// <summary>
		/// Declared after 82 but valued 81; with explicit values, the declaration order affects
		/// nothing.
		/// </summary>
		EMR_STRETCHDIBITS              = 81,

		EMR_EXTTEXTOUTW                = 84,

		EMR_POLYGON16                  = 86,
		EMR_POLYPOLYGON16              = 91,

		/// <summary>
		/// Values run up to 98; the underlying type is int, so any 32-bit code fits.
		/// </summary>
		EMR_SETICMMODE                 = 98,
	}
}
