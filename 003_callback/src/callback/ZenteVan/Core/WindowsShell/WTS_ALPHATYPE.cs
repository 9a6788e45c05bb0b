/*
 * Sequential codes; UNKNOWN is zero, matching an uninitialized field's default.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
	public enum WTS_ALPHATYPE
	{
		WTSAT_UNKNOWN					= 0x0,
		WTSAT_RGB						= 0x1,
		WTSAT_ARGB						= 0x2
	}
}
