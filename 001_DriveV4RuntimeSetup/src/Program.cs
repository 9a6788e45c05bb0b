/*
 * Installs or removes, from the command line, an OBSARIO driver and ZenteVan Explorer extensions:
 * icon overlays and a context menu. Each step is logged to a dated file. Main reads the flags,
 * checks for administrator rights, then runs two steps in a fixed order: the driver first, then
 * the extensions. A failed install step ends the process with code 2, while a failed uninstall
 * step is reported and the run continues. After the overlays are installed, their
 * ShellIconOverlayIdentifiers subkeys are renamed with a leading space, and uninstall deletes
 * those subkeys before removing the extensions.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;
using callback.OBSARIOConnect;
using callback.ZenteVan;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using ZLogger;

namespace DriveV4.RuntimeSetup;

public class Program
{
    /// <summary>
    /// Set once in Main, and every other method dereferences it with the null-forgiving operator.
    /// None of them may run before Main has created it.
    /// </summary>
    private static ILogger<Program>? _logger;
    private const string ShellIconOverlayIdentifiersKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";
    /// <summary>
    /// AdjustOverlayIconIdentifiers and RemoveOverlayIconIdentifiers look for subkeys named with
    /// this prefix, and Adjust also expects an integer right after it. It must equal the
    /// IconSetName given to ShellOverlays.
    /// </summary>
    private const string OverlayIconSetName = "SecureSambaDrive_";
    /// <summary>
    /// The same prefix with one leading space. A space sorts before letters and digits, so these
    /// names come ahead of unspaced ones in the alphabetical order of the overlay identifier
    /// subkeys.
    /// </summary>
    private const string PrioritizedOverlayIconSetName = " SecureSambaDrive_";
    /// <summary>
    /// This must match the number of OverlayIcons configured in InstallZenteVan. Identifiers
    /// numbered at or above it are treated as unused and removed.
    /// </summary>
    private const int UsedOverlayIconCount = 3;

    /// <summary>
    /// プロダクトコード用のGUID。
    /// </summary>
    private const string ProductGuid = "{F126D0E7-C797-4D09-9AC0-ABD639CE5858}";
    /// <summary>
    /// Passed to every OBSARIO constructor, for both install and uninstall.
    /// </summary>
    private const string OBSARIOConnectRuntimeLicense = "YOUR_OBSARIO_CONNECT_RUNTIME_LICENSE";
    private const string OBSARIOCabFile = "obsario.cab";
    private const string ZenteVanRuntimeLicense = "YOUR_OBSARIO_SHELL_RUNTIME_LICENSE";

    // OSバージョン情報取得用
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct OsVersionInfoEx
    {
        /// <summary>
        /// Must hold the marshalled size of the struct before RtlGetVersion is called; GetOsVersion
        /// sets it.
        /// </summary>
        public int dwOSVersionInfoSize;
        public int dwMajorVersion;
        public int dwMinorVersion;
        public int dwBuildNumber;
        public int dwPlatformId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string szCSDVersion;
        public short wServicePackMajor;
        public short wServicePackMinor;
        public short wSuiteMask;
        public byte wProductType;
        public byte wReserved;
    }

    /// <summary>
    /// RtlGetVersion reports the kernel's version directly and is not affected by the compatibility
    /// version reporting that can change Environment.OSVersion.
    /// </summary>
    [DllImport("ntdll.dll")]
    private static extern int RtlGetVersion(ref OsVersionInfoEx versionInfo);

    /// <summary>
    /// Flags are matched as whole, case-sensitive arguments. /u selects uninstall (install
    /// otherwise), /s skips ending Explorer, and /c shows the console prompts and waits for Enter.
    /// Exit code 1 means the process is not elevated and 2 means an install step failed.
    /// </summary>
    static void Main(string[] args)
    {
        using var loggerFactory = LoggerFactory.Create(logging =>
        {
            logging.SetMinimumLevel(LogLevel.Trace);
            // One log file per local date in the executable's directory, while each line's prefix
            // carries the UTC timestamp and the short level name.
            logging.AddZLoggerFile(Path.Combine(AppContext.BaseDirectory, $"SecureSambaDrive.RuntimeSetupLog_{DateTime.Now:yyyy-MM-dd}.log"), configure =>
            {
                configure.UsePlainTextFormatter(formatter => formatter.SetPrefixFormatter($"{0:utc-longdate} [{1:short}] ", (in template, in info) => template.Format(info.Timestamp, info.LogLevel)));
            });
        });

        _logger = loggerFactory.CreateLogger<Program>();

        string osVersion = GetOsVersionString();
        string arch = RuntimeInformation.OSArchitecture.ToString();

        var action = args.Contains("/u") ? SetupAction.Uninstall : SetupAction.Install;
        var skipRestartShell = args.Contains("/s");
        var visible = args.Contains("/c");
        _logger.ZLogInformation($"Start");
        _logger.ZLogInformation($"OS Version: {osVersion}");
        _logger.ZLogInformation($"OS Architecture: {arch}");
        _logger.ZLogInformation($"Action: {action}");
        _logger.ZLogInformation($"SkipRestartShell: {skipRestartShell}");

        Console.WriteLine("SecureSambaDrive Runtime Setup");
        if (visible)
        {
            Console.WriteLine("SecureSambaDrive Runtime Setup tool");
            Console.WriteLine("");
        }

        // WindowsIdentityでAdministratorグループかを判定
        if (!IsRunningAsAdministrator())
        {
            if (visible)
            {
                _logger.ZLogWarning($"このツールは管理者権限で実行してください。");
                Console.ReadLine();
            }
            // Environment.Exit ends the process without leaving the using scope, so the factory is
            // disposed here first to flush the log.
            loggerFactory.Dispose();
            Environment.Exit(1);
        }

        if (visible)
        {
            Console.WriteLine(action == SetupAction.Install ? "\tランタイムのインストールを行います。" : "\tランタイムのアンインストールを行います。");
            Console.WriteLine("\t完了後はWindowsの再起動が必要になります。");
            Console.WriteLine();
            Console.WriteLine("何かキーを押してください。");
            Console.ReadLine();
        }

        // On uninstall, every explorer process is ended before the driver and extensions are
        // removed, unless /s is given.
        if (action == SetupAction.Uninstall && !skipRestartShell)
        {
            foreach (var process in Process.GetProcessesByName("explorer"))
            {
                process.Kill();
            }
        }

        if (action == SetupAction.Install)
        {
            // Install
            if (visible)
            {
                Console.Write("[STEP1] ドライバのインストール...");
            }
            // A driver install failure is fatal: the extension step is skipped and the exit code
            // is 2.
            if (InstallOBSARIOConnect())
            {
                if (visible)
                {
                    Console.WriteLine($"完了");
                }
            }
            else
            {
                if (visible)
                {
                    Console.WriteLine();
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("\tエラー");
                    Console.WriteLine("\tドライバのインストールができませんでした。");
                    Console.ResetColor();
                    Console.WriteLine("");
                    Console.WriteLine("継続できないエラーのためプログラムを終了します。");
                    Console.WriteLine("何かキーを押してください。");
                    Console.ReadLine();
                }
                loggerFactory.Dispose();
                Environment.Exit(2);
            }
        }
        else
        {
            // Uninstall
            if (visible)
            {
                Console.Write("[STEP1] ドライバのアンインストール...");
            }
            // An uninstall failure is only shown as a yellow warning, and the extension removal
            // still runs.
            if (UninstallOBSARIOConnect())
            {
                if (visible)
                {
                    Console.WriteLine($"完了");
                }
            }
            else
            {
                if (visible)
                {
                    Console.WriteLine();
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("\tエラー");
                    Console.WriteLine("\tドライバのアンインストールができませんでした。");
                    Console.ResetColor();
                    Console.WriteLine("");
                }
            }
        }

        if (action == SetupAction.Install)
        {
            if (visible)
            {
                Console.Write("[STEP2] エクスプローラー拡張のインストール...");
            }
            if (InstallZenteVan())
            {
                if (visible)
                {
                    Console.WriteLine($"完了");
                }
            }
            else
            {
                if (visible)
                {
                    Console.WriteLine();
                    Console.ForegroundColor = ConsoleColor.Red;
                    Console.WriteLine("\tエラー");
                    Console.WriteLine("\tエクスプローラー拡張のインストールができませんでした。");
                    Console.ResetColor();
                    Console.WriteLine("");
                    Console.WriteLine("継続できないエラーのためプログラムを終了します。");
                    Console.WriteLine("何かキーを押してください。");
                    Console.ReadLine();
                }
                loggerFactory.Dispose();
                Environment.Exit(2);
            }
        }
        else
        {
            if (visible)
            {
                Console.Write("[STEP2] エクスプローラー拡張のアンインストール...");
            }
            if (UninstallZenteVan())
            {
                if (visible)
                {
                    Console.WriteLine($"完了");
                }
            }
            else
            {
                if (visible)
                {
                    Console.WriteLine();
                    Console.ForegroundColor = ConsoleColor.Yellow;
                    Console.WriteLine("\tエラー");
                    Console.WriteLine("\tエクスプローラー拡張のアンインストールができませんでした。");
                    Console.ResetColor();
                    Console.WriteLine("");
                }
            }
        }

        if (visible)
        {
            Console.WriteLine();
            Console.WriteLine(action == SetupAction.Install ? "ランタイムのインストールが完了しました。" : "ランタイムのアンインストールが完了しました。。");
        }

        // エクスプローラーシェルの再起動
        if (action == SetupAction.Install && !skipRestartShell)
        {
            // On install, Explorer is ended only after both steps have succeeded, because either
            // failure has already exited the process.
            foreach (var process in Process.GetProcessesByName("explorer"))
            {
                process.Kill();
            }
        }

        if (visible)
        {
            Console.WriteLine("");
            Console.WriteLine("何かキーを押すと終了します。");
            Console.ReadLine();
        }

        if (action == SetupAction.Install)
            _logger.ZLogInformation($"End Setup");
        else
            _logger.ZLogInformation($"End Teardown");
    }

    /// <summary>
    /// OBSARIOConnectをインストールする。
    /// </summary>
    public static bool InstallOBSARIOConnect()
    {
        _logger!.ZLogInformation($"[InstallOBSARIOConnect] Start");
        try
        {
            using var obsarioDriver = new OBSARIO(OBSARIOConnectRuntimeLicense);
            // The status query with the same ProductGuid decides success, not merely the absence
            // of an exception.
            obsarioDriver.Install(OBSARIOCabFile, ProductGuid, string.Empty, 65539, 0);

            // A status of 0 is treated as not installed. Install therefore fails on 0, and
            // UninstallOBSARIOConnect succeeds only on 0.
            var result = obsarioDriver.GetDriverStatus(ProductGuid, 2);
            if (result == 0)
            {
                _logger.ZLogError($"[InstallOBSARIOConnect] GetDriverStatus result is 0.");
                return false;
            }
            else
            {
                _logger.ZLogInformation($"[InstallOBSARIOConnect] GetDriverStatus result is {result}.");
            }
            _logger.ZLogInformation($"[InstallOBSARIOConnect] OBSARIOConnect installed.");
            return true;
        }
        catch (Exception ex)
        {
            // An exception from the constructor, Install or the status query becomes false, and
            // finally still logs End.
            _logger.ZLogError(ex, $"[InstallOBSARIOConnect] {ex.Message}");
            return false;
        }
        finally
        {
            _logger.ZLogInformation($"[InstallOBSARIOConnect] End");
        }
    }

    /// <summary>
    /// ZenteVanをインストールする。
    /// </summary>
    public static bool InstallZenteVan()
    {
        try
        {
            _logger!.ZLogInformation($"[InstallZenteVan] ShellOverlays Start.");
            // This path must match the one used in UninstallZenteVan.
            var ZenteVanProxyPath = @"C:\Program Files\SecureSamba";
            using (var overlays = new ShellOverlays(ZenteVanRuntimeLicense))
            {
                // AdjustOverlayIconIdentifiers later finds the overlay subkeys by this
                // IconSetName, so the two must match for the renaming to happen.
                overlays.Config($"IconSetName={OverlayIconSetName}");
                overlays.ProxyPath = ZenteVanProxyPath;
                overlays.OverlayIcons[0].IconPath = Path.Combine(ZenteVanProxyPath, "Assets", "synced.ico");
                overlays.OverlayIcons[0].Enabled = true;
                overlays.OverlayIcons[1].IconPath = Path.Combine(ZenteVanProxyPath, "Assets", "syncing.ico");
                overlays.OverlayIcons[1].Enabled = true;
                overlays.OverlayIcons[2].IconPath = Path.Combine(ZenteVanProxyPath, "Assets", "not-synced.ico");
                overlays.OverlayIcons[2].Enabled = true;
                overlays.Install();
            }
            _logger.ZLogInformation($"[InstallZenteVan] ShellOverlays installed.");

            // ZenteVanのShellオーバーレイのインストール後にOverlayIconを順番に優先したいので対応する
            AdjustOverlayIconIdentifiers();

            // AdjustOverlayIconIdentifiers catches its own exceptions, so a failed rename does not
            // make this method return false, and the menu is still installed.
            _logger.ZLogInformation($"[InstallZenteVan] ShellMenu Start.");
            using (var menu = new ShellMenu(ZenteVanRuntimeLicense))
            {
                menu.ProxyPath = ZenteVanProxyPath;
                menu.Install();
            }
            _logger.ZLogInformation($"[InstallZenteVan] ShellMenu installed.");
            return true;
        }
        catch (Exception ex)
        {
            // An exception from either install ends up here, and whatever was installed before it
            // is left in place.
            _logger!.ZLogError(ex, $"[InstallZenteVan] Exception");
            return false;
        }
        finally
        {
            _logger!.ZLogInformation($"[InstallZenteVan] End");
        }
    }

    /// <summary>
    /// OBSARIOConnectをアンインストールする。
    /// </summary>
    public static bool UninstallOBSARIOConnect()
    {
        _logger!.ZLogInformation($"[UninstallOBSARIOConnect] Start");
        try
        {
            using var OBSARIOConnect = new OBSARIO(OBSARIOConnectRuntimeLicense);
            // Success requires the status after Uninstall to be 0, the reverse of the check in
            // InstallOBSARIOConnect.
            OBSARIOConnect.Uninstall(OBSARIOCabFile, ProductGuid, "", 0);
            var result = OBSARIOConnect.GetDriverStatus(ProductGuid, 2);
            if (result == 0)
            {
                _logger.ZLogInformation($"[UninstallOBSARIOConnect] GetDriverStatus result is 0.");
            }
            else
            {
                _logger.ZLogError($"[UninstallOBSARIOConnect] GetDriverStatus result is {result}.");
                return false;
            }
            _logger.ZLogInformation($"[UninstallOBSARIOConnect] OBSARIOConnect uninstalled.");
            return true;
        }
        catch (Exception ex)
        {
            _logger!.ZLogError(ex, $"[UninstallOBSARIOConnect] Exception");
            return false;
        }
        finally
        {
            _logger!.ZLogInformation($"[UninstallOBSARIOConnect] End");
        }
    }

    /// <summary>
    /// ZenteVanのオーバーレイアイコンのIdentifiersを調整する。
    /// </summary>
    public static void AdjustOverlayIconIdentifiers()
    {
        try
        {
            _logger!.ZLogInformation($"[AdjustOverlayIconIdentifiers] Start");
            // Opened writable under HKLM, which depends on the elevation Main checks for. If the
            // key is missing, a warning is logged and the method returns without error.
            using (var key = Registry.LocalMachine.OpenSubKey(ShellIconOverlayIdentifiersKeyPath, writable: true))
            {
                if (key is null)
                {
                    _logger.ZLogWarning($"[AdjustOverlayIconIdentifiers] ShellIconOverlayIdentifiers key not found.");
                    return;
                }

                // GetSubKeyNames returns an array snapshot, so creating and deleting subkeys
                // inside the loop does not disturb it. A spaced key created in this pass is not
                // visited again.
                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    // Leading spaces are stripped so that plain and already-prioritised names are
                    // parsed alike; for example, ' <prefix>1' and '<prefix>1' both give iconNumber
                    // 1.
                    var normalizedName = subKeyName.TrimStart(' ');

                    // 対象のオーバーレイアイコンのサブキーかを確認
                    if (!normalizedName.StartsWith(OverlayIconSetName))
                        continue;
                    // Names whose remainder after the prefix is not an integer are left untouched.
                    if (!int.TryParse(normalizedName.Substring(OverlayIconSetName.Length), out int iconNumber))
                        continue;

                    // 先頭に半角スペースを入れて優先度を上げるべきオーバーレイアイコンの名前を指定
                    string? desiredName = iconNumber < UsedOverlayIconCount ? (PrioritizedOverlayIconSetName + iconNumber) : null;
                    // Examples: '<prefix>1' gives desiredName ' <prefix>1' and is renamed, '
                    // <prefix>1' already equals it and is skipped, and '<prefix>5' gives null (5 ≥
                    // 3) and is only deleted.
                    if (subKeyName == desiredName)
                        continue;

                    // 名前を変更する場合は新規作成
                    // 先にキー解放と削除を行ってはいけない
                    if (desiredName is not null)
                    {
                        // If the spaced key already exists, it is kept unchanged and only the old
                        // key is deleted below, so a plain and a spaced duplicate end up as one
                        // key.
                        using (var existingKey = key.OpenSubKey(desiredName))
                        {
                            if (existingKey is null)
                            {
                                // 元のキーの値を取得
                                using var oldKey = key.OpenSubKey(subKeyName);
                                // Only the default value, the CLSID string, is copied. A key
                                // without a string default is skipped here and therefore not
                                // deleted.
                                if (oldKey?.GetValue(null) is not string clsidStr)
                                {
                                    _logger.ZLogWarning($"[AdjustOverlayIconIdentifiers] CLSID not found. Skip: {subKeyName}");
                                    continue;
                                }

                                // 新規キーを作成（GUIDエントリをコピー）
                                using var newKey = key.CreateSubKey(desiredName);
                                // A null value name writes the key's default value, matching how
                                // the CLSID was read.
                                newKey.SetValue(null, clsidStr);
                                _logger.ZLogInformation($"[AdjustOverlayIconIdentifiers] Renamed: '{subKeyName}' -> '{desiredName}'");
                            }
                        }
                    }

                    // 元のサブキーを削除
                    key.DeleteSubKeyTree(subKeyName, throwOnMissingSubKey: false);
                    // At this point the old subkey is gone. Either its copy was made first, or its
                    // number was at or above UsedOverlayIconCount and it is simply dropped.
                    if (desiredName is null)
                    {
                        _logger.ZLogInformation($"[AdjustOverlayIconIdentifiers] Removed unused: '{subKeyName}'");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed, and subkeys handled before the failure keep
            // their changes.
            _logger!.ZLogError(ex, $"[AdjustOverlayIconIdentifiers] Exception");
        }
        finally
        {
            _logger!.ZLogInformation($"[AdjustOverlayIconIdentifiers] End");
        }
    }

    /// <summary>
    /// ZenteVanのオーバーレイアイコンのIdentifiersを削除する。
    /// </summary>
    public static void RemoveOverlayIconIdentifiers()
    {
        try
        {
            _logger!.ZLogInformation($"[RemoveOverlayIconIdentifiers] Start");
            using (var key = Registry.LocalMachine.OpenSubKey(ShellIconOverlayIdentifiersKeyPath, writable: true))
            {
                // A missing key ends quietly, and finally still logs End.
                if (key is null) { return; }

                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    // Trimming matches both spaced and plain names, so subkeys renamed by
                    // AdjustOverlayIconIdentifiers and any left with the plain prefix are deleted,
                    // whatever their number.
                    if (subKeyName.TrimStart(' ').StartsWith(OverlayIconSetName))
                    {
                        key.DeleteSubKeyTree(subKeyName, throwOnMissingSubKey: false);
                        _logger.ZLogInformation($"[RemoveOverlayIconIdentifiers] Removed: '{subKeyName}'");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger!.ZLogError(ex, $"[RemoveOverlayIconIdentifiers] Exception");
        }
        finally
        {
            _logger!.ZLogInformation($"[RemoveOverlayIconIdentifiers] End");
        }
    }

    /// <summary>
    /// Removes the identifier subkeys first, then the overlays with the same IconSetName and
    /// ProxyPath used at install, then the menu. An exception at any point skips the remaining
    /// steps and returns false.
    /// </summary>
    public static bool UninstallZenteVan()
    {
        try
        {
            _logger!.ZLogInformation($"[UninstallShellOverlays] Start");
            // RemoveOverlayIconIdentifiers swallows its own exceptions, so registry errors there
            // do not stop removal of the extensions.
            RemoveOverlayIconIdentifiers();
            var ZenteVanProxyPath = @"C:\Program Files\SecureSamba";
            using (var overlays = new ShellOverlays(ZenteVanRuntimeLicense))
            {
                overlays.Config($"IconSetName={OverlayIconSetName}");
                overlays.ProxyPath = ZenteVanProxyPath;
                overlays.Uninstall();
            }

            using (var menu = new ShellMenu(ZenteVanRuntimeLicense))
            {
                menu.ProxyPath = ZenteVanProxyPath;
                menu.Uninstall();
            }

            return true;
        }
        catch (Exception ex)
        {
            _logger!.ZLogError(ex, $"[UninstallShellOverlays] Exception");
            return false;
        }
        finally
        {
            _logger!.ZLogInformation($"[UninstallShellOverlays] End");
        }
    }

    /// <summary>
    /// このプロセスが管理者権限で実行されているかを返す。
    /// </summary>
    /// <returns>管理者権限実行ならtrue</returns>
    public static bool IsRunningAsAdministrator()
    {
        // Under UAC, IsInRole(Administrator) is true only for an elevated token, not merely for
        // membership of the group.
        using (var identity = WindowsIdentity.GetCurrent())
        {
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }

    /// <summary>
    /// OSバージョン情報文字列を取得
    /// </summary>
    private static string GetOsVersionString()
    {
        try
        {
            // The registry view follows the OS bitness rather than the process bitness.
            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);
            RegistryKey? key = localKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            // A missing key falls back to "Windows". A present key without ProductName leaves
            // null, and the method then returns an empty string.
            string? productName = key is not null ? (string?)key.GetValue("ProductName") : "Windows";
            Version osVersion = GetOsVersion();
            string osVersionString = "";
            if (!string.IsNullOrEmpty(productName))
            {
                // Example: ProductName "Windows 10 Pro" with build 22631 becomes "Windows 11 Pro
                // 10.0.22631", while build 19045 keeps "Windows 10 Pro 10.0.19045".
                if (osVersion.Build >= 22000)
                {
                    productName = productName.Replace("Windows 10", "Windows 11");
                }
                osVersionString = $"{productName} {osVersion.Major}.{osVersion.Minor}.{osVersion.Build}";
                if (!string.IsNullOrEmpty(Environment.OSVersion.ServicePack))
                {
                    osVersionString += $" {Environment.OSVersion.ServicePack}";
                }
            }
            key?.Dispose();
            localKey.Close();
            return osVersionString;
        }
        catch
        {
            // Any failure, including one in RtlGetVersion, is reported as just "Windows".
            return "Windows";
        }
    }


    /// <summary>
    /// OSバージョン情報を取得
    /// </summary>
    private static Version GetOsVersion()
    {
        var osVersionInfo = new OsVersionInfoEx();
        // The size is set before the call because RtlGetVersion reads it to know which structure
        // layout it was given.
        osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(osVersionInfo);
        RtlGetVersion(ref osVersionInfo);
        // Only the major, minor and build numbers are kept; for example, 10, 0 and 22631 give
        // Version 10.0.22631.
        return new Version(osVersionInfo.dwMajorVersion, osVersionInfo.dwMinorVersion, osVersionInfo.dwBuildNumber);
    }
}
