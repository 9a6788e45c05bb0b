/*
 * Turns one local directory tree into a synchronization endpoint: it lists entries, creates,
 * renames, moves and deletes them, reads and writes their content, and reports disk changes as
 * events. Raw notifications from LocalFileSystemWatcher are queued onto a dedicated scheduler.
 * They then pass the self-event filters and the optional attribute filter, and are finally raised
 * through Event as SyncFileSystemEventArgs. Every write under the root registers a short-lived
 * filter around the disk operation, so the watcher notifications it causes are dropped instead of
 * coming back as new changes. Entry ids pair a volume GUID with a per-volume file Guid, and
 * entries on the root's own volume carry only the Guid. The EndPointSynchronizer must be assigned
 * before logging, temp paths or job handling work, because that setter computes TempDirectoryPath
 * and subscribes to job changes.
 */
using callback.ZenteVan.Core.Utilities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// Implements the read, write, events and direct-content interfaces over one rooted directory.
    /// Its state is fixed at construction (root path, volume, root id, watcher, scheduler), except
    /// for the synchronizer link and the self-event filter list.
    /// </summary>
    public class LocalFileSystem : ISyncFileSystemRead, ISyncFileSystem, ISyncFileSystemWrite, ISyncFileSystemEvents, IDirectContentAccess, IDisposable
    {
        /// <summary>
        /// Raised by SendEvent from inside tasks queued to _eventScheduler, not on the watcher's
        /// own callback thread. It fires only for events that survived IsFiltered and, when
        /// enabled, IsFilteredByAttributes.
        /// </summary>
        public event EventHandler<SyncFileSystemEventArgs> Event;
        /// <summary>
        /// Raised once per child by IncludeEntry during EnumerateEntries. Handlers decide through
        /// IsIncluded whether the child becomes a StateSyncEntry.
        /// </summary>
        public event EventHandler<LocalFileSystemEntryIncludeEventArgs> Including;

        /// <summary>
        /// Set by Dispose(bool) so that a second dispose call does nothing.
        /// </summary>
        private bool _disposedValue;
        /// <summary>
        /// Stays null until the EndPointSynchronizer setter runs. While it is null, Log writes
        /// nothing and the job-change and attribute-filter paths skip their work.
        /// </summary>
        private EndPointSynchronizer _endPointSynchronizer;
        /// <summary>
        /// Runs watcher event processing off the watcher's callback. It is created in the
        /// constructor and disposed together with the watcher.
        /// </summary>
        private readonly SingleThreadTaskScheduler _eventScheduler;
        /// <summary>
        /// Static, so it is shared by all instances in the process. It flips from 0 to 1 once,
        /// which limits the environment log block to the first synchronizer assignment anywhere.
        /// </summary>
        private static int _logged;
        /// <summary>
        /// Filters active while this instance changes the disk itself. Entries are added before
        /// each write and removed after the write, or later once the filter's duration has passed.
        /// </summary>
        private readonly ConcurrentList<LocalFileSystemEventFilter> _selfEventsFilters = new();

        /// <summary>
        /// Validates and canonicalises the root, then builds and wires the watcher before resolving
        /// the volume. Options defaults to a new LocalFileSystemOptions when null.
        /// </summary>
        public LocalFileSystem(string directoryPath, LocalFileSystemOptions options = default)
        {
            if (directoryPath == null) { throw new ArgumentNullException(nameof(directoryPath)); }
            // Relative roots are rejected. The later prefix checks (PathIsChild,
            // GetRelativePathFromFullPath) compare against an absolute DirectoryPath.
            if (!Path.IsPathRooted(directoryPath)) { throw new ArgumentException(default, nameof(directoryPath)); }
            FileSystemEntry entry = FileSystemEntry.FromPath(directoryPath, true);
            // Stores the resolved final path (VOLUME_NAME_DOS form) rather than the caller's text.
            // That resolved form is what every under-root check and relative-path computation
            // compares against.
            DirectoryPath = GetFullPath(entry, true);
            Options = options ?? new LocalFileSystemOptions();
            // DirectoryPath and Options are assigned before this virtual call because NewWatcher
            // runs before any derived constructor body and the default implementation reads
            // DirectoryPath.
            Watcher = NewWatcher();
            if (Watcher == null) { throw new InvalidOperationException(); }
            // Environment.TickCount is appended so schedulers of different instances get
            // distinguishable names.
            _eventScheduler = new SingleThreadTaskScheduler("_event_scheduler" + Environment.TickCount);
            // Routes the watcher's own diagnostics through this instance's Log, so they get the
            // same prefix and stay silent until a synchronizer is assigned.
            Watcher.Logger = new Logger(this);
            // Sets a floor on the buffer size: a configured 16384 becomes 65536, while 131072 is
            // kept as is.
            Watcher.BufferSize = Math.Max(Options.EventsWatcherBufferSize, 65536);
            // The watcher callbacks only forward to virtual methods, so derived types can change
            // event handling without re-subscribing.
            Watcher.Event +=
                (object s, LocalFileSystemWatcherEventArgs e) =>
                {
                    OnPreviewWatcherEvent(e);
                };
            Watcher.BufferTooSmall +=
                (object s, EventArgs e) =>
                {
                    OnWatcherBufferTooSmall(e);
                };
            Watcher.Error +=
                (object s, ErrorEventArgs e) =>
                {
                    OnWatcherError(e);
                };
            // This check comes after the watcher is built because entry.Volume supplies both the
            // id prefix and the root Guid below.
            if (entry.Volume == null) { throw new ArgumentException("Directory path's volume cannot be determined.", nameof(directoryPath)); }
            // Compared in GetId to decide whether an id needs a volume prefix.
            VolumeGuid = entry.Volume.Guid;
            // Returned by ParseId for an empty id, so "" resolves to the root directory.
            DirectoryId = entry.Id;
            // Copied once at construction, so every filter created later by this instance uses the
            // same lifetime.
            SelfEventsFilterMaximumDuration = Options.SelfEventsFilterMaximumDuration;
        }

        public string DirectoryPath { get; }

        /// <summary>
        /// Null until EndPointSynchronizer is assigned. GetOrCreateEntry with IsTemporary combines
        /// it with the file name.
        /// </summary>
        public string TempDirectoryPath { get; private set; }

        public LocalFileSystemOptions Options { get; }

        public string VolumeGuid { get; }

        public Guid DirectoryId { get; }

        public TimeSpan SelfEventsFilterMaximumDuration { get; }

        protected LocalFileSystemWatcher Watcher { get; }

        /// <summary>
        /// Assigning the synchronizer finishes initialisation: it picks the temp directory, writes
        /// the diagnostic log lines and subscribes OnJobChanged. Each assignment adds another
        /// JobChanged subscription on that synchronizer's MultiPointSynchronizer.
        /// </summary>
        public virtual EndPointSynchronizer EndPointSynchronizer
        {
            get =>
                _endPointSynchronizer;
            set
            {
                if (value == null) { throw new ArgumentNullException(nameof(value)); }
                _endPointSynchronizer = value;
                if (!String.IsNullOrWhiteSpace(Options.TempDirectoryPath))
                {
                    TempDirectoryPath = Options.TempDirectoryPath;
                }
                else
                {
                    // Default temp folder: LocalApplicationData\<runtime type
                    // name>\$Temp\<synchronizer Identifier>. GetType() uses the runtime type, so a
                    // derived class gets its own folder name.
                    TempDirectoryPath =
                        Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            GetType().Name,
                            "$Temp",
                            value.Identifier);
                }
                // Interlocked.Exchange returns the previous value, so only the first caller in the
                // process sees 0, even with concurrent assignments.
                if (Interlocked.Exchange(ref _logged, 1) == 0)
                {
                    Log(TraceLevel.Info, "Windows Version: " + Environment.OSVersion.VersionString);
                    Log(TraceLevel.Info, "Windows Kernel Version: " + WindowsUtilities.KernelVersion?.ToString());
                    Log(TraceLevel.Info, "Windows Filter Driver Version: " + OnDemandLocalFileSystem.FilterDriverVersion);
                    Log(TraceLevel.Info, "OBSARIO Shell Version: " + AssemblyUtilities.GetInformationalVersion(typeof(LocalFileSystem).Assembly));
                    Log(TraceLevel.Info, "DotNet Version " + AssemblyUtilities.GetInformationalVersion(typeof(int).Assembly));
                    Log(TraceLevel.Info, "Windows Search Service Running " + DiagnosticsInformation.IsWindowsSearchServiceRunning());
                    Log(TraceLevel.Info, "UAC Enabled " + DiagnosticsInformation.IsUACEnabled());
                    Log(TraceLevel.Info, "Token Elevation Type " + DiagnosticsInformation.GetTokenElevationType());
                }
                // RootId is an explicit interface member, so it has to be read through the
                // interface cast.
                Log(TraceLevel.Info, "RootId: '" + ((ISyncFileSystem)this).RootId + "'.");
                Log(TraceLevel.Info, "Options.EventsWatcherBufferSize: " + Options.EventsWatcherBufferSize);
                Log(TraceLevel.Info, "Options.FilterBySyncEntryAttributes: " + Options.FilterBySyncEntryAttributes);
                Log(TraceLevel.Info, "Options.NotifyShell: " + Options.NotifyShell);
                Log(TraceLevel.Info, "Options.SelfEventsFilterMaximumDuration: " + Options.SelfEventsFilterMaximumDuration);
                Log(TraceLevel.Info, "Options.TempDirectoryPath: " + Options.TempDirectoryPath);
                // From here on, deleted jobs reach OnJobChanged, which may recreate missing parent
                // directories.
                _endPointSynchronizer.MultiPointSynchronizer.JobChanged += OnJobChanged;
            }
        }

        /// <summary>
        /// Same as EndPointSynchronizer, but it throws SynchronizationException SYN0015 instead of
        /// returning null.
        /// </summary>
        internal EndPointSynchronizer EpSync
        {
            get
            {
                EndPointSynchronizer epSync = EndPointSynchronizer;
                if (epSync == null)
                {
                    throw new SynchronizationException("SYN0015: There is no associated EndPointSynchronizer. This method cannot be called at this time.");
                }
                return epSync;
            }
        }

        /// <summary>
        /// For the root on its own volume this is just DirectoryId in "N" format (32 hex digits, no
        /// braces).
        /// </summary>
        string ISyncFileSystem.RootId => GetId(VolumeGuid, DirectoryId);

        public override string ToString() =>
            DirectoryPath;

        public virtual void StartEventMonitoring() =>
            Watcher.Start();

        public virtual void StopEventMonitoring() =>
            Watcher.Stop();

        /// <summary>
        /// Only Read, Events and DirectContentAccess report true; every other capability value
        /// falls through and returns false.
        /// </summary>
        public virtual bool HasCapability(SyncFileSystemCapability capability)
        {
            switch (capability)
            {
                case SyncFileSystemCapability.Read:
                    return true;
                case SyncFileSystemCapability.Events:
                    return true;
                case SyncFileSystemCapability.DirectContentAccess:
                    return true;
            }
            return false;
        }

        private void OnJobChanged(object sender, SyncJobChangedEventArgs e) =>
            OnJobChanged(e);

        /// <summary>
        /// Runs after a job is deleted with more errors than JobMaximumErrorCount. For each failed
        /// create or change, it recreates the parent directory on disk when the state still knows
        /// that parent but its id no longer resolves locally.
        /// </summary>
        protected virtual void OnJobChanged(SyncJobChangedEventArgs e)
        {
            if (e.Type == SyncJobChangedEventType.Deleted)
            {
                EndPointSynchronizer epSync = EndPointSynchronizer;
                if (epSync != null)
                {
                    if (e.Job.State.ErrorCount > epSync.JobMaximumErrorCount)
                    {
                        SyncJobChange[] failedJobChanges =
                            e.Job.Changes.Where(c =>
                                c.State.Status == SyncJobChangeStatus.Failed &&
                                (c.Change.EventType == SyncFileSystemEventType.Created ||
                                c.Change.EventType == SyncFileSystemEventType.Changed ||
                                c.Change.EventType == SyncFileSystemEventType.ContentChanged)
                            ).ToArray();
                        foreach (SyncJobChange failedJobChange in failedJobChanges)
                        {
                            string parentFilePath = Path.GetDirectoryName(failedJobChange.Change.FilePath);
                            // An empty parent means the change sits directly under the root, for
                            // example "a.txt". There is nothing to recreate then. For "a\b\c.txt"
                            // the parent checked is "a\b".
                            if (parentFilePath.Length > 0)
                            {
                                StateSyncEntry parentEntry = epSync.StateProvider.GetEntryByFilePath(e.Job.EndPointSynchronizer, parentFilePath);
                                // The parent is missing when the state has an entry for that
                                // relative path but EntryFromId finds no file with its id on the
                                // volume.
                                if (parentEntry != null && EntryFromId(parentEntry.Id) == null)
                                {
                                    Log(TraceLevel.Info, "Creating missing parent entry for deleted job change " + failedJobChange.Trace() + ".");
                                    SyncContext context = epSync.MultiPointSynchronizer.NewContext();
                                    // The relative parent path is made absolute under
                                    // DirectoryPath. CreateEntry then builds it through the
                                    // event-filtered create helpers, so the recreation does not
                                    // come back as a local change.
                                    CreateEntry(context, Path.Combine(DirectoryPath, parentFilePath), parentEntry);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes nothing while there is no synchronizer or MultiPointSynchronizer. Messages are
        /// prefixed "LFS(&lt;Identifier&gt;):", and CallerMemberName fills in the calling member's
        /// name.
        /// </summary>
        protected virtual void Log(TraceLevel level, object value, [System.Runtime.CompilerServices.CallerMemberName] string methodName = default) =>
            EndPointSynchronizer?.MultiPointSynchronizer?.Log(level, "LFS(" + EndPointSynchronizer?.Identifier + "):" + value?.ToString(), methodName);

        protected virtual void OnEvent(object sender, SyncFileSystemEventArgs e) =>
            Event?.Invoke(sender, e);

        protected virtual void OnIncluding(object sender, LocalFileSystemEntryIncludeEventArgs e) =>
            Including?.Invoke(sender, e);

        /// <summary>
        /// Maps watcher actions to sync event types: Deleted, Created and Changed map directly and
        /// Renamed becomes Moved. Any other action, or a null entry from ToEntry, raises nothing.
        /// </summary>
        protected virtual void SendEvent(LocalFileSystemWatcherEventArgs e)
        {
            StateSyncEntry entry;
            switch (e.Action)
            {
                case WatcherChangeTypes.Deleted:
                    entry = ToEntry(e);
                    if (entry != null)
                    {
                        OnEvent(this, new SyncFileSystemEventArgs(SyncFileSystemEventType.Deleted, e.EventTime, entry));
                    }
                    break;
                case WatcherChangeTypes.Created:
                    entry = ToEntry(e);
                    if (entry != null)
                    {
                        OnEvent(this, new SyncFileSystemEventArgs(SyncFileSystemEventType.Created, e.EventTime, entry));
                    }
                    break;
                case WatcherChangeTypes.Changed:
                    entry = ToEntry(e);
                    if (entry != null)
                    {
                        OnEvent(this, new SyncFileSystemEventArgs(SyncFileSystemEventType.Changed, e.EventTime, entry));
                    }
                    break;
                case WatcherChangeTypes.Renamed:
                    entry = ToEntry(e);
                    if (entry != null)
                    {
                        // The old side of a move reuses the same id, because the file id survives
                        // a rename. Only the old parent id and the old file name distinguish it.
                        StateSyncEntry oldEntry = new StateSyncEntry();
                        oldEntry.Id = entry.Id;
                        // OldParentId.Value throws if the watcher gave no old parent. This id uses
                        // the event's VolumeGuid, so it gets a volume prefix when that differs
                        // from the root's volume.
                        oldEntry.ParentId = GetId(e.VolumeGuid, e.OldParentId.Value);
                        oldEntry.FileName = Path.GetFileName(e.OldPath);
                        OnEvent(this, new SyncFileSystemEventArgs(SyncFileSystemEventType.Moved, e.EventTime, entry, oldEntry));
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Hands each event to _eventScheduler so the watcher callback returns at once and events
        /// are processed in queue order. Any exception is logged and rethrown inside the task,
        /// which faults that task; the task is not kept here.
        /// </summary>
        protected virtual void OnPreviewWatcherEvent(LocalFileSystemWatcherEventArgs e)
        {
            if (e == null) { throw new ArgumentNullException(nameof(e)); }
            SingleThreadTaskScheduler eventScheduler = _eventScheduler;
            if (eventScheduler == null) { return; }
            Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        OnWatcherEvent(e);
                    }
                    catch
                    {
                        Log(TraceLevel.Error, "An error occurred during watcher event treatment: " + e);
                        throw;
                    }
                },
                CancellationToken.None,
                TaskCreationOptions.None,
                _eventScheduler);
        }

        /// <summary>
        /// Returns false when a self-event filter or the attribute filter drops the event, and true
        /// once SendEvent has run.
        /// </summary>
        protected virtual bool OnWatcherEvent(LocalFileSystemWatcherEventArgs e)
        {
            if (e == null) { throw new ArgumentNullException(nameof(e)); }
            if (IsFiltered(e))
            {
                Log(TraceLevel.Verbose, "Event " + e + " was filtered.");
                return false;
            }
            // The attribute filter is only consulted when the option is on, and only after the
            // cheaper self-event check has passed.
            if (Options.FilterBySyncEntryAttributes && IsFilteredByAttributes(e))
            {
                Log(TraceLevel.Verbose, "Event " + e + " was filtered by SyncEntryAttributes (" + e.Attributes.ToFullString() + ").");
                return false;
            }
            SendEvent(e);
            return true;
        }

        /// <summary>
        /// Only logs. No rescan is scheduled here, unlike in OnWatcherError.
        /// </summary>
        protected virtual void OnWatcherBufferTooSmall(EventArgs e) =>
            Log(TraceLevel.Error, "File System Watcher's buffer size (" + Watcher.BufferSize + " bytes) is too small. Events have been lost.");

        /// <summary>
        /// Since events may have been lost, it queues a full rescan of the root (AllChildren, no
        /// events) to run when the MultiPointSynchronizer is idle. Without a synchronizer it only
        /// logs.
        /// </summary>
        protected virtual void OnWatcherError(ErrorEventArgs e)
        {
            EndPointSynchronizer ep = EndPointSynchronizer;
            Log(TraceLevel.Error, "File System Watcher's has reported an error: " + e.GetException().Message + ". Events may have been lost." + (ep != null ? " Spawning a new state update." : null));
            if (ep != null)
            {
                ep.MultiPointSynchronizer.RunWhenIdle(
                    () =>
                    {
                        ep.UpdateState(ep.FileSystem.RootId, Array.Empty<SyncFileSystemEvent>(), new SyncEnumerateEntriesOptions() { Level = EnumerationLevel.AllChildren });
                    },
                    "UpdateState>" + ep.Identifier);
            }
        }

        /// <summary>
        /// Builds a one-rule filter with the instance's lifetime and activates it. The caller gets
        /// the filter back so it can pass it to RemoveSelfEventFilter when done.
        /// </summary>
        protected virtual LocalFileSystemEventFilter AddSelfEventFilter(WatcherChangeTypes action, string path)
        {
            if (path == null) { throw new ArgumentNullException(nameof(path)); }
            LocalFileSystemEventFilter filter = new LocalFileSystemEventFilter(SelfEventsFilterMaximumDuration);
            LocalFileSystemEventFilterDef fdef = new LocalFileSystemEventFilterDef(action, path);
            filter.Defs.Add(fdef);
            AddSelfEventFilter(filter);
            return filter;
        }

        protected virtual void AddSelfEventFilter(LocalFileSystemEventFilter filter)
        {
            if (filter == null) { throw new ArgumentNullException(nameof(filter)); }
            _selfEventsFilters.Add(filter);
        }

        /// <summary>
        /// Watcher notifications arrive after the disk operation returns. A filter that has not yet
        /// expired is therefore removed only after its remaining duration, which still lets those
        /// late events match; an expired one is removed at once.
        /// </summary>
        protected virtual void RemoveSelfEventFilter(LocalFileSystemEventFilter filter)
        {
            if (filter == null) { throw new ArgumentNullException(nameof(filter)); }
            if (filter.IsExpired)
            {
                _selfEventsFilters.Remove(filter);
            }
            else
            {
                Task.Delay(filter.LeftDuration)
                    .ContinueWith(t =>
                    {
                        return _selfEventsFilters.Remove(filter);
                    });
            }
        }

        /// <summary>
        /// The filter is added before the action runs so that events raised during it are caught.
        /// The finally block schedules removal even when the action throws.
        /// </summary>
        protected virtual void WithSelfEventFilter(LocalFileSystemEventFilter filter, Action action)
        {
            if (filter == null) { throw new ArgumentNullException(nameof(filter)); }
            if (action == null) { throw new ArgumentNullException(nameof(action)); }
            AddSelfEventFilter(filter);
            try
            {
                action();
            }
            finally
            {
                RemoveSelfEventFilter(filter);
            }
        }

        /// <summary>
        /// Same as the Action overload, but passes the function's result through.
        /// </summary>
        protected virtual T WithSelfEventFilter<T>(LocalFileSystemEventFilter filter, Func<T> func)
        {
            if (filter == null) { throw new ArgumentNullException(nameof(filter)); }
            if (func == null) { throw new ArgumentNullException(nameof(func)); }
            AddSelfEventFilter(filter);
            try
            {
                return func();
            }
            finally
            {
                RemoveSelfEventFilter(filter);
            }
        }

        /// <summary>
        /// Iterates over a snapshot so filters can be removed during the loop. Expired or exhausted
        /// filters are pruned as they are met, and the first matching filter ends the scan with
        /// true, leaving later stale filters for the next call.
        /// </summary>
        protected virtual bool IsFiltered(LocalFileSystemWatcherEventArgs e)
        {
            if (e == null) { throw new ArgumentNullException(nameof(e)); }
            foreach (LocalFileSystemEventFilter filter in _selfEventsFilters.ToArray(false))
            {
                if (filter.IsExpired || filter.HasReachedMaximum)
                {
                    _selfEventsFilters.Remove(filter);
                }
                else if (filter.Matches(e))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Drops a Changed event when the stored state already has the same size, normalized times,
        /// case-insensitive name and Directory/Hidden flags. For example, stored Hidden|Archive
        /// against an event with Hidden maps to Hidden on both sides, so the event is filtered.
        /// </summary>
        protected virtual bool IsFilteredByAttributes(LocalFileSystemWatcherEventArgs e)
        {
            if (e == null) { throw new ArgumentNullException(nameof(e)); }
            if (e.Action != WatcherChangeTypes.Changed)
            {
                return false;
            }
            // Without a synchronizer there is no stored state to compare against, so the event
            // goes through.
            EndPointSynchronizer epSync = EndPointSynchronizer;
            if (epSync == null)
            {
                return false;
            }
            string relativePath = GetRelativePathFromFullPath(e.Path);
            StateSyncEntry entry = epSync.StateProvider.GetEntryByFilePath(epSync, relativePath);
            if (entry == null)
            {
                return false;
            }
            FileAttributes extendedAttributes = GetFileAttributes(entry);
            // A zero value means the entry has no stored attribute value; such entries are never
            // filtered.
            if (extendedAttributes == default)
            {
                return false;
            }
            if (e.Size != entry.Size)
            {
                return false;
            }
            // Both times go through the same NormalizeDateTime before comparing, so small
            // precision differences do not keep the event alive.
            if (epSync.MultiPointSynchronizer.NormalizeDateTime(entry.LastWriteTime) != epSync.MultiPointSynchronizer.NormalizeDateTime(e.LastModificationTime))
            {
                return false;
            }
            if (epSync.MultiPointSynchronizer.NormalizeDateTime(entry.CreationTime) != epSync.MultiPointSynchronizer.NormalizeDateTime(e.CreationTime))
            {
                return false;
            }
            if (!Conversions.EqualsIgnoreCase(entry.Name, Path.GetFileName(e.Path)))
            {
                return false;
            }
            // Each side is reduced to its Directory and Hidden bits and then widened back, so only
            // those two flags take part in the comparison.
            return ToAttributes(extendedAttributes) == ToAttributes(e.Attributes);
        }

        /// <summary>
        /// Reads the complete FileAttributes that SetFileAttributes stored in the entry's extended
        /// data, returning 0 when none is stored.
        /// </summary>
        public static FileAttributes GetFileAttributes(StateSyncEntry entry)
        {
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            return entry.GetExtendedDataValue<FileAttributes>("a", default);
        }

        /// <summary>
        /// Stored as an int, alongside the reduced SyncEntryAttributes kept in entry.Attributes.
        /// </summary>
        public static void SetFileAttributes(StateSyncEntry entry, FileAttributes attributes)
        {
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            entry.SetExtendedDataValue("a", (int)attributes);
        }

        /// <summary>
        /// Strips the root prefix case-insensitively and drops one leading backslash. For a root
        /// "C:\Sync", "C:\Sync\a\b.txt" gives "a\b.txt" (assuming normalization leaves it
        /// unchanged). Paths outside the root come back normalized but still absolute, and null
        /// returns null.
        /// </summary>
        public string GetRelativePathFromFullPath(string fullPath)
        {
            if (fullPath == null) { return null; }
            fullPath = IOUtilities.NormalizePath(fullPath);
            if (!fullPath.StartsWith(this.DirectoryPath, StringComparison.OrdinalIgnoreCase))
            {
                return fullPath;
            }
            string relativePath = fullPath.Substring(this.DirectoryPath.Length);
            if (relativePath.StartsWith(@"\", StringComparison.Ordinal))
            {
                relativePath = relativePath.Substring(1);
            }
            return relativePath;
        }

        /// <summary>
        /// Records which basic-information fields differ in UpdateEntry. It only feeds the log
        /// message; any non-empty value triggers the same SetBasicInformation call.
        /// </summary>
        [Flags]
        private enum DiffReasons
        {
            None = 0,
            EntryCreationTime = 0x01,
            EntryLastWriteTime = 0x02,
            EntryAttributes = 0x04,
        }

        /// <summary>
        /// Base version: true with null endpoints, so IsSynchronized returns true without looping.
        /// An override returning false must supply a non-null endPoints list.
        /// </summary>
        protected virtual bool? IsAlwaysSynchronized(out IReadOnlyList<EndPointSynchronizer> endPoints)
        {
            endPoints = null;
            return true;
        }

        /// <summary>
        /// Tri-state result: null when synchronization cannot be decided, true when always
        /// synchronized or when every listed endpoint reports the relative path as synchronized,
        /// false at the first endpoint that does not.
        /// </summary>
        public virtual bool? IsSynchronized(string localRelativePath)
        {
            if (localRelativePath == null) { throw new ArgumentNullException(nameof(localRelativePath)); }
            if (Path.IsPathRooted(localRelativePath)) { throw new ArgumentException(default, nameof(localRelativePath)); }
            bool? alwaysSynchronized = IsAlwaysSynchronized(out IReadOnlyList<EndPointSynchronizer> endPoints);
            if (alwaysSynchronized == null)
            {
                return null;
            }
            if (alwaysSynchronized == true)
            {
                return true;
            }
            foreach (EndPointSynchronizer endPoint in endPoints)
            {
                if (!endPoint.IsSynchronized(localRelativePath))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds a state entry from watcher data alone, without touching the disk. Id and parent
        /// id get the root's own VolumeGuid, so they use the short id form.
        /// </summary>
        protected virtual StateSyncEntry ToEntry(LocalFileSystemWatcherEventArgs localEvent)
        {
            if (localEvent == null) { throw new ArgumentNullException(nameof(localEvent)); }
            StateSyncEntry sfsEntry = new StateSyncEntry()
            {
                Id = GetId(VolumeGuid, localEvent.Id),
                FileName = Path.GetFileName(localEvent.Path),
                ParentId = GetId(VolumeGuid, localEvent.ParentId),
                Attributes = ToAttributes(localEvent.Attributes),
                CreationTime = localEvent.CreationTime,
                LastWriteTime = localEvent.LastModificationTime,
                Size = localEvent.Size
            };
            // Keeps the full attribute set in extended data, while Attributes above holds only
            // Directory/Hidden. IsFilteredByAttributes relies on this stored value.
            SetFileAttributes(sfsEntry, localEvent.Attributes);
            return sfsEntry;
        }

        /// <summary>
        /// Called from the constructor, so an override runs before the derived constructor body and
        /// can rely only on DirectoryPath and Options.
        /// </summary>
        protected virtual LocalFileSystemWatcher NewWatcher() =>
            new LocalFileSystemWatcher(DirectoryPath, LocalFileSystemWatcherSynthetizeOptions.All);

        /// <summary>
        /// Standard dispose pattern. The watcher and scheduler are released only on an explicit
        /// Dispose; the finalizer path just marks the instance disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects)
                    Watcher?.Dispose();
                    _eventScheduler?.Dispose();
                }
                _disposedValue = true;
            }
        }

        ~LocalFileSystem()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns null for a null entry. An entry whose volume cannot be resolved throws, because
        /// the id needs the volume GUID.
        /// </summary>
        protected string GetId(FileSystemEntry entry)
        {
            if (entry == null) { return null; }
            if (entry.Volume == null) { throw new ArgumentException("Entry's volume cannot be determined.", nameof(entry)); }
            return GetId(entry.Volume.Guid, entry.Id);
        }

        /// <summary>
        /// Ids on the root's volume are the Guid alone in "N" form. Ids on other volumes prepend
        /// the volume string. ParseId takes everything up to and including the last backslash as
        /// the volume, so a prefixed id parses back only when the volume string ends with a
        /// backslash.
        /// </summary>
        protected string GetId(string volumeGuid, Guid id)
        {
            if (volumeGuid == null) { throw new ArgumentNullException(nameof(volumeGuid)); }
            return
                volumeGuid == VolumeGuid ?
                id.ToString("N") :
                volumeGuid + id.ToString("N");
        }

        /// <summary>
        /// Splits an id into volume and Guid. "" maps to the root (VolumeGuid, DirectoryId); text
        /// without a backslash is a Guid on the root volume; otherwise the part after the last
        /// backslash is the Guid. Malformed Guid text makes Guid.Parse throw FormatException.
        /// </summary>
        protected virtual Tuple<string, Guid> ParseId(string id)
        {
            if (id == null) { throw new ArgumentNullException(nameof(id)); }
            if (id.Length == 0) { return new Tuple<string, Guid>(VolumeGuid, DirectoryId); }
            int slashIndex = id.LastIndexOf('\\');
            return
                slashIndex < 0 ?
                new Tuple<string, Guid>(VolumeGuid, Guid.Parse(id)) :
                new Tuple<string, Guid>(id.Substring(0, slashIndex + 1), Guid.Parse(id.Substring(slashIndex + 1)));
        }

        /// <summary>
        /// Returns null for a null id. FileSystemEntry.FromId may also return null when no file
        /// with that id exists, which callers such as UpdateEntry and OnJobChanged check for.
        /// </summary>
        protected virtual FileSystemEntry EntryFromId(string id)
        {
            if (id == null) { return null; }
            Tuple<string, Guid> idParts = ParseId(id);
            return FileSystemEntry.FromId(idParts.Item1, idParts.Item2);
        }

        /// <summary>
        /// A null entry is always excluded. Otherwise the result is whatever IsIncluded holds after
        /// the Including handlers have run.
        /// </summary>
        protected virtual bool IncludeEntry(FileSystemEntry entry)
        {
            if (entry == null) { return false; }
            LocalFileSystemEntryIncludeEventArgs args = new LocalFileSystemEntryIncludeEventArgs(entry);
            OnIncluding(this, args);
            return args.IsIncluded;
        }

        /// <summary>
        /// Only Directory and Hidden survive: Directory|Hidden|ReadOnly becomes Directory|Hidden,
        /// and ReadOnly alone becomes None.
        /// </summary>
        protected virtual SyncEntryAttributes ToAttributes(FileAttributes attributes)
        {
            SyncEntryAttributes result = SyncEntryAttributes.None;
            if (attributes.HasFlag(FileAttributes.Directory))
            {
                result |= SyncEntryAttributes.Directory;
            }
            if (attributes.HasFlag(FileAttributes.Hidden))
            {
                result |= SyncEntryAttributes.Hidden;
            }
            return result;
        }

        /// <summary>
        /// Inverse of the mapping above, so a round trip keeps only the Directory and Hidden bits.
        /// </summary>
        protected virtual FileAttributes ToAttributes(SyncEntryAttributes attributes)
        {
            FileAttributes result = default;
            if (attributes.HasFlag(SyncEntryAttributes.Directory))
            {
                result |= FileAttributes.Directory;
            }
            if (attributes.HasFlag(SyncEntryAttributes.Hidden))
            {
                result |= FileAttributes.Hidden;
            }
            return result;
        }

        /// <summary>
        /// Returns null for null input, which EnumerateEntries checks before yielding.
        /// </summary>
        protected virtual StateSyncEntry NewSyncEntry(FileSystemEntry entry)
        {
            if (entry == null) { return null; }
            StateSyncEntry rootEntry = new StateSyncEntry();
            CopyTo(entry, rootEntry);
            return rootEntry;
        }

        /// <summary>
        /// Overwrites the entry's identity, name, times, size and attributes from disk. When the
        /// entry has no parent (the volume root), the existing ParentId is left untouched. UTC
        /// times are converted to local time to match how UpdateEntry compares them.
        /// </summary>
        protected virtual void CopyTo(FileSystemEntry fsEntry, StateSyncEntry entry)
        {
            if (fsEntry == null) { throw new ArgumentNullException(nameof(fsEntry)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            string id = GetId(fsEntry);
            entry.Id = id;
            entry.FileName = fsEntry.Name;
            if (fsEntry.Parent != null)
            {
                entry.ParentId = GetId(fsEntry.Parent);
            }
            entry.Attributes = ToAttributes(fsEntry.Attributes);
            entry.CreationTime = fsEntry.CreationTimeUtc.ToLocalTime();
            entry.LastWriteTime = fsEntry.LastWriteTimeUtc.ToLocalTime();
            entry.Size = fsEntry.Size;
            SetFileAttributes(entry, fsEntry.Attributes);
        }

        /// <summary>
        /// This is an iterator, so the argument checks run on the first MoveNext rather than at the
        /// call. A parent id that does not resolve yields nothing, and cancellation ends the
        /// sequence quietly without throwing.
        /// </summary>
        public virtual IEnumerable<StateSyncEntry> EnumerateEntries(SyncContext context, StateSyncEntry parentEntry, SyncEnumerateEntriesOptions options = null)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (parentEntry == null) { throw new ArgumentNullException(nameof(parentEntry)); }
            if (parentEntry.Id == null) { throw new ArgumentException(default, nameof(parentEntry)); }
            FileSystemEntry fsEntry = EntryFromId(parentEntry.Id);
            if (fsEntry == null)
            {
                yield break;
            }
            options = options ?? new SyncEnumerateEntriesOptions();
            foreach (FileSystemEntry childFsEntry in EnumerateChildren(fsEntry, options.Level))
            {
                if (options.CancellationToken.IsCancellationRequested)
                {
                    break;
                }
                if (IncludeEntry(childFsEntry))
                {
                    StateSyncEntry childEntry = NewSyncEntry(childFsEntry);
                    if (childEntry != null)
                    {
                        yield return childEntry;
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing unless force is set or Options.NotifyShell is on. With ensureSTA the
        /// notification runs through TaskUtilities.EnsureSTAThreadTask; otherwise it runs on the
        /// calling thread.
        /// </summary>
        protected virtual void NotifyShell(WindowsShell.SHCNE evt, string fullPath, bool force = false, bool ensureSTA = false)
        {
            if (fullPath == null) { throw new ArgumentNullException(nameof(fullPath)); }
            if (!Path.IsPathRooted(fullPath)) { throw new ArgumentException(default, nameof(fullPath)); }
            if (force || Options.NotifyShell)
            {
                if (ensureSTA)
                {
                    TaskUtilities.EnsureSTAThreadTask(() => ShellUtilities.ChangeNotify(evt, WindowsShell.SHCNF.SHCNF_PATHW, fullPath.DenormalizePath()));
                }
                else
                {
                    ShellUtilities.ChangeNotify(evt, WindowsShell.SHCNF.SHCNF_PATHW, fullPath.DenormalizePath());
                }
            }
        }

        /// <summary>
        /// AllChildren walks the whole subtree; any other level lists only direct children.
        /// </summary>
        private IEnumerable<FileSystemEntry> EnumerateChildren(FileSystemEntry fsEntry, EnumerationLevel level)
        {
            if (level == EnumerationLevel.AllChildren)
            {
                return fsEntry.EnumerateAllChildren(FileSystemEntryEnumerationOptions.None);
            }
            else
            {
                return fsEntry.EnumerateChildren();
            }
        }

        /// <summary>
        /// Creates a missing file or directory through the event-filtered helpers and then notifies
        /// the shell. An existing directory is left alone with no notification. A file entry always
        /// goes through FileCreate, which writes a zero-length file and empties any existing one at
        /// that path.
        /// </summary>
        protected virtual void CreateEntry(SyncContext context, string path, StateSyncEntry entry)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (path == null) { throw new ArgumentNullException(nameof(path)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            Log(TraceLevel.Verbose, "Creating entry at path '" + path + "' entry " + entry.Trace());
            // Runs for both directories and files, before the attribute check below.
            path.FileCreateDirectory();
            if (entry.IsDirectory)
            {
                FileAttributes attributes = FileSystemEntry.GetAttributesByPath(path);
                if (!attributes.HasFlag(FileAttributes.Directory))
                {
                    DirectoryCreateNoEvents(path);
                    NotifyShell(WindowsShell.SHCNE.SHCNE_MKDIR, path);
                }
            }
            else
            {
                FileCreateNoEvents(path);
                NotifyShell(WindowsShell.SHCNE.SHCNE_CREATE, path);
            }
        }

        /// <summary>
        /// Finds the entry's path, either under TempDirectoryPath or under its parent resolved by
        /// id, and creates it there if it is missing and CanCreate allows. It then refreshes the
        /// entry from disk with CopyTo. A parent that cannot be resolved only logs and returns,
        /// leaving the entry unchanged.
        /// </summary>
        public virtual void GetOrCreateEntry(SyncContext context, StateSyncEntry entry, SyncGetEntryOptions options = null)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            if (String.IsNullOrWhiteSpace(entry.FileName)) { throw new ArgumentException(default, nameof(entry)); }
            options = options ?? new SyncGetEntryOptions();
            string fromPath;
            if (options.IsTemporary)
            {
                fromPath = Path.Combine(TempDirectoryPath, entry.FileName);
            }
            else
            {
                FileSystemEntry fromEntry = EntryFromId(entry.ParentId);
                if (fromEntry == null)
                {
                    Log(TraceLevel.Error, "Cannot find entry for parent id '" + entry.ParentId + "'.");
                    return;
                }
                string fromEntryFullPath = GetFullPath(fromEntry, false);
                if (fromEntryFullPath == null)
                {
                    Log(TraceLevel.Error, "Cannot find entry path for parent id '" + entry.ParentId + "'.");
                    return;
                }
                fromPath = Path.Combine(fromEntryFullPath, entry.FileName);
            }
            var fsEntry = FileSystemEntry.FromPath(fromPath);
            if (fsEntry == null)
            {
                if (!options.CanCreate)
                {
                    return;
                }
                // PathIsChild decides between the two routes: paths inside the root go through
                // CreateEntry, whose helpers refuse anything outside DirectoryPath.
                if (options.IsTemporary && !IOUtilities.PathIsChild(this.DirectoryPath, fromPath, true))
                {
                    // The temp folder is outside the sync root and not watched, so the entry is
                    // created directly.
                    fromPath.FileCreateDirectory();
                    if (entry.IsDirectory)
                    {
                        DirectoryCreate(fromPath);
                    }
                    else
                    {
                        FileCreate(fromPath);
                    }
                }
                else
                {
                    CreateEntry(context, fromPath, entry);
                }
                // Re-read after creation. CopyTo throws ArgumentNullException if the path still
                // cannot be found.
                fsEntry = FileSystemEntry.FromPath(fromPath);
            }
            CopyTo(fsEntry, entry);
        }

        /// <summary>
        /// Deletes by id, not by path, so a renamed file is still found. A file that is already
        /// gone is a no-op. The delete is refused, with an error log, when the file's current
        /// parent id differs from entry.ParentId, i.e. it was moved on disk since the state was
        /// recorded.
        /// </summary>
        public virtual void DeleteEntry(SyncContext context, StateSyncEntry entry, SyncDeleteEntryOptions options = null)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            if (entry.Id == null) { throw new ArgumentException(default, nameof(entry)); }
            Tuple<string, Guid> eid = ParseId(entry.Id);
            Log(TraceLevel.Verbose, "Deleting entry " + entry.Trace() + ".");
            FileSystemEntry fsEntry = FileSystemEntry.FromId(eid.Item1, eid.Item2);
            if (fsEntry == null)
            {
                return;
            }
            FileSystemEntry fsParentEntry = fsEntry.Parent;
            if (fsParentEntry != null)
            {
                string fsParentEntryId = GetId(fsParentEntry);
                if (fsParentEntryId != entry.ParentId)
                {
                    Log(TraceLevel.Error, "Cannot delete entry " + entry.Trace() + " as its physical parent '" + GetFullPath(fsParentEntry, false) + "' id '" + fsParentEntryId + "' does not match expected parent id '" + entry.ParentId + "'.");
                    return;
                }
            }
            DeleteFileSystemEntry(context, entry, fsEntry, options);
        }

        /// <summary>
        /// With null options both unprotect and recursive are false. The shell is notified even
        /// when the final path could not be resolved and nothing was deleted.
        /// </summary>
        protected virtual void DeleteFileSystemEntry(SyncContext context, StateSyncEntry entry, FileSystemEntry fileSystemEntry, SyncDeleteEntryOptions options = null)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            if (fileSystemEntry == null) { throw new ArgumentNullException(nameof(fileSystemEntry)); }
            if (entry.Id == null) { throw new ArgumentException(default, nameof(entry)); }
            bool unprotect = options?.Unprotect ?? default;
            bool recursive = options?.Recursive ?? default;
            string fullPath = GetFullPath(fileSystemEntry, false);
            if (fullPath != null)
            {
                if (fileSystemEntry.IsDirectory)
                {
                    DirectoryDeleteNoEvents(fullPath, recursive);
                }
                else
                {
                    FileDeleteNoEvents(fullPath, unprotect);
                }
            }
            if (fileSystemEntry.IsDirectory)
            {
                NotifyShell(WindowsShell.SHCNE.SHCNE_RMDIR, fileSystemEntry.FullName);
            }
            else
            {
                NotifyShell(WindowsShell.SHCNE.SHCNE_DELETE, fileSystemEntry.FullName);
            }
        }

        /// <summary>
        /// VOLUME_NAME_DOS asks for the drive-letter form of the final path. With throwOnError
        /// false the result can be null, which callers check.
        /// </summary>
        protected virtual string GetFullPath(FileSystemEntry entry, bool throwOnError)
        {
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            return entry.GetFinalPath(FinalPathOptions.VOLUME_NAME_DOS, throwOnError);
        }

        /// <summary>
        /// Registers a Renamed filter for old and new path around the rename. When newName is
        /// already absolute, Path.Combine returns it unchanged; for example "C:\Sync\b\x.txt"
        /// combined after "C:\Sync\a" stays "C:\Sync\b\x.txt". That lets UpdateEntry reuse this
        /// method for same-volume moves.
        /// </summary>
        private void EntryRenameNoEvents(string fullPath, string newName, bool throwOnError = true)
        {
            if (!IOUtilities.PathIsChild(this.DirectoryPath, fullPath, true))
            {
                Log(TraceLevel.Error, "Cannot rename path '" + fullPath + "' to '" + newName + "' as it's not under sync root path.");
                return;
            }
            LocalFileSystemEventFilter filter = new LocalFileSystemEventFilter(SelfEventsFilterMaximumDuration);
            string newFullPath = Path.Combine(Path.GetDirectoryName(fullPath), newName);
            filter.Defs.Add(new LocalFileSystemEventFilterDef(WatcherChangeTypes.Renamed, newFullPath, fullPath));
            WithSelfEventFilter(filter,
                () =>
                {
                    EntryRename(fullPath, newName, throwOnError);
                });
        }

        protected virtual void EntryRename(string fullPath, string newName, bool throwOnError = true) =>
            FileSystemEntry.RenameByPath(fullPath, newName, throwOnError);

        /// <summary>
        /// Refuses paths outside the root with only a log entry, then deletes under a Deleted
        /// filter for that exact path.
        /// </summary>
        private void FileDeleteNoEvents(string fullPath, bool unprotect = false, bool throwOnError = true)
        {
            if (!IOUtilities.PathIsChild(this.DirectoryPath, fullPath, true))
            {
                Log(TraceLevel.Error, "Cannot delete file at path '" + fullPath + "' as it's not under sync root path.");
                return;
            }
            LocalFileSystemEventFilter filter = new LocalFileSystemEventFilter(SelfEventsFilterMaximumDuration);
            filter.Defs.Add(new LocalFileSystemEventFilterDef(WatcherChangeTypes.Deleted, fullPath));
            WithSelfEventFilter(filter,
                () =>
                {
                    FileDelete(fullPath, unprotect, throwOnError);
                });
        }

        protected virtual void FileDelete(string fullPath, bool unprotect = false, bool throwOnError = true) =>
            fullPath.FileDelete(unprotect, throwOnError);

        /// <summary>
        /// Same guard and filter shape as file deletion. The filter rule names only the directory's
        /// own path.
        /// </summary>
        private void DirectoryDeleteNoEvents(string fullPath, bool recursive = false, bool throwOnError = true)
        {
            if (!IOUtilities.PathIsChild(this.DirectoryPath, fullPath, true))
            {
                Log(TraceLevel.Error, "Cannot delete directory at path '" + fullPath + "' as it's not under sync root path.");
                return;
            }
            LocalFileSystemEventFilter filter = new LocalFileSystemEventFilter(SelfEventsFilterMaximumDuration);
            filter.Defs.Add(new LocalFileSystemEventFilterDef(WatcherChangeTypes.Deleted, fullPath));
            WithSelfEventFilter(filter,
                () =>
                {
                    DirectoryDelete(fullPath, recursive, throwOnError);
                });
        }

        protected virtual void DirectoryDelete(string fullPath, bool recursive = false, bool throwOnError = true) =>
            fullPath.DirectoryDelete(recursive, throwOnError);

        /// <summary>
        /// Internal so other types in the assembly can create directories without echoing a Created
        /// event.
        /// </summary>
        internal void DirectoryCreateNoEvents(string fullPath, bool throwOnError = true)
        {
            if (!IOUtilities.PathIsChild(this.DirectoryPath, fullPath, true))
            {
                Log(TraceLevel.Error, "Cannot create directory at path '" + fullPath + "' as it's not under sync root path.");
                return;
            }
            LocalFileSystemEventFilter filter = new LocalFileSystemEventFilter(SelfEventsFilterMaximumDuration);
            filter.Defs.Add(new LocalFileSystemEventFilterDef(WatcherChangeTypes.Created, fullPath));
            WithSelfEventFilter(filter,
                () =>
                {
                    DirectoryCreate(fullPath, throwOnError);
                });
        }

        protected virtual void DirectoryCreate(string fullPath, bool throwOnError = true) =>
            FileSystemEntry.CreateDirectoryByPath(fullPath, throwOnError);

        private void FileCreateNoEvents(string fullPath, bool throwOnError = true)
        {
            if (!IOUtilities.PathIsChild(this.DirectoryPath, fullPath, true))
            {
                Log(TraceLevel.Error, "Cannot create file at path '" + fullPath + "' as it's not under sync root path.");
                return;
            }
            LocalFileSystemEventFilter filter = new LocalFileSystemEventFilter(SelfEventsFilterMaximumDuration);
            filter.Defs.Add(new LocalFileSystemEventFilterDef(WatcherChangeTypes.Created, fullPath));
            WithSelfEventFilter(filter,
                () =>
                {
                    FileCreate(fullPath, throwOnError);
                });
        }

        /// <summary>
        /// Writes a zero-length file, creating it or emptying an existing one. With throwOnError
        /// false, any exception from the write is swallowed.
        /// </summary>
        protected virtual void FileCreate(string fullPath, bool throwOnError = true)
        {
            if (fullPath == null) { throw new ArgumentNullException(nameof(fullPath)); }
            if (throwOnError)
            {
                create();
            }
            else
            {
                try
                {
                    create();
                }
                catch
                {
                }
            }

            void create()
            {
                File.WriteAllBytes(fullPath, Array.Empty<byte>());
            }
        }

        /// <summary>
        /// Source and destination must both be under the root. The filter covers both Deleted and
        /// Created at the destination, so either notification from the overwrite is dropped.
        /// unprotect defaults to true here, unlike file deletion.
        /// </summary>
        private void FileOverwriteNoEvents(string sourceFullPath, string destinationFullPath, bool unprotect = true, bool throwOnError = true)
        {
            if (!IOUtilities.PathIsChild(this.DirectoryPath, sourceFullPath, true))
            {
                Log(TraceLevel.Error, "Cannot copy file at path '" + sourceFullPath + "' to '" + destinationFullPath + "' as source is not under sync root path.");
                return;
            }
            if (!IOUtilities.PathIsChild(this.DirectoryPath, destinationFullPath, true))
            {
                Log(TraceLevel.Error, "Cannot copy file at path '" + sourceFullPath + "' to '" + destinationFullPath + "' as destination is not under sync root path.");
                return;
            }
            LocalFileSystemEventFilter filter = new LocalFileSystemEventFilter(SelfEventsFilterMaximumDuration);
            filter.Defs.Add(new LocalFileSystemEventFilterDef(WatcherChangeTypes.Deleted, destinationFullPath));
            filter.Defs.Add(new LocalFileSystemEventFilterDef(WatcherChangeTypes.Created, destinationFullPath));
            WithSelfEventFilter(filter,
                () =>
                {
                    FileOverwrite(sourceFullPath, destinationFullPath, unprotect, throwOnError);
                });
        }

        protected virtual void FileOverwrite(string sourceFullPath, string destinationFullPath, bool unprotect = true, bool throwOnError = true) =>
            sourceFullPath.FileOverwrite(destinationFullPath, unprotect, throwOnError);

        /// <summary>
        /// Runs in three phases. A missing entry is created under its parent and gets a new Id. An
        /// existing entry whose name or parent changed is renamed or moved. Finally times,
        /// attributes and size are reconciled. Missing parents throw SynchronizationException; a
        /// missing entry with CanCreate off only returns.
        /// </summary>
        public virtual void UpdateEntry(SyncContext context, StateSyncEntry entry, SyncUpdateEntryOptions options = null)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            options = options ?? new SyncUpdateEntryOptions();
            if (String.IsNullOrEmpty(entry.Id) && !options.CanCreate) { throw new ArgumentException(nameof(entry)); }
            FileSystemEntry fsEntry = String.IsNullOrEmpty(entry.Id) ? null : EntryFromId(entry.Id);
            if (fsEntry == null)
            {
                // An empty Id also logs here, since only null is excluded.
                if (entry.Id != null)
                {
                    Log(TraceLevel.Error, "Cannot find entry " + entry.Trace() + ".");
                }
                if (!options.CanCreate)
                {
                    return;
                }
                FileSystemEntry fsParentEntry = EntryFromId(entry.ParentId);
                if (fsParentEntry == null)
                {
                    Log(TraceLevel.Error, "Cannot find parent entry id '" + entry.ParentId + "'.");
                    throw new SynchronizationException("SYN0013: Cannot find parent entry id '" + entry.ParentId + "'.");
                }
                string fsParentEntryFullPath = GetFullPath(fsParentEntry, false);
                if (fsParentEntryFullPath == null)
                {
                    Log(TraceLevel.Error, "Cannot find parent entry id '" + entry.ParentId + "' path.");
                    throw new SynchronizationException("SYN0032: Cannot find parent entry id '" + entry.ParentId + "' path.");
                }
                string path = Path.Combine(fsParentEntryFullPath, entry.FileName);
                CreateEntry(context, path, entry);
                // Re-read by path so the freshly created file's id can be written back into
                // entry.Id.
                fsEntry = FileSystemEntry.FromPath(path, true);
                entry.Id = GetId(fsEntry);
            }
            else
            {
                Tuple<string, Guid> eid = ParseId(entry.Id);
                string fsEntryParentId = GetId(fsEntry.Parent);
                // Names are compared case-insensitively, so a case-only difference such as
                // "Readme.txt" versus "README.txt" does not trigger a rename.
                if (!Conversions.EqualsIgnoreCase(entry.FileName, fsEntry.Name) || fsEntryParentId != entry.ParentId)
                {
                    string newName;
                    // Same parent: this is a pure rename, done in place with only the new file
                    // name.
                    if (entry.ParentId == fsEntryParentId)
                    {
                        newName = entry.FileName;
                        Log(TraceLevel.Verbose, "Renaming entry " + entry.Trace() + " fsEntry " + Trace(fsEntry) + " newName '" + newName + "'.");
                        EntryRenameNoEvents(GetFullPath(fsEntry, true), newName);
                        // Re-resolved by id because the path changed; the file id stays the same
                        // across a rename on the same volume.
                        fsEntry = FileSystemEntry.FromId(eid.Item1, eid.Item2);
                        if (fsEntry != null)
                        {
                            if (fsEntry.IsDirectory)
                            {
                                NotifyShell(WindowsShell.SHCNE.SHCNE_RENAMEFOLDER, fsEntry.FullName);
                            }
                            else
                            {
                                NotifyShell(WindowsShell.SHCNE.SHCNE_RENAMEITEM, fsEntry.FullName);
                            }
                        }
                    }
                    else
                    {
                        FileSystemEntry fsParentEntry = EntryFromId(entry.ParentId);
                        if (fsParentEntry == null)
                        {
                            Log(TraceLevel.Error, "Cannot find parent entry id '" + entry.ParentId + "'.");
                            throw new SynchronizationException("SYN0014: Cannot find parent entry id '" + entry.ParentId + "'.");
                        }
                        string fsParentEntryFullPath = GetFullPath(fsParentEntry, false);
                        if (fsParentEntryFullPath == null)
                        {
                            Log(TraceLevel.Error, "Cannot find parent entry id '" + entry.ParentId + "' path.");
                            throw new SynchronizationException("SYN0033: Cannot find parent entry id '" + entry.ParentId + "' path.");
                        }
                        // The entry's volume differs from the root's volume, so a rename cannot
                        // move it. A shell FileOperation move is used instead, and that gives the
                        // file a new id on the destination volume.
                        if (eid.Item1 != VolumeGuid)
                        {
                            string sourcePath = GetFullPath(fsEntry, true);
                            string destinationPath = Path.Combine(fsParentEntryFullPath, entry.FileName);
                            destinationPath.FileCreateDirectory();
                            Log(TraceLevel.Verbose, "Moving between different volumes entry " + entry.Trace() + " from path '" + sourcePath + "' to path '" + destinationPath + "'.");
                            using (FileOperation operation = new FileOperation())
                            {
                                operation.SetOperationFlags(WindowsShell.FOF.FOF_NO_UI, true);
                                operation.MoveItem(sourcePath, destinationPath, true);
                                operation.PerformOperations(true);
                            }
                            fsEntry = FileSystemEntry.FromPath(destinationPath, true);
                            if (fsEntry.Volume == null)
                            {
                                throw new InvalidOperationException("Entry's volume cannot be determined.");
                            }
                            // Recomputed from the moved file; when the destination is on the
                            // root's volume this yields the short id form.
                            entry.Id = GetId(fsEntry.Volume.Guid, fsEntry.Id);
                        }
                        else
                        {
                            // Here newName holds a full destination path; EntryRenameNoEvents
                            // passes it through Path.Combine unchanged.
                            newName = Path.Combine(fsParentEntryFullPath, entry.FileName);
                            newName.FileCreateDirectory();
                            Log(TraceLevel.Verbose, "Moving entry " + entry.Trace() + " to path '" + newName + "'.");
                            EntryRenameNoEvents(GetFullPath(fsEntry, true), newName);
                            fsEntry = FileSystemEntry.FromId(eid.Item1, eid.Item2);
                            if (fsEntry != null)
                            {
                                if (fsEntry.IsDirectory)
                                {
                                    NotifyShell(WindowsShell.SHCNE.SHCNE_RENAMEFOLDER, fsEntry.FullName);
                                }
                                else
                                {
                                    NotifyShell(WindowsShell.SHCNE.SHCNE_RENAMEITEM, fsEntry.FullName);
                                }
                            }
                        }
                    }
                }
            }
            // Skipped when the entry could not be re-resolved after a rename or move.
            if (fsEntry != null)
            {
                bool updateFileSystemEntry = false;
                DiffReasons diffReasons = DiffReasons.None;
                // The stored time is compared with the disk's UTC time converted to local time,
                // both normalized the same way. A difference sets a flag rather than acting at
                // once.
                if (context.MultiPointSynchronizer.NormalizeDateTime(entry.CreationTime) != context.MultiPointSynchronizer.NormalizeDateTime(fsEntry.CreationTimeUtc.ToLocalTime()))
                {
                    Log(TraceLevel.Verbose, "Entry creationTime: " + entry.CreationTime.ToLocalTime().ToString("O") + " fs creationTime: " + fsEntry.CreationTimeUtc.ToLocalTime().ToString("O"));
                    diffReasons |= DiffReasons.EntryCreationTime;
                }
                if (context.MultiPointSynchronizer.NormalizeDateTime(entry.LastWriteTime) != context.MultiPointSynchronizer.NormalizeDateTime(fsEntry.LastWriteTimeUtc.ToLocalTime()))
                {
                    Log(TraceLevel.Verbose, "Entry lastWriteTime: " + entry.LastWriteTime.ToLocalTime().ToString("O") + " fs lastWriteTime: " + fsEntry.LastWriteTimeUtc.ToLocalTime().ToString("O"));
                    diffReasons |= DiffReasons.EntryLastWriteTime;
                }
                // Only Directory and Hidden take part in this comparison.
                if (entry.Attributes != ToAttributes(fsEntry.Attributes))
                {
                    Log(TraceLevel.Verbose, "Entry attributes: " + entry.Attributes.ToString() + " fs attributes: " + fsEntry.Attributes.ToString());
                    diffReasons |= DiffReasons.EntryAttributes;
                }
                if (diffReasons != default)
                {
                    Log(TraceLevel.Verbose, "Setting basic information for entry " + entry.Trace() + ". Reason(s): " + diffReasons.ToString());
                    // All differing fields are applied in one SetBasicInformation call. The flags
                    // in diffReasons only explain the reason in the log.
                    if (SetBasicInformation(context, entry))
                    {
                        updateFileSystemEntry = true;
                    }
                }
                if (entry.Size != fsEntry.Size)
                {
                    Log(TraceLevel.Verbose, "Setting size for entry " + entry.Trace() + " to fsEntry " + Trace(fsEntry));
                    // The base SetSize returns true without touching the file, so a size
                    // difference alone still reaches UpdateFileSystemEntry.
                    if (SetSize(context, entry))
                    {
                        updateFileSystemEntry = true;
                    }
                }
                if (updateFileSystemEntry)
                {
                    UpdateFileSystemEntry(context, entry, fsEntry);
                }
            }
        }

        /// <summary>
        /// Formats name, id, size and allocation size for log lines. A null entry throws
        /// NullReferenceException.
        /// </summary>
        internal static string Trace(FileSystemEntry entry)
        {
            string result = "'" + entry.Name + "' id:" + entry.Id;
            result += " size:" + entry.Size + " allocsize:" + entry.AllocationSize;
            return result;
        }

        /// <summary>
        /// Base version only validates its arguments; UpdateEntry calls it after basic information
        /// or size was set.
        /// </summary>
        protected virtual void UpdateFileSystemEntry(SyncContext context, StateSyncEntry entry, FileSystemEntry fileSystemEntry, SyncUpdateEntryOptions options = null)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            if (fileSystemEntry == null) { throw new ArgumentNullException(nameof(fileSystemEntry)); }
        }

        protected virtual bool SetSize(SyncContext context, StateSyncEntry entry)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            return true;
        }

        /// <summary>
        /// Writes the entry's creation and last-write times and its attributes by file id, then
        /// notifies the shell. Attributes are OR-ed onto the current ones, so Directory or Hidden
        /// from the entry is added and other current bits are kept. It always returns true.
        /// </summary>
        protected virtual bool SetBasicInformation(SyncContext context, StateSyncEntry entry)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            Tuple<string, Guid> eid = ParseId(entry.Id);
            FileAttributes entryAttributes = FileSystemEntry.GetAttributesById(eid.Item1, eid.Item2);
            entryAttributes |= ToAttributes(entry.Attributes);
            FileSystemEntry.SetBasicInformationById(eid.Item1, eid.Item2, entry.CreationTime.LocalDateTime, DateTime.MinValue, entry.LastWriteTime.LocalDateTime, DateTime.MinValue, entryAttributes, true);
            FileSystemEntry fsEntry = FileSystemEntry.FromId(eid.Item1, eid.Item2);
            if (fsEntry != null)
            {
                if (fsEntry.IsDirectory)
                {
                    NotifyShell(WindowsShell.SHCNE.SHCNE_UPDATEDIR, fsEntry.FullName);
                }
                else
                {
                    NotifyShell(WindowsShell.SHCNE.SHCNE_UPDATEITEM, fsEntry.FullName);
                }
            }
            return true;
        }

        /// <summary>
        /// Opens the file by id for writing with read sharing; the SafeFileHandle owns the handle,
        /// so disposing the FileStream closes it. An Offset above 0 seeks first. A Count above 0
        /// copies only that many bytes and returns before the shell notification below.
        /// </summary>
        public virtual async Task SetEntryContentAsync(SyncContext context, StateSyncEntry entry, Stream input, SyncSetEntryContentOptions options = null)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (input == null) { throw new ArgumentNullException(nameof(input)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            Tuple<string, Guid> eid = ParseId(entry.Id);
            IntPtr handle = FileSystemEntry.OpenById(eid.Item1, eid.Item2, FileAccess.Write, FileShare.Read, true);
            using (var fs = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, true), FileAccess.Write))
            {
                if (options != null)
                {
                    if (options.Offset > 0)
                    {
                        fs.Seek(options.Offset, SeekOrigin.Begin);
                    }
                    if (options.Count > 0)
                    {
                        await input.CopyToAsync(fs, options.CancellationToken, options.Count).ConfigureAwait(false);
                        return;
                    }
                }
                // Options without a Count copy the rest of the input with an 81920-byte buffer and
                // the options' cancellation token; null options use the default CopyToAsync.
                if (options != null)
                {
                    await input.CopyToAsync(fs, 81920, options.CancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await input.CopyToAsync(fs).ConfigureAwait(false);
                }
            }
            FileSystemEntry fsEntry = FileSystemEntry.FromId(eid.Item1, eid.Item2);
            if (fsEntry != null)
            {
                NotifyShell(WindowsShell.SHCNE.SHCNE_UPDATEITEM, fsEntry.FullName);
            }
        }

        /// <summary>
        /// Opens by id for reading while sharing read, write and delete, so other writers and
        /// deleters are not blocked. Offset and Count behave as in SetEntryContentAsync, and
        /// nothing is sent to the shell.
        /// </summary>
        public virtual async Task GetEntryContentAsync(SyncContext context, StateSyncEntry entry, Stream output, SyncGetEntryContentOptions options = null)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            if (output == null) { throw new ArgumentNullException(nameof(output)); }
            Tuple<string, Guid> eid = ParseId(entry.Id);
            IntPtr handle = FileSystemEntry.OpenById(eid.Item1, eid.Item2, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete, false);
            using (var fs = new FileStream(new Microsoft.Win32.SafeHandles.SafeFileHandle(handle, true), FileAccess.Read))
            {
                if (options != null)
                {
                    if (options.Offset > 0)
                    {
                        fs.Seek(options.Offset, SeekOrigin.Begin);
                    }
                    if (options.Count > 0)
                    {
                        await fs.CopyToAsync(output, options.CancellationToken, options.Count).ConfigureAwait(false);
                        return;
                    }
                }
                if (options != null)
                {
                    await fs.CopyToAsync(output, 81920, options.CancellationToken).ConfigureAwait(false);
                }
                else
                {
                    await fs.CopyToAsync(output).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Uses the change's own file name, e.g. "docs\a.txt" gives "a.txt".
        /// </summary>
        public virtual string GetSourceDownloadFileName(SyncContext context, StateSyncChange change)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (change == null) { throw new ArgumentNullException(nameof(change)); }
            return Path.GetFileName(change.FilePath);
        }

        /// <summary>
        /// Places the download at the change's path under the root, e.g. "docs\a.txt" becomes
        /// DirectoryPath\docs\a.txt.
        /// </summary>
        public virtual string GetSourceDownloadLocalPath(SyncContext context, StateSyncChange change)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (change == null) { throw new ArgumentNullException(nameof(change)); }
            return Path.Combine(this.DirectoryPath, change.FilePath);
        }

        /// <summary>
        /// Base version only validates its arguments.
        /// </summary>
        public virtual void ClearTemporaryFiles(SyncContext context, StateSyncChange change)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (change == null) { throw new ArgumentNullException(nameof(change)); }
        }

        /// <summary>
        /// Copies the file that the synchronizer's ContentMover reports as the download over the
        /// change's path under the root, with the overwrite's watcher events filtered. It then
        /// re-reads the file by path to refresh entry.Id and notifies the shell.
        /// </summary>
        public virtual void ApplyContentChange(SyncContext context, StateSyncEntry entry, SyncJobChange jobChange)
        {
            if (context == null) { throw new ArgumentNullException(nameof(context)); }
            if (entry == null) { throw new ArgumentNullException(nameof(entry)); }
            if (jobChange == null) { throw new ArgumentNullException(nameof(jobChange)); }
            if (jobChange.Change == null) { throw new ArgumentException(default, nameof(jobChange)); }
            string sourceFullPath = context.MultiPointSynchronizer.ContentMover.GetSourceDownloadLocalPath(context, jobChange.Change);
            string destinationFullPath = Path.Combine(this.DirectoryPath, jobChange.Change.FilePath);
            Log(TraceLevel.Verbose, "Overwriting destination '" + destinationFullPath + "' from source '" + sourceFullPath + "'.");
            FileOverwriteNoEvents(sourceFullPath, destinationFullPath);
            FileSystemEntry entryFile = FileSystemEntry.FromPath(destinationFullPath, true);
            // Refreshed because the overwrite may leave a different file, with a different id, at
            // the destination path.
            entry.Id = GetId(entryFile);
            if (entryFile != null)
            {
                NotifyShell(WindowsShell.SHCNE.SHCNE_UPDATEITEM, entryFile.FullName);
            }
        }

        /// <summary>
        /// Adapter passed to the watcher so its messages go through the owning instance's Log, with
        /// the same prefix and the same silence before a synchronizer is assigned.
        /// </summary>
        private class Logger : ILogger
        {
            private readonly LocalFileSystem _fs;

            public Logger(LocalFileSystem fs) =>
                _fs = fs;

            public void Log(TraceLevel level, object value, [System.Runtime.CompilerServices.CallerMemberName] string methodName = default) =>
                _fs.Log(level, value, methodName);
        }
    }
}
