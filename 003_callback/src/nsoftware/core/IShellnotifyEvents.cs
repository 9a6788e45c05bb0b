/*
 * Change notification callbacks, each passing the item as a byte-array PIDL plus a path string;
 * renames and the generic change also pass the new PIDL and path.
 */
namespace nsoftware.core
{
	public interface IShellnotifyEvents
	{
		void FireError(int errorCode,string description);

		void FireItemChanged(byte[] PIDL,string path,byte[] newPIDL,string newPath,int changes);

		void FireFileCreated(byte[] PIDL,string path);

		void FireFolderCreated(byte[] PIDL,string path);

		void FireFileDeleted(byte[] PIDL,string path);

		void FireFolderDeleted(byte[] PIDL,string path);

		void FireFileRenamed(byte[] PIDL,string path,byte[] newPIDL,string newPath);

		void FireFolderRenamed(byte[] PIDL,string path,byte[] newPIDL,string newPath);
	}
}
