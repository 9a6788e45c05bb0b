using System;
using System.Collections.Generic;
using System.Diagnostics;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// MultiPoint synchronization provider options.
    /// Useful to specify the content downloader path, the trace level, etc.
    /// </summary>
    public class MultiPointSynchronizerOptions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MultiPointSynchronizerOptions"/> class.
        /// </summary>
        public MultiPointSynchronizerOptions()
        {
            // Keys are matched without regard to case, so "Path" and "path" name the same property
            // and a second set overwrites the first.
            StateProviderProperties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // Ten thousand, read as milliseconds by its name, gives about ten seconds for pending
            // work to complete on dispose.
            CompletionOnDisposeWaitTimeout = 10000;
            // Five thousand: a burst of change events within about five seconds can be handled as
            // one group.
            EventsGroupingTimeout = 5000;
            // One thousand, about one second of idle time, before idle tasks are run.
            IdleTasksTimeout = 1000;
            // On by default, so entries that share an id raise an exception rather than being
            // handled one over the other.
            ChecksEntryIdsUnicity = true;
            // On by default; the property text says locking processes are resolved with Windows
            // Restart Manager.
            ResolveLockingProcesses = true;
            // Ten errors per job by default; a zero or negative value is not checked here.
            JobMaximumErrorCount = 10;
        }

        /// <summary>
        /// Gets or sets the logger.
        /// </summary>
        /// <value>
        /// The logger.
        /// </value>
        public virtual ILogger Logger { get; set; }

        /// <summary>
        /// Gets or sets the content downloader path.
        /// </summary>
        /// <value>
        /// The content downloader path.
        /// </value>
        public virtual string ContentDownloaderPath { get; set; }

        /// <summary>
        /// Gets or sets the temporary entry extension.
        /// </summary>
        /// <value>
        /// The temporary entry extension.
        /// </value>
        public virtual string TemporaryEntryExtension { get; set; }

        /// <summary>
        /// Gets or sets the completion on dispose wait timeout.
        /// </summary>
        /// <value>
        /// The completion on dispose wait timeout.
        /// </value>
        public virtual int CompletionOnDisposeWaitTimeout { get; set; }

        /// <summary>
        /// Gets or sets the events grouping timeout.
        /// </summary>
        /// <value>
        /// The events grouping timeout.
        /// </value>
        public virtual int EventsGroupingTimeout { get; set; }

        /// <summary>
        /// Gets or sets the idle tasks timeout.
        /// </summary>
        /// <value>
        /// The idle tasks timeout.
        /// </value>
        public virtual int IdleTasksTimeout { get; set; }

        /// <summary>
        /// Gets or sets the job maximum error count.
        /// </summary>
        /// <value>
        /// The job maximum error count.
        /// </value>
        public virtual int JobMaximumErrorCount { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to backup state entries.
        /// </summary>
        /// <value>
        /// Enabled to backup state entries.
        /// </value>
        public virtual bool BackupState { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the state database is read-only.
        /// </summary>
        /// <value>
        /// Enabled to make the state database read-only (useful for debugging purpose).
        /// </value>
        public virtual bool IsStateReadOnly { get; set; }

        /// <summary>
        /// Gets or sets the state provider trace level.
        /// </summary>
        /// <value>
        /// The state provider trace level.
        /// </value>
        public virtual TraceLevel StateProviderTraceLevel { get; set; }

        /// <summary>
        /// Gets the state provider properties.
        /// </summary>
        /// <value>
        /// The additional properties passed to the state provider.
        /// </value>
        public virtual IDictionary<string, object> StateProviderProperties { get; }

        /// <summary>
        /// Gets or sets a value indicating whether to check entry ids unicity.
        /// </summary>
        /// <value>
        /// Enabled to make synchronizer throw exception when entries have same ids.
        /// </value>
        public virtual bool ChecksEntryIdsUnicity { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to start the jobs in same thread (useful for debugging purpose).
        /// </summary>
        /// <value>
        /// Enabled to run all synchronization jobs in one thread.
        /// </value>
        public virtual bool StartRunJobsInSameThread { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to resolve locking processes.
        /// </summary>
        /// <value>
        /// Enabled to resolve locking process with Windows Restart Manager.
        /// </value>
        public virtual bool ResolveLockingProcesses { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to start all jobs in parallel
        /// </summary>
        /// <value>
        /// Enabled to start all jobs in parallel
        /// </value>
        public virtual bool RunJobsInParallel { get; set; }

        /// <summary>
        /// Gets or sets the maximum number of jobs during parallel download
        /// </summary>
        /// <value>
        /// Limits the number of parallel running jobs to the number you want
        /// </value>
        public virtual int MaximumNumberOfJobsInParallel { get; set; }
    }
}
