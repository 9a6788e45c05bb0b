/*
 * Carries one file system entry, which must not be null, plus an inclusion flag that starts true
 * and any receiver may clear.
 */
using System;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core.Synchronization
{
    public class LocalFileSystemEntryIncludeEventArgs : EventArgs
    {
        public LocalFileSystemEntryIncludeEventArgs(FileSystemEntry entry)
        {
            if (entry == null) { throw new ArgumentNullException("entry"); }
            this.Entry = entry;
            this.IsIncluded = true;
        }

        public FileSystemEntry Entry { get; }
        public virtual bool IsIncluded { get; set; }
    }
}
