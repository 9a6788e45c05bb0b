/*
 * Describes a request to delete one item, named by ItemId, with a read-only Recycle flag.
 * ResultCode is the only property a handler can change.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderDeleteItemEventArgs : EventArgs {
    internal string Charset;

    internal string _ItemId;
    internal bool _Recycle;
    internal int _ResultCode;

    public string ItemId {
      get {
        return this._ItemId;
      }
    }

    public bool Recycle {
      get {
        return this._Recycle;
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
