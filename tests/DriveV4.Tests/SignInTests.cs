/*
 * Exercises the client's sign-in paths against the shared replacement API server. Each test builds
 * a TestApp, which is the core services joined together with a user in a fresh domain. It then
 * calls IAuthService or IApiClient and checks two things: the returned result, and the server's
 * own Sessions or Devices lists. Tokens land in the in-memory ITokenService, so assertions read
 * them from there.
 */
using DriveApiServer;
using DriveV4.Core;
using MessagePipe;

namespace DriveV4.Tests;

public class SignInTests
{
    [Fact]
    public async Task LoginGivesDiskSizeAndDepthAndHoldsTokens()
    {
        using var app = await TestApp.CreateAsync();
        var auth = app.Get<IAuthService>();

        var result = await auth.LoginAsync(app.User.Domain, app.User.LoginId, app.User.Password);

        Assert.Equal(LoginStatus.Success, result.LoginStatus);
        // 20 and 8 are the Size and MaxFolderDepth that TestApp.CreateAsync gives every new user,
        // so they come back from the server unchanged.
        Assert.Equal(20, result.DiskSize);
        Assert.Equal(8, result.MaxFolderDepth);
        // The client's held token must equal the access token of this user's session, and Single
        // also fails if the login made more than one session.
        Assert.Equal(app.Server.Sessions.Single(s => s.User == app.User).AccessToken, app.Get<ITokenService>().Token!.UserAccessToken);

        // A wrong password throws instead of returning a failed status.
        var failed = await Assert.ThrowsAsync<AuthResult.LoginFailedException>(() => auth.LoginAsync(app.User.Domain, app.User.LoginId, "wrong"));
        // Not one of the keys LoginPanelViewModel shows as they are, so it shows Message_LoginFailed.
        Assert.Equal("Not success", failed.Message);
    }

    [Fact]
    public async Task TwoFactorSignsInWithATotpCodeOrARecoveryCode()
    {
        const string secret = "JBFHX9CSUMMI2IFV";
        // TotpSecret and RecoveryCodes switch on two-factor for this user only, since each TestApp
        // has a domain of its own.
        using var app = await TestApp.CreateAsync(u => { u.TotpSecret = secret; u.RecoveryCodes = ["recovery-1"]; });
        var auth = app.Get<IAuthService>();

        var first = await auth.LoginAsync(app.User.Domain, app.User.LoginId, app.User.Password);
        Assert.Equal(LoginStatus.TwoFactorRequired, first.LoginStatus);
        // Until the second factor is sent, no access token is held, though the Token object
        // already exists.
        Assert.Null(app.Get<ITokenService>().Token!.UserAccessToken);

        // The server's own TotpCode helper computes the code for the current time, so the test
        // needs no authenticator.
        var code = DriveServer.TotpCode(secret, DateTimeOffset.UtcNow);
        var signedIn = await auth.SendTwoFactorCodeAsync(TwoFactorType.TotpCode, code, first.TotpToken!);
        Assert.Equal(LoginStatus.Success, signedIn.LoginStatus);
        Assert.NotNull(app.Get<ITokenService>().Token!.UserAccessToken);

        // A second login gives a fresh TotpToken, and a recovery code is accepted in place of a
        // TOTP code.
        var second = await auth.LoginAsync(app.User.Domain, app.User.LoginId, app.User.Password);
        var recovered = await auth.SendTwoFactorCodeAsync(TwoFactorType.RecoveryCode, "recovery-1", second.TotpToken!);
        Assert.Equal(LoginStatus.Success, recovered.LoginStatus);
    }

    [Fact]
    public async Task SingleSignOnPollsUntilTheSignInPageMarksTheSession()
    {
        using var app = await TestApp.CreateAsync();
        var sessionId = Guid.CreateVersion7().ToString();

        // Not awaited yet, so the polling runs while the test plays the browser.
        var waiting = app.Get<IAuthService>().WaitSingleSignOnAsync(sessionId);
        // The first poll, 3 s in, still finds the session pending.
        await Task.Delay(TimeSpan.FromSeconds(4));
        Assert.False(waiting.IsCompleted);
        using var browser = new HttpClient();
        // Stands in for the browser by opening the SAML login page under the client's base
        // address, which marks the session for this user and ends the wait.
        var page = await browser.GetAsync($"{new DriveV4.Models.ApiSettings("1.0").BaseAddress}saml/login?sessionId={sessionId}&domain={app.User.Domain}&loginId={app.User.LoginId}");
        page.EnsureSuccessStatusCode();

        var result = await waiting;
        Assert.Equal(LoginStatus.Success, result.LoginStatus);
        // The login id comes from the page's query, because the client sent no credentials of its
        // own.
        Assert.Equal(app.User.LoginId, result.LoginId);
        Assert.NotNull(app.Get<ITokenService>().Token!.UserAccessToken);
    }

    [Fact]
    public async Task AnUnregisteredDeviceAppliesAndGetsItsToken()
    {
        // With this device status, login stops with DeviceNotRegistered and a
        // DeviceApplicationToken instead of tokens.
        using var app = await TestApp.CreateAsync(u => u.DeviceStatus = "not_registered");
        var auth = app.Get<IAuthService>();

        var result = await auth.LoginAsync(app.User.Domain, app.User.LoginId, app.User.Password);
        Assert.Equal(LoginStatus.DeviceNotRegistered, result.LoginStatus);

        // The application token from that login is spent on registering the device under a display
        // name.
        var application = await auth.SendDeviceApplicationAsync(result.DeviceApplicationToken!, "my laptop");

        var device = app.Server.Devices.Single(d => d.User == app.User);
        Assert.Equal(device.Token, application.DeviceToken);
        // The device is recorded with the returned token but stays pending.
        Assert.Equal("pending", device.Status);
    }

    [Fact]
    public async Task ASavedSessionIsRestoredWithNewTokens()
    {
        // App.RestoreLoginAsync: the saved tokens are refreshed at start.
        using var app = await TestApp.CreateAsync();
        await app.Get<IAuthService>().LoginAsync(app.User.Domain, app.User.LoginId, app.User.Password);
        var tokens = app.Get<ITokenService>();
        // Kept to show that the refresh replaced this token instead of reusing it.
        var saved = tokens.Token!.UserAccessToken;

        var result = await app.Get<IAuthService>().RefreshAsync();

        Assert.Equal(LoginStatus.Success, result.LoginStatus);
        Assert.Equal(20, result.DiskSize);
        Assert.Equal(app.Server.Sessions.Single(s => s.User == app.User).AccessToken, tokens.Token!.UserAccessToken);
        // The old access token matches no session left on the server.
        Assert.DoesNotContain(app.Server.Sessions, s => s.AccessToken == saved);
    }

    [Fact]
    public async Task AnExpiredAccessTokenIsRefreshedAndAnEndedSessionForcesALogout()
    {
        using var app = await TestApp.CreateAsync();
        // One node is added, so the count below is 1.
        app.Server.AddNode(app.User.Domain, null, "Shared");
        var fileSystem = await app.StartDriveAsync();
        var tokens = app.Get<ITokenService>();
        var expired = tokens.Token!.UserAccessToken;
        var api = app.Get<IApiClient>();

        // Only access tokens expire here, so the call refreshes with the still-valid refresh token
        // and succeeds.
        app.Server.ExpireTokens(app.User);
        Assert.Equal(1, await api.GetNodeCountAsync());
        Assert.NotEqual(expired, tokens.Token!.UserAccessToken);

        // The refresh is refused too: the next sync call publishes the event ApplicationState logs out on.
        var unauthorized = 0;
        // Counts each ApiUnauthorizedEvent, and Interlocked is used because the handler may run
        // off the test thread.
        using var subscription = app.Get<IAsyncSubscriber<ApiUnauthorizedEvent>>().Subscribe((_, _) => { Interlocked.Increment(ref unauthorized); return ValueTask.CompletedTask; });
        // Refresh tokens now expire too, so the refresh inside the sync call is refused.
        app.Server.ExpireTokens(app.User, refreshTokens: true);
        await fileSystem.SyncDeltaNodesAsync();
        Assert.True(unauthorized > 0);
        // After the refused refresh, the held access token is cleared.
        Assert.Null(tokens.Token!.UserAccessToken);
    }

    [Fact]
    public async Task LogoutEndsTheSessionOnTheServer()
    {
        using var app = await TestApp.CreateAsync();
        await app.Get<IAuthService>().LoginAsync(app.User.Domain, app.User.LoginId, app.User.Password);
        var accessToken = app.Get<ITokenService>().Token!.UserAccessToken;

        await app.Get<IAuthService>().LogoutAsync();

        Assert.DoesNotContain(app.Server.Sessions, s => s.AccessToken == accessToken);
        // With the session ended, API calls fail with UnauthorizedAccessException.
        await Assert.ThrowsAsync<UnauthorizedAccessException>(() => app.Get<IApiClient>().GetNodeCountAsync());
    }

    [Fact]
    public async Task HealthAndUpdateCheckFollowTheServer()
    {
        using var app = await TestApp.CreateAsync();
        var api = app.Get<IApiClient>();
        Assert.True(await api.HealthCheckAsync());

        // Client 1.0.0 matches the server's version, so there is no update.
        var (result, _) = await UpdateService.CheckUpdateAsync(api, new Version(1, 0, 0));
        Assert.Equal(UpdateCheckResult.NoUpdates, result);

        // 0.9.0 is older than the server's 1.0.0, which comes back in the info.
        var (newer, newerInfo) = await UpdateService.CheckUpdateAsync(api, new Version(0, 9, 0));
        Assert.Equal(UpdateCheckResult.DetectedNewerVersion, newer);
        Assert.Equal(new Version(1, 0, 0), newerInfo.Version);

        // Below the minimum version the update is forced (App stops if it is declined).
        var version = app.Server.Version;
        // A copy with a raised minimum puts 0.9.0 below 0.9.5, which turns the result into Force.
        app.Server.Version = version with { MinimumVersion = "0.9.5" };
        try
        {
            Assert.Equal(UpdateCheckResult.Force, (await UpdateService.CheckUpdateAsync(api, new Version(0, 9, 0))).Item1);
        }
        finally
        {
            // Restored because the same server serves every test in the run.
            app.Server.Version = version;
        }
    }
}
