/*
 * Enumeration option bits: None is 0 and BreadthFirst is 1.
 */
using System;

namespace callback.ZenteVan.Core.Utilities
{
    [Flags]
    public enum FileSystemEntryEnumerationOptions
    {
        None = 0,
        BreadthFirst = 1
    }
}
