/*
 * Retries an API request once after a 401 by exchanging the stored refresh token at
 * drive/auth/refresh. The refresh call goes through base.SendAsync, so it skips this handler and
 * cannot trigger another refresh. On success the new tokens are stored and saved, then placed on
 * the original request, which is resent. A failed refresh resets the token and hands back the
 * original 401, except for a 403 naming a device status, which is returned itself. Cancellation is
 * rethrown, and any other exception becomes a synthetic 503.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Web;

namespace DriveV4.Core;

public class TokenRefreshHandler : DelegatingHandler
{
    public TokenRefreshHandler(IApiSettings apiSettings, ITokenService tokenService, Uri baseAddress, ILogContextFactory logContextFactory)
    {
        _apiSettings = apiSettings;
        _tokenService =tokenService;
        _baseAddress = baseAddress;
        _logContextFactory = logContextFactory;
    }

    private IApiSettings _apiSettings;
    private ITokenService _tokenService;
    private Uri _baseAddress;
    private ILogContextFactory _logContextFactory;

    private const string ContentType = "application/json";

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        LoginStatus deviceDeniedStatus = default;
        using LogContext logContext = _logContextFactory.Create(nameof(TokenRefreshHandler));
        try
        {
            var response = await base.SendAsync(request, cancellationToken);
            // Passes through anything but a 401, a 401 while no access token is held, and
            // responses for URIs outside the base. A request with no URI counts as an API call
            // here.
            if (response.StatusCode != HttpStatusCode.Unauthorized || string.IsNullOrEmpty(_tokenService.Token.UserAccessToken)
                || (request.RequestUri != null && !_baseAddress.IsBaseOf(request.RequestUri)))
            {
                return response;
            }

            var refreshToken = _tokenService.Token.RefreshToken;
            if (refreshToken == null)
            {
                logContext.Builder.LogMessage("Refresh token not found");
                _tokenService.ResetToken();
                return response;
            }

            // Refresh target token
            var refreshRequest = new HttpRequestMessage(HttpMethod.Post, $"{_apiSettings.BaseAddress}drive/auth/refresh");
            refreshRequest.Headers.Add("Accept", ContentType);
            refreshRequest.Headers.Add(_apiSettings.ApiKey, _apiSettings.ApiKeyValue);
            if (_tokenService.DeviceToken != null)
            {
                refreshRequest.Headers.Add("X-Device-Token", _tokenService.DeviceToken);
            }
            refreshRequest.Content = new StringContent(JsonSerializer.Serialize(new RefreshParameter { RefreshToken = refreshToken }), Encoding.UTF8, ContentType);

            var refreshResponse = await base.SendAsync(refreshRequest, cancellationToken);
            if (!refreshResponse.IsSuccessStatusCode)
            {
                logContext.Builder.LogMessage($"ResponseCode={refreshResponse.StatusCode}");
                // A 403 whose body ApiClient.ParseDeviceDeniedStatus maps to a status is returned
                // as it is, without resetting the token, so the caller sees the device denial
                // instead of the 401.
                if (refreshResponse.StatusCode == HttpStatusCode.Forbidden
                    && ApiClient.ParseDeviceDeniedStatus(await refreshResponse.Content.ReadAsStringAsync(cancellationToken)) is { } deniedStatus)
                {
                    deviceDeniedStatus = deniedStatus;
                    logContext.Builder.LogMessage($"Refresh denied by device status: {deviceDeniedStatus}");
                    return refreshResponse;
                }
                // Any other refresh failure resets the token and returns the original 401.
                _tokenService.ResetToken();
                return response;
            }

            var loginResponse = JsonSerializer.Deserialize<LoginResponse>(await refreshResponse.Content.ReadAsByteArrayAsync(cancellationToken));
            // This is null when the body is the JSON literal null. A malformed body throws instead
            // and ends in the 503 below.
            if (loginResponse == null)
            {
                logContext.Builder.LogMessage("Invalid response");
                _tokenService.ResetToken();
                return response;
            }

            // Update token
            _tokenService.Token.UserAccessToken = loginResponse.UserAccessToken;
            _tokenService.Token.RefreshToken = loginResponse.RefreshToken;
            _tokenService.Save();

            // Overwrites the Authorization header so the retry carries the new access token
            // instead of the rejected one.
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _tokenService.Token.UserAccessToken);
            logContext.Builder.LogMessage("Refresh succeed. Retry original request");
            return await base.SendAsync(request, cancellationToken);
        }
        catch (TaskCanceledException)
        {
            logContext.Builder.LogError($"Canceled: {request.RequestUri}");
            throw;
        }
        catch (Exception e)
        {
            logContext.Builder.LogError($"{request.RequestUri}");
            logContext.Builder.LogException(e);
            // Turns the failure into a 503 response with the reason phrase Network Error, so
            // callers check status codes rather than catch exceptions.
            return new HttpResponseMessage(HttpStatusCode.ServiceUnavailable) { Content = new StringContent("Network error: " + e.Message), ReasonPhrase = "Network Error" };
        }
    }
}
