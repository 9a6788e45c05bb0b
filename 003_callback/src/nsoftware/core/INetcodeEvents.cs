/*
 * Callback contract for reporting an error code with text, and percentage progress.
 */
namespace nsoftware.core
{
	public interface INetcodeEvents
	{
		void FireError(int errorCode,string description);

		void FireProgress(int percentDone);
	}
}
