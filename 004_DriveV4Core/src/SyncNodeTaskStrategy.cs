/*
 * Carries local changes to the server and records each step on the request's Status. ModifiedTask
 * asks the server to modify a node. When the server returns an upload id, it uploads the locally
 * cached contents and then commits them, cancelling the server-side upload if the transfer fails.
 * DeletedTask and MovedTask make one server call and map the returned SyncStatus to an
 * UpstreamStatus. On a device restriction or on cancellation of its own token, each of these sets
 * Waiting and rethrows; for most other errors it sets Failed and rethrows wrapped with the node
 * path. The remaining methods forward queries to the client.
 */
using ZLogger;
using System.Runtime.ExceptionServices;


namespace DriveV4.Core;


/// <summary>
/// Keeps only its injected log factory and clock; all per-operation state is written to the
/// UpstreamRequest passed in.
/// </summary>
public class SyncNodeTaskStrategy : ISyncNodeTaskStrategy
{
    private ILogContextFactory logContextFactory;
    private TimeProvider timeProvider;

    public SyncNodeTaskStrategy(ILogContextFactory logContextFactory, TimeProvider timeProvider)
    {
        this.logContextFactory = logContextFactory;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Returns the server's SyncResponse for every status the switch handles, including Conflict
    /// and Failed, so callers must read Status. Exceptions signal a scheduled retry, a device
    /// restriction, cancellation, pass-through or an unexpected failure.
    /// </summary>
    public async Task<SyncResponse> ModifiedTask(UpstreamRequest upstreamRequest, IApiClient apiClient, IFileContentsProvider fileContentsProvider, CancellationToken cancellationToken)
    {
        // Disposed when the method returns or throws; the inner upload handlers write their
        // diagnostics to it.
        using var logContext = logContextFactory.Create("SyncNodeTaskStrategy:ModifiedTask");

        try
        {
            upstreamRequest.Status = UpstreamStatus.ServerUpdating;
            var syncResult = await apiClient.ModifyNodeAsync(upstreamRequest.SourceNode, cancellationToken);

            switch (syncResult.Status)
            {
                // An upload id means new contents are expected; the guard sends a Success without
                // one to the branch below that neither uploads nor commits.
                case SyncStatus.Success when syncResult.UploadId != null:
                    {
                        upstreamRequest.Status = UpstreamStatus.FileUploading;
                        // Seeds the last-progress time when the upload starts; the progress
                        // callback overwrites it with each report's timestamp.
                        upstreamRequest.LastChunkUpdatedTime = timeProvider.GetUtcNow().DateTime;

                        // Zero-byte files skip the upload and go straight to commit with the same
                        // upload id.
                        if (upstreamRequest.SourceNode.Size != 0)
                        {
                            try
                            {
                                // The upload source is the provider's cache path built from the
                                // node id, not the node's FullPath.
                                var tempPath = fileContentsProvider.CreateCacheFilePath(upstreamRequest.SourceNode.NodeId);

                                await apiClient.UploadFileContentsAsync(
                                    syncResult.UploadId,
                                    tempPath,
                                    new SynchronousProgress<StreamProgress>(x =>
                                    {
                                        // Each report copies length, bytes sent and its timestamp
                                        // onto the request, so the request carries the latest
                                        // transfer progress.
                                        upstreamRequest.ContentLength = x.ContentLength;
                                        upstreamRequest.BytesTransferred = x.BytesTransferred;
                                        upstreamRequest.LastChunkUpdatedTime = x.Timestamp;
                                    }),
                                    cancellationToken);
                            }
                            catch (FileNotFoundException)
                            {
                                logContext.Builder.LogMessage($"FileNotFound: {upstreamRequest.SourceNode.FullPath}");
                                logContext.Builder.LogJson(upstreamRequest);

                                // Abandons the server-side upload before deciding on a retry. This
                                // call is not wrapped by TryCancelAsync, so a cancel failure
                                // escapes to the outer generic handler and marks the request
                                // Failed.
                                await apiClient.CancelAsync(syncResult.UploadId, cancellationToken);

                                // RetryCount 0 through 3 schedules another attempt, giving up to
                                // four retries. A request arriving with 3 leaves with 4 and
                                // Waiting; the next missing-file failure, arriving with 4, ends as
                                // FileNotFound.
                                if (upstreamRequest.RetryCount <= 3)
                                {
                                    upstreamRequest.RetryCount++;
                                    upstreamRequest.Status = UpstreamStatus.Waiting;
                                    logContext.Builder.LogMessage($"Schedule retry({upstreamRequest.RetryCount}): {upstreamRequest.SourceNode.FullPath}");

                                    // Thrown from a catch clause, so the sibling handlers here
                                    // don't see it. The outer handler rethrows it untouched,
                                    // keeping Waiting instead of Failed.
                                    throw new UploadRetryScheduledException();
                                }
                                else
                                {
                                    upstreamRequest.Status = UpstreamStatus.FileNotFound;
                                    // Returns rather than throws, with a ServerNode built from the
                                    // source node as target.
                                    return new SyncResponse { Status = SyncStatus.FileNotFound, TargetNode = new ServerNode(upstreamRequest.SourceNode) };
                                }
                            }
                            catch (DeviceRestrictedException)
                            {
                                logContext.Builder.LogMessage($"DeviceRestricted: {upstreamRequest.SourceNode.FullPath}");
                                // Best-effort cancel, so a failing cancel can't replace the
                                // restriction exception rethrown below.
                                await TryCancelAsync(apiClient, syncResult.UploadId, logContext, cancellationToken);
                                upstreamRequest.Status = UpstreamStatus.Waiting;
                                throw;
                            }
                            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
                            {
                                logContext.Builder.LogMessage($"Canceled: {upstreamRequest.SourceNode.FullPath}");
                                upstreamRequest.Status = UpstreamStatus.Waiting;
                                throw;
                            }
                            catch (Exception ex)
                            {
                                logContext.Builder.LogMessage($"Exception: {upstreamRequest.SourceNode.FullPath}");
                                logContext.Builder.LogException(ex);
                                await TryCancelAsync(apiClient, syncResult.UploadId, logContext, cancellationToken);
                                // Rethrows the original exception with its stack trace intact. The
                                // outer handlers then set Failed and wrap it, unless it matches
                                // one of their specific types.
                                ExceptionDispatchInfo.Capture(ex).Throw();
                            }
                        }

                        // Marked before calling the server, so the request reads Committed while
                        // the commit runs. If the commit throws, the outer handlers overwrite this
                        // with PassedThrough, Waiting or Failed.
                        upstreamRequest.Status = UpstreamStatus.Committed;
                        // Replaces the target node from the modify call with the node the commit
                        // returns.
                        syncResult.TargetNode = await apiClient.CommitNodeAsync(syncResult.UploadId, cancellationToken);

                        upstreamRequest.Status = UpstreamStatus.Completed;
                        break;
                    }

                // Success without an upload id: nothing is uploaded or committed.
                case SyncStatus.Success:
                    {
                        upstreamRequest.Status = UpstreamStatus.Completed;
                        break;
                    }


                // For files, the provider stashes the local contents by node id and name before
                // the status is set, as the next two cases also do; folders only take the status.
                case SyncStatus.Conflict:
                    {
                        if (upstreamRequest.SourceNode.NodeType == NodeType.File)
                        {
                            fileContentsProvider.StashConflictFile(upstreamRequest.SourceNode.NodeId, upstreamRequest.SourceNode.Name);
                        }
                        upstreamRequest.Status = UpstreamStatus.Conflict;
                        break;
                    }

                case SyncStatus.PermissionDenied:
                    {
                        if (upstreamRequest.SourceNode.NodeType == NodeType.File)
                        {
                            fileContentsProvider.StashConflictFile(upstreamRequest.SourceNode.NodeId, upstreamRequest.SourceNode.Name);
                        }
                        upstreamRequest.Status = UpstreamStatus.PermissionDenied;
                        break;
                    }

                case SyncStatus.LimitOver:
                    {
                        if (upstreamRequest.SourceNode.NodeType == NodeType.File)
                        {
                            fileContentsProvider.StashConflictFile(upstreamRequest.SourceNode.NodeId, upstreamRequest.SourceNode.Name);
                        }
                        upstreamRequest.Status = UpstreamStatus.LimitOver;
                        break;
                    }

                case SyncStatus.Failed:
                case SyncStatus.SystemError:
                    {
                        upstreamRequest.Status = UpstreamStatus.Failed;
                        break;
                    }

            }

            // A SyncStatus the switch does not list, such as FileNotFound, leaves Status at
            // ServerUpdating while the response is still returned.
            return syncResult;
        }
        catch (CommitPassedThroughException)
        {
            upstreamRequest.Status = UpstreamStatus.PassedThrough;
            throw;
        }
        catch (UploadRetryScheduledException)
        {
            throw;
        }
        catch (DeviceRestrictedException)
        {
            upstreamRequest.Status = UpstreamStatus.Waiting;
            throw;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            upstreamRequest.Status = UpstreamStatus.Waiting;
            throw;
        }
        catch (Exception ex)
        {
            upstreamRequest.Status = UpstreamStatus.Failed;
            throw new Exception("ModifiedTask Exception " + upstreamRequest.SourceNode.FullPath, ex);
        }
    }

    /// <summary>
    /// Any exception from the cancel, including a cancellation, is logged with its message and
    /// swallowed, so a cleanup failure doesn't replace the exception the caller rethrows next.
    /// </summary>
    private static async Task TryCancelAsync(IApiClient apiClient, string uploadId, LogContext logContext, CancellationToken cancellationToken)
    {
        try
        {
            await apiClient.CancelAsync(uploadId, cancellationToken);
        }
        catch (Exception e)
        {
            logContext.Builder.LogMessage($"Cancel failed (ignored): {e.Message}");
        }
    }

    /// <summary>
    /// Deletes one node through the batch call. Any status other than Success maps to Failed here,
    /// whereas MovedTask and the batch overload keep Conflict, PermissionDenied and LimitOver.
    /// </summary>
    public async Task<SyncResponse> DeletedTask(UpstreamRequest upstreamRequest, IApiClient apiClient, CancellationToken cancellationToken)
    {
        try
        {
            upstreamRequest.Status = UpstreamStatus.ServerUpdating;
            // An empty result array makes First throw, which the generic handler turns into Failed
            // with the path.
            var syncResult = (await apiClient.DeleteNodesAsync([upstreamRequest.SourceNode], cancellationToken)).First();

            upstreamRequest.Status = syncResult.Status switch
            {
                SyncStatus.Success => UpstreamStatus.Completed,
                _ => UpstreamStatus.Failed
            };
            return syncResult;
        }
        catch (DeviceRestrictedException)
        {
            upstreamRequest.Status = UpstreamStatus.Waiting;
            throw;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            upstreamRequest.Status = UpstreamStatus.Waiting;
            throw;
        }
        catch (Exception ex)
        {
            upstreamRequest.Status = UpstreamStatus.Failed;
            throw new Exception("DeletedTask Exception " + upstreamRequest.SourceNode.FullPath, ex);
        }
    }

    public async Task<SyncResponse[]> DeletedTask(UpstreamRequest[] upstreamRequests, IApiClient apiClient, CancellationToken cancellationToken)
    {
        try
        {
            // Every request is marked before the single server call, so the whole batch reads
            // ServerUpdating while it runs.
            foreach (var item in upstreamRequests)
            {
                item.Status = UpstreamStatus.ServerUpdating;
            }

            var syncResults = await apiClient.DeleteNodesAsync(upstreamRequests.Select(x => x.SourceNode).ToArray(), cancellationToken);
            foreach (var nodeResult in syncResults)
            {
                // Linear search per result. With duplicate node ids only the first matching
                // request is updated; results with no match are skipped, and a request with no
                // result stays ServerUpdating.
                var target = upstreamRequests.FirstOrDefault(x => x.SourceNode.NodeId == nodeResult.TargetNode.NodeId);
                if (target != null)
                {
                    // An unlisted status throws ArgumentOutOfRangeException. The generic handler
                    // catches it and sets every request to Failed, including ones already set to
                    // Completed.
                    target.Status = nodeResult.Status switch
                    {
                        SyncStatus.Success => UpstreamStatus.Completed,
                        SyncStatus.Conflict => UpstreamStatus.Conflict,
                        SyncStatus.PermissionDenied => UpstreamStatus.PermissionDenied,
                        SyncStatus.LimitOver => UpstreamStatus.LimitOver,
                        SyncStatus.SystemError => UpstreamStatus.Failed, // unexpected error
                        SyncStatus.Failed => UpstreamStatus.Failed, // unexpected error
                        _ => throw new ArgumentOutOfRangeException()
                    };
                }
            }

            return syncResults;
        }
        catch (DeviceRestrictedException)
        {
            foreach (var item in upstreamRequests)
            {
                item.Status = UpstreamStatus.Waiting;
            }
            throw;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            foreach (var item in upstreamRequests)
            {
                item.Status = UpstreamStatus.Waiting;
            }
            throw;
        }
        catch (Exception ex)
        {
            foreach (var item in upstreamRequests)
            {
                item.Status = UpstreamStatus.Failed;
            }
            // Newline-joined so the wrapped message lists the whole batch; two requests give two
            // path lines after the prefix.
            var paths = string.Join(Environment.NewLine, upstreamRequests.Select(x => x.SourceNode.FullPath));
            throw new Exception("DeletedTask Exception " + paths, ex);
        }
    }


    public async Task<SyncResponse> MovedTask(UpstreamRequest upstreamRequest, IApiClient apiClient, IFileContentsProvider fileContentsProvider, CancellationToken cancellationToken)
    {
        try
        {
            upstreamRequest.Status = UpstreamStatus.ServerUpdating;
            // The null-forgiving operator only silences the compiler, so a null NewNode is not
            // stopped here.
            var syncResult = await apiClient.MoveNodeAsync(upstreamRequest.SourceNode, upstreamRequest.NewNode!, upstreamRequest.OverWrittenNode, cancellationToken);

            // Same mapping as the batch delete. An unknown status throws inside the try and ends
            // as Failed in the generic handler.
            upstreamRequest.Status = syncResult.Status switch
            {
                SyncStatus.Success => UpstreamStatus.Completed,
                SyncStatus.Conflict => UpstreamStatus.Conflict,
                SyncStatus.PermissionDenied => UpstreamStatus.PermissionDenied,
                SyncStatus.LimitOver => UpstreamStatus.LimitOver,
                SyncStatus.SystemError => UpstreamStatus.Failed, // unexpected error
                SyncStatus.Failed => UpstreamStatus.Failed, // unexpected error
                _ => throw new ArgumentOutOfRangeException()
            };


            return syncResult;
        }
        catch (DeviceRestrictedException)
        {
            upstreamRequest.Status = UpstreamStatus.Waiting;
            throw;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            upstreamRequest.Status = UpstreamStatus.Waiting;
            throw;
        }
        catch (Exception ex)
        {
            upstreamRequest.Status = UpstreamStatus.Failed;
            throw new Exception("MovedTask Exception " + upstreamRequest.SourceNode.FullPath, ex);
        }
    }



    /// <summary>
    /// Forwards to the client, returning the ids it reports as updated since lastSyncTime.
    /// </summary>
    public async Task<Guid[]> GetUpdatedFoldersTask(DateTime lastSyncTime, IApiClient apiClient, CancellationToken cancellationToken)
    {
        return await apiClient.GetUpdatedAsync(lastSyncTime, cancellationToken);
    }

    /// <summary>
    /// Passes through the client's nodes and ExceedsLimit flag unchanged; a null depth is forwarded
    /// as-is.
    /// </summary>
    public async Task<(Node[] Nodes, bool ExceedsLimit)> GetNodesTask(int? depth, IApiClient apiClient, CancellationToken cancellationToken)
    {
        return await apiClient.GetNodesAsync(depth, cancellationToken);
    }


    /// <summary>
    /// Same as the overload above, scoped to the node with the given id.
    /// </summary>
    public async Task<(Node[] Nodes, bool ExceedsLimit)> GetNodesTask(Guid id, int? depth, IApiClient apiClient, CancellationToken cancellationToken)
    {
        return await apiClient.GetNodesByIdAsync(id, depth, cancellationToken);
    }
}
