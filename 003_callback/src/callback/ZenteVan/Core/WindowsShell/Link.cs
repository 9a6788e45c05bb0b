namespace callback.ZenteVan.Core.WindowsShell
{
    using System;
    using System.Runtime.InteropServices;

    using ShellN;

    /// <summary>
    /// A shell link (shortcut), wrapping the native shell link object.
    /// </summary>
    public class Link
    {
        /// <summary>
        /// The ShellLink coclass (CLSID_ShellLink).
        /// </summary>
        [ComImport]
        [Guid("00021401-0000-0000-C000-000000000046")]
        private class ShellLinkClass
        {
        }

        /// <summary>Initializes a new instance of the <see cref="Link"/> class.</summary>
        /// <param name="nativeObject">The native link object (FolderShortcut hands its own); nothing
        /// in this library reads it back, so it is not kept.</param>
        public Link(object nativeObject = null)
        {
        }

        /// <summary>Loads a shortcut from the given path.</summary>
        /// <param name="path">The path to the shortcut.</param>
        /// <param name="throwOnError">True to throw when the file cannot be loaded as a link.</param>
        /// <returns>A new <see cref="Link"/>; null for a null path, or for a file that is not a
        /// link when <paramref name="throwOnError"/> is false.</returns>
        public static Link Load(string path, bool throwOnError = false)
        {
            if (path == null)
                return null;

            var file = (IPersistFile)new ShellLinkClass();
            if (file.Load(path, STGM.STGM_DIRECT).ThrowOnError(throwOnError) != 0)
                return null;

            return new Link();
        }
    }
}
