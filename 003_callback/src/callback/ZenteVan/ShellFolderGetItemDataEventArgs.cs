/*
 * Asks a handler for a slice of an item's content starting at byte offset Start. The handler fills
 * the fixed Buffer array and sets Length and ResultCode.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderGetItemDataEventArgs : EventArgs {
    internal string Charset;

    internal string _ItemId;
    internal long _Start;
    internal int _Length;
    internal byte[] _Buffer;
    internal int _ResultCode;

    public string ItemId {
      get {
        return this._ItemId;
      }
    }

    /// <summary>
    /// Start is a long, so offsets past int.MaxValue (about 2 GB) can be expressed, while Length
    /// stays an int.
    /// </summary>
    public long Start {
      get {
        return this._Start;
      }
    }

    public int Length {
      get {
        return this._Length;
      }
      set {
        this._Length = value;
      }
    }

    public byte[] Buffer {
      get {
        return this._Buffer;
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
