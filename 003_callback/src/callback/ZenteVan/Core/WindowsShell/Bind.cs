using System;
using System.Runtime.InteropServices;

namespace callback.ZenteVan.Core.WindowsShell
{
    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/objidlbase/ne-objidlbase-bindflags"/>
    [Flags]
    public enum BIND_FLAGS : int
    {
        /// <summary>
        /// Bit flags. BIND_NONE = 0 means neither user interaction nor an existence-only test.
        /// </summary>
        BIND_NONE              = 0,
        BIND_MAYBOTHERUSER     = 0x1,
        BIND_JUSTTESTEXISTENCE = 0x2
    }

    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/objidlbase/ns-objidlbase-bind_opts2"/>
    [StructLayout(LayoutKind.Sequential)]
    public struct BIND_OPTS2
    {
        /// <summary>
        /// Must be set to the size of this struct before the call so the callee knows which
        /// trailing fields are present.
        /// </summary>
        public int cbStruct;
        public BIND_FLAGS grfFlags;
        public STGM grfMode;
        public int dwTickCountDeadline;
        public SLR dwTrackFlags;
        public CLSCTX dwClassContext;
        public int locale;
        /// <summary>
        /// nint keeps the pointer field the native size in both 32-bit and 64-bit processes.
        /// </summary>
        public nint pServerInfo;
    };

    /// <see cref="https://learn.microsoft.com/en-us/windows/win32/api/objidlbase/ns-objidlbase-bind_opts3"/>
    [StructLayout(LayoutKind.Sequential)]
    public struct BIND_OPTS3
    {
        /// <summary>
        /// Field order and types must match the native layout exactly, because the struct is
        /// marshalled sequentially. cbStruct must be set to the struct's size.
        /// </summary>
        public int cbStruct;
        public BIND_FLAGS grfFlags;
        /// <summary>
        /// The format of this value is the same as that passed as the grfMode parameter of IStorage::CreateStream and IStorage::OpenStream.
        /// Values taken by this member are from the STGM enumeration.
        /// </summary>
        public STGM grfMode;
        public int dwTickCountDeadline;
        public SLR dwTrackFlags;
        public CLSCTX dwClassContext;
        public int locale;
        public nint pServerInfo;
        /// <summary>
        /// This is the only field added over BIND_OPTS2, so the first eight fields share one
        /// layout.
        /// </summary>
        public nint hwnd;
    }
}
