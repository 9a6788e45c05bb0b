/*
 * A ShellFolder that adds nothing to its base; its item id list goes straight to the base
 * constructor.
 */
using System.Runtime.InteropServices;
using callback.ZenteVan.Core.WindowsPropertySystem;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core
{
    [ComVisible(true)]
    internal class EmptyRootShellFolder : ShellFolder
    {
        public EmptyRootShellFolder(ShellItemIdList idList)
            : base(idList)
        { }
    }

}
