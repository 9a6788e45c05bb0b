/*
 * Collects what a handler wants placed in a data object for the selected items. Id lists go into
 * DataObjects through the AddDataObject overloads, and raw format bytes go into Formats through
 * IDataObjectFormats. DontUseDefaultDataObjects is a flag the handler can set.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

#nullable enable

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class GetDataObjectEventArgs : EventArgs, IDataObjectFormats
    {
        private readonly List<ShellItemIdList> _dataObjects;
        private readonly Dictionary<int, byte[]?> _formats;

        internal GetDataObjectEventArgs(ShellFolder folder, List<ShellItem> items, IntPtr hwnd)
        {
            Folder = folder;
            Items = items;
            _dataObjects = new List<ShellItemIdList>();
            _formats = new Dictionary<int, byte[]?>();
            Hwnd = hwnd;
        }

        public ShellFolder Folder { get; }
        public IReadOnlyList<ShellItem> Items { get; }
        public IntPtr Hwnd { get; }
        public IReadOnlyList<ShellItemIdList> DataObjects => _dataObjects;
        public IReadOnlyDictionary<int, byte[]?> Formats => _formats;
        public bool DontUseDefaultDataObjects { get; set; }

        /// <summary>
        /// A null sequence is ignored and null entries are skipped. Each remaining item goes
        /// through the validating single-item overload.
        /// </summary>
        public void AddDataObjects(IEnumerable<IWithIdList?> items)
        {
            if (items is null)
                return;

            foreach (var item in items)
                if (item is not null)
                    AddDataObject(item);
        }

        public void AddDataObject(IWithIdList item)
        {
            if (item is null)
                throw new ArgumentNullException(nameof(item));
            AddDataObject(item.IdList);
        }

        public void AddDataObject(ShellItemIdList idList)
        {
            if (idList == null)
                throw new ArgumentNullException(nameof(idList));

            // All id lists must share one parent, and the first one added fixes it. For example,
            // after adding an item under folder A, adding one under folder B throws
            // ArgumentException and leaves the list unchanged.
            if (_dataObjects.Count > 0 && _dataObjects[0].Parent != idList.Parent)
                throw new ArgumentException(null, nameof(idList));

            _dataObjects.Add(idList);
        }

        /// <summary>
        /// A later call with the same format replaces the earlier bytes.
        /// </summary>
        void IDataObjectFormats.SetFormat(Int32 format, Byte[]? bytes) => _formats[format] = bytes;

    }

}
