using System.Collections.Generic;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// Implemented by a <see cref="ShellFolder"/> that enumerates its children from the full
    /// <see cref="ShellItemEnumerationOptions"/> rather than from the item types alone.
    /// </summary>
    public interface IShellItemEnumerator
    {
        IEnumerable<ShellItem> EnumItems(ShellItemEnumerationOptions options);
    }
}
