/*
 * Asks a handler for an info bar for the folder named by FolderId. The handler answers through the
 * settable InfoBarId and Text properties.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderGetInfoBarEventArgs : EventArgs {
    internal string Charset;

    internal string _FolderId;
    internal string _InfoBarId;
    internal string _Text;

    public string FolderId {
      get {
        return this._FolderId;
      }
    }

    public string InfoBarId {
      get {
        return this._InfoBarId;
      }
      set {
        this._InfoBarId = value;
      }
    }

    public string Text {
      get {
        return this._Text;
      }
      set {
        this._Text = value;
      }
    }

  }
}
