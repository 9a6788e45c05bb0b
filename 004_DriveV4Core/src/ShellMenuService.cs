/*
 * Adds a context-menu entry with Protect and Unprotect sub-entries for files on the mounted drive.
 * It turns that entry on or off as the drive's mount state changes. The constructor subscribes to
 * IsMounted, and Install must then be called to register the entries and store the MenuItem
 * handles that both event handlers rely on. On each right-click, OnUpdateMenu decides whether to
 * show the entry, and which sub-entry, from the node's type, location, protection and permissions.
 * OnInvokeMenu passes the chosen verb on to the file system, and Dispose unsubscribes and tears
 * the menu down.
 */
using callback.ZenteVan;
using R3;
namespace DriveV4.Core;

public class ShellMenuService : IDisposable
{
    private readonly Drive _drive;
    private readonly IFileSystem _fileSystem;
    private readonly ILogContextFactory _logContextFactory;
    private readonly ITokenService _tokenService;

    private readonly ShellMenu _shellMenu =
        new("YOUR_ZENTEVAN_RUNTIME_LICENSE");

    /// <summary>
    /// These stay null until Install runs, and OnUpdateMenu checks all three before touching them.
    /// </summary>
    private MenuItem? _menu1 = null;
    private MenuItem? _menu2 = null;
    private MenuItem? _top = null;
    private readonly IDisposable _mountSubscription;

    public ShellMenuService(Drive drive, IFileSystem fileSystem, ITokenService tokenService, ILogContextFactory logContextFactory)
    {
        this._drive = drive;
        this._fileSystem = fileSystem;
        this._tokenService = tokenService;
        this._logContextFactory = logContextFactory;

        // pushCurrentValueOnSubscribe makes the menu match the current mount state at once, not only after
        // the next change.
        _mountSubscription = drive.ObservePropertyChanged(x => x.IsMounted, pushCurrentValueOnSubscribe: true).Subscribe(x =>
        {
            if (x)
                _shellMenu.Activate();
            else
                _shellMenu.Deactivate();
        });
    }

    public void Dispose()
    {
        // Stopped first so that a late mount change cannot reactivate the menu while it is being
        // torn down.
        _mountSubscription.Dispose();
        // Teardown errors are swallowed, so this block never makes Dispose throw.
        try
        {
            _shellMenu.OnUpdateMenu -= ShellMenu_OnUpdateMenu;
            _shellMenu.OnInvokeMenu -= ShellMenu_OnInvokeMenu;
            _shellMenu.UnregisterMenuItem("SecureSambaDrive::Protect");
            _shellMenu.UnregisterMenuItem("SecureSambaDrive::Unprotect");
            _shellMenu.UnregisterMenuItem("SecureSambaDrive");
            _shellMenu.Uninstall();
            _shellMenu.Dispose();
        }
        catch
        {
        }
    }

    public void Install(string icon)
    {
        _shellMenu.Config("ThrowOnDuplicateEndpoint=false");
        _shellMenu.OnUpdateMenu += ShellMenu_OnUpdateMenu;
        _shellMenu.OnInvokeMenu += ShellMenu_OnInvokeMenu;
        _shellMenu.Install();
        _shellMenu.RegisterMenuItem("SecureSambaDrive");
        _shellMenu.RegisterMenuItem("SecureSambaDrive::Protect");
        _shellMenu.RegisterMenuItem("SecureSambaDrive::Unprotect");
        _shellMenu.Initialize();
        // Indexes 0, 1 and 2 are read as the top entry, Protect and Unprotect, matching the
        // registration order above, and MenuItems is read only after Initialize.
        this._top = _shellMenu.MenuItems[0];
        _top.Caption = "SecureSambaDrive";
        _top.Enabled = true;
        _top.Visible = true;
        _top.Icon = icon;

        this._menu1 = _shellMenu.MenuItems[1];
        _menu1.Caption = "ファイルを保護する";
        // Protect starts shown but disabled and Unprotect starts hidden, and OnUpdateMenu sets the
        // real state for each selection.
        _menu1.Enabled = false;
        _menu1.Visible = true;

        this._menu2 = _shellMenu.MenuItems[2];
        _menu2.Caption = "ファイルの保護を解除する";
        _menu2.Enabled = true;
        _menu2.Visible = false;
    }

    private void ShellMenu_OnUpdateMenu(object sender, ShellMenuUpdateMenuEventArgs e)
    {
        using var context = _logContextFactory.Create(nameof(ShellMenuService) + ":" + nameof(ShellMenu_OnUpdateMenu));

        // Install has not run yet, so there are no items to change.
        if (this._top == null || this._menu1 == null || this._menu2 == null)
        {
            context.Builder.LogMessage("Not initialized.");
            return;
        }

        // Only selected items on this drive count, and exactly one must remain, so selecting zero
        // or several files hides the whole menu.
        var items = _shellMenu.SelectedItems.AsQueryable().Where(x => x != null && x.FileName.StartsWith(_drive.DriveLetter)).ToArray();
        if (items.Length != 1)
        {
            context.Builder.LogMessage($"Hide: Item count={items.Length}");
            this._top.Visible = false;
            return;
        }

        // Removing the drive letter turns the shell path into the file-system path that TryGetNode
        // expects, and a failed lookup leaves node null.
        _fileSystem.TryGetNode(items[0].FileName.Replace(_drive.DriveLetter, String.Empty), out var node, false);
        if (node == null)
        {
            context.Builder.LogMessage("Hide: Node not found");
            this._top.Visible = false;
            return;
        }

        context.Builder.LogMessage(node.FullPath ?? "");

        if (node == null || node.NodeType != NodeType.File)
        {
            context.Builder.LogMessage($"Hide: NodeType={node.NodeType}");
            this._top.Visible = false;
            return;
        }

        // Only files under the shared folder get the menu.
        if (node.FullPath.StartsWith(@"\共有フォルダ") == false)
        {
            context.Builder.LogMessage("Hide: Not shared folder");
            this._top.Visible = false;
            return;
        }

        // An unprotected file offers Protect to users with admin or edit permission. A protected
        // file offers Unprotect to the user who protected it or to an admin, and everyone else
        // gets no menu.
        if (node.FileProtected == null)
        {
            context.Builder.LogMessage("Not protected");
            if (node.AdminPermission || node.EditPermission)
            {
                context.Builder.LogMessage("Show: Protected menu");
                this._top.Visible = true;
                this._menu1.Visible = true;
                this._menu2.Visible = false;
                this._menu1.Enabled = true;
            }
            else
            {
                context.Builder.LogMessage("Hide: No permissions");
                this._top.Visible = false;
            }
        }
        else
        {
            context.Builder.LogMessage("Protected");
            if (node.FileProtected.UserId == _tokenService.Token.UserId || node.AdminPermission)
            {
                context.Builder.LogMessage("Show: Release menu");
                this._top.Visible = true;
                this._menu1.Visible = false;
                this._menu2.Visible = true;
                this._menu2.Enabled = true;
            }
            else
            {
                context.Builder.LogMessage("Hide: No permissions");
                this._top.Visible = false;
            }
        }
    }

    private async void ShellMenu_OnInvokeMenu(object sender, ShellMenuInvokeMenuEventArgs e)
    {
        using var context = _logContextFactory.Create(nameof(ShellMenuService) + ":" + nameof(ShellMenu_OnInvokeMenu));

        // Only the first selected item is acted on.
        var items = _shellMenu.SelectedItems.FirstOrDefault();
        if (items == null)
            return;

        var parent = Path.GetPathRoot(items.FileName);

        // Keeps the root's trailing separator: for Z:\docs\a.txt the root Z:\ has length 3, so the
        // substring starts at index 2 and yields \docs\a.txt.
        var filename = items.FileName.Substring(parent == null ? 0 : parent.Length - 1);

        // The handler is async void, so failures from the awaited calls are logged here instead of
        // escaping the event.
        try
        {
            // Verbs other than Protect and Unprotect do nothing.
            switch (e.Verb)
            {
                case "Protect":
                    context.Builder.LogMessage("Protect: " + items.FileName);
                    await _fileSystem.ProtectNodeAsync(filename);
                    break;

                case "Unprotect":
                    context.Builder.LogMessage("Unprotect: " + items.FileName);
                    await _fileSystem.UnprotectNodeAsync(filename);
                    break;
            }
        }
        catch (Exception ex)
        {
            context.Builder.LogException(ex);
        }
    }

}
