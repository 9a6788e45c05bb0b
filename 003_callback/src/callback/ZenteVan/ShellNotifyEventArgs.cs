using System;
using System.ComponentModel;
using nsoftware.core;

namespace callback.ZenteVan {
/// <summary>
/// Error data for ShellNotify. The fields are internal and read-only to handlers.
/// </summary>
public class ShellNotifyErrorEventArgs: EventArgs
{
	/// <summary>
	/// Charset is set by the raiser and is not exposed to handlers.
	/// </summary>
	internal string Charset;
	
	/// <summary>
	///	The OBSARIO Error code.
	/// </summary>
	/// <remarks>
	///	<para>.NET Framework applications can use the ErrorCode as an error code to throw a meaningful exception when required.</para>
	/// </remarks>
	internal int _ErrorCode;
	public int ErrorCode
	{
		get { return _ErrorCode; }
	}
	
	/// <summary>
	///	A detailed description of the error condition.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is the OBSARIO error message.</para>
	/// </remarks>
	internal string _Description;
	public string Description
	{
		get { return _Description; }
	}
}

/// <summary>
/// Data for a created file or folder. PIDL and Path describe the same item in two forms, and only
/// the first item is given.
/// </summary>
public class ShellNotifyFileCreatedEventArgs: EventArgs
{
	internal string Charset;
	
	/// <summary>
	///	A byte array that contains the PIDL of the first file or folder that was created.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a byte array that contains the PIDL of the first file or folder that was created.</para>
	///	<para>The Path parameter contains a human readable path to the file.</para>
	/// </remarks>
	internal byte[] _PIDL;
	/// <summary>
	/// The array is returned as is, so changes made by a handler are visible to other handlers of
	/// the same event.
	/// </summary>
	public byte[] PIDL
	{
		get { return _PIDL; }
	}
	
	/// <summary>
	///	A path that represents a file or folder that was created.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a path that represents a file or folder that was created.</para>
	///	<para>The PIDL parameter contains a PIDL that you may use alternatively.</para>
	/// </remarks>
	internal string _Path;
	public string Path
	{
		get { return _Path; }
	}
}

/// <summary>
/// Data for a deletion. Only the first deleted item is given, as a PIDL and as a path.
/// </summary>
public class ShellNotifyFileDeletedEventArgs: EventArgs
{
	internal string Charset;
	
	/// <summary>
	///	A byte array that contains the PIDL of the first file or folder that was deleted.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a byte array that contains the PIDL of the first file or folder that was deleted.</para>
	///	<para>The Path parameter contains a human readable path to the file.</para>
	/// </remarks>
	internal byte[] _PIDL;
	public byte[] PIDL
	{
		get { return _PIDL; }
	}
	
	/// <summary>
	///	A path that represents a file or folder that was deleted.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a path that represents a file or folder that was deleted.</para>
	///	<para>The PIDL parameter contains a PIDL that you may use alternatively.</para>
	/// </remarks>
	internal string _Path;
	public string Path
	{
		get { return _Path; }
	}
}

/// <summary>
/// Data for a rename or move. The old item is given in PIDL and Path, the new one in NewPIDL and
/// NewPath.
/// </summary>
public class ShellNotifyFileRenamedEventArgs: EventArgs
{
	internal string Charset;
	
	/// <summary>
	///	A byte array that contains the PIDL of the first file or folder that was renamed.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a byte array that contains the PIDL of the first file or folder that was renamed.</para>
	///	<para>The Path parameter contains a human readable path to the file.</para>
	/// </remarks>
	internal byte[] _PIDL;
	public byte[] PIDL
	{
		get { return _PIDL; }
	}
	
	/// <summary>
	///	A path that represents a file or folder that was renamed.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a path that represents a file or folder that was renamed.</para>
	///	<para>The PIDL parameter contains a PIDL that you may use alternatively.</para>
	/// </remarks>
	internal string _Path;
	public string Path
	{
		get { return _Path; }
	}
	
	/// <summary>
	///	A byte array that contains the PIDL of the item's new name.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a byte array that contains the PIDL of the item's new name or location.</para>
	///	<para>The Path parameter contains a human readable path to the file.</para>
	/// </remarks>
	internal byte[] _NewPIDL;
	public byte[] NewPIDL
	{
		get { return _NewPIDL; }
	}
	
	/// <summary>
	///	A path that represents a file or folder's new name or location.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a path that represents a file or folder's new name or location.</para>
	///	<para>The PIDL parameter contains a PIDL that you may use alternatively.</para>
	/// </remarks>
	internal string _NewPath;
	public string NewPath
	{
		get { return _NewPath; }
	}
}

/// <summary>
/// Data for a created folder, as a PIDL and as a path.
/// </summary>
public class ShellNotifyFolderCreatedEventArgs: EventArgs
{
	internal string Charset;
	
	/// <summary>
	///	A byte array that contains the PIDL of the folder that was created.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a byte array that contains the PIDL of the folder that was created.</para>
	///	<para>The Path parameter contains a human readable path to the file.</para>
	/// </remarks>
	internal byte[] _PIDL;
	public byte[] PIDL
	{
		get { return _PIDL; }
	}
	
	/// <summary>
	///	A path that represents a folder that was created.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a path that represents a folder that was created.</para>
	///	<para>The PIDL parameter contains a PIDL that you may use alternatively.</para>
	/// </remarks>
	internal string _Path;
	public string Path
	{
		get { return _Path; }
	}
}

/// <summary>
/// Data for a deleted folder, as a PIDL and as a path.
/// </summary>
public class ShellNotifyFolderDeletedEventArgs: EventArgs
{
	internal string Charset;
	
	/// <summary>
	///	A byte array that contains the PIDL of the folder that was deleted.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a byte array that contains the PIDL of the folder that was deleted.</para>
	///	<para>The Path parameter contains a human readable path to the file.</para>
	/// </remarks>
	internal byte[] _PIDL;
	public byte[] PIDL
	{
		get { return _PIDL; }
	}
	
	/// <summary>
	///	A path that represents a folder that was deleted.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a path that represents a folder that was deleted.</para>
	///	<para>The PIDL parameter contains a PIDL that you may use alternatively.</para>
	/// </remarks>
	internal string _Path;
	public string Path
	{
		get { return _Path; }
	}
}

/// <summary>
/// Data for a renamed or moved folder. The old location is given in PIDL and Path, the new one in
/// NewPIDL and NewPath.
/// </summary>
public class ShellNotifyFolderRenamedEventArgs: EventArgs
{
	internal string Charset;
	
	/// <summary>
	///	A byte array that contains the PIDL of the folder that was renamed.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a byte array that contains the PIDL of the folder that was renamed.</para>
	///	<para>The Path parameter contains a human readable path to the file.</para>
	/// </remarks>
	internal byte[] _PIDL;
	public byte[] PIDL
	{
		get { return _PIDL; }
	}
	
	/// <summary>
	///	A path that represents a folder that was renamed.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a path that represents a folder that was renamed.</para>
	///	<para>The PIDL parameter contains a PIDL that you may use alternatively.</para>
	/// </remarks>
	internal string _Path;
	public string Path
	{
		get { return _Path; }
	}
	
	/// <summary>
	///	A byte array that contains the PIDL of the folder's new name.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a byte array that contains the PIDL of the folder's new name or location.</para>
	///	<para>The Path parameter contains a human readable path to the file.</para>
	/// </remarks>
	internal byte[] _NewPIDL;
	public byte[] NewPIDL
	{
		get { return _NewPIDL; }
	}
	
	/// <summary>
	///	A path that represents a folder's new name or location.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a path that represents a folder's new name or location.</para>
	///	<para>The PIDL parameter contains a PIDL that you may use alternatively.</para>
	/// </remarks>
	internal string _NewPath;
	public string NewPath
	{
		get { return _NewPath; }
	}
}

/// <summary>
/// Data for a generic item change. The New fields apply when the change moves or renames the item.
/// </summary>
public class ShellNotifyItemChangedEventArgs: EventArgs
{
	internal string Charset;
	
	/// <summary>
	///	A byte array that contains the PIDL of the item that was changed.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a byte array that contains the PIDL of the item that was changed.</para>
	///	<para>The Path parameter contains a human readable path to the item.</para>
	/// </remarks>
	internal byte[] _PIDL;
	public byte[] PIDL
	{
		get { return _PIDL; }
	}
	
	/// <summary>
	///	A path that represents an item that was changed.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a path that represents an item that was changed.</para>
	///	<para>The PIDL parameter contains a PIDL that you may use alternatively.</para>
	/// </remarks>
	internal string _Path;
	public string Path
	{
		get { return _Path; }
	}
	
	/// <summary>
	///	A byte array that contains the PIDL of the item's new name or location.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a byte array that contains the PIDL of the item's new name or location.</para>
	///	<para>The NewPath parameter contains a human readable path to the item.</para>
	/// </remarks>
	internal byte[] _NewPIDL;
	public byte[] NewPIDL
	{
		get { return _NewPIDL; }
	}
	
	/// <summary>
	///	A path that represents an item's new name or location.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is a path that represents an item's new name or location.</para>
	///	<para>The NewPIDL parameter contains a PIDL that you may use alternatively.</para>
	/// </remarks>
	internal string _NewPath;
	public string NewPath
	{
		get { return _NewPath; }
	}
	
	/// <summary>
	///	A list of flags that indicate what attribute on the item changed.
	/// </summary>
	/// <remarks>
	///	<para>This parameter is one or more of the [!ShellNotifyChanges] values OR'ed together.</para>
	///	<para>You must read all of these flags, as there may be multiple simultaneous changes reflected in this parameter.</para>
	/// </remarks>
	internal int _Changes;
	/// <summary>
	/// Test each flag with a bitwise AND rather than comparing for equality, since several flags
	/// can be set at once.
	/// </summary>
	public int Changes
	{
		get { return _Changes; }
	}
}

}
