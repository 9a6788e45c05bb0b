using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Provides comparisons identical to the string sorting shell performs -- e.g. a-b-c-_-0-1 . Case-insensitive, identical to shell
    /// which was not the case with StringComparer.InvariantCultureIgnoreCase in .NET Core 3.x (self.corrected in .NET 5.x and later) .
    /// </summary>
    public class ShellStringComparer : IComparer<string>
    {
        /// <inheritdoc />
        public int Compare(string? x, string? y)
        {
            // Null arguments go straight to ShellUtilities.ShellStringCompare, so null ordering
            // follows that method.
            return ShellUtilities.ShellStringCompare(x, y);
        }
    }
}
