/*
 * Asks a handler to merge items into a folder's menu. It passes the task, the folder, the verbs
 * already present and flags, all read-only, and lets the handler set ResultCode.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderMergeMenuEventArgs : EventArgs {
    internal string Charset;

    internal int _TaskId;
    internal string _FolderId;
    internal string _ExistingVerbs;
    internal int _Flags;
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
