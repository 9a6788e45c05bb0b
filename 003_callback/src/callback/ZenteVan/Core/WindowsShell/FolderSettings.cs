using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using ShellN;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core.WindowsShell
{
    /// <summary>Provides control over the settings of a registered shell folder object.</summary>
    public class FolderSettings : ComServer
    {
	    /// <summary>Initializes a new instance of the <see cref="FolderSettings"/> class.</summary>
	    /// <param name="clsid">The CLSID of the object.</param>
	    public FolderSettings(Guid clsid) : base(clsid)
	    {
	    }

	    /// <summary>Gets all shell folder objects.</summary>
	    public static IEnumerable<FolderSettings> All
        {
		    // Keeps only the entries of ComServer.All whose runtime type is FolderSettings. Other
		    // COM server kinds are skipped, and an empty source gives an empty sequence.
		    get { return ComServer.All.OfType<FolderSettings>(); }
	    }

	    /// <summary>Gets a value indicating whether the WantsFORPARSING value is set for the shell folder.</summary>
	    public bool WantsFORPARSING
        {
		    get { return ShellFolderValueExists("WantsFORPARSING"); }
	    }

	    /// <summary>Gets a value indicating whether the WantsParseDisplayName value is set for the shell folder.</summary>
	    public bool WantsParseDisplayName
        {
		    get { return ShellFolderValueExists("WantsParseDisplayName"); }
	    }

	    /// <summary>Gets a value indicating whether the shell folder is pinned to the name space tree.</summary>
	    public bool IsPinnedToNameSpaceTree
        {
		    get
            {
			    // The ShellFolder value is checked first, and its presence alone counts as pinned.
			    // The class key property is read only when that value is absent.
			    if (ShellFolderValueExists("PinToNameSpaceTree"))
				    return true;
			    // A null subkey name opens the class ID key itself rather than the ShellFolder
			    // subkey. The property counts as set only when it is nonzero, and 0 is the
			    // fallback.
			    using (RegistryKey key = OpenClassIdKey(null, false))
				    return GetValue(key, "System.IsPinnedToNameSpaceTree", 0) != 0;
		    }
	    }

	    /// <summary>Gets a value indicating whether the UseDropHandler value is set for the shell folder.</summary>
	    public bool UseDropHandler
        {
		    get { return ShellFolderValueExists("UseDropHandler"); }
	    }

	    /// <summary>Gets a value indicating whether this shell folder instance uses thumbnails.</summary>
	    public bool EnableThumbnails
        {
		    get { return ShellFolderValueExists("EnableThumbnails"); }
	    }

	    /// <summary>Gets a value indicating whether the QueryForInfoTip value is set for the shell folder.</summary>
	    public bool QueryForInfoTip
        {
		    get { return ShellFolderValueExists("QueryForInfoTip"); }
	    }

	    /// <summary>Gets a value indicating whether the QueryForOverlay value is set for the shell folder.</summary>
	    public bool QueryForOverlay
        {
		    get { return ShellFolderValueExists("QueryForOverlay"); }
	    }

	    /// <summary>Gets a value indicating whether the HasNavigationEnum value is set for the shell folder.</summary>
	    public bool HasNavigationEnum
        {
		    get { return ShellFolderValueExists("HasNavigationEnum"); }
	    }

	    /// <summary>Gets a value indicating whether the WantsUniversalDelegate value is set for the shell folder.</summary>
	    public bool WantsUniversalDelegate
        {
		    get { return ShellFolderValueExists("WantsUniversalDelegate"); }
	    }

	    /// <summary>Gets a value indicating whether the HideFolderVerbs value is set for the shell folder.</summary>
	    public bool HideFolderVerbs
        {
		    get { return ShellFolderValueExists("HideFolderVerbs"); }
	    }

	    /// <summary>Gets a value indicating whether the HideAsDelete value is set for the shell folder.</summary>
	    public bool HideAsDelete
        {
		    get { return ShellFolderValueExists("HideAsDelete"); }
	    }

	    /// <summary>Gets a value indicating whether the HideAsDeletePerUser value is set for the shell folder.</summary>
	    public bool HideAsDeletePerUser
        {
		    get { return ShellFolderValueExists("HideAsDeletePerUser"); }
	    }

	    /// <summary>Gets a value indicating whether the HideOnDesktop value is set for the shell folder.</summary>
	    public bool HideOnDesktop
        {
		    get { return ShellFolderValueExists("HideOnDesktop"); }
	    }

	    /// <summary>Gets a value indicating whether the HideOnDesktopPerUser value is set for the shell folder.</summary>
	    public bool HideOnDesktopPerUser
        {
		    get { return ShellFolderValueExists("HideOnDesktopPerUser"); }
	    }

	    /// <summary>Gets the FolderValueFlags value of the shell folder, or 0 if it is not set.</summary>
	    public int FolderValueFlags
        {
		    get { return GetShellFolderInt32("FolderValueFlags"); }
	    }

	    /// <summary>Gets the CallForAttributes value of the shell folder, or 0 if it is not set.</summary>
	    public int CallForAttributes {
		    get { return GetShellFolderInt32("CallForAttributes"); }
	    }

	    /// <summary>Gets the RestrictedAttributes value of the shell folder, or 0 if it is not set.</summary>
	    public int RestrictedAttributes
        {
		    get { return GetShellFolderInt32("RestrictedAttributes"); }
	    }

	    /// <summary>Gets the default folder type ID, as specified by the standard FOLDERTYPEID GUIDs.</summary>
	    public string FolderType {
		    get { return GetShellFolderString("FolderType"); }
	    }

	    /// <summary>Gets the display name of this entry after resolving resources.</summary>
	    public override string ResolvedDisplayName
        {
		    get
            {
			    string displayName = base.ResolvedDisplayName;
			    Guid guid;
			    Guid.TryParse(displayName, out guid);
			    return displayName;
		    }
	    }

        RegistryKey OpenShellFolderKey()
        {
			return OpenClassIdKey("ShellFolder", false);
		}

        /// <summary>
        /// Only the presence of a value is tested, not its data, so a value set to 0 still counts
        /// as true. A missing ShellFolder key gives false.
        /// </summary>
        bool ShellFolderValueExists(string name)
        {
			using (RegistryKey key = OpenShellFolderKey())
				return (key == null) ? false : (key.GetValue(name) != null);
		}

	    /// <summary>
	    /// A missing key or a missing value both give 0, so callers cannot tell either case apart
	    /// from an explicit 0.
	    /// </summary>
	    int GetShellFolderInt32(string name)
        {
			using (RegistryKey key = OpenShellFolderKey()) {
				if (key == null)
					return 0;
				object valueData = key.GetValue(name);
				// Only data that comes back as int, such as a DWORD, is accepted. Strings, QWORDs
				// and binary data all give 0.
				return (valueData is int) ? (int)valueData : 0;
			}
		}

	    /// <summary>
	    /// Returns null when the key or value is missing, or when the data is not a string.
	    /// </summary>
	    string GetShellFolderString(string name)
        {
			using (RegistryKey key = OpenShellFolderKey()) {
				if (key == null)
					return null;
				string valueData = key.GetValue(name) as string;
				return (valueData != null) ? valueData : null;
			}
		}
    }

    /// <summary>Represents a folder shortcut, which wraps a link underneath.</summary>
    public class FolderShortcut : Link
    {
	    /// <summary>Initializes a new instance of the <see cref="FolderShortcut"/> class.</summary>
	    /// <param name="nativeObject">The native object to wrap.</param>
	    public FolderShortcut(object nativeObject = null) :
            base(nativeObject ?? new ShellUtilities.FolderShortcut()) { }

	    /// <summary>Removes a folder shortcut.</summary>
	    /// <param name="path">The path to the folder shortcut.</param>
	    /// <param name="throwOnError">True to throw on error; otherwise, false.</param>
	    /// <returns>An HRESULT.</returns>
        public static int Remove(string path, bool throwOnError = true)
        {
		    // Custom settings are removed first, and any nonzero HRESULT returns at once. In that
		    // case target.lnk is left in place.
		    int hr = ShellFolderCustomSettings.Remove(path, throwOnError);
		    if (hr != 0)
			    return hr;
		    // The shortcut's link lives in the folder as target.lnk, so it is deleted only after
		    // the settings step reports 0.
		    IOUtilities.FileDelete(Path.Combine(path, "target.lnk"), true, false);
		    return 0;
	    }

	    /// <summary>Loads a shortcut from the given path.</summary>
	    /// <param name="path">The path to the shortcut.</param>
	    /// <param name="throwOnError">True to throw on error; otherwise, false.</param>
	    /// <returns>A new <see cref="FolderShortcut"/>, <see langword="null"/> on error.</returns>
        public new static FolderShortcut Load(string path, bool throwOnError = true)
        {
		    // Null is rejected with an exception even when throwOnError is false.
		    if (path == null) throw new ArgumentNullException("path");
		    // A fresh folder shortcut object is created for every load, so no state is shared
		    // between loads.
		    IPersistFile f = (IPersistFile)new ShellUtilities.FolderShortcut();
		    // A nonzero HRESULT either throws or, when throwOnError is false, makes the method
		    // return null.
		    if (f.Load(path, STGM.STGM_DIRECT).ThrowOnError(throwOnError) != 0)
			    return null;
		    // The loaded object is wrapped directly, so the constructor does not create a new
		    // empty one.
		    return new FolderShortcut((IShellLinkW)f);
	    }
    }
}
