/*
 * Runs a full drive resync behind a single-run guard and a chain of dialogs. ResyncAsync claims
 * the _running flag, checks login and asks the file system for readiness, stopping with a dialog
 * when uploads or syncing block it. Otherwise it asks for confirmation, listing unsynced and open
 * files when there are any. Because other work can run while a dialog is awaited, it then checks
 * login and readiness again before calling SyncAllNodesAsync and reporting the outcome in a final
 * dialog.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DriveV4.Core;
using DriveV4.Models;
using Microsoft.UI.Xaml.Controls;

namespace DriveV4.Services;

/// <summary>
/// ドライブの再同期を管理するサービス。<see href="CommandPaletteHandler"/>および<see href="MainWindowHelper"/>から利用する。
/// </summary>
public class ResyncService
{
    private readonly IFileSystem _fileSystem;
    private readonly ApplicationState _applicationState;
    private readonly DialogService _dialogService;
    private readonly ILogContextFactory _logContextFactory;
    /// <summary>
    /// 0 while idle and 1 while a resync runs; it is only changed through Interlocked.Exchange and
    /// Volatile.Write.
    /// </summary>
    private int _running;

    /// <summary>
    /// <see cref="ResyncService"/>クラスの新しいインスタンスを初期化する。
    /// </summary>
    /// <param name="fileSystem"><see cref="IFileSystem"/>インターフェイスのインスタンス</param>
    /// <param name="applicationState"><see cref="ApplicationState"/>クラスのインスタンス</param>
    /// <param name="dialogService"><see cref="DialogService"/>クラスのインスタンス</param>
    /// <param name="logContextFactory">ログ作成用のファクトリ</param>
    public ResyncService(IFileSystem fileSystem, ApplicationState applicationState, DialogService dialogService, ILogContextFactory logContextFactory)
    {
        _fileSystem = fileSystem;
        _applicationState = applicationState;
        _dialogService = dialogService;
        _logContextFactory = logContextFactory;
    }

    /// <summary>
    /// ドライブの同期を行う
    /// </summary>
    /// <param name="alreadyPrompted">確認ダイアログが呼び出し元で表示済みであれば<loc>true</loc></param>
    /// <returns>非同期操作を表す <see cref="Task"/> オブジェクト。</returns>
    public async Task ResyncAsync(bool alreadyPrompted = false)
    {
        // 二重実行ガード（コマンドパレット と 常駐メニュー の両方から呼ばれるため予約枠も含めて防ぐ）
        if (Interlocked.Exchange(ref _running, 1) == 1)
        {
            // Exchange returned 1, so another call already owns the flag; this return lies outside
            // the try, so the owner's flag is not cleared.
            return;
        }

        // Every exit from here reaches the finally that resets the flag, including early returns
        // and exceptions thrown by dialogs.
        try
        {
            using var logContext = _logContextFactory.Create(nameof(ResyncService) + ":" + nameof(ResyncAsync));

            if (!_applicationState.IsLoggedIn)
            {
                logContext.Builder.LogMessage("Not logged in");
                return;
            }

            var title = LocalizeHelper.GetLocalizedString("UI_ResyncingTheDrive");

            // アップロード中またはファイル同期中は再同期できない（Message_ResyncBlocked* と対になる検出）
            var readiness = _fileSystem.CheckResyncReadiness();
            logContext.Builder.LogMessage($"Blocker={readiness.Blocker} Unsynced={readiness.UnsyncedPaths.Length} Open={readiness.OpenFilePaths.Length}");
            // Uploading or Syncing shows a dialog and ends the run; any other blocker value lets
            // it continue.
            if (await ShowBlockedIfNeededAsync(title, readiness.Blocker))
            {
                return;
            }

            // The warning dialog takes the place of the plain confirmation and is shown even when
            // alreadyPrompted is true.
            if (readiness.HasWarnings)
            {
                // 未同期ファイル or ファイル使用中 が検出された場合
                if (!await _dialogService.ShowDialogAsync(title, BuildWarningMessage(readiness), LocalizeHelper.GetLocalizedString("UI_ResyncAnyway"), LocalizeHelper.GetLocalizedString("UI_Cancel"), ContentDialogButton.Close))
                {
                    logContext.Builder.LogMessage("Canceled by user (warnings)");
                    return;
                }
            }
            else if (!alreadyPrompted)
            {
                if (!await _dialogService.ShowDialogAsync(title, LocalizeHelper.GetLocalizedString("Message_ResyncingTheDrive"), LocalizeHelper.GetLocalizedString("UI_OK"), LocalizeHelper.GetLocalizedString("UI_Cancel")))
                {
                    logContext.Builder.LogMessage("Canceled by user");
                    return;
                }
            }

            // 確認ダイアログの間に退職等でログアウトしていたら実行しない（退職直後にマウントを復活させない）
            if (!_applicationState.IsLoggedIn)
            {
                logContext.Builder.LogMessage("Logged out while confirming");
                return;
            }

            // ダイアログの間に走査が始まっていないか最終確認する（プロンプト中の他操作とのレースを防ぐ）
            if (await ShowBlockedIfNeededAsync(title, _fileSystem.CheckResyncReadiness().Blocker))
            {
                return;
            }

            // ここから実処理
            try
            {
                // Any exception is logged and reported with a failure dialog; the return still
                // passes through the finally, so a later resync can run.
                await _fileSystem.SyncAllNodesAsync();
            }
            catch (Exception knownException)
            {
                logContext.Builder.LogException(knownException);
                await _dialogService.ShowDialogAsync(title, LocalizeHelper.GetLocalizedString("Message_ResyncFailed"), LocalizeHelper.GetLocalizedString("UI_OK"));
                return;
            }

            // 処理終了
            logContext.Builder.LogMessage("Completed");
            await _dialogService.ShowDialogAsync(title, LocalizeHelper.GetLocalizedString("Message_ResyncingCompleted"), LocalizeHelper.GetLocalizedString("UI_OK"));
        }
        finally
        {
            // Releases the guard so that the next Interlocked.Exchange on any thread reads 0 and
            // may start a run.
            Volatile.Write(ref _running, 0);
        }
    }

    /// <summary>
    /// 再同期が実行できない状態であればダイアログを表示する。
    /// </summary>
    /// <param name="title">ダイアログのタイトル</param>
    /// <param name="blocker">再同期を阻害する状態</param>
    /// <returns>表示した場合は<loc>true</loc>、実行可能であれば<loc>false</loc></returns>
    private async Task<bool> ShowBlockedIfNeededAsync(string title, ResyncBlocker blocker)
    {
        // Uploading and Syncing each map to a localized message; every other value yields null,
        // which means no dialog and a result of false.
        var message = blocker switch
        {
            ResyncBlocker.Uploading => LocalizeHelper.GetLocalizedString("Message_ResyncBlockedByUploads"),
            ResyncBlocker.Syncing => LocalizeHelper.GetLocalizedString("Message_ResyncBlockedBySyncing"),
            _ => null
        };
        if (message == null)
        {
            return false;
        }

        await _dialogService.ShowDialogAsync(title, message, LocalizeHelper.GetLocalizedString("UI_OK"));
        return true;
    }

    /// <summary>
    /// The unsynced section comes before the open-files section; TrimEnd drops the blank line left
    /// after the last section, so one unsynced path and no open files give just the heading and one
    /// bullet line.
    /// </summary>
    private string BuildWarningMessage(ResyncReadiness readiness)
    {
        var builder = new StringBuilder();
        AppendPaths(builder, LocalizeHelper.GetLocalizedString("Message_ResyncUnsyncedFiles"), readiness.UnsyncedPaths);
        AppendPaths(builder, LocalizeHelper.GetLocalizedString("Message_ResyncOpenFiles"), readiness.OpenFilePaths);
        return builder.ToString().TrimEnd();
    }

    /// <summary>
    /// An empty array adds nothing, so that heading is left out. Each path is appended right after
    /// DriveLetter with no separator. Ten or more paths add the truncation notice before the
    /// trailing blank line.
    /// </summary>
    private void AppendPaths(StringBuilder builder, string heading, string[] paths)
    {
        if (paths.Length == 0)
        {
            return;
        }
        builder.AppendLine(heading);
        foreach (var path in paths)
        {
            builder.AppendLine("・" + _applicationState.DriveLetter + path);
        }
        if (paths.Length >= 10)
        {
            builder.AppendLine(LocalizeHelper.GetLocalizedString("Message_ResyncListTruncated"));
        }
        builder.AppendLine();
    }
}
