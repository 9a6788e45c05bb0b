/*
 * apply is an array so the handler can pass a bool back.
 */
namespace nsoftware.core
{
	public interface IShelloverlaysEvents
	{
		void FireError(int errorCode,string description);

		void FireUseIcon(int iconNumber,string path,int attributes,bool[] apply);
	}
}
