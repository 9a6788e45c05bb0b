namespace callback.ZenteVan.Core.Synchronization
{
    #region References

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Utilities;

    #endregion

    /// <summary>
    /// Represents a synchronized endpoint.
    /// </summary>
    /// <threadsafety static="true" instance="false"/>
    public class EndPointSynchronizer : ISyncEntryComparer, IDisposable
    {
        /// <summary>
        /// Holds one folder's comparison result, sorted into the five kinds of change. Each list
        /// must be non-null; use an empty list for nothing.
        /// </summary>
        protected class StateDiff
        {
            public StateDiff(
                IReadOnlyList<StateEvent> createdEntries,
                IReadOnlyList<StateEvent> movedEntries,
                IReadOnlyList<StateEvent> changedEntries,
                IReadOnlyList<StateEvent> contentChangedEntries,
                IReadOnlyList<StateEvent> deletedEntries)
            {
                if (createdEntries == null)
                    throw new ArgumentNullException("createdEntries");
                if (movedEntries == null)
                    throw new ArgumentNullException("movedEntries");
                if (changedEntries == null)
                    throw new ArgumentNullException("changedEntries");
                if (contentChangedEntries == null)
                    throw new ArgumentNullException("contentChangedEntries");
                if (deletedEntries == null)
                    throw new ArgumentNullException("deletedEntries");

                this.CreatedEntries = createdEntries;
                this.MovedEntries = movedEntries;
                this.ChangedEntries = changedEntries;
                this.ContentChangedEntries = contentChangedEntries;
                this.DeletedEntries = deletedEntries;
            }


            public IReadOnlyList<StateEvent> CreatedEntries { get; }
            public IReadOnlyList<StateEvent> MovedEntries { get; }
            public IReadOnlyList<StateEvent> ChangedEntries { get; }
            public IReadOnlyList<StateEvent> ContentChangedEntries { get; }
            public IReadOnlyList<StateEvent> DeletedEntries { get; }

            /// <summary>
            /// True only when all five lists are empty. Saving uses this to skip opening a
            /// transaction.
            /// </summary>
            public bool IsEmpty => this.CreatedEntries.Count == 0 && this.MovedEntries.Count == 0 && this.ChangedEntries.Count == 0 && this.ContentChangedEntries.Count == 0 && this.DeletedEntries.Count == 0;
        }

        #region Fields

        private bool _disposedValue;

        /// <summary>
        /// Represents the ISyncEntryComparer instance used by the current instance.
        /// Same as this if the underlying ISyncFileSystem is not an ISyncEntryComparer
        /// or a dedicated comparer if needed.
        /// </summary>
        private readonly ISyncEntryComparer _comparer;

        /// <summary>
        /// Represents the timer used to group file system events.
        /// </summary>
        private readonly Timer _eventsTimer;

        /// <summary>
        /// Represents the file system events raised since StartEventMonitoring was called.
        /// </summary>
        private readonly ConcurrentList<SyncFileSystemEvent> _events;

        internal ISyncEventsSink _eventSink;

        #endregion

        /// <summary>
        /// Returns true when nothing that defines a location differs between the two entries: same
        /// id, same parent and exactly the same name.
        /// </summary>
        internal static bool IsInvalidMove(StateSyncEntry entry, StateSyncEntry oldEntry)
        {
            // The name comparison is case-sensitive, so a case-only rename is a valid move.
            return entry.Id == oldEntry.Id
                && entry.ParentId == oldEntry.ParentId
                && entry.Name.Equals(oldEntry.Name);
        }

        #region Constructors

        /// <summary>
        /// Creates a new instance of the EndPointSynchronizer class.
        /// </summary>
        /// <param name="multipointSynchronizer">The owner of the EndPointSynchronizer instance.</param>
        /// <param name="identifier">The choosed EndPointSynchronizer identifier.</param>
        /// <param name="fileSystem">The ISyncFileSystem instance.</param>
        /// <param name="options">The EndPointSynchronizer options.</param>
        public EndPointSynchronizer(
            MultiPointSynchronizer multipointSynchronizer,
            string identifier,
            ISyncFileSystem fileSystem,
            EndPointSynchronizerOptions options = null)
        {
            if (multipointSynchronizer == null)
                throw new ArgumentNullException("multipointSynchronizer");
            if (identifier == null)
                throw new ArgumentNullException("identifier");
            if (fileSystem == null)
                throw new ArgumentNullException("fileSystem");


            this.MultiPointSynchronizer = multipointSynchronizer;
            this.Identifier = identifier;
            this.FileSystem = fileSystem;
            this.Options = options ?? new EndPointSynchronizerOptions();

            // By default each new endpoint ranks after all the existing ones. Example: with two
            // endpoints already registered, the third gets priority 3.
            this.SynchronizationStatePriority = this.Options.SynchronizationStatePriority ?? (multipointSynchronizer.EndPoints.Count + 1);

            // If the file system provides its own comparer, it decides what counts as moved or
            // changed. Otherwise this class's explicit interface methods are used.
            this._comparer = this.FileSystem as ISyncEntryComparer
                ?? this;

            // FileSystem capabilities
            this.FileSystemRead = this.FileSystem as ISyncFileSystemRead;
            this.FileSystemWrite = this.FileSystem as ISyncFileSystemWrite;
            this.FileSystemWriteAsync = this.FileSystem as ISyncFileSystemWriteAsync;
            this.FileSystemEvents = this.FileSystem as ISyncFileSystemEvents;
            this.FileSystemDestination = fileSystem as ISyncFileSystemDestination;
            this.FileSystemSynchronizationState = fileSystem as ISyncFileSystemSynchronizationState;
            this.FileSystemSynchronizationEventsSink = fileSystem as ISyncFileSystemSynchronizationEventsSink;

            // Options
            this.EnableDirectContentAccess = this.Options.EnableDirectContentAccess;
            // Direct content access is taken from the file system only when the options enable it,
            // so an implementation can be there yet unused.
            if (this.EnableDirectContentAccess)
                this.DirectContentAccess = this.FileSystem as IDirectContentAccess;
            this.EventsGroupingTimeout = this.Options.EventsGroupingTimeout;
            // A value of zero or less in the options means the owner's timeout and error limit are
            // used.
            if (this.EventsGroupingTimeout <= 0)
                this.EventsGroupingTimeout = this.MultiPointSynchronizer.EventsGroupingTimeout;
            this.JobMaximumErrorCount = this.Options.JobMaximumErrorCount;
            if (this.JobMaximumErrorCount <= 0)
                this.JobMaximumErrorCount = this.MultiPointSynchronizer.JobMaximumErrorCount;
            this.ChecksEntryIdsUnicity = this.MultiPointSynchronizer.ChecksEntryIdsUnicity;
            this.UploadsWaitForParents = this.Options.UploadsWaitForParents;
            this.ProcessEvents = this.Options.ProcessEvents;

            // Real-Time synchronization
            if (this.FileSystemEvents != null)
            {
                // The event buffer and the timer exist only when the file system raises events.
                // Code that uses them checks for null or only runs for such endpoints.
                _events = new ConcurrentList<SyncFileSystemEvent>();
                _eventsTimer = new Timer(SendEvents);
                this.FileSystemEvents.Event += (s, e) =>
                {
                    this.OnFileSystemEvent(e);
                };

                // Monitoring starts after the handler is attached, so no early event is missed.
                if (this.Options.StartEventMonitoring)
                    this.StartEventMonitoring();
            }


            this.Log(TraceLevel.Info, "Options.ClearState: " + this.Options.ClearState);
            this.Log(TraceLevel.Info, "Options.DontDisposeFileSystem: " + this.Options.DontDisposeFileSystem);
            this.Log(TraceLevel.Info, "Options.EnableDirectContentAccess: " + this.Options.EnableDirectContentAccess);
            this.Log(TraceLevel.Info, "Options.EventsGroupingTimeout: " + this.Options.EventsGroupingTimeout);
            this.Log(TraceLevel.Info, "Options.JobMaximumErrorCount: " + this.Options.JobMaximumErrorCount);
            this.Log(TraceLevel.Info, "Options.OrphanedEntriesMaximumLifetime: " + this.Options.OrphanedEntriesMaximumLifetime);
            this.Log(TraceLevel.Info, "Options.ProcessEvents: " + this.Options.ProcessEvents);
            this.Log(TraceLevel.Info, "Options.StartEventMonitoring: " + this.Options.StartEventMonitoring);
            this.Log(TraceLevel.Info, "Options.SynchronizationStatePriority: " + this.Options.SynchronizationStatePriority);
            this.Log(TraceLevel.Info, "Options.UploadsWaitForParents: " + this.Options.UploadsWaitForParents);

        }

        #endregion

        #region Public properties

        /// <summary>
        /// Gets the identifier choosed by the developer.
        /// </summary>
        public string Identifier { get; }
        
        /// <summary>
        /// Desired priority of this end point with respect to others when computing synchronization state. The lower the priority value is, the higher priority is applied to this end point for state computation. By default, the value correspond to MultiPointsSynchronizer.EndPoints.Count + 1.
        /// </summary>
        public int SynchronizationStatePriority { get; }

        /// <summary>
        /// Gets the ISyncFileSystem instance.
        /// </summary>
        public ISyncFileSystem FileSystem { get; }
        
        /// <summary>
        /// Gets the ISyncFileSystem as a ISyncFileSystemRead if the underlying FileSystem implements this interface.
        /// Null otherwise.
        /// </summary>
        public ISyncFileSystemRead FileSystemRead { get; }
        
        /// <summary>
        /// Gets the ISyncFileSystem as a ISyncFileSystemWrite if the underlying FileSystem implements this interface.
        /// Null otherwise.
        /// </summary>
        public ISyncFileSystemWrite FileSystemWrite { get; }

        /// <summary>
        /// Gets the ISyncFileSystem as a ISyncFileSystemWriteAsync if the underlying FileSystem implements this interface.
        /// Null otherwise.
        /// </summary>
        public ISyncFileSystemWriteAsync FileSystemWriteAsync { get; }
        
        /// <summary>
        /// Gets the ISyncFileSystem as a ISyncFileSystemEvents if the underlying FileSystem implements this interface.
        /// Null otherwise.
        /// </summary>
        public ISyncFileSystemEvents FileSystemEvents { get; }
        
        /// <summary>
        /// Gets the ISyncFileSystem as a ISyncFileSystemDestination if the underlying FileSystem implements this interface.
        /// Null otherwise.
        /// </summary>
        public ISyncFileSystemDestination FileSystemDestination { get; }

        /// <summary>
        /// Gets the ISyncFileSystem as a ISyncFileSystemSynchronizationState if the underlying FileSystem implements this interface.
        /// Null otherwise.
        /// </summary>
        public ISyncFileSystemSynchronizationState FileSystemSynchronizationState { get; }

        /// <summary>
        /// Gets the ISyncFileSystem as a ISyncFileSystemSynchronizationEventsSink if the underlying FileSystem implements this interface.
        /// Null otherwise.
        /// </summary>
        public ISyncFileSystemSynchronizationEventsSink FileSystemSynchronizationEventsSink { get; }

        /// <summary>
        /// Gets the ISyncFileSystem as a IDirectContentAccess if the underlying FileSystem implements this interface.
        /// Null otherwise.
        /// </summary>
        public IDirectContentAccess DirectContentAccess { get; }
        
        /// <summary>
        /// Indicates if this instance checks entry ids unicity.
        /// </summary>
        public virtual bool ChecksEntryIdsUnicity { get; }

        /// <summary>
        /// Indicates if upload synchronization jobs wait for parent jobs to complete.
        /// </summary>
        public virtual bool UploadsWaitForParents { get; }

        /// <summary>
        /// Gets a value indicating if the FileSystem needs change contents to be uploaded on MultiPointSynchronizer.CacheLocation first before applying the change.
        /// </summary>
        internal bool NeedsUpload => this.DirectContentAccess == null && !this.FileSystem.HasCapability(SyncFileSystemCapability.OnDemandContent);

        /// <summary>
        /// Gets the state provider instance.
        /// </summary>
        public ISyncStateProvider StateProvider => this.MultiPointSynchronizer?.StateProvider;

        /// <summary>
        /// Gets the owner of the EndPointSynchronizer instance.
        /// </summary>
        public MultiPointSynchronizer MultiPointSynchronizer { get; }

        /// <summary>
        /// Gets the EndPointSynchronizer options.
        /// </summary>
        public EndPointSynchronizerOptions Options { get; }

        /// <summary>
        /// Gets the time (in milliseconds) file system events are grouped together before processing.
        /// </summary>
        public int EventsGroupingTimeout { get; }

        /// <summary>
        /// Gets the maximum error count for a synchronization job before it's deleted.
        /// </summary>
        public int JobMaximumErrorCount { get; }

        /// <summary>
        /// Gets a boolean value indicating if the object should treat file system events. Default is true
        /// </summary>
        public virtual bool ProcessEvents { get; set; }

        /// <summary>
        /// Gets or sets the relative priority of the current instance
        /// when this instance acts as a source for downloading a given change.
        /// </summary>
        public virtual int PriorityAsSource { get; set; }

        /// <summary>
        /// Gets a boolean value indicating if direct content access is enabled for this instance.
        /// </summary>
        public bool EnableDirectContentAccess { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        public virtual void Start()
        {
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        public virtual void Stop()
        {
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        public virtual void StartEventMonitoring()
        {
            this.FileSystemEvents?.StartEventMonitoring();
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        public virtual void StopEventMonitoring()
        {
            this.FileSystemEvents?.StopEventMonitoring();
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="level">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="value">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="methodName">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        public virtual void Log(TraceLevel level, object value, [CallerMemberName] string methodName = null)
        {
            // Each message gets the endpoint identifier as a prefix, so logs from several
            // endpoints can be told apart.
            this.MultiPointSynchronizer.Log(level, "EPS(" + this.Identifier + "):" + value, methodName);
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="entry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="oldEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="event">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected virtual StateEvent NewStateEvent(StateSyncEntry entry, StateSyncEntry oldEntry = null, SyncFileSystemEvent @event = null)
        {
            return new StateEvent(entry, oldEntry, @event);
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="createdEntries">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="movedEntries">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="changedEntries">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="contentChangedEntries">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="deletedEntries">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected virtual StateDiff NewStateDiff(
            IReadOnlyList<StateEvent> createdEntries,
            IReadOnlyList<StateEvent> movedEntries,
            IReadOnlyList<StateEvent> changedEntries,
            IReadOnlyList<StateEvent> contentChangedEntries,
            IReadOnlyList<StateEvent> deletedEntries)
        {
            return new StateDiff(
                createdEntries,
                movedEntries,
                changedEntries,
                contentChangedEntries,
                deletedEntries
            );
        }

        /// <summary>
        /// Updates the local state by comparing the available state providers with the associated ISyncFileSystem.
        /// </summary>
        /// <param name="parentId">The parent directory id.</param>
        /// <param name="sortedEvents">The sorted collection of file system events.</param>
        /// <param name="options">The enumeration options.</param>
        public virtual void UpdateState(string parentId, IReadOnlyList<SyncFileSystemEvent> sortedEvents, SyncEnumerateEntriesOptions options = null)
        {
            if (parentId == null)
                throw new ArgumentNullException("parentId");
            if (sortedEvents == null)
                throw new ArgumentNullException("sortedEvents");
            // An endpoint that cannot be read has no disk view to compare against, so the update
            // does nothing rather than reporting every saved entry as deleted.
            if (this.FileSystemRead == null)
                return;


            // State changes must be refused while the owner's state is read-only. This check
            // throws before any enumeration work starts.
            this.MultiPointSynchronizer.CheckStateReadOnly();

            if (options == null)
                options = new SyncEnumerateEntriesOptions();

            this.Log(
                TraceLevel.Verbose,
                "Updating state. ParentId:" + parentId + " Events:" + sortedEvents.Count
                , nameof(UpdateState));


            // The sink is fetched up front so a disconnected endpoint fails before the costly
            // enumeration.
            var sink = this.CheckEventSink();

            var e1 = new Dictionary<string, StateSyncEntry>();
            // Saved entries are keyed by id, so a duplicate id from the state provider makes Add
            // throw and stops the update.
            foreach (var stateEntry in this.StateProvider.EnumerateEntries(this, parentId, options))
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                // Entries rejected by the owner, and temporary transfer files, are never part of
                // the comparison. A saved temporary entry is therefore never reported as deleted
                // either.
                if (!this.MultiPointSynchronizer.IsValidEntry(stateEntry))
                {
                    this.Log(TraceLevel.Warning, "State entry " + stateEntry.Trace() + " is invalid and was discarded.");
                    continue;
                }
                if (this.MultiPointSynchronizer.ContentMover.IsTemporaryFile(stateEntry.FileName))
                {
                    this.Log(TraceLevel.Warning, "State entry " + stateEntry.Trace() + " is temporary and was discarded.");
                    continue;
                }

                e1.Add(stateEntry.Id, stateEntry);
            }
            // Collects temporary files seen on disk so they can be removed after the diff is
            // saved.
            var tempEntries = new List<StateSyncEntry>();


            var remoteItemIds = new HashSet<string>();
            var e2 = new Dictionary<string, StateSyncEntry>();
            var nameToId = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            IReadOnlyList<StateSyncEntry> fileSystemChildEntries;
            try
            {
                fileSystemChildEntries = this.EnumerateChildEntries(parentId, options);
            }
            catch (Exception ex)
            {
                // The failure is rethrown to the caller, and a full retry with the same events is
                // also queued for when the owner becomes idle.
                this.Log(TraceLevel.Warning, "EnumerateChildEntries has raised an error (retrying when idle): " + ex);
                // Let's retry later.
                this.MultiPointSynchronizer.RunWhenIdle(
                    () => this.UpdateState(parentId, sortedEvents, options), null
                );
                throw;
            }

            // This is read once before the scan. It decides whether temporary files found on disk
            // can count as stale.
            bool hasJob = this.StateProvider.EnumerateJobs().Any();
            foreach (var fileSystemEntry in fileSystemChildEntries)
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                if (!this.MultiPointSynchronizer.IsValidEntry(fileSystemEntry))
                {
                    this.Log(TraceLevel.Warning, "FileSystem entry " + fileSystemEntry.Trace() + " is invalid and was discarded.");
                    continue;
                }

                if (this.MultiPointSynchronizer.ContentMover.IsTemporaryFile(fileSystemEntry.FileName))
                {
                    this.Log(TraceLevel.Warning, "FileSystem entry " + fileSystemEntry.Trace() + " is temporary and was discarded.");
                    if (!hasJob)
                        tempEntries.Add(fileSystemEntry);
                    continue;
                }

                this.Log(TraceLevel.Verbose, "FileSystem entry " + fileSystemEntry.Trace());

                // The key joins the parent id and the name with a NUL character, so a parent id
                // that ends with characters of a name can never produce the same key as a
                // different parent and name pair. The dictionary it feeds compares keys ignoring
                // case, so "Readme.txt" and "README.TXT" under the same parent count as the same
                // name.
                var nameKey = fileSystemEntry.ParentId + '\0' + fileSystemEntry.Name;
                // Two live entries whose names differ only by case cannot both be mapped to one
                // state path. When this happens, both entries are left out of the diff, and so is
                // any third entry with that name that turns up later.
                if (nameToId.TryGetValue(nameKey, out string oldSameNameFileSystemId))
                {
                    this.Log(
                        TraceLevel.Warning,
                        "FileSystem entry " + fileSystemEntry.Trace()
                        + " has the same name '" + fileSystemEntry.Name
                        + "' as entry with id '" + oldSameNameFileSystemId
                        + "'. All entries with this name in the parent id '" + fileSystemEntry.ParentId
                        + "' have been discarded, as only one entry with a given name can exist in a given folder."
                        );

                    // The first entry with this name was already added to e2, so it is taken out
                    // here. Both ids go into remoteItemIds, which makes the diff loop skip them
                    // and also drop them from the deleted set e1. Without this, the saved state
                    // entry would be reported as deleted while a file with its name is still on
                    // disk.
                    e2.Remove(oldSameNameFileSystemId);
                    remoteItemIds.Add(fileSystemEntry.Id);
                    remoteItemIds.Add(oldSameNameFileSystemId);
                }
                else
                {
                    // nameToId keeps the first id seen for each name. A third duplicate still
                    // finds this key and adds its own id to remoteItemIds; removing the first id
                    // from e2 again does no harm.
                    nameToId[nameKey] = fileSystemEntry.Id;
                    e2.Add(fileSystemEntry.Id, fileSystemEntry);
                }
            }
            nameToId.Clear();


            var createdEntries = new List<StateEvent>();
            var movedEntries = new List<StateEvent>();
            var changedEntries = new List<StateEvent>();
            var contentChangedEntries = new List<StateEvent>();
            foreach (var kv in e2)
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                // A conflicting id is left out of created, moved and changed. It is also removed
                // from e1 so it is not reported as deleted, which means its saved state stays as
                // it was until the duplicate name is gone.
                if (remoteItemIds.Contains(kv.Key))
                {
                    e1.Remove(kv.Key);
                    continue;
                }

                var fileSystemEntry = kv.Value;
                StateSyncEntry stateEntry;
                // An id that is live on disk but absent from the saved state under this parent is
                // either new or arrived from another folder. The queued events decide which.
                if (!e1.TryGetValue(kv.Key, out stateEntry))
                {
                    // A Moved event for this id means the entry came from elsewhere, so it is
                    // reported as a move that carries the event's old entry. That keeps the move
                    // as a move, instead of a delete in one folder plus a create in another.
                    var evt = sortedEvents.FirstOrDefault(e => e.Type == SyncFileSystemEventType.Moved && e.Entry.Id == kv.Key);
                    if (evt != null)
                    {
                        // If a Created event for the same id is at or before the move, the entry
                        // was made and then moved within the same batch. The target endpoints
                        // never saw its old location, so it is reported as created.
                        var createEvt = sortedEvents.FirstOrDefault(e => e.Type == SyncFileSystemEventType.Created && e.Entry.Id == kv.Key && e.EventTime <= evt.EventTime);
                        if (createEvt != null)
                            createdEntries.Add(this.NewStateEvent(fileSystemEntry));
                        else
                            movedEntries.Add(this.NewStateEvent(fileSystemEntry, evt.OldEntry, evt));
                    }
                    else
                        createdEntries.Add(this.NewStateEvent(fileSystemEntry));
                }
                else
                {
                    e1.Remove(kv.Key);
                    // Each matched entry lands in at most one list. A move takes precedence over a
                    // content change, and a content change over a metadata change, so a renamed
                    // and edited file is reported only as moved here.
                    if (this.HasEntryMoved(stateEntry, fileSystemEntry))
                        movedEntries.Add(this.NewStateEvent(fileSystemEntry, stateEntry));
                    else if (this.HasEntryContentChanged(stateEntry, fileSystemEntry))
                        contentChangedEntries.Add(this.NewStateEvent(fileSystemEntry));
                    else if (this.HasEntryChanged(stateEntry, fileSystemEntry))
                        changedEntries.Add(this.NewStateEvent(fileSystemEntry));
                }
            }


            this.Log(TraceLevel.Verbose, "Phase #1 Created:" + createdEntries.Count + " Moved:" + movedEntries.Count + " Changed:" + changedEntries.Count + " ContentChanged:" + contentChangedEntries.Count + " Deleted:" + e1.Count + " Conflict:" + remoteItemIds.Count);

            // When nothing differs, the method returns before opening a transaction. Stale
            // temporary files are still cleaned up on this path.
            if (createdEntries.Count == 0 && movedEntries.Count == 0 && changedEntries.Count == 0 && contentChangedEntries.Count == 0 && e1.Count == 0)
            {
                this.DeleteStaleTemporaryEntriesAsync(tempEntries, options.CancellationToken);
                return;
            }


            bool hasUpdatedMove = false;
            // This block only matters when some saved ids are missing from disk. It pairs those
            // deletions with the creations and Moved events of this batch.
            if (e1.Count > 0)
            {
                if (createdEntries.Count > 0)
                {
                    // A Moved event whose old id is still in e1, and whose new id was reported as
                    // created, is one entry that changed id as it moved. The create and delete
                    // pair is replaced by a single move. Example: state holds id A, the disk now
                    // holds id B, and a Moved event reads A to B. Then the created entry B and the
                    // deleted entry A become one Moved entry.
                    foreach (var movedEvent in sortedEvents.Where(e => e.Type == SyncFileSystemEventType.Moved))
                    {
                        if (options.CancellationToken.IsCancellationRequested)
                            return;

                        StateSyncEntry old;
                        if (e1.TryGetValue(movedEvent.OldEntry.Id, out old))
                        {
                            var i = createdEntries.FindIndex(
                                e =>
                                    // same id
                                    e.Entry.Id == movedEvent.Entry.Id
                            );
                            if (i >= 0)
                            {
                                createdEntries.RemoveAt(i);
                                // The old id has to leave e1 here as well, otherwise the same
                                // entry would also be reported as deleted.
                                e1.Remove(movedEvent.OldEntry.Id);
                                movedEntries.Add(this.NewStateEvent(movedEvent.Entry, movedEvent.OldEntry));
                                this.Log(TraceLevel.Warning, "Converted (Deleted,Created) into Moved event:" + movedEvent);
                                hasUpdatedMove = true;
                            }
                        }
                    }
                }

                // Every id touched by a Moved event is taken out of the deleted set, both old and
                // new. The entry left this parent by a move, and the move is recorded when the
                // destination parent is scanned. Reporting it as deleted here would make the other
                // endpoints delete it.
                foreach (var evt in sortedEvents.Where(e => e.Type == SyncFileSystemEventType.Moved))
                {
                    if (evt.OldEntry != null)
                        e1.Remove(evt.OldEntry.Id);
                    e1.Remove(evt.Entry.Id);
                }
            }
            if (hasUpdatedMove)
            {
                this.Log(TraceLevel.Verbose, "Phase #2 Created:" + createdEntries.Count + " Moved:" + movedEntries.Count + " Changed:" + changedEntries.Count + " ContentChanged:" + contentChangedEntries.Count + " Deleted:" + e1.Count);
            }


            // Removals from e1 are collected first and applied after the loop, because a
            // dictionary cannot be modified while it is being enumerated.
            var remainingDeletedKeys = new List<string>();
            var remainingDeletedEvents = new List<StateEvent>();
            foreach (var kv in e1)
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                // A deleted id whose name, compared ignoring case, is still used by a live entry
                // in this folder was not really deleted. Either it is the same id, or the file was
                // replaced under the same name.
                var knownEntryWithTheSameName = e2.Values.FirstOrDefault(v => v.Name.EqualsIgnoreCase(kv.Value.Name));
                if (knownEntryWithTheSameName != null)
                {
                    remainingDeletedKeys.Add(kv.Key);
                    // Same name but a new id means the file was recreated, for example by an
                    // editor that saves through a replace. The old id is reported as deleted and
                    // the new one as created. The content or metadata difference is then reported
                    // on top of that, so targets get the new data.
                    if (knownEntryWithTheSameName.Id != kv.Key)
                    {
                        this.Log(TraceLevel.Warning, "Remove entry " + kv.Value.Trace() + " from deleted because it's still present in the file system but it's id has changed.");
                        var deleteEvent = this.NewStateEvent(kv.Value);
                        // These synthetic events are stamped with the current time. A later sort
                        // places them by that time.
                        deleteEvent.Event = new SyncFileSystemEvent(SyncFileSystemEventType.Deleted, DateTime.Now, kv.Value);
                        remainingDeletedEvents.Add(deleteEvent);
                        var createEvent = this.NewStateEvent(knownEntryWithTheSameName);
                        createEvent.Event = new SyncFileSystemEvent(SyncFileSystemEventType.Created, DateTime.Now, knownEntryWithTheSameName);
                        createdEntries.Add(createEvent);
                        if (this.HasEntryContentChanged(kv.Value, knownEntryWithTheSameName))
                        {
                            var changeEvent = this.NewStateEvent(knownEntryWithTheSameName);
                            changeEvent.Event = new SyncFileSystemEvent(SyncFileSystemEventType.ContentChanged, DateTime.Now, knownEntryWithTheSameName);
                            contentChangedEntries.Add(changeEvent);
                        }
                        else if (this.HasEntryChanged(kv.Value, knownEntryWithTheSameName))
                        {
                            var changeEvent = this.NewStateEvent(knownEntryWithTheSameName);
                            changeEvent.Event = new SyncFileSystemEvent(SyncFileSystemEventType.Changed, DateTime.Now, knownEntryWithTheSameName);
                            changedEntries.Add(changeEvent);
                        }


                        // Delete the state provider entry and all of its children. It will be recreated later.
                        var savedKnownEntryWithTheSameName = this.StateProvider.GetEntry(this, kv.Key);
                        // The old state row, together with its children, is removed only if it
                        // still belongs to the parent being scanned. This way an entry that has
                        // since been saved under another parent is left alone.
                        if (savedKnownEntryWithTheSameName != null && savedKnownEntryWithTheSameName.ParentId == parentId)
                        {
                            this.StateProvider.DeleteEntries(this, kv.Key);
                        }
                    }
                    // If the id is unchanged, the entry is simply present and is dropped from the
                    // deleted set without emitting anything.
                    continue;
                }

                // When no live entry has the name, the saved path is compared by full path. This
                // catches an id change that the name match in this folder could not see.
                var entryFilePath = this.GetEntryFilePath(kv.Value);
                if (entryFilePath != null)
                {
                    var recentEntry = this.StateProvider.GetEntryByFilePath(this, entryFilePath);
                    // The state already holds a different id at the same path, so this id was
                    // replaced. Its row is removed without reporting a delete that would remove
                    // the replacement on other endpoints.
                    if (recentEntry != null && recentEntry.Id != kv.Key)
                    {
                        this.Log(TraceLevel.Warning, "Remove entry " + kv.Value.Trace() + " from deleted because id has in fact changed.");
                        remainingDeletedKeys.Add(kv.Key);
                        this.StateProvider.DeleteEntries(this, kv.Key);
                    }

                    // A creation in this batch at the same path, ignoring case, with a different
                    // id is also a replacement. It is handled the same way.
                    var eventWithSamePathAndDifferentId = this.GetWithSamePathAndDifferentId(createdEntries, kv.Key, entryFilePath);
                    if (eventWithSamePathAndDifferentId != null)
                    {
                        this.Log(TraceLevel.Warning, "Remove entry " + kv.Value.Trace() + " from deleted because there is at least one other event/entry with the same path and a different id: " + eventWithSamePathAndDifferentId.Entry.Trace() + ".");
                        remainingDeletedKeys.Add(kv.Key);
                        this.StateProvider.DeleteEntries(this, kv.Key);
                    }
                }
            }
            // A key can be added here twice, once by each path check. Removing it twice from e1 is
            // harmless.
            foreach (var key in remainingDeletedKeys)
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                e1.Remove(key);
            }

            if (remainingDeletedKeys.Count > 0)
            {
                this.Log(TraceLevel.Verbose, "Phase 3 Created:" + createdEntries.Count + " Moved:" + movedEntries.Count + " Changed:" + changedEntries.Count + " ContentChanged:" + contentChangedEntries.Count + " Deleted:" + e1.Count);
            }



            var hasNewChangeEvent = false;
            // Created, moved, changed, content-changed and deleted entries that came only from the
            // scan get the matching queued event when one exists. The event then supplies the
            // event time used for the change and for sorting. With several matching events, the
            // last one in sorted order wins.
            foreach (var change in createdEntries.Where(e => e.Event == null))
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                foreach (var evt in sortedEvents.Where(e => e.Type == SyncFileSystemEventType.Created))
                {
                    if (evt.Entry.Id == change.Entry.Id)
                    {
                        change.Event = evt;
                        hasNewChangeEvent = true;
                    }
                }
            }


            hasNewChangeEvent = false;
            foreach (var change in movedEntries.Where(e => e.Event == null))
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                foreach (var evt in sortedEvents.Where(e => e.Type == SyncFileSystemEventType.Moved))
                {
                    // A move is matched only if both the new and the old ids agree. This keeps a
                    // stale move event for the same entry from being attached to a different move.
                    if (evt.Entry.Id == change.Entry.Id && evt.OldEntry.Id == change.OldEntry.Id)
                    {
                        change.Event = evt;
                        hasNewChangeEvent = true;
                    }
                }
            }
            // The lists are resorted only when an event was attached, because attaching an event
            // can change an item's ordering key.
            if (hasNewChangeEvent)
                movedEntries.Sort();



            hasNewChangeEvent = false;
            foreach (var change in changedEntries.Where(e => e.Event == null))
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                foreach (var evt in sortedEvents.Where(e => e.Type == SyncFileSystemEventType.Changed))
                {
                    if (evt.Entry.Id == change.Entry.Id)
                    {
                        change.Event = evt;
                        hasNewChangeEvent = true;
                    }
                }
            }
            if (hasNewChangeEvent)
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                changedEntries.Sort();
            }


            hasNewChangeEvent = false;
            foreach (var change in contentChangedEntries.Where(e => e.Event == null))
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                foreach (var evt in sortedEvents.Where(e => e.Type == SyncFileSystemEventType.ContentChanged))
                {
                    if (evt.Entry.Id == change.Entry.Id)
                    {
                        change.Event = evt;
                        hasNewChangeEvent = true;
                    }
                }
            }
            if (hasNewChangeEvent)
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                contentChangedEntries.Sort();
            }


            // Whatever remains in e1 is a real deletion: saved under this parent but no longer on
            // disk, and not explained by a move or a replacement.
            var deletedEntries = e1.Values.Select(e => this.NewStateEvent(e)).ToList();
            hasNewChangeEvent = false;
            foreach (var change in deletedEntries.Where(e => e.Event == null))   
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                foreach (var evt in sortedEvents.Where(e => e.Type == SyncFileSystemEventType.Deleted))
                {
                    if (evt.Entry.Id == change.Entry.Id)
                    {
                        change.Event = evt;
                        hasNewChangeEvent = true;
                    }
                }
            }
            // Deletions of replaced ids, found above, are merged in here so that they are sorted
            // together with the rest.
            if (remainingDeletedEvents.Count > 0)
            {
                deletedEntries.AddRange(remainingDeletedEvents);
                hasNewChangeEvent = true;
            }
            if (hasNewChangeEvent)
            {
                if (options.CancellationToken.IsCancellationRequested)
                    return;

                deletedEntries.Sort();
            }


            // A derived NewStateDiff must not return null. A null result is treated as a broken
            // override and stops this update before anything is saved.
            var diff = this.NewStateDiff(
                createdEntries,
                movedEntries,
                changedEntries,
                contentChangedEntries,
                deletedEntries)
                ?? throw new InvalidOperationException();


            // This is the last cancellation check. Once the transaction starts, the whole diff is
            // saved or rolled back as one unit.
            if (options.CancellationToken.IsCancellationRequested)
                return;

            this.TransactedSaveStateDiff(sink, diff);


            // Temporary entries are only collected when no job exists in the state. Deleting them
            // while jobs run could remove files that a transfer in progress still uses. The
            // returned task is not awaited, so an error in it does not reach this caller.
            this.DeleteStaleTemporaryEntriesAsync(tempEntries, options.CancellationToken);
        }

        /// <summary>
        /// Deletes the temporary entries in the state provider.
        /// </summary>
        /// <param name="entries">The stale temporary entries.</param>
        /// <param name="cancellationToken">The optional cancellation token</param>
        /// <returns>An asynchronous <see cref="T:System.Threading.Tasks.Task"/> that represents the established temporary entries deletion.</returns>
        protected virtual async Task DeleteStaleTemporaryEntriesAsync(IEnumerable<StateSyncEntry> entries, CancellationToken cancellationToken)
        {
            this.MultiPointSynchronizer.CheckStateReadOnly();

            if (entries == null)
                return;

            var op = new SyncDeleteEntryOptions();
            op.CancellationToken = cancellationToken;

            // Both the synchronous and the asynchronous write interfaces are used when both exist,
            // so such a file system receives every delete twice.
            if (this.FileSystemWrite != null)
            {
                var context = this.MultiPointSynchronizer.NewContext(this)
                    ?? throw new InvalidOperationException();

                foreach (var entry in entries)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    this.Log(TraceLevel.Warning, "Deleting state temporary entry " + entry.Trace() + ".");
                    this.FileSystemWrite.DeleteEntry(context, entry, op);
                }
            }
            if (this.FileSystemWriteAsync != null)
            {
                var context = this.MultiPointSynchronizer.NewContext(this)
                    ?? throw new InvalidOperationException();

                foreach (var entry in entries)
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    this.Log(TraceLevel.Warning, "Deleting state temporary entry " + entry.Trace() + ".");
                    await MultiPointSynchronizer.SafeCallAsync(
                        context,
                        this.FileSystemWriteAsync.DeleteEntryAsync(context, entry, op)
                    ).ConfigureAwait(continueOnCapturedContext: false);
                }
            }
        }

        /// <summary>
        /// Gets the full file path of a given state entry.
        /// </summary>
        /// <param name="entry">The state entry.</param>
        /// <returns>The full file path.</returns>
        public string GetEntryFilePath(StateSyncEntry entry)
        {
            // The path is the parent's saved path plus the entry's own file name. It is null while
            // the parent is unknown.
            if (entry == null)
                throw new ArgumentNullException("entry");
            if (entry.ParentId == null)
                throw new ArgumentException(null, "entry");

            var relativeFilePath = entry.FileName;
            var parentPath = this.StateProvider.GetEntryFilePath(this, entry.ParentId);
            if (parentPath == null)
                return null;

            return Path.Combine(parentPath, relativeFilePath);
        }

        /// <summary>
        /// Gets all the file or directory state entries directly contained in a given state parent folder.
        /// </summary>
        /// <param name="parentEntryId">The parent entry id. null for root.</param>
        /// <returns>The entries.</returns>
        public IEnumerable<StateEntry> EnumerateStateEntries(string parentEntryId)
        {
            var entries = this.StateProvider.EnumerateEntries(this, parentEntryId).ToDictionary(e => e.Id);
            foreach (var kv in entries)
            {
                yield return
                    new StateEntry(
                        this,
                        kv.Value,
                        this.GetRelativeFilePathFromEntryAndParents(kv, entries)
                    );
            }
        }

        /// <summary>
        /// Builds the path by walking parents inside one folder's listing. It returns null as soon
        /// as a parent is outside that listing, so only the root's direct children get a path.
        /// </summary>
        private string GetRelativeFilePathFromEntryAndParents(KeyValuePair<string, StateSyncEntry> kv, Dictionary<string, StateSyncEntry> dic)
        {
            var relativeFilePath = string.Empty;
            var id = kv.Key;

            while (true)
            {
                if (this.FileSystem.RootId == id)
                    break;

                // A parent that is not in the dictionary ends the walk with null instead of a
                // partial path.
                if (!dic.TryGetValue(id, out StateSyncEntry recent))
                    return null;
                relativeFilePath =
                    Path.Combine(recent.FileName, relativeFilePath);

                id = recent.ParentId;
            }

            return relativeFilePath;
        }

        /// <summary>
        /// Gets the previously recorded event with a given id and path and a different id.
        /// </summary>
        /// <param name="list">The current created events.</param>
        /// <param name="id">The entry id.</param>
        /// <param name="path">The file system entry path.</param>
        /// <returns>The previously recorded event with a given id and path and a different id, or null if it wasn't found.</returns>
        private StateEvent GetWithSamePathAndDifferentId(List<StateEvent> list, string id, string path)
        {
            var name = Path.GetFileName(path);
            foreach (var e in
                list
                    .Where(e => e.Entry.Id != id && e.Entry.Name.EqualsIgnoreCase(name))
                )
            {
                // Only entries with the same name get a full path lookup, which keeps the slower
                // parent resolution to a few candidates.
                if (
                    this.GetEntryFilePath(e.Entry)
                        .EqualsIgnoreCase(path)
                )
                {
                    return e;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the entry by name.
        /// </summary>
        /// <param name="parentEntryId">The parent entry id.</param>
        /// <param name="name">The name.</param>
        /// <returns>The entry, or null if not found.</returns>
        public StateSyncEntry GetEntryByName(string parentEntryId, string name)
        {
            if (parentEntryId == null)
                throw new ArgumentNullException("parentEntryId");
            if (name == null)
                throw new ArgumentNullException("name");


            // Providers that support the name lookup answer directly. Other providers list the
            // whole folder and compare names ignoring case.
            if (this.StateProvider is ISyncStateProvider2 csp)
                return csp.GetEntryByName(this, parentEntryId, name);

            // slow
            return this.StateProvider.EnumerateEntries(this, parentEntryId)
                .FirstOrDefault(e => e.Name.EqualsIgnoreCase(name));
        }

        /// <summary>
        /// Enumerates the pending jobs for this instance.
        /// </summary>
        /// <returns>The pending jobs for this instance.</returns>
        public IEnumerable<StateSyncJob> EnumerateJobs()
        {
            if (this.StateProvider is ISyncStateProvider2 csp)
                return csp.EnumerateJobsByEndPoint(this);

            // slow
            return this.StateProvider.EnumerateJobs()
                .Where(ep => ep.EventEndPointIdentifier.EqualsIgnoreCase(this.Identifier));
        }

        /// <summary>
        /// Enumerates the pending changes for this instance and a specific file path relative to the endpoint path.
        /// </summary>
        /// <param name="filePath">The file path. Relative to FileSystem.RootPath. Null or empty to enumerate everything.</param>
        /// <returns>The pending changes.</returns>
        public IEnumerable<StateSyncChange> EnumerateChanges(string filePath)
        {
            if (this.StateProvider is ISyncStateProvider2 csp)
                return csp.EnumerateChanges(this, filePath);

            if (string.IsNullOrWhiteSpace(filePath))
                return this.StateProvider.EnumerateChanges()
                    .Where(ep => ep.EventEndPointIdentifier.EqualsIgnoreCase(this.Identifier));
            else
                return this.StateProvider.EnumerateChanges()
                    .Where(ep => ep.EventEndPointIdentifier.EqualsIgnoreCase(this.Identifier)
                        && ep.FilePath.EqualsIgnoreCase(filePath));
        }

        /// <summary>
        /// Checks if a given parent id is synchronized with all the other file system (EndPoint) sharing the same root path.
        /// </summary>
        /// <param name="localRelativePath">The local relative path.</param>
        /// <exception cref="System.ArgumentNullException">localRelativePath</exception>
        /// <exception cref="System.ArgumentException">
        /// localRelativePath must be a relative path - localRelativePath
        /// or
        /// localRelativePath is not a local path - localRelativePath
        /// </exception>
        /// <returns>true if the path local state synchronization process is done and the entry is available locally, false otherwise.</returns>
        public virtual bool IsSynchronized(string localRelativePath)
        {
            if (localRelativePath == null)
                throw new ArgumentNullException("localRelativePath");
            if (Path.IsPathRooted(localRelativePath))
                throw new ArgumentException(null, "localRelativePath");


            // A file system that reports its own synchronization state overrides the job-based
            // check. Returning null means it gives no answer.
            var isSync = this.FileSystemSynchronizationState?.IsSynchronized(localRelativePath);
            if (isSync != null)
                return isSync.Value;


            // A path unknown to the state counts as not synchronized, even when no jobs are
            // pending.
            var localParentId = this.GetEntryIdByFilePath(localRelativePath);
            if (localParentId == null)
                return false;


            var jobs = this.EnumerateJobs().ToArray();
            if (jobs.Length == 0)
            {
                // state is fully synchronized
                return true;
            }

            foreach (var job in jobs)
            {
                var op = new SyncJob(this, job);
                // Only a change with exactly this path, compared ignoring case, makes the path
                // count as pending. Pending changes under it do not.
                if (op.AllChanges.Any(c =>
                c.Change.FilePath.EqualsIgnoreCase(localRelativePath)))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="type">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="entry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="oldEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="event">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="filePath">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected internal virtual StateSyncChange AddSyncChange(SyncFileSystemEventType type, StateSyncEntry entry, StateSyncEntry oldEntry = null, SyncFileSystemEvent @event = null, string filePath = null)
        {
            if (entry == null)
                throw new ArgumentNullException("entry");


            this.MultiPointSynchronizer.CheckStateReadOnly();

            // Events raised after this method has been called are not taken into account (sink is disposed). 
            var sink = this.CheckEventSink();

            // The entry is not saved here. The caller must save it, which is why saveEntry is
            // false below.
            var se = this.NewStateEvent(entry, oldEntry, @event)
                ?? throw new InvalidOperationException();
            var change = this.ToChange(type, se, filePath);
            if (change == null)
                return null;

            // We want the caller to save directly entry so it can't be null.
            if (!this.SinkOnChange(sink, change, se, saveEntry: false))
                return null;

            return change;
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="stateEvent">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="type">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="filePath">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected virtual StateSyncChange ToChange(SyncFileSystemEventType type, StateEvent stateEvent, string filePath = null)
        {
            if (stateEvent == null)
                throw new ArgumentNullException("stateEvent");


            var entry = stateEvent.Entry;

            var change = new StateSyncChange();
            // The time of a real event is preferred, so that changes are ordered by when they
            // happened on disk rather than by when they were found.
            if (stateEvent.Event != null)
                change.EventTime = stateEvent.Event.EventTime;
            else
                change.EventTime = stateEvent.EventTime;
            // A caller-given path is used as is, without looking up the parent.
            if (filePath == null)
            {
                change.FilePath = this.GetEntryFilePath(entry);
                // A null path means the parent is unknown to the state. An entry left that way
                // gets deleted only once no job is queued and no job has been created within the
                // orphan lifetime. While jobs are active, the parent may still be on its way.
                if (change.FilePath == null)
                {
                    // there is a parent id conflict or parent path unknown.
                    var delta = DateTime.Now - this.MultiPointSynchronizer.LastJobCreationDate;
                    if (delta > this.Options.OrphanedEntriesMaximumLifetime && !this.StateProvider.EnumerateJobs().Any())
                    {
                        this.Log(TraceLevel.Warning, "State event cannot be converted to sync change. Cannot determine file path for entry " + entry.Trace(true) + ". Parent id '" + entry.ParentId + "' was not found. Delta since last job creation: " + delta + ". Deleting orphaned entry.");
                        this.DeleteOrphanedEntry(entry.Id);
                    }
                    else
                        this.Log(TraceLevel.Warning, "State event cannot be converted to sync change. Cannot determine file path for entry " + entry.Trace(true) + ". Parent id '" + entry.ParentId + "' was not found. Delta since last job creation: " + delta + ".");
                    return null;
                }
            }
            else
                change.FilePath = filePath;
            change.EntryId = entry.Id;
            change.ParentEntryId = entry.ParentId;
            change.EventType = type;
            change.Attributes = entry.Attributes;
            change.CreationTime = entry.CreationTime;
            change.ContentVersion = entry.ContentVersion;
            change.LastWriteTime = entry.LastWriteTime;
            change.Size = entry.Size;

            return change;
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="entryId">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        protected virtual void DeleteOrphanedEntry(string entryId)
        {
            if (entryId == null)
                throw new ArgumentNullException("entryId");
            this.StateProvider.DeleteEntries(this, entryId);
        }

        /// <summary>
        /// Saves all created states and returns the pending ones.
        /// </summary>
        /// <param name="sink">The sync events sink.</param>
        /// <param name="created">The created events.</param>
        /// <param name="pending">The pending states.</param>
        /// <returns>The number of created events that have been processed</returns>
        private int SaveCreated(ISyncEventsSink sink, IEnumerable<StateEvent> created, List<StateEvent> pending)
        {
            var savedNumber = 0;

            foreach (var change in created)
            {
                // ToChange returns null when the parent path cannot be computed yet, which usually
                // means the parent is not saved. Such a creation is deferred rather than dropped.
                var createdChange = this.ToChange(SyncFileSystemEventType.Created, change);

                if (createdChange == null)
                    pending.Add(change);

                else
                {
                    // Only changes that were actually accepted count as saved. A rejection by the
                    // file system's OnSavingChange hook does not count, so the loop's progress
                    // test stays honest.
                    if (this.SinkOnChange(sink, createdChange, change, saveEntry: true))
                        savedNumber++;
                }
            }

            return savedNumber;
        }

        /// <summary>
        /// Saves a given change.
        /// </summary>
        /// <param name="sink">The sync events sink.</param>
        /// <param name="change">The change.</param>
        /// <param name="event">The event.</param>
        /// <param name="saveEntry">true to save the entry.</param>
        /// <returns>true if the change was sinked, false otherwise.</returns>
        private bool SinkOnChange(ISyncEventsSink sink, StateSyncChange change, StateEvent @event, bool saveEntry)
        {
            // When requested, the entry is saved before the hooks and the sink run, so they see
            // the new state. This happens even if the hook later vetoes the change, which leaves
            // the entry saved but no change queued.
            if (saveEntry)
                this.SaveEntry(@event.Entry);

            var e = this.MultiPointSynchronizer.NewContext(this)
                ?? throw new InvalidOperationException();

            // A false result from OnSavingChange, or an exception caught by SafeCall, vetoes the
            // change and nothing is passed to the sink.
            if (this.FileSystemSynchronizationEventsSink != null
                && !MultiPointSynchronizer.SafeCall(
                    e,
                    () => this.FileSystemSynchronizationEventsSink.OnSavingChange(change, @event),
                    nameof(SinkOnChange)
                ))
            {
                return false;
            }

            sink.OnChange(change);

            // OnSavedChange runs only after the sink has accepted the change. Its result is
            // ignored.
            if (this.FileSystemSynchronizationEventsSink != null)
            {
                MultiPointSynchronizer.SafeCall(
                    e,
                    () => this.FileSystemSynchronizationEventsSink.OnSavedChange(change, @event),
                    nameof(SinkOnChange)
                );
            }

            return true;
        }

        /// <summary>
        /// Saves all pending created states.
        /// </summary>
        /// <param name="sink">The sync events sink.</param>
        /// <param name="createdEntries">The created events.</param>
        private void SaveCreated(ISyncEventsSink sink, IReadOnlyList<StateEvent> createdEntries)
        {
            var createdEvents = createdEntries;
            var remainingCreatedEventsCount = createdEntries.Count;

            if (remainingCreatedEventsCount > 0)
            {
                // Creations can arrive in any order, so a child whose parent is created in the
                // same batch fails to get a path on the first pass. Each pass retries only the
                // pending ones, after the previous pass has saved their parents.
                while (true)
                {
                    var pendingEvents = new List<StateEvent>();

                    // Save created entries and get back pending.
                    var savedChangeCount = this.SaveCreated(sink, createdEvents, pendingEvents);

                    if (pendingEvents.Count == 0)
                        break;

                    // Avoid infinite loop.
                    if (savedChangeCount == 0 && pendingEvents.Count == remainingCreatedEventsCount)
                    {
                        // All pending events could not be processed because of a parent path issue.
                        foreach (var evt in pendingEvents)
                        {
                            this.Log(TraceLevel.Warning, "Cannot create entry " + evt.Entry.Trace() + " because its parent path cannot be computed. Check the parent's Id. Its parent may have been deleted or it may be the child of a discarded parent (duplicate names, etc.). Operation will be retried anyway.");
                            // Each stuck creation is requeued as a fresh Created event once the
                            // owner is idle. By then its parent may be saved, and the event goes
                            // through the normal grouping path again. The key built from the
                            // endpoint and the entry id gives each retry a distinct name.
                            var newEvent = new SyncFileSystemEventArgs(SyncFileSystemEventType.Created, DateTime.Now, evt.Entry);
                            this.MultiPointSynchronizer.RunWhenIdle(() => this.AddFileSystemEvent(newEvent), "AddFileSystemEvent>Created>" + Identifier + ">" + evt.Entry.Id);
                        }
                        break;
                    }

                    // Try to save the remaining pending events.
                    createdEvents = pendingEvents;
                    remainingCreatedEventsCount = pendingEvents.Count;
                }
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="diff">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="sink">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        protected virtual void TransactedSaveStateDiff(ISyncEventsSink sink, StateDiff diff)
        {
            if (sink == null)
                throw new ArgumentNullException("sink");
            if (diff == null)
                return;

            // An empty diff opens no transaction.
            if (diff.IsEmpty)
                return;

            var txName = Guid.NewGuid().ToString("N");
            // A random name for each transaction keeps nested or concurrent transactions of the
            // same provider apart.
            this.StateProvider.BeginTransaction(txName);
            try
            {
                this.SaveStateDiff(sink, diff);
                this.StateProvider.CommitTransaction(txName);
            }
            catch
            {
                // On any failure the whole diff is undone, so no partial set of changes stays in
                // the state.
                this.StateProvider.RollbackTransaction(txName);
                throw;
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="diff">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="sink">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        protected virtual void SaveStateDiff(ISyncEventsSink sink, StateDiff diff)
        {
            if (sink == null)
                throw new ArgumentNullException("sink");
            if (diff == null)
                return;


            if (diff.IsEmpty)
                return;

            this.MultiPointSynchronizer.CheckStateReadOnly();


            // Creations are saved first, so that moves, changes and deletions in the same diff can
            // resolve parent paths that point to newly created folders.
            this.SaveCreated(sink, diff.CreatedEntries);


            // Moves and changes whose paths cannot be resolved are collected here and retried as
            // creations after the other steps.
            var pendingEvents = new List<StateEvent>();

            foreach (var move in diff.MovedEntries)
            {
                // A move whose old and new entries match in id, parent and exact name is only
                // logged. Processing goes on, and the identical-path check below skips it.
                if (IsInvalidMove(move.Entry, move.OldEntry))
                {
                    this.Log(TraceLevel.Warning, "Cannot move old entry " + move.OldEntry.Trace() + " to new entry " + move.Entry.Trace() + " because they are equivalent.");
                }

                var change = new StateSyncChange();
                if (move.Event != null)
                    change.EventTime = move.Event.EventTime;
                else
                    change.EventTime = move.EventTime;

                // The old path is computed from the state before this move's entry is saved.
                // Saving first would make the old and new paths the same.
                var oldParentPath = this.StateProvider.GetEntryFilePath(this, move.OldEntry.ParentId);
                if (oldParentPath == null)
                {
                    this.Log(TraceLevel.Warning, "Cannot move to entry's parent because its old entry's parent id '" + move.OldEntry.ParentId + "' was not found. Trying to create new entry " + move.Entry.Trace() + ".");
                    pendingEvents.Add(move);
                    continue;
                }
                // If the old entry has no file name, the new name is used, so the change describes
                // a move of the same name between two parents.
                change.OldFilePath = Path.Combine(oldParentPath, move.OldEntry.FileName ?? move.Entry.FileName);

                var parentPath = this.StateProvider.GetEntryFilePath(this, move.Entry.ParentId);
                if (parentPath == null)
                {
                    this.Log(TraceLevel.Warning, "Cannot move to entry's parent because its id '" + move.Entry.ParentId + "' was not found. Trying to create new entry " + move.Entry.Trace() + ".");
                    pendingEvents.Add(move);
                    continue;
                }

                change.EntryId = move.Entry.Id;
                change.ParentEntryId = move.Entry.ParentId;
                change.FilePath = Path.Combine(parentPath, move.Entry.FileName);
                change.EventType = SyncFileSystemEventType.Moved;
                change.Attributes = move.Entry.Attributes;
                change.CreationTime = move.Entry.CreationTime;
                change.ContentVersion = move.Entry.ContentVersion;
                change.LastWriteTime = move.Entry.LastWriteTime;
                change.Size = move.Entry.Size;
                // The paths are compared case-sensitively, so a rename that only changes case,
                // such as "a.txt" to "A.txt", is still sent. Only a fully identical path is
                // skipped.
                if (change.FilePath.Equals(change.OldFilePath)) //identity moving happens when renaming between upper & lower letters on case insensitive systems
                {
                    this.Log(TraceLevel.Verbose, "Skipping identity move for change " + change.Trace(true) + ".");
                    continue;
                }
                this.SinkOnChange(sink, change, move, saveEntry: true);
            }

            foreach (var change in diff.ChangedEntries)
            {
                var stateChange = this.ToChange(SyncFileSystemEventType.Changed, change);
                if (stateChange == null)
                {
                    this.Log(TraceLevel.Warning, "Cannot change entry " + change.Entry.Trace() + " because it was not found. Trying to create.");
                    pendingEvents.Add(change);
                    continue;
                }
                this.SinkOnChange(sink, stateChange, change, saveEntry: true);
            }

            foreach (var change in diff.ContentChangedEntries)
            {
                var stateChange = this.ToChange(SyncFileSystemEventType.ContentChanged, change);
                if (stateChange == null)
                {
                    this.Log(TraceLevel.Warning, "Cannot content change entry " + change.Entry.Trace() + " because it was not found. Trying to create.");
                    pendingEvents.Add(change);
                    continue;
                }
                this.SinkOnChange(sink, stateChange, change, saveEntry: true);
            }

            // Moves and changes that could not resolve a path become creations here. This runs
            // before the deletions so that a recreated entry does not depend on state that a
            // deletion removes.
            this.SaveCreated(sink, pendingEvents);


            foreach (var change in diff.DeletedEntries)
            {
                var deletedChange = new StateSyncChange();
                if (change.Event != null)
                    deletedChange.EventTime = change.Event.EventTime;
                else
                    deletedChange.EventTime = change.EventTime;

                deletedChange.EntryId = change.Entry.Id;
                deletedChange.ParentEntryId = change.Entry.ParentId;
                deletedChange.EventType = SyncFileSystemEventType.Deleted;
                // The entry's own saved path is tried first. If the entry is no longer in the
                // state, the path is rebuilt from its parent's path and its own file name.
                deletedChange.FilePath = this.StateProvider.GetEntryFilePath(this, change.Entry.Id);
                if (deletedChange.FilePath == null && change.Entry.ParentId != null)
                {
                    var recentParentFilePath = this.StateProvider.GetEntryFilePath(this, change.Entry.ParentId);
                    if (recentParentFilePath != null)
                        deletedChange.FilePath = Path.Combine(recentParentFilePath, change.Entry.FileName);
                }

                if (deletedChange.FilePath == null)
                {
                    this.Log(TraceLevel.Warning, "Cannot delete entry " + change.Entry.Trace() + " because it was not found.");
                    continue;
                }

                // The entry is not saved on delete. Its state row is removed later, when the
                // deletion is applied.
                this.SinkOnChange(sink, deletedChange, change, saveEntry: false);
            }
        }

        /// <summary>
        /// Enumerates the file system child entries of a given parent entry.
        /// </summary>
        /// <param name="parentId">The parent entry id.</param>
        /// <param name="options">The enumeration options.</param>
        /// <returns>The child entries.</returns>
        protected virtual IReadOnlyList<StateSyncEntry> EnumerateChildEntries(string parentId, SyncEnumerateEntriesOptions options)
        {
            if (parentId == null)
                throw new ArgumentNullException("parentId");

            if (this.FileSystemRead == null)
                throw new SynchronizationException("SYN0021: Endpoint " + this + " is not readable.");

            var context = this.MultiPointSynchronizer.NewContext(this)
                ?? throw new InvalidOperationException();

            // Full recursion is emulated here only when the file system lacks native all-children
            // enumeration. If the capability check throws, SafeCall yields false and the emulation
            // is used.
            if (options != null
                && options.Level == EnumerationLevel.AllChildren
                && !MultiPointSynchronizer.SafeCall(
                    context,
                    () => this.FileSystem.HasCapability(SyncFileSystemCapability.AllChildrenEnumeration),
                    nameof(EnumerateChildEntries)
                ))
            {
                return this.EnumerateAllChildren(context, parentId).ToList();
            }

            return this.EnumerateFileSystemEntries(context, parentId, options).ToList();
        }

        /// <summary>
        /// Enumerates recursively all the file system entries below a given parent entry.
        /// </summary>
        /// <param name="context">The synchronization context.</param>
        /// <param name="parentId">The parent entry id.</param>
        /// <returns>The entries.</returns>
        private IEnumerable<StateSyncEntry> EnumerateAllChildren(SyncContext context, string parentId)
        {
            var directories = new List<StateSyncEntry>();
            var count = 0;
            // When unicity checks are on, a repeated id from the file system stops the scan with
            // an error. Ids are checked only within one folder's listing.
            var ids = this.ChecksEntryIdsUnicity ? new HashSet<string>() : null;
            foreach (var entry in this.EnumerateFileSystemEntries(context, parentId, null))
            {
                // Null entries from the file system are skipped and do not count toward the
                // uniqueness check.
                if (entry == null)
                    continue;

                yield return entry;
                count++;

                if (entry.IsDirectory)
                    directories.Add(entry);

                if (ids != null)
                {
                    ids.Add(entry.Id);
                    if (ids.Count != count)
                        throw new SynchronizationException("SYN0010: EndPoint '" + this.Identifier + "' EnumerateEntries implementation has returned more than once the same identifier '" + entry.Id + "'.");
                }
            }

            // Subfolders are walked after the current listing is finished. The result is
            // breadth-first per level and children always follow their parent.
            foreach (var directory in directories)
            {
                foreach (var child in this.EnumerateAllChildren(context, directory.Id))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// Calls the underlying file system to enumerate the entries of a given parent entry.
        /// </summary>
        /// <param name="context">The synchronization context.</param>
        /// <param name="parentId">The parent entry id.</param>
        /// <param name="options">The enumeration options.</param>
        /// <param name="methodName">The calling method name.</param>
        /// <returns>The entries.</returns>
        private IEnumerable<StateSyncEntry> EnumerateFileSystemEntries(SyncContext context, string parentId, SyncEnumerateEntriesOptions options, [CallerMemberName] string methodName = null)
        {
            this.Log(TraceLevel.Verbose, "Calling " + this.FileSystemRead.GetType().FullName + ".EnumerateEntries parentId:'" + parentId + "' level: " + options?.Level + ".");
            return MultiPointSynchronizer.SafeCall(
                context,
                () => this.FileSystemRead.EnumerateEntries(context, new StateSyncEntry { Id = parentId }, options),
                nameof(EnumerateFileSystemEntries)
            );
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="event">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected virtual bool ProcessFileSystemEvent(SyncFileSystemEvent @event)
        {
            if (@event == null)
                throw new ArgumentNullException("event");

            // Events about temporary transfer files, before or after a rename, are not processed.
            if (this.MultiPointSynchronizer.ContentMover.IsTemporaryFile(@event.Entry.FileName))
                return false;

            if (@event.OldEntry != null && this.MultiPointSynchronizer.ContentMover.IsTemporaryFile(@event.OldEntry.FileName))
                return false;

            return true;
        }

        /// <summary>
        /// Sort parent id events from child to parent.
        /// </summary>
        private class ParentIdComparer : IComparer<string>
        {
            private readonly EndPointSynchronizer _synchronizer;
            private readonly Dictionary<string, HashSet<string>> _parents;
            private readonly HashSet<string> _done = new HashSet<string>();

            public ParentIdComparer(EndPointSynchronizer synchronizer, Dictionary<string, HashSet<string>> parents)
            {
                this._synchronizer = synchronizer;
                this._parents = parents;

                foreach (var id in parents.Keys)
                    this.FillParents(id);
            }

            /// <summary>
            /// Fills each id's set with all known ancestors from the saved state, stopping at the
            /// root. The done set stops repeated visits and ends the recursion if parent links form
            /// a cycle.
            /// </summary>
            private void FillParents(string id)
            {
                if (this._done.Contains(id))
                    return;

                this._done.Add(id);

                if (id == this._synchronizer.FileSystem.RootId)
                    return;

                if (!this._parents.TryGetValue(id, out HashSet<string> currParents))
                    return;

                // Only ids that appear as event entries have a set to fill. The parent chain above
                // them is read from the state provider, not from the events.
                var entry = this._synchronizer.StateProvider.GetEntry(this._synchronizer, id);
                if (entry == null || entry.ParentId == null)
                    return;

                currParents.Add(entry.ParentId);
                this.FillParents(entry.ParentId);

                // The parent's ancestors are copied in after its own recursion, so a grandparent
                // is visible to the child. Example: with events on C, whose parent is B, and on B,
                // whose parent is A, C ends up with {B, A}.
                if (this._parents.TryGetValue(entry.ParentId, out HashSet<string> ancestorParents))
                {
                    foreach (var ancestorParentId in ancestorParents)
                        currParents.Add(ancestorParentId);
                }
            }

            public int Compare(string id1, string id2)
            {
                if (id1 == id2)
                    return 0;

                if (this._parents.TryGetValue(id1, out HashSet<string> parents) && parents.Contains(id2))
                    return -1;
                if (this._parents.TryGetValue(id2, out parents) && parents.Contains(id1))
                    return 1;

                return 0;
            }
        }

        /// <summary>
        /// Creates and sorts a queue of synchronization events to send to the sinks based on their resulting new EndPoints states.
        /// </summary>
        protected virtual void SendEvents()
        {
            this.SendEvents(CancellationToken.None);
        }

        /// <summary>
        /// Creates and sorts a queue of synchronization events to send to the sinks based on their resulting new EndPoints states.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token.</param>
        protected virtual void SendEvents(CancellationToken cancellationToken)
        {
            // The queued events are taken and cleared in one call, so events that arrive during
            // processing go to the next timer round.
            List<SyncFileSystemEvent> evts = this._events.ToList(removeItems: true);

            // detect changes that impact current computing state
            evts.Sort();

            // Update parent//children map
            Dictionary<string, HashSet<string>> parentsPerChildId = new Dictionary<string, HashSet<string>>();
            HashSet<string> parentIds = new HashSet<string>();
            foreach (var evt in evts)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                // An event without a parent id can only be a deletion. Its folder is taken from
                // the saved state, because only the saved state still knows where the entry lived.
                if (evt.Entry.ParentId == null)
                {
                    if (evt.Type != SyncFileSystemEventType.Deleted)
                    {
                        this.Log(TraceLevel.Warning, "Event " + evt + " entry has no parentId. It cannot be used as a valid Deleted file system event.");
                        continue;
                    }

                    var recentEntry = this.StateProvider.GetEntry(this, evt.Entry.Id);
                    if (recentEntry == null)
                    {
                        this.Log(TraceLevel.Warning, "Event " + evt + " entry has no parentId and was not found in local state. It cannot be used as a valid Deleted file system event.");
                        continue;
                    }

                    // Deleting the root, or an entry without a saved parent, gives no folder to
                    // rescan.
                    if (recentEntry.Id != this.FileSystem.RootId && recentEntry.ParentId != null)
                        parentIds.Add(recentEntry.ParentId);
                }
                else
                {
                    // Only the latest event per entry sets that entry's parent. The parent folder,
                    // not the entry itself, is what gets rescanned.
                    parentsPerChildId[evt.Entry.Id] = new HashSet<string>() { evt.Entry.ParentId };
                    if (evt.Entry.Id != this.FileSystem.RootId) // root has no parent
                        parentIds.Add(evt.Entry.ParentId);
                }
            }

            List<string> sortedParentIds = parentIds.ToList();
            // Folders are rescanned deepest first, so changes inside a folder are recorded before
            // the folder's own move or deletion, seen from its parent, is applied to the state.
            sortedParentIds.Sort(new ParentIdComparer(this, parentsPerChildId));
            var op = new SyncEnumerateEntriesOptions() { CancellationToken = cancellationToken };
            foreach (var id in sortedParentIds)
            {
                // Every folder gets the full sorted event list. UpdateState uses it to match moves
                // and creations across folders.
                this.UpdateState(id, evts, op);
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="state">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        private void SendEvents(object state)
        {
            // This is the timer callback. Exceptions are logged and not rethrown, since an
            // exception escaping a timer callback would end the process.
            try
            {
                this.SendEvents();
            }
            catch (Exception ex)
            {
                this.Log(TraceLevel.Warning, "Error sending events. Error:" + ex);
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="eventArgs">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        public void AddFileSystemEvent(SyncFileSystemEventArgs eventArgs)
        {
            this.OnFileSystemEvent(eventArgs);
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="eventArgs">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        protected virtual void OnFileSystemEvent(SyncFileSystemEventArgs eventArgs)
        {
            if (eventArgs == null)
                throw new ArgumentNullException("eventArgs");

            if (!this.ProcessEvents)
                return;

            // Events that arrive while the state is read-only are dropped, not buffered.
            if (this.MultiPointSynchronizer.IsStateReadOnly)
                return;

            // Without an event buffer, the parent folders of the events are rescanned at once.
            if (this._events == null)
            {
                var directEvents = eventArgs.Events.ToList();
                directEvents.Sort();
                foreach (var directParentId in directEvents.Where(e => e.Entry.ParentId != null).Select(e => e.Entry.ParentId).Distinct().ToList())
                    this.UpdateState(directParentId, directEvents);
                return;
            }

            // Events are buffered and the timer is restarted on each arrival, so processing starts
            // once the grouping timeout passes with no new event. Example: with a 500 ms timeout
            // and events at 0, 300 and 600 ms, one batch runs at 1100 ms.
            this._events.AddRange(eventArgs.Events);
            // Only the first event of the group is logged. An empty Events list makes this throw,
            // after the list was already added.
            this.Log(TraceLevel.Verbose, eventArgs.Events[0]);
            try
            {
                // The period is infinite, so the timer fires once for each quiet gap and never
                // repeats on its own.
                this._eventsTimer?.Change(this.EventsGroupingTimeout, Timeout.Infinite);
                // timer not notified if timer is disposed concurrently.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Returns a bool indicating if the FileSystem needs change contents to be uploaded on MultiPointSynchronizer.CacheLocation first before applying the change.
        /// </summary>
        /// <param name="change">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>A bool indicating if the FileSystem needs change contents to be uploaded on MultiPointSynchronizer.CacheLocation first before applying the change.</returns>
        internal protected virtual bool IsContentChange(StateSyncChange change)
        {
            if (change == null)
                throw new ArgumentNullException("change");

            // The underlying FileSystem will handle the content for this endpoint (as opposite download/upload).
            if (this.FileSystem.HasCapability(SyncFileSystemCapability.OnDemandContent))
                return false;

            // Folders never carry content, so they never need a staged upload.
            if (change.IsDirectory)
                return false;

            // Only creations and content changes of files transfer data. Moves, metadata changes
            // and deletions do not.
            return change.EventType == SyncFileSystemEventType.ContentChanged || change.EventType == SyncFileSystemEventType.Created;
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="stateEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="fileSystemEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        public virtual bool HasEntryMoved(StateSyncEntry stateEntry, StateSyncEntry fileSystemEntry)
        {
            return this._comparer.HasEntryMoved(stateEntry, fileSystemEntry);
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="stateEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="fileSystemEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        bool ISyncEntryComparer.HasEntryMoved(StateSyncEntry stateEntry, StateSyncEntry fileSystemEntry)
        {
            if (stateEntry == null)
                throw new ArgumentNullException("stateEntry");
            if (fileSystemEntry == null)
                throw new ArgumentNullException("fileSystemEntry");

            // The same instance on both sides cannot differ, and this skips the field comparisons.
            if (object.ReferenceEquals(stateEntry, fileSystemEntry))
                return false;

            // Names are compared case-sensitively, so a case-only rename counts as a move.
            return !stateEntry.Name.Equals(fileSystemEntry.Name)
                || stateEntry.ParentId != fileSystemEntry.ParentId;
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="stateEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="fileSystemEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        public virtual bool HasEntryChanged(StateSyncEntry stateEntry, StateSyncEntry fileSystemEntry)
        {
            return this._comparer.HasEntryChanged(stateEntry, fileSystemEntry);
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="stateEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="fileSystemEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        bool ISyncEntryComparer.HasEntryChanged(StateSyncEntry stateEntry, StateSyncEntry fileSystemEntry)
        {
            if (stateEntry == null)
                throw new ArgumentNullException("stateEntry");
            if (fileSystemEntry == null)
                throw new ArgumentNullException("fileSystemEntry");

            if (object.ReferenceEquals(stateEntry, fileSystemEntry))
                return false;

            // Both times are normalized by the owner first, so differences in precision between
            // stores do not show up as changes.
            if (this.MultiPointSynchronizer.NormalizeDateTime(stateEntry.LastWriteTime) != this.MultiPointSynchronizer.NormalizeDateTime(fileSystemEntry.LastWriteTime))
            {
                this.Log(TraceLevel.Verbose, "LastWriteTime difference state entry " + stateEntry.Trace(true) + " fs entry " + fileSystemEntry.Trace(true) + ".");
                return true;
            }
            if (stateEntry.Attributes != fileSystemEntry.Attributes)
            {
                this.Log(TraceLevel.Verbose, "Attributes difference state entry " + stateEntry.Trace(true) + " fs entry " + fileSystemEntry.Trace(true) + ".");
                return true;
            }

            return false;
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="stateEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="fileSystemEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        public virtual bool HasEntryContentChanged(StateSyncEntry stateEntry, StateSyncEntry fileSystemEntry)
        {
            return this._comparer.HasEntryContentChanged(stateEntry, fileSystemEntry);
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="stateEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="fileSystemEntry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        bool ISyncEntryComparer.HasEntryContentChanged(StateSyncEntry stateEntry, StateSyncEntry fileSystemEntry)
        {
            if (stateEntry == null)
                throw new ArgumentNullException("stateEntry");
            if (fileSystemEntry == null)
                throw new ArgumentNullException("fileSystemEntry");

            if (object.ReferenceEquals(stateEntry, fileSystemEntry))
                return false;

            // A directory hasn't content.
            if (stateEntry.IsDirectory || fileSystemEntry.IsDirectory)
                return false;

            // Size is compared first, then write time, then content version. The first difference
            // found is the one logged.
            if (stateEntry.Size != fileSystemEntry.Size)
            {
                this.Log(TraceLevel.Verbose, "Size difference state entry " + stateEntry.Trace(true) + " fs entry " + fileSystemEntry.Trace(true) + ".");
                return true;
            }
            if (this.MultiPointSynchronizer.NormalizeDateTime(stateEntry.LastWriteTime) != this.MultiPointSynchronizer.NormalizeDateTime(fileSystemEntry.LastWriteTime))
            {
                this.Log(TraceLevel.Verbose, "LastWriteTime difference state entry " + stateEntry.Trace(true) + " fs entry " + fileSystemEntry.Trace(true) + ".");
                return true;
            }
            if (stateEntry.ContentVersion != fileSystemEntry.ContentVersion)
            {
                this.Log(TraceLevel.Verbose, "ContentVersion difference state entry " + stateEntry.Trace(true) + " fs entry " + fileSystemEntry.Trace(true) + ".");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Check if an event sink is connected to this instance.
        /// </summary>
        /// <param name="throwOnError">Pass true if the the method should thrown an exception if no event sink is connected.</param>
        /// <returns>The event sink instance, or null if no sink is connected.</returns>
        protected ISyncEventsSink CheckEventSink(bool throwOnError = true)
        {
            // The sink is read once into a local variable, so a disconnect during the call cannot
            // swap it halfway.
            var sink = this._eventSink;
            if (sink == null)
            {
                if (throwOnError)
                    throw new SynchronizationException("SYN0001: EndPoint '" + this.Identifier + "' is disconnected from MultiPointSynchronizer.");
                return null;
            }
            return sink;
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="job">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="cancellationToken">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected internal virtual async Task RunJobAsync(SyncJob job, CancellationToken cancellationToken)
        {
            if (job == null)
                throw new ArgumentNullException("job");

            this.MultiPointSynchronizer.CheckStateReadOnly();


            // The count must be strictly greater than the limit. With a limit of 3, a job is
            // deleted on the run after its fourth recorded error. A limit of zero or less turns
            // the check off.
            if (this.JobMaximumErrorCount > 0 && job.State.ErrorCount > this.JobMaximumErrorCount)
            {
                this.Log(TraceLevel.Warning, "Job " + job.Trace() + " has too many errors:" + job.State.ErrorCount + " max:" + this.JobMaximumErrorCount + ". Deleting.");
                this.DeleteJob(job);
                return;
            }

            if (job.AllChangesCount == 0)
            {
                this.Log(TraceLevel.Verbose, "Job " + job.Trace() + " has no changes. Deleting.");
                this.DeleteJob(job);
                return;
            }

            var jobState = this.MultiPointSynchronizer.ContentMover.GetJobState(job);

            // While content is still being transferred, the job is not applied. Its error count
            // and time are reset so that a slow transfer does not reach the error limit. They are
            // saved only when they actually changed.
            if (jobState == SyncJobMovingState.ContentMoving)
            {
                this.Log(TraceLevel.Verbose, "Job " + job.Trace() + " is ContentMoving.");
                // Reset error count in case a particular change is taking time to replicate.
                bool stateChanged = false;
                if (job.State.ErrorCount != 0)
                {
                    job.State.ErrorCount = 0;
                    stateChanged = true;
                }
                if (job.State.LastErrorTime != DateTime.MinValue)
                {
                    job.State.LastErrorTime = DateTime.MinValue;
                    stateChanged = true;
                }
                if (stateChanged)
                {
                    this.Log(TraceLevel.Verbose, "Job " + job.Trace() + " resetting error.");
                    this.StateProvider.SaveJob(job.State);
                    this.MultiPointSynchronizer.OnJobChanged(new SyncJobChangedEventArgs(SyncJobChangedEventType.StateChanged, job));
                }
                return;
            }


            // Ensure parent directories first are treated as well as they can be created in //
            if (jobState == SyncJobMovingState.WaitingForParents)
            {
                this.Log(TraceLevel.Verbose, "Job " + job.Trace() + " is WaitingForParents. Applying creations only.");

                var remainingUnappliedChangeCount = 0;

                foreach (var change in
                    job.AllChanges
                        .Where(c => c.Change.EventType == SyncFileSystemEventType.Created && !this.IsContentChange(c.Change))
                        .OrderBy(c => c.Change.EventTime))
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    var status = await this.ApplyChangeAsync(change, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    if (status == ApplyChangeStatus.Retry)
                        remainingUnappliedChangeCount++;
                    else if (status == ApplyChangeStatus.Failure)
                    {
                        this.Log(TraceLevel.Warning, "Deleting job change " + change.Trace() + " because of failure.");
                        // A failed change is removed from the job so it cannot block the job
                        // forever. A change that asks for a retry is kept and adds one to the
                        // job's error count.
                        this.StateProvider.DeleteJobChanges(change.State.JobId, change.State.ChangeId);
                    }
                }

                if (remainingUnappliedChangeCount > 0)
                {
                    job.State.ErrorCount++;
                    job.State.LastErrorTime = DateTime.Now;
                    this.StateProvider.SaveJob(job.State);
                    this.MultiPointSynchronizer.OnJobChanged(new SyncJobChangedEventArgs(SyncJobChangedEventType.StateChanged, job));

                    this.Log(TraceLevel.Warning, "Job " + job.Trace() + " has " + remainingUnappliedChangeCount + " unapplied creation change(s). Cumulated error count:" + job.State.ErrorCount + ". Maximum error count:" + this.JobMaximumErrorCount + ".");
                }

                return;
            }

            if (jobState == SyncJobMovingState.Done)
            {
                var remainingUnappliedChangeCount = 0;
                var deletedPaths = new HashSet<PathSegmentList>();
                // All changes are applied in event time order, which keeps an earlier create
                // before a later move or delete of the same entry.
                foreach (var change in job.AllChanges.OrderBy(c => c.Change.EventTime))
                {
                    if (cancellationToken.IsCancellationRequested)
                        return;

                    if (change.Change.EventType == SyncFileSystemEventType.Deleted)
                    {
                        // Happens a lot when MP watcher buffer is full.
                        // Deleting a folder's parent first and then its children will fail.
                        // So let's avoid that and delete the first parent only.
                        var skip = false;
                        // A deletion under a path that was already deleted in this run is dropped.
                        // Its file went with the parent folder, and deleting it again would fail.
                        // Example: after "a" is deleted, a change deleting "a/b/c.txt" is removed
                        // without being applied.
                        foreach (var path in change.Change.FilePathSegments.ThisAndParents)
                        {
                            if (deletedPaths.Contains(path))
                            {
                                skip = true;
                                break;
                            }
                        }
                        if (skip)
                        {
                            this.Log(TraceLevel.Warning, "A parent path of '" + change.Change.FilePath + "' has already been deleted for change " + change.Trace() + ". Deleting change.");
                            this.StateProvider.DeleteJobChanges(change.State.JobId, change.State.ChangeId);
                            continue;
                        }
                    }


                    var status = await this.ApplyChangeAsync(change, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                    if (status == ApplyChangeStatus.Retry)
                        remainingUnappliedChangeCount++;
                    else if (status == ApplyChangeStatus.Failure)
                    {
                        this.Log(TraceLevel.Warning, "Deleting job change " + change.Trace() + " because of failure.");
                        this.StateProvider.DeleteJobChanges(change.State.JobId, change.State.ChangeId);
                    }
                    else
                    {
                        // Only successful deletions are recorded as parent paths. A deletion that
                        // failed or asks for a retry does not make its children be skipped.
                        if (change.Change.EventType == SyncFileSystemEventType.Deleted)
                            deletedPaths.Add(change.Change.FilePathSegments);
                    }
                }

                // The job is deleted only when no change is left to retry. Otherwise it stays with
                // one more error, and it is tried again on a later run.
                if (remainingUnappliedChangeCount == 0)
                    this.DeleteJob(job);
                else
                {
                    job.State.ErrorCount++;
                    job.State.LastErrorTime = DateTime.Now;
                    this.StateProvider.SaveJob(job.State);
                    this.MultiPointSynchronizer.OnJobChanged(new SyncJobChangedEventArgs(SyncJobChangedEventType.StateChanged, job));

                    this.Log(TraceLevel.Warning, "Job " + job.Trace() + " has " + remainingUnappliedChangeCount + " unapplied change(s). Cumulated error count:" + job.State.ErrorCount + ". Maximum error count:" + this.JobMaximumErrorCount + ".");
                }

                return;
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="job">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        protected virtual void DeleteJob(SyncJob job)
        {
            if (job == null)
                throw new ArgumentNullException("job");
            this.MultiPointSynchronizer.CheckStateReadOnly();

            var deletingArgs = new SyncJobChangedEventArgs(SyncJobChangedEventType.Deleting, job);
            this.MultiPointSynchronizer.OnJobChanged(deletingArgs);
            // A handler of the Deleting event can veto the deletion, and the job then stays in the
            // state.
            if (deletingArgs.Cancel)
            {
                this.Log(TraceLevel.Verbose, "Job " + job.Trace() + " deletion has been cancelled.");
                return;
            }

            // Cancel resumable uploads/downloads
            this.StateProvider.DeleteJobs(job.Id);

            // Do some state clean up
            if (!this.StateProvider.EnumerateJobs().Any())
            {
                foreach (var download in this.StateProvider.EnumerateDownloads(0).ToArray())
                {
                    this.StateProvider.DeleteDownloads(download.ChangeId);
                    var change = this.StateProvider.GetChange(download.ChangeId);

                    var e = this.MultiPointSynchronizer.NewContext(this)
                        ?? throw new InvalidOperationException();

                    this.MultiPointSynchronizer.ContentMover.ClearTemporaryFiles(e, change);
                }

                this.StateProvider.DeleteChanges(0, ChangeStatus.Started);
            }

            // Tell the world the job has been successfully deleted
            this.MultiPointSynchronizer.OnJobChanged(new SyncJobChangedEventArgs(SyncJobChangedEventType.Deleted, job));
        }

        private string GetEntryIdByFilePath(string filePath)
        {
            // An empty relative path stands for the endpoint root. The root is not looked up in
            // the state by path.
            if (filePath.Length == 0)
                return this.FileSystem.RootId;

            return this.StateProvider.GetEntryByFilePath(this, filePath)?.Id;
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="jobChange">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="cancellationToken">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected virtual Task<ApplyChangeStatus> ApplyCreatedChangeAsync(SyncJobChange jobChange, CancellationToken cancellationToken)
        {
            if (jobChange == null)
                throw new ArgumentNullException("jobChange");
            if (jobChange.Change == null)
                throw new ArgumentException(null, "jobChange");
            if (jobChange.Change.FilePath == null)
                throw new ArgumentException(null, "jobChange");


            this.MultiPointSynchronizer.CheckStateReadOnly();

            var context = this.MultiPointSynchronizer.NewContext(this)
                ?? throw new InvalidOperationException();

            var fileName = Path.GetFileName(jobChange.Change.FilePath);
            var filePath = Path.GetDirectoryName(jobChange.Change.FilePath);
            // GetDirectoryName returns an empty string for a top-level file, which maps to the
            // root id.
            var parentId = this.GetEntryIdByFilePath(filePath);

            // The parent folder may come from a later creation in the same or another job. A retry
            // lets it be created first.
            if (parentId == null)
            {
                // parent has not been created yet
                this.Log(TraceLevel.Warning, "Entry with parent path '" + filePath + "' was not found. Cannot apply created change. Retrying.");
                return Task.FromResult(ApplyChangeStatus.Retry);
            }

            var newEntry = new StateSyncEntry();
            newEntry.FileName = fileName;
            newEntry.Attributes = jobChange.Change.Attributes;
            newEntry.CreationTime = jobChange.Change.CreationTime;
            newEntry.LastWriteTime = jobChange.Change.LastWriteTime;
            newEntry.Size = jobChange.Change.Size;
            newEntry.ParentId = parentId;

            return this.ApplyCreatedOrChangedChangeAsync(context, jobChange, newEntry, cancellationToken);
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="jobChange">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="cancellationToken">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected virtual async Task<ApplyChangeStatus> ApplyChangedChangeAsync(SyncJobChange jobChange, CancellationToken cancellationToken)
        {
            if (jobChange == null)
                throw new ArgumentNullException("jobChange");
            if (jobChange.Change == null)
                throw new ArgumentException(null, "jobChange");
            if (jobChange.Change.FilePath == null)
                throw new ArgumentException(null, "jobChange");


            // Every apply method needs at least one write interface. The synchronous one is
            // preferred when both exist.
            if (this.FileSystemWrite == null && this.FileSystemWriteAsync == null)
                throw new SynchronizationException("SYN0022: Endpoint " + this + " is not writable.");

            this.MultiPointSynchronizer.CheckStateReadOnly();


            var entry = this.StateProvider.GetEntryByFilePath(this, jobChange.Change.FilePath);
            if (entry == null)
            {
                this.Log(TraceLevel.Warning, "Entry for change " + jobChange.Trace() + " was not found by path '" + jobChange.Change.FilePath + "'. Cannot apply changed change. Retrying.");
                return ApplyChangeStatus.Retry;
            }
            entry.Attributes = jobChange.Change.Attributes;
            entry.LastWriteTime = jobChange.Change.LastWriteTime;
            entry.Size = jobChange.Change.Size;

            var context = this.MultiPointSynchronizer.NewContext(this)
                ?? throw new InvalidOperationException();

            // The entry is saved before the disk call and inside a transaction. Watchers that
            // query the state see the expected values, and a failed or cancelled write rolls the
            // saved entry back.
            var txName = Guid.NewGuid().ToString("N");
            this.StateProvider.BeginTransaction(txName);
            try
            {
                // == PRE FS ==

                // Update local state before modifying on file system
                // to notify the watchers we are manipulating.
                this.SaveEntry(entry);

                // == FS ==

                // Apply change
                var op = new SyncUpdateEntryOptions();
                op.CanCreate = true;
                op.CancellationToken = cancellationToken;
                op.JobChange = jobChange;

                if (this.FileSystemWrite != null)
                {
                    this.Log(TraceLevel.Verbose, "Calling " + this.FileSystem.GetType().FullName + ".UpdateEntry entry:" + entry);
                    MultiPointSynchronizer.SafeCall(
                        context,
                        () => this.FileSystemWrite.UpdateEntry(context, entry, op),
                        nameof(ApplyChangedChangeAsync)
                    );
                }
                else // this.FileSystemWriteAsync != null
                {
                    this.Log(TraceLevel.Verbose, "Calling " + this.FileSystem.GetType().FullName + ".UpdateEntryAsync entry:" + entry);
                    await MultiPointSynchronizer.SafeCallAsync(
                        context,
                        this.FileSystemWriteAsync.UpdateEntryAsync(context, entry, op),
                        nameof(ApplyChangedChangeAsync)
                    ).ConfigureAwait(continueOnCapturedContext: false);
                }

                // A cancelled call, or one that reported errors through the context, rolls the
                // transaction back and returns the status the context chose. The job change is
                // kept.
                if (context.HasErrors || op.CancellationToken.IsCancellationRequested)
                {
                    this.StateProvider.RollbackTransaction(txName);
                    return context.ErrorChangeStatus;
                }

                // == POST FS ==

                // Now delete job change
                this.StateProvider.DeleteJobChanges(jobChange.State.JobId, jobChange.State.ChangeId);
                this.StateProvider.CommitTransaction(txName);
                return ApplyChangeStatus.Success;
            }
            catch
            {
                this.StateProvider.RollbackTransaction(txName);
                throw;
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="jobChange">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="cancellationToken">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected virtual Task<ApplyChangeStatus> ApplyContentChangedChangeAsync(SyncJobChange jobChange, CancellationToken cancellationToken)
        {
            if (jobChange == null)
                throw new ArgumentNullException("jobChange");
            if (jobChange.Change == null)
                throw new ArgumentException(null, "jobChange");
            if (jobChange.Change.FilePath == null)
                throw new ArgumentException(null, "jobChange");


            this.MultiPointSynchronizer.CheckStateReadOnly();


            var context = this.MultiPointSynchronizer.NewContext(this)
                ?? throw new InvalidOperationException();
            var entry = this.StateProvider.GetEntryByFilePath(this, jobChange.Change.FilePath);

            if (entry == null)
            {
                // Force create instead
                this.Log(TraceLevel.Warning, "Entry for change " + jobChange.Trace() + " was not found by path '" + jobChange.Change.FilePath + "'. Cannot apply change as a content change, trying as a created change. ");
                // An entry that was never saved here can only be produced, so the content change
                // is applied as a creation.
                return this.ApplyCreatedChangeAsync(jobChange, cancellationToken);
            }

            entry.Attributes = jobChange.Change.Attributes;
            entry.CreationTime = jobChange.Change.CreationTime;
            entry.LastWriteTime = jobChange.Change.LastWriteTime;
            entry.Size = jobChange.Change.Size;

            return this.ApplyCreatedOrChangedChangeAsync(context, jobChange, entry, cancellationToken);
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="context">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="jobChange">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="entry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="cancellationToken">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        private async Task<ApplyChangeStatus> ApplyCreatedOrChangedChangeAsync(SyncContext context, SyncJobChange jobChange, StateSyncEntry entry, CancellationToken cancellationToken)
        {
            // == FS ==

            // Apply change
            // Don't update cache here (state provider is not disposed) as size and last write time haven't yet been changed.

            if (!this.FileSystem.HasCapability(SyncFileSystemCapability.OnDemandContent) && this.DirectContentAccess != null)
            {
                // Type C: Upload to cache then format read/write
                this.Log(TraceLevel.Verbose, "Calling " + this.FileSystem.GetType().FullName + ".ApplyContentChange entry:" + entry.Trace());
                MultiPointSynchronizer.SafeCall(
                    context,
                    () => this.DirectContentAccess.ApplyContentChange(context, entry, jobChange),
                    nameof(ApplyCreatedOrChangedChangeAsync)
                );
                if (context.HasErrors || cancellationToken.IsCancellationRequested)
                    return context.ErrorChangeStatus;
                // A missing id with no reported error leaves nothing to save, so the change is
                // marked as a failure and not retried.
                if (entry.Id == null)
                {
                    this.Log(TraceLevel.Error, this.FileSystem.GetType().FullName + " IDirectContentAccess implementation for ApplyContentChange method is invalid as it doesn't report error and doesn't set SyncEntry's Id.");
                    return ApplyChangeStatus.Failure;
                }
            }
            else
            {
                if (this.FileSystemWrite == null && this.FileSystemWriteAsync == null)
                    throw new SynchronizationException("SYN0023: Endpoint " + this + " is not writable.");

                var op = new SyncUpdateEntryOptions();
                op.CancellationToken = cancellationToken;
                op.CanCreate = true;
                op.JobChange = jobChange;

                // Resuming uploads: Get a destination entry.
                if (!entry.IsDirectory && !this.FileSystem.HasCapability(SyncFileSystemCapability.OnDemandContent))
                {
                    // Type A: Check if file exists in source cache folder (temp folder) if the job has only one change.
                    var tempStateEntry = await this.MultiPointSynchronizer.ContentMover.GetDestinationEntryAsync(context, jobChange, false).ConfigureAwait(continueOnCapturedContext: false);

                    if (context.HasErrors || op.CancellationToken.IsCancellationRequested)
                        return context.ErrorChangeStatus;

                    // Without a staged file there is nothing to write yet. The change is retried
                    // after the content has arrived.
                    if (tempStateEntry == null)
                    {
                        // Entry is coming from inside cache folder, it must exist locally.
                        this.Log(TraceLevel.Warning, "Temp entry for change " + jobChange.Trace() + " was not found. Cannot content change this entry. Retrying.");
                        return ApplyChangeStatus.Retry;
                    }
                    entry.Id = tempStateEntry.Id;
                }

                // Update entry (can be directory or non dehydrated file)
                if (this.FileSystemWrite != null)
                {
                    this.Log(TraceLevel.Verbose, "Calling " + this.FileSystem.GetType().FullName + ".UpdateEntry entry:" + entry.Trace());
                    MultiPointSynchronizer.SafeCall(
                        context,
                        () => this.FileSystemWrite.UpdateEntry(context, entry, op),
                        nameof(ApplyCreatedOrChangedChangeAsync)
                    );

                    if (context.HasErrors || op.CancellationToken.IsCancellationRequested)
                        return context.ErrorChangeStatus;
                    if (entry.Id == null)
                    {
                        this.Log(TraceLevel.Error, this.FileSystem.GetType().FullName + " ISyncFileSystemWrite implementation for UpdateEntry method is invalid as it doesn't report error and doesn't set SyncEntry's Id.");
                        return ApplyChangeStatus.Failure;
                    }
                    // A saved entry with a temporary name would be hidden by every later scan, so
                    // this result is rejected.
                    if (this.MultiPointSynchronizer.ContentMover.IsTemporaryFile(entry.FileName))
                    {
                        this.Log(TraceLevel.Error, this.FileSystem.GetType().FullName + " ISyncFileSystemWrite implementation for UpdateEntry method is invalid as it doesn't report error and returns a StateSyncEntry with a temp name: " + entry.Trace(true));
                        return ApplyChangeStatus.Failure;
                    }
                }
                else // if (this.FileSystemWriteAsync != null)
                {
                    this.Log(TraceLevel.Verbose, "Calling " + this.FileSystem.GetType().FullName + ".UpdateEntryAsync entry:" + entry.Trace());
                    await MultiPointSynchronizer.SafeCallAsync(
                        context,
                        this.FileSystemWriteAsync.UpdateEntryAsync(context, entry, op),
                        nameof(ApplyCreatedOrChangedChangeAsync)
                    ).ConfigureAwait(continueOnCapturedContext: false);

                    if (context.HasErrors || op.CancellationToken.IsCancellationRequested)
                        return context.ErrorChangeStatus;
                    if (entry.Id == null)
                    {
                        this.Log(TraceLevel.Error, this.FileSystem.GetType().FullName + " ISyncFileSystemWriteAsync implementation for UpdateEntryAsync method is invalid as it doesn't report error and doesn't set SyncEntry's Id.");
                        return ApplyChangeStatus.Failure;
                    }
                    if (this.MultiPointSynchronizer.ContentMover.IsTemporaryFile(entry.FileName))
                    {
                        this.Log(TraceLevel.Error, this.FileSystem.GetType().FullName + " ISyncFileSystemWriteAsync implementation for UpdateEntryAsync method is invalid as it doesn't report error and returns a StateSyncEntry with a temp name: " + entry.Trace(true));
                        return ApplyChangeStatus.Failure;
                    }
                }
            }


            // == POST FS ==

            var txName = Guid.NewGuid().ToString("N");
            this.StateProvider.BeginTransaction(txName);
            try
            {
                this.SaveEntry(entry);
                this.StateProvider.DeleteJobChanges(jobChange.State.JobId, jobChange.State.ChangeId);
                this.StateProvider.CommitTransaction(txName);
                return ApplyChangeStatus.Success;
            }
            catch
            {
                this.StateProvider.RollbackTransaction(txName);
                throw;
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="jobChange">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="cancellationToken">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected virtual async Task<ApplyChangeStatus> ApplyDeletedChangeAsync(SyncJobChange jobChange, CancellationToken cancellationToken)
        {
            if (jobChange == null)
                throw new ArgumentNullException("jobChange");
            if (jobChange.Change == null)
                throw new ArgumentException(null, "jobChange");
            if (jobChange.Change.EventEndPointIdentifier == null)
                throw new ArgumentException(null, "jobChange");
            if (jobChange.Change.EntryId == null)
                throw new ArgumentException(null, "jobChange");
            if (jobChange.Change.FilePath == null)
                throw new ArgumentException(null, "jobChange");


            if (this.FileSystemWrite == null && this.FileSystemWriteAsync == null)
                throw new SynchronizationException("SYN0024: Endpoint " + this + " is not writable.");

            this.MultiPointSynchronizer.CheckStateReadOnly();

            var sourceEndPoint = this.MultiPointSynchronizer.GetEndPoint(jobChange.Change.EventEndPointIdentifier);
            if (sourceEndPoint == null)
            {
                this.Log(TraceLevel.Warning, "EndPointSynchronizer for change " + jobChange.Trace() + " was not found. Cannot apply deleted change. Retrying.");
                return ApplyChangeStatus.Retry;
            }

            // The source end point must still know the entry. If it does not, the delete waits, so
            // the state on both sides stays in step.
            var sourceEntry = this.StateProvider.GetEntry(sourceEndPoint, jobChange.Change.EntryId);
            if (sourceEntry == null)
            {
                this.Log(TraceLevel.Warning, "Entry for change " + jobChange.Trace() + " was not found by id '" + jobChange.Change.EntryId + "' in its source end point '" + sourceEndPoint + "'. Cannot apply deleted change. Retrying.");
                return ApplyChangeStatus.Retry;
            }

            var entry = this.StateProvider.GetEntryByFilePath(this, jobChange.Change.FilePath);


            // Nothing exists here at that path, so the deletion already holds. The source's state
            // row is removed and the change counts as done.
            if (entry == null)
            {
                this.Log(TraceLevel.Warning, "Entry for change " + jobChange.Trace() + " was not found by path '" + jobChange.Change.FilePath + "'. Cannot apply deleted change.");

                // force delete in source
                this.StateProvider.DeleteEntries(sourceEndPoint, jobChange.Change.EntryId);
                return ApplyChangeStatus.Success;
            }


            var context = this.MultiPointSynchronizer.NewContext(this)
                ?? throw new InvalidOperationException();
            var txName = Guid.NewGuid().ToString("N");
            this.StateProvider.BeginTransaction(txName);
            try
            {
                // == PRE FS ==

                // Update local state before modifying on file system
                // to notify the watchers we are manipulating.
                var op = new SyncDeleteEntryOptions();
                op.CancellationToken = cancellationToken;
                op.JobChange = jobChange;

                // The local state rows, with their children, are removed before the disk call so
                // that the resulting delete event finds nothing to report. A failure rolls them
                // back.
                if (entry != null)
                    this.StateProvider.DeleteEntries(this, entry.Id);

                // == FS ==

                // Apply change
                if (this.FileSystemWrite != null)
                {
                    this.Log(TraceLevel.Verbose, "Calling " + this.FileSystem.GetType().FullName + ".DeleteEntry change:" + jobChange.Trace());
                    MultiPointSynchronizer.SafeCall(
                        context,
                        () => this.FileSystemWrite.DeleteEntry(context, entry, op),
                        nameof(ApplyDeletedChangeAsync)
                    );
                }
                else // if (this.FileSystemWriteAsync != null)
                {
                    this.Log(TraceLevel.Verbose, "Calling " + this.FileSystem.GetType().FullName + ".DeleteEntryAsync change:" + jobChange.Trace());
                    await MultiPointSynchronizer.SafeCallAsync(
                        context,
                        this.FileSystemWriteAsync.DeleteEntryAsync(context, entry, op),
                        nameof(ApplyDeletedChangeAsync)
                    ).ConfigureAwait(continueOnCapturedContext: false);
                }

                if (context.HasErrors || op.CancellationToken.IsCancellationRequested)
                {
                    this.StateProvider.RollbackTransaction(txName);
                    return context.ErrorChangeStatus;
                }

                // == POST FS ==

                // Now delete job change
                this.StateProvider.DeleteJobChanges(jobChange.State.JobId, jobChange.State.ChangeId);
                this.StateProvider.CommitTransaction(txName);
                // The source's state row is removed only after the commit, outside the
                // transaction, once the deletion is recorded here.
                this.StateProvider.DeleteEntries(sourceEndPoint, jobChange.Change.EntryId);
                return ApplyChangeStatus.Success;
            }
            catch
            {
                this.StateProvider.RollbackTransaction(txName);
                throw;
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="jobChange">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="cancellationToken">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected virtual async Task<ApplyChangeStatus> ApplyMovedChangeAsync(SyncJobChange jobChange, CancellationToken cancellationToken)
        {
            if (jobChange == null)
                throw new ArgumentNullException("jobChange");
            if (jobChange.Change == null)
                throw new ArgumentException(null, "jobChange");
            if (jobChange.Change.OldFilePath == null)
                throw new ArgumentException(null, "jobChange");


            if (this.FileSystemWrite == null && this.FileSystemWriteAsync == null)
                throw new SynchronizationException("SYN0025: Endpoint " + this + " is not writable.");

            this.MultiPointSynchronizer.CheckStateReadOnly();


            // A moved entry is found through its old path. If that path is not yet in the state,
            // an earlier change has not arrived, so the move is retried.
            var entry = this.StateProvider.GetEntryByFilePath(this, jobChange.Change.OldFilePath);
            if (entry == null)
            {
                this.Log(TraceLevel.Warning, "Old entry for change " + jobChange.Trace() + " was not found by path '" + jobChange.Change.OldFilePath + "'. Cannot apply moved change. Retrying.");
                return ApplyChangeStatus.Retry;
            }

            var newName = Path.GetFileName(jobChange.Change.FilePath);
            entry.FileName = newName;
            entry.Attributes = jobChange.Change.Attributes;
            entry.CreationTime = jobChange.Change.CreationTime;
            entry.LastWriteTime = jobChange.Change.LastWriteTime;
            entry.Size = jobChange.Change.Size;

            var newDirectoryPath = Path.GetDirectoryName(jobChange.Change.FilePath);
            var newParentId = this.GetEntryIdByFilePath(newDirectoryPath);
            if (newParentId == null)
            {
                this.Log(TraceLevel.Warning, "Entry with path '" + newDirectoryPath + "' was not found. Cannot determine if this entry parent id '" + entry.ParentId + "' must be updated. Retrying.");
                return ApplyChangeStatus.Retry;
            }

            // The name is checked for conflicts in the current parent, and again in the new parent
            // when it differs. A clash with another id means a different entry holds that name, so
            // the move waits. A match with its own id allows case-only renames.
            var existingEntry = this.GetEntryByName(entry.ParentId, entry.Name);
            // Identity updating is sometimes useful for case insensitive filesystems (rename x -> X)
            if (existingEntry != null && existingEntry.Id != entry.Id)
            {
                this.Log(TraceLevel.Warning, "Moving entry " + entry.Trace(true) + " is conflicting with existing state entry " + existingEntry.Trace(true) + ". Retrying.");
                return ApplyChangeStatus.Retry;
            }

            if (newParentId != entry.ParentId)
            {
                existingEntry = this.GetEntryByName(newParentId, entry.Name);
                // Identity updating is sometimes useful for case insensitive filesystems (rename x -> X)
                if (existingEntry != null && existingEntry.Id != entry.Id)
                {
                    this.Log(TraceLevel.Warning, "Moving entry " + entry.Trace(true) + " is conflicting with existing state entry " + existingEntry.Trace(true) + ". Retrying.");
                    return ApplyChangeStatus.Retry;
                }

                // The parent id changes only after both conflict checks pass, so a retried move
                // leaves the loaded entry's parent untouched.
                entry.ParentId = newParentId;
            }


            var context = this.MultiPointSynchronizer.NewContext(this)
                ?? throw new InvalidOperationException();

            var txName = Guid.NewGuid().ToString("N");
            this.StateProvider.BeginTransaction(txName);
            try
            {
                // == PRE FS ==

                // Update local state before modifying on file system
                // to notify the watchers we are manipulating.
                this.SaveEntry(entry);

                // == FS ==

                // Apply change
                var op = new SyncUpdateEntryOptions();
                op.CanCreate = true;
                op.CancellationToken = cancellationToken;
                op.JobChange = jobChange;

                if (this.FileSystemWrite != null)
                {
                    this.Log(TraceLevel.Verbose, "Calling " + this.FileSystem.GetType().FullName + ".UpdateEntry entry:" + entry.Trace());
                    MultiPointSynchronizer.SafeCall(
                        context,
                        () => this.FileSystemWrite.UpdateEntry(context, entry, op),
                        nameof(ApplyMovedChangeAsync)
                    );
                }
                else // if (this.FileSystemWriteAsync != null)
                {
                    this.Log(TraceLevel.Verbose, "Calling " + this.FileSystem.GetType().FullName + ".UpdateEntryAsync entry:" + entry.Trace());
                    await MultiPointSynchronizer.SafeCallAsync(
                        context,
                        this.FileSystemWriteAsync.UpdateEntryAsync(context, entry, op),
                        nameof(ApplyMovedChangeAsync)
                    ).ConfigureAwait(continueOnCapturedContext: false);
                }

                if (context.HasErrors || op.CancellationToken.IsCancellationRequested)
                {
                    this.StateProvider.RollbackTransaction(txName);
                    return context.ErrorChangeStatus;
                }

                // == POST FS ==

                // Now delete job change
                this.StateProvider.DeleteJobChanges(jobChange.State.JobId, jobChange.State.ChangeId);
                this.StateProvider.CommitTransaction(txName);
                return ApplyChangeStatus.Success;
            }
            catch
            {
                this.StateProvider.RollbackTransaction(txName);
                throw;
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="entry">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        protected virtual void SaveEntry(StateSyncEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException("entry");
            this.MultiPointSynchronizer.CheckStateReadOnly();

            try
            {
                this.StateProvider.SaveEntry(this, entry);
            }
            catch (ConstraintException ex)
            {
                // A unique constraint violation from the state store becomes a synchronization
                // error that names the entry that clashed.
                throw new SynchronizationException("SYN0029: Enty " + entry.Trace(true) + " cannot be saved as it's conflicting with another existing one.", ex);
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="jobChange">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <param name="cancellationToken">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        protected virtual Task<ApplyChangeStatus> ApplyChangeAsync(SyncJobChange jobChange, CancellationToken cancellationToken)
        {
            if (jobChange == null)
                throw new ArgumentNullException("jobChange");

            if (this.FileSystemWrite == null && this.FileSystemWriteAsync == null)
                throw new SynchronizationException("SYN0026: Endpoint " + this + " is not writable.");

            this.MultiPointSynchronizer.CheckStateReadOnly();


            this.Log(TraceLevel.Verbose, "Change " + jobChange.Trace());
            // Each change type has its own method. A type not listed here is rejected, not
            // ignored.
            switch (jobChange.Change.EventType)
            {
                case SyncFileSystemEventType.Created:
                    return this.ApplyCreatedChangeAsync(jobChange, cancellationToken);
                case SyncFileSystemEventType.Changed:
                    return this.ApplyChangedChangeAsync(jobChange, cancellationToken);
                case SyncFileSystemEventType.ContentChanged:
                    return this.ApplyContentChangedChangeAsync(jobChange, cancellationToken);
                case SyncFileSystemEventType.Deleted:
                    return this.ApplyDeletedChangeAsync(jobChange, cancellationToken);
                case SyncFileSystemEventType.Moved:
                    return this.ApplyMovedChangeAsync(jobChange, cancellationToken);
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="relativeFilePath">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        /// <returns>This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</returns>
        public IReadOnlyList<SyncEntrySource> GetSources(string relativeFilePath)
        {
            // The endpoint itself is left out, so a file is never fetched from where it is
            // written.
            return this.MultiPointSynchronizer.GetSources(relativeFilePath, this.MultiPointSynchronizer.EndPoints.Where(e => !object.ReferenceEquals(e, this)));
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        public override string ToString()
        {
            return this.Identifier;
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        /// <param name="disposing">This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    // Monitoring is stopped before the file system is disposed, so no event
                    // arrives on a disposed source.
                    this.StopEventMonitoring();

                    if (!this.Options.DontDisposeFileSystem)
                        (this.FileSystem as IDisposable)?.Dispose();

                    // Disposing the timer while an event is being added is tolerated, because the
                    // event handler catches ObjectDisposedException.
                    this._eventsTimer?.Dispose();
                }

                this._disposedValue = true;
            }
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        ~EndPointSynchronizer()
        {
            // Only the disposed flag is set on finalization, since managed members may already be
            // collected.
            this.Dispose(false);
        }

        /// <summary>
        /// This API supports OBSARIO Connect infrastructure and is not intended to be used directly from your application.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
