/*
 * Independent bits; DEFAULT zero means neither LOWQUALITY nor CACHED is set.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell

{
	[Flags]
	public enum WTS_CACHEFLAGS
	{
		WTS_DEFAULT						= 0x0,
		WTS_LOWQUALITY					= 0x1,
		WTS_CACHED						= 0x2,
	}
}
