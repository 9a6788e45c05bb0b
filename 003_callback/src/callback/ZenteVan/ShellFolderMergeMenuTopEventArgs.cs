/*
 * Asks a handler to add items at the top of a folder's menu. Besides ResultCode, the handler can
 * set ShowNewMenu, which makes this the only merge-menu argument type with a second writable
 * value.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderMergeMenuTopEventArgs : EventArgs {
    internal string Charset;

    internal int _TaskId;
    internal string _FolderId;
    internal string _ExistingVerbs;
    internal int _Flags;
    internal bool _ShowNewMenu;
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

    public string ExistingVerbs {
      get {
        return this._ExistingVerbs;
      }
    }

    public int Flags {
      get {
        return this._Flags;
      }
    }

    public bool ShowNewMenu {
      get {
        return this._ShowNewMenu;
      }
      set {
        this._ShowNewMenu = value;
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
