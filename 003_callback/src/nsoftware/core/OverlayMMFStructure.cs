/*
 * Byte-packed sequential layout with fixed-size arrays and strings, so its marshaled size is
 * constant and the field order fixes each offset.
 */
using System.Runtime.InteropServices;

namespace nsoftware.core
{
	[StructLayout(LayoutKind.Sequential, Pack=1, CharSet=CharSet.Ansi)]
	internal struct OverlayMMFStructure
	{
		internal int LastMaskUpdate;
		[MarshalAs(UnmanagedType.ByValArray, ArraySubType=UnmanagedType.U1, SizeConst=16)]
		internal byte[] IconEnabled;
		[MarshalAs(UnmanagedType.ByValArray, ArraySubType=UnmanagedType.U1, SizeConst=(JavaSystem.MaxPath/8)+1)]
		internal byte[] Reserved;
		/// <summary>
		/// ByValTStr with CharSet.Ansi stores at most MaxPath single-byte characters inline,
		/// including the terminating null, so longer strings are truncated.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=JavaSystem.MaxPath)]
		internal string  IncludeMasks;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst=JavaSystem.MaxPath)]
		internal string  ExcludeMasks;
	}
}
