/*
 * Builds an in-memory view of one synchronization job from the state provider, splitting its
 * changes into metadata changes and content changes. The SyncJob constructor fetches the job's
 * change records and wraps each in a SyncJobChange that resolves the underlying change and its
 * source endpoint. It then replays them in event-time order, dropping earlier changes that a later
 * change for the same entry supersedes. The resulting lists are fixed after construction and
 * exposed through Changes, ContentChanges and AllChanges, and both types offer Trace strings for
 * logging.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using callback.ZenteVan.Core.Client;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core.Synchronization
{
    public sealed class SyncJob
    {
        public SyncJob(EndPointSynchronizer endPointSynchronizer, StateSyncJob jobState)
        {
            if (endPointSynchronizer == null) throw new ArgumentNullException("endPointSynchronizer");
            if (jobState == null) throw new ArgumentNullException("jobState");

            State = jobState;
            EndPointSynchronizer = endPointSynchronizer;

            List<SyncJobChange> changes = new List<SyncJobChange>();
            List<SyncJobChange> contentChanges = new List<SyncJobChange>();

            // The query is lazy and runs in the foreach below, after EndPointSynchronizer is set,
            // which each SyncJobChange needs in order to reach the provider. Records whose change
            // was not found are filtered out, and the rest are sorted by event time so that later
            // changes supersede earlier ones.
            var jobChanges = from c in StateProvider.EnumerateJobChanges(jobState.Id) select new SyncJobChange(this, c);
            foreach (var jobChange in jobChanges.Where(c => c.Change != null).OrderBy(c => c.Change.EventTime))
            {
                // A change is valid only for a job on a different endpoint than the one where it
                // happened; a mismatch throws instead of being skipped.
                if (jobChange.Change.EventEndPointIdentifier == EndPointSynchronizer.Identifier)
                {
                    throw new SynchronizationException("SYN0011: Job Change " + jobChange.Trace(true) + " EventEndPointIdentifier cannot be the same as job EndPointIdentifier.");
                }

                if (jobChange.Change.Status == ChangeStatus.New) throw new SynchronizationException("SYN0003: Implementation of ISyncStateProvider returns New changes when requesting Started ones.");
                
                // Removes earlier changes for the given entry id from both lists, limited to one
                // event type when typeFilter has a value; null removes every type.
                Func<string, SyncFileSystemEventType?, bool> remove = (id, typeFilter) =>
                    {
                        foreach (var change in changes.ToArray())
                            if (!typeFilter.HasValue || change.Change.EventType == typeFilter.Value)
                                if (change.Change.EntryId == id)
                                {
                                    changes.Remove(change);
                                }
                        foreach (var change in contentChanges.ToArray())
                            if (!typeFilter.HasValue || change.Change.EventType == typeFilter.Value)
                                if (change.Change.EntryId == id)
                                {
                                    contentChanges.Remove(change);
                                }

                        return false;
                    };
                // Coalescing rules per entry: Deleted drops every earlier change, Changed,
                // ContentChanged and Moved drop earlier changes of the same type, and Created
                // drops earlier Created and ContentChanged changes. The current change is then
                // added in every case.
                switch (jobChange.Change.EventType)
                {
                    case SyncFileSystemEventType.Deleted:
                        {
                            remove(jobChange.Change.EntryId, null);
                            break;
                        }
                    case SyncFileSystemEventType.Changed:
                        {
                            remove(jobChange.Change.EntryId, SyncFileSystemEventType.Changed);
                            break;
                        }
                    case SyncFileSystemEventType.ContentChanged:
                        {
                            remove(jobChange.Change.EntryId, SyncFileSystemEventType.ContentChanged);

                            // A ContentChanged that follows a Created still in contentChanges
                            // absorbs it and becomes a Created itself. Example: entry A with a
                            // Created at t1 in contentChanges and a ContentChanged at t2 ends with
                            // one change for A, of type Created. Only contentChanges is searched,
                            // and EventType is changed on the change object itself.
                            bool transformed = false;
                            foreach (var change in contentChanges.ToArray())
                                if (change.Change.EntryId == jobChange.Change.EntryId && change.Change.EventType == SyncFileSystemEventType.Created)
                                {
                                    transformed = true;
                                    contentChanges.Remove(change);
                                }
                            if (transformed)
                            {
                                EndPointSynchronizer.Log(TraceLevel.Verbose, "Change " + jobChange.Trace() + " type has been changed from ContentChanged to Created.");
                                jobChange.Change.EventType = SyncFileSystemEventType.Created;
                            }
                            break;
                        }
                    case SyncFileSystemEventType.Created:
                        {
                            remove(jobChange.Change.EntryId, SyncFileSystemEventType.Created);
                            remove(jobChange.Change.EntryId, SyncFileSystemEventType.ContentChanged);
                            break;
                        }
                    case SyncFileSystemEventType.Moved:
                        {
                            remove(jobChange.Change.EntryId, SyncFileSystemEventType.Moved);
                            break;
                        }
                }

                // The endpoint decides which list a change joins; AllChanges later yields metadata
                // changes before content changes.
                if (EndPointSynchronizer.IsContentChange(jobChange.Change))
                {
                    contentChanges.Add(jobChange);
                }
                else 
                {
                    changes.Add(jobChange);
                }
            }

            Changes = changes;
            ContentChanges = contentChanges;

        }

        public Guid Id
        {
            get { return State.Id; }
        }

        public StateSyncJob State { get; private set; }

        /// <summary>
        /// Not cached: each read asks the content mover for the job's current state.
        /// </summary>
        public SyncJobMovingState MovingState
        {
            get { return EndPointSynchronizer.MultiPointSynchronizer.ContentMover.GetJobState(this); }
        }

        public EndPointSynchronizer EndPointSynchronizer { get; private set; }

        public ISyncStateProvider StateProvider { get { return EndPointSynchronizer.StateProvider; } }

        public IReadOnlyList<SyncJobChange> Changes { get; private set; }
        public IReadOnlyList<SyncJobChange> ContentChanges { get; private set; }

        internal string FsName { get { return EndPointSynchronizer.FileSystem.GetType().Name + "(" + EndPointSynchronizer.Identifier + ")"; } }
        internal string FsFullName { get { return EndPointSynchronizer.FileSystem.GetType().FullName + "(" + EndPointSynchronizer.Identifier + ")"; } }

        internal int AllChangesCount { get { return Changes.Count + ContentChanges.Count; } }

        /// <summary>
        /// A lazy iterator that reads both lists at enumeration time, Changes first.
        /// </summary>
        internal IEnumerable<SyncJobChange> AllChanges
        {
            get
            {
                foreach (var change in Changes)
                    yield return change;
                foreach (var change in ContentChanges)
                    yield return change;
            }
        }

        /// <summary>
        /// A call to Trace() with no arguments binds to this overload rather than the
        /// optional-parameter one, so the public form omits the brackets.
        /// </summary>
        public string Trace()
        {
            return Trace(false);
        }

        /// <summary>
        /// Appends the job state, then each change count only when it is nonzero; a job with 2
        /// changes and no content changes gives the state text followed by " Changes=2".
        /// </summary>
        internal string Trace(bool parens = true)
        {
            var sb = new System.Text.StringBuilder();
            if (parens)
            {
                sb.Append('[');
            }

            sb.Append(State.Trace(false));

            if (Changes.Count > 0)
            {
                sb.Append(" Changes=");
                sb.Append(Changes.Count);
            }
            if (ContentChanges.Count > 0)
            {
                sb.Append(" ContentChanges=");
                sb.Append(ContentChanges.Count);
            }

            if (parens)
            {
                sb.Append(']');
            }

            return sb.ToString();
        }

        public override string ToString()
        {
            return Id.ToString();
        }
    }

    /// <summary>
    /// Pairs a job-change record with the change it refers to. Change is null when the provider has
    /// no change for that id, and SourceSynchronizer then stays null as well.
    /// </summary>
    public sealed class SyncJobChange
    {
        public SyncJobChange(SyncJob job, StateSyncJobChange stateJobChange)
        {
            if (job == null) throw new ArgumentNullException("job");
            if (stateJobChange == null) throw new ArgumentNullException("stateJobChange");

            Job = job;
            State = stateJobChange;

            Change = Job.StateProvider.GetChange(stateJobChange.ChangeId);
            if (Change != null)
            {
                // The source is the endpoint where the event happened, found by the change's
                // endpoint identifier.
                SourceSynchronizer = Job.EndPointSynchronizer.MultiPointSynchronizer.GetEndPoint(Change.EventEndPointIdentifier);
            }
        }

        public SyncJob Job { get; private set; }
        public StateSyncJobChange State { get; private set; }
        public StateSyncChange Change { get; private set; }

        public EndPointSynchronizer SourceSynchronizer { get; private set; }
        /// <summary>
        /// The destination is always the job's own endpoint.
        /// </summary>
        public EndPointSynchronizer DestinationSynchronizer { get { return Job.EndPointSynchronizer; } }


        public string Trace()
        {
            return Trace(false);
        }

        /// <summary>
        /// Skips the change part when Change is null, so a record whose change was not found can
        /// still be traced.
        /// </summary>
        internal string Trace(bool parens = true)
        {
            var sb = new System.Text.StringBuilder();
            if (parens)
            {
                sb.Append('[');
            }
            if (Job != null && Job.State != null)
            {
                sb.Append(Job.State.Trace(false));
            }
            if (Change != null)
            {
                sb.Append(' ');
                sb.Append(Change.Trace(false));
            }
            sb.Append(" Status=");
            sb.Append(State.Status);

            if (parens)
            {
                sb.Append(']');
            }
            return sb.ToString();
        }

        public override string ToString()
        {
            return State.ToString();
        }
    }
}
