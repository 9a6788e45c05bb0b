/*
 * Answers three system questions through the registry and Win32 calls: whether UAC is on, whether
 * the Windows Search service is running, and how the current process token is elevated. The
 * service and token queries open native handles and close them in finally blocks, the inner handle
 * before the outer one, so an early return or an exception leaks none. If the service manager or
 * the token cannot be opened, or the token cannot be read, a Win32Exception with the last error is
 * thrown. A missing or unqueryable service just reads as not running.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Facts about the system that are logged for diagnostics or that decide what can be
    /// registered.
    /// </summary>
    public static class DiagnosticsInformation
    {
        private const int SC_MANAGER_CONNECT = 0x0001;
        private const int SERVICE_QUERY_STATUS = 0x0004;
        private const int SERVICE_RUNNING = 4;
        private const int TOKEN_QUERY = 0x0008;
        private const int TokenElevationTypeClass = 18;

        /// <summary>
        /// Uses sequential layout with seven ints in native order, so QueryServiceStatus can fill
        /// it directly through the out parameter.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SERVICE_STATUS
        {
            public int dwServiceType;
            public int dwCurrentState;
            public int dwControlsAccepted;
            public int dwWin32ExitCode;
            public int dwServiceSpecificExitCode;
            public int dwCheckPoint;
            public int dwWaitHint;
        }

        [DllImport("advapi32.dll", EntryPoint = "OpenSCManagerW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, int dwDesiredAccess);

        [DllImport("advapi32.dll", EntryPoint = "OpenServiceW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, int dwDesiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool QueryServiceStatus(IntPtr hService, out SERVICE_STATUS lpServiceStatus);

        [DllImport("advapi32.dll")]
        private static extern bool CloseServiceHandle(IntPtr hSCObject);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr ProcessHandle, int DesiredAccess, out IntPtr TokenHandle);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr TokenHandle, int TokenInformationClass,
            out TokenElevationType TokenInformation, int TokenInformationLength, out int ReturnLength);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetCurrentProcess();

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// Gets whether User Account Control is on (the EnableLUA policy); a missing policy value
        /// means it is on.
        /// </summary>
        public static bool IsUACEnabled()
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", false))
            {
                // A missing key gives null, which cannot convert to int, so the result falls back
                // to 1 and reads as on. Only a value that converts to 0 turns UAC off.
                return Conversions.ChangeType(key?.GetValue("EnableLUA"), 1) != 0;
            }
        }

        /// <summary>
        /// Gets whether the Windows Search service (WSearch) is running.
        /// </summary>
        public static bool IsWindowsSearchServiceRunning()
        {
            var manager = OpenSCManager(null, null, SC_MANAGER_CONNECT);
            if (manager == IntPtr.Zero)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            try
            {
                var service = OpenService(manager, "WSearch", SERVICE_QUERY_STATUS);
                // A zero handle covers both a missing service and one that cannot be opened for
                // query. Both read as not running instead of throwing.
                if (service == IntPtr.Zero)
                    return false;

                try
                {
                    // A failed query also reads as not running. Only the SERVICE_RUNNING state
                    // counts, so pending start or stop states give false.
                    return QueryServiceStatus(service, out var status) && status.dwCurrentState == SERVICE_RUNNING;
                }
                finally
                {
                    CloseServiceHandle(service);
                }
            }
            finally
            {
                CloseServiceHandle(manager);
            }
        }

        /// <summary>
        /// Gets the elevation type of the current process's token.
        /// </summary>
        public static TokenElevationType GetTokenElevationType()
        {
            // GetCurrentProcess returns a pseudo-handle that needs no closing. Only the token
            // handle opened here is closed below.
            if (!OpenProcessToken(GetCurrentProcess(), TOKEN_QUERY, out var token))
                throw new Win32Exception(Marshal.GetLastWin32Error());

            try
            {
                // The buffer length is sizeof(int), the size of the single elevation value this
                // class returns. The returned length is not used.
                if (!GetTokenInformation(token, TokenElevationTypeClass, out var type, sizeof(int), out _))
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                return type;
            }
            finally
            {
                CloseHandle(token);
            }
        }
    }
}
