/*
 * Wraps the drive HTTP API: login and token refresh, device approval, node listing and change
 * polling, node mutations, and chunked file upload and download. Status codes become typed
 * exceptions or status results. Every request goes through one HttpClient. When no client is
 * injected, its pipeline runs SetHeadersHandler, then TokenRefreshHandler, then a pooled
 * SocketsHttpHandler. The state shared across calls is the ITokenService: login, two-factor,
 * single sign-on and refresh write tokens into it and save it, and logout and several failure
 * paths reset it. Two-factor and device-application calls take a token from an earlier login
 * result, and an upload id is filled by chunk posts before it is committed or cancelled.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace DriveV4.Core;

public class ApiClient : IApiClient
{
	/// <summary>
	/// Buffer size passed to ProgressStreamContent when each upload chunk is written into the
	/// request.
	/// </summary>
	internal const int UploadWriteBufferSize = 81920;
	/// <summary>
	/// Media type for every JSON request body built here; combined with Encoding.UTF8, the
	/// StringContent header also carries a utf-8 charset.
	/// </summary>
	private const string ContentType = "application/json";

	/// <summary>
	/// Pooled sockets are retired after two minutes whatever their activity, so a long-running
	/// client reconnects from time to time and picks up DNS changes; idle sockets close after 30
	/// seconds.
	/// </summary>
	internal static readonly TimeSpan PooledConnectionLifetime = TimeSpan.FromMinutes(2);
	internal static readonly TimeSpan PooledConnectionIdleTimeout = TimeSpan.FromSeconds(30);
	/// <summary>
	/// Minimum gap between upload progress reports; the report at full length ignores it.
	/// </summary>
	internal static readonly TimeSpan UploadProgressInterval = TimeSpan.FromMilliseconds(250);

	private readonly IApiSettings _apiSettings;
	private readonly HttpClient _httpClient;
	private readonly ILogContextFactory _logContextFactory;
	private readonly ITokenService _tokenService;
	private readonly TimeProvider _timeProvider;
	/// <summary>
	/// Per-node memo of protected status, built on the injected TimeProvider with a 3-second span;
	/// only GetFileProtectedStatusAsync reads or writes it.
	/// </summary>
	private readonly ApiCache<Guid, FileProtectedStatus> _getFileProtectedStatusAsyncCache;

	public ApiClient(IApiSettings apiSettings, ITokenService tokenService, IProxyService proxyService, ILogContextFactory logContextFactory, TimeProvider timeProvider, HttpClient? client = null)
	{
		_apiSettings = apiSettings;
		_tokenService = tokenService;
		_logContextFactory = logContextFactory;
		_timeProvider = timeProvider;
		_getFileProtectedStatusAsyncCache = new ApiCache<Guid, FileProtectedStatus>(_timeProvider, TimeSpan.FromSeconds(3));

		// Parsed once and shared: the handlers receive it and it becomes the client's BaseAddress,
		// so relative paths such as "nodes/count" resolve against it. A value that is not an
		// absolute URI throws UriFormatException here.
		var baseAddress = new Uri(apiSettings.BaseAddress);

		// An injected client is used as is and skips the handler chain below, but it still gets
		// the base address, timeout and user agent set at the end.
		if (client is not null)
		{
			_httpClient = client;
		}
		else
		{
			var webProxy = proxyService.GetProxy();
			// The two handler variants differ only in proxy settings: Proxy and UseProxy are set
			// just when the proxy service returns a proxy, otherwise they keep their defaults.
			// Both allow up to 10 connections per server.
			var innerHandler = webProxy is not null ? new SocketsHttpHandler
			{
				PooledConnectionLifetime = PooledConnectionLifetime,
				PooledConnectionIdleTimeout = PooledConnectionIdleTimeout,
				MaxConnectionsPerServer = 10,
				Proxy = webProxy,
				UseProxy = true
			} : new SocketsHttpHandler
			{
				PooledConnectionLifetime = PooledConnectionLifetime,
				PooledConnectionIdleTimeout = PooledConnectionIdleTimeout,
				MaxConnectionsPerServer = 10,
			};

			// From outermost to innermost the chain is SetHeadersHandler, TokenRefreshHandler,
			// then the socket handler, so each request passes the header handler before the
			// refresh handler sees it.
			var tokenRefreshHandler = new TokenRefreshHandler(apiSettings, tokenService, baseAddress, logContextFactory)
			{
				InnerHandler = innerHandler
			};

			var setHeadersHandler = new SetHeadersHandler(tokenService, baseAddress, apiSettings)
			{
				InnerHandler = tokenRefreshHandler
			};

			_httpClient = new HttpClient(setHeadersHandler);
		}

		_httpClient.BaseAddress = baseAddress;
		// The 300-second limit applies to each request sent through this client, each upload chunk
		// post included; download bodies are also guarded by DownloadStallTimeout.
		_httpClient.Timeout = TimeSpan.FromSeconds(300);
		// ParseAdd throws FormatException if the configured user agent is not a valid product
		// list.
		_httpClient.DefaultRequestHeaders.UserAgent.ParseAdd(apiSettings.UserAgent);
	}

	/// <summary>
	/// Longest wait allowed between download progress points (request start, second request, each
	/// read) before the download is abandoned as stalled.
	/// </summary>
	internal TimeSpan DownloadStallTimeout { get; set; } = TimeSpan.FromSeconds(30);

	/// <summary>
	/// Reports reachability as a bool. A non-success status and any exception, cancellation
	/// included, both give false, and the elapsed time is logged either way.
	/// </summary>
	public async Task<bool> HealthCheckAsync(CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:HealthCheckAsync");

		var stopwatch = new Stopwatch();

		try
		{
			stopwatch.Start();

			var response = await _httpClient.GetAsync("healthcheck", cancellationToken);

			stopwatch.Stop();

			logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");
			logContext.Builder.LogMessage($"{response.StatusCode}");

			return response.IsSuccessStatusCode;
		}
		catch
		{
			stopwatch.Stop();

			logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");
			logContext.Builder.LogMessage("Failed");

			return false;
		}
	}

	/// <summary>
	/// Any non-success status logs the body and throws a generic exception; a success body is
	/// deserialized and logged as JSON.
	/// </summary>
	public async Task<VersionInfo> GetVersionAsync(CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:GetVersionAsync");

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var response = await _httpClient.GetAsync($"{_apiSettings.VersionAddress}", cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");
			logContext.Builder.LogMessage(await response.Content.ReadAsStringAsync(cancellationToken));

			throw new Exception("Not success");
		}

		var versionInfo = JsonSerializer.Deserialize<VersionInfo>(await response.Content.ReadAsByteArrayAsync(cancellationToken))!;

		logContext.Builder.LogJson(versionInfo);

		return versionInfo;
	}

	/// <summary>
	/// Outcomes: 403 and 412 throw dedicated exceptions. A two-factor response returns
	/// TwoFactorRequired with the TOTP token for SendTwoFactorCodeAsync. A non-approved device
	/// status returns that status. Only a full success stores tokens.
	/// </summary>
	public async Task<LoginResult> LoginAsync(string domain, string loginId, string password, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:LoginAsync");

		// Clearing the token first means every failure or non-success outcome below leaves no
		// earlier session in the token service.
		_tokenService.ResetToken();

		var httpContent = new StringContent(
			JsonSerializer.Serialize(new LoginParameter
			{
				Domain = domain,
				LoginId = loginId,
				Password = password
			}),
			Encoding.UTF8,
			ContentType);

		logContext.Builder.LogMessage($"Domain={domain}, LoginId={loginId}");

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var response = await _httpClient.PostAsync("drive/auth/login", httpContent, cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			// Forbidden and PreconditionFailed throw before the body is logged; any other failure
			// logs the status and body.
			if (response.StatusCode == HttpStatusCode.Forbidden)
			{
				throw new LoginForbiddenException();
			}

			if (response.StatusCode == HttpStatusCode.PreconditionFailed)
			{
				throw new TwoFactorAuthenticationRequiredException();
			}

			logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");
			logContext.Builder.LogMessage(await response.Content.ReadAsStringAsync(cancellationToken));

			throw new Exception("Not success");
		}

		var loginResponse = JsonSerializer.Deserialize<LoginResponse>(await response.Content.ReadAsByteArrayAsync(cancellationToken))!;
		if (loginResponse is null)
		{
			logContext.Builder.LogMessage("Unavailable response");

			throw new Exception("Unavailable response");
		}

		// Checked before the device status and tokens, so a two-factor response returns without
		// touching the token service.
		if (loginResponse.TwoFactor is true)
		{
			if (loginResponse.TotpToken is null)
			{
				logContext.Builder.LogMessage("Unavailable response: TOTP Token");

				throw new Exception("Unavailable response: TOTP Token");
			}

			return new LoginResult
			{
				LoginStatus = LoginStatus.TwoFactorRequired,
				TotpToken = loginResponse.TotpToken
			};
		}

		// A null or approved device status yields null and login continues; any other known status
		// returns early, so tokens are stored only for approved devices or responses with no
		// device status.
		var deviceResult = CreateDeviceStatusResult(loginResponse.DeviceStatus, loginResponse.DeviceApplicationToken, loginResponse.RejectionReason, logContext);

		if (deviceResult is not null)
		{
			return deviceResult;
		}

		if (loginResponse.UserAccessToken is null || loginResponse.RefreshToken is null)
		{
			logContext.Builder.LogMessage("Unavailable response");

			throw new Exception("Unavailable response");
		}

		// All four token fields are written before Save so they persist together.
		_tokenService.Token.UserAccessToken = loginResponse.UserAccessToken;
		_tokenService.Token.RefreshToken = loginResponse.RefreshToken;
		_tokenService.Token.UserId = loginResponse.UserId;
		_tokenService.Token.LoginId = loginResponse.LoginId;
		_tokenService.Save();

		return new LoginResult
		{
			LoginStatus = LoginStatus.Success,
			DiskSize = loginResponse.DiskSize,
			LoginId = loginResponse.LoginId,
			MaxFolderDepth = loginResponse.MaxFolderDepth
		};
	}

	/// <summary>
	/// Maps a server device status to an early-return LoginResult, or null when login may proceed.
	/// Example: "pending" returns DevicePending with no token. "rejected" with token "abc" returns
	/// DeviceRejected carrying "abc" and the reason. "approved" or null returns null. Any other
	/// text logs and throws.
	/// </summary>
	private static LoginResult? CreateDeviceStatusResult(string? deviceStatus, string? deviceApplicationToken, string? rejectionReason, LogContext logContext)
	{
		if (deviceStatus is null)
		{
			return null;
		}

		// Both statuses hand back a device application token for SendDeviceApplicationAsync, so a
		// blank token makes the response unusable and it throws instead of returning a result the
		// caller could not act on.
		if ((deviceStatus is "not_registered" or "rejected") && string.IsNullOrWhiteSpace(deviceApplicationToken))
		{
			logContext.Builder.LogMessage($"DeviceApplicationToken is missing (deviceStatus={deviceStatus})");
			throw new Exception("Unavailable response");
		}

		return deviceStatus switch
		{
			"not_registered" => new LoginResult { LoginStatus = LoginStatus.DeviceNotRegistered, DeviceApplicationToken = deviceApplicationToken },
			"rejected" => new LoginResult { LoginStatus = LoginStatus.DeviceRejected, DeviceApplicationToken = deviceApplicationToken, RejectionReason = rejectionReason },
			"pending" => new LoginResult { LoginStatus = LoginStatus.DevicePending },
			"stopped" => new LoginResult { LoginStatus = LoginStatus.DeviceStopped },
			"approved" => null,
			_ => throw UnknownDeviceStatus(logContext, deviceStatus)
		};

		// Returns the exception instead of throwing it, so the switch arm can throw it as an
		// expression after logging the unknown value.
		static Exception UnknownDeviceStatus(LogContext logContext, string deviceStatus)
		{
			logContext.Builder.LogMessage($"Unknown device status: {deviceStatus}");
			return new Exception($"Unknown device status: {deviceStatus}");
		}
	}

	/// <summary>
	/// Extracts a device-denial status from an error body. Blank text, malformed JSON, a JSON null,
	/// a missing errors object or an unrecognised code all give null, so callers fall back to their
	/// generic failure handling. Example: code DEVICE_APPROVAL_PENDING gives DevicePending.
	/// </summary>
	internal static LoginStatus? ParseDeviceDeniedStatus(string body)
	{
		if (string.IsNullOrWhiteSpace(body))
		{
			return null;
		}

		ApiErrorResponse? apiError;
		try
		{
			apiError = JsonSerializer.Deserialize<ApiErrorResponse>(body);
		}
		catch (JsonException)
		{
			return null;
		}

		return apiError?.Errors?.Code switch
		{
			"DEVICE_NOT_REGISTERED" => LoginStatus.DeviceNotRegistered,
			"DEVICE_APPROVAL_PENDING" => LoginStatus.DevicePending,
			"DEVICE_REJECTED" => LoginStatus.DeviceRejected,
			"DEVICE_STOPPED" => LoginStatus.DeviceStopped,
			_ => null,
		};
	}

	/// <summary>
	/// Throws DeviceRestrictedException only for a 403 whose body carries a recognised device code.
	/// Every other response returns untouched, so callers go on with their own status checks and a
	/// plain 403 reaches their generic failure path.
	/// </summary>
	private static async Task ThrowIfDeviceRestrictedAsync(HttpResponseMessage response, LogContext logContext, CancellationToken cancellationToken)
	{
		if (response.StatusCode != HttpStatusCode.Forbidden)
		{
			return;
		}

		if (ParseDeviceDeniedStatus(await response.Content.ReadAsStringAsync(cancellationToken)) is not { } status)
		{
			return;
		}

		logContext.Builder.LogMessage($"Device restricted: {status}");
		throw new DeviceRestrictedException(status);
	}

	/// <summary>
	/// Skips the request entirely when no access token is held. Otherwise a failed status or any
	/// exception is only logged, and the finally block resets the token whenever the request was
	/// attempted, so local logout always completes.
	/// </summary>
	public async Task LogoutAsync(CancellationToken cancellationToken = default)
	{
		if (_tokenService.Token.UserAccessToken is null)
		{
			return;
		}

		using var logContext = _logContextFactory.Create("ApiClient:LogoutAsync");

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		try
		{
			var response = await _httpClient.PostAsync("drive/auth/logout", null, cancellationToken);

			stopwatch.Stop();
			logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

			if (!response.IsSuccessStatusCode)
			{
				logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");
				logContext.Builder.LogMessage(await response.Content.ReadAsStringAsync(cancellationToken));
			}
		}
		catch (Exception err)
		{
			logContext.Builder.LogException(err);
		}
		finally
		{
			_tokenService.ResetToken();
		}
	}

	/// <summary>
	/// Exchanges the stored refresh token for new tokens. Both tokens must be present: a missing
	/// refresh token resets the token service before throwing, while a missing access token throws
	/// without resetting it.
	/// </summary>
	public async Task<LoginResult> RefreshAsync(CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:RefreshAsync");

		if (string.IsNullOrEmpty(_tokenService.Token.UserAccessToken))
		{
			logContext.Builder.LogMessage("UserAccessToken is null");

			throw new Exception("UserAccessToken is null");
		}

		if (string.IsNullOrEmpty(_tokenService.Token.RefreshToken))
		{
			logContext.Builder.LogMessage("RefreshToken is null");
			_tokenService.ResetToken();

			throw new Exception("RefreshToken is null");
		}

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var response = await _httpClient.PostAsync("drive/auth/refresh",
			new StringContent(JsonSerializer.Serialize(new RefreshParameter
			{
				RefreshToken = _tokenService.Token.RefreshToken,
			}), Encoding.UTF8, ContentType), cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			var body = await response.Content.ReadAsStringAsync(cancellationToken);
			logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");
			logContext.Builder.LogDetail(body);

			// A 403 with a device code is returned as a status result instead of thrown, and the
			// stored tokens stay in place; any other failure resets them before throwing.
			if (response.StatusCode == HttpStatusCode.Forbidden && ParseDeviceDeniedStatus(body) is { } deviceStatus)
			{
				logContext.Builder.LogMessage($"Refresh denied by device status: {deviceStatus}");
				return new LoginResult { LoginStatus = deviceStatus };
			}

			_tokenService.ResetToken();

			throw new Exception("Not success");
		}

		var loginResponse = JsonSerializer.Deserialize<LoginResponse>(await response.Content.ReadAsByteArrayAsync(cancellationToken));

		if (loginResponse is null)
		{
			logContext.Builder.LogMessage("Unavailable result");
			_tokenService.ResetToken();

			throw new Exception("Unavailable result");
		}

		// Only the access and refresh tokens are replaced; UserId and LoginId keep the values
		// stored at login.
		_tokenService.Token.UserAccessToken = loginResponse.UserAccessToken;
		_tokenService.Token.RefreshToken = loginResponse.RefreshToken;
		_tokenService.Save();

		return new LoginResult
		{
			LoginStatus = LoginStatus.Success,
			DiskSize = loginResponse.DiskSize,
			LoginId = loginResponse.LoginId,
			MaxFolderDepth = loginResponse.MaxFolderDepth
		};
	}

	/// <summary>
	/// Completes a two-factor login with the TOTP token returned by LoginAsync. The code goes only
	/// into the field matching the type; the other field is serialized as null.
	/// </summary>
	public async Task<LoginResult> SendTwoFactorCodeAsync(TwoFactorType twoFactorType, string code, string totpToken, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:SendTwoFactorCodeAsync");

		var httpContent = new StringContent(JsonSerializer.Serialize(new TwoFactorParameter
		{
			TotpToken = totpToken,
			TotpCode = twoFactorType == TwoFactorType.TotpCode ? code : null,
			RecoveryCode = twoFactorType == TwoFactorType.RecoveryCode ? code : null,
		}), Encoding.UTF8, ContentType);

		// Any type other than TotpCode is posted to the recovery endpoint.
		var requestUri = twoFactorType == TwoFactorType.TotpCode
			? "drive/auth/two-factor-challenge/code"
			: "drive/auth/two-factor-challenge/recovery";

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var response = await _httpClient.PostAsync(requestUri, httpContent, cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Forbidden)
			{
				throw new LoginForbiddenException();
			}

			logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");
			logContext.Builder.LogMessage(await response.Content.ReadAsStringAsync(cancellationToken));

			throw new Exception("Not success");
		}

		var loginResponse = JsonSerializer.Deserialize<LoginResponse>(await response.Content.ReadAsByteArrayAsync(cancellationToken))!;
		if (loginResponse is null)
		{
			logContext.Builder.LogMessage("Unavailable response");

			throw new Exception("Unavailable response");
		}

		var deviceResult = CreateDeviceStatusResult(loginResponse.DeviceStatus, loginResponse.DeviceApplicationToken, loginResponse.RejectionReason, logContext);
		if (deviceResult is not null)
		{
			return deviceResult;
		}

		if (loginResponse.UserAccessToken is null || loginResponse.RefreshToken is null)
		{
			logContext.Builder.LogMessage("Unavailable response");

			throw new Exception("Unavailable response");
		}

		_tokenService.Token.UserAccessToken = loginResponse.UserAccessToken;
		_tokenService.Token.RefreshToken = loginResponse.RefreshToken;
		_tokenService.Token.UserId = loginResponse.UserId;
		_tokenService.Token.LoginId = loginResponse.LoginId;
		_tokenService.Save();

		// LoginId is read back from the token service just written, so it equals
		// loginResponse.LoginId.
		return new LoginResult
		{
			LoginStatus = LoginStatus.Success,
			LoginId = _tokenService.Token.LoginId,
			DiskSize = loginResponse.DiskSize,
			MaxFolderDepth = loginResponse.MaxFolderDepth
		};
	}

	/// <summary>
	/// Polls a single sign-on session once per call. Processing tells the caller to poll again and
	/// Failed ends the attempt; both come back as statuses, not exceptions, and neither touches the
	/// token service.
	/// </summary>
	public async Task<LoginResult> PollingSingleSignOn(string sessionId, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:PollingSingleSignOn");

		var httpContent = new StringContent(JsonSerializer.Serialize(new SingleSignOnParameter
		{
			SessionId = sessionId
		}), Encoding.UTF8, ContentType);

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var response = await _httpClient.PostAsync("drive/auth/sso", httpContent, cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Forbidden)
			{
				throw new LoginForbiddenException();
			}

			logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");
			logContext.Builder.LogMessage(await response.Content.ReadAsStringAsync(cancellationToken));

			throw new Exception("Not success");
		}

		var singleSignOnResponse = JsonSerializer.Deserialize<SingleSignOnResponse>(await response.Content.ReadAsByteArrayAsync(cancellationToken))!;

		if (singleSignOnResponse is null)
		{
			logContext.Builder.LogMessage("Unavailable response");

			throw new Exception("Unavailable response");
		}

		if (singleSignOnResponse.Result == SingleSignOnResult.Processing)
		{
			logContext.Builder.LogMessage("Single Sign On Processing");

			return new LoginResult
			{
				LoginStatus = LoginStatus.SingleSignOnProcessing
			};
		}

		if (singleSignOnResponse.Result == SingleSignOnResult.Failed)
		{
			logContext.Builder.LogMessage("Single Sign on Failed");

			return new LoginResult
			{
				LoginStatus = LoginStatus.SingleSignOnFailed
			};
		}

		// Device status is checked only after Processing and Failed are ruled out, so it applies
		// only to a completed sign-on.
		var deviceResult = CreateDeviceStatusResult(singleSignOnResponse.DeviceStatus, singleSignOnResponse.DeviceApplicationToken, singleSignOnResponse.RejectionReason, logContext);
		if (deviceResult is not null)
		{
			return deviceResult;
		}

		if (singleSignOnResponse.UserAccessToken is null || singleSignOnResponse.RefreshToken is null)
		{
			logContext.Builder.LogMessage("Unavailable response");

			throw new Exception("Unavailable response");
		}

		_tokenService.Token.UserAccessToken = singleSignOnResponse.UserAccessToken;
		_tokenService.Token.RefreshToken = singleSignOnResponse.RefreshToken;
		_tokenService.Token.UserId = singleSignOnResponse.UserId;
		_tokenService.Token.LoginId = singleSignOnResponse.LoginId;
		_tokenService.Save();

		return new LoginResult
		{
			LoginStatus = LoginStatus.Success,
			LoginId = _tokenService.Token.LoginId,
			DiskSize = singleSignOnResponse.DiskSize,
			MaxFolderDepth = singleSignOnResponse.MaxFolderDepth
		};
	}

	/// <summary>
	/// Submits a device approval request using the token from a device-status login result, plus an
	/// optional message. 422 maps to DeviceApplicationInvalidInputException; any other failure, and
	/// a reply with a blank device token, map to DeviceApplicationFailedException.
	/// </summary>
	public async Task<DeviceApplicationResponse> SendDeviceApplicationAsync(string deviceApplicationToken, string? message, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:SendDeviceApplicationAsync");

		var httpContent = new StringContent(JsonSerializer.Serialize(new DeviceApplicationParameter
		{
			DeviceApplicationToken = deviceApplicationToken,
			Message = message
		}), Encoding.UTF8, ContentType);

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var response = await _httpClient.PostAsync("drive/device-applications", httpContent, cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");
			logContext.Builder.LogMessage(await response.Content.ReadAsStringAsync(cancellationToken));

			if (response.StatusCode == HttpStatusCode.UnprocessableEntity)
			{
				throw new DeviceApplicationInvalidInputException();
			}

			throw new DeviceApplicationFailedException();
		}

		var deviceApplicationResponse = JsonSerializer.Deserialize<DeviceApplicationResponse>(await response.Content.ReadAsByteArrayAsync(cancellationToken))!;

		if (deviceApplicationResponse is null)
		{
			logContext.Builder.LogMessage("Unavailable response");

			throw new Exception("Unavailable response");
		}

		if (string.IsNullOrWhiteSpace(deviceApplicationResponse.DeviceToken))
		{
			logContext.Builder.LogMessage("DeviceToken is missing in response");

			throw new DeviceApplicationFailedException();
		}

		logContext.Builder.LogMessage("Device application accepted");

		// A fresh object is returned, copying only the status and the device token.
		return new DeviceApplicationResponse
		{
			DeviceStatus = deviceApplicationResponse.DeviceStatus,
			DeviceToken = deviceApplicationResponse.DeviceToken
		};
	}

	/// <summary>
	/// Returns the server's node count. 401 throws UnauthorizedAccessException and a recognised
	/// device denial throws DeviceRestrictedException. Any other failure logs and returns 0, the
	/// same value as an empty result; a JSON null body falls back to a new NodeCountResponse.
	/// </summary>
	public async Task<int> GetNodeCountAsync(CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:GetNodeCountAsync");

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var response = await _httpClient.GetAsync("nodes/count", cancellationToken);

		stopwatch.Stop();

		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");

			return 0;
		}

		var result = JsonSerializer.Deserialize<NodeCountResponse>(await response.Content.ReadAsByteArrayAsync(cancellationToken))
					 ?? new NodeCountResponse();

		logContext.Builder.LogJson(result);

		return result.Count;
	}

	/// <summary>
	/// Fetches the node list and whether the server capped it. Failures other than 401 and device
	/// denial return an empty array with ExceedsLimit false, so the result alone does not tell them
	/// apart from an empty drive.
	/// </summary>
	public async Task<(Node[] Nodes, bool ExceedsLimit)> GetNodesAsync(int? depth = null, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:GetNodesAsync");

		logContext.Builder.LogMessage($"Depth={depth}");

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var queries = "";
		if (depth != null)
		{
			if (queries == "")
			{
				queries += "?";
			}
			else
			{
				queries += "&";
			}

			queries += $"&depth={depth}";
		}

		var response = await _httpClient.GetAsync("nodes/index-with-limit" + queries, cancellationToken);

		stopwatch.Stop();

		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");

			return ([], false);
		}

		var nodeListResponse = JsonSerializer.Deserialize<NodeListResponse>(await response.Content.ReadAsByteArrayAsync(cancellationToken)) ?? new NodeListResponse();

		// A null body has already been replaced by a new NodeListResponse, and each payload is
		// converted with ToNode.
		var nodes = nodeListResponse.NodePayloads.Select(x => x.ToNode()).ToArray();

		logContext.Builder.LogMessage($"{nodes.Length} nodes");

		return (nodes, nodeListResponse.ExceedsLimit);
	}

	/// <summary>
	/// Same flow as GetNodesAsync but scoped to one id, which is always sent; depth is appended
	/// only when given, for example ?id=&lt;guid&gt;&amp;depth=2.
	/// </summary>
	public async Task<(Node[] Nodes, bool ExceedsLimit)> GetNodesByIdAsync(Guid id, int? depth = null, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:GetNodesByIdAsync");

		logContext.Builder.LogMessage($"Id={id}, Depth={depth}");

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var queries = $"?id={id}";

		if (depth != null)
		{
			queries += $"&depth={depth}";
		}

		var response = await _httpClient.GetAsync("nodes/index-with-limit" + queries, cancellationToken);

		stopwatch.Stop();

		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");

			return ([], false);
		}

		var nodeListResponse = JsonSerializer.Deserialize<NodeListResponse>(await response.Content.ReadAsByteArrayAsync(cancellationToken)) ?? new NodeListResponse();

		var nodes = nodeListResponse.NodePayloads.Select(x => x.ToNode()).ToArray();

		logContext.Builder.LogMessage($"{nodes.Length} nodes");

		return (nodes, nodeListResponse.ExceedsLimit);
	}

	/// <summary>
	/// Returns the ids of nodes changed since lastSyncTime. The time is formatted as given, with no
	/// conversion and a literal Z appended, so the caller must pass a UTC value; the text goes into
	/// the path, not the query.
	/// </summary>
	public async Task<Guid[]> GetUpdatedAsync(DateTime lastSyncTime, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:GetUpdatedAsync");

		var lastSyncTimeText = lastSyncTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ");
		logContext.Builder.LogMessage($"{lastSyncTimeText}");

		var stopwatch = new Stopwatch();
		stopwatch.Start();

		var response = await _httpClient.GetAsync("nodes/updated-with-limit/" + lastSyncTimeText, cancellationToken);

		stopwatch.Stop();

		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");

			return [];
		}

		var updateResponse = JsonSerializer.Deserialize<NodeIdListResponse>(await response.Content.ReadAsByteArrayAsync(cancellationToken))
							 ?? new NodeIdListResponse();

		// A capped result throws TooManyUpdatedException instead of returning a partial id list.
		if (updateResponse.ExceedsLimit)
		{
			logContext.Builder.LogMessage("ExceedsLimit");

			throw new TooManyUpdatedException();
		}

		logContext.Builder.LogMessage($"{updateResponse.NodeIds.Count()} nodes");

		return updateResponse.NodeIds.ToArray();
	}

	/// <summary>
	/// Posts one node change and returns the server's sync result. 401 and device denials throw as
	/// elsewhere; other failures throw HttpRequestException carrying the status code, so callers
	/// can branch on it.
	/// </summary>
	public async Task<SyncResponse> ModifyNodeAsync(Node node, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:ModifyNodeAsync");

		var httpContent = new StringContent(JsonSerializer.Serialize(new ServerNode(node)), Encoding.UTF8, ContentType);

		logContext.Builder.LogJson(node, "Request");

		var stopwatch = new Stopwatch();

		stopwatch.Start();

		var response = await _httpClient.PostAsync("nodes/modify", httpContent, cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			logContext.Builder.LogError($"StatusCode={response.StatusCode}");
			logContext.Builder.LogError(await response.Content.ReadAsStringAsync(cancellationToken));

			throw new HttpRequestException("Not success", null, response.StatusCode);
		}

		// A parse error, a null result or an empty target NodeId, including the Unexpected
		// response thrown inside this try, is logged and rethrown as a plain Unavailable response
		// exception; the original is logged but not attached.
		try
		{
			var responseContent = await response.Content.ReadAsByteArrayAsync(cancellationToken);
			var syncResponse = JsonSerializer.Deserialize<SyncResponse>(responseContent);

			logContext.Builder.LogJson(syncResponse, "Response");

			if (syncResponse == null || syncResponse.TargetNode.NodeId == Guid.Empty)
			{
				throw new Exception("Unexpected response");
			}

			return syncResponse;
		}
		catch (Exception err)
		{
			logContext.Builder.LogError("Unavailable response");
			logContext.Builder.LogException(err);

			throw new Exception("Unavailable response");
		}
	}

	/// <summary>
	/// Deletes a batch in one request. The body is a JSON array of ServerNode, and the reply holds
	/// one SyncResponse per entry in Results; a missing Results array counts as an invalid
	/// response.
	/// </summary>
	public async Task<SyncResponse[]> DeleteNodesAsync(Node[] nodes, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:DeleteNodesAsync");

		var httpContent = new StringContent(JsonSerializer.Serialize(nodes.Select(x => new ServerNode(x))), Encoding.UTF8, ContentType);

		logContext.Builder.LogJson(nodes, "Request");

		var stopwatch = new Stopwatch();

		stopwatch.Start();

		var response = await _httpClient.PostAsync("nodes/delete", httpContent, cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			logContext.Builder.LogError($"StatusCode={response.StatusCode}");
			logContext.Builder.LogError(await response.Content.ReadAsStringAsync(cancellationToken));

			throw new HttpRequestException("Not success", null, response.StatusCode);
		}

		try
		{
			var responseContent = await response.Content.ReadAsByteArrayAsync(cancellationToken);
			var result = JsonSerializer.Deserialize<DeleteNodesResponse>(responseContent);

			logContext.Builder.LogJson(result, "Response");

			if (result == null || result.Results == null)
			{
				throw new Exception("Unexpected response");
			}

			return result.Results;
		}
		catch (Exception err)
		{
			logContext.Builder.LogError("Unavailable response");
			logContext.Builder.LogException(err);

			throw new Exception("Unavailable response");
		}
	}

	public async Task<SyncResponse> MoveNodeAsync(Node sourceNode, Node newNode, Node? overwrittenNode, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:MoveNodeAsync");

		// Source, target and optional overwritten node are sent together; OverwrittenNode is
		// serialized as null when no node is replaced.
		var request = new MoveNodeParameter
		{
			TargetNode = new ServerNode(newNode),
			SourceNode = new ServerNode(sourceNode),
			OverwrittenNode = overwrittenNode != null ? new ServerNode(overwrittenNode) : null
		};
		var httpContent = new StringContent(JsonSerializer.Serialize(request), Encoding.UTF8, ContentType);

		logContext.Builder.LogJson(request, "Request");

		var stopwatch = new Stopwatch();

		stopwatch.Start();

		var response = await _httpClient.PostAsync("nodes/move", httpContent, cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			logContext.Builder.LogError($"StatusCode={response.StatusCode}");
			logContext.Builder.LogError(await response.Content.ReadAsStringAsync(cancellationToken));

			throw new HttpRequestException("Not success", null, response.StatusCode);
		}

		try
		{
			var responseContent = await response.Content.ReadAsByteArrayAsync(cancellationToken);
			var syncResponse = JsonSerializer.Deserialize<SyncResponse>(responseContent);

			logContext.Builder.LogJson(syncResponse, "Response");

			if (syncResponse == null || syncResponse.TargetNode.NodeId == Guid.Empty)
			{
				throw new Exception("Unexpected response");
			}

			return syncResponse;
		}
		catch (Exception err)
		{
			logContext.Builder.LogError("Unavailable response");
			logContext.Builder.LogException(err);

			throw new Exception("Unavailable response");
		}
	}

	/// <summary>
	/// Finalises an upload id after its chunks were posted. 410 Gone maps to
	/// CommitPassedThroughException and is checked after device denial; a reply without a NodeId
	/// counts as invalid.
	/// </summary>
	public async Task<ServerNode> CommitNodeAsync(string uploadId, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:CommitNodeAsync");

		var stopwatch = new Stopwatch();

		stopwatch.Start();

		var response = await _httpClient.PostAsync("nodes/commit/" + uploadId, null, cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			if (response.StatusCode == HttpStatusCode.Gone)
			{
				logContext.Builder.LogMessage("Gone");

				throw new CommitPassedThroughException();
			}

			logContext.Builder.LogError($"StatusCode={response.StatusCode}");
			logContext.Builder.LogError(await response.Content.ReadAsStringAsync(cancellationToken));

			throw new HttpRequestException("Not success", null, response.StatusCode);
		}

		try
		{
			var responseContent = await response.Content.ReadAsByteArrayAsync(cancellationToken);
			var syncResponse = JsonSerializer.Deserialize<ServerNode>(responseContent);

			logContext.Builder.LogJson(syncResponse, "Response");

			if (syncResponse == null || syncResponse.NodeId == Guid.Empty)
			{
				throw new Exception("Unexpected response");
			}

			return syncResponse;
		}
		catch (Exception err)
		{
			logContext.Builder.LogError("Unavailable response");
			logContext.Builder.LogException(err);

			throw new Exception("Unavailable response");
		}
	}

	/// <summary>
	/// Abandons an upload by id. Success returns without parsing a body, and any failure other than
	/// 401 or device denial throws a generic exception.
	/// </summary>
	public async Task CancelAsync(string uploadId, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:CancelAsync");

		logContext.Builder.LogMessage(uploadId);

		var stopwatch = new Stopwatch();

		stopwatch.Start();

		var response = await _httpClient.PostAsync("nodes/cancel/" + uploadId, null, cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			logContext.Builder.LogError($"StatusCode={response.StatusCode}");
			logContext.Builder.LogError(await response.Content.ReadAsStringAsync(cancellationToken));

			throw new Exception("Not success");
		}
	}

	/// <summary>
	/// Downloads in two steps: fetch a JSON URL for the node, then stream that URL into a temp file
	/// and rename it to path. A 204 returns with no file written; a 404 throws
	/// FileNotFoundException in the first step and InvalidOperationException in the second.
	/// </summary>
	public async Task DownloadFileContentsAsync(Guid nodeId, string path, IProgress<StreamProgress>? progress = null, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:DownloadAndSaveFileContentsAsync");

		var stopwatch = new Stopwatch();

		stopwatch.Start();

		// This source never fires on its own schedule; each CancelAfter call below re-arms it, so
		// it cancels only when no progress point is reached within DownloadStallTimeout, measured
		// on the injected TimeProvider.
		using var stallTokenSource = new CancellationTokenSource(Timeout.InfiniteTimeSpan, _timeProvider);
		// Requests use the linked token, so either caller cancellation or the stall timer stops
		// them; the catch below tells the two apart.
		using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, stallTokenSource.Token);
		var token = linkedTokenSource.Token;
		// Temp file beside the target; FileMode.Create below truncates any leftover file with this
		// name.
		var downloadingPath = path + ".download";

		try
		{
			stallTokenSource.CancelAfter(DownloadStallTimeout);

			using var response = await _httpClient.GetAsync($"nodes/file/{nodeId}", HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);

			stopwatch.Stop();
			logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

			switch (response.StatusCode)
			{
				case HttpStatusCode.NoContent:
					logContext.Builder.LogMessage($"NoContent {nodeId}");
					return;
				case HttpStatusCode.NotFound:
					logContext.Builder.LogMessage($"NotFound {nodeId}");
					throw new FileNotFoundException("NotFound");
				// A 403 without a device code falls through to the generic non-success exception
				// below.
				case HttpStatusCode.Forbidden:
					await ThrowIfDeviceRestrictedAsync(response, logContext, token);
					break;
			}

			if (!response.IsSuccessStatusCode)
			{
				throw new Exception($"Download failed(url): {response.StatusCode}");
			}

			var downloadResponse = JsonSerializer.Deserialize<DownloadUrlResponse>(await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false));

			logContext.Builder.LogJson(downloadResponse);

			// A missing or empty URL aborts before the second request.
			if (downloadResponse == null || string.IsNullOrEmpty(downloadResponse.Url))
			{
				throw new Exception($"Download failed(unavailable url) {nodeId}");
			}

			// Re-armed before the second request, giving it a full stall window of its own.
			stallTokenSource.CancelAfter(DownloadStallTimeout);

			// The returned URL is passed as given; an absolute URL overrides the client's
			// BaseAddress.
			using var fileResponse = await _httpClient.GetAsync(downloadResponse.Url, HttpCompletionOption.ResponseHeadersRead, token).ConfigureAwait(false);

			switch (fileResponse.StatusCode)
			{
				case HttpStatusCode.OK:
					// ContentLength is null when the server omits it; progress then reports a
					// total of 0 and the completeness check below is skipped.
					var contentLength = fileResponse.Content.Headers.ContentLength;
					long totalRead = 0;

					// Both streams are disposed before the length check and the rename, so the
					// temp file is closed when it is moved.
					await using (var httpStream = await fileResponse.Content.ReadAsStreamAsync(token).ConfigureAwait(false))
					await using (var fileStream = new FileStream(downloadingPath, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize: 1024 * 1024, useAsync: true))
					{
						var buffer = new byte[1024 * 1024];

						while (true)
						{
							// Re-armed before every read, so only a gap between reads longer than
							// DownloadStallTimeout trips the stall; a slow but steady download
							// keeps going.
							stallTokenSource.CancelAfter(DownloadStallTimeout);

							var read = await httpStream.ReadAsync(buffer, token).ConfigureAwait(false);

							if (read == 0)
							{
								break;
							}

							await fileStream.WriteAsync(buffer.AsMemory(0, read), token).ConfigureAwait(false);

							totalRead += read;
							// Reported after every read; uploads, by contrast, are throttled.
							progress?.Report(new StreamProgress(contentLength.GetValueOrDefault(), totalRead, _timeProvider.GetUtcNow().DateTime));
						}
					}

					// Example: a Content-Length of 5,000,000 with a stream that ends after
					// 4,000,000 bytes throws IOException, and the finally block then removes the
					// partial temp file.
					if (contentLength.HasValue && totalRead != contentLength.Value)
					{
						throw new IOException($"Download incomplete {nodeId}: {totalRead}/{contentLength} bytes");
					}

					// An existing file at path is kept and the new download discarded; the finally
					// block deletes the temp file in that case. Otherwise File.Move renames it and
					// nothing is left to delete.
					if (File.Exists(path))
					{
						logContext.Builder.LogMessage($"Cache already exists. Keep local contents {nodeId}");
					}
					else
					{
						File.Move(downloadingPath, path);
					}

					return;
				case HttpStatusCode.NotFound:
					throw new InvalidOperationException($"{nodeId} not found");
				default:
					throw new Exception($"Download failed: {fileResponse.StatusCode}");
			}
		}
		catch (OperationCanceledException) when (stallTokenSource.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
		{
			// Reached only when the stall timer fired and the caller did not cancel. Caller
			// cancellation propagates as OperationCanceledException unchanged, while a stall
			// becomes TimeoutException.
			logContext.Builder.LogError($"Download stalled {nodeId}");
			throw new TimeoutException($"Download stalled for {DownloadStallTimeout.TotalSeconds} seconds {nodeId}");
		}
		finally
		{
			// Cleanup failures are logged, not thrown, so they never replace the pending exception
			// or the normal return.
			try
			{
				if (File.Exists(downloadingPath))
				{
					File.Delete(downloadingPath);
				}
			}
			catch (Exception err)
			{
				logContext.Builder.LogMessage($"Failed to delete {downloadingPath}: {err.Message}");
			}
		}
	}

	/// <summary>
	/// Uploads a file as numbered multipart chunks to nodes/file/uploadId, one POST per chunk,
	/// reusing a single pooled buffer. The file stays open with read and delete sharing while the
	/// upload runs.
	/// </summary>
	public async Task UploadFileContentsAsync(string uploadId, string path, IProgress<StreamProgress>? progress = null, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:UploadFileContentsAsync");

		if (!Path.Exists(path))
		{
			throw new FileNotFoundException($"File '{path}' not found");
		}

		await using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);

		// Example: a 25,000,000-byte file gets chunkSize 10485760 and chunkCount
		// ceil(25000000/10485760) = 3. At 104857600000 bytes or more, the size grows to
		// ceil(length/10000), which keeps the count near 10000: 200,000,000,000 bytes gives
		// 20,000,000-byte chunks and 10000 chunks.
		var chunkSize = stream.Length < 104857600000
			? 10485760
			: (int)Math.Ceiling(stream.Length / (double)10000);

		// An empty file still counts as one chunk.
		var chunkCount = Math.Max((int)Math.Ceiling((double)stream.Length / chunkSize), 1);
		var chunkIndex = 0;

		var transferred = 0L;
		var contentLength = stream.Length;
		DateTimeOffset? lastReported = null;

		stream.Position = 0;

		// The rented length is never larger than the file and never zero: an empty file rents at
		// least 1 byte, and a 3,000-byte file at least 3,000.
		var chunkLength = (int)Math.Max(1, Math.Min(chunkSize, contentLength));
		var buffer = System.Buffers.ArrayPool<byte>.Shared.Rent(chunkLength);
		// returnBuffer is cleared on a failure once any post has started, because each chunk
		// MemoryStream wraps this buffer and the handler may still be reading it; the array is
		// then left to the garbage collector instead of the pool.
		var returnBuffer = true;
		var requestContentMayBeInUse = false;

		logContext.Builder.LogMessage($"UploadId={uploadId}, ChunkSize={chunkSize}, ChunkCount={chunkCount}");

		var stopwatchAll = new Stopwatch();
		var stopwatchChunk = new Stopwatch();

		try
		{
			stopwatchAll.Start();
			int bytesRead;

			// ReadAtLeastAsync with throwOnEndOfStream false fills the whole chunk except at the
			// end, where it returns the remainder and then 0. The chunkIndex == 0 clause forces
			// one pass for an empty file, which posts a single empty chunk 1 of 1.
			while ((bytesRead = await stream.ReadAtLeastAsync(buffer.AsMemory(0, chunkLength), chunkLength, false, cancellationToken)) > 0 || chunkIndex == 0)
			{
				chunkIndex++;

				var formData = new MultipartFormDataContent();

				// The chunk stream wraps the rented buffer without copying, limited to bytesRead.
				// The progress callback adds each written count to a running total shared across
				// all chunks.
				var chunkContent = new ProgressStreamContent(new MemoryStream(buffer, 0, bytesRead), UploadWriteBufferSize, new SynchronousProgress<int>(byteTransferred =>
				{
					transferred += byteTransferred;

					if (progress is null)
					{
						return;
					}

					var now = _timeProvider.GetUtcNow();

					// A report is skipped only when bytes remain, a report has already gone out,
					// and less than UploadProgressInterval has passed. Example: 100 ms after the
					// last report with bytes remaining, nothing is reported; reaching the full
					// length always reports.
					if (transferred < contentLength && lastReported.HasValue && now - lastReported.Value < UploadProgressInterval)
					{
						return;
					}

					lastReported = now;

					progress.Report(new StreamProgress(contentLength, transferred, now.DateTime));
				}));
				chunkContent.Headers.Add("Content-Type", "application/octet-stream");

				formData.Add(chunkContent, "chunk", "chunk");
				// chunkIndex is 1-based because it is incremented before the post, and the last
				// chunk goes out with chunkIndex equal to chunkTotal: for the 25,000,000-byte
				// file, chunks 1, 2 and 3 of 3.
				formData.Add(new StringContent(chunkIndex.ToString(), Encoding.UTF8), "chunkIndex");
				formData.Add(new StringContent(chunkCount.ToString(), Encoding.UTF8), "chunkTotal");

				stopwatchChunk.Restart();
				// Set just before the first post; from then on, any failure keeps the buffer out
				// of the pool.
				requestContentMayBeInUse = true;
				var response = await _httpClient.PostAsync("nodes/file/" + uploadId, formData, cancellationToken);

				stopwatchChunk.Stop();
				logContext.Builder.LogMessage($"ChunkIndex={chunkIndex}, ChunkTotal={chunkCount}, BytesRead={bytesRead}, Elapsed={stopwatchChunk.ElapsedMilliseconds} ms");

				if (!response.IsSuccessStatusCode)
				{
					// A failed chunk throws and ends the upload: device denials as
					// DeviceRestrictedException, other statuses as HttpRequestException carrying
					// the code.
					await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

					logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");
					logContext.Builder.LogMessage(await response.Content.ReadAsStringAsync(cancellationToken));

					throw new HttpRequestException($"Upload failed: {response.StatusCode}", null, response.StatusCode);
				}

				// Only the empty-file pass posts 0 bytes, and the loop ends right after that post.
				if (bytesRead == 0)
				{
					break;
				}
			}

			stopwatchAll.Stop();
			logContext.Builder.LogMessage($"{stopwatchAll.ElapsedMilliseconds} ms");
		}
		catch
		{
			if (requestContentMayBeInUse)
			{
				returnBuffer = false;
			}

			throw;
		}
		finally
		{
			// On success, and on failures before any post started, the buffer goes back to the
			// shared pool.
			if (returnBuffer)
			{
				System.Buffers.ArrayPool<byte>.Shared.Return(buffer);
			}
		}
	}

	/// <summary>
	/// Marks a node protected and returns the server's updated target node. Failures other than 401
	/// and device denial throw a generic exception, not the HttpRequestException used by modify,
	/// delete and move.
	/// </summary>
	public async Task<ProtectNodeResponse> ProtectNodeAsync(Node node, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:ProtectNodeAsync");

		var httpContent = new StringContent(JsonSerializer.Serialize(new ServerNode(node)), Encoding.UTF8, ContentType);

		logContext.Builder.LogJson(node, "Request");

		var stopwatch = new Stopwatch();

		stopwatch.Start();

		var response = await _httpClient.PostAsync("nodes/protect", httpContent, cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			logContext.Builder.LogError($"StatusCode={response.StatusCode}");
			logContext.Builder.LogError(await response.Content.ReadAsStringAsync(cancellationToken));

			throw new Exception("Not success");
		}

		try
		{
			var responseContent = await response.Content.ReadAsByteArrayAsync(cancellationToken);
			var syncResponse = JsonSerializer.Deserialize<ProtectNodeResponse>(responseContent);

			logContext.Builder.LogJson(syncResponse, "Response");

			if (syncResponse == null || syncResponse.TargetNode.NodeId == Guid.Empty)
			{
				throw new Exception("Unexpected response");
			}

			return syncResponse;
		}
		catch (Exception err)
		{
			logContext.Builder.LogError("Unavailable response");
			logContext.Builder.LogException(err);

			throw new Exception("Unavailable response");
		}
	}

	/// <summary>
	/// Mirror of ProtectNodeAsync, posting to the unprotect endpoint with the same request shape,
	/// status handling and response checks.
	/// </summary>
	public async Task<ProtectNodeResponse> UnprotectNodeAsync(Node node, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:UnprotectNodeAsync");

		var httpContent = new StringContent(JsonSerializer.Serialize(new ServerNode(node)), Encoding.UTF8, ContentType);

		logContext.Builder.LogJson(node, "Request");

		var stopwatch = new Stopwatch();

		stopwatch.Start();

		var response = await _httpClient.PostAsync("nodes/unprotect", httpContent, cancellationToken);

		stopwatch.Stop();
		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			logContext.Builder.LogError($"StatusCode={response.StatusCode}");
			logContext.Builder.LogError(await response.Content.ReadAsStringAsync(cancellationToken));

			throw new Exception("Not success");
		}

		try
		{
			var responseContent = await response.Content.ReadAsByteArrayAsync(cancellationToken);
			var syncResponse = JsonSerializer.Deserialize<ProtectNodeResponse>(responseContent);

			logContext.Builder.LogJson(syncResponse, "Response");

			if (syncResponse == null || syncResponse.TargetNode.NodeId == Guid.Empty)
			{
				throw new Exception("Unexpected response");
			}

			return syncResponse;
		}
		catch (Exception err)
		{
			logContext.Builder.LogError("Unavailable response");
			logContext.Builder.LogException(err);

			throw new Exception("Unavailable response");
		}
	}

	/// <summary>
	/// Looks up a node's protected status through the short-lived cache. Success results, including
	/// NoContent stored as null, are cached; failures are not, so a failing node is requested again
	/// on each call.
	/// </summary>
	public async Task<FileProtectedStatus?> GetFileProtectedStatusAsync(Guid nodeId, CancellationToken cancellationToken = default)
	{
		using var logContext = _logContextFactory.Create("ApiClient:GetFileProtectedStatusAsync");

		if (_getFileProtectedStatusAsyncCache.TryGetValue(nodeId, out var values))
		{
			logContext.Builder.LogMessage($"Cache hit： {nodeId}");
			logContext.Builder.LogJson(values);

			return values;
		}

		var stopwatch = new Stopwatch();

		stopwatch.Start();

		var response = await _httpClient.GetAsync($"nodes/is-protected/{nodeId}", cancellationToken);

		stopwatch.Stop();

		logContext.Builder.LogMessage($"{stopwatch.ElapsedMilliseconds} ms");

		if (!response.IsSuccessStatusCode)
		{
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				logContext.Builder.LogMessage("Unauthorized");

				throw new UnauthorizedAccessException();
			}

			await ThrowIfDeviceRestrictedAsync(response, logContext, cancellationToken);

			logContext.Builder.LogMessage($"StatusCode={response.StatusCode}");

			return null;
		}

		// 204 counts as a success code, so it is checked after the failure branch; it records null
		// for the node and returns null without reading a body.
		if (response.StatusCode == HttpStatusCode.NoContent)
		{
			logContext.Builder.LogMessage($"NoContent {nodeId}");

			_getFileProtectedStatusAsyncCache.Set(nodeId, null);

			return null!;
		}

		// A JSON null body is replaced by a default FileProtectedStatus, so a 200 response never
		// returns null.
		var result = JsonSerializer.Deserialize<FileProtectedStatus>(await response.Content.ReadAsByteArrayAsync(cancellationToken)) ?? new FileProtectedStatus();

		logContext.Builder.LogJson(result);

		_getFileProtectedStatusAsyncCache.Set(nodeId, result);

		return result;
	}
}
