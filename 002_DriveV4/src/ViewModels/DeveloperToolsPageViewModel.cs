/*
 * Backs a developer tools page whose commands toggle recording on the drive, dump the file
 * system's nodes or file processes as JSON files, open the two-factor code dialog, and publish a
 * test file-system event. IsRecording mirrors the drive's own property, so it follows the drive
 * whether or not these commands changed it. Subscriptions and properties share one disposable bag
 * released by Dispose.
 */
using DriveV4.Core;
using MessagePipe;
using System;
using System.IO;
using ZLogger;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Encodings.Web;

using Microsoft.UI.Xaml.Controls;

using R3;
using DriveV4.Services;

namespace DriveV4.ViewModels;

[ViewModel]
public class DeveloperToolsPageViewModel : IDisposable
{
    public BindableReactiveProperty<bool> IsRecording { get; }

    public BindableReactiveProperty<string> NumberDialogResult { get; }

    public ReactiveCommand<Unit> StartRecording { get; }

    public ReactiveCommand<Unit> StopRecording { get; }

    public ReactiveCommand<Unit> ExportNodesCommand { get; }

    public ReactiveCommand<Unit> ExportFileProcessesCommand { get; }

    public ReactiveCommand<Unit> ShowNumberDialogCommand { get; }

    public ReactiveCommand<Unit> ShowToastCommand { get; }

    DisposableBag _disposable;

    public void Dispose()
    {
        _disposable.Dispose();
    }

    public DeveloperToolsPageViewModel(Drive drive, IFileSystem fileSystem, IPublisher<FileSystemEvent> fileSystemEventPublisher, DriveEnvironments driveEnvironments, TimeProvider timeProvider, DialogService dialogService)
    {
        // The current value is pushed on subscribe, so the false seed holds only until the drive
        // reports its state.
        IsRecording = drive.ObservePropertyChanged(x => x.IsRecording, pushCurrentValueOnSubscribe: true)
            .ToBindableReactiveProperty(false)
            .AddTo(ref _disposable);

        // Shows a dash until the dialog has returned a result once.
        NumberDialogResult = new BindableReactiveProperty<string>("-").AddTo(ref _disposable);

        StartRecording = new ReactiveCommand<Unit>();
        StartRecording.Subscribe(_ =>
        {
            drive.StartRecording();

        }).AddTo(ref _disposable);

        StopRecording = new ReactiveCommand<Unit>();
        StopRecording.Subscribe(_ =>
        {
            drive.StopRecording();

        }).AddTo(ref _disposable);

        ExportNodesCommand = new ReactiveCommand<Unit>();
        ExportNodesCommand.Subscribe(_ =>
        {
            // Null properties are left out, non-ASCII text such as Japanese paths stays unescaped,
            // enums are written by name, and IntPtr values go through the custom converter.
            var txt = JsonSerializer.Serialize(fileSystem.GetNodes(), new JsonSerializerOptions(JsonSerializerDefaults.General)
            {
                WriteIndented = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                Converters =
                {
                    new IntPtrJsonConverter(),
                    new JsonStringEnumConverter(),
                },
            });

            var folder = driveEnvironments.DevLogFolder;
            // The file name carries local time to the second in yyyyMMdd_HHmmss form;
            // File.WriteAllText replaces an existing file, so two exports within one second keep
            // only the last.
            File.WriteAllText(Path.Combine(folder, $"Nodes_{timeProvider.GetUtcNow().DateTime.ToLocalTime():yyyyMMdd_HHmmss}.json"), txt);
        }).AddTo(ref _disposable);

        ExportFileProcessesCommand = new ReactiveCommand<Unit>();
        ExportFileProcessesCommand.Subscribe(_ =>
        {
            // Uses the same serializer settings as the node export.
            var txt = JsonSerializer.Serialize(fileSystem.GetFileProcesses(), new JsonSerializerOptions(JsonSerializerDefaults.General)
            {
                WriteIndented = true,
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                Converters =
                {
                    new IntPtrJsonConverter(),
                    new JsonStringEnumConverter(),
                },
            });

            var folder = driveEnvironments.DevLogFolder;
            // Written to the same developer log folder as the node dumps, told apart by the
            // FileProcesses_ prefix.
            File.WriteAllText(Path.Combine(folder, $"FileProcesses_{timeProvider.GetUtcNow().DateTime.ToLocalTime():yyyyMMdd_HHmmss}.json"), txt);
        }).AddTo(ref _disposable);

        ShowNumberDialogCommand = new ReactiveCommand<Unit>();
        // Sequential queues repeated clicks so only one dialog is awaited at a time.
        ShowNumberDialogCommand.SubscribeAwait(async (_, ct) =>
        {
            var (ok, type, code) = await dialogService.ShowTwoFactorCodeInputDialogAsync("二段階認証", "OK", "キャンセル");

            NumberDialogResult.Value = type.ToString() ?? "(null):" + code;

        }, AwaitOperation.Sequential).AddTo(ref _disposable);

        ShowToastCommand = new ReactiveCommand<Unit>();
        ShowToastCommand.SubscribeAwait(async (_, ct) =>
        {
            // Publishes a test event with a sample path and user name so the toast
            // pipeline can be exercised without an actual upload.
            fileSystemEventPublisher.Publish(new FileSystemEvent(FileSystemEventType.TestEvent, [
                @"V:\共有フォルダ\Folder\Text.xlsx",
                "ユーザー001"
            ]));
        }, AwaitOperation.Sequential).AddTo(ref _disposable);
    }
}
