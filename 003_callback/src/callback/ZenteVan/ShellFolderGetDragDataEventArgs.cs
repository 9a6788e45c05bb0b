/*
 * Asks a handler for drag data in one numeric format for the task named by TaskId. Buffer has no
 * setter, so a handler cannot swap the array. It can only write into the array it is given and
 * then set BytesToRead and ResultCode.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderGetDragDataEventArgs : EventArgs {
    internal string Charset;

    internal int _TaskId;
    internal int _Format;
    internal byte[] _Buffer;
    internal int _BytesToRead;
    internal int _ResultCode;

    public int TaskId {
      get {
        return this._TaskId;
      }
    }

    public int Format {
      get {
        return this._Format;
      }
    }

    public byte[] Buffer {
      get {
        return this._Buffer;
      }
    }

    public int BytesToRead {
      get {
        return this._BytesToRead;
      }
      set {
        this._BytesToRead = value;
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
