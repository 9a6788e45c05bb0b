namespace DriveV4.Core;

/// <summary>
/// Provides extension methods for node operations, including grouping nodes by root path.
/// </summary>
public static class NodeExtensions
{
    #region Grouping Methods

    private static bool HasAncestorInSet(string path, HashSet<string> all)
    {
        // Walks each backslash from the right; idx == 0 is mapped to the single backslash, so "\a\b"
        // tests "\a" and "\" but never the empty string, and "\" is not its own ancestor.
        for (int idx = path.LastIndexOf('\\'); idx >= 0; idx = path.LastIndexOf('\\', idx - 1))
        {
            string current = idx == 0 ? @"\" : path[..idx];
            if (current != path && all.Contains(current))
                return true;
            if (idx == 0) break;
        }
        return false;
    }

    /// <summary>
    /// Finds the root path for a given path by walking up the directory hierarchy.
    /// </summary>
    /// <param name="path">The path to find the root for.</param>
    /// <param name="roots">The set of known root paths.</param>
    /// <returns>The root path, or the path itself if no root is found.</returns>
    private static string FindRoot(string path, HashSet<string> roots)
    {
        // As in HasAncestorInSet, idx == 0 is tested and mapped to the single backslash, so a
        // root stored as "\" can own top-level paths.
        for (int idx = path.LastIndexOf('\\'); idx >= 0; idx = path.LastIndexOf('\\', idx - 1))
        {
            string current = idx == 0 ? @"\" : path[..idx];
            if (roots.Contains(current))
                return current;
            // LastIndexOf with idx - 1 would be -1 here and throw, so the loop has to stop after
            // the backslash at position 0.
            if (idx == 0) break;
        }
        // A path with no root ancestor is its own group key; every root reaches this line.
        return path;
    }

    /// <summary>
    /// Groups dictionary entries by their root path, ordered by key within each group.
    /// </summary>
    /// <param name="nodes">The dictionary of nodes to group.</param>
    /// <returns>A dictionary mapping root paths to lists of nodes in that subtree.</returns>
    /// <remarks>
    /// This method treats the tree as a graph and finds weakly connected components.
    /// It finds entries that have no ancestor in the dictionary and uses them as grouping roots.
    /// </remarks>
    public static IReadOnlyDictionary<string, List<KeyValuePair<string, Node>>> GroupByRoot(this Dictionary<string, Node> nodes)
    {
        var allPaths = nodes.Select(x => x.Key).ToList();
        var all = new HashSet<string>(allPaths, StringComparer.Ordinal);
        // Roots are the paths with no ancestor in the set. With "\a", "\a\b" and "\c\d", the roots
        // are "\a" and "\c\d" even though "\c" is absent.
        var roots = new HashSet<string>(all.Where(p => !HasAncestorInSet(p, all)), StringComparer.Ordinal);
        // Ordinal comparison everywhere, so paths that differ only in case land in separate
        // groups.
        return nodes.GroupBy(kvp => FindRoot(kvp.Key, roots), StringComparer.Ordinal)
                    .ToDictionary(g => g.Key, g => g.OrderBy(x => x.Key, StringComparer.Ordinal).ToList(), StringComparer.Ordinal);
    }

    #endregion

    #region Permission Methods

    /// <summary>
    /// Determines whether the specified node can be deleted, respecting permission rules.
    /// </summary>
    /// <param name="node">The node to evaluate.</param>
    /// <returns><c>true</c> if the node can be deleted; otherwise, <c>false</c>.</returns>
    /// <remarks>
    /// Deletion is allowed only when:
    /// - The node type is not <see cref="NodeType.Base"/>
    /// - The user has edit or admin permission on the node
    /// - The node is not file-protected, OR the protecting user matches the specified user
    /// </remarks>
    public static bool CanDelete(this Node node, long? userId)
    {
        // Base node can't be deleted
        if (node?.NodeType == NodeType.Base)
            return false;

        // User needs edit or admin permission
        if (node is not null && !node.EditPermission && !node.AdminPermission)
            return false;

        // If node is file-protected, only the protecting user can delete
        if (node?.FileProtected is not null && node.FileProtected.UserId != userId)
            return false;

        // A null node gets through every check above and counts as deletable.
        return true;
    }

    #endregion
}
