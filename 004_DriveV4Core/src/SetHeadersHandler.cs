/*
 * Adds Accept, bearer token, device token and API key headers to each outgoing request under the
 * base address. It reads the token service on every send, so a refreshed token applies to the next
 * request. Requests outside the base address, or with no URI, pass through untouched.
 */
using System.Net.Http.Headers;

namespace DriveV4.Core;

public class SetHeadersHandler : DelegatingHandler
{
    public SetHeadersHandler(ITokenService tokenService, Uri baseAddress, IApiSettings apiSettings)
    {
        _tokenService = tokenService;
        _baseAddress = baseAddress;
        _apiSettings = apiSettings;
    }

    private ITokenService _tokenService;
    private Uri _baseAddress;
    private IApiSettings _apiSettings;
    private const string ContentType = "application/json";

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Skip operation except api call
        if (request.RequestUri == null || !_baseAddress.IsBaseOf(request.RequestUri))
        {
            return await base.SendAsync(request, cancellationToken);
        }

        // A caller's own Accept header is kept.
        if (!request.Headers.Contains("Accept"))
        {
            request.Headers.Add("Accept", ContentType);
        }
        // With no access token, any Authorization header already on the request is removed, so a
        // stale bearer is not sent.
        if (_tokenService.Token.UserAccessToken == null)
        {
            if (request.Headers.Contains("Authorization"))
            {
                _ = request.Headers.Remove("Authorization");
            }
        }
        else
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _tokenService.Token.UserAccessToken);
        }
        if (_tokenService.DeviceToken == null)
        {
            if (request.Headers.Contains("X-Device-Token"))
            {
                _ = request.Headers.Remove("X-Device-Token");
            }
        }
        else
        {
            request.Headers.Add("X-Device-Token", _tokenService.DeviceToken);
        }
        // ApiKey is the header name and ApiKeyValue is its value. A key header the caller already
        // set is left as it is.
        if (!request.Headers.Contains(_apiSettings.ApiKey))
        {
            request.Headers.Add(_apiSettings.ApiKey, _apiSettings.ApiKeyValue);
        }

        return await base.SendAsync(request, cancellationToken);
    }
}
