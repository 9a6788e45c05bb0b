using DriveApiServer;
using DriveV4.Core;
using DriveV4.Models;
using MessagePipe;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace DriveV4.Tests;

/// <summary>
/// The core's classes joined as App.ConfigureServices joins them, against the replacement API
/// server. The one class of the test's own is MemoryTokenService: TokenService keeps the tokens
/// with Windows DPAPI and the credential store, which don't exist here.
/// </summary>
public sealed class TestApp : IDisposable
{
    private static readonly Lazy<Task<DriveServer>> SharedServer = new(StartServerAsync);

    private TestApp(DriveServer server, User user, ServiceProvider services, DriveEnvironments environments)
    {
        Server = server;
        User = user;
        Services = services;
        Environments = environments;
    }

    public DriveServer Server { get; }

    public User User { get; }

    public ServiceProvider Services { get; }

    public DriveEnvironments Environments { get; }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// A new user of a domain of its own on the shared server, and a new app for it.
    /// </summary>
    public static async Task<TestApp> CreateAsync(Action<User>? configure = null)
    {
        var server = await SharedServer.Value;
        var user = new User { Domain = $"d{Guid.NewGuid():N}", LoginId = "alice", Password = "alice-pass", Size = 20, MaxFolderDepth = 8 };
        configure?.Invoke(user);
        server.AddUser(user);

        var folder = Directory.CreateTempSubdirectory().FullName;
        var environments = new DriveEnvironments(Path.Combine(folder, "data"), Path.Combine(folder, "stash"));
        Directory.CreateDirectory(environments.FileContentsFolder);
        // The folders App.CheckEnvironments makes (the dev log folder holds the log folder).
        Directory.CreateDirectory(environments.DevLogFolder);
        var userConfigService = new UserConfigService(environments.AppDataFolder);
        userConfigService.Load();

        var services = new ServiceCollection();
        services.AddMessagePipe();
        services.AddSingleton(environments);
        services.AddSingleton<IUserConfigService>(userConfigService);
        services.AddLogging();
        services.AddSingleton(TimeProvider.System);
        services.AddSingleton<ITokenService, MemoryTokenService>();
        services.AddSingleton<IAuthService, AuthService>();
        services.AddSingleton<IProxyService, ProxyService>();
        services.AddSingleton<ILogContextFactory, LogContextFactory>();
        services.AddSingleton<DriveEventLogger>();
        services.AddSingleton<IDriveEventHandler, DriveEventHandler>();
        services.AddSingleton<INodeSynchronizer, NodeSynchronizer>();
        services.AddSingleton<ISyncNodeTaskStrategy, SyncNodeTaskStrategy>();
        services.AddSingleton<IFileSystem, FileSystem>();
        services.AddSingleton<IFileContentsProvider, FileContentsProvider>();
        services.AddSingleton<IApiSettings>(new ApiSettings("1.0"));
        services.AddSingleton<IApiClient, ApiClient>();
        services.AddSingleton<SendLogService>();
        return new TestApp(server, user, services.BuildServiceProvider(), environments);
    }

    /// <summary>
    /// Signs in and starts sync as ApplicationState does on login, short of mounting the drive,
    /// which the driver's licence check refuses.
    /// </summary>
    public async Task<IFileSystem> StartDriveAsync()
    {
        var result = await Get<IAuthService>().LoginAsync(User.Domain, User.LoginId, User.Password);
        Environments.UserFolder = User.LoginId;
        var fileSystem = Get<IFileSystem>();
        await fileSystem.StartAsync(result.DiskSize, result.MaxFolderDepth);
        await Get<INodeSynchronizer>().StartAsync(false);
        fileSystem.RecoverUnsentNodes();
        return fileSystem;
    }

    /// <summary>
    /// Polls until the condition holds; the synchronizer works on its own timers.
    /// </summary>
    public static async Task WaitUntilAsync(Func<bool> condition, int seconds = 30)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            await Task.Delay(100);
        }
    }

    /// <summary>
    /// FileSystem and NodeSynchronizer are only IAsyncDisposable.
    /// </summary>
    public void Dispose() => Services.DisposeAsync().AsTask().GetAwaiter().GetResult();

    private static async Task<DriveServer> StartServerAsync()
    {
        var server = new DriveServer { ApiKey = new ApiSettings("1.0").ApiKeyValue };
        var app = DriveServer.Build(["--urls", "http://127.0.0.1:0"], server);
        await app.StartAsync();
        Environment.SetEnvironmentVariable("DRIVEV4_API_BASE_ADDRESS", $"{app.Urls.First()}/api/v1/");
        return server;
    }
}

/// <summary>
/// Holds the tokens in memory (see TestApp).
/// </summary>
public sealed class MemoryTokenService : ITokenService
{
    public Token Token { get; private set; } = new();

    public string TokenPath => string.Empty;

    public string DeviceToken { get; private set; } = null!;

    public void Load()
    {
    }

    public void LoadDeviceToken()
    {
    }

    public void Save()
    {
    }

    public void ResetToken() => Token = new Token();

    public void SaveDeviceToken(string deviceToken) => DeviceToken = deviceToken;
}
