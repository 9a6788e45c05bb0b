/*
 * Lets a handler view and edit the column list for a folder. SetVisibleColumn updates or appends
 * columns, and RemoveVisibleColumn marks or drops them. The IsNew, IsDeleted and HasChanged flags
 * on each column feed HasChanged and Reset. The list passed in is held and edited directly, so
 * changes show up in the caller's list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

#nullable enable

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class ManageColumnsEventArgs : EventArgs
    {
        private readonly List<ShellColumn> _columns;

        internal ManageColumnsEventArgs(ManageColumnsEventType type, ShellFolder folder, List<ShellColumn> columns)
        {
            Type = type;
            Folder = folder;
            _columns = columns;
        }

        /// <summary>
        /// Reset is narrower than HasChanged. A column with only HasChanged set makes HasChanged
        /// true but not Reset, while any added or deleted column makes both true.
        /// </summary>
        internal bool HasChanged => _columns.Any(c => c.IsDeleted || c.HasChanged || c.IsNew);
        internal bool Reset => _columns.Any(c => c.IsDeleted || c.IsNew);
        public ManageColumnsEventType Type { get; }
        public ShellFolder Folder { get; }
        public IReadOnlyList<ShellColumn> Columns => _columns;
        public Int32 HResult { get; set; }

        public ShellColumn? GetColumn(PropertyKey key)
        {
            // Matches by PropertyKey equality and returns the first hit, or null.
            return _columns.FirstOrDefault(c => c.PropertyKey == key);
        }

       public void SetVisibleColumn(ShellColumn column)
        {
            if (column is null)
                throw new ArgumentNullException(nameof(column));

            // When the key is already present, its settings are copied onto the existing column,
            // which is undeleted, and the passed column is not added. The passed column's IsNew
            // and IsDeleted flags are cleared.
            var prev = GetColumn(column.PropertyKey);
            if (prev is not null)
            {
                prev.IsDeleted = false;
                prev.DefaultWidth = column.DefaultWidth;
                prev.IdealWidth = column.IdealWidth;
                prev.State = column.State;
                prev.Width = column.Width;
                prev.Name = column.Name;
                column.IsDeleted = false;
                column.IsNew = false;
                return;
            }

            // A new column is added as IsNew with HasChanged cleared, so it counts toward both
            // HasChanged and Reset.
            column.IsNew = true;
            column.IsDeleted = false;
            column.HasChanged = false;
            _columns.Add(column);
        }

        /// <summary>
        /// Returns false when the key is absent. A column that had only just been added is taken out
        /// of Columns; an existing one stays in Columns marked deleted.
        /// </summary>
        public Boolean RemoveVisibleColumn(PropertyKey key)
        {
            var column = GetColumn(key);
            if (column is null)
                return false;
            
            if (column.IsNew)
            {
                column.IsDeleted = false;
            }
            else
            {
                column.IsDeleted = true;
            };

            column.HasChanged = false;
            column.IsNew = false;
            return column.IsDeleted || _columns.Remove(column);
        }

    }

}
