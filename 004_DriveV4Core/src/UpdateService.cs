/*
 * Compares a server-supplied version record with the running version, downloads the installer into
 * the app data folder, and launches it. The check turns every error into NoUpdates, so a failed
 * request looks the same as having no update.
 */
using System.Diagnostics;

namespace DriveV4.Core;

public class UpdateService
{
    // アップデートの有無を確認する
    public static async Task<(UpdateCheckResult, VersionInfo)> CheckUpdateAsync(IApiClient apiService, Version version)
    {
        try
        {
            var newVersion = await apiService.GetVersionAsync();

            if (newVersion is not { Version: not null })
            {
                return (UpdateCheckResult.NoUpdates, new VersionInfo());
            }

            // 最新のバージョンであるとき
            if (version >= newVersion.Version)
            {
                return (UpdateCheckResult.NoUpdates, newVersion);
            }

            // 現在のバージョンが最小バージョンより小さいとき
            if (newVersion.MinimumVersion is not null && version < newVersion.MinimumVersion)
            {
                return (UpdateCheckResult.Force, newVersion);
            }

            return (UpdateCheckResult.DetectedNewerVersion, newVersion);
        }
        catch
        {
            return (UpdateCheckResult.NoUpdates, new VersionInfo());
        }
    }

    // インストーラーをダウンロードする
    public static async Task<string> DownloadAsync(string moduleUrl, string appDataFolder)
    {
        if (appDataFolder == "")
        {
            throw new ArgumentNullException(nameof(appDataFolder), "Cannot be empty.");
        }

        // The saved name is the URL's last path segment, so a URL ending in a slash gives an empty
        // name and is rejected.
        var fileName = Path.GetFileName(moduleUrl);
        if (string.IsNullOrEmpty(fileName))
        {
            throw new InvalidOperationException("File name could not be determined from the URL.");
        }

        var destination = Path.Combine(appDataFolder, fileName);

        if (File.Exists(destination))
        {
            File.Delete(destination);
        }

        using var httpClient = new HttpClient();
        // The whole installer is buffered in memory and then written; any file of the same name
        // was already deleted above.
        var byteArray = await httpClient.GetByteArrayAsync(moduleUrl);
        await File.WriteAllBytesAsync(destination, byteArray);

        return destination;
    }

    public static void StartInstaller(string installerPath)
    {
        Process.Start(installerPath);
    }
}
