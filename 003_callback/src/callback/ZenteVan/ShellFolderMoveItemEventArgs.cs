/*
 * Describes moving the item named by ItemId to a destination. The destination is given three ways:
 * an id, a path and a PIDL byte array. All three are read-only, so only ResultCode goes back.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderMoveItemEventArgs : EventArgs {
    internal string Charset;

    internal string _ItemId;
    internal string _DestId;
    internal string _DestPath;
    internal byte[] _DestPIDL;
    internal int _ResultCode;

    public string ItemId {
      get {
        return this._ItemId;
      }
    }

    public string DestId {
      get {
        return this._DestId;
      }
    }

    public string DestPath {
      get {
        return this._DestPath;
      }
    }

    public byte[] DestPIDL {
      get {
        return this._DestPIDL;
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
