using System;
using System.Diagnostics;
using System.IO;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// The local file system as seen through the Windows cloud files (on-demand) filter.
    /// </summary>
    public class OnDemandLocalFileSystem
    {
        /// <summary>
        /// Gets the file version of the cloud files filter driver (cldflt.sys), or null when it is
        /// not installed.
        /// </summary>
        public static Version FilterDriverVersion
        {
            get
            {
                var path = Path.Combine(Environment.SystemDirectory, "drivers", "cldflt.sys");
                if (!File.Exists(path))
                    return null;

                var info = FileVersionInfo.GetVersionInfo(path);
                return new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
            }
        }
    }
}
