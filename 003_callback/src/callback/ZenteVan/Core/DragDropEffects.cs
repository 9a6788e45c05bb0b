using System;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// The effects of a drop, with the DROPEFFECT values.
    /// </summary>
    [Flags]
    public enum DragDropEffects
    {
        /// <summary>
        /// DROPEFFECT_COPY | DROPEFFECT_MOVE | DROPEFFECT_LINK.
        /// </summary>
        All = 0x7,
    }
}
