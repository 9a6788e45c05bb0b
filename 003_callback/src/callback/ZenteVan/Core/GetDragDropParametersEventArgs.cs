/*
 * Lets a handler adjust drag-drop parameters for a folder and event type. _changed records whether
 * either setter stored a different value, so a handler that leaves both values alone leaves it
 * false.
 */
using System;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class GetDragDropParametersEventArgs : EventArgs
    {
        private Boolean _streamsAreRealized;
        private Int32 _bufferSize;
        internal bool _changed;

        internal GetDragDropParametersEventArgs(ShellFolder folder, DragDropTargetEventType type)
        {
            Folder = folder;
            Type = type;
        }

        public ShellFolder Folder { get; }
        public DragDropTargetEventType Type { get; }
        
        public Boolean StreamsAreRealized
        {
            get => _streamsAreRealized;
            set
            {
                if (_streamsAreRealized == value)
                    return;
                _streamsAreRealized = value;
                _changed = true;
            }
        }

        public Int32 BufferSize
        {
            get => _bufferSize;
            set
            {
                // Assigning the current value returns early. Setting BufferSize to 0 on a new
                // instance leaves _changed false, while setting 4096 sets it, and it stays set.
                if (_bufferSize == value)
                    return;
                _bufferSize = value;
                _changed = true;
            }
        }

    }

}
