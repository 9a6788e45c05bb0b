/*
 * Uploads a log stream to the API in three steps: a POST to "log" obtains an upload id, the stream
 * is posted to "log/file/{id}" in numbered chunks, and "log/commit/{id}" finalizes it. A failure
 * during upload or commit triggers a POST to "log/cancel/{id}" before the error propagates. Every
 * request goes through one HttpClient whose base address is the configured API root, and each step
 * opens its own log context, times its call, and logs status and body on failure before throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace DriveV4.Core;

/// <summary>
/// ログ送信サービス
/// </summary>
public class SendLogService
{
    private readonly HttpClient _httpClient;
    private readonly ILogContextFactory _logContextFactory;
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// SendLogService
    /// </summary>
    /// <param name="apiSettings"></param>
    /// <param name="tokenService"></param>
    /// <param name="proxyService"></param>
    /// <param name="logContextFactory"></param>
    /// <param name="timeProvider"></param>
    /// <param name="client"></param>
    public SendLogService(IApiSettings apiSettings, ITokenService tokenService, IProxyService proxyService, ILogContextFactory logContextFactory, TimeProvider timeProvider, HttpClient? client = default)
    {
        _logContextFactory = logContextFactory;
        _timeProvider = timeProvider;

        var baseUrl = new Uri(apiSettings.BaseAddress);

        // An injected client is used as is, without the proxy or SetHeadersHandler pipeline; only
        // its BaseAddress is set.
        if (client is not null)
        {
            _httpClient = client;
        }
        else
        {
            var proxy = proxyService.GetProxy();
            var originalHandler = proxy is not null
                ? new HttpClientHandler { Proxy = proxy, UseProxy = true }
                : new HttpClientHandler();

            // SetHeadersHandler wraps the socket handler, so every request passes through it
            // first.
            var setHeadersHandler = new SetHeadersHandler(tokenService, baseUrl, apiSettings)
            {
                InnerHandler = originalHandler,
            };

            _httpClient = new HttpClient(setHeadersHandler);
        }

        _httpClient.BaseAddress = baseUrl;
    }

    /// <summary>
    /// ログを送信する
    /// </summary>
    public async Task SendLogAsync(ReportModel report, Stream stream, IProgress<StreamProgress>? progress = default, CancellationToken cancellationToken = default)
    {
        // アップロード用URLの取得
        string uploadId = await GetUploadIdAsync(report.Domain!, report.LoginId!, _timeProvider.GetLocalNow().DateTime, cancellationToken);

        // The id is fetched outside the try, so a failure there has nothing to cancel and
        // propagates directly.
        try
        {
            // ログのアップロード
            await UploadLogFileAsync(uploadId, stream, progress, cancellationToken);

            // 確定処理
            await CommitAsync(uploadId, cancellationToken);
        }
        catch (Exception)
        {
            // キャンセル
            await CancelAsync(uploadId, cancellationToken);
            // Rethrowing keeps the caller aware of the failure after the server-side upload has
            // been cancelled.
            throw;
        }
    }

    /// <summary>
    /// Posts domain, login id and the caller's local date as JSON and returns the uploadId; a
    /// non-success status or a body that deserializes to null throws after logging.
    /// </summary>
    async Task<string> GetUploadIdAsync(string domain, string loginId, DateTime date, CancellationToken cancellationToken = default)
    {
        using var context = _logContextFactory.Create("SendLogService:GetUploadIdAsync");

        // A null domain or login id is sent as "unknown" rather than failing.
        var request = new LogRequest { Domain = domain ?? "unknown", LoginId = loginId ?? "unknown", Date = date };
        var content = new StringContent(
            JsonSerializer.Serialize(request),
            Encoding.UTF8,
            "application/json"
        );
        context.Builder.LogJson(request, "Request");

        var sw = new Stopwatch();
        sw.Start();
        HttpResponseMessage tokenResponse = await _httpClient.PostAsync("log", content, cancellationToken);
        sw.Stop();
        context.Builder.LogMessage($"{sw.ElapsedMilliseconds} ms");

        if (!tokenResponse.IsSuccessStatusCode)
        {
            context.Builder.LogMessage($"StatusCode={tokenResponse.StatusCode}");
            context.Builder.LogMessage(await tokenResponse.Content.ReadAsStringAsync(cancellationToken));
            throw new Exception("Not success");
        }

        // レスポンスを分析して処理
        var result = JsonSerializer.Deserialize<LogResponse>(await tokenResponse.Content.ReadAsByteArrayAsync(cancellationToken));
        if (result is null)
        {
            context.Builder.LogMessage("Unavailable response");

            throw new Exception("Unavailable response");
        }

        context.Builder.LogJson(result, "Response");

        return result.UploadId;
    }

    /// <summary>
    /// Finalizes the upload with an empty POST; any non-success status is logged and thrown.
    /// </summary>
    async Task CommitAsync(string uploadId, CancellationToken cancellationToken = default)
    {
        using var context = _logContextFactory.Create("SendLogService:CommitAsync");

        var commitSw = new Stopwatch();
        commitSw.Start();
        HttpResponseMessage commitResponse = await _httpClient.PostAsync($"log/commit/{uploadId}", null, cancellationToken);
        commitSw.Stop();
        context.Builder.LogMessage($"{commitSw.ElapsedMilliseconds} ms");

        if (!commitResponse.IsSuccessStatusCode)
        {
            context.Builder.LogMessage($"StatusCode={commitResponse.StatusCode}");
            context.Builder.LogMessage(await commitResponse.Content.ReadAsStringAsync(cancellationToken));
            throw new Exception("Not success");
        }
    }

    /// <summary>
    /// Uses the same request shape as CommitAsync, but against log/cancel with its own log context
    /// name; it also throws on a non-success status.
    /// </summary>
    async Task CancelAsync(string uploadId, CancellationToken cancellationToken = default)
    {
        using var context = _logContextFactory.Create("SendLogService:CancelAsync");

        var commitSw = new Stopwatch();
        commitSw.Start();
        HttpResponseMessage commitResponse = await _httpClient.PostAsync($"log/cancel/{uploadId}", null, cancellationToken);
        commitSw.Stop();
        context.Builder.LogMessage($"{commitSw.ElapsedMilliseconds} ms");

        if (!commitResponse.IsSuccessStatusCode)
        {
            context.Builder.LogMessage($"StatusCode={commitResponse.StatusCode}");
            context.Builder.LogMessage(await commitResponse.Content.ReadAsStringAsync(cancellationToken));
            throw new Exception("Not success");
        }
    }

    /// <summary>
    /// Rewinds the stream and posts it chunk by chunk as multipart form data, reporting cumulative
    /// progress; the stream must be seekable, since Length and Position are used.
    /// </summary>
    async Task UploadLogFileAsync(string uploadId, Stream stream, IProgress<StreamProgress>? progress = default, CancellationToken cancellationToken = default)
    {
        using var context = _logContextFactory.Create("SendLogService:UploadLogFileAsync");

        var sw = new Stopwatch();
        sw.Start();

        // チャンクのアップロード
        int chunkSize = stream.Length < 100L * 1024 * 1024 * 1000 ? 10 * 1024 * 1024 : (int)Math.Ceiling(stream.Length / 10000d);
        // Taking the max with 1 makes an empty stream report one chunk, matching the single empty
        // chunk the loop sends.
        int chunkCount = Math.Max((int)Math.Ceiling(stream.Length / (double)chunkSize), 1);
        int chunkIndex = 0;
        // One buffer is reused for every chunk; this works because each POST is awaited before the
        // next read overwrites it.
        var buffer = new byte[chunkSize];
        int transferred = 0;
        long contentLength = stream.Length;
        stream.Position = 0;

        context.Builder.LogMessage($"UploadId={uploadId}, ChunkSize={chunkSize}, ChunkCount={chunkCount}");

        var chunkSw = new Stopwatch();

        while (true)
        {
            int bytesRead = await stream.ReadAsync(buffer, 0, chunkSize, cancellationToken);
            // The first pass always posts, even with zero bytes, so an empty stream still uploads
            // one empty chunk; after that, a zero-byte read ends the loop.
            if (chunkIndex > 0 && bytesRead == 0)
            {
                break;
            }

            // Incremented before sending, so the server receives 1-based chunk indexes.
            chunkIndex++;
            var formData = new MultipartFormDataContent();
            var uploadContent = new ProgressStreamContent(
                new MemoryStream(buffer, 0, bytesRead),
                4096,
                new SynchronousProgress<int>((byteTransferred) =>
                {
                    // transferred is shared across chunks, so each report carries the bytes sent
                    // so far for the whole stream, measured against its full length.
                    progress?.Report(new StreamProgress(contentLength, transferred += byteTransferred, _timeProvider.GetUtcNow().DateTime));
                })
            );
            uploadContent.Headers.Add("Content-Type", "application/octet-stream");
            formData.Add(uploadContent, "chunk", "chunk");
            formData.Add(new StringContent(chunkIndex.ToString(), Encoding.UTF8), "chunkIndex");
            formData.Add(new StringContent(chunkCount.ToString(), Encoding.UTF8), "chunkTotal");

            chunkSw.Restart();
            HttpResponseMessage response = await _httpClient.PostAsync($"log/file/{uploadId}", formData, cancellationToken);
            chunkSw.Stop();

            context.Builder.LogMessage($"ChunkIndex={chunkIndex}, ChunkTotal={chunkCount}, BytesRead={bytesRead}, Elapsed={chunkSw.ElapsedMilliseconds} ms");

            if (!response.IsSuccessStatusCode)
            {
                context.Builder.LogMessage($"StatusCode={response.StatusCode}");
                context.Builder.LogMessage(await response.Content.ReadAsStringAsync(cancellationToken));
                // A failed chunk aborts the loop, and SendLogAsync then cancels the upload.
                throw new Exception($"Upload failed: {response.StatusCode}");
            }
        }

        sw.Stop();
        context.Builder.LogMessage($"{sw.ElapsedMilliseconds} ms");
    }
}

/// <summary>
/// SendLogAsync reads only Domain and LoginId, passing both with the null-forgiving operator;
/// GetUploadIdAsync then replaces nulls with "unknown".
/// </summary>
public class ReportModel
{
    public string Description { get; set; }

    public string DriveVersion { get; set; }

    public string WindowsVersion { get; set; }

    public string Domain { get; set; }

    public string LoginId { get; set; }
}

public class LogRequest
{
    [JsonPropertyName("domain")]
    public string Domain { get; set; }

    [JsonPropertyName("loginId")]
    public string LoginId { get; set; }

    [JsonPropertyName("date")]
    public DateTime Date { get; set; }
}

public class LogResponse
{
    [JsonPropertyName("uploadId")]
    public string UploadId { get; set; }
}
