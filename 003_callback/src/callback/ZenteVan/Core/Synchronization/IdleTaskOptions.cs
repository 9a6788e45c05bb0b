using System;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// Options for IIdleTask
    /// </summary>
    public class IdleTaskOptions
    {
        /// <summary>
        /// Creates a new instance of the IdleTaskOptions class
        /// </summary>
        public IdleTaskOptions()
        {
            // At least two idle iterations are required after a quiet period, so a single pass
            // that happens to create no jobs does not count as idle on its own.
            MinZeroJobCreatedRunCount = 2;
            // By default no other jobs run while this idle task performs.
            AllowJobsRunning = false;
        }

        /// <summary>
        /// Internal, so only code in this assembly can set the idle callback; it has no public
        /// setter like the other options.
        /// </summary>
        internal System.Action _action;

        /// <summary>
        /// Sets the minimum amount of iterations of the idle loop that should be performed after a period time passed
        /// without any new jobs being created in between iterations
        /// </summary>
        public virtual int MinZeroJobCreatedRunCount { get; set; }
        /// <summary>
        /// Determines whether any other jobs should run of the time when this idle task performs
        /// </summary>
        public virtual bool AllowJobsRunning { get; set; }
    }
}
