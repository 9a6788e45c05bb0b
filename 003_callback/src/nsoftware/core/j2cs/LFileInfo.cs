using System;
using System.IO;

namespace nsoftware.core.j2cs {
	/// <summary>
	/// A file or folder whose full path is too long for JavaFile's FileInfo (see
	/// JavaFile.IsFilePathTooLong). On Windows the path is given the "\\?\" prefix, which lifts the
	/// MAX_PATH limit of the file API; names and FullName are reported without it.
	/// </summary>
	internal class LFileInfo {
		private const string LONG_PATH_PREFIX = @"\\?\";
		private const string LONG_UNC_PREFIX = @"\\?\UNC\";

		private readonly string fullName;
		private readonly string ioPath;

		internal LFileInfo(string path) {
			fullName = Path.GetFullPath(path);
			ioPath = fullName;
			if (Cnx.IsWindows() && !fullName.StartsWith(LONG_PATH_PREFIX, StringComparison.Ordinal)) {
				// "\\server\share\x" becomes "\\?\UNC\server\share\x".
				ioPath = fullName.StartsWith(@"\\", StringComparison.Ordinal)
					? LONG_UNC_PREFIX + fullName.Substring(2)
					: LONG_PATH_PREFIX + fullName;
			}
		}

		private FileSystemInfo Info {
			get {
				if (Directory.Exists(ioPath)) {
					return new DirectoryInfo(ioPath);
				}
				return new FileInfo(ioPath);
			}
		}

		internal string Name {
			get { return Path.GetFileName(fullName); }
		}

		internal string FullName {
			get { return fullName; }
		}

		internal bool Exists {
			get { return File.Exists(ioPath) || Directory.Exists(ioPath); }
		}

		internal long Length {
			get { return new FileInfo(ioPath).Length; }
		}

		internal FileAttributes Attributes {
			get { return File.GetAttributes(ioPath); }
			set { File.SetAttributes(ioPath, value); }
		}

		internal DateTime LastWriteTime {
			get { return Info.LastWriteTime; }
			set { Info.LastWriteTime = value; }
		}

		internal DateTime LastAccessTime {
			get { return Info.LastAccessTime; }
			set { Info.LastAccessTime = value; }
		}

		internal DateTime CreationTime {
			get { return Info.CreationTime; }
			set { Info.CreationTime = value; }
		}

		internal bool IsDirectory() {
			return Directory.Exists(ioPath);
		}

		internal bool IsFile() {
			return File.Exists(ioPath);
		}

		internal bool IsHide() {
			return (Attributes & FileAttributes.Hidden) == FileAttributes.Hidden;
		}

		internal bool IsReadOnly() {
			return (Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly;
		}

		/// <summary>
		/// Deletes the file, or the folder when it is empty.
		/// </summary>
		internal void Delete() {
			if (IsDirectory()) {
				Directory.Delete(ioPath);
			} else {
				File.Delete(ioPath);
			}
		}

		internal void CreateDirectory() {
			Directory.CreateDirectory(ioPath);
		}

		/// <summary>
		/// Moves the file or folder to destination; false when the move fails.
		/// </summary>
		internal bool MoveTo(string destination) {
			try {
				string target = new LFileInfo(destination).ioPath;
				if (IsDirectory()) {
					Directory.Move(ioPath, target);
				} else {
					File.Move(ioPath, target);
				}
				return true;
			} catch (Exception) {
				return false;
			}
		}

		/// <summary>
		/// Full paths of the folder's entries, without the long-path prefix.
		/// </summary>
		internal string[] GetFileSystemEntries() {
			string[] entries = Directory.GetFileSystemEntries(ioPath);
			for (int i = 0; i < entries.Length; i++) {
				entries[i] = Path.Combine(fullName, Path.GetFileName(entries[i]));
			}
			return entries;
		}

		/// <summary>
		/// Opens the file with a java.io.RandomAccessFile mode: "r" reads an existing file, "rw"
		/// reads and writes, creating the file when it is missing.
		/// </summary>
		internal FileStream OpenFile(string mode) {
			if (mode == "r") {
				return new FileStream(ioPath, FileMode.Open, FileAccess.Read, FileShare.Read);
			}
			return new FileStream(ioPath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read);
		}
	}
}
