/*
 * Holds a read-only error code and its text description for a handler to inspect.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderErrorEventArgs : EventArgs {
    internal string Charset;

    internal int _ErrorCode;
    internal string _Description;

    public int ErrorCode {
      get {
        return this._ErrorCode;
      }
    }

    public string Description {
      get {
        return this._Description;
      }
    }

  }
}
