using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


using callback.ZenteVan.Core.Ipc;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// A helper that manages content moves.
    /// </summary>
    public class ContentMover : IDisposable
    {
        /// <summary>
        /// The default marker for the temporary file.
        /// </summary>
        public const string DefaultTemporaryEntryMarker = "sbcmtemp";
        /// <summary>
        /// Indicates whether Dispose has been called.
        /// </summary>
        private bool _disposedValue = false;
        /// <summary>
        /// This is a cancellation token source for aborting or stopping content operations.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Source downloading operations dictionary by job change identifier.
        /// </summary>
        private readonly ConcurrentDictionary<long, bool> _downloadings = new ConcurrentDictionary<long, bool>();
        /// <summary>
        /// Destination uploading operations dictionary by job change identifier.
        /// </summary>
        private readonly ConcurrentDictionary<long, bool> _uploadings = new ConcurrentDictionary<long, bool>();
        /// <summary>
        /// Creates a content mover helper class.
        /// </summary>
        /// <param name="synchronizer">The synchronizer owning the mover.</param>
        public ContentMover(MultiPointSynchronizer synchronizer)
        {
            if (synchronizer == null)
            {
                throw new ArgumentNullException(nameof(synchronizer));
            }

            Synchronizer = synchronizer;
            // An empty option falls back to a "$Sources" folder under local application data,
            // named after this type's namespace. A configured path is made absolute, so later
            // Path.Combine calls do not depend on the current directory.
            RootPath = synchronizer.Options.ContentDownloaderPath;
            if (string.IsNullOrEmpty(RootPath))
            {
                RootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), GetType().Namespace, "$Sources");
            }
            else
            {
                RootPath = Path.GetFullPath(RootPath);
            }
            // The marker is used to build both source and destination temporary names and to
            // recognise them in IsTemporaryFile. An empty option falls back to
            // DefaultTemporaryEntryMarker.
            TemporaryEntryMarker = synchronizer.Options.TemporaryEntryExtension;
            if (string.IsNullOrEmpty(TemporaryEntryMarker))
            {
                TemporaryEntryMarker = DefaultTemporaryEntryMarker;
            }
            _cancellationTokenSource = new CancellationTokenSource();
        }
        /// <summary>
        /// The path on the local system where downloaded files are stored.
        /// </summary>
        public string RootPath { get; }
        /// <summary>
        /// The path marker used as source placeholder.
        /// </summary>
        public string TemporaryEntryMarker { get; }
        /// <summary>
        /// The synchronizer owning this mover.
        /// </summary>
        public MultiPointSynchronizer Synchronizer { get; }
        /// <summary>
        /// Gets the currently downloading entries.
        /// </summary>
        public virtual IReadOnlyList<StateSyncDownload> Downloading
        {
            get
            {
                // The Id of 0 passed here is used to list downloads for all changes. IsDownloading
                // and IsDownloaded reject 0 for that reason.
                return Synchronizer.StateProvider.EnumerateDownloads(0, DownloadStatus.Downloading).ToArray();
            }
        }
        /// <summary>
        /// Request all operations for the content mover to abort.
        /// </summary>
        public virtual void CancelOperations()
        {
            _cancellationTokenSource?.Cancel();
        }
        /// <summary>
        /// Indicates whether the content of an entry is being downloaded.
        /// </summary>
        /// <param name="changeId">The change identifier for the required entry.</param>
        /// <returns><c>true</c> if the content at the entry is being downloaded, <c>false</c> otherwise.</returns>
        public virtual bool IsDownloading(long changeId)
        {
            // Id 0 is not a valid change identifier for a single-change query.
            if (changeId == 0)
            {
                throw new ArgumentException(null, nameof(changeId));
            }
            // Both checks must agree. The state provider must hold a Downloading record, and this
            // mover instance must also be tracking the change in _downloadings. A persisted
            // Downloading record without an in-memory entry, for example one left from an earlier
            // process, is reported as not downloading, so the download is started again and the
            // existing partial file can be resumed.
            if (!Synchronizer.StateProvider.EnumerateDownloads(changeId, DownloadStatus.Downloading).Any())
            {
                return false;
            }
            return _downloadings.ContainsKey(changeId);
        }
        /// <summary>
        /// Indicates whether the content of an entry has been downloaded.
        /// </summary>
        /// <param name="changeId">The change identifier for the required entry.</param>
        /// <returns><c>true</c> if the content at the entry has been downloaded, <c>false</c> otherwise.</returns>
        public virtual bool IsDownloaded(long changeId)
        {
            if (changeId == 0)
            {
                throw new ArgumentException(null, nameof(changeId));
            }
            return Synchronizer.StateProvider.EnumerateDownloads(changeId, DownloadStatus.Downloaded).Any();
        }
        /// <summary>
        /// Gets the status of an <see cref="SyncJob"/>.
        /// </summary>
        /// <param name="job">The job whose status is required.</param>
        /// <returns>The status of the job</returns>
        protected internal virtual SyncJobMovingState GetJobState(SyncJob job)
        {
            if (job == null)
            {
                throw new ArgumentNullException(nameof(job));
            }
            // A job with no content changes has nothing to move and is reported Done immediately.
            // Otherwise the first change that starts or continues moving content, or that waits
            // for a parent, decides the result.
            if (job.ContentChanges.Count == 0)
            {
                return SyncJobMovingState.Done;
            }
            foreach (var jobChange in job.ContentChanges)
            {
                switch (jobChange.State.Status)
                {
                    case SyncJobChangeStatus.New:
                    case SyncJobChangeStatus.Downloading:
                        {
                            if (jobChange.SourceSynchronizer == null)
                            {
                                Log(TraceLevel.Warning, jobChange.SourceSynchronizer, $"Cannot find source EndPoint for change {jobChange.Trace()}.");
                            }
                            else
                            {
                                // When the destination requires parents to exist first, a new
                                // change whose parent folder has no destination entry yet is held
                                // back. The method returns WaitingForParents without scanning the
                                // remaining changes in the job, and a parent-creation job is
                                // requested if one is not already present.
                                if (jobChange.State.Status == SyncJobChangeStatus.New && jobChange.DestinationSynchronizer.UploadsWaitForParents)
                                {
                                    var parent = jobChange.Change.FilePathSegments.Parent;
                                    if (parent != null)
                                    {
                                        if (Synchronizer.StateProvider.GetEntryByFilePath(jobChange.DestinationSynchronizer, parent.ToString()) == null)
                                        {
                                            // No destination entry for the parent present so we will need to create one before we process this change.
                                            if (Synchronizer.EnsureParentCreationJob(jobChange, out _))
                                            {
                                                Log(TraceLevel.Verbose, jobChange.SourceSynchronizer, $"Waiting for parent '{parent}' for change {jobChange.Trace()}.");
                                            }
                                            else
                                            {
                                                Log(TraceLevel.Verbose, jobChange.SourceSynchronizer, $"Waiting for parent '{parent}' for change {jobChange.Trace()} failed to ensure or create a job.");
                                            }
                                            return SyncJobMovingState.WaitingForParents;
                                        }
                                    }
                                }
                                // A source that exposes DirectContentAccess is never downloaded
                                // into RootPath. A new change from such a source is uploaded
                                // straight away when the destination needs it. Otherwise the
                                // switch is left with break and the next change is examined, while
                                // the change itself stays in the New status.
                                if (jobChange.State.Status == SyncJobChangeStatus.New && jobChange.SourceSynchronizer.DirectContentAccess != null)
                                {
                                    if (jobChange.DestinationSynchronizer.NeedsUpload)
                                    {
                                        // Source doesn't provide download functionality so we move content directly !
                                        Upload(jobChange);
                                        return SyncJobMovingState.ContentMoving;
                                    }
                                    break;
                                }
                                var context = Synchronizer.NewContext(this, null, null);
                                if (context == null)
                                {
                                    throw new InvalidOperationException();
                                }
                                // The whole check-and-start sequence runs inside a state
                                // transaction so that the downloading, downloaded and new-download
                                // decisions, together with the saved download record, are taken
                                // against one consistent view of the state. Only a ContentMoving
                                // result stops the scan of the remaining changes. The Done result
                                // from the downloaded-and-no-upload branch falls through to the
                                // next change.
                                if (Synchronizer.RunInStateTransaction(context, () =>
                                {
                                    if (IsDownloading(jobChange.State.ChangeId))
                                    {
                                        if (jobChange.State.Status != SyncJobChangeStatus.Downloading)
                                        {
                                            SetJobChangeStatus(SyncJobChangeStatus.Downloading, jobChange);
                                        }
                                        Log(TraceLevel.Verbose, jobChange.SourceSynchronizer, $"Change {jobChange.Trace()} is already downloading.");
                                    }
                                    else if (IsDownloaded(jobChange.State.ChangeId))
                                    {
                                        SetJobChangeStatus(SyncJobChangeStatus.Downloaded, jobChange);
                                        Log(TraceLevel.Verbose, jobChange.SourceSynchronizer, $"Change {jobChange.Trace()} is downloaded.");
                                        if (jobChange.DestinationSynchronizer.NeedsUpload)
                                        {
                                            // Schedule upload if the destination needs it
                                            Upload(jobChange);
                                        }
                                        else
                                        {
                                            return SyncJobMovingState.Done;
                                        }
                                    }
                                    else
                                    {
                                        Log(TraceLevel.Verbose, jobChange.SourceSynchronizer, $"Change {jobChange.Trace()} is not yet downloading.");
                                        // The change is marked in _downloadings before the
                                        // background task starts, so that IsDownloading already
                                        // returns true for it while the task is still being
                                        // scheduled. DownloadSource removes the mark in its
                                        // finally block, whether it succeeds or fails.
                                        _downloadings[jobChange.State.ChangeId] = true;
                                        SetJobChangeStatus(SyncJobChangeStatus.Downloading, jobChange);
                                        var download = new StateSyncDownload
                                        {
                                            ChangeId = jobChange.State.ChangeId,
                                            Status = DownloadStatus.Downloading,
                                            FilePath = GetSourceDownloadLocalPath(context, jobChange.Change),
                                        };
                                        Synchronizer.StateProvider.SaveDownload(download);
                                        // The download runs on the thread pool, and this method
                                        // returns ContentMoving straight away. Only after the
                                        // content arrives are the download record and the job
                                        // change set to Downloaded, and DoRunJobs is called so the
                                        // job is evaluated again and can move on to upload.
                                        Task.Run(async () =>
                                        {
                                            await DownloadSource(jobChange).ConfigureAwait(false);
                                            download.Status = DownloadStatus.Downloaded;
                                            Synchronizer.StateProvider.SaveDownload(download);
                                            SetJobChangeStatus(SyncJobChangeStatus.Downloaded, jobChange);
                                            Synchronizer.DoRunJobs();
                                        }).ContinueWith(t =>
                                        {
                                            if (t.Exception != null)
                                            {
                                                Log(TraceLevel.Warning, jobChange.SourceSynchronizer, $"Change {jobChange.Trace()} download reported error: {t.Exception}");
                                                if (!System.Diagnostics.Debugger.IsAttached)
                                                {
                                                    throw t.Exception;
                                                }
                                            }
                                        }, TaskContinuationOptions.OnlyOnFaulted);
                                    }
                                    return SyncJobMovingState.ContentMoving;
                                }) == SyncJobMovingState.ContentMoving)
                                {
                                    return SyncJobMovingState.ContentMoving;
                                }
                            }
                        }
                        break;
                    case SyncJobChangeStatus.Uploading:
                        {
                            if (jobChange.DestinationSynchronizer.NeedsUpload)
                            {
                                // The _uploadings check keeps an Uploading change from being
                                // started a second time while its upload task is still running in
                                // this instance. An Uploading status with no in-memory entry, for
                                // example after a restart, triggers a new upload.
                                if (!_uploadings.ContainsKey(jobChange.State.ChangeId))
                                {
                                    Upload(jobChange);
                                }
                                return SyncJobMovingState.ContentMoving;
                            }
                        }
                        break;
                    case SyncJobChangeStatus.Downloaded:
                        {
                            if (jobChange.DestinationSynchronizer.NeedsUpload)
                            {
                                Upload(jobChange);
                                return SyncJobMovingState.ContentMoving;
                            }
                        }
                        break;
                    case SyncJobChangeStatus.Uploaded:
                        break;
                    // Any status not handled above is rejected rather than treated as done.
                    default:
                        throw new NotSupportedException();
                }
            }
            return SyncJobMovingState.Done;
        }
        /// <summary>
        /// Uploads (destination or remote) of the specified change.
        /// </summary>
        /// <param name="jobChange">The change whose upload will be managed by the mover.</param>
        protected virtual void Upload(SyncJobChange jobChange)
        {
            var context = Synchronizer.NewContext(this, null, null);
            if (context == null)
            {
                throw new InvalidOperationException();
            }
            // The status is saved as Uploading before the background task is queued, so a later
            // GetJobState call sees the change in the Uploading case rather than scheduling it
            // again from Downloaded.
            SetJobChangeStatus(SyncJobChangeStatus.Uploading, jobChange);
            Task.Run(async () =>
            {
                await UploadDestination(jobChange, context).ConfigureAwait(false);
                SetJobChangeStatus(SyncJobChangeStatus.Uploaded, jobChange);
                Synchronizer.DoRunJobs();
            }).ContinueWith(t =>
            {
                if (t.Exception != null)
                {
                    Log(TraceLevel.Warning, jobChange.DestinationSynchronizer, $"Change {jobChange.Trace()} download reported error: {t.Exception}");
                    if (!System.Diagnostics.Debugger.IsAttached)
                    {
                        throw t.Exception;
                    }
                }
            }, TaskContinuationOptions.OnlyOnFaulted);
        }
        /// <summary>
        /// Sets the status of a <see cref="SyncJobChange"/>. 
        /// </summary>
        /// <param name="status">The desired status of the job change.</param>
        /// <param name="jobChange">The job change that gets the new status.</param>
        protected virtual void SetJobChangeStatus(SyncJobChangeStatus status, SyncJobChange jobChange)
        {
            jobChange.State.Status = status;
            Synchronizer.StateProvider.SaveJobChange(jobChange.State);
        }
        /// <summary>
        /// Creates at the specified destination a temporary file (to be downloaded later). Top level implementation created a path like 'sbtemp.changeid.filename'.
        /// This method can called by endpoints of the destination server. Top level implementation ignores any argument.
        /// Override this method to adopt the temporary destination create by higher level endpoints.
        /// </summary>
        /// <param name="context">The content synchronization context.</param>
        /// <param name="jobChange">The bundle of information about the change.</param>
        /// <param name="canCreate">If the synchronous file system is allowed to create a new entry.</param>
        /// <returns>An object that contains information required later to destroy or update the temporary location.</returns>
        protected virtual StateSyncEntry CreateDestinationEntry(SyncContext context, SyncJobChange jobChange, bool canCreate)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (jobChange == null)
            {
                throw new ArgumentNullException(nameof(jobChange));
            }
            return new StateSyncEntry
            {
                FileName = GetDestinationUploadFileName(context, jobChange),
            };
        }
        /// <summary>
        /// Gets or creates the temporary destination entry for a change. Returns null when errors
        /// are reported or no Id is set.
        /// </summary>
        protected internal virtual async Task<StateSyncEntry> GetDestinationEntryAsync(SyncContext context, SyncJobChange jobChange, bool canCreate)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }
            if (jobChange== null)
            {
                throw new ArgumentNullException(nameof(jobChange));
            }
            // At least one of the synchronous or asynchronous write interfaces is required. When
            // both are present, the synchronous one is used.
            if (jobChange.DestinationSynchronizer.FileSystemWrite == null &&
                jobChange.DestinationSynchronizer.FileSystemWriteAsync == null)
            {
                throw new SynchronizationException($"SYN0016: JobChange {jobChange.Trace()} destination endpoint {jobChange.DestinationSynchronizer?.ToString()} is not writable.");
            }
            var entry = CreateDestinationEntry(context, jobChange, canCreate);
            if (entry == null)
            {
                throw new InvalidOperationException();
            }
            // Options mark the entry as temporary and carry the mover's cancellation token, so
            // CancelOperations and Dispose also stop entry creation.
            var options = new SyncGetEntryOptions
            {
                CanCreate = canCreate,
                IsTemporary = true,
                JobChange = jobChange,
                CancellationToken = _cancellationTokenSource.Token,
            };
            if (jobChange.DestinationSynchronizer.FileSystemWrite != null)
            {
                MultiPointSynchronizer.SafeCall(context, () =>
                {
                    Log(TraceLevel.Verbose, jobChange.DestinationSynchronizer, $"Calling {jobChange.DestinationSynchronizer.FileSystemWrite.GetType().FullName}.GetOrCreateEntry creatable:{canCreate} temp entry:{entry.Trace()}");
                    jobChange.DestinationSynchronizer.FileSystemWrite.GetOrCreateEntry(context, entry, options);
                });
            }
            else
            {
                Log(TraceLevel.Verbose, jobChange.DestinationSynchronizer, $"Calling {jobChange.DestinationSynchronizer.FileSystemWriteAsync.GetType().FullName}.GetOrCreateEntryAsync creatable:{options.CanCreate} temp entry:{entry.Trace()}");
                await MultiPointSynchronizer.SafeCallAsync(context, jobChange.DestinationSynchronizer.FileSystemWriteAsync.GetOrCreateEntryAsync(context, entry, options)).ConfigureAwait(false);
            }
            // Errors reported through the context take priority. In that case the entry is not
            // returned, even if it received an Id.
            if (context.HasErrors)
            {
                return null;
            }
            // A null return means the destination has no usable entry. When canCreate was
            // requested, a missing Id with no reported error counts as a broken file-system
            // implementation and is logged as an error.
            if (entry.Id == null)
            {
                if (canCreate)
                {
                    if (jobChange.DestinationSynchronizer.FileSystemWrite != null)
                    {
                        Log(TraceLevel.Error, jobChange.DestinationSynchronizer, $"ISyncFileSystem implementation for GetOrCreateEntry method is invalid as it doesn't report error and doesn't set SyncEntry's Id.");
                    }
                    else
                    {
                        Log(TraceLevel.Error, jobChange.DestinationSynchronizer, $"ISyncFileSystem implementation for GetOrCreateEntryAsync method is invalid as it doesn't report error and doesn't set SyncEntry's Id.");
                    }
                }
                return null;
            }
            return entry;
        }
        /// <summary>
        /// Called to test if a unknow temporary file is one of the current mover's.
        /// Top level implementation created a path like 'sbtemp.changeid.filename'.
        /// 
        /// </summary>
        /// <param name="fileName">The name of the file to test. Can be null. Top level implementation is inexact.</param>
        /// <returns>Bottom level implementation should returned <c>true</c> if some temporary changes shouldn't impact the overlay of this system. Top level implementation ignores any argument and return false.</returns>
        public virtual bool IsTemporaryFile(string fileName)
        {
            if (fileName == null)
            {
                return false;
            }
            // The match is a case-insensitive substring search anywhere in the name, not only at
            // its start. Any name that contains the marker text therefore counts as temporary, and
            // a null name never does.
            return fileName.IndexOf(TemporaryEntryMarker, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        /// <summary>
        /// Called to ask the synchronizer to cleanup the previously issued temporary file.
        /// </summary>
        /// <param name="context">The synchronization context.</param>
        /// <param name="change">The change whose temporary file is deleted.</param>
        protected internal virtual void ClearTemporaryFiles(SyncContext context, StateSyncChange change)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(change));
            }
            if (change == null)
            {
                throw new ArgumentNullException(nameof(change));
            }
            var sourceEp = Synchronizer.GetEndPoint(change.EventEndPointIdentifier);
            if (sourceEp == null)
            {
                Log(TraceLevel.Warning, change.EventEndPointIdentifier, $"Cannot find source EndPoint for change {change.Trace()}.");
                return;
            }
            // Content from a DirectContentAccess source was never copied into RootPath, so there
            // is no temporary file to delete.
            if (sourceEp.DirectContentAccess != null)
            {
                return;
            }
            var file = GetSourceDownloadLocalPath(context, change);
            if (file != null)
            {
                  Log(TraceLevel.Verbose, change.EventEndPointIdentifier, $"Deleting change {change.Trace()} temp file '{file}'.");
                  IOUtilities.FileDelete(file, true);
            }
        }
        /// <summary>
        /// Gets the full local path where files downloader will be downloaded.
        /// </summary>
        /// <param name="change">The required change.</param>
        /// <returns>The required path.</returns>
        public virtual string GetSourceDownloadLocalPath(SyncContext context, StateSyncChange change)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(change));
            }
            if (change == null)
            {
                throw new ArgumentNullException(nameof(change));
            }
            var sourceEndPoint = Synchronizer.GetEndPoint(change.EventEndPointIdentifier);
            if (sourceEndPoint == null)
            {
                Log(TraceLevel.Warning, change.EventEndPointIdentifier, $"Cannot find source EndPoint for change {change.Trace()}.");
                return null;
            }
            // For DirectContentAccess sources, the path comes from the endpoint itself and points
            // at the source content, not at RootPath.
            if (sourceEndPoint.DirectContentAccess != null)
            {
                return MultiPointSynchronizer.SafeCall(context, () =>
                {
                    Log(TraceLevel.Verbose, change.EventEndPointIdentifier, $"Calling {sourceEndPoint.DirectContentAccess.GetType().FullName}.GetSourceDownloadLocalPath change:{change.Trace()}");
                    return sourceEndPoint.DirectContentAccess.GetSourceDownloadLocalPath(context, change);
                });
            }
            var fileName = GetSourceDownloadFileName(context, change);
            return Path.Combine(RootPath, fileName);
        }
        /// <summary>
        /// Generated an appropriate file name for the content of the specified change.
        /// </summary>
        /// <param name="change">The change whose file name is required.</param>
        /// <returns>A valid file name. Top level synchronizer doesn't defines validation rules therefore passed file name is returned by it if not <c>null</c> otherwise the change's file path is returned.</returns>
        protected virtual string GetSourceDownloadFileName(SyncContext context, StateSyncChange change)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(change));
            }
            if (change == null)
            {
                throw new ArgumentNullException(nameof(change));
            }
            // The name combines the marker, the change Id, the source endpoint identifier (made
            // file-name safe) and the original file name. Including both the Id and the endpoint
            // keeps downloads of different changes, or of the same name from different endpoints,
            // from sharing one local file. Because it starts with the marker, IsTemporaryFile
            // recognises it.
            return $"{TemporaryEntryMarker}.{change.Id}.{IOUtilities.PathToValidFileName(change.EventEndPointIdentifier)}.{Path.GetFileName(change.FilePath)}";
        }
        /// <summary>
        /// Generated an appropriate file name for the content of the specified change at the destination file system.
        /// </summary>
        /// <param name="context">The synchronization context.</param>
        /// <param name="jobChange">The change whose file name is required.</param>
        /// <returns>A valid file name. Top level synchronizer doesn't defines validation rules therefore passed file name is returned by it if not <c>null</c> otherwise the change's file path is returned.</returns>
        protected virtual string GetDestinationUploadFileName(SyncContext context, SyncJobChange jobChange)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(jobChange));
            }
            if (jobChange == null)
            {
                throw new ArgumentNullException(nameof(jobChange));
            }
            // The default destination name also includes the job Id, formatted as 32 hex digits
            // without dashes through the N format, so the same change uploaded by different jobs
            // gets different temporary names. A FileSystemDestination may replace it, and a null
            // answer keeps the default.
            var defaultName = $"{TemporaryEntryMarker}.{jobChange.Change.Id}.{jobChange.Job.Id:N}.{IOUtilities.PathToValidFileName(jobChange.DestinationSynchronizer.Identifier)}.{Path.GetFileName(jobChange.Change.FilePath)}";
            if (jobChange.DestinationSynchronizer.FileSystemDestination != null)
            {
                var newName = jobChange.DestinationSynchronizer.FileSystemDestination.GetDestinationUploadFileName(context, jobChange, defaultName);
                if (newName != null)
                {
                    defaultName = newName;
                }
            }
            return defaultName;
        }
        /// <summary>
        /// Uploads (destination or remote) of the specified change.
        /// </summary>
        /// <param name="jobChange">The change whose upload will be managed by the mover.</param>
        protected virtual async Task UploadDestination(SyncJobChange jobChange)
        {
            // Convenience overload that builds a fresh context. The two-argument overload rejects
            // a null context.
            await UploadDestination(jobChange, Synchronizer.NewContext(this, null, null));
        }
        /// <summary>
        /// Uploads (destination or remote) of the specified change.
        /// </summary>
        /// <param name="jobChange">The change whose upload will be managed by the mover.</param>
        /// <returns>A task that returns a task once the content upload finishes.</returns>
        protected virtual async Task UploadDestination(SyncJobChange jobChange, SyncContext context)
        {
            if (jobChange == null)
            {
                throw new ArgumentNullException(nameof(jobChange));
            }
            if (jobChange.Change.IsDirectory)
            {
                throw new SynchronizationException($"SYN0017: JobChange {jobChange.Trace()} cannot upload a directory.");
            }
            if (context == null)
            {
                throw new InvalidOperationException();
            }
            var destEntry = await GetDestinationEntryAsync(context, jobChange, true).ConfigureAwait(false);
            if (destEntry == null)
            {
                Log(TraceLevel.Warning, jobChange.DestinationSynchronizer, $"Cannot find destination entry for change {jobChange.Trace()}.");
                throw new SynchronizationException($"JobChange {jobChange.Trace()} has no destination entry.");
            }
            var destFs = jobChange.DestinationSynchronizer.FileSystemWrite;
            ISyncFileSystemWriteAsync destFsAsync = null;
            if (destFs == null)
            {
                destFsAsync = jobChange.DestinationSynchronizer.FileSystemWriteAsync;
                if (destFsAsync == null)
                {
                    throw new SynchronizationException($"SYN0018: JobChange {jobChange.Trace()} destination endpoint {jobChange.DestinationSynchronizer?.ToString()} is not writable.");
                }
            }
            // The change is marked as uploading only after the destination entry was obtained and
            // the destination was found writable. The finally block clears the mark on every exit
            // path, including the early exits for a missing file, a partial placeholder or
            // reported errors.
            _uploadings[jobChange.State.ChangeId] = true;
            try
            {
                var fileName = GetSourceDownloadLocalPath(context, jobChange.Change);
                Log(TraceLevel.Verbose, jobChange.DestinationSynchronizer, $"Uploading destination for change {jobChange.Trace()} from path '{fileName}'.");
                var fileInfo = new FileInfo(fileName);
                // When the local copy is missing, nothing is uploaded. Instead a Changed event is
                // raised on the source endpoint for the parent entry, which requests that the
                // source be read again. The method then throws, so the caller does not mark the
                // change as uploaded.
                if (!fileInfo.Exists)
                {
                    var sep = jobChange.SourceSynchronizer;
                    Log(TraceLevel.Warning, jobChange.DestinationSynchronizer, $"File at path '{fileName}' doesn't exist. Calling for '{sep?.Identifier}' update on parent entry '{jobChange.Change.ParentEntryId}'.");
                    if (sep != null)
                    {
                        var parentEntry = new StateSyncEntry() { Id = jobChange.Change.ParentEntryId };
                        sep.AddFileSystemEvent(new SyncFileSystemEventArgs(SyncFileSystemEventType.Changed, DateTime.Now, parentEntry));
                    }
                    throw new SynchronizationException($"JobChange {jobChange.Trace()} source file '{fileName}' doesn't exist.");
                }
                // A placeholder that is only partially on disk cannot be read as complete content,
                // so the upload is abandoned for now.
                var state = IpcServer.Default.GetOnDemandFileState(fileName);
                if (state.HasFlag(SB_PLACEHOLDER_STATE.SB_PLACEHOLDER_STATE_PARTIALLY_ON_DISK))
                {
                    Log(TraceLevel.Warning, jobChange.DestinationSynchronizer, $"File at path '{fileName}' is a placeholder partially on disk. It cannot be used as a source for data.");
                    throw new SynchronizationException($"JobChange {jobChange.Trace()} source file '{fileName}' is partially on disk.");
                }
                var setContentOptions = new SyncSetEntryContentOptions() { CancellationToken = _cancellationTokenSource.Token, JobChange = jobChange };
                if ((destFs?.HasCapability(SyncFileSystemCapability.SetPartialContent) ?? false) ||
                    (destFsAsync?.HasCapability(SyncFileSystemCapability.SetPartialContent) ?? false))
                {
                    // Resume rule for destinations that accept partial content: Count starts as
                    // the whole local file length and, when the destination entry already holds
                    // bytes, Offset becomes that size and Count shrinks by it. For example, a
                    // 1000-byte local file with a 400-byte destination entry gives Offset 400 and
                    // Count 600, so only the missing tail is sent.
                    setContentOptions.Count = fileInfo.Length;
                    if ((destEntry.Size) > 0)
                    {
                        setContentOptions.Offset = destEntry.Size;
                        setContentOptions.Count -= setContentOptions.Offset;
                    }
                    using (var stream = new LoggedStream(jobChange.DestinationSynchronizer, jobChange, fileName, FileMode.Open, FileAccess.Read))
                    {
                        // The read stream must start at the same position as the Offset passed in
                        // the options, otherwise the destination would receive bytes from the
                        // start of the file written at the resume offset. Both values come from
                        // destEntry.Size, so they stay in step as long as that size is not changed
                        // between the two reads.
                        var skipSize = destEntry.Size;
                        if (skipSize > 0)
                        {
                            // Moves the stream to required position so it can be copied
                            stream.Seek(skipSize, SeekOrigin.Begin);
                        }
                        if (destFs != null)
                        {
                            Log(TraceLevel.Verbose, jobChange.DestinationSynchronizer, $"Calling {destFs.GetType().FullName}.SetEntryContentAsync entry:{destEntry.Trace()} offset:{setContentOptions.Offset} count:{setContentOptions.Count}");
                            await MultiPointSynchronizer.SafeCallAsync(context, SetEntryContentAsync(context, destFs, destEntry, stream, setContentOptions), "UploadDestination").ConfigureAwait(false);
                        }
                        else
                        {
                            Log(TraceLevel.Verbose, jobChange.DestinationSynchronizer, $"Calling {destFsAsync.GetType().FullName}.SetEntryContentAsync entry:{destEntry.Trace()} offset:{setContentOptions.Offset} count:{setContentOptions.Count}");
                            await MultiPointSynchronizer.SafeCallAsync(context, SetEntryContentAsync(context, destFsAsync, destEntry, stream, setContentOptions), "UploadDestination").ConfigureAwait(false);
                        }
                        if (context.HasErrors)
                        {
                            throw new SynchronizationException($"JobChange {jobChange.Trace()} upload to destination endpoint {jobChange.DestinationSynchronizer?.ToString()} reported errors.");
                        }
                    }
                }
                else
                {
                    using (var stream = new LoggedStream(jobChange.DestinationSynchronizer, jobChange, fileName, FileMode.Open, FileAccess.Read))
                    {
                        if (destFs != null)
                        {
                            Log(TraceLevel.Verbose, jobChange.DestinationSynchronizer, $"Calling {destFs.GetType().FullName}.SetEntryContentAsync entry:{destEntry.Trace()}");
                            await MultiPointSynchronizer.SafeCallAsync(context, SetEntryContentAsync(context, destFs, destEntry, stream, setContentOptions), "UploadDestination").ConfigureAwait(false);
                        }
                        else
                        {
                            Log(TraceLevel.Verbose, jobChange.DestinationSynchronizer, $"Calling {destFsAsync.GetType().FullName}.SetEntryContentAsync entry:{destEntry.Trace()}");
                            await MultiPointSynchronizer.SafeCallAsync(context, SetEntryContentAsync(context, destFsAsync, destEntry, stream, setContentOptions), "UploadDestination").ConfigureAwait(false);
                        }
                        if (context.HasErrors)
                        {
                            throw new SynchronizationException($"JobChange {jobChange.Trace()} upload to destination endpoint {jobChange.DestinationSynchronizer?.ToString()} reported errors.");
                        }
                    }
                }
                // Attributes and timestamps are applied after the content is written, so the
                // content write cannot alter the times copied from the change.
                destEntry.Attributes = jobChange.Change.Attributes;
                destEntry.CreationTime = jobChange.Change.CreationTime;
                destEntry.LastWriteTime = jobChange.Change.LastWriteTime;
                if (destFs != null)
                {
                    MultiPointSynchronizer.SafeCall(context, () =>
                    {
                        destFs.UpdateEntry(context, destEntry, null);
                    });
                }
                else
                {
                    await MultiPointSynchronizer.SafeCall(context, () =>
                    {
                        return destFsAsync.UpdateEntryAsync(context, destEntry, null);
                    }).ConfigureAwait(false);
                }
                if (context.HasErrors)
                {
                    throw new SynchronizationException($"JobChange {jobChange.Trace()} upload to destination endpoint {jobChange.DestinationSynchronizer?.ToString()} reported errors.");
                }
                Log(TraceLevel.Verbose, jobChange.DestinationSynchronizer, $"Uploaded destination for change {jobChange.Trace()}.");
            }
            finally
            {
                _uploadings.TryRemove(jobChange.State.ChangeId, out _);
            }
        }
        Task SetEntryContentAsync(SyncContext context, ISyncFileSystemWrite fs, StateSyncEntry entry, Stream file, SyncSetEntryContentOptions options) => fs.SetEntryContentAsync(context, entry, file, options);
        Task SetEntryContentAsync(SyncContext context, ISyncFileSystemWriteAsync fs, StateSyncEntry entry, Stream file, SyncSetEntryContentOptions options) => fs.SetEntryContentAsync(context, entry, file, options);
        /// <summary>
        /// Downloads source of the specified change.
        /// </summary>
        /// <param name="jobChange">The change whose download will be managed by the mover.</param>
        /// <returns>A task that returns a task once the content download finishes.</returns>
        protected virtual async Task DownloadSource(SyncJobChange jobChange)
        {
            if (jobChange == null)
            {
                throw new ArgumentNullException(nameof(jobChange));
            }
            if (jobChange.Change == null)
            {
                Log(TraceLevel.Warning, jobChange.SourceSynchronizer, $"Cannot find change {jobChange.State.ChangeId}. Cannot download change {jobChange.Trace()}.");
                return;
            }
            if (jobChange.Change.IsDirectory)
            {
                throw new SynchronizationException($"SYN0019: JobChange {jobChange.Trace()} destination endpoint {jobChange.DestinationSynchronizer?.ToString()} cannot download from a directory.");
            }
            var sourceSynchronizer = jobChange.SourceSynchronizer;
            if (sourceSynchronizer == null)
            {
                Log(TraceLevel.Warning, jobChange.SourceSynchronizer, $"Cannot find source EndPoint '{jobChange.Change.EventEndPointIdentifier}'. Cannot download change {jobChange.Trace()}.");
                return;
            }
            if (sourceSynchronizer.FileSystemRead == null)
            {
                throw new SynchronizationException($"SYN0020: JobChange {jobChange.Trace()} source endpoint {sourceSynchronizer?.ToString()} is not readable.");
            }
            var context = Synchronizer.NewContext(this, null, null);
            if (context == null)
            {
                throw new InvalidOperationException();
            }
            // The local path is computed before the try block so that _downloadings is cleared in
            // the finally block even if the transfer throws.
            var fileName = GetSourceDownloadLocalPath(context, jobChange.Change);
            try
            {
                Log(TraceLevel.Verbose, jobChange.SourceSynchronizer, $"Downloading source for change {jobChange.Trace()}.");
                var options = new SyncGetEntryContentOptions
                {
                    CancellationToken = _cancellationTokenSource.Token,
                    JobChange = jobChange,
                };
                var fileInfo = new FileInfo(fileName);
                if (sourceSynchronizer.FileSystem.HasCapability(SyncFileSystemCapability.GetPartialContent))
                {
                    // Resume rule for sources that serve partial content: Count starts as the full
                    // change size and, when a local file already exists, Offset becomes its length
                    // and Count shrinks by it. For example, a change of 5000 bytes with 2048 bytes
                    // already on disk requests Offset 2048 and Count 2952. The file is opened with
                    // OpenOrCreate, and LoggedStream then seeks to its end, so the new bytes are
                    // appended after the ones kept.
                    options.Count = jobChange.Change.Size;
                    if (fileInfo.Exists)
                    {
                        options.Offset = fileInfo.Length;
                        options.Count -= options.Offset;
                    }
                    using (var file = new LoggedStream(sourceSynchronizer, jobChange, fileInfo.FullName, FileMode.OpenOrCreate, FileAccess.Write))
                    {
                        await MultiPointSynchronizer.SafeCallAsync(context, GetEntryContentAsync(context, sourceSynchronizer, jobChange.Change, file, options)).ConfigureAwait(false);
                        if (context.HasErrors)
                        {
                            throw new SynchronizationException($"JobChange {jobChange.Trace()} download from source endpoint {sourceSynchronizer?.ToString()} reported errors.");
                        }
                    }
                }
                else
                {
                    // Without partial-content support the local file is opened with
                    // FileMode.Create, which truncates any earlier partial download, so the whole
                    // content is fetched again from the start.
                    options.Count = jobChange.Change.Size;
                    using (var file = new LoggedStream(sourceSynchronizer, jobChange, fileInfo.FullName, FileMode.Create, FileAccess.Write))
                    {
                        await MultiPointSynchronizer.SafeCallAsync(context, GetEntryContentAsync(context, sourceSynchronizer, jobChange.Change, file, options)).ConfigureAwait(false);
                        if (context.HasErrors)
                        {
                            throw new SynchronizationException($"JobChange {jobChange.Trace()} download from source endpoint {sourceSynchronizer?.ToString()} reported errors.");
                        }
                    }
                }
                // The local copy gets the change's timestamps, converted to local time, only after
                // a download that reported no errors.
                File.SetLastWriteTime(fileInfo.FullName, jobChange.Change.LastWriteTime.LocalDateTime);
                File.SetCreationTime(fileInfo.FullName, jobChange.Change.CreationTime.LocalDateTime);
                Log(TraceLevel.Verbose, jobChange.SourceSynchronizer, $"Downloaded source for change {jobChange.Trace()}.");
            }
            finally
            {
                _downloadings.TryRemove(jobChange.State.ChangeId, out _);
            }
        }
        /// <summary>
        /// The source is asked for content through an entry rebuilt from the change's Id, parent Id
        /// and file name, not through a stored entry.
        /// </summary>
        Task GetEntryContentAsync(SyncContext context, EndPointSynchronizer ep, StateSyncChange change, Stream fs, SyncGetEntryContentOptions options)
        {
            var entry = new StateSyncEntry()
            {
                Id = change.EntryId,
                ParentId = change.ParentEntryId,
                FileName = Path.GetFileName(change.FilePath),
            };
            return ep.FileSystemRead.GetEntryContentAsync(context, entry, fs, options);
        }
        /// <summary>
        /// Logs important informations for tracing purposes.
        /// </summary>
        /// <param name="level">The trace level.</param>
        /// <param name="synchronizer">The endpoint to log.</param>
        /// <param name="message">The message to log.</param>
        protected void Log(TraceLevel level, EndPointSynchronizer synchronizer, object value, [System.Runtime.CompilerServices.CallerMemberNameAttribute] string methodName = null)
        {
            // A missing endpoint is logged as "???" rather than throwing, since several callers
            // log exactly the case where the endpoint is null.
            Log(level, synchronizer != null ? synchronizer.Identifier : "???", value, methodName);
        }
        /// <summary>
        /// Logs important informations for tracing purposes.
        /// </summary>
        /// <param name="level">The trace level.</param>
        /// <param name="synchronizer">The endpoint to log.</param>
        /// <param name="message">The message to log.</param>
        protected virtual void Log(TraceLevel level, string synchronizer, object value, [System.Runtime.CompilerServices.CallerMemberNameAttribute] string methodName = null)
        {
            Synchronizer.Log(level, $"CM({synchronizer}):{value?.ToString()}", methodName);
        }
        /// <summary>
        /// Called when disposing.
        /// </summary>
        /// <param name="disposing"><c>true</c> if called from <see cref="Dispose()"/> method, otherwise the value is <c>false</c>.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Disposal cancels pending transfers before releasing the token source, so running
            // operations observe the cancellation rather than a disposed source.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _cancellationTokenSource?.Cancel();
                    _cancellationTokenSource?.Dispose();
                }
                _disposedValue = true;
            }
        }
        /// <summary>
        /// Finalizer.
        /// </summary>
        ~ContentMover()
        {
            Dispose(false);
        }
        /// <summary>
        /// Dispose;
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Stream wrapper that forwards every operation to a FileStream and logs positions and byte
        /// counts, so transfers can be traced per change.
        /// </summary>
        class LoggedStream : Stream
        {
            readonly FileStream _stream;
            readonly EndPointSynchronizer _synchronizer;
            readonly SyncJobChange _jobChange;
            /// <summary>
            /// Initializes the stream.
            /// </summary>
            /// <param name="synchronizer">The synchronizer owning the stream.</param>
            /// <param name="jobChange">The job change that uses the stream.</param>
            /// <param name="path">The path to open.</param>
            /// <param name="mode">The openning mode.</param>
            /// <param name="access">The requested access.</param>
            public LoggedStream(EndPointSynchronizer synchronizer, SyncJobChange jobChange, string path, FileMode mode, FileAccess access)
            {
                // The share mode is left to the owning synchronizer, so other readers or writers
                // of the same path can be allowed or blocked per endpoint and change.
                var share = synchronizer.MultiPointSynchronizer.GetFileOpenShare(synchronizer, jobChange, path, mode, access);
                FilePath = path;
                _synchronizer = synchronizer;
                _jobChange = jobChange;
                Log(TraceLevel.Verbose, $"Init stream({FilePath}) mode:{mode} access:{access} share:{share} change:{_jobChange.Trace()}");
                // Write access may target a folder under RootPath that does not exist yet, so the
                // parent directory is created first.
                if (access == FileAccess.Write)
                {
                    // Make sure the folder is created otherwise the stream will thrown an exception
                    IOUtilities.FileCreateDirectory(path);
                }
                try
                {
                    _stream = new FileStream(path, mode, access, share);
                }
                catch (Exception e)
                {
                    Log(TraceLevel.Warning, $"Init stream({FilePath}) change:{_jobChange.Trace()} failed:{e.Message}");
                    throw;
                }
                // Only the OpenOrCreate plus Write combination is positioned at the end. This is
                // the resumed-download case, where new bytes must follow the bytes already on
                // disk. Every other mode starts at position 0.
                if (mode == FileMode.OpenOrCreate && access == FileAccess.Write)
                {
                    // Make sure we're at the end of stream for APPEND capability
                    _stream.Seek(0, SeekOrigin.End);
                }
            }
            public string FilePath { get; }

            public override bool CanSeek => _stream.CanSeek;

            public override bool CanRead => _stream.CanRead;

            public override bool CanWrite => _stream.CanWrite;

            public override long Length => _stream.Length;

            public override long Position { get => _stream.Position; set
                {
                    var pos = _stream.Position;
                    _stream.Position = value;
                    Log(TraceLevel.Verbose, $"Stream({FilePath}) oldpos:{pos} newpos: {_stream.Position} change:{_jobChange.Trace()}");
                }
            }
            /// <summary>
            /// Gets the <see cref="FilePath"/> value.
            /// </summary>
            /// <returns></returns>
            public override string ToString() => FilePath;
            public override long Seek(long offset, SeekOrigin origin)
            {
                var pos = _stream.Seek(offset, origin);
                Log(TraceLevel.Verbose, $"Stream({FilePath}) offset:{offset} newpos: {pos} change:{_jobChange.Trace()}");
                return pos;
            }
            public override void SetLength(long value)
            {
                _stream.SetLength(value);
                Log(TraceLevel.Verbose, $"Stream({FilePath}) length:{value} change:{_jobChange.Trace()}");
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                var pos = _stream.Position;
                var result = _stream.Read(buffer, offset, count);
                Log(TraceLevel.Verbose, $"Stream({FilePath}) {result} byte(s) at offset {pos} change:{_jobChange.Trace()}");
                return result;
            }
            public override void Write(byte[] buffer, int offset, int count)
            {
                var pos = _stream.Position;
                _stream.Write(buffer, offset, count);
                Log(TraceLevel.Verbose, $"Stream({FilePath}) {count} byte(s) at offset {pos} change:{_jobChange.Trace()}");
            }
            public override void Flush()
            {
                _stream.Flush();
            }
            /// <summary>
            /// Dispose the stream
            /// </summary>
            /// <param name="disposing"></param>
            protected override void Dispose(bool disposing)
            {
                // The wrapped FileStream is disposed only on explicit disposal. A finalizer path
                // leaves it to its own finalizer.
                base.Dispose(disposing);
                if (disposing)
                {
                    Log(TraceLevel.Verbose, $"Stream({FilePath}) change:{_jobChange.Trace()}");
                    _stream.Dispose();
                }
            }

            public override Task FlushAsync(CancellationToken cancellationToken)
            {
                return _stream.FlushAsync(cancellationToken);
            }

            /// <summary>
            /// The position is captured before the awaited write so the log shows where the bytes
            /// started.
            /// </summary>
            public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                var pos = _stream.Position;
                await _stream.WriteAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
                Log(TraceLevel.Verbose, $"Stream({FilePath}) {count} byte(s) at offset {pos} change:{_jobChange.Trace()}");
            }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                var pos = _stream.Position;
                var result = await _stream.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
                Log(TraceLevel.Verbose, $"Stream({FilePath}) {result} byte(s) at offset {pos} change:{_jobChange.Trace()}");
                return result;
            }
            private void Log(TraceLevel level, object value, [System.Runtime.CompilerServices.CallerMemberNameAttribute] string methodName = null)
            {
                _synchronizer.MultiPointSynchronizer.Log(level, $"CMS({_synchronizer.Identifier}):{value?.ToString()}", methodName);
            }
        }
    }
}
