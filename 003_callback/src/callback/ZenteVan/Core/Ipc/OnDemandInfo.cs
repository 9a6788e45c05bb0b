/*
 * Turns native placeholder information buffers into a managed object. Each factory reads a fixed
 * header with Marshal.PtrToStructure, then copies the variable-length file identity bytes that
 * follow it. FromStandard fills every field, while FromBasic leaves the four size fields at 0. The
 * pointer must address a buffer that holds the header plus FileIdentityLength bytes.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class OnDemandInfo
    {
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SB_PLACEHOLDER_BASIC_INFO
        {
            public SB_PIN_STATE PinState;

            public SB_IN_SYNC_STATE InSyncState;

            public long FileId;

            public long SyncRootFileId;

            public int FileIdentityLength;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct SB_PLACEHOLDER_STANDARD_INFO
        {
            public long OnDiskDataSize;

            public long ValidatedDataSize;

            public long ModifiedDataSize;

            public long PropertiesSize;

            public SB_PIN_STATE PinState;

            public SB_IN_SYNC_STATE InSyncState;

            public long FileId;

            public long SyncRootFileId;

            public int FileIdentityLength;
        }

        public long OnDiskDataSize;

        public long ValidatedDataSize;

        public long ModifiedDataSize;

        public long PropertiesSize;

        public SB_PIN_STATE PinState;

        public SB_IN_SYNC_STATE InSyncState;

        public long FileId;

        public long SyncRootFileId;

        public byte[] FileIdentity;

        /// <summary>
        /// This is where the standard header ends: four longs (32) plus two states (8) plus two
        /// longs (16) plus the length int (4) gives 60, taking each state as four bytes. The
        /// identity starts here rather than at the struct's marshalled size, which alignment rounds
        /// up to a multiple of 8.
        /// </summary>
        internal const int _fileIdentityStandardOffset = 60;

        /// <summary>
        /// The basic header is two states (8), two longs (16) and the length int (4), which gives
        /// 28 under the same four-byte assumption.
        /// </summary>
        internal const int _fileIdentityBasicOffset = 28;

        internal static OnDemandInfo FromBasic(IntPtr ptr)
        {
            OnDemandInfo result = new OnDemandInfo();
            var info = Marshal.PtrToStructure<SB_PLACEHOLDER_BASIC_INFO>(ptr);
            result.PinState = info.PinState;
            result.InSyncState = info.InSyncState;
            result.FileId = info.FileId;
            result.SyncRootFileId = info.SyncRootFileId;
            // A zero FileIdentityLength yields an empty array and a zero-byte copy; a negative one
            // throws when the array is allocated.
            result.FileIdentity = new byte[info.FileIdentityLength];
            Marshal.Copy(IntPtr.Add(ptr, _fileIdentityBasicOffset), result.FileIdentity, 0, info.FileIdentityLength);
            return result;
        }

        internal static OnDemandInfo FromStandard(IntPtr ptr)
        {
            OnDemandInfo result = new OnDemandInfo();
            var info = Marshal.PtrToStructure<SB_PLACEHOLDER_STANDARD_INFO>(ptr);
            result.OnDiskDataSize = info.OnDiskDataSize;
            result.ValidatedDataSize = info.ValidatedDataSize;
            result.ModifiedDataSize = info.ModifiedDataSize;
            result.PropertiesSize = info.PropertiesSize;
            result.PinState = info.PinState;
            result.InSyncState = info.InSyncState;
            result.FileId = info.FileId;
            result.SyncRootFileId = info.SyncRootFileId;
            result.FileIdentity = new byte[info.FileIdentityLength];
            Marshal.Copy(IntPtr.Add(ptr, _fileIdentityStandardOffset), result.FileIdentity, 0, info.FileIdentityLength);
            return result;
        }
    }
}
