/*
 * Declares managed copies of GDI's ANSI outline text metric structure and the structures it
 * embeds, laid out for marshalling to and from native memory. C# structs default to sequential
 * layout, so fields keep their declared order, and reordering, adding or retyping any field shifts
 * every later offset.
 */
using System;

using System.Runtime.InteropServices;

namespace JalvoRia.PDF.Font
{
	internal struct OUTLINETEXTMETRICA
	{
		internal uint otmSize;
		/// <summary>
		/// TextMetric marshals to 44 bytes of ints plus 9 bytes, padded to 56, so it spans offsets
		/// 4 to 59 here.
		/// </summary>
		internal TextMetric otmTextMetrics;
		/// <summary>
		/// otmFiller sits at offset 60 and PANOSE at 61 to 70; byte 71 is padding so the next uint
		/// aligns at 72.
		/// </summary>
		internal byte otmFiller;
		internal PANOSE otmPanoseNumber;
		internal uint otmfsSelection;                  /* Font selection flags*/
		internal uint otmfsType;                       /* Font type flags */
		internal int otmsCharSlopeRise;
		internal int otmsCharSlopeRun;
		internal int otmItalicAngle;
		internal uint otmEMSquare ;
		internal int otmAscent;
		internal int otmDescent;
		internal uint otmLineGap;
		internal uint otmsCapEmHeight;
		internal uint otmsXHeight;
		internal structRect otmrcFontBox;
		internal int otmMacAscent;
		internal int otmMacDescent;
		internal uint otmMacLineGap;
		internal uint otmusMinimumPPEM;
		internal structPoint otmptSubscriptSize;
		internal structPoint otmptSubscriptOffset;
		internal structPoint otmptSuperscriptSize;
		internal structPoint otmptSuperscriptOffset;
		internal uint otmsStrikeoutSize;
		internal int otmsStrikeoutPosition;
		internal int otmsUnderscoreSize;
		internal int otmsUnderscorePosition;
		/// <summary>
		/// As IntPtr, these four fields are 4 bytes each in a 32-bit process and 8 in a 64-bit one,
		/// which changes the total size.
		/// </summary>
		internal IntPtr otmpFamilyName;
		internal IntPtr otmpFaceName;
		internal IntPtr otmpStyleName;
		internal IntPtr otmpFullName;
	}

	/// <summary>
	/// Eleven 4-byte integers followed by nine single bytes, in this order.
	/// </summary>
	internal struct TextMetric
	{
		[MarshalAs( UnmanagedType.I4 )]
		internal int    tmHeight;
		[MarshalAs( UnmanagedType.I4 )]
		internal int    tmAscent;
		[MarshalAs( UnmanagedType.I4 )]
		internal int    tmDescent;
		[MarshalAs( UnmanagedType.I4 )]
		internal int    tmInternalLeading;
		[MarshalAs( UnmanagedType.I4 )]
		internal int    tmExternalLeading;
		[MarshalAs( UnmanagedType.I4 )]
		internal int    tmAveCharWidth;
		[MarshalAs( UnmanagedType.I4 )]
		internal int    tmMaxCharWidth;
		[MarshalAs( UnmanagedType.I4 )]
		internal int    tmWeight;
		[MarshalAs( UnmanagedType.I4 )]
		internal int    tmOverhang;
		[MarshalAs( UnmanagedType.I4 )]
		internal int    tmDigitizedAspectX;
		[MarshalAs( UnmanagedType.I4 )]
		internal int    tmDigitizedAspectY;
		/// <summary>
		/// These character fields are one byte wide, so each holds a code from 0 to 255.
		/// </summary>
		[MarshalAs( UnmanagedType.I1 )]
		internal byte   tmFirstChar;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte   tmLastChar;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte   tmDefaultChar;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte   tmBreakChar;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte   tmItalic;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte   tmUnderlined;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte   tmStruckOut;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte   tmPitchAndFamily;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte   tmCharSet;
	}

	/// <summary>
	/// Ten one-byte values with alignment 1, so PANOSE packs into exactly 10 bytes.
	/// </summary>
	internal struct PANOSE {
		[MarshalAs( UnmanagedType.I1 )]
		internal byte bFamilyType;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte bSerifStyle;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte bWeight;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte bProportion;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte bContrast;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte bStrokeVariation;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte bArmStyle;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte bLetterform;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte bMidline;
		[MarshalAs( UnmanagedType.I1 )]
		internal byte bXHeight;
	};

	internal struct structPoint {
		[MarshalAs( UnmanagedType.I4 )]
		internal int x;
		[MarshalAs( UnmanagedType.I4 )]
		internal int y;
	}

	/// <summary>
	/// Four 4-byte integers in left, top, right, bottom order, 16 bytes in all.
	/// </summary>
	internal struct structRect {
		[MarshalAs( UnmanagedType.I4 )]
		internal int left;
		[MarshalAs( UnmanagedType.I4 )]
		internal int top;
		[MarshalAs( UnmanagedType.I4 )]
		internal int right;
		[MarshalAs( UnmanagedType.I4 )]
		internal int bottom;
	}

}
