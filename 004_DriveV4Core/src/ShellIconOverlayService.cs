/*
 * Shows overlay icons on files of the drive according to each file's sync status. InitializeIcons
 * registers the icon set, the drive mask and the callback, then activates the overlays and asks
 * the shell to refresh. The library raises OnUseIcon per file and icon number, and the handler
 * looks the path up and applies icon 0, 1 or 2 for Normal, Synchronizing or Ignore. Dispose
 * detaches the callback and deactivates.
 */
using System;
using System.IO;
using callback.ZenteVan;

namespace DriveV4.Core;

public class ShellIconOverlayService : IDisposable
{
    private readonly Drive _drive;
    private readonly IFileSystem _fileSystem;

    private readonly ShellOverlays _shellOverlays = new("YOUR_ZENTEVAN_RUNTIME_LICENSE");

    public ShellIconOverlayService(Drive drive, IFileSystem fileSystem, ILogContextFactory logContextFactory)
    {
        _drive = drive;
        _fileSystem = fileSystem;
    }

    public void Dispose()
    {
        _shellOverlays.OnUseIcon -= ShellOverlays_OnUseIcon;

        _shellOverlays.Deactivate();
        _shellOverlays.Dispose();
    }

    public void InitializeIcons(string[] icons)
    {
        _shellOverlays.Config($"IconSetName=SecureSambaDrive_");
        _shellOverlays.IncludeMasks = Path.Combine(_drive.DriveLetter + @"\*");
        _shellOverlays.OnUseIcon += ShellOverlays_OnUseIcon;

        // Icons map by position, so icons[0], [1] and [2] must be the normal, synchronizing and
        // ignored overlays the handler expects.
        for (int index = 0; index < icons.Length; index++)
        {
            _shellOverlays.OverlayIcons[index].IconPath = icons[index];
            _shellOverlays.OverlayIcons[index].Enabled = true;
        }

        _shellOverlays.Initialize();
        _shellOverlays.Activate();

        ShellExtensions.UpdateOverlayIcons();
    }

    void ShellOverlays_OnUseIcon(object sender, ShellOverlaysUseIconEventArgs e)
    {
        // Strips the drive letter: with DriveLetter "Z:", "Z:\docs\a.txt" becomes "\docs\a.txt"
        // for TryGetNode.
        string targetPath = e.FilePath.Replace(_drive.DriveLetter, "");
        _fileSystem.TryGetNode(targetPath, out var node);

        if (targetPath == "\\" || !(node is not null) || node.NodeType != NodeType.File)
        {
            e.Apply = false;
            return;
        }

        e.Apply = node.NodeSyncStatus switch
        {
            NodeSyncStatus.Normal => (e.IconNumber == 0),
            NodeSyncStatus.Synchronizing => (e.IconNumber == 1),
            NodeSyncStatus.Ignore => (e.IconNumber == 2),
            _ => e.Apply,
        };
    }
}
