/*
 * Asks a handler for the tooltip text of one item. The handler answers by setting InfoTip.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderGetInfoTipEventArgs : EventArgs {
    internal string Charset;

    internal string _ItemId;
    internal string _InfoTip;

    public string ItemId {
      get {
        return this._ItemId;
      }
    }

    public string InfoTip {
      get {
        return this._InfoTip;
      }
      set {
        this._InfoTip = value;
      }
    }

  }
}
