/*
 * Declares MemoryPack-serializable types used for synchronization between clients: pending
 * upstream requests, node update responses carrying target and conflicting nodes, and the last
 * sync time. It also declares an exception type for too many updates and a message record that
 * pairs a path with an event type.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Timers;
using MemoryPack;
using Microsoft.Extensions.Logging;
using R3;
using Timer = System.Timers.Timer;

namespace DriveV4.Core;

[MemoryPackable]
public partial class NodeSynchronizerData {
    public UpstreamRequest[] UpstreamRequests { get; set; }
    public NodeUpdateResponse[] NodeUpdateResponses { get; set; }
    public DateTime? LastSyncTime { get; set; }
}

public class TooManyUpdatedException : Exception;

// クライアント間の同期処理に使用
[MemoryPackable]
public partial class NodeUpdateResponse {
    public NodeUpdateResponseType ResponseType { get; set; }

    public Node TargetNode { get; set; }
    public Node ConflictNode { get; set; }
    public Guid? UpdatedFolderNodeId { get; set; }
    public Node[] TargetNodes { get; set; }
}

public record NotifyUpdateMessage(string Path, NotifyUpdateMessageType EventType);
