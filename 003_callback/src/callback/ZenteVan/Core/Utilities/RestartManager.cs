/*
 * Wraps the Windows Restart Manager API (rstrtmgr) to find processes that hold files open, and to
 * stop them and optionally start them again. Each public entry point opens its own Restart Manager
 * session and ends it in a finally block. GetLockingProcesses registers file paths and reads back
 * the affected-process list. The private Restart registers processes by id and start time, calls
 * RmShutdown with force, runs the caller's stoppedAction with retries, then calls RmRestart when
 * asked. A one-shot timer, and a check after shutdown, fall back to Process.Kill when shutdown
 * stalls or reports a non-fatal code. throwOnError chooses between throwing and reporting through
 * the out error.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Threading;
using System.Diagnostics;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace callback.ZenteVan.Core.Utilities
{
    // Purpose: Restarts checks for processes locking a file
    //          meaning they will restart *themselves* - they just
    //          need to be asked to.
    //          If a process does not respond, it is TERMINATED!

    public sealed class RestartManager
    {
        /// <summary>
        /// Milliseconds HardKill sleeps after killing. The watchdog timer in Restart also adds this
        /// constant, not the KillTimeout property, to the registry wait value: 20000 + 2000 gives
        /// 22000 ms.
        /// </summary>
        public const int DefaultKillTimeout = 2000; // miliseconds.
        /// <summary>
        /// Default for RetryCount, the number of times stoppedAction is invoked before its last
        /// exception is kept as the error.
        /// </summary>
        public const int DefaultRetryCount = 10; // attempts.
        /// <summary>
        /// Default for RetryTimeout, the milliseconds slept after each failed stoppedAction
        /// attempt, including the final one.
        /// </summary>
        public const int DefaultRetryTimeout = 100; // miliseconds.

        // ------------------------------------------------------------
        #region Native types

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        // RmRebootReasonNone = 0
        private const int RmRebootReasonNone = 0;

        // RmForceShutdown = 1
        private const int RmForceShutdown = 1;
        
        // ERROR_MORE_DATA = 234
        private const int ERROR_MORE_DATA = 234;

        // ERROR_FAIL_NOACTION_REBOOT = 350
        private const int ERROR_FAIL_NOACTION_REBOOT = 350;

        // ERROR_FAIL_SHUTDOWN = 351
        private const int ERROR_FAIL_SHUTDOWN = 351;

        // ERROR_SEM_TIMEOUT = 121
        private const int ERROR_SEM_TIMEOUT = 121;

        // ERROR_CANCELLED = 0x4C7
        private const int ERROR_CANCELLED = 0x4C7;

        /// <summary>
        /// Name limits in characters. The marshalled buffers add one for the terminating null,
        /// giving 256 and 64 characters.
        /// </summary>
        private const int CCH_RM_MAX_APP_NAME = 255;
        private const int CCH_RM_MAX_SVC_NAME = 63;

        /// <summary>
        /// Field order and the Unicode CharSet must match the native RM_PROCESS_INFO so that
        /// RmGetList fills the array correctly and the fixed name buffers read as UTF-16.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct RM_PROCESS_INFO
        {
            /// <summary>
            /// Process id plus start time, so that a reused id is not taken for the same process.
            /// </summary>
            public RM_UNIQUE_PROCESS Process;
            
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_APP_NAME + 1)]
            public string strAppName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCH_RM_MAX_SVC_NAME + 1)]
            public string strServiceShortName;

            public RM_APP_TYPE ApplicationType;
            public RM_APP_STATUS AppStatus;
            public int TSSessionId;

            /// <summary>
            /// Marshalled as a 4-byte Win32 BOOL. GetLockingProcesses reads it when onlyRestartable
            /// is set.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool bRestartable;
        }

        /// <summary>
        /// Flags enum, so a status can combine bits. ToString prints them as a comma-separated list
        /// in the log.
        /// </summary>
        [Flags]
        private enum RM_APP_STATUS
        {
            RmStatusUnknown = 0,
            RmStatusRunning = 0x1,
            RmStatusStopped = 0x2,
            RmStatusStoppedOther = 0x4,
            RmStatusRestarted = 0x8,
            RmStatusErrorOnStop = 0x10,
            RmStatusErrorOnRestart = 0x20,
            RmStatusShutdownMasked = 0x40,
            RmStatusRestartMasked = 0x80
        }

        /// <summary>
        /// Only logged per process in Restart. No code here filters on it.
        /// </summary>
        private enum RM_APP_TYPE
        {
            RmUnknownApp = 0,
            RmMainWindow = 1,
            RmOtherWindow = 2,
            RmService = 3,
            RmExplorer = 4,
            RmConsole = 5,
            RmCritical = 1000
        }

        /// <summary>
        /// Built in Restart from Process.Id and Process.StartTime, then passed to
        /// RmRegisterResources.
        /// </summary>
        private struct RM_UNIQUE_PROCESS
        {
            public int dwProcessId;
            public System.Runtime.InteropServices.ComTypes.FILETIME ProcessStartTime;
        }

        /// <summary>
        /// Progress callback for RmShutdown and RmRestart. The lambdas passed here only log the
        /// percentage.
        /// </summary>
        public delegate void StatusHandler(int percentComplete);

        #endregion
        // ------------------------------------------------------------
        #region Native functions

        [DllImport("user32")]
        private static extern int GetWindowThreadProcessId(IntPtr handle, out int processId);

        /// <summary>
        /// Used only by EnumProcessWindows to visit every top-level window.
        /// </summary>
        [DllImport("user32")]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr extraData);

        /// <summary>
        /// Opens the session whose handle every later Rm call uses. The key buffer is filled but
        /// never read afterwards.
        /// </summary>
        [DllImport("rstrtmgr", CharSet = CharSet.Unicode)]
        private static extern int RmStartSession(out int pSessionHandle, int dwSessionFlags, StringBuilder strSessionKey);

        [DllImport("rstrtmgr")]
        private static extern int RmEndSession(int pSessionHandle);

        [DllImport("rstrtmgr", CharSet = CharSet.Unicode)]
        private static extern int RmRegisterResources(int pSessionHandle, int nFiles, string[] rgsFilenames, int nApplications, RM_UNIQUE_PROCESS[] rgApplications, int nServices, string[] rgsServiceNames);

        /// <summary>
        /// Called twice per session: first with a null array to learn the required count
        /// (ERROR_MORE_DATA), then with an array of that size.
        /// </summary>
        [DllImport("rstrtmgr")]
        private static extern int RmGetList(int dwSessionHandle, out int pnProcInfoNeeded, ref int pnProcInfo, [In, Out] RM_PROCESS_INFO[] rgAffectedApps, ref int lpdwRebootReasons);

        [DllImport("rstrtmgr")]
        private static extern int RmShutdown(int dwSessionHandle, int lActionFlags, StatusHandler fnStatus);

        [DllImport("rstrtmgr")]
        private static extern int RmRestart(int dwSessionHandle, int dwRestartFlags, StatusHandler fnStatus);
        #endregion
        // ------------------------------------------------------------
        #region Constructors

        public RestartManager()
        {
            // Settings start at the public defaults and can be changed before any call.
            KillTimeout = RestartManager.DefaultKillTimeout;
            RetryCount = RestartManager.DefaultRetryCount;
            RetryTimeout = RestartManager.DefaultRetryTimeout;
        }

        #endregion
        // ------------------------------------------------------------
        #region Properties

        public int KillTimeout { get; set; }

        public int RetryCount { get; set; }

        public int RetryTimeout { get; set; }

        /// <summary>
        /// Optional. When it is null, Log drops messages without error.
        /// </summary>
        public ILogger Logger { get; set; }

        /// <summary>
        /// CallerMemberName fills methodName with the calling member, so each log entry names the
        /// method it came from.
        /// </summary>
        private void LogInfo(object value, [System.Runtime.CompilerServices.CallerMemberName] string methodName = null)
        {
            Log(TraceLevel.Info, value, methodName);
        }

        private void Log(TraceLevel level, object value, [System.Runtime.CompilerServices.CallerMemberName] string methodName = null)
        {
            Logger?.Log(level, value, methodName);
        }

        #endregion
        // ------------------------------------------------------------
        #region ShutdownExplorerProcesses / RestartExplorerProcesses

        public void ShutdownExplorerProcesses(ContextCallback stoppedAction = null, bool throwOnError = true)
        {
            // Discards the error, so with throwOnError false a failure shows only in the log.
            ShutdownExplorerProcesses(stoppedAction, throwOnError, out _);
        }

        public void ShutdownExplorerProcesses(ContextCallback stoppedAction, bool throwOnError, out Exception error)
        {
            // Keeps only processes whose main module is %windir%\explorer.exe. Other processes
            // named explorer are skipped.
            Process[] processes = Process.GetProcessesByName("explorer")
                .Where(p => IsExplorer(p))
                .ToArray();

            // restart false, so the Explorer processes are stopped and not brought back. The count
            // is logged after the work is done.
            Restart(processes, stoppedAction, restart: false, throwOnError, out error);
            LogInfo("Found " + processes.Length + " process(es).");
        }

        public void RestartExplorerProcesses(ContextCallback stoppedAction = null, bool throwOnError = true)
        {
            RestartExplorerProcesses(stoppedAction, throwOnError, out _);
        }

        public void RestartExplorerProcesses(ContextCallback stoppedAction, bool throwOnError, out Exception error)
        {
            Process[] processes = Process.GetProcessesByName("explorer")
                .Where(p => IsExplorer(p))
                .ToArray();

            // Same path as ShutdownExplorerProcesses, but RmRestart relaunches the stopped
            // Explorer processes afterwards.
            Restart(processes, stoppedAction, restart: true, throwOnError, out error);
            LogInfo("Found " + processes.Length + " process(es).");
        }

        #endregion
        // ------------------------------------------------------------
        #region ShutdownProcessesLockingFile / RestartProcessesLockingFile

        public void ShutdownProcessesLockingFile(string path, ContextCallback stoppedAction = null, bool throwOnError = true)
        {
            ShutdownProcessesLockingFile(path, stoppedAction, throwOnError, out _);
        }

        public void ShutdownProcessesLockingFile(string path, ContextCallback stoppedAction, bool throwOnError, out Exception error)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            LogInfo("Restart Manager searching for processes locking '" + path + "'...");
            // onlyRestartable is false, so every locking process is stopped, whether or not the
            // Restart Manager marks it restartable.
            IReadOnlyList<Process> processes = GetLockingProcesses(path, onlyRestartable: false, throwOnError, out error);
            // When the lookup fails with throwOnError false, error stays set and no process is
            // touched.
            if (error != null)
                return;

            // If not locked, nothing will stop - returns success immediately.
            // Restart also not required, so don't set a restart callback as well.
            Restart(processes, stoppedAction, restart: false, throwOnError, out error);
            LogInfo("Restart Manager Found " + processes.Count + " process(es).");
        }

        public void RestartProcessesLockingFile(string path, ContextCallback stoppedAction = null, bool throwOnError = true)
        {
            RestartProcessesLockingFile(path, stoppedAction, throwOnError, out _);
        }

        public void RestartProcessesLockingFile(string path, ContextCallback stoppedAction, bool throwOnError, out Exception error)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            LogInfo("Restart Manager searching for processes locking '" + path + "'...");
            // Same lookup as the shutdown variant. Only the restart flag passed to Restart
            // differs.
            IReadOnlyList<Process> processes = GetLockingProcesses(path, onlyRestartable: false, throwOnError, out error);
            if (error != null)
                return;

            // If not locked, nothing will stop, and no restart will happen - returns success immediately.
            Restart(processes, stoppedAction, restart: true, throwOnError, out error);
            LogInfo("Restart Manager Found " + processes.Count + " process(es).");
        }

        #endregion
        // ------------------------------------------------------------
        #region RestartExplorerProcessesLockingFile / ShutdownExplorerProcessesLockingFile
        
        public void RestartExplorerProcessesLockingFile(string path, ContextCallback stoppedAction = null, bool throwOnError = true)
        {
            RestartExplorerProcessesLockingFile(path, stoppedAction, throwOnError, out _);
        }

        public void RestartExplorerProcessesLockingFile(string path, ContextCallback stoppedAction, bool throwOnError, out Exception error)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            IReadOnlyList<Process> processes = GetLockingProcesses(path, onlyRestartable: false, throwOnError, out error);
            if (error != null)
                return;

            // Narrows the locking set to Explorer instances. If none lock the file, Restart gets
            // an empty array and returns with no error.
            Process[] explorerProcesses = processes.Where(p => IsExplorer(p)).ToArray();

            Restart(explorerProcesses, stoppedAction, restart: true, throwOnError, out error);
            LogInfo("Found " + explorerProcesses.Length + " explorer process(es).");
        }

        public void ShutdownExplorerProcessesLockingFile(string path, ContextCallback stoppedAction = null, bool throwOnError = true)
        {
            ShutdownExplorerProcessesLockingFile(path, stoppedAction, throwOnError, out _);
        }

        public void ShutdownExplorerProcessesLockingFile(string path, ContextCallback stoppedAction, bool throwOnError, out Exception error)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            IReadOnlyList<Process> processes = GetLockingProcesses(path, onlyRestartable: false, throwOnError, out error);
            if (error != null)
                return;

            Process[] explorerProcesses = processes.Where(p => IsExplorer(p)).ToArray();

            Restart(explorerProcesses, stoppedAction, restart: false, throwOnError, out error);
            LogInfo("Found " + explorerProcesses.Length + " explorer process(es).");
        }

        #endregion
        // ------------------------------------------------------------
        #region GetLockingProcesses
        
        public static bool IsExplorer(Process process)
        {
            if (process == null)
                return false;

            string expectedPath = Path.Combine(Environment.GetEnvironmentVariable("windir"), "explorer.exe");
            try
            {
                // A Win32Exception from reading MainModule counts as "not Explorer". Other
                // exceptions, such as one for an exited process, propagate.
                return Conversions.EqualsIgnoreCase(process.MainModule.FileName, expectedPath, false);
            }
            catch (Win32Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Static convenience with default settings and no Logger. Failures are not thrown, because
        /// the instance overload passes throwOnError false.
        /// </summary>
        public static IReadOnlyList<Process> GetLockingProcesses(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            var restartManager = new RestartManager();
            return restartManager.GetLockingProcesses(filePath, onlyRestartable: false);
        }

        public IReadOnlyList<Process> GetLockingProcesses(string filePath, bool onlyRestartable = false)
        {
            // throwOnError is false here, so a failure gives an empty or partial list instead of
            // an exception.
            return GetLockingProcesses(filePath, onlyRestartable, false, out _);
        }

        public IReadOnlyList<Process> GetLockingProcesses(string filePath, bool onlyRestartable, bool throwOnError, out Exception error)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            return GetLockingProcesses(new string[1] { filePath }, onlyRestartable, throwOnError, out error);
        }

        /// <summary>
        /// Failures are not thrown. A lookup that fails before finding any process therefore reads
        /// as "not locked".
        /// </summary>
        public static bool IsFileLocked(string filePath)
        {
            var rm = new RestartManager();
            var processes = rm.GetLockingProcesses(filePath, false, throwOnError: false, out _);
            return processes.Any();
        }

        public IReadOnlyList<Process> GetLockingProcesses(IEnumerable<string> filePaths, bool onlyRestartable = false, bool throwOnError = true)
        {
            return GetLockingProcesses(filePaths, onlyRestartable, throwOnError, out _);
        }

        public IReadOnlyList<Process> GetLockingProcesses(IEnumerable<string> filePaths, bool onlyRestartable, bool throwOnError, out Exception error)
        {
            if (filePaths == null)
                throw new ArgumentNullException(nameof(filePaths));

            var list = new List<Process>();

            // Copied once so the sequence is enumerated a single time and can be handed to native
            // code as an array with its count.
            List<string> files = new List<string>(filePaths);

            // Create a restart manager session.
            StringBuilder SessionKey = new StringBuilder(256);
            // Session flags are 0. A non-zero return is a Win32 error code, wrapped in
            // Win32Exception.
            int returnedValue = RmStartSession(out int handle, 0, SessionKey); // NOTE: a session key is not used.
            if (returnedValue != 0)
			{
                Log(TraceLevel.Error, "RmStartSession failed hr: " + returnedValue);
                error = new Win32Exception(returnedValue);
                if (throwOnError)
					throw error;
			
                // Returns before the try block, so RmEndSession is not called for a session that
                // never opened.
                return list;
            }

            try
            {
                // Registers files only. The process and service arrays are empty.
                returnedValue = RmRegisterResources(handle, files.Count, files.ToArray(), 0, null, 0, null);
                if (returnedValue != 0)
                {
                    Log(TraceLevel.Error, "RmRegisterResources failed hr: " + returnedValue);
                    error = new Win32Exception(returnedValue);
                    if (throwOnError)
                        throw error;

                    return list;
                }

                int returnLength = 0;
                int processInfoLength = 0;
                // ReSharper disable once RedundantAssignment
                returnedValue = RmGetList(handle, out int infoRequiredLength, ref processInfoLength, null, ref returnLength);
                if (returnedValue == 0)
                {
                    error = null;
                    return list;
                }

                if (returnedValue != ERROR_MORE_DATA)
                {
                    Log(TraceLevel.Error, "RmGetList1 failed hr: " + returnedValue);
                    error = new Win32Exception(returnedValue);
                    if (throwOnError)
                        throw error;

                    return list;
                }

                // Create an info array.
                RM_PROCESS_INFO[] processInfo = new RM_PROCESS_INFO[infoRequiredLength];
                // processInfoLength is in/out: the capacity going in, and the count actually
                // written coming back, which bounds the loop below.
                processInfoLength = processInfo.Length;

                // Get info!
                returnedValue = RmGetList(handle, out infoRequiredLength, ref processInfoLength, processInfo, ref returnLength);

                // Any non-zero result is reported as an error, including a second ERROR_MORE_DATA
                // if the list grew between the two calls.
                if (returnedValue != 0)
                {
                    Log(TraceLevel.Error, "RmGetList2 failed hr: " + returnedValue);
                    error = new Win32Exception(returnedValue);
                    if (throwOnError)
                        throw error;

                    return list;
                }

                // Loop...
                for (int i = 0; i < processInfoLength; ++i)
                {
                    try
                    {
                        // Takes every entry unless onlyRestartable is set, in which case only
                        // entries with bRestartable are taken.
                        if (processInfo[i].bRestartable || !onlyRestartable)
                        {
                            // GetProcessById throws if the process exited after RmGetList. The
                            // first such exception ends the loop, returns the processes found so
                            // far and sets error, without throwing even when throwOnError is true.
                            Process process = Process.GetProcessById(processInfo[i].Process.dwProcessId);
                            if (process != null)
                                list.Add(process);
                        }
                    }
                    catch (Exception ex)
                    {
                        error = ex;
                        Log(TraceLevel.Error, "GetProcessById failed: " + ex);
                        return list;
                    }
                }

                error = null;
                return list;
            }
            finally
            {
                // End a restart manager session.
                RmEndSession(handle);
            }
        }

        #endregion
        // ------------------------------------------------------------
        #region Restart / Shutdown

        public void Restart(IEnumerable<Process> processes, ContextCallback stoppedAction = null, bool throwOnError = true)
        {
            Restart(processes, stoppedAction, throwOnError, out _);
        }

        public void Restart(IEnumerable<Process> processes, ContextCallback stoppedAction, bool throwOnError, out Exception error)
        {
            // Public Restart always relaunches. Shutdown below takes the same path with restart
            // false.
            Restart(processes, stoppedAction, restart: true, throwOnError, out error);
        }

        public void Shutdown(IEnumerable<Process> processes, ContextCallback stoppedAction = null, bool throwOnError = true)
        {
            Shutdown(processes, stoppedAction, throwOnError, out _);
        }

        public void Shutdown(IEnumerable<Process> processes, ContextCallback stoppedAction, bool throwOnError, out Exception error)
        {
            Restart(processes, stoppedAction, restart: false, throwOnError, out error);
        }

        // It would be consistent to name this method ShutdownAndRestart, though to avoid
        // ambiguation between two overloads Shutdown and Restart, the method is named like this.
        private void Restart(IEnumerable<Process> processes,
                                ContextCallback stoppedAction, bool restart, bool throwOnError, out Exception error)
        {
            if (processes == null)
                throw new ArgumentNullException(nameof(processes));

            // Nothing.
            if (processes.Count() == 0)
            {
                // An empty set returns success without opening a session.
                error = null;
                return;
            }

            // Create a restart manager session.
            LogInfo("Start session. Processes: " + processes.Count());
            StringBuilder SessionKey = new StringBuilder(256);
            int returnedValue = RmStartSession(out int handle, 0, SessionKey); // NOTE: a session key is not used.
            if (returnedValue != 0)
            {
                Log(TraceLevel.Error, "RmStartSession failed hr: " + returnedValue);
                error = new Win32Exception(returnedValue);
                if (throwOnError)
                    throw error;
                else
                    return;
            }

            // Holds the stoppedAction failure. It is reported only after the session has ended.
            Exception actionError = null;
            try
            {
                List<RM_UNIQUE_PROCESS> uniqueProcesses = new List<RM_UNIQUE_PROCESS>();

                // Register processes.
                foreach (var process in processes)
                {
                    var proc = new RM_UNIQUE_PROCESS();
                    proc.dwProcessId = process.Id;
                    // ToFileTime gives 100-ns ticks since 1601 UTC. The 64-bit value is split into
                    // FILETIME halves: the high 32 bits by shift and the low 32 bits by mask.
                    long startTimeLong = process.StartTime.ToFileTime();
                    proc.ProcessStartTime.dwHighDateTime = (int)(startTimeLong >> 32);
                    proc.ProcessStartTime.dwLowDateTime = (int)(startTimeLong & 0xffffffff);
                    uniqueProcesses.Add(proc);
                }

                // Registers processes only, with no files, so RmGetList below lists the
                // applications behind these processes.
                returnedValue = RmRegisterResources(
                    handle, 0, null, uniqueProcesses.Count, uniqueProcesses.ToArray(), 0, null);
                if (returnedValue != 0)
                {
                    Log(TraceLevel.Error, "RmRegisterResources failed hr: " + returnedValue);
                    error = new Win32Exception(returnedValue);
                    if(throwOnError)
                        throw error;
                    else
                        return;
                }

                int returnLength = 0;
                int processInfoLength = 0;

                // The count of the app array.
                // ReSharper disable once RedundantAssignment
                returnedValue = RmGetList(
                    handle, out int infoRequiredLength, ref processInfoLength, null, ref returnLength);
                // With processes registered, a 0 means there is nothing to stop, so the method
                // ends successfully without shutdown, action or restart.
                if (returnedValue == 0) // Unexpected, but not wrong...
                {
                    LogInfo("RmGetList unexpectedly returned 0");
                    error = null;
                    return;
                }

                if (returnedValue != ERROR_MORE_DATA)
                {
                    Log(TraceLevel.Error, "RmGetList1 failed hr: " + returnedValue);
                    error = new Win32Exception(returnedValue);
                    if (throwOnError)
                        throw error;
                    else
                        return;
                }

                // Create an info array.
                var processInfo = new RM_PROCESS_INFO[infoRequiredLength];
                processInfoLength = processInfo.Length;

                // Get info!
                returnedValue = RmGetList(
                    handle, out infoRequiredLength, ref processInfoLength, processInfo, ref returnLength);

                if (returnedValue != 0)
                {
                    Log(TraceLevel.Error, "RmGetList2 failed hr: " + returnedValue);
                    error = new Win32Exception(returnedValue);
                    if (throwOnError)
                        throw error;
                    else
                        return;
                }

                // No affected entries. Nothing is shut down, stoppedAction does not run and no
                // restart happens.
                if (processInfoLength == 0)
                {
                    LogInfo("RmGetList returned nothing");
                    error = null;
                    return;
                }

                for (int i = 0; i < processInfoLength; i++)
                {
                    LogInfo("Application Name[" + i + "]: " + processInfo[i].strAppName);
                    LogInfo(" Application Type: " + processInfo[i].ApplicationType.ToString());
                    LogInfo(" Status: " + processInfo[i].AppStatus.ToString());
                    LogInfo(" Restartable: " + processInfo[i].bRestartable.ToString());
                    LogInfo(" Service Short Name: " + processInfo[i].strServiceShortName);
                    LogInfo(" TS Sessio nId: " + processInfo[i].TSSessionId.ToString());
                    LogInfo(" Process Id: " + processInfo[i].Process.dwProcessId.ToString());
                }

                // Set when RmShutdown returns a code that IsNonFatalError accepts. It triggers the
                // Kill fallback below.
                bool hardKill = false;
                // The registry's WaitToKillServiceTimeout, or 0 when it is missing or unparsable.
                int waitToKillTimeout = GetWaitToKillTimeout();

                LogInfo(" Shutdown initiated. Wait To Kill Timeout: " + waitToKillTimeout + " ms.");

                var sw = new Stopwatch();
                sw.Start();

                bool finished = false;
                // Watchdog. If RmShutdown is still blocked after waitToKillTimeout +
                // DefaultKillTimeout ms (5000 + 2000 = 7000), the callback runs HardKill on a
                // thread-pool thread. Timeout.Infinite makes it fire at most once.
                var timer = new Timer(
                    (state) => { if (!finished) HardKill(processes); },
                    null,
                    waitToKillTimeout + DefaultKillTimeout,
                    Timeout.Infinite);

                // Shutdown!
                returnedValue = RmShutdown(
                    handle, RmForceShutdown,
                    (percent) => { LogInfo("  shutting down " + percent.ToString("D3") + " %. Elapsed: " + sw.Elapsed); });
                // Set as soon as RmShutdown returns so a later timer tick does not kill processes
                // a second time; the timer is then disposed.
                finished = true;
                timer.Dispose();

                sw.Stop();

                // A non-zero result ends the method unless IsNonFatalError accepts it. Accepted
                // codes fall through to HardKill, and the action and restart steps still run.
                if (returnedValue != 0)
                {
                    Log(TraceLevel.Error, "RmShutdown failed hr: " + returnedValue);

                    // MSDN: Causes RmShutdown to return ERROR_FAIL_NOACTION_REBOOT (350) even though GetLastError still returns
                    // ERROR_SUCCESS (0) when one or more of the processes to be shut down are services.
                    // This is expected behavior.
                    if (!IsNonFatalError(returnedValue))
                    {
                        error = new Win32Exception(returnedValue);
                        if (throwOnError)
                            throw error;
                        else
                            return;
                    }

                    hardKill = true;
                }

                // HardKill refreshes each process first, so processes the Restart Manager already
                // stopped are skipped.
                if (hardKill)
                    HardKill(processes);
                else
                    LogInfo(" Shutdown succeeded.");

                if (stoppedAction != null)
                {
                    // Retry the action until the retry count runs out.
                    int retryCount = RetryCount;
                    // Example with RetryCount 3: failures count down 3→2→1→0. Only the failure
                    // that reaches 0 is stored in actionError, and RetryTimeout is slept after
                    // every failure, including that last one. A RetryCount of zero or less means
                    // the action never runs.
                    while (retryCount > 0)
                    {
                        try
                        {
                            // The action gets the session handle while the processes are stopped;
                            // it is tried up to RetryCount times with RetryTimeout ms between
                            // attempts. If all attempts fail, the restart still runs and the last
                            // failure is the error.
                            stoppedAction.Invoke(handle);
                            break; // success.
                        }
                        catch(Exception ex)
                        {
                            retryCount--;
                            if (retryCount == 0)
                                actionError = ex;
                            Log(TraceLevel.Warning, " Action failed (retries: " + retryCount + "): " + ex.Message);
                            Log(TraceLevel.Warning, " Sleep RetryTimeout: " + RetryTimeout + " ms");
                            System.Threading.Thread.Sleep(RetryTimeout);
                        }
                    }
                }

                // RmRestart has to use the same session that performed RmShutdown, which is why it
                // runs inside the try block, before the finally ends the session.
                if (restart)
                {
                    LogInfo(" Restart.");
                    returnedValue = RmRestart(
                        handle, 0,
                        (percent) => { LogInfo("  restarting " + percent.ToString("D3") + " %."); });

                    // With throwOnError false, this return leaves the RmRestart error in error,
                    // replacing any stoppedAction failure.
                    if (returnedValue != 0)
                    {
                        Log(TraceLevel.Error, "RmRestart failed hr: " + returnedValue);
                        error = new Win32Exception(returnedValue);
                        if ( throwOnError )
                            throw error;
                        else
                            return;
                    }
                }
            }
            finally
            {
                LogInfo("End session.");
                // End a restart manager session.
                RmEndSession(handle);
            }

            // Only a stoppedAction failure can become the error here. Every earlier failure has
            // already returned or thrown with its own error.
            error = actionError;
            if (error != null && throwOnError)
                throw error;
        }

        /// <summary>
        /// Runs from the watchdog timer or after a non-fatal RmShutdown. Refresh drops cached state
        /// so that HasExited is current. A failed kill is logged and the remaining processes are
        /// still attempted. The closing sleep of KillTimeout blocks the calling thread.
        /// </summary>
        private void HardKill(IEnumerable<Process> processes)
        {
            LogInfo(" Shutdown failed. Some processes may be stuck. Killing initiated.");
            foreach (var process in processes)
            {
                try
                {
                    process.Refresh();
                    if (!process.HasExited)
                        process.Kill();
                }
                catch (Exception ex)
                {
                    Log(TraceLevel.Warning, " Kill failed: " + ex.Message);
                }
            }

            LogInfo(" Sleep KillTimeout: " + KillTimeout + " ms");
            System.Threading.Thread.Sleep(KillTimeout);
        }

        /// <summary>
        /// Codes treated as a partial shutdown: survivors are killed and the method carries on
        /// instead of failing.
        /// </summary>
        private static bool IsNonFatalError(int hr)
        {
            return hr == ERROR_FAIL_NOACTION_REBOOT || hr == ERROR_FAIL_SHUTDOWN || hr == ERROR_SEM_TIMEOUT || hr == ERROR_CANCELLED;
        }

        #endregion
        // ------------------------------------------------------------
        #region Utilities

        public static Process GetRootExplorerProcess()
        {
            // If restarted as Admin, 'explorer' will be restarted, too.
            // Need to get the root process.
            Process result = null;
            // Picks the earliest-started Explorer. On equal start times the first one enumerated
            // is kept, and with no Explorer the result is null.
            foreach (Process process in EnumExplorerProcesses())
            {
                if (result == null || process.StartTime < result.StartTime)
                    result = process;
            }
            return result;
        }

        public static IEnumerable<Process> EnumExplorerProcesses()
        {
            // If restarted as Admin, 'explorer' will be restarted, too.
            // Need to get the root process.

            string explorerPath = Path.Combine(Environment.GetEnvironmentVariable("windir"), "explorer.exe");

            // Lazy iterator that runs on enumeration. Unlike IsExplorer, MainModule is read
            // without a catch, so its exceptions reach the caller mid-enumeration.
            foreach (Process process in Process.GetProcessesByName("explorer"))
            {
                if (Conversions.EqualsIgnoreCase(process.MainModule.FileName, explorerPath, false))
                    yield return process;
            }
        }

        public static IReadOnlyList<IntPtr> EnumProcessWindows(Process process)
        {
            if (process == null)
                throw new ArgumentNullException(nameof(process));

            List<IntPtr> handles = new List<IntPtr>();
            // EnumWindows calls the lambda synchronously for each top-level window. Returning true
            // continues the enumeration, and windows whose owning process id matches are
            // collected.
            EnumWindows((IntPtr h, IntPtr p) => 
            {
                GetWindowThreadProcessId(h, out int procId);
                if (procId == process.Id)
                    handles.Add(h);

                return true;
            }, IntPtr.Zero);

            return handles;
        }

        /// <summary>
        /// Reads WaitToKillServiceTimeout under HKLM\SYSTEM\CurrentControlSet\Control. ToString
        /// followed by TryParse accepts a string or numeric value. A missing key, a missing value
        /// or non-numeric text all give 0.
        /// </summary>
        public static int GetWaitToKillTimeout()
        {
            using RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control", false);
            if (key != null)
            {
                object value = key.GetValue("WaitToKillServiceTimeout", 0);
                if (value != null && int.TryParse(value.ToString(), out int intValue))
                    return intValue;
            }
            return 0;
        }

        public static IReadOnlyList<Process> GetSharingViolationProcesses(string filePath, Exception error)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            // Looks up lockers only when an exception yielded by
            // Extensions.EnumerateAllExceptions(error) passes IOUtilities.IsSharingViolation.
            // Otherwise it returns an empty array without opening a session.
            if (Extensions.EnumerateAllExceptions(error).Any(e => IOUtilities.IsSharingViolation(e, true)))
            {
                // Uses the static lookup, which does not throw on Restart Manager errors.
                return RestartManager.GetLockingProcesses(filePath);
            }
            else
            {
                return Array.Empty<Process>();
            }
        }

        #endregion
    }
}
