// Stands in for the cloud drive's HTTP API: every call the core (ApiClient, TokenRefreshHandler,
// SendLogService, UpdateService) makes, served from memory on 127.0.0.1.
using System.Buffers.Binary;
using System.Globalization;
using System.IO.Hashing;
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;

namespace DriveApiServer;

public class DriveServer
{
    const int Failed = -1, Success = 0, Conflict = 1, Denied = 2, LimitOver = 3, AlreadyProtected = 1;
    const string ApiKeyHeader = "X-V4-Api-Token", DeviceHeader = "X-Device-Token";

    readonly object _gate = new();
    readonly Dictionary<Guid, Node> _nodes = [];
    readonly List<Session> _sessions = [];
    readonly Dictionary<string, (User User, DateTime Expires)> _totpTokens = [];
    readonly Dictionary<string, User> _applications = [];
    readonly Dictionary<string, User?> _sso = [];
    readonly Dictionary<string, Upload> _uploads = [];
    readonly Dictionary<string, (byte[] Bytes, DateTime Expires)> _downloads = [];
    readonly List<(string Domain, Guid Folder, DateTime Time)> _changes = [];
    DateTime _clock;

    /// <summary>The value the API-key header must carry.</summary>
    public string ApiKey { get; set; } = "";
    public TimeSpan AccessTokenLifetime { get; set; } = TimeSpan.FromHours(1);
    public TimeSpan RefreshTokenLifetime { get; set; } = TimeSpan.FromDays(30);
    /// <summary>A listing with more nodes answers only the children, with exceedsLimit.</summary>
    public int ListLimit { get; set; } = 1000;
    /// <summary>More updated folders than this answer exceedsLimit (too many updated).</summary>
    public int UpdatedLimit { get; set; } = 1000;
    public long MaxLogBytes { get; set; } = 100L << 20;
    public VersionInfo Version { get; set; } = new("1.0.0", null, new("", ""));
    public List<User> Users { get; } = [];
    public List<Device> Devices { get; } = [];
    public List<LogUpload> Logs { get; } = [];
    public IReadOnlyList<Node> Nodes { get { lock (_gate) return [.. _nodes.Values]; } }
    public IReadOnlyList<Session> Sessions { get { lock (_gate) return [.. _sessions]; } }

    public static DriveServer Load(string usersFile)
    {
        var file = JsonSerializer.Deserialize<UsersFile>(File.ReadAllText(usersFile), JsonSerializerOptions.Web)!;
        var server = new DriveServer { ApiKey = file.ApiKey ?? "" };
        if (file.Version is not null) server.Version = file.Version;
        file.Users.ForEach(u => server.AddUser(u));
        foreach (var (domain, names) in file.Folders)
            foreach (var name in names) server.AddNode(domain, null, name);
        return server;
    }

    public User AddUser(User user)
    {
        lock (_gate)
        {
            if (user.Id == 0) user.Id = Users.Count + 1;
            Users.Add(user);
        }
        return user;
    }

    /// <summary>Adds a node as if made on the server: top level gives a base folder, no content a folder.</summary>
    public Node AddNode(string domain, Guid? parentId, string name, byte[]? content = null)
    {
        lock (_gate)
        {
            var parent = parentId is Guid p ? _nodes[p] : null;
            var now = DateTime.UtcNow;
            var node = new Node
            {
                NodeId = Guid.CreateVersion7(), Domain = domain, NodeType = content is not null ? "file" : parent is null ? "base" : "folder",
                Attributes = content is null ? 16 : 128, CreationTime = now, LastAccessTime = now, LastWriteTime = now, ChangeTime = now, DriveTimestamp = now.Ticks,
            };
            if (content is not null) SetContent(node, content);
            Place(node, parent, name);
            return node;
        }
    }

    /// <summary>Renames and/or moves a node as if done on the server.</summary>
    public void MoveNode(Node node, Guid? parentId, string name)
    {
        lock (_gate)
        {
            node.ChangedBy = null;
            Place(node, parentId is Guid p ? _nodes[p] : null, name);
        }
    }

    public void SetContent(Node node, byte[] content)
    {
        lock (_gate)
        {
            node.Content = content;
            node.Size = node.AllocationSize = content.Length;
            node.Hash = Crc32.HashToUInt32(content).ToString("x8");
            Touch(node, null);
        }
    }

    /// <summary>Expires the user's access tokens (and refresh tokens too when asked).</summary>
    public void ExpireTokens(User user, bool refreshTokens = false)
    {
        lock (_gate)
            foreach (var s in _sessions.Where(s => s.User == user))
            {
                s.AccessExpires = DateTime.MinValue;
                if (refreshTokens) s.RefreshExpires = DateTime.MinValue;
            }
    }

    /// <summary>The RFC 6238 code (SHA1, 30 s, 6 digits) for a base32 secret at a time.</summary>
    public static string TotpCode(string base32Secret, DateTimeOffset time)
    {
        var key = new List<byte>();
        int bits = 0, acc = 0;
        foreach (var c in base32Secret.ToUpperInvariant())
        {
            var v = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567".IndexOf(c);
            if (v < 0) continue;
            acc = (acc << 5) | v;
            bits += 5;
            if (bits >= 8) { bits -= 8; key.Add((byte)(acc >> bits)); acc &= (1 << bits) - 1; }
        }
        var counter = new byte[8];
        BinaryPrimitives.WriteInt64BigEndian(counter, time.ToUnixTimeSeconds() / 30);
        var hash = HMACSHA1.HashData(key.ToArray(), counter);
        var code = (BinaryPrimitives.ReadInt32BigEndian(hash.AsSpan(hash[^1] & 15)) & 0x7fffffff) % 1_000_000;
        return code.ToString("D6");
    }

    /// <summary>The app; args as for the command line (--urls, --users, --apiKey; the users file is
    /// read only when no server is given). Listens on 127.0.0.1 only.</summary>
    public static WebApplication Build(string[] args, DriveServer? server = null)
    {
        var builder = WebApplication.CreateBuilder(args);
        // `dotnet run` starts in the project folder, so the example users.json there is the default.
        var file = builder.Configuration["users"] ?? (File.Exists("users.json") ? "users.json" : null);
        var s = server ?? (file is not null ? Load(file) : new DriveServer());
        if (builder.Configuration["apiKey"] is { } key) s.ApiKey = key;
        var urls = builder.Configuration["urls"] ?? "http://127.0.0.1:5080";
        if (urls.Split(';').Any(u => new Uri(u).Host != "127.0.0.1"))
            throw new ArgumentException($"DriveApiServer listens on 127.0.0.1 only: {urls}");
        builder.WebHost.UseUrls(urls);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        // The real API lives under /api/v1/; both that and the bare root are served.
        app.UsePathBase("/api/v1");
        app.UseRouting();
        app.Use(s.Gate);
        s.Map(app);
        return app;
    }

    // API key on every call but the download URLs and the sign-in page; a signed-in session and an
    // approved device on nodes/*.
    async Task Gate(HttpContext c, Func<Task> next)
    {
        var path = (c.Request.Path.Value ?? "").ToLowerInvariant();
        if (!path.StartsWith("/downloads/") && !path.StartsWith("/saml/"))
        {
            if (ApiKey == "" || c.Request.Headers[ApiKeyHeader].FirstOrDefault() != ApiKey)
            {
                await Results.Json(new { errors = new { code = "INVALID_API_KEY" } }, statusCode: 403).ExecuteAsync(c);
                return;
            }
            var bearer = c.Request.Headers.Authorization.FirstOrDefault() is { } a && a.StartsWith("Bearer ") ? a[7..] : null;
            lock (_gate)
            {
                var session = _sessions.FirstOrDefault(x => x.AccessToken == bearer && x.AccessExpires > DateTime.UtcNow);
                c.Items["session"] = session;
                c.Items["device"] = session is null ? null : DeviceStatus(session.User, c);
            }
            if (path.StartsWith("/nodes/") && c.Items["session"] is null)
            {
                c.Response.StatusCode = 401;
                return;
            }
            if (path.StartsWith("/nodes/") && DeviceError((string)c.Items["device"]!) is { } denied)
            {
                await denied.ExecuteAsync(c);
                return;
            }
        }
        await next();
    }

    static string? Str(JsonElement e, params string[] names) =>
        names.Select(n => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(n, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null)
            .FirstOrDefault(x => x is not null);

    static Session S(HttpContext c) => (Session)c.Items["session"]!;

    static string NewId(int bytes = 16) => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(bytes));

    void Map(WebApplication app)
    {
        app.MapGet("healthcheck", () => Results.Ok(new { status = "ok" }));
        app.MapGet("installers", () => Results.Json(Version));

        // Sign-in
        app.MapPost("drive/auth/login", async (HttpContext c) =>
        {
            var body = await c.Request.ReadFromJsonAsync<JsonElement>();
            var (domain, loginId, password) = (Str(body, "domain"), Str(body, "loginId"), Str(body, "password"));
            lock (_gate)
            {
                var user = Users.FirstOrDefault(u => Same(u.Domain, domain) && u.LoginId == loginId);
                if (user is null || user.Password != password) return Results.Unauthorized();
                if (user.TotpSecret is not null || user.RecoveryCodes.Count > 0)
                {
                    var token = NewId();
                    _totpTokens[token] = (user, DateTime.UtcNow.AddMinutes(5));
                    return Results.Json(new Dictionary<string, object?> { ["two_factor"] = true, ["totp_token"] = token });
                }
                return Results.Json(AuthBody(user, c));
            }
        });
        app.MapPost("drive/auth/two-factor-challenge/{kind}", async (HttpContext c, string kind) =>
        {
            var body = await c.Request.ReadFromJsonAsync<JsonElement>();
            var token = Str(body, "totp_token") ?? "";
            lock (_gate)
            {
                if (!_totpTokens.TryGetValue(token, out var t) || t.Expires < DateTime.UtcNow) return Results.Unauthorized();
                var ok = kind switch
                {
                    "code" => t.User.TotpSecret is { } secret && Str(body, "totp_code") is { } code
                        && new[] { -30, 0, 30 }.Any(d => TotpCode(secret, DateTimeOffset.UtcNow.AddSeconds(d)) == code),
                    "recovery" => Str(body, "recovery_code") is { } rc && t.User.RecoveryCodes.Remove(rc),
                    _ => false,
                };
                if (!ok) return Results.UnprocessableEntity(new { errors = new { code = "INVALID_CODE" } });
                _totpTokens.Remove(token);
                return Results.Json(AuthBody(t.User, c));
            }
        });
        app.MapPost("drive/auth/sso", async (HttpContext c) =>
        {
            var id = Str(await c.Request.ReadFromJsonAsync<JsonElement>(), "sessionId") ?? "";
            lock (_gate)
            {
                if (!_sso.TryGetValue(id, out var user)) return Results.Json(new { result = 0 });
                if (user is null) return Results.Json(new { result = 2 });
                _sso.Remove(id);
                var body = AuthBody(user, c);
                body["result"] = 1;
                return Results.Json(body);
            }
        });
        // The stand-in sign-in page the browser opens: marks the session signed in for a user.
        app.MapGet("saml/login", (string sessionId, string? loginId, string? domain) =>
        {
            if (string.IsNullOrEmpty(loginId))
                return Results.Content($"<form>Login ID <input name=loginId> Domain <input name=domain><input type=hidden name=sessionId value=\"{WebUtility.HtmlEncode(sessionId)}\"><button>Sign in</button></form>", "text/html");
            lock (_gate)
            {
                var user = Users.FirstOrDefault(u => u.LoginId == loginId && (string.IsNullOrEmpty(domain) || Same(u.Domain, domain)));
                _sso[sessionId] = user;
                return Results.Content(user is null ? "Sign-in failed: unknown user." : "Signed in. You can close this window.", "text/plain");
            }
        });
        app.MapPost("drive/device-applications", async (HttpContext c) =>
        {
            var body = await c.Request.ReadFromJsonAsync<JsonElement>();
            var (token, message) = (Str(body, "deviceApplicationToken", "device_application_token") ?? "", Str(body, "message"));
            lock (_gate)
            {
                if (string.IsNullOrWhiteSpace(message) || !_applications.Remove(token, out var user))
                    return Results.UnprocessableEntity(new { errors = new { code = "INVALID_INPUT" } });
                var device = new Device { Token = NewId(32), User = user, Message = message };
                Devices.Add(device);
                return Results.Json(new { device_status = device.Status, device_token = device.Token });
            }
        });
        app.MapPost("drive/auth/refresh", async (HttpContext c) =>
        {
            var token = Str(await c.Request.ReadFromJsonAsync<JsonElement>(), "refreshToken");
            lock (_gate)
            {
                var session = _sessions.FirstOrDefault(s => s.RefreshToken == token && s.RefreshExpires > DateTime.UtcNow);
                if (session is null) return Results.Unauthorized();
                if (DeviceError(DeviceStatus(session.User, c)) is { } denied) return denied;
                _sessions.Remove(session);
                return Results.Json(AuthBody(session.User, c));
            }
        });
        app.MapPost("drive/auth/logout", (HttpContext c) =>
        {
            lock (_gate) return c.Items["session"] is Session s && _sessions.Remove(s) ? Results.NoContent() : Results.Unauthorized();
        });

        // Nodes
        app.MapGet("nodes/count", (HttpContext c) =>
        {
            lock (_gate) return Results.Json(new { count = _nodes.Values.Count(n => n.Domain == S(c).User.Domain) });
        });
        app.MapGet("nodes/index-with-limit", (HttpContext c, Guid? id, int? depth) =>
        {
            var domain = S(c).User.Domain;
            lock (_gate)
            {
                if (id is Guid g && Get(domain, g) is null) return Results.NotFound();
                var list = new List<Node>();
                var level = Children(domain, id).ToList();
                for (var d = 1; level.Count > 0 && (depth is null || d <= depth); d++)
                {
                    list.AddRange(level);
                    level = level.SelectMany(n => Children(domain, n.NodeId)).ToList();
                }
                var exceeds = list.Count > ListLimit;
                if (exceeds) list = Children(domain, id).ToList();
                return Results.Json(new { nodes = list.Select(n => n.Copy()).ToList(), exceedsLimit = exceeds });
            }
        });
        app.MapGet("nodes/updated-with-limit/{time}", (HttpContext c, string time) =>
        {
            if (!DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var since))
                return Results.BadRequest();
            var domain = S(c).User.Domain;
            lock (_gate)
            {
                var ids = _changes.Where(x => x.Domain == domain && x.Time > since && _nodes.ContainsKey(x.Folder)).Select(x => x.Folder).Distinct().ToList();
                var exceeds = ids.Count > UpdatedLimit;
                return Results.Json(new { nodeIds = exceeds ? [] : ids, exceedsLimit = exceeds });
            }
        });
        app.MapPost("nodes/modify", async (HttpContext c) =>
        {
            var req = (await c.Request.ReadFromJsonAsync<Node>())!;
            lock (_gate) return Results.Json(Modify(S(c).User, req));
        });
        app.MapPost("nodes/file/{uploadId}", async (HttpContext c, string uploadId) =>
        {
            var chunk = await ReadChunk(c.Request);
            lock (_gate) return StoreChunk(_uploads.GetValueOrDefault(uploadId) is { } u && u.User == S(c).User ? u : null, chunk, null);
        });
        app.MapPost("nodes/commit/{uploadId}", (HttpContext c, string uploadId) =>
        {
            lock (_gate) return Commit(S(c).User, uploadId);
        });
        app.MapPost("nodes/cancel/{uploadId}", (HttpContext c, string uploadId) =>
        {
            lock (_gate) return _uploads.TryGetValue(uploadId, out var u) && u.User == S(c).User && _uploads.Remove(uploadId) ? Results.Ok() : Results.NotFound();
        });
        app.MapPost("nodes/delete", async (HttpContext c) =>
        {
            var req = (await c.Request.ReadFromJsonAsync<Node[]>())!;
            lock (_gate) return Results.Json(new { results = req.Select(n => Delete(S(c).User, n)).ToList() });
        });
        app.MapPost("nodes/move", async (HttpContext c) =>
        {
            var body = await c.Request.ReadFromJsonAsync<JsonElement>();
            Node? Part(string name) => body.TryGetProperty(name, out var v) ? v.Deserialize<Node>(JsonSerializerOptions.Web) : null;
            var (target, source) = (Part("targetNode"), Part("sourceNode"));
            if (target is null || source is null) return Results.BadRequest();
            lock (_gate) return Results.Json(Move(S(c).User, source, target, Part("overwrittenNode")));
        });
        app.MapGet("nodes/file/{nodeId:guid}", (HttpContext c, Guid nodeId) =>
        {
            lock (_gate)
            {
                var node = Get(S(c).User.Domain, nodeId);
                if (node is null) return Results.NotFound();
                if (node.NodeType != "file") return Results.NoContent();
                if (!node.ViewPermission) return Results.StatusCode(403);
                var ticket = NewId();
                _downloads[ticket] = (node.Content ?? [], DateTime.UtcNow.AddMinutes(10));
                return Results.Json(new { url = $"{c.Request.Scheme}://{c.Request.Host}{c.Request.PathBase}/downloads/{ticket}" });
            }
        });
        app.MapGet("downloads/{ticket}", (string ticket) =>
        {
            lock (_gate)
                return _downloads.TryGetValue(ticket, out var d) && d.Expires > DateTime.UtcNow ? Results.Bytes(d.Bytes, "application/octet-stream") : Results.NotFound();
        });
        foreach (var protect in new[] { true, false })
            app.MapPost(protect ? "nodes/protect" : "nodes/unprotect", async (HttpContext c) =>
            {
                var req = (await c.Request.ReadFromJsonAsync<Node>())!;
                lock (_gate) return Results.Json(Protect(S(c).User, req, protect));
            });
        app.MapGet("nodes/is-protected/{nodeId:guid}", (HttpContext c, Guid nodeId) =>
        {
            lock (_gate)
                return Get(S(c).User.Domain, nodeId) is not { } n ? Results.NotFound() : n.FileProtected is { } p ? Results.Json(p) : Results.NoContent();
        });

        // Log uploads
        app.MapPost("log", async (HttpContext c) =>
        {
            var body = await c.Request.ReadFromJsonAsync<JsonElement>();
            var log = new LogUpload
            {
                Id = NewId(), Domain = Str(body, "domain"), LoginId = Str(body, "loginId"),
                Date = body.TryGetProperty("date", out var d) && d.ValueKind == JsonValueKind.String && d.TryGetDateTime(out var date) ? date : DateTime.UtcNow,
            };
            lock (_gate) Logs.Add(log);
            return Results.Json(new { uploadId = log.Id });
        });
        app.MapPost("log/file/{id}", async (HttpContext c, string id) =>
        {
            var chunk = await ReadChunk(c.Request);
            lock (_gate) return StoreChunk(OpenLog(id), chunk, MaxLogBytes);
        });
        app.MapPost("log/commit/{id}", (string id) =>
        {
            lock (_gate)
            {
                if (OpenLog(id) is not { } log) return Results.NotFound();
                if (log.Join() is not { } bytes) return Results.BadRequest(new { errors = new { code = "CHUNKS_MISSING" } });
                (log.Bytes, log.State) = (bytes, "committed");
                log.Chunks.Clear();
                return Results.Ok();
            }
        });
        app.MapPost("log/cancel/{id}", (string id) =>
        {
            lock (_gate)
            {
                if (OpenLog(id) is not { } log) return Results.NotFound();
                log.State = "cancelled";
                log.Chunks.Clear();
                return Results.Ok();
            }
        });
    }

    LogUpload? OpenLog(string id) => Logs.FirstOrDefault(l => l.Id == id && l.State == "open");

    /// <summary>Reads a multipart chunk: file "chunk", chunkIndex (1-based), chunkTotal.</summary>
    static async Task<(byte[]? Bytes, int Index, int Total)> ReadChunk(HttpRequest request)
    {
        if (!request.HasFormContentType) return (null, 0, 0);
        var form = await request.ReadFormAsync();
        if (form.Files["chunk"] is not { } file) return (null, 0, 0);
        using var stream = new MemoryStream();
        await file.CopyToAsync(stream);
        return (stream.ToArray(), int.TryParse(form["chunkIndex"], out var i) ? i : 0, int.TryParse(form["chunkTotal"], out var t) ? t : 0);
    }

    static IResult StoreChunk(Chunked? upload, (byte[]? Bytes, int Index, int Total) chunk, long? maxBytes)
    {
        if (upload is null) return Results.NotFound();
        if (chunk.Bytes is null || chunk.Index < 1 || chunk.Index > chunk.Total || upload.Total != 0 && upload.Total != chunk.Total)
            return Results.BadRequest(new { errors = new { code = "INVALID_CHUNK" } });
        if (upload.Chunks.Where(x => x.Key != chunk.Index).Sum(x => (long)x.Value.Length) + chunk.Bytes.Length > maxBytes)
            return Results.StatusCode(413);
        upload.Total = chunk.Total;
        upload.Chunks[chunk.Index] = chunk.Bytes;
        return Results.Ok();
    }

    // ---- sign-in helpers (called under the lock) ----

    static string? DeviceToken(HttpContext c) => c.Request.Headers[DeviceHeader].FirstOrDefault()?.Split(',')[0].Trim();

    string DeviceStatus(User user, HttpContext c) =>
        Devices.FirstOrDefault(d => d.Token == DeviceToken(c) && d.User == user)?.Status ?? user.DeviceStatus ?? "approved";

    static IResult? DeviceError(string status) => status switch
    {
        "approved" => null,
        "pending" => Results.Json(new { errors = new { code = "DEVICE_APPROVAL_PENDING" } }, statusCode: 403),
        _ => Results.Json(new { errors = new { code = "DEVICE_" + status.ToUpperInvariant() } }, statusCode: 403),
    };

    /// <summary>The login answer; tokens only for an approved device, an application token for an
    /// unregistered or rejected one.</summary>
    Dictionary<string, object?> AuthBody(User user, HttpContext c)
    {
        var status = DeviceStatus(user, c);
        Session? session = null;
        string? application = null;
        if (status == "approved")
        {
            var now = DateTime.UtcNow;
            session = new Session { User = user, AccessToken = NewId(32), RefreshToken = NewId(32), AccessExpires = now + AccessTokenLifetime, RefreshExpires = now + RefreshTokenLifetime };
            _sessions.Add(session);
        }
        else if (status is "not_registered" or "rejected")
        {
            application = NewId();
            _applications[application] = user;
        }
        return new()
        {
            ["userId"] = user.Id, ["userAccessToken"] = session?.AccessToken, ["refreshToken"] = session?.RefreshToken,
            ["two_factor"] = false, ["totp_token"] = null, ["size"] = user.Size, ["loginId"] = user.LoginId,
            ["device_status"] = status, ["device_application_token"] = application,
            ["rejection_reason"] = status == "rejected" ? Devices.FirstOrDefault(d => d.Token == DeviceToken(c))?.RejectionReason ?? user.RejectionReason : null,
            ["max_folder_depth"] = user.MaxFolderDepth,
        };
    }

    // ---- node tree (called under the lock) ----

    static bool Same(string? a, string? b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

    Node? Get(string domain, Guid id) => _nodes.GetValueOrDefault(id) is { } n && n.Domain == domain ? n : null;

    IEnumerable<Node> Children(string domain, Guid? parent) =>
        _nodes.Values.Where(n => n.Domain == domain && n.ParentNodeId == parent).OrderBy(n => n.Name, StringComparer.OrdinalIgnoreCase);

    IEnumerable<Node> Descendants(Node node) => Children(node.Domain, node.NodeId).SelectMany(n => Descendants(n).Prepend(n)).ToList();

    static int Depth(Node? node) => node is null ? 0 : node.FullPath.Split('/', StringSplitOptions.RemoveEmptyEntries).Length;

    static bool CanEdit(Node node) => node.EditPermission || node.AdminPermission;

    static bool LockedFor(Node node, User user) => node.FileProtected is { } p && p.UserId != user.Id;

    /// <summary>True when the node changed on the server after the version the client worked on,
    /// and not by this client (same user and drive).</summary>
    static bool Stale(Node current, Node request, User user) =>
        request.ServerTimestamp is DateTime seen && current.ServerTimestamp > seen && current.ChangedBy != $"{user.Id}/{request.DriveId}";

    /// <summary>Finds the parent a request names; false when it is gone. Root gives null.</summary>
    bool TryParent(string domain, Node request, out Node? parent)
    {
        parent = request.ParentNodeId is Guid id ? Get(domain, id)
            : request.ParentDirectory is null or "" or "/" ? null
            : _nodes.Values.FirstOrDefault(n => n.Domain == domain && n.IsFolder && n.FullPath == request.ParentDirectory);
        return parent is not null || request.ParentNodeId is null && request.ParentDirectory is null or "" or "/";
    }

    /// <summary>A folder `height` levels tall placed under the parent would pass the user's depth limit
    /// (as the client counts it: a folder's parent may be at most MaxFolderDepth deep, base folders at 1).</summary>
    static bool TooDeep(User user, Node? parent, int height) => user.MaxFolderDepth > 0 && Depth(parent) + height - 1 >= user.MaxFolderDepth + 1;

    int Height(Node node) => Descendants(node).Where(n => n.IsFolder).Select(n => Depth(n) - Depth(node)).DefaultIfEmpty(0).Max();

    DateTime Now()
    {
        var now = DateTime.UtcNow;
        return _clock = now > _clock ? now : _clock.AddTicks(1);
    }

    void Changed(string domain, Guid? folder)
    {
        if (folder is Guid id) _changes.Add((domain, id, Now()));
    }

    void Touch(Node node, string? by)
    {
        node.ServerTimestamp = Now();
        node.ChangedBy = by;
        Changed(node.Domain, node.ParentNodeId);
    }

    void Place(Node node, Node? parent, string name)
    {
        var oldPath = node.FullPath;
        Changed(node.Domain, node.ParentNodeId);
        var descendants = Descendants(node);
        (node.Name, node.ParentNodeId, node.ParentDirectory) = (name, parent?.NodeId, parent?.FullPath ?? "/");
        foreach (var d in descendants) d.ParentDirectory = node.FullPath + d.ParentDirectory![oldPath.Length..];
        _nodes[node.NodeId] = node;
        Touch(node, node.ChangedBy);
    }

    void Remove(Node node)
    {
        foreach (var n in Descendants(node).Append(node)) _nodes.Remove(n.NodeId);
        Changed(node.Domain, node.ParentNodeId);
    }

    /// <summary>Copies what a client may change onto a node and places it where the request says.</summary>
    void Apply(Node node, Node request, Node? parent, User user)
    {
        (node.Attributes, node.CreationTime, node.LastAccessTime, node.LastWriteTime, node.ChangeTime) =
            (request.Attributes, request.CreationTime, request.LastAccessTime, request.LastWriteTime, request.ChangeTime);
        (node.DriveTimestamp, node.DriveId, node.IsTemporaryFile) = (request.DriveTimestamp, request.DriveId, request.IsTemporaryFile);
        node.ChangedBy = $"{user.Id}/{request.DriveId}";
        Place(node, parent, request.Name);
    }

    static object Sync(int status, Node target, Node? conflict = null, string? uploadId = null, string? reason = null) =>
        new { status, uploadId, targetNode = target.Copy(), conflictNode = conflict?.Copy(), reason };

    /// <summary>Checks a create, rename or move of `node` (null for a new one) to `request`'s place.</summary>
    object? Refuse(User user, Node? node, Node request, Node? parent, params Node?[] leaving)
    {
        if (parent is null || !CanEdit(parent) || node is not null && (node.NodeType == "base" || parent == node || Descendants(node).Contains(parent)))
            return Sync(Denied, request);
        var twin = Children(user.Domain, parent.NodeId).FirstOrDefault(n => Same(n.Name, request.Name) && n != node && !leaving.Contains(n));
        if (twin is not null) return Sync(Conflict, request, twin);
        if (request.NodeType is not "file" && TooDeep(user, parent, 1 + (node is null ? 0 : Height(node)))) return Sync(LimitOver, request, reason: "max_depth");
        return null;
    }

    object Modify(User user, Node request)
    {
        var node = Get(user.Domain, request.NodeId);
        if (!TryParent(user.Domain, request, out var parent))
        {
            if (node is null) return Sync(Conflict, request);
            parent = node.ParentNodeId is Guid p ? _nodes[p] : null;
        }
        if (node is not null && (!CanEdit(node) || LockedFor(node, user))) return Sync(Denied, request);
        if (node is not null && Stale(node, request, user)) return Sync(Conflict, request, node);
        var moving = node is null || node.ParentNodeId != parent?.NodeId || node.Name != request.Name;
        if (moving && Refuse(user, node, request, parent) is { } refused) return refused;

        if (request.NodeType != "file")
        {
            node ??= new Node { NodeId = request.NodeId, Domain = user.Domain, NodeType = request.NodeType.ToLowerInvariant() };
            Apply(node, request, parent, user);
            return Sync(Success, node);
        }
        // A file's contents come through an upload; the node changes at commit.
        foreach (var old in _uploads.Values.Where(u => u.Node.NodeId == request.NodeId)) old.Superseded = true;
        var upload = new Upload { Id = NewId(), User = user, Node = request };
        _uploads[upload.Id] = upload;
        return Sync(Success, request, uploadId: upload.Id);
    }

    IResult Commit(User user, string uploadId)
    {
        if (!_uploads.TryGetValue(uploadId, out var upload) || upload.User != user) return Results.NotFound();
        if (upload.Superseded) { _uploads.Remove(uploadId); return Results.StatusCode(410); }
        if (upload.Join() is not { } bytes) return Results.BadRequest(new { errors = new { code = "CHUNKS_MISSING" } });
        var request = upload.Node;
        var node = Get(user.Domain, request.NodeId);
        if (!TryParent(user.Domain, request, out var parent) || parent is null)
        {
            if (node is null) { _uploads.Remove(uploadId); return Results.StatusCode(410); }
            parent = node.ParentNodeId is Guid p ? _nodes[p] : null;
        }
        if (Children(user.Domain, parent?.NodeId).Any(n => Same(n.Name, request.Name) && n != node)) return Results.Conflict();
        _uploads.Remove(uploadId);
        node ??= new Node { NodeId = request.NodeId, Domain = user.Domain, NodeType = "file" };
        SetContent(node, bytes);
        Apply(node, request, parent, user);
        return Results.Json(node.Copy());
    }

    object Delete(User user, Node request)
    {
        var node = Get(user.Domain, request.NodeId);
        if (node is null) return Sync(Success, request);
        if (node.NodeType == "base" || !CanEdit(node) || Descendants(node).Append(node).Any(n => LockedFor(n, user))) return Sync(Denied, request);
        if (Stale(node, request, user)) return Sync(Conflict, request, node);
        Remove(node);
        return Sync(Success, request);
    }

    object Move(User user, Node source, Node target, Node? overwritten)
    {
        var node = Get(user.Domain, source.NodeId);
        if (node is null || !TryParent(user.Domain, target, out var parent)) return Sync(Conflict, target);
        if (!CanEdit(node) || LockedFor(node, user)) return Sync(Denied, target);
        if (Stale(node, source, user)) return Sync(Conflict, target, node);
        var victims = new[] { overwritten, target }.Select(n => n is null ? null : Get(user.Domain, n.NodeId)).Where(n => n is not null && n != node).ToArray();
        if (Refuse(user, node, target, parent, victims) is { } refused) return refused;
        if (victims.Any(v => LockedFor(v!, user))) return Sync(Denied, target);
        foreach (var v in victims) Remove(v!);
        if (target.NodeId != node.NodeId)
        {
            // The moved node takes the id the client gives it (e.g. the id of the file it replaces).
            foreach (var child in Children(user.Domain, node.NodeId).ToList()) child.ParentNodeId = target.NodeId;
            _nodes.Remove(node.NodeId);
            node.NodeId = target.NodeId;
        }
        Apply(node, target, parent, user);
        return Sync(Success, node);
    }

    object Protect(User user, Node request, bool protect)
    {
        var node = Get(user.Domain, request.NodeId);
        if (node is null || !CanEdit(node)) return new { status = Failed, targetNode = request };
        if (protect && node.FileProtected is not null) return new { status = AlreadyProtected, targetNode = node.Copy() };
        if (!protect && LockedFor(node, user) && !node.AdminPermission) return new { status = Failed, targetNode = node.Copy() };
        node.FileProtected = protect ? new Protection(user.Id, user.LoginId) : null;
        Touch(node, $"{user.Id}/{request.DriveId}");
        return new { status = Success, targetNode = node.Copy() };
    }
}
