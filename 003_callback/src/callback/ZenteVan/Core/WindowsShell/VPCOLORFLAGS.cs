/*
 * Values run 1 to 5; SORTCOLUMN (3) equals TEXT|BACKGROUND numerically.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell

{
	[Flags]
	public enum VPCOLORFLAGS
	{
		VPCF_TEXT						= 1,
		VPCF_BACKGROUND					= 2,
		VPCF_SORTCOLUMN					= 3,
		VPCF_SUBTEXT					= 4,
		VPCF_TEXTBACKGROUND				= 5
	}
}
