/*
 * Asks a handler for the properties of the item named by ItemId within the task named by TaskId.
 * ResultCode is the only writable value.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderGetPropertiesEventArgs : EventArgs {
    internal string Charset;

    internal int _TaskId;
    internal string _ItemId;
    internal int _ResultCode;

    public int TaskId {
      get {
        return this._TaskId;
      }
    }

    public string ItemId {
      get {
        return this._ItemId;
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
