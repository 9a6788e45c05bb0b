/*
 * Error, invoke and update callbacks; verbs arrive with a long context value.
 */
namespace nsoftware.core
{
	public interface IShellmenuEvents
	{
		void FireError(int errorCode,string description);

		void FireInvokeMenu(string verb,long context);

		void FireUpdateMenu(string verb,long context);
	}
}
