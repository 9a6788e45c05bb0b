/*
 * Describes one drag-and-drop target event. The event type, the item under the pointer,
 * coordinates, key state and allowed effects come in, and a handler answers through Effect and
 * HResult. Extra formats go into _formats through IDataObjectFormats, but only while no
 * OnDemandDataObject is attached. Setting that property also hands the object to DataObject.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsShell;

#nullable enable

namespace callback.ZenteVan.Core
{

    [ComVisible(true)]
    public sealed class DragDropTargetEventArgs : EventArgs, IDataObjectFormats
    {
        private OnDemandDataObject? _onDemandDataObject;
        internal readonly Dictionary<int, byte[]?> _formats = new();

        internal DragDropTargetEventArgs(DragDropTargetEventType type, ShellItem? item)
        {
            Type = type;
            Item = item;
            DataObject = new ShellDataObject();
        }

        //note: must be int64
        public Int64 Cookie { get; internal set; }
        public DragDropTargetEventType Type { get; }
        public ShellItem? Item { get; }
        public ShellDataObject DataObject { get; }

        public OnDemandDataObject? OnDemandDataObject
        {
            get => _onDemandDataObject;
            internal set
            {
                // Both fields are written together, so DataObject always refers to the same
                // on-demand object as this property, including when it is set back to null.
                _onDemandDataObject = value;
                DataObject._onDemandDataObject = value;
            }
        }

        public Int32 KeyState { get; internal set; }
        public Boolean StreamsAreRealized { get; internal set; }
        public Int32 BufferSize { get; internal set; }
        public Int32 X { get; internal set; }
        public Int32 Y { get; internal set; }
        public DragDropEffects AllowedEffect { get; internal set; }
        public IntPtr Hwnd { get; internal set; }
        public DragDropEffects Effect { get; set; }
        public Int32 HResult { get; set; }

        void IDataObjectFormats.SetFormat(Int32 format, Byte[]? bytes)
        {
            // Once an on-demand object is attached, raw format bytes are refused with a coded
            // exception instead of being stored beside it.
            if (_onDemandDataObject is not null)
                throw new ZenteVanCoreException("SHB0045: You cannot add format(s) to an OnDemandDataObject using this method.");
            
            _formats[format] = bytes;
        }

    }

}
