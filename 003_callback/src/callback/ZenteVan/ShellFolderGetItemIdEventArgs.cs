/*
 * Asks a handler to resolve a DisplayName under the parent named by ParentId into an item id. The
 * handler answers through the settable ItemId and ResultCode.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderGetItemIdEventArgs : EventArgs {
    internal string Charset;

    internal string _ParentId;
    internal string _DisplayName;
    internal string _ItemId;
    internal int _ResultCode;

    public string ParentId {
      get {
        return this._ParentId;
      }
    }

    public string DisplayName {
      get {
        return this._DisplayName;
      }
    }

    public string ItemId {
      get {
        return this._ItemId;
      }
      set {
        this._ItemId = value;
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
