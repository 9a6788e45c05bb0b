/*
 * Event-argument classes carrying error details and per-file icon requests, filled through
 * internal fields within the assembly; handlers read them through getters, and Apply is the one
 * value they can write back.
 */
using System;

namespace callback.ZenteVan {
  #region ErrorEventArgs

  public class ShellOverlaysErrorEventArgs : EventArgs {
    internal String Charset;
    internal int _ErrorCode;
    internal String _Description;

    public int ErrorCode {
      get { return _ErrorCode; }
    }
    public String Description {
      get { return _Description; }
    }
  }

  #endregion

  #region UseIconEventArgs

  public class ShellOverlaysUseIconEventArgs : EventArgs {
    internal String Charset;
    internal int _IconNumber;
    internal String _FilePath;
    internal int _Attributes;
    internal bool _Apply;

    public int IconNumber {
      get { return _IconNumber; }
    }
    public String FilePath {
      get { return _FilePath; }
    }
    public int Attributes {
      get { return _Attributes; }
    }

    /// <summary>
    /// A handler's choice is stored in _Apply, where the object raising the event can read it.
    /// </summary>
    public bool Apply {
      get { return _Apply; }
      set {
        _Apply = value;
      }
    }
  }

  #endregion

}
