/*
 * Asks a handler to describe one item. Only ItemId is read-only. Attributes, Size, DisplayName,
 * FileSystemPath, IconPath, IconIndex and ResultCode are all settable, so the handler fills in
 * whichever it knows.
 */
using System;

using nsoftware.core;

namespace callback.ZenteVan {
  public class ShellFolderGetItemInfoEventArgs : EventArgs {
    internal string Charset;

    internal string _ItemId;
    internal long _Attributes;
    internal long _Size;
    internal string _DisplayName;
    internal string _FileSystemPath;
    internal string _IconPath;
    internal int _IconIndex;
    internal int _ResultCode;

    public string ItemId {
      get {
        return this._ItemId;
      }
    }

    /// <summary>
    /// Attributes is a long because it carries SFGAO_* bits, and SFGAO_HASSUBFOLDER is 2147483648,
    /// one past int.MaxValue, so it would not fit in an int. For example, a folder with subfolders
    /// is 536870912 | 2147483648 = 2684354560.
    /// </summary>
    public long Attributes {
      get {
        return this._Attributes;
      }
      set {
        this._Attributes = value;
      }
    }

    public long Size {
      get {
        return this._Size;
      }
      set {
        this._Size = value;
      }
    }

    public string DisplayName {
      get {
        return this._DisplayName;
      }
      set {
        this._DisplayName = value;
      }
    }

    public string FileSystemPath {
      get {
        return this._FileSystemPath;
      }
      set {
        this._FileSystemPath = value;
      }
    }

    public string IconPath {
      get {
        return this._IconPath;
      }
      set {
        this._IconPath = value;
      }
    }

    public int IconIndex {
      get {
        return this._IconIndex;
      }
      set {
        this._IconIndex = value;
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
