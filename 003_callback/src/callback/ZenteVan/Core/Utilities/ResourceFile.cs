/*
 * Opens a module as a data file and lists its resources, then lets callers edit, add or remove
 * entries and write the changes back through the Win32 resource-update API. The constructor walks
 * types, names and languages through three nested enumeration callbacks, creating one Resource per
 * language entry in _resources. Resource data is read on demand through LockData and LoadData
 * while the module handle is open. Commit applies removals first, then changed data, inside one
 * BeginUpdateResource/EndUpdateResource session. Dispose releases the module and the unmanaged
 * name and type strings of every resource.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;

namespace callback.ZenteVan.Core.Utilities
{
    internal sealed class ResourceFile : IDisposable
    {
        IntPtr _handle;
        /// <summary>
        /// Maps the file as a data file, so its resources can be read without running any of its
        /// code.
        /// </summary>
        const int LOAD_LIBRARY_AS_DATAFILE = 0x00000002;

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
        static extern IntPtr LoadLibraryEx(string lpFileName, IntPtr hFile, int dwFlags);

        [DllImport("kernel32")]
        static extern bool FreeLibrary(IntPtr hModule);

        [Flags]
        internal enum LR : int
        {
            LR_DEFAULTCOLOR = 0x00000000,
            LR_MONOCHROME = 0x00000001,
            LR_COLOR = 0x00000002,
            LR_COPYRETURNORG = 0x00000004,
            LR_COPYDELETEORG = 0x00000008,
            LR_LOADFROMFILE = 0x00000010,
            LR_LOADTRANSPARENT = 0x00000020,
            LR_DEFAULTSIZE = 0x00000040,
            LR_VGACOLOR = 0x00000080,
            LR_LOADMAP3DCOLORS = 0x00001000,
            LR_CREATEDIBSECTION = 0x00002000,
            LR_COPYFROMRESOURCE = 0x00004000,
            LR_SHARED = 0x00008000,
        }

        [DllImport("user32", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
        internal static extern IntPtr CreateIconFromResourceEx(IntPtr presbits, int dwResSize, bool fIcon, int dwVer, int cxDesired, int cyDesired, LR Flags);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
        static extern bool UpdateResource(IntPtr hUpdate, IntPtr lpType, IntPtr lpName, ushort wLanguage, byte[] lpData, int cbData);

        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr LoadResource(IntPtr hModule, IntPtr hResInfo);

        [DllImport("kernel32", SetLastError = true)]
        static extern IntPtr LockResource(IntPtr hResData);

        [DllImport("kernel32", SetLastError = true)]
        static extern int SizeofResource(IntPtr hModule, IntPtr hResInfo);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
        static extern IntPtr FindResourceEx(IntPtr hModule, string lpType, string lpName, ushort wLanguage);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
        static extern bool EnumResourceLanguagesEx(IntPtr hModule, IntPtr lpType, IntPtr lpName, EnumResLangsProc lpEnumFunc, IntPtr lParam, RESOURCE_ENUM dwFlags, int LangId);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
        static extern bool EnumResourceNamesEx(IntPtr hModule, IntPtr lpType, EnumResNamesProc lpEnumFunc, IntPtr lParam, RESOURCE_ENUM dwFlags, int LangId);

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
        static extern bool EnumResourceTypesEx(IntPtr hModule, EnumResTypesProc lpEnumFunc, IntPtr lParam, RESOURCE_ENUM dwFlags, int LangId);

        [Flags]
        private enum RESOURCE_ENUM : int
        {
            RESOURCE_ENUM_DEFAULT      = 0x00000000,
            RESOURCE_ENUM_LN           = 0x00000001,
            RESOURCE_ENUM_MUI          = 0x00000002,
            RESOURCE_ENUM_MUI_SYSTEM   = 0x00000004,
            RESOURCE_ENUM_VALIDATE     = 0x00000008,
            RESOURCE_ENUM_MODULE_EXACT = 0x00000016,
        }

        [DllImport("kernel32", SetLastError = true, CharSet = CharSet.Unicode, BestFitMapping = false)]
        static extern IntPtr BeginUpdateResource(string pFileName, bool bDeleteExistingResources);

        [DllImport("kernel32", SetLastError = true)]
        static extern bool EndUpdateResource(IntPtr hUpdate, bool fDiscard);

        private delegate bool EnumResLangsProc(IntPtr hModule, IntPtr lpType, IntPtr lpName, ushort wIDLanguage, IntPtr lParam);

        /// <summary>
        /// Innermost callback: each type, name and language triple reported by Windows becomes a
        /// Resource, with integer identifiers rendered as "#n" by NameToString. Returning true
        /// continues the enumeration.
        /// </summary>
        private bool EnumResLangs(IntPtr hModule, IntPtr lpType, IntPtr lpName, ushort wIDLanguage, IntPtr lParam)
        {
            var resource = CreateResource(NameToString(lpType), NameToString(lpName), wIDLanguage);
            _resources.Add(resource);
            return true;
        }

        private delegate bool EnumResNamesProc(IntPtr hModule, IntPtr lpType, IntPtr lpName, IntPtr lParam);

        private bool EnumResNames(IntPtr hModule, IntPtr lpType, IntPtr lpName, IntPtr lParam)
        {
            // A failure to list the languages of one name throws Win32Exception from inside this
            // callback.
            if (!EnumResourceLanguagesEx(hModule, lpType, lpName, EnumResLangs, IntPtr.Zero, RESOURCE_ENUM.RESOURCE_ENUM_DEFAULT, 0))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return true;
        }

        private delegate bool EnumResTypesProc(IntPtr hModule, IntPtr lpType, IntPtr lParam);

        bool EnumResTypes(IntPtr hModule, IntPtr lpType, IntPtr lParam)
        {
            if (!EnumResourceNamesEx(hModule, lpType, EnumResNames, IntPtr.Zero, RESOURCE_ENUM.RESOURCE_ENUM_DEFAULT, 0))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            return true;
        }

        public ResourceFile(string filePath, bool throwIfNoResources = false)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            FilePath = filePath;

            // A file that cannot be opened this way is reported as ZenteVanCoreException wrapping
            // the Win32 error.
            _handle = LoadLibraryEx(filePath, IntPtr.Zero, LOAD_LIBRARY_AS_DATAFILE);
            if (_handle == IntPtr.Zero)
            {
                throw new ZenteVanCoreException("SHB0038: Native proxy '" + filePath + "' is invalid.", new Win32Exception(Marshal.GetLastWin32Error()));
            }

            // A failed type enumeration is ignored unless throwIfNoResources is set.
            if (!EnumResourceTypesEx(_handle, EnumResTypes, IntPtr.Zero, RESOURCE_ENUM.RESOURCE_ENUM_DEFAULT, 0))
            {
                if (throwIfNoResources)
                {
                    throw new ZenteVanCoreException("SHB0039: Native proxy '" + filePath + "' has no available resources.", new Win32Exception(Marshal.GetLastWin32Error()));
                }
            }
        }

        public string FilePath { get; }

        readonly List<Resource> _resources = new List<Resource>();

        public IReadOnlyList<Resource> Resources
        {
            get
            {
                return _resources;
            }
        }

        public bool Commit()
        {
            // Snapshot of the resources whose Data was assigned different bytes; a newly added
            // resource is written only once its Data has been set.
            var changedResources = _resources.Where(r => r._dataChanged).ToArray();
            // With nothing to write, Commit returns false without touching the file.
            if (_removed.Count == 0 && changedResources.Length == 0)
            {
                return false;
            }

            IOUtilities.FileUnprotect(FilePath, true);

            // bDeleteExistingResources is false, so entries not named in this session stay in the
            // file.
            var handle = BeginUpdateResource(this.FilePath, false);
            if (handle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            try
            {
                foreach (var resource in _removed)
                {
                    // Null data with size 0 deletes the type, name and language entry.
                    var updated = UpdateResource(handle, resource.TypePtr, resource.NamePtr, resource.LangId, null, 0);

                    // The unmanaged strings are only needed for this call, so they are released
                    // before the result is checked, and a failure does not leave them allocated.
                    resource.FreePtrs();

                    if (!updated)
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }

                foreach (var resource in changedResources)
                {
                    // Writes the full new content under the same type, name and language,
                    // replacing any existing entry.
                    var updated = UpdateResource(handle, resource.TypePtr, resource.NamePtr, resource.LangId, resource.Data, resource.Data.Length);

                    resource.FreePtrs();

                    if (!updated)
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                }

                // Passing false commits all queued updates to the file in one step.
                if (!EndUpdateResource(handle, false))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                return true;
            }
            catch
            {
                // Any failure discards the whole session, so no queued update is written, and the
                // original exception is rethrown. If discarding itself fails, a Win32Exception
                // replaces the original exception.
                if (!EndUpdateResource(handle, true))
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }

                throw;
            }
        }

        public void Dispose()
        {
            if (_handle != IntPtr.Zero)
            {
                // Freeing the module invalidates pointers obtained through LockData.
                FreeLibrary(_handle);
                _handle = IntPtr.Zero;
            }

            // Removed resources are disposed too, since they may still hold unmanaged name or type
            // strings.
            foreach (var resource in _removed)
            {
                resource.Dispose();
            }

            foreach (var resource in _resources)
            {
                resource.Dispose();
            }
        }

        private readonly List<Resource> _removed = new List<Resource>();

        private IntPtr CheckDisposed()
        {
            return _handle;
        }

        /// <summary>
        /// Follows the Win32 chain FindResourceEx, SizeofResource, LoadResource and LockResource,
        /// throwing Win32Exception at the first failure; a zero size is treated as a failure too.
        /// Type and Name are passed as strings, and Windows reads a leading "#" followed by digits
        /// as an integer identifier.
        /// </summary>
        internal IntPtr LockData(Resource resource, out int size)
        {
            var resInfo = FindResourceEx(CheckDisposed(), resource.Type, resource.Name, resource.LangId);
            if (resInfo == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            size = SizeofResource(CheckDisposed(), resInfo);
            if (size == 0)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            var resData = LoadResource(CheckDisposed(), resInfo);
            if (resData == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            var resPtr = LockResource(resData);
            if (resPtr == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            return resPtr;
        }

        internal byte[] LoadData(Resource resource)
        {
            var resPtr = LockData(resource, out var size);

            var bytes = new byte[size];
            // Copies out of the mapped module, so the bytes stay valid after the module handle is
            // freed.
            Marshal.Copy(resPtr, bytes, 0, bytes.Length);

            return bytes;
        }

        Resource CreateResource(string type, string name, ushort langId)
        {
            // String-table resources get the StringResource subclass; every other type uses the
            // plain Resource.
            if (Resource.GetResourceType(type) == ResourceType.RT_STRING)
            {
                return new StringResource(this, type, name, langId);
            }

            return new Resource(this, type, name, langId);
        }

        public Resource AddResource(string type, string name, ushort langId)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            var resource = this.CreateResource(type, name, langId);

            _resources.Add(resource);

            return resource;
        }

        public bool RemoveResource(Resource resource)
        {
            if (resource == null)
            {
                throw new ArgumentNullException(nameof(resource));
            }

            // A resource not in the list, including one already removed, returns false and is not
            // queued twice.
            if (!_resources.Remove(resource))
            {
                return false;
            }

            _removed.Add(resource);

            return true;
        }

        static string NameToString(IntPtr name)
        {
            // Values below 0x10000 are integer identifiers rather than string pointers (the
            // IS_INTRESOURCE rule), so a pointer value of 3 becomes "#3".
            if (name.ToInt64() >> 16 == 0)
            {
                return "#" + name.ToString();
            }

            // Otherwise the pointer addresses a null-terminated name string, read with the
            // platform's default character set, which is UTF-16 on Windows.
            return Marshal.PtrToStringAuto(name);
        }
    }
}
