/*
 * Combinable flag values; ALLFIELDS uses unchecked since 0x80000000 overflows int and becomes
 * negative.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
	[Flags]
	public enum SICHINT
	{
		SICHINT_DISPLAY						= 0x00000000,
		SICHINT_ALLFIELDS					= unchecked((int)0x80000000),
		SICHINT_CANONICAL					= 0x10000000,
		SICHINT_TEST_FILESYSPATH_IF_NOT_EQUAL	= 0x20000000
	}
}
