/*
 * Sequential states 0 to 3, with DEACTIVATE as the zero default.
 */
namespace callback.ZenteVan.Core.WindowsShell
{
	public enum SVUIA_STATUS
	{
		SVUIA_DEACTIVATE		= 0,
		SVUIA_ACTIVATE_NOFOCUS	= 1,
		SVUIA_ACTIVATE_FOCUS	= 2,
		SVUIA_INPLACEACTIVATE	= 3
	}
}
