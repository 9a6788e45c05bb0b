/*
 * Shows the shell's folder-selection dialog through a COM interface declared here, then copies the
 * chosen folder into the result properties. ShowDialog reads InputPath, Title, OkButtonLabel,
 * FileNameLabel and the virtual SetOptions hook before showing the dialog, then fills Result,
 * ResultPath and ResultName from the selected shell item. Each native failure either throws or
 * becomes a null return, depending on throwOnError.
 */
using System;
using System.Runtime.InteropServices;
using WindowsShell = callback.ZenteVan.Core.WindowsShell;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using ShellN;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Implements a dialog box to select a folder.
    /// </summary>
    public partial class FolderPicker
    {
        /// <summary>
        /// Set only after the user picks a folder; a cancelled or failed call does not clear it, so
        /// any earlier value stays.
        /// </summary>
        public virtual WindowsShell.Item Result { get; protected set; }

        /// <summary>
        /// Taken from the desktop-absolute parsing name, a path such as C:\Users\Name\Documents for
        /// file-system folders; it stays unchanged if that name cannot be fetched and throwOnError
        /// is false.
        /// </summary>
        public virtual string ResultPath { get; protected set; }

        public virtual string ResultName { get; protected set; }

        /// <summary>
        /// When not null or empty, ShowDialog opens the dialog in this folder; a path that cannot
        /// be parsed into a shell item makes the call throw or return null.
        /// </summary>
        public virtual string InputPath
        {
            get; set;
        }

        public virtual bool ForceFileSystem
        {
            get; set;
        }

        /// <summary>
        /// This and the two labels below are sent to the dialog only when not null, so null keeps
        /// the dialog's default text.
        /// </summary>
        public virtual string Title { get; set; }

        public virtual string OkButtonLabel { get; set; }

        public virtual string FileNameLabel { get; set; }

        /// <summary>
        /// Receives the options as an int with FOS_PICKFOLDERS already set and returns the set that
        /// ShowDialog applies; an override that calls this base keeps the ForceFileSystem bit, e.g.
        /// FOS_PICKFOLDERS becomes FOS_PICKFOLDERS | FOS_FORCEFILESYSTEM.
        /// </summary>
        protected virtual int SetOptions(int options)
        {
            // force filesystem items
            if (ForceFileSystem)
            {
                options |= (int)WindowsShell.FILEOPENDIALOGOPTIONS.FOS_FORCEFILESYSTEM;
            }
            return options;
        }

        /// <summary>
        /// Members follow the native method-table order, starting with Show, so each entry,
        /// placeholders included, fixes the slot of those after it; reordering one calls the wrong
        /// native method. PreserveSig hands back each HRESULT instead of throwing.
        /// </summary>
        [ComImport, Guid("42f85136-db7e-439c-85f1-e4075d135fc8"),
        InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IFileOpenDialog
        {
            [PreserveSig]
            HRESULT Show(IntPtr parent); // IModalWindow

            [PreserveSig]
            HRESULT SetFileTypes();  // not fully defined

            [PreserveSig]
            HRESULT SetFileTypeIndex(int iFileType);

            [PreserveSig]
            HRESULT GetFileTypeIndex(out int piFileType);

            [PreserveSig]
            HRESULT Advise();  // not fully defined

            [PreserveSig]
            HRESULT Unadvise();

            [PreserveSig]
            HRESULT SetOptions(WindowsShell.FILEOPENDIALOGOPTIONS fos);

            [PreserveSig]
            HRESULT GetOptions(out WindowsShell.FILEOPENDIALOGOPTIONS pfos);

            [PreserveSig]
            HRESULT SetDefaultFolder(IShellItem psi);

            [PreserveSig]
            HRESULT SetFolder(IShellItem psi);

            [PreserveSig]
            HRESULT GetFolder(out IShellItem ppsi);

            [PreserveSig]
            HRESULT GetCurrentSelection(out IShellItem ppsi);

            [PreserveSig]
            HRESULT SetFileName([MarshalAs(UnmanagedType.LPWStr)] string pszName);

            [PreserveSig]
            HRESULT GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);

            [PreserveSig]
            HRESULT SetTitle([MarshalAs(UnmanagedType.LPWStr)] string pszTitle);

            [PreserveSig]
            HRESULT SetOkButtonLabel([MarshalAs(UnmanagedType.LPWStr)] string pszText);

            [PreserveSig]
            HRESULT SetFileNameLabel([MarshalAs(UnmanagedType.LPWStr)] string pszLabel);

            [PreserveSig]
            HRESULT GetResult(out IShellItem ppsi);

            [PreserveSig]
            HRESULT AddPlace(IShellItem psi, int alignment);

            [PreserveSig]
            HRESULT SetDefaultExtension([MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);

            [PreserveSig]
            HRESULT Close(int hr);

            [PreserveSig]
            HRESULT SetClientGuid();  // not fully defined

            [PreserveSig]
            HRESULT ClearClientData();

            [PreserveSig]
            HRESULT SetFilter([MarshalAs(UnmanagedType.IUnknown)] object pFilter);

            [PreserveSig]
            HRESULT GetResults([MarshalAs(UnmanagedType.IUnknown)] out object ppenum);

            [PreserveSig]
            HRESULT GetSelectedItems([MarshalAs(UnmanagedType.IUnknown)] out object ppsai);
        }

        /// <summary>
        /// Passes a zero owner, so the overload below falls back to the main window or the desktop.
        /// </summary>
        public bool? ShowDialog(bool throwOnError = false)
        {
            return ShowDialog(IntPtr.Zero, throwOnError);
        }

        /// <summary>
        /// Shows the folder selection dialog.
        /// </summary>
        /// <param name="owner">The owner window handle.</param>
        /// <param name="throwOnError">Whether errors throw exceptions.</param>
        /// <returns>true if a folder was selected; otherwise null.</returns>
        public virtual bool? ShowDialog(IntPtr owner, bool throwOnError = false)
        {
            IFileOpenDialog frm = (IFileOpenDialog)new FileOpenDialog();

            if (!String.IsNullOrEmpty(InputPath))
            {
                // With throwOnError false, a nonzero result means the path did not parse, and null
                // is returned before anything is shown.
                if (ShellN.Extensions.SHCreateItemFromParsingName(InputPath,
                    null, typeof(IShellItem).GUID, out object si).ThrowOnError(throwOnError) != 0)
                    return null;

                frm.SetFolder((IShellItem)si);
            }

            // Folder picking is the base option; SetOptions may add bits before they are applied
            // in one call.
            WindowsShell.FILEOPENDIALOGOPTIONS options = WindowsShell.FILEOPENDIALOGOPTIONS.FOS_PICKFOLDERS;
            options = (WindowsShell.FILEOPENDIALOGOPTIONS)SetOptions((int)options);
            frm.SetOptions(options);
            if (Title != null)
            {
                frm.SetTitle(Title);
            }
            if (OkButtonLabel != null)
            {
                frm.SetOkButtonLabel(OkButtonLabel);
            }
            if (FileNameLabel != null)
            {
                // FileNameLabel is passed to SetFileNameLabel, which sets the text of the label
                // beside the name box.
                frm.SetFileNameLabel(FileNameLabel);
            }

            // The main window handle is zero when the process has no main window, so the desktop
            // window is the last fallback.
            if (owner == IntPtr.Zero)
            {
                owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                if (owner == IntPtr.Zero)
                {
                    owner = WindowsUtilities.GetDesktopWindow();
                }
            }
            HRESULT hr = frm.Show(owner);

            // Cancel is checked before ThrowOnError, so it returns null even when throwOnError is
            // true.
            if (hr == (HRESULT)HRESULTS.ERROR_CANCELLED)
                return null;

            if (hr.ThrowOnError(throwOnError) != 0) return null;

            // get the shell item
            if (frm.GetResult(out IShellItem si2).ThrowOnError(throwOnError) != 0)
            {
                return null;
            }
            // Result is set before the name lookups, so it is filled even if they fail.
            Result = WindowsShell.Item.FromNativeObject(si2, false);

            // display name "C:\Users\CodeProject\My Documents" string with slashes (good for filesystem items only)
            if (si2.GetDisplayName(WindowsShell.SIGDN.SIGDN_DESKTOPABSOLUTEPARSING, out string pszString).ThrowOnError(throwOnError) == 0)
            {
                ResultPath = pszString;
            }
            // Desktop Absolute Display Name
            if (si2.GetDisplayName(WindowsShell.SIGDN.SIGDN_DESKTOPABSOLUTEEDITING, out pszString).IsSuccess)
            {
                // The editing-name lookup is tested with IsSuccess, so its failure never throws.
                ResultName = pszString;
            }
            // True is returned once Result is set, whether or not either name lookup succeeded.
            return true;
        }
    }
}
