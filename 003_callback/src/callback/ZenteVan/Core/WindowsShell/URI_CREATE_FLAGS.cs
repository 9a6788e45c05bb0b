/*
 * Bit flags, each a distinct single power of two from 0x1 to 0x20000, so any set combines by OR
 * without overlap. Several come in opposing pairs, such as CANONICALIZE and NO_CANONICALIZE.
 */
using System;

namespace callback.ZenteVan.Core.WindowsShell
{
	[Flags]
	public enum URI_CREATE_FLAGS
	{
		Uri_CREATE_NONE									= 0x0,
		Uri_CREATE_ALLOW_RELATIVE						= 0x1,
		Uri_CREATE_ALLOW_IMPLICIT_WILDCARD_SCHEME		= 0x2,
		Uri_CREATE_ALLOW_IMPLICIT_FILE_SCHEME			= 0x4,
		Uri_CREATE_NOFRAG								= 0x8,
		Uri_CREATE_NO_CANONICALIZE						= 0x10,
		/// <summary>
		/// Listed out of numeric order: 0x100 falls between NO_DECODE_EXTRA_INFO (0x80) and
		/// CRACK_UNKNOWN_SCHEMES (0x200).
		/// </summary>
		Uri_CREATE_CANONICALIZE							= 0x100,
		Uri_CREATE_FILE_USE_DOS_PATH					= 0x20,
		Uri_CREATE_DECODE_EXTRA_INFO					= 0x40,
		Uri_CREATE_NO_DECODE_EXTRA_INFO					= 0x80,
		Uri_CREATE_CRACK_UNKNOWN_SCHEMES				= 0x200,
		Uri_CREATE_NO_CRACK_UNKNOWN_SCHEMES				= 0x400,
		Uri_CREATE_PRE_PROCESS_HTML_URI					= 0x800,
		Uri_CREATE_NO_PRE_PROCESS_HTML_URI				= 0x1000,
		Uri_CREATE_IE_SETTINGS							= 0x2000,
		Uri_CREATE_NO_IE_SETTINGS						= 0x4000,
		Uri_CREATE_NO_ENCODE_FORBIDDEN_CHARACTERS		= 0x8000,
		Uri_CREATE_NORMALIZE_INTL_CHARACTERS			= 0x10000,
		Uri_CREATE_CANONICALIZE_ABSOLUTE				= 0x20000
	}
}
