/*
 * Wraps the Windows Shell IFileOperation COM object. Callers queue copy, move, rename, delete,
 * new-item and property operations, given as paths or ShellItemIdList values, and then run them
 * all in one PerformOperations call. Each queuing method turns its inputs into shell items, either
 * one by one or as a shell item array built from copied ID-list pointers, and hands them to the
 * native object. Every HRESULT passes through CheckHr or ThrowOnError, so the caller chooses
 * between exceptions and returned codes. When events are enabled, the instance registers itself as
 * the progress sink and forwards the native callbacks as .NET events. Dispose can run the queue,
 * then unregisters the sink, clears the site and releases the COM object, in that order.
 */
using ShellN;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Utilities
{
    public sealed partial class FileOperation : FileOperation.IFileOperationProgressSink, IDisposable
    {
        /// <summary>
        /// The native operation object created in the constructor. Every public method queues onto
        /// or queries this one instance, and Dispose releases it.
        /// </summary>
        private readonly IFileOperation _fo;
        /// <summary>
        /// Registration cookie from Advise. It stays zero when events are disabled, which is how
        /// Dispose decides whether to call Unadvise.
        /// </summary>
        private readonly int _cookie;

        /// <summary>
        /// Creates one property change, which the SetProperties loop then appends to the array. The
        /// Guid is marshalled as a pointer to the id of the interface requested back.
        /// </summary>
        [DllImport("propsys", EntryPoint = "PSCreateSimplePropertyChange")]
        private static extern int PSCreateSimplePropertyChange(PKA_FLAGS flags, ref PropertyKey key, PropVariant propvar, [MarshalAs(UnmanagedType.LPStruct)] Guid iid, out IPropertyChange ppv);
        /// <summary>
        /// SetProperties calls this with null arrays and a count of zero to get an empty change
        /// array. The array is then filled one change at a time through Append.
        /// </summary>
        [DllImport("propsys", EntryPoint = "PSCreatePropertyChangeArray")]
        private static extern int PSCreatePropertyChangeArray(PropertyKey[] rgpropkey, PKA_FLAGS[] rgflags, PropVariant[] rgpropvar, int cChanges, [MarshalAs(UnmanagedType.LPStruct)] Guid iid, out IPropertyChangeArray ppv);

        /// <summary>
        /// The timer and progress events below are raised only from the sink callbacks. Handlers
        /// therefore see them only when the instance was built with eventsEnabled set, and only
        /// while the native object runs operations.
        /// </summary>
        public event EventHandler PauseTimer;
        public event EventHandler ResetTimer;
        public event EventHandler ResumeTimer;
        public event EventHandler StartOperations;
        public event EventHandler<FileUpdateProgressEventArgs> UpdateProgress;
        public event EventHandler<FileFinishOperationsEventArgs> FinishOperations;
        /// <summary>
        /// Pre events fire before an item is processed. Whatever HResult the args hold after the
        /// handlers run is returned to the native object as the callback's result.
        /// </summary>
        public event EventHandler<PreFileTransferEventArgs> PreRenameItem;
        public event EventHandler<PreFileTransferEventArgs> PreMoveItem;
        public event EventHandler<PreFileTransferEventArgs> PreDeleteItem;
        public event EventHandler<PreFileTransferEventArgs> PreCopyItem;
        public event EventHandler<PreFileTransferEventArgs> PreNewItem;
        /// <summary>
        /// Post events carry the per-item result code passed in by the native object, plus the
        /// newly created item where there is one.
        /// </summary>
        public event EventHandler<PostFileTransferEventArgs> PostCopyItem;
        public event EventHandler<PostFileTransferEventArgs> PostDeleteItem;
        public event EventHandler<PostFileTransferEventArgs> PostMoveItem;
        public event EventHandler<PostFileTransferEventArgs> PostNewItem;
        public event EventHandler<PostFileTransferEventArgs> PostRenameItem;

        /// <summary>
        /// Creates the native object, optionally advises this instance as its sink, and optionally
        /// sets a site on it. A site is applied only when the native object exposes
        /// IObjectWithSite; otherwise it is ignored without any error.
        /// </summary>
        public FileOperation(bool eventsEnabled = false, bool performOperationsOnDispose = false, object site = null)
        {
            EventsEnabled = eventsEnabled;
            PerformOperationsOnDispose = performOperationsOnDispose;
            // FileOperationsClass is cast straight to the private interface, so a failing cast
            // throws here before any event or site setup.
            _fo = (IFileOperation)new FileOperationsClass();

            if (eventsEnabled)
            {
                try
                {
                    // Advise is declared without PreserveSig, so a failure arrives as an
                    // exception. An InvalidCastException is wrapped with a message about the STA
                    // requirement; other exceptions pass through unchanged.
                    _fo.Advise(this, out _cookie);
                }
                catch (InvalidCastException ex)
                {
                    throw new ZenteVanCoreException("SHB0023: Thread must be STA to be able to execute this code.", ex);
                }
            }

            if (site != null)
            {
                IObjectWithSite iows = _fo as IObjectWithSite;

                // The SetSite result goes to ThrowOnError with true, so a failing SetSite stops
                // construction whatever the other settings are.
                if (iows != null)
                    iows.SetSite(site).ThrowOnError(true);
            }
        }

        /// <summary>
        /// Exposes the raw COM object. Anyone holding it shares its lifetime with this wrapper,
        /// which releases it in Dispose.
        /// </summary>
        public object NativeObject { get { return _fo; } }
        public bool EventsEnabled { get; }
        /// <summary>
        /// Read only by Dispose. When true, the queued operations run at disposal with exceptions
        /// suppressed.
        /// </summary>
        public bool PerformOperationsOnDispose { get; }

        /// <summary>
        /// Builds a property change array holding one PKA_SET change per pair and hands it to the
        /// native object for the ApplyProperties methods. A null sequence returns 0 without sending
        /// anything; an empty one still sends an empty array. Duplicate keys become separate
        /// changes, since Append is used and not AppendOrReplace.
        /// </summary>
        public int SetProperties(IEnumerable<KeyValuePair<PropertyKey, object>> properties, bool throwOnError = true)
        {
            if (properties == null)
                return 0;

            // The array starts empty and is filled in the loop. Any nonzero code from here on
            // returns at once, and the partly built array is never passed to the native object.
            int hr = CheckHr(PSCreatePropertyChangeArray(null, null, null, 0, typeof(IPropertyChangeArray).GUID, out var ppa), throwOnError);
            if (hr != 0)
                return hr;

            foreach (KeyValuePair<PropertyKey, object> kvFlags in properties)
            {
                PropertyKey key = kvFlags.Key;
                IPropertyChange ppc;
                // The PropVariant is built from the boxed value. It is disposed as soon as the
                // change object exists, before the change is appended.
                using (PropVariant pv = new PropVariant(kvFlags.Value))
                {
                    hr = CheckHr(PSCreateSimplePropertyChange(PKA_FLAGS.PKA_SET, ref key, pv, typeof(IPropertyChange).GUID,
                        out ppc), throwOnError);
                    if (hr != 0)
                        return hr;
                }

                // Changes are appended in the order the sequence yields them.
                hr = CheckHr(ppa.Append(ppc), throwOnError);
                if (hr != 0)
                    return hr;
            }

            // The result of this final native call is the method's result, so 0 means the whole
            // array was accepted.
            return CheckHr(_fo.SetProperties(ppa), throwOnError);
        }

        /// <summary>
        /// Queues a property application for every path that resolves to an ID list. Paths for
        /// which GetIdList returns null are skipped. If none resolve, the method returns 0 without
        /// queuing anything. Example: three paths, one of which returns null, give a two-item shell
        /// array.
        /// </summary>
        public int ApplyPropertiesToItems(IEnumerable<string> paths, bool throwOnError = true)
        {
            if (paths == null)
                return 0;

            // IShellItemArray approach:
            List<ShellItemIdList> idlList = new List<ShellItemIdList>();
            foreach (string path in paths)
            {
                // The caller's throwOnError is forwarded to the lookup, and only non-null results
                // enter the list.
                ShellItemIdList idl = ShellUtilities.GetIdList(path, throwOnError: throwOnError);
                if (idl != null)
                    idlList.Add(idl);
            }

            if (idlList.Count == 0)
                return 0;

            // Each ID list is copied to native memory for the array call. The finally block frees
            // every copy whether or not the array was created, even when the early return inside
            // try runs.
            nint[] idlPtrs = idlList.Select(i => i.CopyToPointer()).ToArray();

            ShellN.IShellItemArray sia = null;
            try
            {
                // Nonzero results that ThrowOnError does not throw are returned as they are.
                int hr = ShellUtilities.SHCreateShellItemArrayFromIDLists(idlPtrs.Length, idlPtrs, out sia).ThrowOnError(throwOnError);
                if (hr != 0)
                    return hr;
            }
            finally
            {
                foreach (var ptr in idlPtrs)
                    Marshal.FreeCoTaskMem(ptr);
            }

            // Execution reaches this line only when array creation returned 0.
            return CheckHr(_fo.ApplyPropertiesToItems(sia), throwOnError);
        }

        /// <summary>
        /// Like the path overload, but takes ID lists directly. There is no resolution step and no
        /// empty check, so an empty sequence reaches the array creation call with a length of 0.
        /// </summary>
        public int ApplyPropertiesToItems(IEnumerable<ShellItemIdList> idls, bool throwOnError = true)
        {
            if (idls == null)
                return 0;

            // IShellItemArray approach:
            nint[] idlPtrs = idls.Select(i => i.CopyToPointer()).ToArray();

            ShellN.IShellItemArray sia = null;
            try
            {
                int hr = ShellUtilities.SHCreateShellItemArrayFromIDLists(idlPtrs.Length, idlPtrs, out sia).ThrowOnError(throwOnError);
                if (hr != 0)
                    return hr;
            }
            finally
            {
                foreach (var ptr in idlPtrs)
                    Marshal.FreeCoTaskMem(ptr);
            }

            return CheckHr(_fo.ApplyPropertiesToItems(sia), throwOnError);
        }

        /// <summary>
        /// Resolves one path by parsing name and queues the property application on it. A null path
        /// throws even when throwOnError is false, because that flag covers only native results.
        /// </summary>
        public int ApplyPropertiesToItem(string path, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            // The item is requested by the interface id of ShellUtilities.IShellItem, the type the
            // native call takes.
            int hr = ShellUtilities.SHCreateItemFromParsingName(path, null, typeof(ShellUtilities.IShellItem).GUID, out var shellItem).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            return CheckHr(_fo.ApplyPropertiesToItem(shellItem), throwOnError);
        }

        /// <summary>
        /// ID-list form of the single-item overload. idList.Data is handed to the shell to build
        /// the item.
        /// </summary>
        public int ApplyPropertiesToItem(ShellItemIdList idList, bool throwOnError = true)
        {
            if (idList == null)
                throw new ArgumentNullException(nameof(idList));

            int hr = ShellUtilities.SHCreateItemFromIDList(idList.Data, typeof(ShellUtilities.IShellItem).GUID, out var shellItem).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            return CheckHr(_fo.ApplyPropertiesToItem(shellItem), throwOnError);
        }

        /// <summary>
        /// Queues creation of an item called name inside folderPath, optionally from templateName,
        /// after the folder parses to a shell item. attributes and templateName pass through
        /// unchecked. No per-item sink is given, so only the sink advised in the constructor sees
        /// this item.
        /// </summary>
        public int NewItem(string folderPath, FileAttributes attributes, string name, string templateName = null, bool throwOnError = true)
        {
            if (folderPath == null)
                throw new ArgumentNullException(nameof(folderPath));
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            int hr = ShellUtilities.SHCreateItemFromParsingName(folderPath, null, typeof(ShellUtilities.IShellItem).GUID, out var shellItem).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            return CheckHr(_fo.NewItem(shellItem, attributes, name, templateName, null), throwOnError);
        }

        /// <summary>
        /// Same as the path overload, with the folder given as an ID list.
        /// </summary>
        public int NewItem(ShellItemIdList folderIdl, FileAttributes attributes, string name, string templateName = null, bool throwOnError = true)
        {
            if (folderIdl == null)
                throw new ArgumentNullException(nameof(folderIdl));
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            int hr = ShellUtilities.SHCreateItemFromIDList(folderIdl.Data, typeof(ShellUtilities.IShellItem).GUID, out var shellItem).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            return CheckHr(_fo.NewItem(shellItem, attributes, name, templateName, null), throwOnError);
        }

        /// <summary>
        /// Queues a move of every resolvable path into folderPath. paths is checked before
        /// folderPath, so a null paths returns 0 even when folderPath is also null. The destination
        /// is resolved before any source, so a bad folder fails without looking up the sources.
        /// </summary>
        public int MoveItems(IEnumerable<string> paths, string folderPath, bool throwOnError = true)
        {
            if (paths == null)
                return 0;
            if (folderPath == null)
                throw new ArgumentNullException(nameof(folderPath));

            // IShellItemArray approach:
            int hr = ShellUtilities.SHCreateItemFromParsingName(folderPath, null, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            List<ShellItemIdList> idlList = new List<ShellItemIdList>();
            foreach (string path in paths)
            {
                ShellItemIdList idl = ShellUtilities.GetIdList(path, throwOnError: throwOnError);
                if (idl != null)
                    idlList.Add(idl);
            }

            // Nothing resolved: the destination item was created, but nothing is queued and 0 is
            // returned.
            if (idlList.Count == 0)
                return 0;

            nint[] idlPtrs = idlList.Select(i => i.CopyToPointer()).ToArray();

            ShellN.IShellItemArray sia = null;
            try
            {
                hr = ShellUtilities.SHCreateShellItemArrayFromIDLists(idlPtrs.Length, idlPtrs, out sia).ThrowOnError(throwOnError);
                if (hr != 0)
                    return hr;
            }
            finally
            {
                foreach (var ptr in idlPtrs)
                    Marshal.FreeCoTaskMem(ptr);
            }

            return CheckHr(_fo.MoveItems(sia, si), throwOnError);
        }

        /// <summary>
        /// ID-list form. The destination is resolved first, and the sources are copied to native
        /// memory only after that succeeds, so a bad destination allocates nothing.
        /// </summary>
        public int MoveItems(IEnumerable<ShellItemIdList> idls, ShellItemIdList folderIdl, bool throwOnError = true)
        {
            if (idls == null)
                return 0;

            // IShellItemArray approach:
            if (folderIdl == null)
                throw new ArgumentNullException(nameof(folderIdl));

            int hr = ShellUtilities.SHCreateItemFromIDList(folderIdl.Data, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            nint[] idlPtrs = idls.Select(i => i.CopyToPointer()).ToArray();

            ShellN.IShellItemArray sia = null;
            try
            {
                hr = ShellUtilities.SHCreateShellItemArrayFromIDLists(idlPtrs.Length, idlPtrs, out sia).ThrowOnError(throwOnError);
                if (hr != 0)
                    return hr;
            }
            finally
            {
                foreach (var ptr in idlPtrs)
                    Marshal.FreeCoTaskMem(ptr);
            }
            return CheckHr(_fo.MoveItems(sia, si), throwOnError);
        }

        /// <summary>
        /// Splits newPath into folder and file name and delegates. Example: newPath C:\a\b.txt
        /// gives folder C:\a and name b.txt. For a root such as C:\, Path.GetDirectoryName returns
        /// null, so the delegated overload throws ArgumentNullException for folderPath.
        /// </summary>
        public int MoveItem(string path, string newPath, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (newPath == null)
                throw new ArgumentNullException(nameof(newPath));

            var dir = Path.GetDirectoryName(newPath);
            var fn = Path.GetFileName(newPath);
            return MoveItem(path, dir, fn, throwOnError);
        }

        /// <summary>
        /// Resolves the source and the destination folder separately, source first. When both fail,
        /// the source's result is the one reported. name is passed through without a check.
        /// </summary>
        public int MoveItem(string path, string folderPath, string name, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (folderPath == null)
                throw new ArgumentNullException(nameof(folderPath));

            int hr = ShellUtilities.SHCreateItemFromParsingName(path, null, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            hr = ShellUtilities.SHCreateItemFromParsingName(folderPath, null, typeof(ShellUtilities.IShellItem).GUID, out var si2).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            // No per-item sink is passed, so callbacks for this move reach only the sink advised
            // in the constructor.
            return CheckHr(_fo.MoveItem(si, si2, name, null), throwOnError);
        }

        /// <summary>
        /// ID-list form, with the same order of checks and resolution.
        /// </summary>
        public int MoveItem(ShellItemIdList idList, ShellItemIdList folderIdList, string name, bool throwOnError = true)
        {
            if (idList == null)
                throw new ArgumentNullException(nameof(idList));
            if (folderIdList == null)
                throw new ArgumentNullException(nameof(folderIdList));

            int hr = ShellUtilities.SHCreateItemFromIDList(idList.Data, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            hr = ShellUtilities.SHCreateItemFromIDList(folderIdList.Data, typeof(ShellUtilities.IShellItem).GUID, out var si2).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            return CheckHr(_fo.MoveItem(si, si2, name, null), throwOnError);
        }

        /// <summary>
        /// Copy counterpart of MoveItems with paths. It keeps the same null-check order, resolves
        /// the destination first, and skips unresolved paths.
        /// </summary>
        public int CopyItems(IEnumerable<string> paths, string folderPath, bool throwOnError = true)
        {
            if (paths == null)
                return 0;
            if (folderPath == null)
                throw new ArgumentNullException(nameof(folderPath));

            // IShellItemArray approach:
            int hr = ShellUtilities.SHCreateItemFromParsingName(folderPath, null, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            List<ShellItemIdList> idlList = new List<ShellItemIdList>();
            foreach (string path in paths)
            {
                ShellItemIdList idl = ShellUtilities.GetIdList(path, throwOnError: throwOnError);
                if (idl != null)
                    idlList.Add(idl);
            }

            // When no path resolves, 0 is returned and nothing is queued, although the destination
            // was already resolved.
            if (idlList.Count == 0)
                return 0;

            nint[] idlPtrs = idlList.Select(i => i.CopyToPointer()).ToArray();

            ShellN.IShellItemArray sia = null;
            try
            {
                hr = ShellUtilities.SHCreateShellItemArrayFromIDLists(idlPtrs.Length, idlPtrs, out sia).ThrowOnError(throwOnError);
                if (hr != 0)
                    return hr;
            }
            finally
            {
                foreach (var ptr in idlPtrs)
                    Marshal.FreeCoTaskMem(ptr);
            }

            return CheckHr(_fo.CopyItems(sia, si), throwOnError);
        }

        /// <summary>
        /// Copy counterpart of MoveItems with ID lists. The destination is resolved before any ID
        /// list is copied to native memory.
        /// </summary>
        public int CopyItems(IEnumerable<ShellItemIdList> idls, ShellItemIdList folderIdl, bool throwOnError = true)
        {
            if (idls == null)
                return 0;

            // IShellItemArray approach:
            if (folderIdl == null)
                throw new ArgumentNullException(nameof(folderIdl));

            int hr = ShellUtilities.SHCreateItemFromIDList(folderIdl.Data, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            nint[] idlPtrs = idls.Select(i => i.CopyToPointer()).ToArray();

            ShellN.IShellItemArray sia = null;
            try
            {
                hr = ShellUtilities.SHCreateShellItemArrayFromIDLists(idlPtrs.Length, idlPtrs, out sia).ThrowOnError(throwOnError);
                if (hr != 0)
                    return hr;
            }
            finally
            {
                foreach (var ptr in idlPtrs)
                    Marshal.FreeCoTaskMem(ptr);
            }
            return CheckHr(_fo.CopyItems(sia, si), throwOnError);
        }

        /// <summary>
        /// name defaults to null and goes through as given. The source is resolved first, then the
        /// destination, and the first failure ends the call.
        /// </summary>
        public int CopyItem(string path, string folderPath, string name = null, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (folderPath == null)
                throw new ArgumentNullException(nameof(folderPath));

            int hr = ShellUtilities.SHCreateItemFromParsingName(path, null, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            hr = ShellUtilities.SHCreateItemFromParsingName(folderPath, null, typeof(ShellUtilities.IShellItem).GUID, out var si2).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            return CheckHr(_fo.CopyItem(si, si2, name, null), throwOnError);
        }

        /// <summary>
        /// ID-list form of CopyItem, with the same order and checks.
        /// </summary>
        public int CopyItem(ShellItemIdList idList, ShellItemIdList folderIdList, string name = null, bool throwOnError = true)
        {
            if (idList == null)
                throw new ArgumentNullException(nameof(idList));
            if (folderIdList == null)
                throw new ArgumentNullException(nameof(folderIdList));

            int hr = ShellUtilities.SHCreateItemFromIDList(idList.Data, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            hr = ShellUtilities.SHCreateItemFromIDList(folderIdList.Data, typeof(ShellUtilities.IShellItem).GUID, out var si2).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            return CheckHr(_fo.CopyItem(si, si2, name, null), throwOnError);
        }

        /// <summary>
        /// Gives every resolvable item the single newName in one queued operation. newName is
        /// checked only after paths is known to be non-null, so a null paths returns 0 even with a
        /// null name.
        /// </summary>
        public int RenameItems(IEnumerable<string> paths, string newName, bool throwOnError = true)
        {
            // IShellItemArray approach:
            if (paths == null)
                return 0;

            if (newName == null)
                throw new ArgumentNullException(nameof(newName));

            List<ShellItemIdList> idlList = new List<ShellItemIdList>();
            foreach (string path in paths)
            {
                ShellItemIdList idl = ShellUtilities.GetIdList(path, throwOnError: throwOnError);
                if (idl != null)
                    idlList.Add(idl);
            }

            if (idlList.Count == 0)
                return 0;

            nint[] idlPtrs = idlList.Select(i => i.CopyToPointer()).ToArray();

            ShellN.IShellItemArray sia = null;
            try
            {
                int hr = ShellUtilities.SHCreateShellItemArrayFromIDLists(idlPtrs.Length, idlPtrs, out sia).ThrowOnError(throwOnError);
                if (hr != 0)
                    return hr;
            }
            finally
            {
                foreach (var ptr in idlPtrs)
                    Marshal.FreeCoTaskMem(ptr);
            }

            return CheckHr(_fo.RenameItems(sia, newName), throwOnError);
        }

        /// <summary>
        /// ID-list form. There is no empty check, so an empty sequence still reaches the array
        /// creation call.
        /// </summary>
        public int RenameItems(IEnumerable<ShellItemIdList> idls, string newName, bool throwOnError = true)
        {
            // IShellItemArray approach:
            if (idls == null)
                return 0;

            if (newName == null)
                throw new ArgumentNullException(nameof(newName));

            nint[] idlPtrs = idls.Select(i => i.CopyToPointer()).ToArray();

            ShellN.IShellItemArray sia = null;
            try
            {
                int hr = ShellUtilities.SHCreateShellItemArrayFromIDLists(idlPtrs.Length, idlPtrs, out sia).ThrowOnError(throwOnError);
                if (hr != 0)
                    return hr;
            }
            finally
            {
                foreach (var ptr in idlPtrs)
                    Marshal.FreeCoTaskMem(ptr);
            }

            return CheckHr(_fo.RenameItems(sia, newName), throwOnError);
        }

        /// <summary>
        /// Queues one rename. Both arguments must be non-null whatever throwOnError says.
        /// </summary>
        public int RenameItem(string path, string newName, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));
            if (newName == null)
                throw new ArgumentNullException(nameof(newName));

            int hr = ShellUtilities.SHCreateItemFromParsingName(path, null, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            return CheckHr(_fo.RenameItem(si, newName, null), throwOnError);
        }

        /// <summary>
        /// ID-list form of RenameItem.
        /// </summary>
        public int RenameItem(ShellItemIdList idList, string newName, bool throwOnError = true)
        {
            if (idList == null)
                throw new ArgumentNullException(nameof(idList));
            if (newName == null)
                throw new ArgumentNullException(nameof(newName));

            int hr = ShellUtilities.SHCreateItemFromIDList(idList.Data, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            return CheckHr(_fo.RenameItem(si, newName, null), throwOnError);
        }

        /// <summary>
        /// Queues deletion of every resolvable path. Unresolved paths are dropped without notice,
        /// and input where nothing resolves returns 0 without queuing.
        /// </summary>
        public int DeleteItems(IEnumerable<string> paths, bool throwOnError = true)
        {
            // IShellItemArray approach:
            if (paths == null)
                return 0;

            List<ShellItemIdList> idlList = new List<ShellItemIdList>();
            foreach (string path in paths)
            {
                ShellItemIdList idl = ShellUtilities.GetIdList(path, throwOnError: throwOnError);
                if (idl != null)
                    idlList.Add(idl);
            }

            if (idlList.Count == 0)
                return 0;

            nint[] idlPtrs = idlList.Select(i => i.CopyToPointer()).ToArray();

            ShellN.IShellItemArray sia = null;
            try
            {
                int hr = ShellUtilities.SHCreateShellItemArrayFromIDLists(idlPtrs.Length, idlPtrs, out sia).ThrowOnError(throwOnError);
                if (hr != 0)
                    return hr;
            }
            finally
            {
                foreach (var ptr in idlPtrs)
                    Marshal.FreeCoTaskMem(ptr);
            }

            return CheckHr(_fo.DeleteItems(sia), throwOnError);
        }

        /// <summary>
        /// ID-list form. Each ID list is copied, used for the array and then freed, as in the other
        /// array methods.
        /// </summary>
        public int DeleteItems(IEnumerable<ShellItemIdList> idls, bool throwOnError = true)
        {
            // IShellItemArray approach:
            if (idls == null)
                return 0;

            nint[] idlPtrs = idls.Select(i => i.CopyToPointer()).ToArray();

            ShellN.IShellItemArray sia = null;
            try
            {
                int hr = ShellUtilities.SHCreateShellItemArrayFromIDLists(idlPtrs.Length, idlPtrs, out sia).ThrowOnError(throwOnError);
                if (hr != 0)
                    return hr;
            }
            finally
            {
                foreach (var ptr in idlPtrs)
                    Marshal.FreeCoTaskMem(ptr);
            }

            return CheckHr(_fo.DeleteItems(sia), throwOnError);
        }

        /// <summary>
        /// Queues a single deletion by path, with no per-item sink.
        /// </summary>
        public int DeleteItem(string path, bool throwOnError = true)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            int hr = ShellUtilities.SHCreateItemFromParsingName(path, null, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            return CheckHr(_fo.DeleteItem(si, null), throwOnError);
        }

        /// <summary>
        /// Queues a single deletion by ID list.
        /// </summary>
        public int DeleteItem(ShellItemIdList idList, bool throwOnError = true)
        {
            if (idList == null)
                throw new ArgumentNullException(nameof(idList));

            int hr = ShellUtilities.SHCreateItemFromIDList(idList.Data, typeof(ShellUtilities.IShellItem).GUID, out var si).ThrowOnError(throwOnError);
            if (hr != 0)
                return hr;

            return CheckHr(_fo.DeleteItem(si, null), throwOnError);
        }

        /// <summary>
        /// Reads the native aborted flag. The HRESULT of the call is discarded, so a failing call
        /// is not reported and the property returns whatever the out value holds.
        /// </summary>
        public bool HasAnyOperationsAborted
        {
            get
            {
                _fo.GetAnyOperationsAborted(out bool result);
                return result;
            }
        }

        /// <summary>
        /// Hands the window handle to the native object unchanged; the result follows the CheckHr
        /// rules.
        /// </summary>
        public int SetOwnerWindow(IntPtr windowHandle, bool throwOnError = true)
        {
            return CheckHr(_fo.SetOwnerWindow(windowHandle), throwOnError);
        }

        /// <summary>
        /// The flags are passed through unchanged as a FOF value.
        /// </summary>
        public int SetOperationFlags(FOF flags, bool throwOnError = true)
        {
            return CheckHr(_fo.SetOperationFlags(flags), throwOnError);
        }

        /// <summary>
        /// Runs everything queued so far. When events are enabled, the sink methods below are
        /// invoked during this call.
        /// </summary>
        public int PerformOperations(bool throwOnError = true)
        {
            return CheckHr(_fo.PerformOperations(), throwOnError);
        }

        /// <summary>
        /// Any nonzero HRESULT counts as failure here, positive values included. With throwOnError
        /// true it becomes a Win32Exception carrying that code; otherwise it is returned. Example:
        /// hr -1 with throwOnError false returns -1, and hr 0 always returns 0.
        /// </summary>
        private static int CheckHr(int hr, bool throwOnError)
        {
            if (hr != 0)
            {
                if (throwOnError)
                    throw new Win32Exception(hr);
            }

            return hr;
        }

        /// <summary>
        /// Each Pre and Post callback wraps its arguments in event args, raises the matching event,
        /// and returns the HResult the args hold once the handlers finish. With no handler
        /// attached, the args' initial HResult is returned.
        /// </summary>
        int IFileOperationProgressSink.PostCopyItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, ShellUtilities.IShellItem psiDestinationFolder, string pszNewName, int hrCopy, ShellUtilities.IShellItem psiNewlyCreated)
        {
            var args = new PostFileTransferEventArgs(dwFlags, psiItem, pszNewName, psiDestinationFolder, hrCopy, psiNewlyCreated);
            PostCopyItem?.Invoke(this, args);
            return args.HResult;
        }

        int IFileOperationProgressSink.PostDeleteItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, int hrDelete, ShellUtilities.IShellItem psiNewlyCreated)
        {
            // A delete has no destination folder or new name, so the shorter constructor is used.
            var args = new PostFileTransferEventArgs(dwFlags, psiItem, hrDelete, psiNewlyCreated);
            PostDeleteItem?.Invoke(this, args);
            return args.HResult;
        }

        int IFileOperationProgressSink.PostMoveItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, ShellUtilities.IShellItem psiDestinationFolder, string pszNewName, int hrMove, ShellUtilities.IShellItem psiNewlyCreated)
        {
            var args = new PostFileTransferEventArgs(dwFlags, psiItem, pszNewName, psiDestinationFolder, hrMove, psiNewlyCreated);
            PostMoveItem?.Invoke(this, args);
            return args.HResult;
        }

        /// <summary>
        /// A new item has no source, so null is passed in that position. The cast selects the
        /// constructor overload that takes an item there, and the attributes are set after
        /// construction.
        /// </summary>
        int IFileOperationProgressSink.PostNewItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiDestinationFolder, string pszNewName, string pszTemplateName, FileAttributes dwFileAttributes, int hrNew, ShellUtilities.IShellItem psiNewItem)
        {
            var args = new PostFileTransferEventArgs(dwFlags, (ShellUtilities.IShellItem)null, pszNewName, psiDestinationFolder, hrNew, psiNewItem);
            args.FileAttributes = dwFileAttributes;
            PostNewItem?.Invoke(this, args);
            return args.HResult;
        }

        int IFileOperationProgressSink.PostRenameItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, string pszNewName, int hrRename, ShellUtilities.IShellItem psiNewlyCreated)
        {
            // A rename has no destination folder, so only the item, the new name, the result and
            // the created item are passed.
            var args = new PostFileTransferEventArgs(dwFlags, psiItem, pszNewName, hrRename, psiNewlyCreated);
            PostRenameItem?.Invoke(this, args);
            return args.HResult;
        }

        int IFileOperationProgressSink.PreCopyItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, ShellUtilities.IShellItem psiDestinationFolder, string pszNewName)
        {
            var args = new PreFileTransferEventArgs(dwFlags, psiItem, pszNewName, psiDestinationFolder);
            PreCopyItem?.Invoke(this, args);
            return args.HResult;
        }

        int IFileOperationProgressSink.PreDeleteItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem)
        {
            var args = new PreFileTransferEventArgs(dwFlags, psiItem);
            PreDeleteItem?.Invoke(this, args);
            return args.HResult;
        }

        int IFileOperationProgressSink.PreMoveItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, ShellUtilities.IShellItem psiDestinationFolder, string pszNewName)
        {
            var args = new PreFileTransferEventArgs(dwFlags, psiItem, pszNewName, psiDestinationFolder);
            PreMoveItem?.Invoke(this, args);
            return args.HResult;
        }

        int IFileOperationProgressSink.PreNewItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiDestinationFolder, string pszNewName)
        {
            // A new item again has no source item; the folder and the proposed name are all the
            // args carry.
            var args = new PreFileTransferEventArgs(dwFlags, (ShellUtilities.IShellItem)null, pszNewName, psiDestinationFolder);
            PreNewItem?.Invoke(this, args);
            return args.HResult;
        }

        int IFileOperationProgressSink.PreRenameItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, string pszNewName)
        {
            var args = new PreFileTransferEventArgs(dwFlags, psiItem, pszNewName);
            PreRenameItem?.Invoke(this, args);
            return args.HResult;
        }

        /// <summary>
        /// This callback and the five after it always return 0, so their handlers cannot change
        /// what the native object does next.
        /// </summary>
        int IFileOperationProgressSink.FinishOperations(int hrResult)
        {
            FinishOperations?.Invoke(this, new FileFinishOperationsEventArgs(hrResult));
            return 0;
        }

        /// <summary>
        /// The work counts are forwarded to handlers exactly as the native object reports them.
        /// </summary>
        int IFileOperationProgressSink.UpdateProgress(int iWorkTotal, int iWorkSoFar)
        {
            UpdateProgress?.Invoke(this, new FileUpdateProgressEventArgs(iWorkTotal, iWorkSoFar));
            return 0;
        }

        int IFileOperationProgressSink.StartOperations()
        {
            StartOperations?.Invoke(this, EventArgs.Empty);
            return 0;
        }

        int IFileOperationProgressSink.PauseTimer()
        {
            PauseTimer?.Invoke(this, EventArgs.Empty);
            return 0;
        }

        int IFileOperationProgressSink.ResetTimer()
        {
            ResetTimer?.Invoke(this, EventArgs.Empty);
            return 0;
        }

        int IFileOperationProgressSink.ResumeTimer()
        {
            ResumeTimer?.Invoke(this, EventArgs.Empty);
            return 0;
        }

        /// <summary>
        /// The order matters. Queued operations run first while the sink is still advised, so their
        /// events still fire, and throwOnError false keeps a failing run from throwing out of
        /// Dispose. Then the sink is unadvised, the site reference is dropped and the COM object is
        /// released.
        /// </summary>
        public void Dispose()
        {
            if (PerformOperationsOnDispose)
                PerformOperations(false);

            // A zero cookie means Advise never ran. The result of Unadvise is ignored.
            if (_cookie != 0)
                _fo.Unadvise(_cookie);

            // Clearing the site drops the native object's reference to the object passed to the
            // constructor.
            IObjectWithSite iows = _fo as IObjectWithSite;
            if (iows != null)
                iows.SetSite(null);

            Marshal.ReleaseComObject(_fo);
        }

        /// <summary>
        /// COM interop view of the shell operation object. Members must stay in native vtable
        /// order, because calls are dispatched by slot. PreserveSig keeps HRESULTs as return
        /// values, so CheckHr can inspect them.
        /// </summary>
        [ComImport()]
        [Guid("947aab5f-0a5c-4c13-b4d6-4bf7836fc9f8")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileOperation
        {
            void Advise(IFileOperationProgressSink pfops, out int pdwCookie);

            [PreserveSig()]
            int Unadvise(int dwCookie);

            [PreserveSig()]
            int SetOperationFlags(FOF dwOperationFlags);

            [PreserveSig()]
            int SetProgressMessage([MarshalAs(UnmanagedType.LPWStr)] string pszMessage);

            [PreserveSig()]
            int SetProgressDialog(IOperationsProgressDialog popd);

            [PreserveSig()]
            int SetProperties(IPropertyChangeArray pproparray);

            [PreserveSig()]
            int SetOwnerWindow(IntPtr hwndOwner);

            [PreserveSig()]
            int ApplyPropertiesToItem(ShellUtilities.IShellItem psiItem);

            /// <summary>
            /// The item-array members take IUnknown, which lets the ShellN array object be passed
            /// in as a plain object.
            /// </summary>
            [PreserveSig()]
            int ApplyPropertiesToItems([MarshalAs(UnmanagedType.IUnknown)] object punkItems);

            [PreserveSig()]
            int RenameItem(ShellUtilities.IShellItem psiItem, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName, IFileOperationProgressSink pfopsItem);

            [PreserveSig()]
            int RenameItems([MarshalAs(UnmanagedType.IUnknown)] object pUnkItems, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName);

            [PreserveSig()]
            int MoveItem(ShellUtilities.IShellItem psiItem, ShellUtilities.IShellItem psiDestinationFolder, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName, IFileOperationProgressSink pfopsItem);

            [PreserveSig()]
            int MoveItems([MarshalAs(UnmanagedType.IUnknown)] object punkItems, ShellUtilities.IShellItem psiDestinationFolder);

            [PreserveSig()]
            int CopyItem(ShellUtilities.IShellItem psiItem, ShellUtilities.IShellItem psiDestinationFolder, [MarshalAs(UnmanagedType.LPWStr)] string pszCopyName, IFileOperationProgressSink pfopsItem);

            [PreserveSig()]
            int CopyItems([MarshalAs(UnmanagedType.IUnknown)] object punkItems, ShellUtilities.IShellItem psiDestinationFolder);

            [PreserveSig()]
            int DeleteItem(ShellUtilities.IShellItem psiItem, IFileOperationProgressSink pfopsItem);

            [PreserveSig()]
            int DeleteItems([MarshalAs(UnmanagedType.IUnknown)] object punkItems);

            [PreserveSig()]
            int NewItem(ShellUtilities.IShellItem psiDestinationFolder, FileAttributes dwFileAttributes, [MarshalAs(UnmanagedType.LPWStr)] string pszName, [MarshalAs(UnmanagedType.LPWStr)] string pszTemplateName, IFileOperationProgressSink pfopsItem);

            [PreserveSig()]
            int PerformOperations();

            [PreserveSig()]
            int GetAnyOperationsAborted(out bool pfAnyOperationsAborted);
        }

        /// <summary>
        /// Sink interface that this class implements explicitly. Slot order matches the native
        /// interface, and every member returns an HRESULT to the native caller.
        /// </summary>
        [ComImportAttribute()]
        [GuidAttribute("04b0f1a7-9490-44bc-96e1-4296a31252e2")]
        [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileOperationProgressSink
        {
            [PreserveSig()]
            int StartOperations();

            [PreserveSig()]
            int FinishOperations(int hrResult);

            [PreserveSig()]
            int PreRenameItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName);

            [PreserveSig()]
            int PostRenameItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName, int hrRename, ShellUtilities.IShellItem psiNewlyCreated);

            [PreserveSig()]
            int PreMoveItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, ShellUtilities.IShellItem psiDestinationFolder, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName);

            [PreserveSig()]
            int PostMoveItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, ShellUtilities.IShellItem psiDestinationFolder, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName, int hrMove, ShellUtilities.IShellItem psiNewlyCreated);

            [PreserveSig()]
            int PreCopyItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, ShellUtilities.IShellItem psiDestinationFolder, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName);

            [PreserveSig()]
            int PostCopyItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, ShellUtilities.IShellItem psiDestinationFolder, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName, int hrCopy, ShellUtilities.IShellItem psiNewlyCreated);

            [PreserveSig()]
            int PreDeleteItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem);

            [PreserveSig()]
            int PostDeleteItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiItem, int hrDelete, ShellUtilities.IShellItem psiNewlyCreated);

            [PreserveSig()]
            int PreNewItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiDestinationFolder, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName);

            [PreserveSig()]
            int PostNewItem(TRANSFER_SOURCE_FLAGS dwFlags, ShellUtilities.IShellItem psiDestinationFolder, [MarshalAs(UnmanagedType.LPWStr)] string pszNewName, [MarshalAs(UnmanagedType.LPWStr)] string pszTemplateName, FileAttributes dwFileAttributes, int hrNew, ShellUtilities.IShellItem psiNewItem);

            [PreserveSig()]
            int UpdateProgress(int iWorkTotal, int iWorkSoFar);

            [PreserveSig()]
            int ResetTimer();

            [PreserveSig()]
            int PauseTimer();

            [PreserveSig()]
            int ResumeTimer();
        }

        /// <summary>
        /// Base of IPropertyChange, declared so that its two methods take the first slots after
        /// IUnknown.
        /// </summary>
        [ComImport]
        [GuidAttribute("fc0ca0a7-c316-4fd2-9031-3e628e6d4f23")]
        [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IObjectWithPropertyKey
        {
            [PreserveSig]
            int SetPropertyKey(ref PropertyKey key);

            [PreserveSig]
            int GetPropertyKey(ref PropertyKey pkey);
        }

        /// <summary>
        /// Declared for the SetProgressDialog slot of IFileOperation. Its member order must match
        /// the native vtable.
        /// </summary>
        [ComImport]
        [GuidAttribute("0C9FB851-E5C9-43EB-A370-F0677B13874C")]
        [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOperationsProgressDialog
        {
            [PreserveSig()]
            int StartProgressDialog(IntPtr hwndOwner, OPPROGDLGF flags);

            [PreserveSig()]
            int StopProgressDialog();

            [PreserveSig()]
            int SetOperation(SPACTION action);

            [PreserveSig()]
            int SetMode(PDMODE mode);

            [PreserveSig()]
            int UpdateProgress(ulong ullPointsCurrent, ulong ullPointsTotal, ulong ullSizeCurrent, ulong ullSizeTotal, ulong ullItemsCurrent, ulong ullItemsTotal);

            [PreserveSig()]
            int UpdateLocations(ShellUtilities.IShellItem psiSource, ShellUtilities.IShellItem psiTarget, ShellUtilities.IShellItem psiItem);

            [PreserveSig()]
            int ResetTimer();

            [PreserveSig()]
            int PauseTimer();

            [PreserveSig()]
            int ResumeTimer();

            [PreserveSig()]
            int GetMilliseconds(out ulong pullElapsed, out ulong pullRemaining);

            [PreserveSig()]
            int GetOperationStatus(out PDOPSTATUS popstatus);
        }

        /// <summary>
        /// .NET COM interop does not carry inherited members into a derived interface's vtable. The
        /// base methods are therefore redeclared with new, keeping them in the slots ahead of
        /// ApplyToPropVariant.
        /// </summary>
        [ComImport]
        [GuidAttribute("f917bc8a-1bba-4478-a245-1bde03eb9431")]
        [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPropertyChange : IObjectWithPropertyKey
        {
            [PreserveSig]
            new int SetPropertyKey(ref PropertyKey key);

            [PreserveSig]
            new int GetPropertyKey(ref PropertyKey pkey);

            [PreserveSig]
            int ApplyToPropVariant([In] PropVariant propvarIn, [In, Out] PropVariant ppropvarOut);
        }

        /// <summary>
        /// The change array that SetProperties fills through Append. The other members hold their
        /// slots so that Append lands at the right vtable index.
        /// </summary>
        [ComImport]
        [GuidAttribute("380f5cad-1b5e-42f2-805d-637fd392d31e")]
        [InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IPropertyChangeArray
        {
            [PreserveSig]
            int GetCount(out int pcOperations);

            [PreserveSig]
            int GetAt(int iIndex, [In, MarshalAs(UnmanagedType.LPStruct)] Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppv);

            [PreserveSig]
            int InsertAt(int iIndex, IPropertyChange ppropChange);

            [PreserveSig]
            int Append(IPropertyChange ppropChange);

            [PreserveSig]
            int AppendOrReplace(IPropertyChange ppropChange);

            [PreserveSig]
            int RemoveAt(int iIndex);

            [PreserveSig]
            int IsKeyInArray(ref PropertyKey key);
        }

        /// <summary>
        /// Combinable flag values for StartProgressDialog.
        /// </summary>
        [Flags]
        private enum OPPROGDLGF
        {
            OPPROGDLG_DEFAULT = 0x0,
            OPPROGDLG_ENABLEPAUSE = 0x00000080,
            OPPROGDLG_ALLOWUNDO = 0x00000100,
            OPPROGDLG_DONTDISPLAYSOURCEPATH = 0x00000200,
            OPPROGDLG_DONTDISPLAYDESTPATH = 0x00000400,
            OPPROGDLG_NOMULTIDAYESTIMATES = 0x00000800,
            OPPROGDLG_DONTDISPLAYLOCATIONS = 0x00001000,
        }

        /// <summary>
        /// Combinable mode flags for SetMode.
        /// </summary>
        [Flags]
        private enum PDMODE
        {
            PDM_DEFAULT = 0x00000000,
            PDM_RUN = 0x00000001,
            PDM_PREFLIGHT = 0x00000002,
            PDM_UNDOING = 0x00000004,
            PDM_ERRORSBLOCKING = 0x00000008,
            PDM_INDETERMINATE = 0x00000010,
        }

        /// <summary>
        /// Values start at 1, not 0.
        /// </summary>
        private enum PDOPSTATUS
        {
            PDOPS_RUNNING = 1,
            PDOPS_PAUSED = 2,
            PDOPS_CANCELLED = 3,
            PDOPS_STOPPED = 4,
            PDOPS_ERRORS = 5,
        }

        /// <summary>
        /// The values are implicit: 0, 1 and 2. SetProperties uses only PKA_SET.
        /// </summary>
        private enum PKA_FLAGS
        {
            PKA_SET,
            PKA_APPEND,
            PKA_DELETE,
        }

        /// <summary>
        /// The values are implicit and run from 0 in order, so reordering or inserting a member
        /// changes the number the native side receives.
        /// </summary>
        private enum SPACTION
        {
            SPACTION_NONE,
            SPACTION_MOVING,
            SPACTION_COPYING,
            SPACTION_RECYCLING,
            SPACTION_APPLYINGATTRIBS,
            SPACTION_DOWNLOADING,
            SPACTION_SEARCHING_INTERNET,
            SPACTION_CALCULATING,
            SPACTION_UPLOADING,
            SPACTION_SEARCHING_FILES,
            SPACTION_DELETING,
            SPACTION_RENAMING,
            SPACTION_FORMATTING,
            SPACTION_COPY_MOVING,
        }
    }
}
