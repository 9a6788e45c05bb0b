/*
 * Watches a rooted directory with overlapped ReadDirectoryChangesExW reads bound to the thread
 * pool, and raises Event for the parsed native change records. Start opens the directory,
 * allocates the unmanaged buffer and the OVERLAPPED, and issues the first read. The static
 * CompletionRoutine finds the instance through a GCHandle stored in the OVERLAPPED, parses the
 * records and re-arms the read. With synthetization options set, OnPreviewEvent holds events in a
 * circular buffer under a static lock. There it merges a delete and a create of one file id into a
 * rename, and adds created events for a new directory's children. A one-shot timer flushes
 * whatever is still held.
 */
using System;
using System.Diagnostics;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;

namespace callback.ZenteVan.Core.Utilities {
    /// <summary>
    /// Construction does not start watching; Start must be called, and every setting change goes
    /// through Restart so a running watcher picks it up.
    /// </summary>
    public class LocalFileSystemWatcher : IDisposable {
        #region Constructors

        /// <summary>
        /// Rejects a null path, a relative path, and a path whose volume FileSystemEntry cannot
        /// resolve. The volume GUID is kept for event args and for id lookups during synthesis. The
        /// defaults are: watch the subtree, a 64 KiB buffer, and name, attribute, size and
        /// last-write filters.
        /// </summary>
        public LocalFileSystemWatcher(
            string directoryPath,
            LocalFileSystemWatcherSynthetizeOptions synthetizeOptions = LocalFileSystemWatcherSynthetizeOptions.All
        ) {
            if (directoryPath == null) {
                throw new ArgumentNullException(nameof(directoryPath));
            }

            if (!Path.IsPathRooted(directoryPath)) {
                throw new ArgumentException(null, nameof(directoryPath));
            }

            // The handle's pointer is later written into OVERLAPPED.Offset so the static
            // completion callback can get back to this object; Dispose frees it.
            _thisHandle = GCHandle.Alloc(this);

            DirectoryPath = directoryPath;
            var fse = FileSystemEntry.FromPath(DirectoryPath, true);
            if (fse.Volume == null) {
                throw new ArgumentException("Directory path's volume cannot be determined.", nameof(directoryPath));
            }
            VolumeGuid = fse.Volume.Guid;

            IncludeSubdirectories = true;
            _bufferSize = DefaultBufferSize;
            _notifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes |
                            NotifyFilters.Size | NotifyFilters.LastWrite;

            SynthetizeOptions = synthetizeOptions;
        }

        #endregion

        #region Constants

        /// <summary>
        /// BufferSize refuses any value smaller than this one.
        /// </summary>
        public const int DefaultBufferSize = 65536;
        /// <summary>
        /// Floor applied by the SynthetizeCircularBufferSize setter.
        /// </summary>
        private const int _minSynthetizeCircularBufferSize = 10;
        /// <summary>
        /// Milliseconds the flush timer waits by default after the latest held event.
        /// </summary>
        private const int _defaultSynthetizeTimerDueTime = 100;
        /// <summary>
        /// Default widest gap, in milliseconds, for a delete and a later create to be merged into a
        /// rename.
        /// </summary>
        private const int _defaultSynthetizeMaximumtime = 200;

        #endregion

        #region Properties

        public string DirectoryPath { get; }

        public string VolumeGuid { get; }

        public LocalFileSystemWatcherSynthetizeOptions SynthetizeOptions { get; }

        public virtual ILogger Logger { get; set; }

        #region Synthetization properties

        private int _synthetizeCircularBufferSize = _minSynthetizeCircularBufferSize;
        /// <summary>
        /// An equal value is ignored; anything else is applied through Restart, with values below
        /// 10 raised to 10. For example, setting 4 stores 10, and the getter then returns 10.
        /// </summary>
        public virtual int SynthetizeCircularBufferSize {
            get {
                return _synthetizeCircularBufferSize;
            }
            set {
                if (_synthetizeCircularBufferSize == value) {
                    return;
                }
                Restart(
                    () => {
                        _synthetizeCircularBufferSize = Math.Max(value, _minSynthetizeCircularBufferSize);
                    }
                );
            }
        }

        private int _synthetizeTimerDuetime = _defaultSynthetizeTimerDueTime;
        /// <summary>
        /// Delay the flush timer waits after the latest held event; values below 20 become 20, so 5
        /// is stored as 20.
        /// </summary>
        public virtual int SynthetizeTimerDuetime {
            get {
                return _synthetizeTimerDuetime;
            }
            set {
                if (_synthetizeTimerDuetime == value) {
                    return;
                }
                Restart(
                    () => {
                        _synthetizeTimerDuetime = Math.Max(value, 20);
                    }
                );
            }
        }

        private int _synthetizeMaximumTime = _defaultSynthetizeMaximumtime;
        /// <summary>
        /// Widest gap between EventTime values for a held Deleted and a later Created with the same
        /// id to be merged into a Renamed; the floor is 20.
        /// </summary>
        public virtual int SynthetizeMaximumTime {
            get {
                return _synthetizeMaximumTime;
            }
            set {
                if (_synthetizeMaximumTime == value) {
                    return;
                }
                Restart(
                    () => {
                        _synthetizeMaximumTime = Math.Max(value, 20);
                    }
                );
            }
        }

        #endregion

        #region IFileWatcher properties

        /// <summary>
        /// True while the directory handle field is non-zero, which Stop resets to zero.
        /// </summary>
        public bool IsStarted {
            get {
                return _directoryHandle != IntPtr.Zero;
            }
        }

        public virtual bool IncludeSubdirectories {
            get {
                return _includeSubdirectories;
            }
            set {
                if (_includeSubdirectories == value) {
                    return;
                }
                Restart(
                    () => {
                        _includeSubdirectories = value;
                    }
                );
            }
        }

        /// <summary>
        /// When true, paths stay as the native record gives them, relative to DirectoryPath;
        /// otherwise ProcessNotification combines them with it. No restart is needed because the
        /// flag is read for each record.
        /// </summary>
        public virtual bool SetRelativePaths { get; set; }

        public virtual NotifyFilters NotifyFilter {
            get {
                return _notifyFilter;
            }
            set {
                // A zero filter is rejected because ReadChanges would then issue no read at all.
                if (value == default(NotifyFilters))
                    throw new ArgumentOutOfRangeException(nameof(value));

                if (_notifyFilter == value) {
                    return;
                }
                Restart(
                    () => {
                        _notifyFilter = value;
                    }
                );
            }
        }

        public virtual int BufferSize {
            get {
                return _bufferSize;
            }
            set {
                // The new size takes effect only when Start reallocates the buffer, which Restart
                // does if the watcher is running.
                if (value < DefaultBufferSize)
                    throw new ArgumentOutOfRangeException(nameof(value));

                if (_bufferSize == value) {
                    return;
                }
                Restart(
                    () => {
                        _bufferSize = value;
                    }
                );
            }
        }

        /// <summary>
        /// Largest byte offset of a record start seen so far; it is only raised by
        /// ProcessNotification and never lowered.
        /// </summary>
        public int BufferMaximumUsedSize { get; private set; }

        #endregion

        #endregion

        #region Privates/internals

        #region Private fields

        /// <summary>
        /// Held in a static field so the delegate passed to native code stays reachable and is not
        /// collected while reads are pending.
        /// </summary>
        private static readonly OVERLAPPED_COMPLETION_ROUTINE _completionRoutine = CompletionRoutine;

        private static object _syncObject;

        /// <summary>
        /// Created once through CompareExchange so racing first callers all get the same object;
        /// because it is static, the lock is shared by every watcher instance.
        /// </summary>
        private static object SyncObject {
            get {
                if (_syncObject == null) {
                    var newObject = new object();
                    Interlocked.CompareExchange(ref _syncObject, newObject, null);
                }
                return _syncObject;
            }
        }

        private GCHandle _thisHandle;
        private IntPtr _directoryHandle;
        private IntPtr _buffer;
        private IntPtr _overlapped;
        private int _bufferSize;
        private NotifyFilters _notifyFilter;
        private bool _includeSubdirectories;
        private bool _disposedValue;

        private Timer _synthetizeTimer;
        private ConcurrentCircularCollection<SyntheticLocalFileSystemWatcherEventArgs> _synthetizeCircularBuffer;

        #endregion

        #region Constants

        /// <summary>
        /// CreateFile arguments: list-directory access, full sharing so other processes can still
        /// rename and delete, backup semantics (needed to open a directory handle), and overlapped
        /// I/O for asynchronous reads.
        /// </summary>
        private const int FILE_LIST_DIRECTORY = 0x1;
        private const int FILE_SHARE_READ = 0x1;
        private const int FILE_SHARE_WRITE = 0x2;
        private const int FILE_SHARE_DELETE = 0x4;
        private const int OPEN_EXISTING = 0x3;
        private const int FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        private const int FILE_FLAG_OVERLAPPED = 0x40000000;

        #endregion

        #region P/Invoke

        /// <summary>
        /// Asking for ReadDirectoryNotifyExtendedInformation makes the buffer hold
        /// FILE_NOTIFY_EXTENDED_INFORMATION records, which carry the ids, times and sizes used by
        /// the event args.
        /// </summary>
        [DllImport("kernel32", SetLastError = true)]
        private static extern bool ReadDirectoryChangesExW(
            IntPtr hDirectory,
            IntPtr lpBuffer,
            int nBufferLength,
            bool bWatchSubtree,
            NotifyFilters dwNotifyFilter,
            out int lpBytesReturned,
            IntPtr lpOverlapped,
            OVERLAPPED_COMPLETION_ROUTINE lpCompletionRoutine,
            READ_DIRECTORY_NOTIFY_INFORMATION_CLASS ReadDirectoryNotifyInformationClass);

        /// <summary>
        /// Binds the handle to the thread pool so each completed read calls the given routine on a
        /// pool thread.
        /// </summary>
        [DllImport("kernel32")]
        private static extern bool BindIoCompletionCallback(
            IntPtr handle,
            OVERLAPPED_COMPLETION_ROUTINE function,
            int flags);

        [DllImport("kernel32")]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32")]
        private static extern bool CancelIoEx(IntPtr handle, IntPtr lpOverlapped);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateFile(
            string lpFileName,
            int dwDesiredAccess,
            int dwShareMode,
            IntPtr lpSecurityAttributes,
            int dwCreationDisposition,
            int dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        #endregion

        #region Logging

        private void Log(TraceLevel level, object value, [CallerMemberName] string methodName = null) {
            Logger?.Log(level, value, methodName);
        }

        #endregion

        #region Helper functions

        /// <summary>
        /// Puts the 64-bit id into the first eight bytes of an otherwise zero 16-byte array, and
        /// ToUInt64Id reads those eight bytes back, so the pair round-trips. On a little-endian
        /// machine, 1 becomes 00000001-0000-0000-0000-000000000000.
        /// </summary>
        public static Guid ToGuidId(ulong id) {
            var buffer = new byte[16];
            byte[] buffer2 = BitConverter.GetBytes(id);
            System.Buffer.BlockCopy(buffer2, 0, buffer, 0, buffer2.Length);
            return new Guid(buffer);
        }

        public static ulong ToUInt64Id(Guid id) {
            return BitConverter.ToUInt64(id.ToByteArray(), 0);
        }

        #endregion
        #endregion 

        #region IFileWatcher implementation
        /// <summary>
        /// Stop always runs first, so the action changes settings while no read is pending and no
        /// buffer is in use. Start is called again only if a handle existed beforehand.
        /// </summary>
        protected virtual void Restart(Action action) {
            if (action == null) {
                throw new ArgumentNullException("action");
            }

            var wasStarted = _directoryHandle != IntPtr.Zero;
            Stop();

            action();

            if (wasStarted) {
                Start();
            }
        }

        /// <summary>
        /// Calling Stop first lets Start be called again without leaking the previous handle or
        /// buffers.
        /// </summary>
        public virtual void Start() {
            Stop();

            _directoryHandle = CreateFile(
                DirectoryPath,
                FILE_LIST_DIRECTORY,
                FILE_SHARE_READ | FILE_SHARE_WRITE | FILE_SHARE_DELETE,
                IntPtr.Zero,
                OPEN_EXISTING,
                FILE_FLAG_BACKUP_SEMANTICS | FILE_FLAG_OVERLAPPED,
                IntPtr.Zero);

            // (IntPtr)(-1) is INVALID_HANDLE_VALUE, which CreateFile returns on failure.
            if (_directoryHandle == (IntPtr)(-1)) {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            // If binding fails, the handle is closed through Stop before the exception is thrown.
            if (!BindIoCompletionCallback(_directoryHandle, _completionRoutine, 0)) {
                var error = Marshal.GetLastWin32Error();
                Stop();
                throw new Win32Exception(error);
            }

            // Created only when some synthetization option is set. A non-null buffer is what makes
            // ProcessNotification build the synthetic args that OnPreviewEvent casts to. The timer
            // has no due time until SafelyNotifyPostponedTimer schedules it.
            if (SynthetizeOptions != LocalFileSystemWatcherSynthetizeOptions.None) {
                _synthetizeCircularBuffer = new ConcurrentCircularCollection<SyntheticLocalFileSystemWatcherEventArgs>(SynthetizeCircularBufferSize);
                _synthetizeTimer = new Timer(s => SendPreviewedEvents());
            }

            _buffer = Marshal.AllocHGlobal(BufferSize);

            var overlapped = new OVERLAPPED();
            // The native layer hands this same OVERLAPPED back to CompletionRoutine, which turns
            // Offset back into the instance.
            overlapped.Offset = GCHandle.ToIntPtr(_thisHandle).ToInt64();

            _overlapped = Marshal.AllocHGlobal(Marshal.SizeOf<OVERLAPPED>());
            Marshal.StructureToPtr(overlapped, _overlapped, false);

            // With throwOnError true, a failing first read stops the watcher and throws to the
            // caller of Start.
            ReadChanges(true);
        }

        /// <summary>
        /// Each resource is taken with Interlocked.Exchange, so overlapping Stop calls free each
        /// one at most once. CancelIoEx aborts the pending read, whose completion CompletionRoutine
        /// then ignores as cancelled. Held synthetic events are dropped here, not raised.
        /// </summary>
        public virtual void Stop() {
            var directoryHandle = Interlocked.Exchange(ref _directoryHandle, IntPtr.Zero);

            if (directoryHandle != IntPtr.Zero) {
                CancelIoEx(directoryHandle, IntPtr.Zero);
                CloseHandle(directoryHandle);
            }

            var overlapped = Interlocked.Exchange(ref _overlapped, IntPtr.Zero);
            if (overlapped != IntPtr.Zero) {
                Marshal.FreeHGlobal(overlapped);
            }

            var buffer = Interlocked.Exchange(ref _buffer, IntPtr.Zero);
            if (buffer != IntPtr.Zero) {
                Marshal.FreeHGlobal(buffer);
            }

            var buf = _synthetizeCircularBuffer;
            if (buf != null) {
                lock (SyncObject) {
                    buf.Clear();
                }
            }
        }

        #endregion

        /// <summary>
        /// Negative file times give DateTime.MinValue. DateTime.FromFileTime converts to local time
        /// and throws for values beyond DateTime's range; that exception is logged and also mapped
        /// to MinValue.
        /// </summary>
        private DateTime DateTimeFromFileTime(long fileTime) {
            if (fileTime < 0) {
                return DateTime.MinValue;
            }

            try {
                return DateTime.FromFileTime(fileTime);
            }
            catch (Exception exc) {
                Log(TraceLevel.Error, "Error: " + exc, nameof(DateTimeFromFileTime));
                return DateTime.MinValue;
            }
        }
        private void SafeProcessNotification() {
            // With a debugger attached, exceptions propagate so they break where thrown; otherwise
            // they are logged and kept from escaping the thread-pool callback.
            if (Debugger.IsAttached) {
                ProcessNotification();
            }
            else {
                try {
                    ProcessNotification();
                }
                catch (Exception exc) {
                    Log(TraceLevel.Error, "Error: " + exc, nameof(SafeProcessNotification));
                }
            }
        }
        /// <summary>
        /// Walks the chain of records in _buffer, turns each into event args for OnPreviewEvent,
        /// and re-arms the read only after the whole buffer is consumed, because the next read
        /// writes into the same memory.
        /// </summary>
        private void ProcessNotification() {
            var pointer = _buffer;
            var oldPath = default(string);
            var oldParentId = default(ulong?);

            while (true) {
                // Byte offset of the current record from the buffer start (0 for the first
                // record), fed into BufferMaximumUsedSize.
                long offset = pointer.ToInt64() - _buffer.ToInt64();
                if (offset > BufferMaximumUsedSize) {
                    BufferMaximumUsedSize = (int)offset;
                }

                var notify = Marshal.PtrToStructure<FILE_NOTIFY_EXTENDED_INFORMATION>(pointer);
                // FileNameLength counts bytes of a UTF-16 name that is not null-terminated, so it
                // is halved. For example, "a.txt" has length 10 and is read as 5 characters
                // starting at the FileName field's offset.
                string path = Marshal.PtrToStringUni(pointer + (int)Marshal.OffsetOf<FILE_NOTIFY_EXTENDED_INFORMATION>("FileName"), notify.FileNameLength / 2);
                if (!SetRelativePaths) {
                    path = Path.Combine(DirectoryPath, path);
                }

                // An old-name record raises nothing; its path and parent id are held for the next
                // record. A rename of a.txt to b.txt therefore yields one Renamed event with
                // OldPath a.txt.
                if (notify.Action == FILE_ACTION.FILE_ACTION_RENAMED_OLD_NAME) {
                    oldPath = path;
                    oldParentId = notify.ParentFileId;
                }
                else {
                    bool valid = true;
                    var action = default(WatcherChangeTypes);

                    switch (notify.Action) {
                        case FILE_ACTION.FILE_ACTION_ADDED:
                            action = WatcherChangeTypes.Created;
                            oldPath = null;
                            oldParentId = null;
                            break;
                        case FILE_ACTION.FILE_ACTION_MODIFIED:
                            action = WatcherChangeTypes.Changed;
                            oldPath = null;
                            oldParentId = null;
                            break;
                        case FILE_ACTION.FILE_ACTION_REMOVED:
                            action = WatcherChangeTypes.Deleted;
                            oldPath = null;
                            oldParentId = null;
                            break;
                        // Only this case keeps the held old path and parent id; the other cases
                        // clear them, and unknown action values are dropped.
                        case FILE_ACTION.FILE_ACTION_RENAMED_NEW_NAME:
                            action = WatcherChangeTypes.Renamed;
                            break;
                        default:
                            valid = false;
                            break;
                    }

                    if (valid) {
                        LocalFileSystemWatcherEventArgs e;

                        // This buffer exists only when synthetization is enabled, and
                        // OnPreviewEvent then casts to the synthetic type, so the two branches
                        // must build matching data.
                        if (_synthetizeCircularBuffer != null) {
                            e = new SyntheticLocalFileSystemWatcherEventArgs(
                                path: path,
                                oldPath: oldPath,
                                action: action,
                                creationTime: DateTimeFromFileTime(notify.CreationTime),
                                lastModificationTime: DateTimeFromFileTime(notify.LastModificationTime),
                                lastChangeTime: DateTimeFromFileTime(notify.LastChangeTime),
                                lastAccessTime: DateTimeFromFileTime(notify.LastAccessTime),
                                allocatedLength: notify.AllocatedLength,
                                size: notify.FileSize,
                                attributes: notify.FileAttributes,
                                reparsePointTag: notify.ReparsePointTag,
                                id: notify.FileId,
                                parentId: notify.ParentFileId,
                                oldParentId: oldParentId,
                                volumeGuid: VolumeGuid);
                        }
                        else {
                            e = new LocalFileSystemWatcherEventArgs(
                                path: path,
                                oldPath: oldPath,
                                action: action,
                                creationTime: DateTimeFromFileTime(notify.CreationTime),
                                lastModificationTime: DateTimeFromFileTime(notify.LastModificationTime),
                                lastChangeTime: DateTimeFromFileTime(notify.LastChangeTime),
                                lastAccessTime: DateTimeFromFileTime(notify.LastAccessTime),
                                allocatedLength: notify.AllocatedLength,
                                size: notify.FileSize,
                                attributes: notify.FileAttributes,
                                reparsePointTag: notify.ReparsePointTag,
                                id: notify.FileId,
                                parentId: notify.ParentFileId,
                                oldParentId: oldParentId,
                                volumeGuid: VolumeGuid);
                        }

                        OnPreviewEvent(e);
                    }

                    // Cleared after every record that is not an old name, so a held old name pairs
                    // only with the record right after it.
                    oldPath = null;
                    oldParentId = null;
                }

                // NextEntryOffset is relative to the current record and is zero on the last one.
                if (notify.NextEntryOffset == 0) {
                    break;
                }

                pointer += notify.NextEntryOffset;
            }

            ReadChanges(false);
        }

        /// <summary>
        /// Changed events, and every event when the options are None, bypass the hold buffer and
        /// are raised at once.
        /// </summary>
        protected virtual bool SkipSynthetization(LocalFileSystemWatcherEventArgs e) {
            if (SynthetizeOptions == LocalFileSystemWatcherSynthetizeOptions.None) {
                return true;
            }
            if (e.Action == WatcherChangeTypes.Changed) {
                return true;
            }
            return false;
        }

        protected virtual void OnPreviewEvent(LocalFileSystemWatcherEventArgs e) {
            if (e == null) {
                throw new ArgumentNullException(nameof(e));
            }

            if (SkipSynthetization(e)) {
                OnEvent(this, e);
            }
            else {
                // All synthesis runs under the shared lock, so the timer flush in
                // SendPreviewedEvents and completion threads never touch the circular buffer at
                // the same time.
                lock (SyncObject) {
                    var dirMoveHandled = false;

                    var syntheticEvent = (SyntheticLocalFileSystemWatcherEventArgs)e;

                    // dirMoveHandled becomes true for any action when this option is set. That
                    // later keeps Deleted events from being raised straight away, even when the
                    // buffer is empty.
                    if (SynthetizeOptions.HasFlag(LocalFileSystemWatcherSynthetizeOptions.CutAndPasteToRename)) {
                        dirMoveHandled = true;

                        // match create-delete, and replace to rename
                        if (e.Action == WatcherChangeTypes.Created) {
                            // Scans held events newest first; events already merged are marked
                            // invalid and skipped.
                            foreach (var oldEvent in _synthetizeCircularBuffer.ReverseEnumerate()) {
                                if (oldEvent._invalid) {
                                    continue;
                                }

                                // The search ends at the first held event older than the window.
                                // With 200 ms, a Deleted 150 ms earlier can match, but one 250 ms
                                // earlier stops the scan.
                                if ((e.EventTime - oldEvent.EventTime).TotalMilliseconds > SynthetizeMaximumTime) {
                                    break;
                                }

                                // A match needs the same file id and volume. For example, Deleted
                                // id 42 in one folder followed by Created id 42 in another becomes
                                // one Renamed whose OldPath comes from the delete.
                                if (oldEvent.Action == WatcherChangeTypes.Deleted && oldEvent.Id == syntheticEvent.Id &&
                                    oldEvent.VolumeGuid == syntheticEvent.VolumeGuid) {
                                    // The merged event takes its times and allocated length from
                                    // the delete, and its path, size, attributes and ids from the
                                    // create. Both originals are kept in _sourceEvents.
                                    var newEvent = new SyntheticLocalFileSystemWatcherEventArgs(
                                        path: syntheticEvent.Path,
                                        oldPath: oldEvent.Path,
                                        action: WatcherChangeTypes.Renamed,
                                        creationTime: oldEvent.CreationTime,
                                        lastModificationTime: oldEvent.LastModificationTime,
                                        lastChangeTime: oldEvent.LastChangeTime,
                                        lastAccessTime: oldEvent.LastAccessTime,
                                        allocatedLength: oldEvent.AllocatedLength,
                                        size: syntheticEvent.Size,
                                        attributes: syntheticEvent.Attributes,
                                        reparsePointTag: syntheticEvent.ReparsePointTag,
                                        id: syntheticEvent._id,
                                        parentId: syntheticEvent._parentId,
                                        oldParentId: oldEvent._parentId,
                                        volumeGuid: syntheticEvent.VolumeGuid)
                                    {
                                        _sourceEvents = new List<LocalFileSystemWatcherEventArgs>(),
                                    };
                                    newEvent._sourceEvents.Add(oldEvent);
                                    newEvent._sourceEvents.Add(e);

                                    // Marking the held delete invalid stops the timer flush or a
                                    // later eviction from raising it again; the create itself is
                                    // never held.
                                    oldEvent._invalid = true;
                                    OnEvent(this, newEvent);
                                    SafelyNotifyPostponedTimer();
                                    return;
                                }
                            }
                        }
                    }

                    // create virtual created events for childrens of directory
                    if (SynthetizeOptions.HasFlag(LocalFileSystemWatcherSynthetizeOptions.CreateFolderWithChildren)) {
                        // For a Created event, the entry is looked up by file id on this watcher's
                        // volume. If it is a directory, a Created event is raised for each
                        // enumerated child before the directory's own event goes further in this
                        // method.
                        if (e.Action == WatcherChangeTypes.Created) {
                            IOUtilities.WrapSharingViolations(
                                () => {
                                    var directory = FileSystemEntry.FromId(VolumeGuid, e.Id, false);
                                    if (directory != null) {
                                        if (directory.IsDirectory) {
                                            foreach (var child in directory.EnumerateAllChildren(FileSystemEntryEnumerationOptions.None)) {
                                                // Children's LastChangeTime and LastAccessTime both
                                                // come from the last write time, converted from UTC
                                                // to local to match the native-record events.
                                                var childEvent = new SyntheticLocalFileSystemWatcherEventArgs(
                                                    path: child.FullName,
                                                    oldPath: null,
                                                    action: WatcherChangeTypes.Created,
                                                    creationTime: child.CreationTimeUtc.ToLocalTime(),
                                                    lastModificationTime: child.LastWriteTimeUtc.ToLocalTime(),
                                                    lastChangeTime: child.LastWriteTimeUtc.ToLocalTime(),
                                                    lastAccessTime: child.LastWriteTimeUtc.ToLocalTime(),
                                                    allocatedLength: (ulong)child.AllocationSize,
                                                    size: child.Size,
                                                    attributes: child.Attributes,
                                                    reparsePointTag: child.ReparsePointTag,
                                                    id: ToUInt64Id(child.Id),
                                                    parentId: ToUInt64Id(child.Parent.Id),
                                                    oldParentId: null,
                                                    volumeGuid: child.Volume.Guid);
                                                OnEvent(this, childEvent);
                                            }

                                            SafelyNotifyPostponedTimer();
                                        }
                                    }
                                });
                        }
                    }

                    // Deleted events are raised at once only if nothing is held and move matching
                    // is off. Otherwise they are held so that a Created arriving within the window
                    // can pair with them.
                    if (syntheticEvent.Action == WatcherChangeTypes.Deleted) {
                        if (_synthetizeCircularBuffer.Count == 0 && !dirMoveHandled) {
                            OnEvent(this, syntheticEvent);
                            return;
                        }
                    }
                    else {
                        // Other events go straight out when nothing is held; otherwise they join
                        // the buffer behind the held ones so their order is kept.
                        if (_synthetizeCircularBuffer.Count == 0) {
                            OnEvent(this, syntheticEvent);
                            return;
                        }
                    }

                    var oldestEnqueued = _synthetizeCircularBuffer.Add(syntheticEvent);
                    // An event handed back by Add is raised now, unless it was already merged into
                    // a rename.
                    if (oldestEnqueued != null && !oldestEnqueued._invalid) {
                        OnEvent(this, oldestEnqueued);
                    }

                    SafelyNotifyPostponedTimer();
                }
            }
        }

        /// <summary>
        /// Reschedules the timer as one-shot (period 0) SynthetizeTimerDuetime ms ahead on every
        /// call, so the flush runs only once events pause. An ObjectDisposedException from a
        /// disposed timer is ignored.
        /// </summary>
        private void SafelyNotifyPostponedTimer() {
            if (_synthetizeCircularBuffer.Count > 0) {
                try {
                    _synthetizeTimer.Change(SynthetizeTimerDuetime, 0);
                }
                catch (ObjectDisposedException) {
                }
            }
        }

        /// <summary>
        /// Timer callback that raises every held event not merged into a rename, in buffer order,
        /// then empties the buffer, all under the shared lock.
        /// </summary>
        private void SendPreviewedEvents() {
            lock (SyncObject) {
                foreach (var e in _synthetizeCircularBuffer) {
                    if (e._invalid) {
                        continue;
                    }
                    OnEvent(this, e);
                }
                _synthetizeCircularBuffer.Clear();
            }
        }

        /// <summary>
        /// These raisers always pass this as the sender and ignore the sender argument.
        /// </summary>
        protected virtual void OnEvent(object sender, LocalFileSystemWatcherEventArgs e) {
            Event?.Invoke(this, e);
        }
        protected virtual void OnBufferTooSmall(object sender, EventArgs e) {
            BufferTooSmall?.Invoke(this, e);
        }
        protected virtual void OnError(object sender, ErrorEventArgs e) {
            Error?.Invoke(this, e);
        }

        public event EventHandler<LocalFileSystemWatcherEventArgs> Event;

        public event EventHandler BufferTooSmall;

        public event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Fields are copied to locals, and the read is skipped silently if any is zero, which is
        /// the state Stop leaves behind. throwOnError is true only when called from Start; from the
        /// completion path, failures are only logged.
        /// </summary>
        private void ReadChanges(bool throwOnError) {
            var buffer = _buffer;
            var directoryHandle = _directoryHandle;
            var overlapped = _overlapped;
            var bufferSize = BufferSize;
            var notifyFilter = NotifyFilter;

            if (buffer == IntPtr.Zero
                    || directoryHandle == IntPtr.Zero
                        || overlapped == IntPtr.Zero
                            || bufferSize == 0
                                || notifyFilter == default(NotifyFilters)) {
                return;
            }

            int bytesReturned;
            // No completion routine is passed, because BindIoCompletionCallback already routes
            // this handle's completions to CompletionRoutine.
            if (!ReadDirectoryChangesExW(
                directoryHandle,
                buffer,
                bufferSize,
                IncludeSubdirectories,
                notifyFilter,
                out bytesReturned,
                overlapped,
                null,
                READ_DIRECTORY_NOTIFY_INFORMATION_CLASS.ReadDirectoryNotifyExtendedInformation)) {
                var error = Marshal.GetLastWin32Error();

                if (!throwOnError) {
                    Log(TraceLevel.Error, "ReadDirectoryChangesExW error: 0x" + error.ToHex(), nameof(ReadChanges));
                    return;
                }

                Stop();
                throw new Win32Exception(error);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread once for each completed read.
        /// </summary>
        private static void CompletionRoutine(
            int errorCode,
            uint numberOfBytesTransfered,
            ref OVERLAPPED overlapped) {
            const int CancelledErrorCode = -1073741536;

            if (errorCode == CancelledErrorCode) {
                // Cancelled = no new data, just shutdown
                return;
            }

            LocalFileSystemWatcher watcher = null;
            try {
                // Turns the GCHandle pointer that Start put in Offset back into the instance; if
                // that fails, the completion is dropped.
                watcher = (LocalFileSystemWatcher)GCHandle.FromIntPtr((IntPtr)overlapped.Offset).Target;
            }
            catch {
                // ignore cast exception if object was freed, for e.g. under really heavy app quitting I/O
            }

            if (watcher != null) {
                // On any error, the read is re-armed before Error is raised. Code 1022 then falls
                // through to the check below, while other codes stop here.
                if (errorCode != 0) {
                    watcher.Log(TraceLevel.Warning, "CompletionRoutine error: " + errorCode.ToHex(), nameof(CompletionRoutine));
                    watcher.ReadChanges(false);
                    watcher.OnError(watcher, new ErrorEventArgs(new Win32Exception(errorCode)));
                    if (errorCode != 1022) {
                        return;
                    }
                }
                // This will occur if ERROR_NOTIFY_ENUM_DIR occurs.
                // The buffer throws away its changes when too much activity occurs at once and must be resized.
                // In this case, users must synthesize a Changed event for the top-most directory.
                if (numberOfBytesTransfered == 0 && errorCode == 1022) {
                    watcher.Log(TraceLevel.Warning, "Too many changes at once in directory.", nameof(CompletionRoutine));
                    watcher.OnBufferTooSmall(watcher, EventArgs.Empty);
                    return;
                }

                // Completions that get this far are parsed; ProcessNotification re-arms the read
                // when it finishes.
                watcher.SafeProcessNotification();
            }
        }

        enum READ_DIRECTORY_NOTIFY_INFORMATION_CLASS {
            ReadDirectoryNotifyInformation = 1,
            ReadDirectoryNotifyExtendedInformation = 2,
        }

        private delegate void OVERLAPPED_COMPLETION_ROUTINE(
            int dwErrorCode,
            uint dwNumberOfBytesTransfered,
            ref OVERLAPPED lpOverlapped);

        /// <summary>
        /// Native action codes as found in each record's Action field.
        /// </summary>
        enum FILE_ACTION {
            FILE_ACTION_ADDED = 0x00000001,
            FILE_ACTION_REMOVED = 0x00000002,
            FILE_ACTION_MODIFIED = 0x00000003,
            FILE_ACTION_RENAMED_OLD_NAME = 0x00000004,
            FILE_ACTION_RENAMED_NEW_NAME = 0x00000005,
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct FILE_NOTIFY_EXTENDED_INFORMATION {
            public int NextEntryOffset;
            public FILE_ACTION Action;
            public long CreationTime;
            public long LastModificationTime;
            public long LastChangeTime;
            public long LastAccessTime;
            public ulong AllocatedLength;
            public long FileSize;
            public FileAttributes FileAttributes;
            public uint ReparsePointTag;
            public ulong FileId;
            public ulong ParentFileId;
            public int FileNameLength;
            public char FileName;
        }

        [StructLayout(LayoutKind.Sequential)]
        struct OVERLAPPED {
            public IntPtr InternalLow;
            public IntPtr InternalHigh;
            /// <summary>
            /// A single 64-bit field covering the native offset pair; Start uses it to carry the
            /// GCHandle pointer.
            /// </summary>
            public long Offset;
            public IntPtr hEvent;
        }

        #region IDisposable implementation

        /// <summary>
        /// With disposing true, Stop releases the handle and unmanaged memory. The GCHandle is
        /// freed in either case, and the flag turns repeat calls into no-ops.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    Stop();
                }

                // free unmanaged resources (unmanaged objects) and override finalizer
                _thisHandle.Free();
                _disposedValue = true;

                _synthetizeTimer?.Dispose();
            }
        }

        ~LocalFileSystemWatcher()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
