/*
 * Signed direction values; negating one swaps ascending and descending, while NONE stays zero.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
	public enum SORTDIRECTION
	{
		SORT_DESCENDING	= -1,
		SORT_NONE		= 0,
		SORT_ASCENDING	= 1,
	}
}
