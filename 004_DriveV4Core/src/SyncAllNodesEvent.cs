/*
 * Carries the type of a sync-all-nodes event together with a count.
 */
namespace DriveV4.Core;

public record class SyncAllNodesEvent(SyncAllNodesEventType EventType, int Count)
{
}
