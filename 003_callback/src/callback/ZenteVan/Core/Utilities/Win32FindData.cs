using System;
using System.Collections.Generic;
using System.IO;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// An entry found while walking a directory.
    /// </summary>
    public sealed class Win32FindData
    {
        private Win32FindData(string fullName)
        {
            FullName = fullName;
        }

        /// <summary>
        /// Gets the full path of the entry.
        /// </summary>
        public string FullName { get; }

        /// <summary>
        /// Enumerates the files and directories in a directory; with
        /// <see cref="Win32FindDataEnumerateOptions.Recursive"/> also those below it, breadth first
        /// unless <see cref="Win32FindDataEnumerateOptions.DepthFirst"/> is set. With
        /// <paramref name="throwOnError"/> false, a directory that cannot be read yields nothing.
        /// </summary>
        public static IEnumerable<Win32FindData> EnumerateFileSystemEntries(string directoryPath, Win32FindDataEnumerateOptions options, bool throwOnError = true)
        {
            if (directoryPath == null)
                throw new ArgumentNullException(nameof(directoryPath));

            var pending = new LinkedList<string>();
            pending.AddFirst(directoryPath);
            while (pending.Count > 0)
            {
                var directory = pending.First.Value;
                pending.RemoveFirst();

                string[] entries;
                try
                {
                    entries = Directory.GetFileSystemEntries(directory);
                }
                catch (Exception e) when (!throwOnError && (e is IOException || e is UnauthorizedAccessException))
                {
                    continue;
                }

                var subDirectories = new List<string>();
                foreach (var entry in entries)
                {
                    yield return new Win32FindData(entry);
                    if (options.HasFlag(Win32FindDataEnumerateOptions.Recursive) && Directory.Exists(entry))
                        subDirectories.Add(entry);
                }

                if (options.HasFlag(Win32FindDataEnumerateOptions.DepthFirst))
                {
                    for (var i = subDirectories.Count - 1; i >= 0; i--)
                        pending.AddFirst(subDirectories[i]);
                }
                else
                {
                    foreach (var subDirectory in subDirectories)
                        pending.AddLast(subDirectory);
                }
            }
        }
    }
}
