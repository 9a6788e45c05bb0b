/*
 * Reports that the menu verb named by Verb was chosen in the folder named by FolderId. Both values
 * are read-only.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderInvokeMenuEventArgs : EventArgs {
    internal string Charset;

    internal string _Verb;
    internal string _FolderId;

    public string Verb {
      get {
        return this._Verb;
      }
    }

    public string FolderId {
      get {
        return this._FolderId;
      }
    }

  }
}
