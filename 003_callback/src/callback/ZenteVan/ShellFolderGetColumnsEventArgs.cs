/*
 * Asks a handler for the columns of the folder named by FolderId within the task named by TaskId.
 * ResultCode is the only writable value.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderGetColumnsEventArgs : EventArgs {
    internal string Charset;

    internal int _TaskId;
    internal string _FolderId;
    internal int _ResultCode;

    public int TaskId {
      get {
        return this._TaskId;
      }
    }

    public string FolderId {
      get {
        return this._FolderId;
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
