/*
 * Gathers the shared pieces of the component: named numeric and string constants, the exception
 * type for its errors, and a license check. ZenteVanException keeps the numeric error code from a
 * CoreException, strips CoreException wrappers from its inner exception, and serializes the code
 * alongside the base exception data. CheckLicense calls KeyCheck.CheckMachineKey. If that throws,
 * it shows a prompt, and if the user accepts, it builds a query string from the platform, a code
 * letter and node details, then passes it to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.ComponentModel;

using nsoftware.core;

namespace callback.ZenteVan {
  /// <summary>
  /// Groups values into sets by prefix. DROP_EFFECT_*, KEY_STATE_*, CHANGE_NOTIFY_*, UPDATE_TYPE_*,
  /// SFGAO_*, SHCONTF_* and most PDVF_* values are powers of two meant to be OR-ed together, while
  /// the DRAG_TYPE_*, PROP_TYPE_* and REFRESH_VIEW_* values are single choices.
  /// </summary>
  public class Constants {
    public const int DROP_EFFECT_NONE=0;
    public const int DROP_EFFECT_COPY=1;
    public const int DROP_EFFECT_MOVE=2;
    public const int DROP_EFFECT_LINK=4;
    /// <summary>
    /// The data format names are clipboard format names, compared as strings rather than as numeric
    /// ids.
    /// </summary>
    public const string DATA_FORMAT_CF_HDROP="CF_HDROP";
    public const string DATA_FORMAT_CF_BITMAP="CF_BITMAP";
    public const string DATA_FORMAT_CF_TEXT="CF_TEXT";
    public const string DATA_FORMAT_CF_UNICODETEXT="CF_UNICODETEXT";
    public const string DATA_FORMAT_CF_RTF="Rich Text Format";
    public const string DATA_FORMAT_CFSTR_SHELLIDLIST="Shell IDList Array";
    public const string DATA_FORMAT_CFSTR_FILENAMEA="FileName";
    public const string DATA_FORMAT_CFSTR_FILENAMEW="FileNameW";
    public const string DATA_FORMAT_CFSTR_INETURLA="UniformResourceLocator";
    public const string DATA_FORMAT_CFSTR_INETURLW="UniformResourceLocatorW";
    public const string DATA_FORMAT_CFSTR_FILEDESCRIPTORA="FileGroupDescriptor";
    public const string DATA_FORMAT_CFSTR_FILEDESCRIPTORW="FileGroupDescriptorW";
    public const int DRAG_TYPE_ENTER=0;
    public const int DRAG_TYPE_OVER=1;
    public const int DRAG_TYPE_LEAVE=2;
    public const int DRAG_TYPE_START=5;
    public const int KEY_STATE_MK_LBUTTON=1;
    public const int KEY_STATE_MK_RBUTTON=2;
    public const int KEY_STATE_MK_MBUTTON=16;
    public const int KEY_STATE_MK_SHIFT=4;
    public const int KEY_STATE_MK_CONTROL=8;
    public const int KEY_STATE_MK_ALT=32;
    public const string NS_LOCATION_NONE="";
    public const string NS_LOCATION_COMMONPLACES="CommonPlaces";
    public const string NS_LOCATION_CONTROLPANEL="ControlPanel";
    public const string NS_LOCATION_DESKTOP="Desktop";
    public const string NS_LOCATION_FONTS="FontsFolder";
    public const string NS_LOCATION_MYCOMPUTER="MyComputer";
    public const string NS_LOCATION_NETWORK_NEIGHBORHOOD="NetworkNeighborhood";
    public const string NS_LOCATION_ENTIRE_NETWORK="NetworkNeighborhood\\EntireNetwork";
    public const string NS_LOCATION_PRINTERS_AND_FAXES="PrintersAndFaxes";
    public const string NS_LOCATION_USERS_FILES="UsersFiles";
    public const string NS_LOCATION_USERS_LIBRARIES="UsersLibraries";
    public const int ICO_ALLFIELDS=1;
    public const int ICO_CANONICALONLY=2;
    public const int CHANGE_NOTIFY_RENAME=1;
    public const int CHANGE_NOTIFY_CREATE=2;
    public const int CHANGE_NOTIFY_DELETE=4;
    public const int CHANGE_NOTIFY_CREATE_FOLDER=8;
    public const int CHANGE_NOTIFY_DELETE_FOLDER=16;
    public const int CHANGE_NOTIFY_ATTRIBUTES=2048;
    public const int CHANGE_NOTIFY_UPDATE_FOLDER=4096;
    public const int CHANGE_NOTIFY_UPDATE=8192;
    public const int CHANGE_NOTIFY_RENAME_FOLDER=131072;
    /// <summary>
    /// Equals RENAME_FOLDER plus the five lowest flags: 131072 + (1 + 2 + 4 + 8 + 16) = 131103. It
    /// therefore leaves out ATTRIBUTES, UPDATE_FOLDER and UPDATE.
    /// </summary>
    public const int CHANGE_NOTIFY_DEFAULT=131103;
    public const int UPDATE_TYPE_CREATE=1;
    public const int UPDATE_TYPE_CHANGE=2;
    public const int UPDATE_TYPE_DELETE=4;
    public const int UPDATE_TYPE_ATTRIBUTES=8;
    public const int UPDATE_TYPE_RENAME=16;
    public const int CMF_DEFAULT=0;
    public const int CMF_HASSPLITBUTTON=2;
    public const int CMF_HIDELABEL=4;
    public const int CMF_ISSEPARATOR=8;
    public const int CMF_HASLUASHIELD=16;
    public const int CMF_TOGGLEABLE=256;
    public const int PROP_TYPE_BOOL=1;
    public const int PROP_TYPE_LONG=2;
    public const int PROP_TYPE_DATE=3;
    public const int PROP_TYPE_STRING=4;
    public const int PROP_TYPE_ICON=5;
    public const int REFRESH_VIEW_NO_REFRESH=0;
    public const int REFRESH_VIEW_ITEM=1;
    public const int REFRESH_VIEW_CHILDREN=2;
    public const int REFRESH_VIEW_GRANDCHILDREN=3;
    /// <summary>
    /// The SFGAO values are long rather than int because the highest flag, 2147483648, exceeds
    /// int.MaxValue.
    /// </summary>
    public const long SFGAO_CANCOPY=1;
    public const long SFGAO_CANMOVE=2;
    public const long SFGAO_CANLINK=4;
    public const long SFGAO_STORAGE=8;
    public const long SFGAO_CANRENAME=16;
    public const long SFGAO_CANDELETE=32;
    public const long SFGAO_HASPROPSHEET=64;
    public const long SFGAO_DROPTARGET=256;
    public const long SFGAO_PLACEHOLDER=2048;
    public const long SFGAO_SYSTEM=4096;
    public const long SFGAO_ENCRYPTED=8192;
    public const long SFGAO_ISSLOW=16384;
    public const long SFGAO_GHOSTED=32768;
    public const long SFGAO_LINK=65536;
    public const long SFGAO_SHARE=131072;
    public const long SFGAO_READONLY=262144;
    public const long SFGAO_HIDDEN=524288;
    public const long SFGAO_NONENUMERATED=1048576;
    public const long SFGAO_NEWCONTENT=2097152;
    public const long SFGAO_STREAM=4194304;
    public const long SFGAO_STORAGEANCESTOR=8388608;
    public const long SFGAO_VALIDATE=16777216;
    public const long SFGAO_REMOVABLE=33554432;
    public const long SFGAO_COMPRESSED=67108864;
    public const long SFGAO_BROWSABLE=134217728;
    public const long SFGAO_FILESYSANCESTOR=268435456;
    public const long SFGAO_FOLDER=536870912;
    public const long SFGAO_FILESYSTEM=1073741824;
    public const long SFGAO_HASSUBFOLDER=2147483648;
    /// <summary>
    /// Sums six flags: HASSUBFOLDER 2147483648 + FOLDER 536870912 + STORAGEANCESTOR 8388608 +
    /// STREAM 4194304 + DROPTARGET 256 + STORAGE 8 = 2696937736.
    /// </summary>
    public const long SFGAO_DEFAULT_ROOT=2696937736;
    public const int SHCONTF_FOLDERS=32;
    public const int SHCONTF_NONFOLDERS=64;
    public const int SHCONTF_INCLUDEHIDDEN=128;
    public const int SHCONTF_INCLUDESUPERHIDDEN=65536;
    /// <summary>
    /// The values 1 to 3 name a column's data type, and the larger values are flag bits added on
    /// top. For example, a string column shown by default is 1 | 16 = 17.
    /// </summary>
    public const int SHCOLSTATE_TYPE_STR=1;
    public const int SHCOLSTATE_TYPE_INT=2;
    public const int SHCOLSTATE_TYPE_DATE=3;
    public const int SHCOLSTATE_ONBYDEFAULT=16;
    public const int SHCOLSTATE_SLOW=32;
    public const int SHCOLSTATE_HIDDEN=256;
    public const int SHCOLSTATE_NOSORTBYFOLDERNESS=2048;
    public const int SHCOLSTATE_FIXED_WIDTH=4096;
    public const int SHCOLSTATE_NODPISCALE=8192;
    public const int SHCOLSTATE_FIXED_RATIO=16384;
    public const int SHCOLSTATE_NO_GROUPBY=262144;
    public const int PDVF_CENTERALIGN=1;
    public const int PDVF_RIGHTALIGN=2;
    public const int PDVF_BEGINNEWGROUP=4;
    public const int PDVF_FILLAREA=8;
    public const int PDVF_HIDELABEL=512;
    public const int PDVF_CANWRAP=4096;
    /// <summary>
    /// Error codes that a ZenteVanException can carry in its Code property.
    /// </summary>
    public const int ZENTEVAN_ERR_FILE_NOT_FOUND=2;
    public const int ZENTEVAN_ERR_CANT_LOAD_PROXY=20;
    public const int ZENTEVAN_ERR_PROXY_VERSION_MISMATCH=28;
    public const int ZENTEVAN_ERR_STREAM_EOF=38;
    public const int ZENTEVAN_ERR_NOT_INSTALLED=55;
    public const int ZENTEVAN_ERR_INSTALL_FAILED=56;
    public const int ZENTEVAN_ERR_UNINSTALL_FAILED=57;
    public const int ZENTEVAN_ERR_INIT_FAILED=58;
    public const int ZENTEVAN_ERR_PROXY_NAME_MISMATCH=59;
    public const int ZENTEVAN_ERR_CANT_WRITE_TO_REGISTRY=60;
    public const int ZENTEVAN_ERR_ALREADY_STARTED=61;
    public const int ZENTEVAN_ERR_MENU_ITEM_ALREADY_REG=62;
    public const int ZENTEVAN_ERR_MENU_ITEM_NOT_REG=63;
    public const int ZENTEVAN_ERR_PARENT_MENU_ITEM_NOT_FOUND=64;
    public const int ZENTEVAN_ERR_PARENT_MENU_ITEM_IS_SUBITEM=65;
    public const int ZENTEVAN_ERR_MENU_ITEM_IS_PARENT=66;
    public const int ZENTEVAN_ERR_INVALID_PARAMETER=87;
    public const int ZENTEVAN_ERR_INSUFFICIENT_BUFFER=122;
  }

  /// <summary>
  /// The exception that is thrown when a %ZenteVan error occurs.
  /// </summary>
  [Serializable()] public class ZenteVanException : System.SystemException {

    /// <summary>
    /// Stays -1 unless a constructor is given a code or a CoreException to take it from.
    /// </summary>
    private int code = -1;

    /// <summary>
    /// Restores the code stored under the key "code". That key must match the one GetObjectData
    /// writes, or deserialization fails.
    /// </summary>
    protected ZenteVanException(SerializationInfo si, StreamingContext sc) : base(si, sc) {
      code = (int) si.GetValue("code", typeof(int));
    }

    /// <summary>
    /// Adds the code to the base exception data, so a serialized copy keeps the same Code as the
    /// original.
    /// </summary>
    [System.Security.SecurityCritical]
    public override void GetObjectData(SerializationInfo info, StreamingContext context) {
      base.GetObjectData(info, context);
      info.AddValue("code", code);
    }

    /// <summary>
    /// Walks down InnerException while the current exception is a CoreException, returning the
    /// first other exception, or null if the chain ends. For example, a CoreException wrapping an
    /// IOException yields the IOException.
    /// </summary>
    private static Exception GetOriginalException(Exception e) {
      while (e != null && e is nsoftware.core.CoreException) {
        e = e.InnerException;
      }
      return e;
    }

    public ZenteVanException() : base() {}
    public ZenteVanException(string msg) : this(msg, null, "") {}
    public ZenteVanException(string msg, string ctl) : this(msg, null, ctl) {}
    /// <summary>
    /// Both coded constructors chain first and then assign the code, overriding the -1 default.
    /// </summary>
    public ZenteVanException(int code, string msg) : this(msg, null, "") {
      this.code = code;
    }
    public ZenteVanException(int code, string msg, string ctl) : this(msg, null, ctl) {
      this.code = code;
    }

    /// <summary>
    /// Uses the CoreException's own message as this exception's message and takes its code through
    /// the general constructor below.
    /// </summary>
    internal ZenteVanException(nsoftware.core.CoreException e) : this(e.GetMessage(), e, "") {}
    internal ZenteVanException(nsoftware.core.CoreException e, string ctl) : this(e.GetMessage(), e, ctl) {}

    public ZenteVanException(string msg, Exception e) : this(msg, e, "") {}
    /// <summary>
    /// Every constructor except the parameterless and serialization ones ends here. The inner
    /// exception is the unwrapped one, while the code comes from the outermost CoreException passed
    /// in. Any other exception type leaves the code unchanged.
    /// </summary>
    public ZenteVanException(string msg, Exception e, string ctl) : base(msg, GetOriginalException(e)) {
      if (e != null && e is nsoftware.core.CoreException) {
        code = ((nsoftware.core.CoreException) e).GetCode();
      }
      // Source is set to ctl, which the shorter overloads pass as an empty string.
      this.Source = ctl;
    }

    public int Code {
      get { return code; }
    }

  }

  /// <summary>
  /// Hides the class from COM, from designer property grids and from editor member lists.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(false)]
  [System.ComponentModel.Browsable(false)]
  [System.ComponentModel.EditorBrowsable(EditorBrowsableState.Never)]
  public class ZenteVan  {
    /// <summary>
    /// Runs the machine key check and reports a failure only through a prompt. The failure is not
    /// rethrown, so callers cannot tell from this method whether the check passed.
    /// </summary>
    public static void CheckLicense(string plat) {
      int code = 0;
      string licenseNode = null;
      try {
        // Marks the .NET Standard mode only for the exact value "nugetcore". A null plat throws
        // here, inside the try, so it ends in the same prompt as a failed check.
        KeyCheck.IsNetStandard = plat.Equals("nugetcore");
        // code and licenseNode are passed by ref, so whatever the check stores before throwing is
        // still available to the catch block.
        KeyCheck.CheckMachineKey(0, null, ref code, ref licenseNode, false);
      } catch (Exception) {
        // Turns the numeric code into a letter: 0 gives 'A' and 2 gives 'C'. If the check threw
        // before setting a code, the letter is 'A'.
        char c = (char)('A' + code);
        // Only an OK answer continues; cancelling the prompt just returns.
        if ((DialogResult)KeyCheck.ShowMessage("A valid license must be installed before using this product. Click OK below to visit our site and obtain trial keys. [Code " + c + ": NodeId: " + KeyCheckCore.LIC_GETNODEID() + "]", "OBSARIO Shell 2024 .NET Edition", MessageBoxButtons.OKCancel) == DialogResult.OK) {
          string link = "http://licensing.example/lic/?prod=" + KeyCheck.PROD;
          // Adds the platform parameter only when plat is neither null nor empty.
          if (!String.IsNullOrEmpty(plat)) {
            link += "&a=" + plat;
          }
          // licenseNode may still be null here; string concatenation treats null as empty, so the
          // sno parameter is then blank.
          link += "&code=" + c + "&bld=9302&nodeid=" + KeyCheckCore.LIC_GETNODEID() + "&sno=" + licenseNode;
          // The built string is handed straight to Process.Start for the system to open.
          Process.Start(link);
        }
      }
    }
  }
}
