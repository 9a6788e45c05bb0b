/*
 * CHECKED equals SELECTION|ALLVIEW numerically; VIEWORDER alone takes the top bit, hence
 * unchecked.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
	[Flags]
	public enum SVGIO
	{
		SVGIO_BACKGROUND		= 0x00000000,  
		SVGIO_SELECTION			= 0x00000001,
		SVGIO_ALLVIEW			= 0x00000002,
		SVGIO_CHECKED			= 0x00000003,

		SVGIO_FLAG_VIEWORDER	= unchecked((int)0x80000000)
	}
}
