/*
 * Collects the NodeStatus values whose enum fields carry NodeVisibleAttribute, found by
 * reflection, into a set that IsVisible checks.
 */
using System.Reflection;

namespace DriveV4.Core;

[AttributeUsage(AttributeTargets.Field)]
public sealed class NodeVisibleAttribute : Attribute { }

public static class NodeStatusExtensions
{
     /// <summary>
     /// Filled once on first use; with the current enum it leaves out only PendingDeletion and
     /// PendingMove.
     /// </summary>
     private static readonly HashSet<NodeStatus> VisibleStatuses =
         typeof(NodeStatus)
             .GetFields(BindingFlags.Public | BindingFlags.Static)
             .Where(f => Attribute.IsDefined(f, typeof(NodeVisibleAttribute)))
             .Select(f => (NodeStatus) f.GetValue(null)!)
             .ToHashSet();

     public static bool IsVisible(this NodeStatus status) =>
         VisibleStatuses.Contains(status);
}
