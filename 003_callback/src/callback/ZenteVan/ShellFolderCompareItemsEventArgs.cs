/*
 * Carries one comparison between two items to a handler. Item1Id, Item2Id, the column
 * (ColumnFormatId plus ColumnPropertyId) and Options are read-only. Handled and Result are the
 * only values a handler can set. The backing fields are internal, so only code in the same
 * assembly can fill them in.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderCompareItemsEventArgs : EventArgs {
    internal string Charset;

    internal string _Item1Id;
    internal string _Item2Id;
    internal string _ColumnFormatId;
    internal int _ColumnPropertyId;
    internal int _Options;
    internal bool _Handled;
    internal int _Result;

    public string Item1Id {
      get {
        return this._Item1Id;
      }
    }

    public string Item2Id {
      get {
        return this._Item2Id;
      }
    }

    public string ColumnFormatId {
      get {
        return this._ColumnFormatId;
      }
    }

    public int ColumnPropertyId {
      get {
        return this._ColumnPropertyId;
      }
    }

    public int Options {
      get {
        return this._Options;
      }
    }

    public bool Handled {
      get {
        return this._Handled;
      }
      set {
        this._Handled = value;
      }
    }

    public int Result {
      get {
        return this._Result;
      }
      set {
        this._Result = value;
      }
    }

  }
}
