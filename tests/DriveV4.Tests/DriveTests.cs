/*
 * Sends driver-style requests to IDriveEventHandler and checks the results in both the drive's
 * node tree and the server's nodes. Each request is a parameter object turned into event args by
 * ToArgs. Each test first seeds the same small tree, then starts the drive. WaitUntilAsync polls
 * because syncs, uploads, moves and deletes finish in the background. Some tests lower server
 * limits or end the session or device approval to reach the fallback paths, and put the limits
 * back in finally blocks.
 */
using System.IO.Hashing;
using System.Runtime.InteropServices;
using System.Text;
using ServerNode = DriveApiServer.Node;
using DriveV4.Core;
using MessagePipe;

namespace DriveV4.Tests;

/// <summary>
/// The drive's jobs, from behind the driver's licence check: the driver's event args go to
/// DriveEventHandler, then FileSystem, NodeSynchronizer, FileContentsProvider and ApiClient as the
/// app joins them, against the replacement server.
/// </summary>
public class DriveTests
{
    /// <summary>
    /// The lengths differ (14 and 31 bytes), so the sizes tell the two files apart.
    /// </summary>
    private static readonly byte[] A = Encoding.UTF8.GetBytes("alpha contents");
    private static readonly byte[] B = Encoding.UTF8.GetBytes("bravo, a little longer contents");

    /// <summary>\Shared\Docs\a.txt and \Shared\b.txt on the server.</summary>
    private static (ServerNode Shared, ServerNode Docs, ServerNode A, ServerNode B) Seed(TestApp app)
    {
        var domain = app.User.Domain;
        // Each parent is added before its children so that their NodeIds exist. The returned tuple
        // lets tests inspect or change these server nodes later.
        var shared = app.Server.AddNode(domain, null, "Shared");
        var docs = app.Server.AddNode(domain, shared.NodeId, "Docs");
        return (shared, docs, app.Server.AddNode(domain, docs.NodeId, "a.txt", A), app.Server.AddNode(domain, shared.NodeId, "b.txt", B));
    }

    /// <summary>A caller as Drive.GetProcessInfo describes it.</summary>
    private static ProcessInfo Caller(long context = 0) => new()
    {
        ProcessId = Environment.ProcessId, ProcessFullName = @"C:\Windows\System32\notepad.exe", FileContext = context, HandleContext = context,
    };

    /// <summary>
    /// The CRC-32 of the bytes as 8 lowercase hex digits, zero-padded (0x1a2b gives "00001a2b"), in
    /// the form compared with the node and server hashes.
    /// </summary>
    private static string Crc(byte[] bytes) => Crc32.HashToUInt32(bytes).ToString("x8");

    [Fact]
    public async Task FullSyncBuildsTheTreeAndRecursesWhenAListingExceedsTheLimit()
    {
        using var app = await TestApp.CreateAsync();
        Seed(app);
        var events = new List<SyncAllNodesEvent>();
        // The subscriber runs on the sync's side while the test reads the list, hence the lock.
        using var subscription = app.Get<IAsyncSubscriber<SyncAllNodesEvent>>().Subscribe((e, _) => { lock (events) events.Add(e); return ValueTask.CompletedTask; });

        var fs = await app.StartDriveAsync();
        await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\Docs\a.txt", out _) && fs.TryGetNode(@"\Shared\b.txt", out _));
        Assert.True(fs.TryGetNode(@"\Shared\Docs", out var docs) && docs.NodeType == NodeType.Folder);
        lock (events)
        {
            Assert.Equal(SyncAllNodesEventType.Start, events[0].EventType);
            // 4 is the seeded count: Shared, Docs, a.txt and b.txt. Progress may come in several
            // CurrentCountEvent batches, so only their sum is checked.
            Assert.Contains(new SyncAllNodesEvent(SyncAllNodesEventType.TotalCountFixEvent, 4), events);
            Assert.Equal(4, events.Where(e => e.EventType == SyncAllNodesEventType.CurrentCountEvent).Sum(e => e.Count));
            // The run must end with CurrentCountFull and then Complete, in that order.
            Assert.Equal([SyncAllNodesEventType.CurrentCountFull, SyncAllNodesEventType.Complete], events.TakeLast(2).Select(e => e.EventType));
        }

        // A listing of more than one node answers only the children: a.txt comes only by recursing into Docs.
        app.Server.ListLimit = 1;
        try
        {
            await fs.SyncAllNodesAsync();
            await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\Docs\a.txt", out _) && fs.TryGetNode(@"\Shared\b.txt", out _));
        }
        finally
        {
            // The limit is restored even if the sync or the wait throws.
            app.Server.ListLimit = 1000;
        }
    }

    [Fact]
    public async Task DeltaSyncBringsServerChangesAndTooManyUpdatedHaltsItUntilAFullSync()
    {
        using var app = await TestApp.CreateAsync();
        var (shared, docs, _, b) = Seed(app);
        var fs = await app.StartDriveAsync();
        await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\b.txt", out _));

        app.Server.AddNode(app.User.Domain, docs.NodeId, "c.txt", A);
        // The server renames b.txt in place, so the delta must add renamed.txt and drop the old
        // path.
        app.Server.MoveNode(b, shared.NodeId, "renamed.txt");
        await fs.SyncDeltaNodesAsync();
        await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\Docs\c.txt", out _) && fs.TryGetNode(@"\Shared\renamed.txt", out _));
        Assert.False(fs.TryGetNode(@"\Shared\b.txt", out _));

        var synchronizer = app.Get<INodeSynchronizer>();
        // With a limit of 0, any change counts as too many for a delta, so the next delta halts
        // instead of applying d.txt.
        app.Server.UpdatedLimit = 0;
        try
        {
            app.Server.AddNode(app.User.Domain, docs.NodeId, "d.txt", A);
            await fs.SyncDeltaNodesAsync();
            await TestApp.WaitUntilAsync(() => synchronizer.IsDeltaSyncHalted.Value);
            Assert.False(fs.TryGetNode(@"\Shared\Docs\d.txt", out _));
        }
        finally
        {
            app.Server.UpdatedLimit = 1000;
        }
        // The halt flag is cleared once the full sync returns, and d.txt then arrives through the
        // full listing.
        await fs.SyncAllNodesAsync();
        Assert.False(synchronizer.IsDeltaSyncHalted.Value);
        await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\Docs\d.txt", out _));
    }

    [Fact]
    public async Task EnumerateDirectoryListsChildrenAndGetFileInfoAnswersNotFound()
    {
        using var app = await TestApp.CreateAsync();
        var (_, docs, _, b) = Seed(app);
        var fs = await app.StartDriveAsync();
        await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\b.txt", out _));
        var handler = app.Get<IDriveEventHandler>();

        var listed = new Dictionary<string, (long Size, DateTime LastWriteTime, long Attributes)>();
        // The context starts at zero, and each call returns one entry and a new context. The loop
        // feeds that context back until FileFound is false.
        var context = nint.Zero;
        while (true)
        {
            var e = new OBSARIOEnumerateDirectoryEventArgsParameters { DirectoryName = @"\Shared", Mask = "*", EnumerationContext = context }.ToArgs();
            handler.EnumerateDirectory(e, Caller());
            Assert.Equal(0, e.ResultCode);
            context = e.EnumerationContext;
            if (!e.FileFound) break;
            listed[e.FileName] = (e.Size, e.LastWriteTime, e.Attributes);
        }
        // The close receives the last context the handler returned.
        handler.CloseDirectoryEnumeration(new OBSARIOCloseDirectoryEnumerationEventArgsParameters { DirectoryName = @"\Shared", EnumerationContext = context }.ToArgs());

        // Only direct children are listed, so a.txt inside Docs is absent. Ordinal order puts
        // "Docs" first because 'D' (68) sorts before 'b' (98).
        Assert.Equal(["Docs", "b.txt"], listed.Keys.Order(StringComparer.Ordinal));
        Assert.Equal(B.Length, listed["b.txt"].Size);
        // Times are compared after ToUniversalTime, with a tolerance of 1 ms.
        Assert.Equal(b.LastWriteTime, listed["b.txt"].LastWriteTime.ToUniversalTime(), TimeSpan.FromMilliseconds(1));
        // The mask checks only the Directory bit, so other attribute bits may also be set.
        Assert.Equal((long)FileAttributes.Directory, listed["Docs"].Attributes & (long)FileAttributes.Directory);
        Assert.Equal(docs.LastWriteTime, listed["Docs"].LastWriteTime.ToUniversalTime(), TimeSpan.FromMilliseconds(1));

        var info = new OBSARIOGetFileInfoEventArgsParameters { FileName = @"\Shared\b.txt" }.ToArgs();
        handler.GetFileInfo(info);
        Assert.True(info.FileExists);
        Assert.Equal(B.Length, info.Size);
        var missing = new OBSARIOGetFileInfoEventArgsParameters { FileName = @"\Shared\missing.txt" }.ToArgs();
        handler.GetFileInfo(missing);
        Assert.False(missing.FileExists);
        // A missing file is an answer and not an error: FileExists is false and ResultCode is 0.
        Assert.Equal(0, missing.ResultCode);
    }

    /// <summary>ReadFile through the handler into a native buffer, as the driver asks.</summary>
    private static byte[] Read(IDriveEventHandler handler, string path, int length)
    {
        // The buffer is native memory, as the driver's buffer is, and the finally block frees it
        // whatever the assertions do.
        var buffer = Marshal.AllocHGlobal(length);
        try
        {
            var e = new OBSARIOReadFileEventArgsParameters { FileName = path, Buffer = buffer, BytesToRead = length }.ToArgs();
            handler.ReadFile(e, Caller());
            Assert.Equal(0, e.ResultCode);
            // Only BytesRead bytes are copied out, so a request longer than the file returns just
            // its contents.
            var bytes = new byte[e.BytesRead];
            Marshal.Copy(buffer, bytes, 0, bytes.Length);
            return bytes;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    [Fact]
    public async Task ReadFileDownloadsIntoTheCacheAndAChangedHashFetchesAgain()
    {
        using var app = await TestApp.CreateAsync();
        var (_, _, _, b) = Seed(app);
        var fs = await app.StartDriveAsync();
        await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\b.txt", out _));
        var handler = app.Get<IDriveEventHandler>();
        var cache = app.Get<IFileContentsProvider>();

        var open = new OBSARIOOpenFileEventArgsParameters { FileName = @"\Shared\b.txt", DesiredAccess = (int)DesiredAccessForFile.ReadData, FileContext = 7, HandleContext = 7 }.ToArgs();
        handler.OpenFile(open, Caller(7));
        // The hash is checked right after the open, before any read, so the open itself must have
        // put the server's contents into the cache.
        Assert.True(cache.TryGetFileHash(b.NodeId, out var hash));
        Assert.Equal(b.Hash, hash);
        Assert.Equal(B, Read(handler, @"\Shared\b.txt", B.Length));
        // A request past the end (the last block of a file) gets the file's bytes only.
        Assert.Equal(B, Read(handler, @"\Shared\b.txt", B.Length + 512));
        // The close uses the same context, 7, as the open, which pairs the two.
        handler.CloseFile(new OBSARIOCloseFileEventArgsParameters { FileName = @"\Shared\b.txt", FileContext = 7, HandleContext = 7 }.ToArgs(), Caller(7));

        // New contents on the server: the delta sync sees another hash and drops the cached copy.
        var changed = Encoding.UTF8.GetBytes("charlie, changed on the server");
        app.Server.SetContent(b, changed);
        await fs.SyncDeltaNodesAsync();
        // The wait compares against Crc(changed), so it passes only once the delta sync has stored
        // the new hash on the local node.
        await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\b.txt", out var n) && n.FileHash == Crc(changed));
        // The read must fetch the new bytes, and the cache's hash becomes the new CRC.
        Assert.Equal(changed, Read(handler, @"\Shared\b.txt", changed.Length));
        Assert.True(cache.TryGetFileHash(b.NodeId, out hash));
        Assert.Equal(Crc(changed), hash);
    }

    /// <summary>CreateFile, SetFileSize, WriteFile and CloseFile through the handler, as the driver sends a save.</summary>
    private static void CreateAndWrite(IDriveEventHandler handler, string path, byte[] contents, long context)
    {
        // Create and close carry the same file and handle context, which pairs them; each caller
        // passes its own number.
        var create = new OBSARIOCreateFileEventArgsParameters { FileName = path, Attributes = (int)FileAttributes.Normal, FileContext = (nint)context, HandleContext = (nint)context }.ToArgs();
        handler.CreateFile(create, Caller(context));
        Assert.Equal(0, create.ResultCode);
        var size = new OBSARIOSetFileSizeEventArgsParameters { FileName = path, Size = contents.Length }.ToArgs();
        handler.SetFileSize(size, Caller());
        // The array is pinned so its address stays fixed while the handler copies from it. Free
        // unpins it.
        var buffer = GCHandle.Alloc(contents, GCHandleType.Pinned);
        try
        {
            var write = new OBSARIOWriteFileEventArgsParameters { FileName = path, Buffer = buffer.AddrOfPinnedObject(), BytesToWrite = contents.Length }.ToArgs();
            handler.WriteFile(write, Caller());
            Assert.Equal(contents.Length, write.BytesWritten);
        }
        finally
        {
            buffer.Free();
        }
        handler.CloseFile(new OBSARIOCloseFileEventArgsParameters { FileName = path, FileContext = (nint)context, HandleContext = (nint)context }.ToArgs(), Caller(context));
    }

    [Fact]
    public async Task CreatedAndWrittenFileIsUploadedWithTheSameBytesAndHash()
    {
        using var app = await TestApp.CreateAsync();
        var (_, docs, _, _) = Seed(app);
        var fs = await app.StartDriveAsync();
        await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\Docs", out _));
        var contents = Encoding.UTF8.GetBytes("written through the drive");

        CreateAndWrite(app.Get<IDriveEventHandler>(), @"\Shared\Docs\new.txt", contents, 11);

        // The wait requires content and not just a name under Docs.
        await TestApp.WaitUntilAsync(() => app.Server.Nodes.Any(n => n.Name == "new.txt" && n.ParentNodeId == docs.NodeId && n.Content is not null));
        var uploaded = app.Server.Nodes.Single(n => n.Name == "new.txt");
        Assert.Equal(contents, uploaded.Content);
        // The server's hash must be the CRC-32 of the written bytes, in the same form that Crc
        // gives.
        Assert.Equal(Crc(contents), uploaded.Hash);
        // The server's answer settles the local node with the server's hash.
        await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\Docs\new.txt", out var n) && n.NodeStatus == NodeStatus.Normal);
        Assert.True(fs.TryGetNode(@"\Shared\Docs\new.txt", out var local));
        // Once settled, the local node carries the server's NodeId and hash.
        Assert.Equal(uploaded.NodeId, local.NodeId);
        Assert.Equal(uploaded.Hash, local.FileHash);
    }

    [Fact]
    public async Task RenameOrMoveAndDeleteReachTheServer()
    {
        using var app = await TestApp.CreateAsync();
        var (_, docs, a, b) = Seed(app);
        // kept.txt is a second child of Docs that is never touched, so the final check shows that
        // a folder rename carries the folder's other children along.
        var kept = app.Server.AddNode(app.User.Domain, docs.NodeId, "kept.txt", A);
        var fs = await app.StartDriveAsync();
        await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\Docs\kept.txt", out _));
        var handler = app.Get<IDriveEventHandler>();
        void Move(string from, string to)
        {
            var e = new OBSARIORenameOrMoveFileEventArgsParameters { FileName = from, NewFileName = to }.ToArgs();
            handler.RenameOrMoveFile(e, Caller());
            Assert.Equal(0, e.ResultCode);
        }

        // The folder is renamed first, and the later move and delete then use its new path.
        Move(@"\Shared\Docs", @"\Shared\Papers");
        Move(@"\Shared\b.txt", @"\Shared\Papers\moved.txt");
        var delete = new OBSARIODeleteFileEventArgsParameters { FileName = @"\Shared\Papers\a.txt" }.ToArgs();
        handler.DeleteFile(delete);
        Assert.Equal(0, delete.ResultCode);
        // The local node is gone as soon as DeleteFile returns, well before the server sees the
        // delete.
        Assert.False(fs.TryGetNode(@"\Shared\Papers\a.txt", out _));

        // The server renames the folder in place, so moved.txt's parent is still docs.NodeId even
        // though that node is now named Papers.
        await TestApp.WaitUntilAsync(() => app.Server.Nodes.Any(n => n.NodeId == b.NodeId && n.Name == "moved.txt" && n.ParentNodeId == docs.NodeId));
        Assert.Equal("Papers", docs.Name);
        // The move must leave the file's content unchanged.
        Assert.Equal(B, b.Content);
        // Deletes wait 5 s for more of the same tree before they are sent.
        await TestApp.WaitUntilAsync(() => app.Server.Nodes.All(n => n.NodeId != a.NodeId));
        // Everything settles with the server's answers, the renamed folder's other children included.
        await TestApp.WaitUntilAsync(() => fs.GetNodes().All(n => n.NodeStatus == NodeStatus.Normal));
        Assert.True(fs.TryGetNode(@"\Shared\Papers\moved.txt", out var moved) && moved.NodeId == b.NodeId);
        Assert.True(fs.TryGetNode(@"\Shared\Papers\kept.txt", out var child) && child.NodeId == kept.NodeId);
    }

    [Fact]
    public async Task AFailedUploadWaitsInTheQueueUntilRetryAndADeviceRestrictionSuspendsSync()
    {
        using var app = await TestApp.CreateAsync();
        Seed(app);
        var fs = await app.StartDriveAsync();
        await TestApp.WaitUntilAsync(() => fs.TryGetNode(@"\Shared\Docs", out _));
        var handler = app.Get<IDriveEventHandler>();
        var synchronizer = app.Get<INodeSynchronizer>();
        // Request looks up the queued upload by file name in a snapshot of the queue, and Single
        // demands exactly one match.
        UpstreamRequest Request(string name) => synchronizer.UpstreamRequests.ToSnapshot().Single(r => r.SourceNode.Name == name);
        bool OnServer(string name) => app.Server.Nodes.Any(n => n.Name == name && n.Content is not null);

        // The session ends on the server: the upload fails and waits in the queue for its retry.
        app.Server.ExpireTokens(app.User, refreshTokens: true);
        CreateAndWrite(handler, @"\Shared\Docs\q.txt", A, 21);
        // The failed upload is known to be queued once it has a retry time.
        await TestApp.WaitUntilAsync(() => Request("q.txt").NextRetryTime is not null);
        var retryTime = Request("q.txt").NextRetryTime!.Value;
        Assert.Equal(UpstreamStatus.Waiting, Request("q.txt").Status);
        Assert.False(OnServer("q.txt"));
        await app.Get<IAuthService>().LoginAsync(app.User.Domain, app.User.LoginId, app.User.Password);
        // Retry sends the waiting request at once. The assertion below shows that it went out
        // before retryTime, so the scheduled retry did not send it.
        synchronizer.Retry();
        await TestApp.WaitUntilAsync(() => OnServer("q.txt"));
        Assert.True(DateTime.UtcNow < retryTime, "sent by Retry, before the automatic retry");

        // The device is stopped: the upload is refused with 403 and sync is suspended with the reason.
        var events = new List<FileSystemEvent>();
        // Events come from the sync side while the test reads them, so the list is locked.
        using var subscription = app.Get<ISubscriber<FileSystemEvent>>().Subscribe(e => { lock (events) events.Add(e); });
        app.User.DeviceStatus = "stopped";
        CreateAndWrite(handler, @"\Shared\Docs\r.txt", B, 22);
        await TestApp.WaitUntilAsync(() => synchronizer.Suspension.Value is not null);
        Assert.Equal(new SyncSuspension(SyncSuspendReason.DeviceRestricted, LoginStatus.DeviceStopped), synchronizer.Suspension.Value);
        // The event carries one parameter, the name of the login status.
        lock (events) Assert.Contains(events, e => e.EventType == FileSystemEventType.SyncSuspendedByDevice && e.Parameters.SequenceEqual([nameof(LoginStatus.DeviceStopped)]));
        // The refused upload stays queued as Waiting and is not dropped.
        Assert.Equal(UpstreamStatus.Waiting, Request("r.txt").Status);
        Assert.False(OnServer("r.txt"));
        // Approved again: the next downstream answer lifts the suspension and the upload goes on.
        app.User.DeviceStatus = null;
        // The delta sync supplies the downstream answer, and r.txt is then sent from the queue
        // with no new write.
        await fs.SyncDeltaNodesAsync();
        await TestApp.WaitUntilAsync(() => synchronizer.Suspension.Value is null);
        await TestApp.WaitUntilAsync(() => OnServer("r.txt"));
    }
}
