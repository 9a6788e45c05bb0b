/*
 * Numbered from 1, so a default zero matches no named member.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
	public enum STGTY
	{
		STGTY_STORAGE	= 1,
		STGTY_STREAM	= 2,
		STGTY_LOCKBYTES	= 3,
		STGTY_PROPERTY	= 4,
	}
}
