/*
 * Lets the user pick files from the log folder, add a description and upload them. The send
 * command is enabled only while at least one file is selected and no send is running. Running it
 * rebuilds a temporary staging folder that holds a JSON report and copies of the chosen files. It
 * zips that folder to a dated temporary file and uploads the zip through the send-log service,
 * mapping upload progress to ProgressValue. It then shows a dialog with the result.
 */
using System;
using System.Linq;
using System.Text.Json;
using DriveV4.Core;
using DriveV4.Extensions;
using DriveV4.Models;
using DriveV4.Services;
using R3;
using System.IO;
using System.IO.Compression;

namespace DriveV4.ViewModels;

[ViewModel]
public class SendLogViewModel : IDisposable
{
    private DisposableBag _disposableBag;

    public BindableReactiveProperty<bool> IsSending { get; set; } = new(false);
    public BindableReactiveProperty<double> ProgressValue { get; set; } = new(0.0);

    public SendLogViewModel(
        DriveEnvironments driveEnvironments,
        ApplicationState applicationState,
        IUserConfigService userConfigService,
        DialogService dialogService,
        SendLogService sendLogService,
        TimeProvider timeProvider,
        ILogContextFactory logContextFactory)
    {
        // The folder is listed once at construction, so log files written later appear only in a
        // new instance.
        var files = Directory.GetFiles(driveEnvironments.LogFolder)
            .Select(x => new LogFileViewModel
            {
                Name = Path.GetFileName(x),
                FullPath = x
            })
            .ToArray();
        LogFiles = new BindableReactiveProperty<LogFileViewModel[]>(files);
        SelectedItems = new BindableReactiveProperty<LogFileViewModel[]>(Array.Empty<LogFileViewModel>());
        Description = new BindableReactiveProperty<string>();

        // CombineLatest emits once both sources have a value, which the reactive properties supply
        // on subscribe. Example: one selected file while not sending gives [true, true], so All
        // yields true and the command is enabled.
        SendLogCommand = Observable.CombineLatest(
                SelectedItems.Select(x => x.Any()),
                IsSending.Select(x => !x))
            .Select(x => x.All(y => y))
            .ToReactiveCommand()
            .AddTo(ref _disposableBag);

        SendLogCommand.SubscribeAwait(async (_, cancellationToken) =>
        {
            var logContext = logContextFactory.Create("SendLogPageViewModel:SendLogCommand");
            try
            {
                // Setting IsSending feeds the enabling source above, so the command stays disabled
                // until the finally block resets it.
                IsSending.Value = true;

                try
                {
                    var logFolder = Path.Combine(Path.GetTempPath(), "DriveV4Log");
                    if (!Directory.Exists(logFolder))
                    {
                        Directory.CreateDirectory(logFolder);
                    }

                    // Everything in the staging folder is zipped below. Clearing it first keeps
                    // files from an earlier send out of this archive.
                    foreach (var file in Directory.GetFiles(logFolder))
                    {
                        File.Delete(file);
                    }

                    // The name carries only the date, so sends on the same day reuse one path. The
                    // old zip is removed first.
                    var zipFilePath = Path.Combine(Path.GetTempPath(), $"DriveV4Log_{timeProvider.GetLocalNow():yyyyMMdd}.zip");
                    if (File.Exists(zipFilePath))
                    {
                        File.Delete(zipFilePath);
                    }

                    // The domain and login id come from the current session when set, otherwise
                    // from the saved user config.
                    var report = new ReportModel
                    {
                        Description = Description.Value,
                        DriveVersion = App.Current.VersionString,
                        WindowsVersion = Environment.OSVersion.ToString(),
                        Domain = applicationState.CurrentDomain ?? userConfigService.UserConfig.Company,
                        LoginId = applicationState.CurrentLoginId ?? userConfigService.UserConfig.LoginId
                    };

                    var reportPath = Path.Combine(logFolder, "report.json");
                    var reportJson = JsonSerializer.Serialize(report, new JsonSerializerOptions
                    {
                        WriteIndented = true
                    });
                    File.WriteAllText(reportPath, reportJson);

                    // Selected files deleted since the list was read are skipped instead of making
                    // the copy throw.
                    foreach (var file in SelectedItems.Value.Where(x => File.Exists(x.FullPath)))
                    {
                        File.Copy(file.FullPath, Path.Combine(logFolder, file.Name));
                    }

                    await using var fileStream = new FileStream(zipFilePath, FileMode.Create);
                    // leaveOpen is true so that disposing the archive, which finishes the zip,
                    // does not close the file stream that is uploaded next.
                    using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create, true))
                    {
                        var files = Directory.GetFiles(logFolder);
                        foreach (var file in files)
                        {
                            archive.CreateEntryFromFile(file, Path.GetFileName(file));
                        }
                    }
                    // Rewinding lets the upload read the finished zip from its first byte.
                    fileStream.Position = 0;
                    // Progress is the transferred byte ratio, for example 512 of 2048 bytes gives
                    // 0.25. Progress<T> reports on the synchronization context captured when it is
                    // created.
                    await sendLogService.SendLogAsync(report, fileStream,
                        new Progress<StreamProgress>(progress => { ProgressValue.Value = (double)progress.BytesTransferred / progress.ContentLength; }));
                    await dialogService.ShowDialogAsync("ログ送信", "送信しました", "OK");
                }
                catch (Exception ex)
                {
                    // Any failure while staging, zipping or uploading is logged and shown in a
                    // dialog instead of propagating out of the command.
                    logContext.Builder.LogException(ex);
                    await dialogService.ShowDialogAsync("ログ送信", "送信できませんでした", "OK");
                }
                finally
                {
                    // Runs after success or failure. It re-enables the command and clears the
                    // progress bar.
                    IsSending.Value = false;
                    ProgressValue.Value = 0.0;
                }
            }
            finally
            {
                // The outer finally disposes the log context even if the error dialog itself
                // throws.
                logContext.Dispose();
            }
        });
    }

    public BindableReactiveProperty<LogFileViewModel[]> LogFiles { get; set; }

    public BindableReactiveProperty<LogFileViewModel[]> SelectedItems { get; set; }

    public BindableReactiveProperty<string> Description { get; set; }

    public ReactiveCommand<Unit> SendLogCommand { get; set; }

    public void Dispose()
    {
        _disposableBag.Dispose();
    }
}

/// <summary>
/// Name is the bare file name used when copying into the staging folder, so it becomes the entry
/// name in the zip. FullPath is the source file read for the copy.
/// </summary>
public class LogFileViewModel
{
    public string Name { get; set; }

    public string FullPath { get; set; }
}
