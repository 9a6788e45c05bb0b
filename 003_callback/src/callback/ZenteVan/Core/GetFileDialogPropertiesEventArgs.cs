/*
 * Lets a handler narrow which file dialog event properties apply to a folder and event type.
 * Properties starts at All, and _changed is set only when a different value is assigned.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class GetFileDialogPropertiesEventArgs : EventArgs
    {
        internal bool _changed;
        private FileDialogEventProperties _properties;

        internal GetFileDialogPropertiesEventArgs(ShellFolder folder, FileDialogEventType type)
        {
            Folder = folder;
            Type = type;
            _properties = FileDialogEventProperties.All;
        }

        public ShellFolder Folder { get; }
        public FileDialogEventType Type { get; }
        
        public FileDialogEventProperties Properties
        {
            get => _properties;
            set
            {
                // Reassigning All, or any value equal to the current one, leaves _changed false.
                if (_properties == value)
                    return;
                _properties = value;
                _changed = true;
            }
        }

    }

}
