/*
 * Async, cancellable calls to the server: health and version checks; a login family that all
 * return LoginResult, including refresh, two-factor code and single sign-on polling; device
 * application; node counts, listings and change queries by time; node modify, delete, move and
 * commit; transfer of file contents to or from a local path with optional StreamProgress reports;
 * and file protection.
 */
namespace DriveV4.Core;

public interface IApiClient
{
    Task<bool> HealthCheckAsync(CancellationToken cancellationToken = default);
    Task<VersionInfo> GetVersionAsync(CancellationToken cancellationToken = default);

    Task<LoginResult> LoginAsync(
        string domain,
        string loginId,
        string password,
        CancellationToken cancellationToken = default);
    Task LogoutAsync(CancellationToken cancellationToken = default);
    Task<LoginResult> RefreshAsync(CancellationToken cancellationToken = default);
    Task<LoginResult> SendTwoFactorCodeAsync(TwoFactorType twoFactorType, string code, string totpToken, CancellationToken cancellationToken = default);

    /// <summary>
    /// PollingSingleSignOn has no Async suffix but returns a Task like the rest;
    /// IAuthService.WaitSingleSignOnAsync takes the same session id string.
    /// </summary>
    Task<LoginResult> PollingSingleSignOn(string sessionId, CancellationToken cancellationToken = default);

    Task<DeviceApplicationResponse> SendDeviceApplicationAsync(string deviceApplicationToken, string message, CancellationToken cancellationToken = default);

    Task<int> GetNodeCountAsync(CancellationToken cancellationToken = default);
    /// <summary>
    /// ExceedsLimit says the server cut the listing at its limit, so the caller lists each folder
    /// on its own. depth null means the server default depth.
    /// </summary>
    Task<(Node[] Nodes, bool ExceedsLimit)> GetNodesAsync(int? depth = null, CancellationToken cancellationToken = default);
    /// <summary>
    /// Same tuple as GetNodesAsync, listed from the node with this id.
    /// </summary>
    Task<(Node[] Nodes, bool ExceedsLimit)> GetNodesByIdAsync(Guid id, int? depth = null, CancellationToken cancellationToken = default);
    Task<Guid[]> GetUpdatedAsync(DateTime lastSyncTime, CancellationToken cancellationToken = default);

    Task<SyncResponse> ModifyNodeAsync(Node node, CancellationToken cancellationToken = default);
    /// <summary>
    /// One call for many nodes, returning an array of SyncResponse; ISyncNodeTaskStrategy has a
    /// matching array overload of DeletedTask.
    /// </summary>
    Task<SyncResponse[]> DeleteNodesAsync(Node[] nodes, CancellationToken cancellationToken = default);
    Task<SyncResponse> MoveNodeAsync(Node sourceNode, Node newNode, Node overwrittenNode, CancellationToken cancellationToken = default);
    /// <summary>
    /// CommitNodeAsync, CancelAsync and UploadFileContentsAsync are tied together only by the
    /// uploadId string each takes; commit returns a ServerNode, not a SyncResponse.
    /// </summary>
    Task<ServerNode> CommitNodeAsync(string uploadId, CancellationToken cancellationToken = default);
    Task CancelAsync(string uploadId, CancellationToken cancellationToken = default);

    Task DownloadFileContentsAsync(Guid nodeId, string path, IProgress<StreamProgress>? progress = null, CancellationToken cancellationToken = default);

    Task UploadFileContentsAsync(string uploadId, string path, IProgress<StreamProgress>? progress = null, CancellationToken cancellationToken = default);

    Task<ProtectNodeResponse> ProtectNodeAsync(Node node, CancellationToken cancellationToken = default);
    Task<ProtectNodeResponse> UnprotectNodeAsync(Node node, CancellationToken cancellationToken = default);
    Task<FileProtectedStatus> GetFileProtectedStatusAsync(Guid nodeId, CancellationToken cancellationToken = default);
}
