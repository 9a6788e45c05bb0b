/*
 * Reports what blocks a drive resync and which paths are unsynced or open; a non-empty list of
 * either kind means warnings.
 */
namespace DriveV4.Core;

/// <summary>
/// Drive の再同期前準備状況の診断結果です。
/// </summary>
public sealed record ResyncReadiness(
    ResyncBlocker Blocker,
    string[] UnsyncedPaths,
    string[] OpenFilePaths)
{
    public const int MaxListedPaths = 10;

    public bool HasWarnings => UnsyncedPaths.Length > 0 || OpenFilePaths.Length > 0;
}
