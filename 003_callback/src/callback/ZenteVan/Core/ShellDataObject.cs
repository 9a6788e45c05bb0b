/*
 * Holds a set of named shell data formats and exposes typed views of the well-known ones, and can
 * also create COM data objects. Lookups by name are case-insensitive. Some typed properties read
 * from an attached on-demand object when one is set; otherwise they use the format's
 * already-converted data, and they return an empty array when neither fits. CreateShellDataObject
 * turns item ID lists into one common root plus relative child pointers, passes them to shell32,
 * and frees every unmanaged copy afterwards.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using callback.ZenteVan.Core.Utilities;

using ShellN;

namespace callback.ZenteVan.Core
{
    public sealed class ShellDataObject :
        IEnumerable<ShellDataObjectFormat>
    {
        /// <summary>
        /// When non-null, FileDescriptors and ItemsIdLists build their results from this object
        /// instead of from converted data.
        /// </summary>
        internal OnDemandDataObject _onDemandDataObject;

        /// <summary>
        /// P/Invoke into shell32: pidlFolder is the parent, and apidl holds cidl child ID lists
        /// relative to it. The object for riid comes back through ppv.
        /// </summary>
        [DllImport("shell32", EntryPoint = "SHCreateDataObject")]
        internal static extern HRESULT SHCreateDataObject(
            IntPtr pidlFolder,
            int cidl,
            IntPtr[] apidl,
            System.Runtime.InteropServices.ComTypes.IDataObject pdtInner,
            [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

        /// <summary>
        /// Because the comparer is OrdinalIgnoreCase, "filecontents" and "FileContents" map to the
        /// same entry.
        /// </summary>
        private readonly Dictionary<string, ShellDataObjectFormat> _formats =
            new Dictionary<string, ShellDataObjectFormat>(StringComparer.OrdinalIgnoreCase);

        internal ShellDataObject()
        { }

        public void Clear()
        {
            _formats.Clear();
        }

        internal void Add(ShellDataObjectFormat format)
        {
            // Assigning through the indexer replaces an existing format of the same name, so names
            // never repeat.
            _formats[format.Name] = format;
        }

        public ShellDataObjectFormat this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException(nameof(name));
                }
                // An unknown name returns null, not an exception; only a null name throws.
                _formats.TryGetValue(name, out ShellDataObjectFormat format);
                return format;
            }
        }

        public IReadOnlyList<WindowsShell.FILEDESCRIPTOR> FileDescriptors
        {
            get
            {
                var format = this["FileGroupDescriptorW"];
                if (format != null)
                {
                    // Each call regenerates the descriptors from the on-demand object, takes each
                    // entry's FILEDESCRIPTOR and copies them into a new array.
                    if (_onDemandDataObject != null &&
                        format.OnDemandDataFormat is OnDemandFileDescriptorsDataFormat descriptors)
                    {
                        return descriptors.GetDescriptors(_onDemandDataObject)
                            .Select(d => d.Descriptor).ToArray();
                    }
                    // The fallback is used only when the format has no on-demand part and its
                    // converted data is a List of descriptors. Any other shape gives an empty
                    // array.
                    if (format.OnDemandDataFormat == null &&
                        format.ConvertedData is List<WindowsShell.FILEDESCRIPTOR> v)
                    {
                        return v;
                    }
                }
                return Array.Empty<WindowsShell.FILEDESCRIPTOR>();
            }
        }

        public IReadOnlyList<string> FileContentsPaths
        {
            get
            {
                var format = this["FileContents"];
                if (format != null && format.OnDemandDataFormat == null &&
                    format.ConvertedData is List<string> v)
                {
                    return v;
                }
                return Array.Empty<string>();
            }
        }

        public IReadOnlyList<byte[]> FileContentsDatas
        {
            get
            {
                var format = this["FileContents"];
                // This reads the same "FileContents" format as FileContentsPaths. A List<string>
                // is not an IReadOnlyList<byte[]>, so for one value at most one of the two
                // properties is non-empty.
                if (format != null && format.OnDemandDataFormat == null &&
                    format.ConvertedData is IReadOnlyList<byte[]> v)
                {
                    return v;
                }
                return Array.Empty<byte[]>();
            }
        }

        public IReadOnlyList<ShellItemIdList> ItemsIdLists
        {
            get
            {
                var format = this["Shell IDList Array"];
                if (format != null)
                {
                    // Unlike FileDescriptors, this branch does not check the format's
                    // OnDemandDataFormat. The format only has to exist.
                    if (_onDemandDataObject != null)
                    {
                        return _onDemandDataObject.Items.Select(i => i.IdList).ToArray();
                    }
                    if (format.OnDemandDataFormat == null &&
                        format.ConvertedData is List<ShellItemIdList> v)
                    {
                        return v;
                    }
                }
                return Array.Empty<ShellItemIdList>();
            }
        }

        public int Count => _formats.Count;

        public IEnumerator<ShellDataObjectFormat> GetEnumerator()
        {
            return _formats.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public static object CreateDataObject()
        {
            return Ipc.IpcServer.Default.CreateIDataObject();
        }

        public static object CreateShellDataObject(
            IEnumerable<IWithIdList> idLists = null,
            System.Runtime.InteropServices.ComTypes.IDataObject inner = null,
            bool throwOnError = true)
        {
            // Count() enumerates the sequence, and later code enumerates it again. A null or empty
            // input gives a data object with no items that wraps inner if one is given.
            if (idLists == null || idLists.Count() == 0)
            {
                HRESULT hr;
                hr = SHCreateDataObject(
                    IntPtr.Zero, 0, null, inner, typeof(System.Runtime.InteropServices.ComTypes.IDataObject).GUID, out var result);
                hr.ThrowOnError(throwOnError);
                return result;
            }

            // All items must share this root. Each item is then re-expressed relative to it
            // through GetAsRelativeFrom.
            var commonRoot = idLists.GetCommonRoot();
            if (commonRoot == null)
            {
                // idLists is non-empty at this point, so a null root throws SHB0041, wrapping an
                // ArgumentException.
                if (idLists.Count() > 0)
                {
                    throw new ZenteVanCoreException(
                        "SHB0041: The items in the list don't share a common folder.",
                        new ArgumentException(null, nameof(idLists)));
                }
                commonRoot = ShellItemIdList.Desktop;
            }
            // This unmanaged copy, like each relative copy below, is released in the finally
            // block.
            var commonRootPtr = commonRoot.CopyToPointer();
            var relativePtrs = new List<IntPtr>();
            try
            {
                if (idLists != null)
                {
                    foreach (var idList in idLists)
                    {
                        // A null item or null IdList throws here. Pointers copied before it are
                        // still freed by the finally block.
                        if (idList == null || idList.IdList == null)
                        {
                            throw new ArgumentException(null, nameof(idLists));
                        }
                        var relativeIdList = idList.IdList.GetAsRelativeFrom(commonRoot);
                        relativePtrs.Add(relativeIdList.CopyToPointer());
                    }
                }
                HRESULT hr;
                hr = SHCreateDataObject(
                    commonRootPtr, relativePtrs.Count, relativePtrs.ToArray(),
                    inner, typeof(System.Runtime.InteropServices.ComTypes.IDataObject).GUID, out var result);
                // throwOnError is handed to ThrowOnError, so with false a failing call still
                // returns whatever result holds.
                hr.ThrowOnError(throwOnError);
                return result;
            }
            finally
            {
                // This runs on success and on failure, so no copied pointer outlives the call.
                foreach (var ptr in relativePtrs)
                {
                    if (ptr != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(ptr);
                    }
                }
                if (commonRootPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(commonRootPtr);
                }
            }
        }
    }
}
