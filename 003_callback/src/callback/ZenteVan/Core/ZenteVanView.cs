/*
 * Finds the live shell view that shows a given folder and is tied to a context cookie, then wraps
 * that view with the cookie. GetFromContextAsync checks its arguments and then runs the search
 * through TaskUtilities.EnsureSTAThreadTask. GetView copies the ID list to native memory and scans
 * the open shell windows. For each one it compares the active view's folder PIDL, then the view's
 * stored cookie or window handle, against the cookie. If nothing matches, it can fall back to
 * dialog windows matched by folder class ID and process ID; otherwise it returns null.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading.Tasks;

using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core
{
    public sealed class ZenteVanView : WindowsShell.View
    {
        private ZenteVanView(
            ShellN.IShellView view,
            ShellN.IShellBrowser browser,
            long cookie)
            : base(view, browser) =>
            this.Cookie = cookie;

        public long Cookie { get; }

        /// <summary>
        /// Wraps the ID list for the pointer overload. The native copy only has to last for the
        /// search, and the using block disposes it when GetView returns.
        /// </summary>
        private static ZenteVanView GetView(ShellItemIdList idList, long contextCookie, Guid? folderId, int processId)
        {
            using (var pidlPtr = new ShellN.ComMemory(idList.CopyToPointer(), 0))
            {
                return GetView(pidlPtr.Pointer, contextCookie, folderId, processId);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private struct SearchContext
        {
            public long contextCookie;
        }

        private static ZenteVanView GetView(IntPtr folderPidl, long contextCookie, Guid? folderId, int processId)
        {
            // A candidate value matches when it equals the cookie. It also matches when
            // IsParentWindow holds with the two values taken as window handles, in either order.
            bool match(long hwnd) =>
                contextCookie.Equals(hwnd) ||
                    WindowsUtilities.IsParentWindow(new IntPtr(contextCookie), new IntPtr(hwnd)) ||
                    WindowsUtilities.IsParentWindow(new IntPtr(hwnd), new IntPtr(contextCookie));

            // Zero means there is no context, so no COM objects are created.
            if (contextCookie == 0)
            {
                return null;
            }
            else
            {
                dynamic ShellApplication = DynamicComObject.Create(WindowsShell.View.CLSID_ShellWindows, true);

                // 1. Search for a shell view matching a cookie (or hwnd).
                dynamic count = ShellApplication.Count;

                // Count comes back dynamic from the COM Count property, so this comparison is
                // resolved at run time.
                for (int i = 0; i < count; i++)
                {
                    DynamicComObject window = (DynamicComObject)ShellApplication.Item(i);

                    if (window != null)
                    {
                        var storage = (ShellN.IServiceProvider)window.NativeObject;

                        if (storage != null)
                        {
                            // Each shell window is asked for its top-level browser, whose active
                            // view supplies the folder to compare.
                            storage.QueryService(ShellN.Extensions.SID_STopLevelBrowser,
                                typeof(ShellN.IShellBrowser).GUID, out object browserObj);
                            var browser = browserObj as ShellN.IShellBrowser;

                            if (browser != null)
                            {
                                browser.QueryActiveShellView(out ShellN.IShellView view);

                                if (view != null)
                                {
                                    var folderView = view as ShellN.IFolderView;

                                    if (folderView != null)
                                    {
                                        folderView.GetFolder(typeof(ShellN.IShellFolder).GUID, out object folderObj);
                                        var folder = folderObj as ShellN.IShellFolder;

                                        if (folder != null)
                                        {
                                            var persistFolder = folder as ShellN.IPersistFolder2;

                                            if (persistFolder != null)
                                            {
                                                // GetCurFolder hands back a PIDL that the caller
                                                // must free. The finally frees it on both the
                                                // mismatch continue and the fall-through path,
                                                // because finally runs before continue leaves the
                                                // loop body.
                                                persistFolder.GetCurFolder(out IntPtr pidlPtr);

                                                if (pidlPtr != IntPtr.Zero)
                                                {
                                                    try
                                                    {
                                                        if (!ShellN.Extensions.ILIsEqual(pidlPtr, folderPidl))
                                                        {
                                                            // Do not continue if PIDL mismatch.
                                                            continue;
                                                        }
                                                    }
                                                    finally
                                                    {
                                                        Marshal.FreeCoTaskMem(pidlPtr);
                                                    }

                                                    var propertyStore = folder as ShellN.IPropertyStore;

                                                    if (propertyStore != null)
                                                    {
                                                        // Zero is the default passed here and is treated as
                                                        // no cookie, so match is skipped for it.
                                                        long retrievedCookie = ShellN.Extensions.GetValue<long>(propertyStore, PropertyStore.Cookie, 0L);

                                                        if (retrievedCookie != 0 && match(retrievedCookie))
                                                        {
                                                            // The wrapper keeps the caller's contextCookie, not
                                                            // the value read from the store.
                                                            return new ZenteVanView(view, browser, contextCookie);
                                                        }

                                                        // If a match isn't found through a cookie, check a window handle.

                                                        long retrievedWindowHandle = ShellN.Extensions.GetValue<long>(propertyStore, PropertyStore.ViewHwnd, 0L);

                                                        // The handle check is skipped when the handle equals
                                                        // the retrieved cookie, because match already failed
                                                        // for that value. For example, a cookie of 0x1A2B
                                                        // and a handle of 0x1A2B get no second test.
                                                        if (retrievedWindowHandle != 0 &&
                                                            retrievedWindowHandle != retrievedCookie && match(retrievedWindowHandle))
                                                        {
                                                            return new ZenteVanView(view, browser, contextCookie);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // 2. Fall back to matching the folder through a dialog.
                if (processId != 0 && folderId.HasValue)
                {
                    // The fallback runs only when both a process ID and a folder class ID were
                    // supplied. A dialog matches when its folder's ClassId equals folderId and it
                    // belongs to that process. It is then wrapped without a browser.
                    foreach (WindowsShell.View dialog in WindowsShell.View.DialogWindows)
                    {
                        WindowsShell.Folder current = dialog.Folder;

                        if (current != null)
                        {
                            if (current.ClassId.HasValue && dialog.ProcessId == processId)
                            {
                                if (folderId.Value.Equals(current.ClassId.Value))
                                {
                                    return new ZenteVanView(dialog._view, null, contextCookie);
                                }
                            }
                        }
                    }
                }

                // Null when neither the shell windows nor the dialogs produced a match.
                return null;
            }
        }

        /// <summary>
        /// A null idList throws before any task is created. A zero contextCookie returns an
        /// already-completed task with a null result. Otherwise the search runs inside the delegate
        /// given to EnsureSTAThreadTask.
        /// </summary>
        public static Task<ZenteVanView> GetFromContextAsync(
            ShellItemIdList idList, long contextCookie, Guid? folderId = null, int processId = 0)
        {
            if (idList is null)
            {
                throw new ArgumentNullException(nameof(idList));
            }

            if (contextCookie == 0)
            {
                return Task.FromResult<ZenteVanView>(null);
            }
            else
            {
                return TaskUtilities.EnsureSTAThreadTask(() => GetView(idList, contextCookie, folderId, processId));
            }
        }
    }
}
