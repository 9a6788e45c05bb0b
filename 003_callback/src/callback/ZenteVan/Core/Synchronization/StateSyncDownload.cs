using System.ComponentModel.DataAnnotations;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// A content download item.
    /// </summary>
    public sealed class StateSyncDownload
    {

        /// <summary>
        /// The change associated with the synchronization event that led to the content download.
        /// </summary>
        [Key]
        public long ChangeId { get; set; }
        /// <summary>
        /// The status of the content download.
        /// </summary>
        public DownloadStatus Status { get; set; }
        /// <summary>
        /// The file path of the file/directory to be downloaded.
        /// </summary>
        [Required]
        public string FilePath { get; set; }

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            // Format is "ChangeId Status FilePath", for example "42 Pending docs/a.txt" if such a
            // status value exists.
            return ChangeId.ToString() + " " + Status.ToString() + " " + FilePath;
        }
    }
}
