/*
 * Holds a snapshot of a file entry's attributes and four UTC timestamps copied from
 * FILE_BASIC_INFO, with local-time views computed on each read.
 */
using System;
using System.IO;

namespace callback.ZenteVan.Core.Utilities
{
	public sealed class FileSystemBasicInfo
	{
		internal FileSystemBasicInfo(ref FileSystemEntry.FILE_BASIC_INFO info)
		{
			Attributes = info.FileAttributes;
			CreationTimeUtc = info.CreationTimeUtc;
			LastAccessTimeUtc = info.LastAccessTimeUtc;
			LastWriteTimeUtc = info.LastWriteTimeUtc;
			ChangeTimeUtc = info.ChangeTimeUtc;
		}

		public FileAttributes Attributes { get; }
		public DateTime CreationTimeUtc { get; }
		/// <summary>
		/// ToLocalTime uses the current time zone each time it is read, so the local value can
		/// differ between reads even though the stored UTC value never changes.
		/// </summary>
		public DateTime CreationTime => CreationTimeUtc.ToLocalTime();
		public DateTime LastAccessTimeUtc { get; }
		public DateTime LastAccessTime => LastAccessTimeUtc.ToLocalTime();
		public DateTime LastWriteTimeUtc { get; }
		public DateTime LastWriteTime => LastWriteTimeUtc.ToLocalTime();
		public DateTime ChangeTimeUtc { get; }
		public DateTime ChangeTime => ChangeTimeUtc.ToLocalTime();
	}
}
