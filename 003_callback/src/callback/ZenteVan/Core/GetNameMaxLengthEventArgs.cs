/*
 * Asks a handler for the maximum name length for a folder and name. Item receives the folder
 * itself and MaxLength starts at 0. _changed turns true only when a different length is assigned.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class GetNameMaxLengthEventArgs : EventArgs
    {
        internal bool _changed;
        private Int32 _maxLength;

        internal GetNameMaxLengthEventArgs(ShellFolder folder, String name)
        {
            Item = folder;
            Name = name;
        }

        public ShellItem Item { get; }
        public String Name { get; }
        
        public Int32 MaxLength
        {
            get => _maxLength;
            set
            {
                if (_maxLength == value)
                    return;
                _maxLength = value;
                _changed = true;
            }
        }

    }

}
