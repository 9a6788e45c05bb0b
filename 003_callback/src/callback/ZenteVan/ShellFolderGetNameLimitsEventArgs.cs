/*
 * Asks a handler for naming limits in the folder named by FolderId. The handler sets MaxLength and
 * the strings of allowed and disallowed characters.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderGetNameLimitsEventArgs : EventArgs {
    internal string Charset;

    internal string _FolderId;
    internal int _MaxLength;
    internal string _AllowedChars;
    internal string _DisallowedChars;

    public string FolderId {
      get {
        return this._FolderId;
      }
    }

    public int MaxLength {
      get {
        return this._MaxLength;
      }
      set {
        this._MaxLength = value;
      }
    }

    public string AllowedChars {
      get {
        return this._AllowedChars;
      }
      set {
        this._AllowedChars = value;
      }
    }

    public string DisallowedChars {
      get {
        return this._DisallowedChars;
      }
      set {
        this._DisallowedChars = value;
      }
    }

  }
}
