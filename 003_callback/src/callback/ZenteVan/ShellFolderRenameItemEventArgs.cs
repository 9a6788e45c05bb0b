/*
 * Describes renaming the item named by ItemId to NewName. ResultCode is the only writable value.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderRenameItemEventArgs : EventArgs {
    internal string Charset;

    internal string _ItemId;
    internal string _NewName;
    internal int _ResultCode;

    public string ItemId {
      get {
        return this._ItemId;
      }
    }

    public string NewName {
      get {
        return this._NewName;
      }
    }

    public int ResultCode {
      get {
        return this._ResultCode;
      }
      set {
        this._ResultCode = value;
      }
    }

  }
}
