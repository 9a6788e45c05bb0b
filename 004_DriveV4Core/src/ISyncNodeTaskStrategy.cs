/*
 * Server operations for one queued request each: every method receives the IApiClient, and for
 * modify and move the IFileContentsProvider, as arguments rather than holding them, and returns
 * the same shapes as the matching IApiClient calls. DeletedTask has a single and a batched
 * overload; GetNodesTask mirrors GetNodesAsync and GetNodesByIdAsync.
 */
namespace DriveV4.Core;

public interface ISyncNodeTaskStrategy
{
    Task<SyncResponse> ModifiedTask(UpstreamRequest upstreamRequest, IApiClient apiClient, IFileContentsProvider fileContentsProvider, CancellationToken cancellationToken);

    Task<SyncResponse> DeletedTask(UpstreamRequest upstreamRequest, IApiClient apiClient, CancellationToken cancellationToken);

    Task<SyncResponse[]> DeletedTask(UpstreamRequest[] upstreamRequests, IApiClient apiClient, CancellationToken cancellationToken);

    Task<SyncResponse> MovedTask(UpstreamRequest upstreamRequest, IApiClient apiClient, IFileContentsProvider fileContentsProvider, CancellationToken cancellationToken);

    Task<Guid[]> GetUpdatedFoldersTask(DateTime lastSyncTime, IApiClient apiClient, CancellationToken cancellationToken);

    Task<(Node[] Nodes, bool ExceedsLimit)> GetNodesTask(int? depth, IApiClient apiClient, CancellationToken cancellationToken);

    Task<(Node[] Nodes, bool ExceedsLimit)> GetNodesTask(Guid id, int? depth, IApiClient apiClient, CancellationToken cancellationToken);

}
