/*
 * Orders strings by handing both, unchanged, to ShellUtilities.StringCompareLogical.
 */
using System.Collections.Generic;

namespace callback.ZenteVan.Core.Utilities {
    public class LogicalStringComparer : IComparer<string> {
        public int Compare(string x, string y) {
            return ShellUtilities.StringCompareLogical(x, y);
        }
    }
}
