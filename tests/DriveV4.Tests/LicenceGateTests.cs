using callback.ZenteVan;

namespace DriveV4.Tests;

/// <summary>
/// The runtime licence checks stay in force: the placeholder keys the project ships are refused,
/// so the shell menu, overlay icons, notify and shell folder can't start here.
/// </summary>
public class LicenceGateTests
{
    [Fact]
    public void ThePlaceholderRuntimeKeysAreRefused()
    {
        // The keys 004's ShellMenuService and the setup program construct them with.
        Assert.Throws<ZenteVanException>(() => new ShellMenu("YOUR_ZENTEVAN_RUNTIME_LICENSE"));
        Assert.Throws<ZenteVanException>(() => new ShellOverlays("YOUR_OBSARIO_SHELL_RUNTIME_LICENSE"));
        Assert.Throws<ZenteVanException>(() => new ShellNotify("YOUR_ZENTEVAN_RUNTIME_LICENSE"));
        Assert.Throws<ZenteVanException>(() => new ShellFolder("YOUR_ZENTEVAN_RUNTIME_LICENSE"));

        // Without a key, the component comes up but refuses to act.
        using var menu = new ShellMenu();
        Assert.Throws<ZenteVanException>(() => menu.Install());
        Assert.Throws<ZenteVanException>(() => menu.Activate());
    }

    [Fact]
    public void TheMenuAndOverlayServersStartTheirOwnIpcPath()
    {
        // Behind the gate (Activate's caller has no proxy here): each server's own Start, which
        // attaches its IPC handlers, asks for the proxy and refuses with SHB0020, not the shell
        // folder path's SHB0055.
        var overlays = Record.Exception(() => new callback.ZenteVan.Core.OverlayIconsServer().Start(new callback.ZenteVan.Core.OverlayIconsConfiguration()));
        var menu = Record.Exception(() => new callback.ZenteVan.Core.ExplorerCommandServer().Start(new callback.ZenteVan.Core.ExplorerCommandConfiguration()));
        Assert.StartsWith("SHB0020", overlays?.Message);
        Assert.StartsWith("SHB0020", menu?.Message);
    }
}
