/*
 * Mirrors SICHINT's four values exactly; DISPLAY is zero, so testing it with HasFlag always
 * succeeds.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
	[Flags]
	public enum SICHINTF
	{
		SICHINT_DISPLAY						= 0x00000000,
		SICHINT_ALLFIELDS					= unchecked((int)0x80000000),
		SICHINT_CANONICAL					= 0x10000000,
		SICHINT_TEST_FILESYSPATH_IF_NOT_EQUAL	= 0x20000000
	}
}
