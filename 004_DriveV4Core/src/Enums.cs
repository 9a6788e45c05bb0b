/*
 * Declares enumerations for two-factor input kinds, single sign-on and update-check results, full
 * node sync events, resync blockers and request sources; members without explicit values are
 * numbered from zero in declaration order.
 */
namespace DriveV4.Core
{
    public enum TwoFactorType
    {
        TotpCode,
        RecoveryCode,
    }

    public enum SingleSignOnResult
    {
        Processing = 0,
        Success = 1,
        Failed = 2,
    }

    public enum UpdateCheckResult
    {
        DetectedNewerVersion,
        NoUpdates,
        Force
    }

    public enum SyncAllNodesEventType
    {
        Start,
        TotalCountEvent,
        TotalCountFixEvent,
        CurrentCountEvent,
        CurrentCountFull,
        Complete
    }

    public enum ResyncBlocker
    {
        None,
        Uploading,
        Syncing,
    }

    public enum RequestSource
    {
        /// <summary>
        /// RequestSource runs from CloseTimeout at 0 to RecoverUnsent at 17, so inserting or
        /// reordering members shifts every later stored number.
        /// </summary>
        CloseTimeout,
        CreateTimeout,
        CloseFile,
        CommitPendingFolder,
        MoveChildNode,
        MoveFolder,
        TemporaryToNormal1,
        TemporaryToNormal2,
        DeleteTree,
        DeleteSingle,
        MoveToTemporary,
        MoveToNormal,
        Move,
        OverwriteAsModify,
        OverwriteCleanup,
        MoveRecovery,
        RenameAsModify,
        RecoverUnsent,
    }
}
