using System;

namespace callback.ZenteVan.Core.Utilities
{ 
    [Flags]
    public enum RefreshViewsOptions
    {
        /// <summary>
        /// IncludeChildren and IncludeGrandChildren take the implicit values 1 and 2, so they can
        /// be combined as flags.
        /// </summary>
        None = 0,
        IncludeChildren, // Also refresh the view of children explorers
        IncludeGrandChildren, // Also refresh the view of children explorer's children explorers
    }

}
