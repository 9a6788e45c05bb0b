/*
 * Holds mutable server settings: logger, native library path and proxy, IPC format, client
 * impersonation and duplicate-endpoint handling. It also derives cache locations from
 * LocalCacheDirectoryPath. The web file cache and extracted assembly resources both sit under that
 * directory. Both are computed from it on every call, so changing the path affects only later
 * calls.
 */
using callback.ZenteVan.Core.Client;
using callback.ZenteVan.Core.Utilities;
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// Configuration for serveur.
    /// </summary>
    public class ShellFolderConfiguration
    {
        public ShellFolderConfiguration()
        {
            // Both flags start as true, so callers must set them false to turn the behaviour off.
            ImpersonateClient = true;
            ThrowOnDuplicateEndPoint = true;
        }

        public virtual string BuildConfiguration { get; set; }

        public virtual ILogger Logger { get; set; }

        public virtual string NativeDllPath { get; set; }

        public virtual NativeProxy NativeProxy { get; set; }

        public virtual string IpcFormat { get; set; }

        public virtual bool ImpersonateClient { get; set; }

        public virtual bool ThrowOnDuplicateEndPoint { get; set; }

        string _localCacheDirectoryPath = null;
        public virtual string LocalCacheDirectoryPath
        {
            // Unset or null falls back to LocalApplicationData\OBSARIO Shell\cache, computed on each
            // read rather than stored.
            get { return this._localCacheDirectoryPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OBSARIO Shell", "cache"); }
            set { this._localCacheDirectoryPath = value; }
        }

        public virtual WebFileCache GetDefaultWebFileCache()
        {
            // Each call builds a new cache in the "web" subfolder and hands it whatever Logger is
            // set at that moment.
            return new WebFileCache(Path.Combine(this.LocalCacheDirectoryPath, "web")) { Logger = Logger };
        }

        public  string ExtractAssemblyResource(string name)
        {
            // Assembly.GetCallingAssembly targets the assembly that called this overload, and
            // refresh is passed as false.
            return ExtractAssemblyResource(Assembly.GetCallingAssembly(), name, false);
        }

        public virtual string ExtractAssemblyResource(Assembly assembly, string name, bool refresh = false)
        {
            return IOUtilities.ExtractAssemblyResource(assembly, this.LocalCacheDirectoryPath, name, refresh);
        }
    }
}
