/*
 * DEFAULT is zero, meaning the ALPHABLEND bit is clear.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
	[Flags]
	public enum VPWATERMARKFLAGS
	{
		VPWF_DEFAULT	= 0x00000000,
		VPWF_ALPHABLEND	= 0x00000001
	}
}
