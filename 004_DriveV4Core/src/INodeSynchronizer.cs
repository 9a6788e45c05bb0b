/*
 * Node synchronization state: UpstreamRequests and NodeUpdateResponses are observable lists, and
 * the running, upstream, downstream, full-sync, suspension and delta-halt states are lock-guarded
 * R3 reactive properties readable from any thread. Modify, Delete and Move take a RequestSource
 * and return nothing; the HasPendingModify, HasDispatchedModify and SupersedeModify queries work
 * by node id. Protection calls take a Node where IApiClient takes a Guid for status.
 */
using ObservableCollections;
using R3;

namespace DriveV4.Core;

public interface INodeSynchronizer
{
    ObservableList<UpstreamRequest> UpstreamRequests { get; }

    ObservableList<NodeUpdateResponse> NodeUpdateResponses { get; }

    SynchronizedReactiveProperty<bool> IsRunning { get; }

    SynchronizedReactiveProperty<bool> IsUpstreamRunning { get; }

    SynchronizedReactiveProperty<bool> IsDownstreamRunning { get; }

    SynchronizedReactiveProperty<bool> IsSyncAllNodesRunning { get; }

    /// <summary>
    /// アップリクエストの処理状態
    /// </summary>
    SynchronizedReactiveProperty<bool> HasActiveUpstreamRequests { get; }
    
    SynchronizedReactiveProperty<SyncSuspension> Suspension { get; }

    SynchronizedReactiveProperty<bool> IsDeltaSyncHalted { get; }

    Task StartAsync(bool skipSync);

    Task StopAsync();

    void Modify(Node node, RequestSource source);

    void Delete(Node node, RequestSource source);

    void Move(Node node, Node newNode, Node overwrittenNode, RequestSource source);

    bool HasPendingModify(Guid nodeId);

    bool HasDispatchedModify(Guid nodeId);

    bool SupersedeModify(Guid nodeId);

    void ReleaseRejectedFolder(string folderPath);

    void ForgetRejectedFolder(string folderPath);

    Task SyncAllNodesAsync(CancellationToken cancellationToken = default);

    Task SyncUpdatedFolderAsync(CancellationToken cancellationToken = default);

    void Retry();

    Task<ProtectNodeResponse> ProtectNodeAsync(Node node, CancellationToken cancellationToken = default);

    Task<ProtectNodeResponse> UnprotectNodeAsync(Node node, CancellationToken cancellationToken = default);

    /// <summary>
    /// Unlike its siblings, cancellationToken has no default here, so every caller must pass one.
    /// </summary>
    Task<FileProtectedStatus> GetFileProtectedStatusAsync(Node node, CancellationToken cancellationToken);
}
