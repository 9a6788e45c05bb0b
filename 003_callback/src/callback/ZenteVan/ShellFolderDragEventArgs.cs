/*
 * Describes one drag step over a target item within the task named by TaskId. DragType and
 * KeyState are read-only. A handler can rewrite Effects, Formats and ResultCode.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderDragEventArgs : EventArgs {
    internal string Charset;

    internal int _TaskId;
    internal string _TargetId;
    internal int _DragType;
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

    /// <summary>
    /// Holds one of the DRAG_TYPE_* codes (enter 0, over 1, leave 2, start 5). These are distinct
    /// values, not bit flags, so compare with == rather than masking.
    /// </summary>
    public int DragType {
      get {
        return this._DragType;
      }
    }

    /// <summary>
    /// A bitmask of KEY_STATE_MK_* values; for example, the left button with Ctrl held gives 1 | 8
    /// = 9.
    /// </summary>
    public int KeyState {
      get {
        return this._KeyState;
      }
    }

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
      set {
        this._Formats = value;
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
