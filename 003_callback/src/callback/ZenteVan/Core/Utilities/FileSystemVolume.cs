using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// File System Volume related 
    /// </summary>
    public sealed class FileSystemVolume
    {
        /// <summary>
        /// Volume GUID paths use this prefix. GetDeviceName strips it before calling
        /// QueryDosDevice, which expects a bare device name.
        /// </summary>
        internal const string _prefix = @"\\?\";
        private readonly Lazy<string[]> _pathNames;
        private readonly Lazy<string> _deviceName;
        private readonly Lazy<Tuple<ulong, ulong, ulong>> _freeSpace;

        /// <summary>
        /// When throwOnError is false and GetVolumeInformation fails, the object is still created:
        /// Name and FileSystemName stay null and the numbers stay zero.
        /// </summary>
        private FileSystemVolume(string volumeGuid, bool throwOnError)
        {
            // Path names, the device name and free space are each queried once, on first access,
            // and then cached. A failure thrown inside a Lazy factory is cached as well, so later
            // reads rethrow it.
            _pathNames = new Lazy<string[]>(GetPathNames, isThreadSafe: true);
            _deviceName = new Lazy<string>(GetDeviceName, isThreadSafe: true);
            // throwOnError is captured here so that free-space errors follow the same policy as
            // the constructor.
            _freeSpace = new Lazy<Tuple<ulong, ulong, ulong>>(() =>
            {
                return GetFreeSpace(throwOnError);
            }, isThreadSafe: true);

            Guid = volumeGuid;
            // 261 characters is MAX_PATH plus one, enough for a volume label or file system name.
            StringBuilder sbVolumeName = new StringBuilder(261);
            StringBuilder sbFileSystemName = new StringBuilder(261);

            if (!GetVolumeInformation(
                Guid, sbVolumeName, sbVolumeName.Capacity, out int serialNumber,
                out int maximumComponentLength, out FileSystemVolumeFlags flags, sbFileSystemName, sbFileSystemName.Capacity))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return;
            }

            Name = sbVolumeName.ToString();
            SerialNumber = serialNumber;
            MaximumComponentLength = maximumComponentLength;
            Flags = flags;
            FileSystemName = sbFileSystemName.ToString();
        }

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr FindFirstVolume(StringBuilder lpszVolumeName, int cchBufferLength);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool FindNextVolume(IntPtr hFindVolume, StringBuilder lpszVolumeName, int cchBufferLength);

        [DllImport("kernel32", SetLastError = true)]
        private static extern bool FindVolumeClose(IntPtr hFindVolume);

        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumePathNamesForVolumeName(string lpszVolumeName,
            string lpszVolumePathNames, int cchBufferLength, out int lpcchReturnLength);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetVolumeInformation
        (
            string lpRootPathName,
            StringBuilder lpVolumeNameBuffer,
            int nVolumeNameSize,
            out int lpVolumeSerialNumber,
            out int lpMaximumComponentLength,
            out FileSystemVolumeFlags lpFileSystemFlags,
            StringBuilder lpFileSystemNameBuffer,
            int nFileSystemNameSize
        );

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
            out ulong lpFreeBytesAvailableToCaller, out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern DriveType GetDriveType(string drive);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern int QueryDosDevice(string lpDeviceName, StringBuilder lpTargetPath, int ucchMax);

        /// <summary>
        /// Gets the globally unique GUID path of the volume.
        /// </summary>
        public string Guid { get; }

        /// <summary>
        /// Gets the name of the volume.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the name of the file system.
        /// </summary>
        public string FileSystemName { get; }

        /// <summary>
        /// Gets the serial number of the volume.
        /// </summary>
        public int SerialNumber { get; }

        /// <summary>
        /// Gets the maximum length, in TCHARs, of a file name component that is supported by the specified file system.
        /// </summary>
        public int MaximumComponentLength { get; }

        /// <summary>
        /// Gets the file system flags.
        /// </summary>
        public FileSystemVolumeFlags Flags { get; }

        /// <summary>
        /// Gets the volume device name.
        /// </summary>
        /// <value>
        /// The name of the volume device in NT namespace, eg. <c>\Device\HarddiskVolumeXXXX</c>.
        /// </value>
        public string DeviceName => _deviceName.Value;

        /// <summary>
        /// Gets an array of drive letters and mounted folder paths for the specified volume.
        /// </summary>
        public string[] PathNames => _pathNames.Value;

        /// <summary>
        /// Gets the total number of free bytes on the disk that are available to the user associated with the calling thread.
        /// </summary>
        public ulong FreeBytesAvailableToCaller => _freeSpace.Value.Item1;

        /// <summary>
        /// Gets the total number of bytes on a disk that are available to the user associated with the calling thread.
        /// </summary>
        public ulong TotalNumberOfBytes => _freeSpace.Value.Item2;

        /// <summary>
        /// Gets the total number of free bytes on a disk
        /// </summary>
        public ulong TotalNumberOfFreeBytes => _freeSpace.Value.Item3;

        /// <summary>
        /// On failure with throwOnError false, this returns zeros, which cannot be told apart from
        /// a full or empty disk.
        /// </summary>
        private Tuple<ulong, ulong, ulong> GetFreeSpace(bool throwOnError)
        {
            ulong i = default;
            ulong j = default;
            ulong k = default;
            if (!GetDiskFreeSpaceEx(Guid, out i, out j, out k))
            {
                if (throwOnError)
                    throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return new Tuple<ulong, ulong, ulong>(i, j, k);
        }

        private string GetDeviceName()
        {
            // Only "\\?\"-prefixed GUID paths can be turned into a DOS device name; anything else
            // gives a null DeviceName.
            if (!Guid.StartsWith(_prefix, StringComparison.Ordinal))
                return null;

            string dosName = Guid.Substring(_prefix.Length);
            // The trailing backslash of a GUID path must go, because QueryDosDevice looks up the
            // bare name, e.g. "Volume{...}".
            if (dosName.EndsWith(@"\", StringComparison.Ordinal))
            {
                dosName = dosName.Substring(0, dosName.Length - 1);
            }
            StringBuilder sb = new StringBuilder(261);
            // This method always throws on failure, whatever throwOnError was passed to the
            // constructor.
            if (QueryDosDevice(dosName, sb, sb.Capacity) == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return sb.ToString();
        }

        private string[] GetPathNames()
        {
            // The first call passes no buffer only to learn the required length. Its failure is
            // expected and is ignored.
            GetVolumePathNamesForVolumeName(Guid, null, 0, out int returnLength);
            if (returnLength == 0)
                return Array.Empty<string>();

            // The buffer holds a list of strings, each ending in a null, with one extra null at
            // the very end.
            var buffer = new string('\0', returnLength);
            if (!GetVolumePathNamesForVolumeName(Guid, buffer, buffer.Length + 1, out returnLength))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            // Splitting on '\0' leaves empty entries from the final terminators; LogicalDrives
            // filters these out.
            return buffer.Split('\0');
        }

        private const int ERROR_NO_MORE_FILES = 18;

        /// <summary>
        /// The maximum number of characters allowed in a given path, including the terminating null "\0" character.
        /// </summary>
        private const int MAX_PATH = 260;

        /// <summary>
        /// Enumerates all volumes of the file system.
        /// </summary>
        /// <returns>The volumes of the file system.</returns>
        public static IEnumerable<FileSystemVolume> EnumerateAll(bool throwOnError = true)
        {
            // 256 characters is more than enough for a "\\?\Volume{GUID}\" name, and the same size
            // is passed to every Find call.
            StringBuilder name = new StringBuilder(256);
            IntPtr handle = FindFirstVolume(name, 256);
            if (handle == FileSystemEntry.INVALID_HANDLE_VALUE)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                // This is an iterator, so the handle is opened on the first MoveNext. The finally
                // block closes it when enumeration ends or the enumerator is disposed.
                do
                {
                    yield return new FileSystemVolume(name.ToString(), throwOnError);
                }
                while (FindNextVolume(handle, name, 256));

                // FindNextVolume returning false is normal only with ERROR_NO_MORE_FILES; any
                // other error code is a real failure.
                int errorCode = Marshal.GetLastWin32Error();
                if (errorCode != ERROR_NO_MORE_FILES)
                {
                    throw new Win32Exception(errorCode);
                }
            }
            finally
            {
                FindVolumeClose(handle);
            }
        }

        /// <summary>
        /// Gets the logical drives.
        /// </summary>
        /// <value>
        /// The logical drives.
        /// </value>
        public IEnumerable<string> LogicalDrives => PathNames.Where(s => s.Length > 0);

        /// <summary>
        /// Types of drives.
        /// </summary>
        public DriveType DriveType => GetDriveType(Guid);

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String" /> that represents this instance.
        /// </returns>
        public override string ToString() => Guid;
    }
}
