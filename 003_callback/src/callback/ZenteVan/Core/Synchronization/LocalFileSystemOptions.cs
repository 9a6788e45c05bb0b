using System;

namespace callback.ZenteVan.Core.Synchronization
{
    public class LocalFileSystemOptions
    {
        public LocalFileSystemOptions()
        {
            this.NotifyShell = true;
            this.FilterBySyncEntryAttributes = true;
            // Self-event filters expire after two seconds unless changed.
            this.SelfEventsFilterMaximumDuration = TimeSpan.FromMilliseconds(2000);
            // 0x00A0000 is 655360 bytes, 160 times 4096, so it keeps the multiple-of-4096 rule;
            // any new value must too.
            this.EventsWatcherBufferSize = 0x00A0000; // 640 KB instead default 8 KB (https://msdn.microsoft.com/en-us/library/system.io.filesystemwatcher.internalbuffersize(v=vs.110).aspx). Requires "multiple of 4096". Equals 64 KB in the Microsoft's mentioned documentation.
        }

        /// <summary>
        /// The temp path to be used for e.g. moved items from the destination to the source.
        /// <para>If null or do not exist then the default disk temp directory path is used.</para>
        /// </summary>
        public virtual string TempDirectoryPath { get; set; }
        public virtual TimeSpan SelfEventsFilterMaximumDuration { get; set; }
        /// <summary>
        /// On by default, like filtering by sync entry attributes.
        /// </summary>
        public virtual bool NotifyShell { get; set; }
        public virtual bool FilterBySyncEntryAttributes { get; set; }
        /// <summary>
        /// Requires "multiple of 4096"
        /// </summary>
        public virtual int EventsWatcherBufferSize { get; set; }
    }
}
