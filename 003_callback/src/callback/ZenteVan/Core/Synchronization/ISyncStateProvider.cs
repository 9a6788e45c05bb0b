/*
 * State store behind synchronization. It registers endpoint synchronizers, and it resets, backs up
 * and runs commands on the whole store. It brackets work in named transactions, and it saves,
 * lists and deletes entries, changes, job changes, jobs and downloads.
 */
using System;
using System.Collections.Generic;

namespace callback.ZenteVan.Core.Synchronization
{
    public interface ISyncStateProvider
    {
        void AddEndPoint(EndPointSynchronizer synchronizer, EndPointSynchronizerOptions options = null);
        void RemoveEndPoint(EndPointSynchronizer synchronizer, EndPointSynchronizerOptions options = null);

        void Reset();
        void Backup(IDictionary<string, object> properties);
        object ExecuteCommand(IDictionary<string, object> properties);

        /// <summary>
        /// Each transaction call is identified by a string name.
        /// </summary>
        void BeginTransaction(string name);
        void CommitTransaction(string name);
        void RollbackTransaction(string name);

        /// <summary>
        /// Entry calls are scoped by an EndPointSynchronizer and address an entry by string id or
        /// by file path.
        /// </summary>
        IEnumerable<StateSyncEntry> EnumerateEntries(EndPointSynchronizer synchronizer, string parentEntryId, SyncEnumerateEntriesOptions options = null);
        void SaveEntry(EndPointSynchronizer synchronizer, StateSyncEntry entry);
        void DeleteEntries(EndPointSynchronizer synchronizer, string entryId);
        string GetEntryFilePath(EndPointSynchronizer synchronizer, string entryId);
        StateSyncEntry GetEntryByFilePath(EndPointSynchronizer synchronizer, string filePath);
        StateSyncEntry GetEntry(EndPointSynchronizer synchronizer, string entryId);

        /// <summary>
        /// Changes are keyed by a long id, jobs and job changes by a Guid job id, and downloads by
        /// the long id of their change.
        /// </summary>
        IEnumerable<StateSyncChange> EnumerateChanges();
        StateSyncChange GetChange(long changeId);
        void SaveChange(StateSyncChange change);
        /// <summary>
        /// DeleteChanges and EnumerateDownloads each take an optional status that defaults to null.
        /// </summary>
        void DeleteChanges(long changeId, ChangeStatus? status = null);

        IEnumerable<StateSyncJobChange> EnumerateJobChanges(Guid jobId);
        void SaveJobChange(StateSyncJobChange change);
        void DeleteJobChanges(Guid jobId, long changeId);

        IEnumerable<StateSyncJob> EnumerateJobs();
        void SaveJob(StateSyncJob job);
        void DeleteJobs(Guid jobId);

        IEnumerable<StateSyncDownload> EnumerateDownloads(long changeId, DownloadStatus? status = null);
        void SaveDownload(StateSyncDownload download);
        void DeleteDownloads(long changeId);
    }
}
