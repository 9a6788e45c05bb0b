using System;
using System.IO;
using System.Runtime.InteropServices;
using ShellN;

namespace callback.ZenteVan.Core.Utilities
{
#pragma warning disable CA1060
    /// <summary>
    ///     Provides access to Shell Folder Custom Settings.
    /// </summary>
    public sealed class ShellFolderCustomSettings
    {
        #region internal

        /// <summary>
        /// Field order and types follow the native SHFOLDERCUSTOMSETTINGS layout; reordering or
        /// retyping any field shifts every later offset the shell reads or writes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFOLDERCUSTOMSETTINGS
        {
            public int dwSize;
            public FCSM dwMask;
            public nint pvid;
            public string pszWebViewTemplate;
            public int cchWebViewTemplate;
            public string pszWebViewTemplateVersion;
            public string pszInfoTip;
            public int cchInfoTip;
            public nint pclsid;
            public FCSF dwFlags;
            public string pszIconFile;
            public int cchIconFile;
            public int iIconIndex;
            public string pszLogo;
            public int cchLogo;
        }

        #region SHGetSetFolderCustomSettings

        [Flags]
        private enum FCS
        {
            FCS_READ = 0x00000001,
            FCS_FORCEWRITE = 0x00000002,
            FCS_WRITE = 0x00000003
        }

        [Flags]
        private enum FCSF
        {
            FCS_FLAG_DRAGDROP = 0x00000002
        }

        private enum FCSM
        {
            FCSM_VIEWID = 0x00000001,
            FCSM_WEBVIEWTEMPLATE = 0x00000002,
            FCSM_INFOTIP = 0x00000004,
            FCSM_CLSID = 0x00000008,
            FCSM_ICONFILE = 0x00000010,
            FCSM_LOGO = 0x00000020,
            FCSM_FLAGS = 0x00000040,
            FCSM_UNKNOWN = 0x000000080
        }

        [DllImport("shell32", SetLastError = false, CharSet = CharSet.Unicode)]
        private static extern HRESULT SHGetSetFolderCustomSettings(ref SHFOLDERCUSTOMSETTINGS pfcs, string pszPath,
            FCS dwReadWrite);

        #endregion

        #endregion

        #region Fields

        private string? _infoTip;
        private Guid _clsid;
        private string? _iconFile;
        private int _iconIndex;
        private string? _logo;

        private FCSM _mask;

        #endregion

        #region Methods

        /// <summary>
        ///     Removes custom settings on a shell folder.
        /// </summary>
        /// <param name="path">Path to folder.</param>
        /// <param name="throwOnError">Throws an exception if the function fails.</param>
        /// <returns>0 (NOERROR) if settings were removed.</returns>
        /// <exception cref="ArgumentNullException">path is <see langword="null" />.</exception>
        /// <exception cref="Win32Exception">Removing custom settings failed.</exception>
        public static int Remove(string path, bool throwOnError = true)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));
            // A path that is not a directory counts as success, returning 0 without touching
            // anything.
            if (!IOUtilities.PathIsDirectory(path)) return 0;

            // Removing the system-folder attribute comes first; on a failing HRESULT desktop.ini
            // is left in place and the error is returned.
            var hr = IOUtilities.PathUnmakeSystemFolder(path, throwOnError);
            if (hr != 0)
                return hr;

            // desktop.ini holds the custom settings, so deleting it removes them; the result of
            // the delete is not checked.
            IOUtilities.FileDelete(Path.Combine(path, "desktop.ini"), throwOnError, true);
            return 0;
        }

        /// <summary>
        ///     Retrieves custom settings from a shell folder.
        /// </summary>
        /// <param name="path">Path to folder.</param>
        /// <param name="throwOnError">Throws an exception if the function fails.</param>
        /// <returns>Custom folder settings.</returns>
        /// <exception cref="ArgumentNullException">path is <see langword="null" />.</exception>
        /// <exception cref="Win32Exception">Retrieving custom settings failed.</exception>
        public static ShellFolderCustomSettings? Get(string path, bool throwOnError = true)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            var settings = new SHFOLDERCUSTOMSETTINGS();
            // The shell checks dwSize against the structure it expects, so this must be the
            // marshaled size, not a hand-computed one.
            settings.dwSize = Marshal.SizeOf<SHFOLDERCUSTOMSETTINGS>();
            // The shell writes the 16-byte class id into this block; it is freed in the finally
            // block whether or not the call succeeds.
            settings.pclsid = Marshal.AllocCoTaskMem(16);
            Marshal.Copy(new byte[16], 0, settings.pclsid, 16);
            // Preallocated 1024-character buffers give the shell room to copy the strings into;
            // each cch field passes that capacity.
            settings.pszIconFile = new string('\0', 1024);
            settings.cchIconFile = settings.pszIconFile.Length;
            settings.pszInfoTip = new string('\0', 1024);
            settings.cchInfoTip = settings.pszInfoTip.Length;
            settings.pszLogo = new string('\0', 1024);
            settings.cchLogo = settings.pszLogo.Length;
            // The mask asks for every field; the shell's returned mask is kept and decides which
            // values the constructor copies.
            settings.dwMask = FCSM.FCSM_INFOTIP | FCSM.FCSM_CLSID | FCSM.FCSM_ICONFILE | FCSM.FCSM_VIEWID |
                              FCSM.FCSM_WEBVIEWTEMPLATE | FCSM.FCSM_FLAGS | FCSM.FCSM_LOGO;
            try
            {
                // With throwOnError false, a failing HRESULT comes back here and the method
                // returns null instead of throwing.
                var hr = SHGetSetFolderCustomSettings(ref settings, path, FCS.FCS_READ).ThrowOnError(throwOnError);
                if (hr != 0)
                    return null;

                return new ShellFolderCustomSettings(ref settings);
            }
            finally
            {
                // Freed here rather than in the constructor because the Guid has already been
                // copied out into a managed value.
                if (settings.pclsid != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(settings.pclsid);
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ShellFolderCustomSettings" /> class.
        /// </summary>
        public ShellFolderCustomSettings()
        {
        }

        private ShellFolderCustomSettings(ref SHFOLDERCUSTOMSETTINGS settings)
        {
            _mask = settings.dwMask;
            // The class id is read only when the shell reports it and the buffer exists, so _clsid
            // stays Guid.Empty otherwise.
            if (settings.dwMask.HasFlag(FCSM.FCSM_CLSID) && settings.pclsid != IntPtr.Zero)
            {
                var raw = new byte[16];
                Marshal.Copy(settings.pclsid, raw, 0, 16);
                _clsid = new Guid(raw);
                // An all-zero block means the folder has no class id, so Set writes none back.
                if (_clsid == Guid.Empty)
                    _mask &= ~FCSM.FCSM_CLSID;
            }

            if (settings.dwMask.HasFlag(FCSM.FCSM_ICONFILE))
            {
                // These strings are the preallocated buffers as marshaled back, so their content
                // depends on how the marshaler trims the trailing nulls.
                _iconFile = settings.pszIconFile;
                _iconIndex = settings.iIconIndex;
            }

            if (settings.dwMask.HasFlag(FCSM.FCSM_INFOTIP))
            {
                _infoTip = settings.pszInfoTip;
            }

            if (settings.dwMask.HasFlag(FCSM.FCSM_LOGO))
            {
                _logo = settings.pszLogo;
            }
        }

        /// <summary>
        ///     InfoTip of a shell folder.
        /// </summary>
        /// <value>Shell folder InfoTip.</value>
        public string? InfoTip
        {
            get => _infoTip;
            set
            {
                if (_infoTip == value)
                    return;

                _infoTip = value;
                // Setting a property adds its flag to the mask, so Set writes only fields changed
                // here or reported by Get.
                _mask |= FCSM.FCSM_INFOTIP;
            }
        }

        /// <summary>
        ///     CLSID of a shell folder.
        /// </summary>
        /// <value>Shell folder CLSID.</value>
        public Guid Clsid
        {
            get => _clsid;
            set
            {
                if (_clsid == value)
                    return;

                _clsid = value;
                _mask |= FCSM.FCSM_CLSID;
            }
        }

        /// <summary>
        ///     Icon file of a shell folder.
        /// </summary>
        /// <value>Shell folder icon file.</value>
        public string? IconFile
        {
            get => _iconFile;
            set
            {
                if (_iconFile == value)
                    return;

                _iconFile = value;
                _mask |= FCSM.FCSM_ICONFILE;
            }
        }

        /// <summary>
        ///     Icon index of a shell folder.
        /// </summary>
        /// <value>Shell folder icon index.</value>
        public int IconIndex
        {
            get => _iconIndex;
            set
            {
                if (_iconIndex == value)
                    return;

                _iconIndex = value;
                // Index and file share one mask bit, so changing only the index also writes the
                // icon file, even when that is null.
                _mask |= FCSM.FCSM_ICONFILE;
            }
        }

        /// <summary>
        ///     Logo of a shell folder.
        /// </summary>
        /// <value>Shell folder logo.</value>
        public string? Logo
        {
            get => _logo;
            set
            {
                if (_logo == value)
                    return;

                _logo = value;
                _mask |= FCSM.FCSM_LOGO;
            }
        }

        /// <summary>
        ///     Writes a shell folder's <see cref="ShellFolderCustomSettings" />.
        /// </summary>
        /// <param name="path">Path to folder.</param>
        /// <param name="forceWrite">Forces the write to disk.</param>
        /// <param name="throwOnError">Throws an exception if the function fails.</param>
        /// <returns>0 (NOERROR) if settings were written.</returns>
        /// <exception cref="ArgumentNullException">path is <see langword="null" />.</exception>
        /// <exception cref="Win32Exception">Setting shell folder custom settings failed.</exception>
        public int Set(string path, bool forceWrite = false, bool throwOnError = true)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            var settings = new SHFOLDERCUSTOMSETTINGS();
            // Fields whose flag is absent stay at their defaults and the shell ignores them.
            settings.dwMask = _mask & (FCSM.FCSM_INFOTIP | FCSM.FCSM_CLSID | FCSM.FCSM_ICONFILE | FCSM.FCSM_LOGO);

            if (_mask.HasFlag(FCSM.FCSM_CLSID))
            {
                settings.pclsid = Marshal.AllocCoTaskMem(16);
                // ToByteArray gives the 16-byte GUID layout the shell expects, matching the
                // Guid(byte[]) read in the constructor.
                Marshal.Copy(_clsid.ToByteArray(), 0, settings.pclsid, 16);
            }

            if (_mask.HasFlag(FCSM.FCSM_ICONFILE))
            {
                settings.pszIconFile = _iconFile!;
                // A null string maps to length 0, so clearing a property sends an empty value with
                // its flag still set.
                settings.cchIconFile = _iconFile?.Length ?? 0;
                settings.iIconIndex = _iconIndex;
            }

            if (_mask.HasFlag(FCSM.FCSM_INFOTIP))
            {
                settings.pszInfoTip = _infoTip!;
                settings.cchInfoTip = _infoTip?.Length ?? 0;
            }

            if (_mask.HasFlag(FCSM.FCSM_LOGO))
            {
                settings.pszLogo = _logo!;
                settings.cchLogo = _logo?.Length ?? 0;
            }

            // FCS_WRITE and FCS_FORCEWRITE are passed as distinct values, chosen by forceWrite.
            var options = forceWrite ? FCS.FCS_FORCEWRITE : FCS.FCS_WRITE;
            try
            {
                var hr = SHGetSetFolderCustomSettings(ref settings, path, options);
                return hr.ThrowOnError(throwOnError);
            }
            finally
            {
                if (settings.pclsid != IntPtr.Zero)
                    Marshal.FreeCoTaskMem(settings.pclsid);
            }
        }

        #endregion
    }

#pragma warning restore CA1060
}
