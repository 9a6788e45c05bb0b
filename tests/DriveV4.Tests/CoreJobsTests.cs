/*
 * Tests four jobs of the drive against the server object that TestApp exposes: protecting and
 * unprotecting a file, sending a log archive, purging and trimming the contents cache, and sending
 * API calls through a configured proxy. Each test builds its own TestApp and seeds server nodes
 * where it needs them. Some tests start the drive, while others only resolve services with
 * app.Get. The checks read both the client's view and the state the server recorded.
 */
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using DriveV4.Core;

namespace DriveV4.Tests;

public class CoreJobsTests
{
    [Fact]
    public async Task ProtectAndUnprotectChangeTheServersState()
    {
        using var app = await TestApp.CreateAsync();
        var shared = app.Server.AddNode(app.User.Domain, null, "Shared");
        var file = app.Server.AddNode(app.User.Domain, shared.NodeId, "a.txt", "hello"u8.ToArray());
        var fileSystem = await app.StartDriveAsync();
        // Sync runs in the background after start, so the test polls until the file is known
        // before it protects it.
        await TestApp.WaitUntilAsync(() => fileSystem.TryGetNode(@"\Shared\a.txt", out _));
        var api = app.Get<IApiClient>();

        await fileSystem.ProtectNodeAsync(@"\Shared\a.txt");
        // file is the server's own node, so its FileProtected shows the server state directly; the
        // next assertion reads the same state through the client API.
        Assert.Equal(app.User.Id, file.FileProtected?.UserId);
        Assert.Equal(app.User.Id, (await api.GetFileProtectedStatusAsync(file.NodeId)).UserId);
        Assert.True(fileSystem.TryGetNode(@"\Shared\a.txt", out var protectedNode) && protectedNode.FileProtected is not null);

        await fileSystem.UnprotectNodeAsync(@"\Shared\a.txt");
        Assert.Null(file.FileProtected);
        // The client caches the answer for 3 seconds.
        await Task.Delay(TimeSpan.FromSeconds(3.5));
        // After 3.5 seconds a 3-second cache has expired with half a second to spare, so this call
        // reaches the server and does not return the protected status read earlier.
        Assert.Null(await api.GetFileProtectedStatusAsync(file.NodeId));
    }

    [Fact]
    public async Task SendLogUploadsTheArchiveAndCancelsAFailedUpload()
    {
        using var app = await TestApp.CreateAsync();
        // No drive is started in this test, so it logs in itself before it sends.
        await app.Get<IAuthService>().LoginAsync(app.User.Domain, app.User.LoginId, app.User.Password);
        var report = new ReportModel { Description = "it broke", DriveVersion = "1.0", WindowsVersion = "test", Domain = app.User.Domain, LoginId = app.User.LoginId };
        // Built as SendLogViewModel builds it: report.json and the chosen log files in one zip.
        using var archiveStream = new MemoryStream();
        // leaveOpen is true, so disposing the archive writes the zip's central directory into
        // archiveStream without closing it, and the finished stream is then sent twice.
        using (var archive = new ZipArchive(archiveStream, ZipArchiveMode.Create, true))
        {
            using (var entry = new StreamWriter(archive.CreateEntry("report.json").Open()))
                entry.Write(JsonSerializer.Serialize(report));
            using (var entry = new StreamWriter(archive.CreateEntry("DriveV4.log").Open()))
                entry.Write("a log line");
        }
        var service = app.Get<SendLogService>();

        await service.SendLogAsync(report, archiveStream);

        // Single also proves that the first send left exactly one log record for this domain.
        var log = app.Server.Logs.Single(l => l.Domain == app.User.Domain);
        Assert.Equal("committed", log.State);
        Assert.Equal(archiveStream.ToArray(), log.Bytes);

        // A limit of one byte makes the server refuse the same archive. The finally block puts
        // back a large limit even if the assertion throws.
        app.Server.MaxLogBytes = 1;
        try
        {
            // ThrowsAsync<Exception> matches the exact type only, so the service must throw a
            // plain Exception and not a subclass.
            var refused = await Assert.ThrowsAsync<Exception>(() => service.SendLogAsync(report, archiveStream));
            Assert.StartsWith("Upload failed", refused.Message);
        }
        finally
        {
            app.Server.MaxLogBytes = 100L << 20;
        }
        // Last picks the second attempt's record, and the refused upload must have left it
        // cancelled.
        Assert.Equal("cancelled", app.Server.Logs.Last(l => l.Domain == app.User.Domain).State);
    }

    [Fact]
    public async Task PurgeAndTrimRemoveOldContentsButKeepUnsentOnes()
    {
        using var app = await TestApp.CreateAsync();
        var shared = app.Server.AddNode(app.User.Domain, null, "Shared");
        var synced = app.Server.AddNode(app.User.Domain, shared.NodeId, "synced.txt", "synced"u8.ToArray());
        app.Server.AddNode(app.User.Domain, shared.NodeId, "edited.txt", "edited"u8.ToArray());
        var fileSystem = await app.StartDriveAsync();
        await TestApp.WaitUntilAsync(() => fileSystem.TryGetNode(@"\Shared\edited.txt", out _));
        // Reading each file through the file system pulls its contents into the cache, so both
        // files have cache files for the purge. Each seeded content is 6 bytes, so the 16-byte
        // buffer holds either one.
        var buffer = Marshal.AllocHGlobal(16);
        try
        {
            Assert.Equal(FileSystemResult.Success, fileSystem.ReadFile(@"\Shared\synced.txt", 6, buffer, 0, ProcessInfo.Empty, out _));
            Assert.Equal(FileSystemResult.Success, fileSystem.ReadFile(@"\Shared\edited.txt", 6, buffer, 0, ProcessInfo.Empty, out _));
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
        // A truncated file waits for its next write: it has not been sent.
        Assert.Equal(FileSystemResult.Success, fileSystem.ModifySize(@"\Shared\edited.txt", 0, ProcessInfo.Empty));
        fileSystem.TryGetNode(@"\Shared\edited.txt", out var edited);
        await app.Get<INodeSynchronizer>().StopAsync();
        await fileSystem.StopAsync();
        var contents = app.Get<IFileContentsProvider>();
        foreach (var id in new[] { synced.NodeId, edited!.NodeId })
        {
            // A last write 11 days (264 hours) ago is past the 240-hour purge age, so both files
            // qualify by age alone.
            File.SetLastWriteTimeUtc(contents.CreateCacheFilePath(id), DateTime.UtcNow.AddDays(-11));
        }

        // As App.OnLaunched does it, with the 240 hours UserConfigService keeps.
        var unsent = UnsentContentsScanner.Collect(app.Environments, app.Get<ILogContextFactory>());
        // The age comes from the user config. unsent lists edited.txt, which was truncated and not
        // yet uploaded.
        await contents.PurgeAsync(TimeSpan.FromHours(app.Get<IUserConfigService>().UserConfig.PurgeHours!.Value), unsent!);

        Assert.False(File.Exists(contents.CreateCacheFilePath(synced.NodeId)));
        // Both files have the same age but a different outcome: edited.txt survives only because
        // it is in the unsent set.
        Assert.True(File.Exists(contents.CreateCacheFilePath(edited.NodeId)));

        // App's MaxCacheSize step: the oldest contents go until the cache is under the cap; the
        // unsent file, older still, stays.
        var (older, newer) = (Guid.NewGuid(), Guid.NewGuid());
        // Two 100-byte entries under new ids make 200 bytes, which is above the 150-byte cap given
        // to TrimAsync.
        contents.WriteFileContents(older, new byte[100], 0);
        contents.WriteFileContents(newer, new byte[100], 0);
        var daysAgo = 3;
        foreach (var id in new[] { edited.NodeId, older, newer })
        {
            // daysAgo-- hands out 3, 2 and 1, so edited.txt's cache folder is the oldest, then
            // older's, then newer's. The trim order is set through these folders' creation times.
            Directory.SetCreationTimeUtc(Path.GetDirectoryName(contents.CreateCacheFilePath(id))!, DateTime.UtcNow.AddDays(-daysAgo--));
        }
        // Trace, oldest first: edited.txt is skipped as unsent, and removing older's 100 bytes
        // leaves 100, which is under 150, so newer is kept.
        await contents.TrimAsync(150, unsent);
        Assert.False(File.Exists(contents.CreateCacheFilePath(older)));
        Assert.True(File.Exists(contents.CreateCacheFilePath(newer)));
        Assert.True(File.Exists(contents.CreateCacheFilePath(edited.NodeId)));
    }

    [Fact]
    public async Task TheConfiguredProxyCarriesTheApiRequestsWithItsCredentials()
    {
        using var app = await TestApp.CreateAsync();
        // A loopback listener stands as the proxy: it asks for Basic credentials, then answers.
        using var proxy = new TcpListener(IPAddress.Loopback, 0);
        proxy.Start();
        var heads = new List<string>();
        // The listener task accepts one connection and reads request heads line by line, answering
        // each one. A 407 and the resent request can therefore share that connection, and the loop
        // ends when the client closes it and ReadLineAsync returns null.
        _ = Task.Run(async () =>
        {
            using var client = await proxy.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            var head = new StringBuilder();
            for (var line = await reader.ReadLineAsync(); line is not null; line = await reader.ReadLineAsync())
            {
                head.AppendLine(line);
                // An empty line ends a request's head.
                if (line.Length > 0) continue;
                // heads is shared with the test's own assertions, so both sides lock it.
                lock (heads) heads.Add(head.ToString());
                // Only a head carrying exactly this Basic header gets 200. Any other head gets 407
                // with a Basic challenge, which prompts the client to resend with credentials.
                var answer = head.ToString().Contains("Proxy-Authorization: Basic Ym9iOnNlY3JldA==")
                    ? "HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n"
                    : "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\n\r\n";
                await stream.WriteAsync(Encoding.ASCII.GetBytes(answer));
                // Clearing the buffer lets the next request on the connection be collected on its
                // own.
                head.Clear();
            }
        });

        // LocalEndpoint gives the port that the OS picked for port 0 once Start bound the
        // listener.
        app.Get<IProxyService>().ProxyConfig = new ProxyConfig { ProxyMode = ProxyMode.Manual, Host = $"http://{proxy.LocalEndpoint}", ProxyAuth = ProxyAuth.Basic, UserId = "bob", Password = "secret" };

        Assert.True(await app.Get<IApiClient>().HealthCheckAsync());
        lock (heads)
        {
            // The first head shows the client sent the absolute URL, as requests to an HTTP proxy
            // carry it. ApiSettings is built here only to get the base address.
            Assert.StartsWith($"GET {new DriveV4.Models.ApiSettings("1.0").BaseAddress}healthcheck HTTP/1.1", heads[0]);
            // heads[^1] is the last head, which must carry the credentials; the first head may be
            // the attempt without them.
            Assert.Contains("Proxy-Authorization: Basic Ym9iOnNlY3JldA==", heads[^1]);
        }
    }
}
