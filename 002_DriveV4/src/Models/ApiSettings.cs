using DriveV4.Core;

namespace DriveV4.Models;

/// <summary>
/// HTTPリクエストサービスで利用する設定
/// </summary>
/// <param name="version">アプリケーションのバージョン</param>
public class ApiSettings(string version) : IApiSettings
{
    /// <summary>
    /// すべてのメソッドの先頭に付けるURIを取得する。
    /// 環境変数 DRIVEV4_API_BASE_ADDRESS があればそのURIを使う（テスト・試用でこのマシンを指す）。
    /// </summary>
    public string BaseAddress => Environment.GetEnvironmentVariable("DRIVEV4_API_BASE_ADDRESS") ?? "https://drive-api.example/api/v1/";
    /// <summary>
    /// アップデートの情報を取得するメソッドのURIを取得する。
    /// </summary>
    public string VersionAddress => $"{BaseAddress}installers";

    /// <summary>
    /// HTTPの認証で利用するキー名を取得する。
    /// </summary>
    public string ApiKey => "X-V4-Api-Token";

    /// <summary>
    /// HTTPの認証で利用するキー値を取得する。
    /// </summary>
    public string ApiKeyValue => "YOUR_API_KEY";

    /// <summary>
    /// HTTPリクエストで利用するUser-Agentを取得する。
    /// </summary>
    public string UserAgent => $"WinDriveApp/{version}";
}
