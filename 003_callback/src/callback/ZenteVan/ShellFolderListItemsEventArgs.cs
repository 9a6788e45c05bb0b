/*
 * Asks a handler to list the children of the item named by ParentId within the task named by
 * TaskId. ResultCode is the only writable value.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderListItemsEventArgs : EventArgs {
    internal string Charset;

    internal int _TaskId;
    internal string _ParentId;
    internal int _Flags;
    internal int _ResultCode;

    public int TaskId {
      get {
        return this._TaskId;
      }
    }

    public string ParentId {
      get {
        return this._ParentId;
      }
    }

    /// <summary>
    /// Flags combines SHCONTF_* bits; for example, folders and non-folders together give 32 | 64 =
    /// 96.
    /// </summary>
    public int Flags {
      get {
        return this._Flags;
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
