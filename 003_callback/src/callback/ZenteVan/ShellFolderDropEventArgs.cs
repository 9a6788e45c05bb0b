/*
 * Describes a drop onto the item named by TargetId, within the task named by TaskId. Unlike the
 * drag arguments, Formats is read-only here, so a handler can change only Effects and ResultCode.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderDropEventArgs : EventArgs {
    internal string Charset;

    internal int _TaskId;
    internal string _TargetId;
    internal int _KeyState;
    internal int _Effects;
    internal string _Formats;
    internal int _ResultCode;

    public int TaskId {
      get {
        return this._TaskId;
      }
    }

    public string TargetId {
      get {
        return this._TargetId;
      }
    }

    public int KeyState {
      get {
        return this._KeyState;
      }
    }

    /// <summary>
    /// Effects combines DROP_EFFECT_* bits; for example, copy or move is 1 | 2 = 3, and 0 means no
    /// effect.
    /// </summary>
    public int Effects {
      get {
        return this._Effects;
      }
      set {
        this._Effects = value;
      }
    }

    public string Formats {
      get {
        return this._Formats;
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
