/*
 * Hosts a virtual drive through the OBSARIO driver component and routes its filesystem callbacks
 * to an IDriveEventHandler. The constructor checks the driver, attaches every callback and
 * subscribes to update messages. Mount then configures storage and adds a drive letter, and
 * Unmount tears these down in reverse. Each callback resolves the calling process and wraps the
 * handler call between StartEvent and EndEvent of the DriveEventLogger. Update messages go into a
 * blocking queue that one background thread drains into NotifyDirectoryChange. A volatile flag
 * keeps anything from being queued while no notify thread is running.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading;
using callback.OBSARIOConnect;
using MessagePipe;

namespace DriveV4.Core
{
    public class Drive : BindableBase, IDisposable
    {
        private readonly DriveEnvironments _driveEnvironments;

        private readonly IDriveEventHandler _driveEventHandler;

        private readonly DriveEventLogger _driveEventLogger;

        private readonly TimeProvider _timeProvider;
        private readonly IProcessNameResolver _processNameResolver;
        private readonly ILogContextFactory _logContextFactory;
        private const string ProductGuid = "{F126D0E7-C797-4D09-9AC0-ABD639CE5858}";
        private const string OBSARIOConnectRuntimeLicense = "YOUR_OBSARIO_CONNECT_RUNTIME_LICENSE";

        private const int SectorSize = 512;

        private readonly OBSARIO _obsario = new OBSARIO(OBSARIOConnectRuntimeLicense);

        /// <summary>
        /// Unbounded queue shared by the subscriber callback, which adds, and the notify thread,
        /// which takes. CompleteAdding is never called, so only cancellation ends the consumer.
        /// </summary>
        private readonly BlockingCollection<DirectoryChangeNotification> _notifyQueue = new();

        private bool _isMounted;

        private bool _isRecording;

        private Thread? _notifyThread;
        private CancellationTokenSource? _notifyCancellation;
        /// <summary>
        /// Written by Mount and Unmount on the caller's thread and read by whatever thread
        /// publishes update messages, hence volatile. It is true only while a notify thread is
        /// running.
        /// </summary>
        private volatile bool _acceptsNotifications;

        public string DriveLetter { get; private set; } = "V:";

        public Drive(IDriveEventHandler driveEventHandler,
                     DriveEventLogger driveEventLogger,
                     DriveEnvironments driveEnvironments,
                     ISubscriber<NotifyUpdateMessage> subscriber,
                     TimeProvider timeProvider,
                     IProcessNameResolver processNameResolver,
                     ILogContextFactory logContextFactory)
        {
            // The check runs before any field is assigned, so a failed check leaves no handlers
            // attached and no subscription made.
            if (_obsario.GetDriverStatus(ProductGuid, 2) != 4) // 4: Installed
            {
                throw new Exception("OBSARIO Driver is not installed.");
            }
            _driveEventHandler = driveEventHandler;
            _driveEventLogger = driveEventLogger;
            _driveEnvironments = driveEnvironments;
            _timeProvider = timeProvider;
            _processNameResolver = processNameResolver;
            _logContextFactory = logContextFactory;

            // Handlers are attached once here, not in Mount, so repeated Mount and Unmount cycles
            // reuse the same wiring. Dispose detaches the same set.
            _obsario.OnMount += CbOnMount;
            _obsario.OnUnmount += CbUnmount;
            _obsario.OnGetVolumeSize += CbGetVolumeSize;
            _obsario.OnGetVolumeLabel += CbGetVolumeLabel;
            _obsario.OnSetVolumeLabel += CbSetVolumeLabel;
            _obsario.OnGetVolumeId += CbGetVolumeId;
            _obsario.OnCreateFile += CbCreateFile;
            _obsario.OnOpenFile += CbOpenFile;
            _obsario.OnCloseFile += CbCloseFile;
            _obsario.OnGetFileInfo += CbGetFileInfo;
            _obsario.OnIsDirectoryEmpty += CbIsDirectoryEmpty;
            _obsario.OnEnumerateDirectory += CbEnumerateDirectory;
            _obsario.OnCloseDirectoryEnumeration += CbCloseDirectoryEnumeration;
            _obsario.OnSetAllocationSize += CbSetAllocationSize;
            _obsario.OnSetFileSize += CbSetFileSize;
            _obsario.OnSetFileAttributes += CbSetFileAttributes;
            _obsario.OnCanFileBeDeleted += CbCanFileBeDeleted;
            _obsario.OnDeleteFile += CbDeleteFile;
            _obsario.OnRenameOrMoveFile += CbRenameOrMoveFile;
            _obsario.OnReadFile += CbReadFile;
            _obsario.OnWriteFile += CbWriteFile;

            // Maps each message type to a NotifyFlag and queues it; the queue drops it silently
            // when no notify thread is running. Null messages and unknown types are ignored. Test
            // is sent as a MetaDataModified change with the wait argument set to true.
            _ = subscriber.Subscribe(e =>
            {
                if (e is not null)
                {
                    var Path = e.Path;
                    var eventType = e.EventType;

                    switch (eventType)
                    {
                        case NotifyUpdateMessageType.Create:
                            EnqueueDirectoryChanged(Path, NotifyFlag.Added);
                            break;

                        case NotifyUpdateMessageType.Modify:
                            EnqueueDirectoryChanged(Path, NotifyFlag.Modified);
                            break;

                        case NotifyUpdateMessageType.Delete:
                            EnqueueDirectoryChanged(Path, NotifyFlag.Removed);
                            break;

                        case NotifyUpdateMessageType.MetadataModify:
                            EnqueueDirectoryChanged(Path, NotifyFlag.MetaDataModified);
                            break;

                        case NotifyUpdateMessageType.ModifiedNotInvalidate:
                            EnqueueDirectoryChanged(Path, NotifyFlag.ModifiedNotInvalidate);
                            break;

                        case NotifyUpdateMessageType.Test:
                            EnqueueDirectoryChanged(Path, NotifyFlag.MetaDataModified, "", true);
                            break;

                        default:
                            break;
                    }
                }
            });
        }

        /// <summary>
        /// Both properties go through SetProperty of the base class, so their changes are raised
        /// the same way as other bindable state.
        /// </summary>
        public bool IsMounted
        {
            get => _isMounted;
            set => SetProperty(ref _isMounted, value);
        }

        public bool IsRecording
        {
            get => _isRecording;
            set => SetProperty(ref _isRecording, value);
        }

        /// <summary>
        /// Unmounts first, while the handlers are still attached, so the driver's unmount callbacks
        /// still reach the handler. After that, each handler attached in the constructor is
        /// removed.
        /// </summary>
        public void Dispose()
        {
            Unmount();
            _obsario.OnMount -= CbOnMount;
            _obsario.OnUnmount -= CbUnmount;
            _obsario.OnGetVolumeSize -= CbGetVolumeSize;
            _obsario.OnGetVolumeLabel -= CbGetVolumeLabel;
            _obsario.OnSetVolumeLabel -= CbSetVolumeLabel;
            _obsario.OnGetVolumeId -= CbGetVolumeId;
            _obsario.OnCreateFile -= CbCreateFile;
            _obsario.OnOpenFile -= CbOpenFile;
            _obsario.OnCloseFile -= CbCloseFile;
            _obsario.OnGetFileInfo -= CbGetFileInfo;
            _obsario.OnIsDirectoryEmpty -= CbIsDirectoryEmpty;
            _obsario.OnEnumerateDirectory -= CbEnumerateDirectory;
            _obsario.OnCloseDirectoryEnumeration -= CbCloseDirectoryEnumeration;
            _obsario.OnSetAllocationSize -= CbSetAllocationSize;
            _obsario.OnSetFileSize -= CbSetFileSize;
            _obsario.OnSetFileAttributes -= CbSetFileAttributes;
            _obsario.OnCanFileBeDeleted -= CbCanFileBeDeleted;
            _obsario.OnDeleteFile -= CbDeleteFile;
            _obsario.OnRenameOrMoveFile -= CbRenameOrMoveFile;
            _obsario.OnReadFile -= CbReadFile;
            _obsario.OnWriteFile -= CbWriteFile;
        }

        /// <summary>
        /// Mounts the drive with the specified drive letter.
        /// </summary>
        /// <remarks>Mounting a drive makes it accessible at the specified drive letter. Ensure that the
        /// drive letter is not already in use before calling this method.</remarks>
        /// <param name="driveLetter">The drive letter to assign to the mounted drive. Must be a single uppercase letter (A-Z), optionally
        /// followed by a colon. The default is "V:".</param>
        /// <exception cref="ArgumentException">Thrown if the specified drive letter is invalid or already in use.</exception>
        public void Mount(string driveLetter = "V:")
        {
            // The pattern accepts only uppercase letters, so "v:" is rejected rather than
            // normalized. Both "V" and "V:" pass.
            if (!Regex.IsMatch(driveLetter, "^[A-Z](:)?$"))
            {
                throw new ArgumentException("Invalid drive letter.");
            }
            // This normalizes to the "X:" form, which is what IsDriveLetterInUse compares against
            // and what AddMountingPoint receives. For example, "V" becomes "V:".
            if (driveLetter.Length == 1)
            {
                driveLetter += ":";
            }
            if (IsDriveLetterInUse(driveLetter))
            {
                throw new ArgumentException("Drive already exists");
            }

            // Properties and Config values are set before Initialize and CreateStorage, and the
            // mounting point is added last. If any step throws, the notify thread is not started
            // and IsMounted stays false.
            DriveLetter = driveLetter;
            _obsario.UseFileIds = false;
            _obsario.UseObjectIds = false;
            _obsario.FireAllOpenCloseEvents = true;

            _obsario.Config($"SectorSize={SectorSize}");
            _obsario.Config("FileCachePolicyPurgeOnClose=True");
            _obsario.Config("ForceFileClose=False");
            _obsario.StorageCharacteristics = 0;

            _obsario.FileSystemName = "exFAT";

            _obsario.SerializeAccess = true;
            _obsario.SerializeEvents = OBSARIOSerializeEvents.seOnOneWorkerThread;

            _obsario.Initialize(ProductGuid);
            _obsario.CreateStorage();
            _obsario.MountMedia(0);
            _obsario.AddMountingPoint(DriveLetter, 65536, 0);

            // The notify thread starts only after the mounting point exists, so queued changes are
            // not sent to a drive that is not yet reachable.
            StartNotifyThread();
            IsMounted = true;
        }

        public void Unmount()
        {
            // Notifications are stopped before teardown so the notify loop does not call into a
            // driver that is being unmounted. The method can also run when nothing was mounted, as
            // Dispose does: each step is guarded by a null check or by Active or StoragePresent.
            StopNotifyThread();
            if (_obsario.Active)
            {
                // Removes mounting points from the highest index down until the list is empty, so
                // the index passed is always valid.
                while (_obsario.MountingPoints.Count > 0)
                {
                    _obsario.RemoveMountingPoint(_obsario.MountingPoints.Count - 1, string.Empty, 0, 0);
                }
                _obsario.UnmountMedia(true);
            }

            if (_obsario.StoragePresent)
            {
                _obsario.DeleteStorage(true);
            }

            IsMounted = false;
        }

        public static bool IsDriveLetterInUse(string driveLetter)
        {
            // Compares the first two characters of each root name, such as "C:\" giving "C:", with
            // the given letter. The comparison is case-sensitive, so callers should pass the
            // uppercase "X:" form as Mount does.
            return DriveInfo.GetDrives().Any(drive => drive.Name.Length >= 2 && drive.Name.Substring(0, 2) == driveLetter);
        }

        public string[] GetAvailableDriveLetters()
        {
            // Codes 65 to 90 are 'A' to 'Z', giving "A:" through "Z:". Except then removes the
            // letters in use and keeps the rest in alphabetical order.
            var allDriveLetters = Enumerable.Range(65, 26)
                .Select(letter => ((char)letter) + ":");

            var usedDriveLetters = DriveInfo.GetDrives()
                .Select(d => d.Name.Substring(0, 2));

            return allDriveLetters.Except(usedDriveLetters).ToArray();
        }

        public void StartRecording()
        {
            _driveEventLogger.StartRecording();
            IsRecording = true;
        }

        public void StopRecording()
        {
            _driveEventLogger.StopRecording();
            // The file name uses the local time derived from the injected TimeProvider's UTC clock
            // in yyyyMMdd_HHmmss form, so two exports within the same second share one name.
            _driveEventLogger.ExportJson(Path.Combine(_driveEnvironments.DevLogFolder, $"DriveEvent_{_timeProvider.GetUtcNow().DateTime.ToLocalTime():yyyyMMdd_HHmmss}.json"));
            IsRecording = false;
        }

        private void CbOnMount(object sender, OBSARIOMountEventArgs e)
        {
            _driveEventHandler.Mount(e);
        }

        private void CbUnmount(object sender, OBSARIOUnmountEventArgs e)
        {
            _driveEventHandler.Unmount(e);
        }

        private void CbGetVolumeSize(object sender, OBSARIOGetVolumeSizeEventArgs e)
        {
            _driveEventHandler.GetVolumeSize(e);
        }

        private void CbGetVolumeLabel(object sender, OBSARIOGetVolumeLabelEventArgs e)
        {
            _driveEventHandler.GetVolumeLabel(e);
        }

        private void CbSetVolumeLabel(object sender, OBSARIOSetVolumeLabelEventArgs e)
        {
            _driveEventHandler.SetVolumeLabel(e);
        }

        private void CbGetVolumeId(object sender, OBSARIOGetVolumeIdEventArgs e)
        {
            _driveEventHandler.GetVolumeId(e);
        }

        private void CbCreateFile(object sender, OBSARIOCreateFileEventArgs e)
        {
            // A zero context means the driver has not yet tagged this file or handle. Fresh values
            // from UniqueIdentifierGenerator are stored on the event, and later events for the
            // same file, such as close or rename, carry them back.
            if (e.FileContext == IntPtr.Zero)
            {
                e.FileContext = new IntPtr(UniqueIdentifierGenerator.GetNextFileContext());
            }
            if (e.HandleContext == IntPtr.Zero)
            {
                e.HandleContext = new IntPtr(UniqueIdentifierGenerator.GetNextHandleContext());
            }
            // Logging brackets only the handler call. EndEvent receives the same event object
            // after the handler has filled in its results.
            var processInfo = GetProcessInfo(e.HandleInfo, e.FileContext, e.HandleContext);
            var info = _driveEventLogger.StartEvent(processInfo, e);
            _driveEventHandler.CreateFile(e, processInfo);
            _driveEventLogger.EndEvent(info, e);
        }

        public void CbOpenFile(object sender, OBSARIOOpenFileEventArgs e)
        {
            // This uses the same context assignment as CbCreateFile, so a file first reached by
            // open rather than create is tagged the same way.
            if (e.FileContext == IntPtr.Zero)
            {
                e.FileContext = new IntPtr(UniqueIdentifierGenerator.GetNextFileContext());
            }
            if (e.HandleContext == IntPtr.Zero)
            {
                e.HandleContext = new IntPtr(UniqueIdentifierGenerator.GetNextHandleContext());
            }
            var processInfo = GetProcessInfo(e.HandleInfo, e.FileContext, e.HandleContext);
            var info = _driveEventLogger.StartEvent(processInfo, e);
            _driveEventHandler.OpenFile(e, processInfo);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbCloseFile(object sender, OBSARIOCloseFileEventArgs e)
        {
            //外部プロセスの情報取得
            var processInfo = GetProcessInfo(e.HandleInfo, e.FileContext, e.HandleContext);
            // Close passes the contexts set during create or open, so the logger can pair this
            // close with its open.
            var info = _driveEventLogger.StartEvent(processInfo, e);
            _driveEventHandler.CloseFile(e, processInfo);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbGetFileInfo(object sender, OBSARIOGetFileInfoEventArgs e)
        {
            // No process lookup is done here; the logger gets ProcessInfo.Empty.
            var info = _driveEventLogger.StartEvent(ProcessInfo.Empty, e);
            _driveEventHandler.GetFileInfo(e);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbIsDirectoryEmpty(object sender, OBSARIOIsDirectoryEmptyEventArgs e)
        {
            // This is the only file or directory callback that is neither logged nor given process
            // information.
            _driveEventHandler.IsDirectoryEmpty(e);
        }

        private void CbEnumerateDirectory(object sender, OBSARIOEnumerateDirectoryEventArgs e)
        {
            //外部プロセスの情報取得
            var handleInfo = GetProcessInfo(e.HandleInfo);
            var info = _driveEventLogger.StartEvent(handleInfo, e);
            _driveEventHandler.EnumerateDirectory(e, handleInfo);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbCloseDirectoryEnumeration(object sender, OBSARIOCloseDirectoryEnumerationEventArgs e)
        {
            var info = _driveEventLogger.StartEvent(ProcessInfo.Empty, e);
            _driveEventHandler.CloseDirectoryEnumeration(e);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbSetAllocationSize(object sender, OBSARIOSetAllocationSizeEventArgs e)
        {
            // Here the context arguments default to 0, so the ProcessInfo carries zero file and
            // handle contexts even when the driver supplied some.
            var handleInfo = GetProcessInfo(e.HandleInfo);
            var info = _driveEventLogger.StartEvent(handleInfo, e);
            _driveEventHandler.SetAllocationSize(e, handleInfo);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbSetFileSize(object sender, OBSARIOSetFileSizeEventArgs e)
        {
            var handleInfo = GetProcessInfo(e.HandleInfo);
            var info = _driveEventLogger.StartEvent(handleInfo, e);
            _driveEventHandler.SetFileSize(e, handleInfo);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbSetFileAttributes(object sender, OBSARIOSetFileAttributesEventArgs e)
        {
            var handleInfo = GetProcessInfo(e.HandleInfo);
            var info = _driveEventLogger.StartEvent(handleInfo, e);
            _driveEventHandler.SetFileAttributes(e, handleInfo);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbCanFileBeDeleted(object sender, OBSARIOCanFileBeDeletedEventArgs e)
        {
            var handleInfo = GetProcessInfo(e.HandleInfo);
            var info = _driveEventLogger.StartEvent(handleInfo, e);
            _driveEventHandler.CanFileBeDeleted(e, handleInfo);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbDeleteFile(object sender, OBSARIODeleteFileEventArgs e)
        {
            var info = _driveEventLogger.StartEvent(ProcessInfo.Empty, e);
            _driveEventHandler.DeleteFile(e);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbRenameOrMoveFile(object sender, OBSARIORenameOrMoveFileEventArgs e)
        {
            // Unlike the other handle-based callbacks, rename also records the file and handle
            // contexts.
            var handleInfo = GetProcessInfo(e.HandleInfo, e.FileContext, e.HandleContext);
            var info = _driveEventLogger.StartEvent(handleInfo, e);
            _driveEventHandler.RenameOrMoveFile(e, handleInfo);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbReadFile(object sender, OBSARIOReadFileEventArgs e)
        {
            //外部プロセスの情報取得
            var handleInfo = GetProcessInfo(e.HandleInfo);
            var info = _driveEventLogger.StartEvent(handleInfo, e);
            _driveEventHandler.ReadFile(e, handleInfo);
            _driveEventLogger.EndEvent(info, e);
        }

        private void CbWriteFile(object sender, OBSARIOWriteFileEventArgs e)
        {
            //外部プロセスの情報取得
            var handleInfo = GetProcessInfo(e.HandleInfo);
            var info = _driveEventLogger.StartEvent(handleInfo, e);
            _driveEventHandler.WriteFile(e, handleInfo);
            _driveEventLogger.EndEvent(info, e);
        }

        /// <summary>
        /// Each of the three lookups is tried on its own, so one failure does not lose the others.
        /// A failed id or thread lookup yields -1. A failed name lookup falls back to the resolver,
        /// which gets the id (possibly -1) and the exception. The contexts default to 0 for
        /// callbacks that do not pass them.
        /// </summary>
        private ProcessInfo GetProcessInfo(long handleInfo, long fileContext = 0, long handleContext = 0)
        {
            int processId;
            try
            {
                processId = _obsario.GetHandleCreatorProcessId(handleInfo);
            }
            catch
            {
                processId = -1;
            }
            string processFullName;
            try
            {
                processFullName = _obsario.GetHandleCreatorProcessName(handleInfo);
            }
            catch (Exception ex)
            {
                processFullName = _processNameResolver.Resolve(processId, ex);
            }
            int threadId;
            try
            {
                threadId = _obsario.GetHandleCreatorThreadId(handleInfo);
            }
            catch
            {
                threadId = -1;
            }

            return new ProcessInfo
            {
                HandleInfo = handleInfo,
                ProcessId = processId,
                ProcessFullName = processFullName,
                ThreadId = threadId,
                FileContext = fileContext,
                HandleContext = handleContext,
            };
        }

        public static int ExceptionToErrorCode(Exception ex)
        {
            // Arm order matters. FileNotFoundException, DirectoryNotFoundException and
            // DriveNotFoundException derive from IOException, so they must come before the
            // IOException arm or they would map to 995. Any other IOException uses the native code
            // of an inner Win32Exception when present.
            return ex switch
            {
                FileNotFoundException => 2, // ERROR_FILE_NOT_FOUND
                DirectoryNotFoundException => 3, // ERROR_PATH_NOT_FOUND
                DriveNotFoundException => 15, // ERROR_INVALID_DRIVE
                OperationCanceledException => 995, // ERROR_OPERATION_ABORTED
                UnauthorizedAccessException => 5, // ERROR_ACCESS_DENIED
                Win32Exception win => win.NativeErrorCode,
                IOException => ex.InnerException is Win32Exception inner ? inner.NativeErrorCode : 995,
                _ => 1359, // ERROR_INTERNAL_ERROR
            };
        }

        /// <summary>
        /// One queued change. Every enqueue in this class leaves NewName empty.
        /// </summary>
        private readonly record struct DirectoryChangeNotification(string Path, NotifyFlag Action, string NewName = "", bool Wait = false);

        private void EnqueueDirectoryChanged(string path, NotifyFlag action, string newName = "", bool wait = false)
        {
            // This drops the message when no notify thread runs, so the queue cannot grow while
            // the drive is unmounted.
            if (!_acceptsNotifications)
            {
                return;
            }

            _notifyQueue.Add(new DirectoryChangeNotification(path, action, newName, wait));
        }

        private void StartNotifyThread()
        {
            // Stopping any previous thread and clearing leftovers ensures a single consumer, with
            // no stale paths from an earlier mount.
            StopNotifyThread();
            DiscardQueuedNotifications();

            _notifyCancellation = new CancellationTokenSource();
            // The token is captured in a local so the loop keeps watching its own source even
            // after the field is replaced or set to null.
            var token = _notifyCancellation.Token;
            _notifyThread = new Thread(() => NotifyLoop(token))
            {
                IsBackground = true,
                Name = "DriveDirectoryChangeNotifier",
            };
            _notifyThread.Start();
            // The flag is set only after Start, so no message is queued before a consumer exists.
            _acceptsNotifications = true;
        }

        private void StopNotifyThread()
        {
            // The flag is cleared first so the subscriber stops adding while the thread is being
            // cancelled. Messages that slip in are removed by the final discard.
            _acceptsNotifications = false;

            if (_notifyCancellation is null)
            {
                return;
            }

            _notifyCancellation.Cancel();
            // Waits at most five seconds. On timeout an error is logged and cleanup continues
            // anyway.
            if (_notifyThread?.Join(TimeSpan.FromSeconds(5)) == false)
            {
                using var log = _logContextFactory.Create("Drive:StopNotifyThread");
                log.Builder.LogError("Notify thread did not stop within the timeout.");
            }
            _notifyCancellation.Dispose();
            _notifyCancellation = null;
            _notifyThread = null;
            DiscardQueuedNotifications();
        }

        private void DiscardQueuedNotifications()
        {
            while (_notifyQueue.TryTake(out _))
            {
            }
        }

        private void NotifyLoop(CancellationToken cancellationToken)
        {
            try
            {
                // This blocks until an item arrives or the token is cancelled. Cancellation raises
                // OperationCanceledException, which is caught below to end the thread quietly, and
                // items still queued are left for DiscardQueuedNotifications.
                foreach (var notification in _notifyQueue.GetConsumingEnumerable(cancellationToken))
                {
                    try
                    {
                        // The Active check skips messages that arrive while the media is not
                        // mounted. Errors are caught per item, so one failure does not stop the
                        // loop.
                        if (_obsario.Active)
                        {
                            _obsario.NotifyDirectoryChange(notification.Path, (int)notification.Action, notification.NewName, notification.Wait);
                        }
                    }
                    catch (OBSARIOConnectException)
                    {
                        // The driver can be unmounted during the short window between the check and the call.
                    }
                    catch (Exception ex)
                    {
                        // Failures other than driver exceptions are logged, and the loop moves on
                        // to the next message.
                        using var log = _logContextFactory.Create("Drive:NotifyLoop");
                        log.Builder.LogException(ex);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }
    }
}
