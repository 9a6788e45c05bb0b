/*
 * Login, refresh, two-factor and single sign-on calls with the same arguments as IApiClient's, but
 * every one here returns an AuthResult, including logout, and device application returns a
 * DeviceApplicationResult instead of a response.
 */
namespace DriveV4.Core;

public interface IAuthService
{
    Task<AuthResult> LoginAsync(string domain, string loginId, string password, CancellationToken cancellationToken = default);
    Task<AuthResult> LogoutAsync(CancellationToken cancellationToken = default);
    Task<AuthResult> RefreshAsync(CancellationToken cancellationToken = default);
    
    Task<AuthResult> SendTwoFactorCodeAsync(TwoFactorType twoFactorType, string code, string totpToken, CancellationToken cancellationToken = default);

    Task<AuthResult> WaitSingleSignOnAsync(string sessionId, CancellationToken cancellationToken = default);

    Task<DeviceApplicationResult> SendDeviceApplicationAsync(string deviceApplicationToken, string message, CancellationToken cancellationToken = default);
}
