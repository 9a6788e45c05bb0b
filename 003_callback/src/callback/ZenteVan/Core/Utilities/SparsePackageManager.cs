/*
 * Registers and removes a sparse MSIX package for the running executable by driving the Windows
 * Runtime PackageManager entirely through reflection over Microsoft.Windows.SDK.NET.dll. LoadTypes
 * fills a set of static type, property and method handles once, and every public operation calls
 * it before use. Register and remove start an asynchronous deployment operation, attach a
 * completed handler that sets the shared static completedEvent, then block on that event and turn
 * an Error status into a ZenteVanCoreException. Because completedEvent and the reflection handles
 * are static, all instances and callers share them, and each operation resets the event before
 * starting. Version and package-identity checks go through native calls to RtlGetVersion and
 * GetCurrentPackageFullName.
 */
using System.Text;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;

namespace callback.ZenteVan.Core.Utilities;

/// <summary>
/// Utility functions for registering sparse packages.
/// </summary>
public class SparsePackageManager {
    /// <summary>
    /// Sequential Unicode layout so RtlGetVersion can fill it directly; callers must set
    /// OSVersionInfoSize to Marshal.SizeOf of this struct before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct OSVERSIONINFOEX {
        internal int OSVersionInfoSize;
        internal int MajorVersion;
        internal int MinorVersion;
        internal int BuildNumber;
        internal int PlatformId;

        /// <summary>
        /// Fixed inline buffer of 128 UTF-16 characters, so the struct has a constant marshalled
        /// size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        internal string CSDVersion;

        internal UInt16 ServicePackMajor;
        internal UInt16 ServicePackMinor;
        internal Int16 SuiteMask;
        internal Byte ProductType;
        internal Byte Reserved;
    }

    [DllImport("ntdll.dll", SetLastError = false, CharSet = CharSet.Unicode)]
    [SecurityCritical]
    internal static extern Int32 RtlGetVersion(ref OSVERSIONINFOEX versionInfo);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern IntPtr GetCurrentProcess();

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    static extern bool IsWow64Process2(IntPtr hProcess, out UInt16 pProcessMachine, out UInt16 pNativeMachine);

    /// <summary>
    /// Set only after every lookup in LoadTypes succeeds, so a failed load leaves it false and the
    /// next call retries from the start.
    /// </summary>
    internal static bool typesLoaded = false;
    /// <summary>
    /// Shared across register and remove; signalled by HandleCompleted and waited on by the thread
    /// that started the deployment operation.
    /// </summary>
    internal static ManualResetEvent completedEvent = new ManualResetEvent(false);

    internal static Assembly? applicationModelAssembly;
    internal static Assembly? foundationAssembly;
    internal static Assembly? managementDeploymentAssembly;
    internal static Type? addPackageOptionsType;
    internal static PropertyInfo? externalLocationUriProprty;
    internal static Type? packageManagerType;
    internal static MethodInfo? addPackageByUriAsyncMethod;
    internal static MethodInfo? findPackagesForUserMethod;
    internal static MethodInfo? removePackageAsyncMethod;
    internal static Type? packageType;
    internal static PropertyInfo? idProprty;
    internal static Type? packageIdType;
    internal static PropertyInfo? nameProprty;
    internal static PropertyInfo? fullNameProprty;
    internal static Type? deploymentResultType;
    internal static PropertyInfo? errorTextProperty;
    internal static Type? deploymentProgressType;
    internal static Type? asyncOperationWithProgressTemplate;
    internal static Type? asyncOperationWithProgressType;
    internal static PropertyInfo? completedProperty;
    internal static MethodInfo? getResultsMethod;
    internal static Type? asyncInfoType;
    internal static PropertyInfo? errorCodeProperty;
    internal static PropertyInfo? statusProperty;
    internal static Type? completedHandlerTemplate;
    internal static Type? completedHandlerType;
    internal static Type? asyncStatusType;
    internal static Type? thisType;
    internal static MethodInfo? completedHandlerTemplateMethod;
    internal static MethodInfo? completedHandlerMethod;
    internal static Delegate? completedHandlerDelegate;

    /// <summary>
    /// With no parameter types, Type.GetMethod matches by name alone and throws
    /// AmbiguousMatchException on overloaded names, so overloaded methods must be looked up with an
    /// explicit signature. A missing method raises ZenteVanCoreException instead of returning null.
    /// </summary>
    internal static MethodInfo GetMethod(Type type, string name, Type[]? types = null) {
        MethodInfo? m;
        if (types == null) {
            m = type.GetMethod(name);
        }
        else {
            m = type.GetMethod(name, types);
        }

        if (m == null) {
            throw new ZenteVanCoreException($"Method \"{name}\" not found in class \"{type.FullName}\"");
        }

        return m;
    }

    /// <summary>
    /// Same lookup-or-throw contract as GetMethod, for public properties.
    /// </summary>
    internal static PropertyInfo GetProperty(Type type, string name) {
        PropertyInfo? p = type.GetProperty(name);

        if (p == null) {
            throw new ZenteVanCoreException($"Prperty \"{name}\" not found in class \"{type.FullName}\"");
        }

        return p;
    }

    internal static void LoadTypes() {
        if (!typesLoaded) {
            // Management.Deployment, Foundation and ApplicationModel types all come from this
            // single projection assembly loaded from the application's base directory, so the
            // three assembly fields hold the same reference.
            var assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, "Microsoft.Windows.SDK.NET.dll"));
            managementDeploymentAssembly = assembly;
            foundationAssembly = assembly;
            applicationModelAssembly = assembly;

            // Passing true to GetType makes a missing type throw instead of returning null, which
            // is why the null-forgiving operator is enough here.
            addPackageOptionsType = managementDeploymentAssembly.GetType("Windows.Management.Deployment.AddPackageOptions", true)!;
            externalLocationUriProprty = GetProperty(addPackageOptionsType, "ExternalLocationUri");

            packageManagerType = managementDeploymentAssembly.GetType("Windows.Management.Deployment.PackageManager", true)!;
            addPackageByUriAsyncMethod = GetMethod(packageManagerType, "AddPackageByUriAsync");
            // FindPackagesForUser and RemovePackageAsync are overloaded, so the single-string
            // overload is selected explicitly.
            findPackagesForUserMethod = GetMethod(packageManagerType, "FindPackagesForUser", [typeof(string)]);
            removePackageAsyncMethod = GetMethod(packageManagerType, "RemovePackageAsync", [typeof(string)]);

            packageType = applicationModelAssembly.GetType("Windows.ApplicationModel.Package", true)!;
            idProprty = GetProperty(packageType, "Id");
            packageIdType = applicationModelAssembly.GetType("Windows.ApplicationModel.PackageId", true)!;
            nameProprty = GetProperty(packageIdType, "Name");
            fullNameProprty = GetProperty(packageIdType, "FullName");

            deploymentResultType = managementDeploymentAssembly.GetType("Windows.Management.Deployment.DeploymentResult", true)!;
            errorTextProperty = GetProperty(deploymentResultType, "ErrorText");

            deploymentProgressType = managementDeploymentAssembly.GetType("Windows.Management.Deployment.DeploymentProgress", true)!;
            asyncOperationWithProgressTemplate = foundationAssembly.GetType("Windows.Foundation.IAsyncOperationWithProgress`2", true)!;
            // Closes IAsyncOperationWithProgress over DeploymentResult and DeploymentProgress, the
            // operation type AddPackageByUriAsync and RemovePackageAsync return, so Completed and
            // GetResults can be found on it.
            asyncOperationWithProgressType = asyncOperationWithProgressTemplate.MakeGenericType(deploymentResultType, deploymentProgressType);
            completedProperty = GetProperty(asyncOperationWithProgressType, "Completed");
            getResultsMethod = GetMethod(asyncOperationWithProgressType, "GetResults");

            asyncInfoType = foundationAssembly.GetType("Windows.Foundation.IAsyncInfo", true)!;
            errorCodeProperty = GetProperty(asyncInfoType, "ErrorCode");
            statusProperty = GetProperty(asyncInfoType, "Status");

            completedHandlerTemplate = foundationAssembly.GetType("Windows.Foundation.AsyncOperationWithProgressCompletedHandler`2", true)!;
            completedHandlerType = completedHandlerTemplate.MakeGenericType(deploymentResultType, deploymentProgressType);

            asyncStatusType = foundationAssembly.GetType("Windows.Foundation.AsyncStatus", true)!;

            thisType = typeof(SparsePackageManager);
            // Type.GetMethod(name) finds only public methods, which is why HandleCompleted is
            // public.
            completedHandlerTemplateMethod = GetMethod(thisType, "HandleCompleted");
            completedHandlerMethod = completedHandlerTemplateMethod.MakeGenericMethod(asyncOperationWithProgressType, asyncStatusType);
            // Closing the generic HandleCompleted over the operation type and AsyncStatus gives it
            // a signature matching the completed-handler delegate, so CreateDelegate can bind it
            // without a compile-time reference to either type.
            completedHandlerDelegate = completedHandlerMethod.CreateDelegate(completedHandlerType);

            typesLoaded = true;
        }
    }

    /// <summary>
    /// Ignores both arguments; the caller reads Status from the operation itself after the wait
    /// ends.
    /// </summary>
    public static void HandleCompleted<TAsyncOperation, TAsyncStatus>(TAsyncOperation asyncInfo, TAsyncStatus asyncStatus) {
        completedEvent.Set();
    }

    /// <summary>
    /// Probes candidate file names in a fixed order and returns the first that exists. Each
    /// candidate is tried relative to the current directory, then, for a relative name, under
    /// externalLocation. For "app.sparse" on an x64 machine the order is app.sparse, app.x64.msix,
    /// app.sparse.x64.msix, app.msix, app.sparse.msix; for "pkg" without an extension only pkg,
    /// pkg.x64.msix and pkg.msix are tried. Throws ZenteVanCoreException when nothing matches.
    /// </summary>
    internal static string GetSparsePackagePath(string sparsePackageFile, string externalLocation) {
        bool isRooted = Path.IsPathRooted(sparsePackageFile);
        // True when the name has any extension, which enables the ChangeExtension candidates that
        // replace it.
        bool ext = Path.GetExtension(sparsePackageFile).Length > 0;
        string file = sparsePackageFile;
        var fullPath = Path.GetFullPath(file);

        if (File.Exists(fullPath)) {
            return fullPath;
        }

        if (!isRooted) {
            // Maybe the file is under the external location
            fullPath = Path.Combine(externalLocation, file);

            if (File.Exists(fullPath)) {
                return fullPath;
            }
        }

        // Detect the architecture
        var architecture = "";
        // If the native machine matches none of the three values below, architecture stays empty
        // and the architecture-specific candidates become identical to the generic .msix ones.
        ushort processMachine, nativeMachine;

        // Determine if the process is 32-bit or 64-bit
        IsWow64Process2(GetCurrentProcess(), out processMachine, out nativeMachine);

        // Determine what architecture we are running on
        if (nativeMachine == (UInt16)0x014c) // Intel x86 architecture
        {
            architecture = ".x86";
        }
        else if (nativeMachine == (UInt16)0x8664) // Intel x64 architecture
        {
            architecture = ".x64";
        }
        else if (nativeMachine == (UInt16)0xAA64) // ARM64 architecture
        {
            architecture = ".ARM64";
        }

        // First, try to load architecture-specific files, with an extension
        if (ext) {
            // ChangeExtension replaces the existing extension, so "app.sparse" becomes
            // "app.x64.msix".
            file = Path.ChangeExtension(sparsePackageFile, architecture + ".msix");
            fullPath = Path.GetFullPath(file);

            if (File.Exists(fullPath)) {
                return fullPath;
            }

            if (!isRooted) {
                fullPath = Path.Combine(externalLocation, file);

                if (File.Exists(fullPath)) {
                    return fullPath;
                }
            }
        }

        // Next, try to load architecture-specific files, without an extension
        file = sparsePackageFile + architecture + ".msix";
        fullPath = Path.GetFullPath(file);

        if (File.Exists(fullPath)) {
            return fullPath;
        }

        if (!isRooted) {
            fullPath = Path.Combine(externalLocation, file);

            if (File.Exists(fullPath)) {
                return fullPath;
            }
        }

        // Next, try to load unspecified files, with an extension
        if (ext) {
            file = Path.ChangeExtension(sparsePackageFile, ".msix");
            fullPath = Path.GetFullPath(file);

            if (File.Exists(fullPath)) {
                return fullPath;
            }

            if (!isRooted) {
                fullPath = Path.Combine(externalLocation, file);

                if (File.Exists(fullPath)) {
                    return fullPath;
                }
            }
        }

        // Next, try to load unspecified files, without an extension
        file = sparsePackageFile + ".msix";
        fullPath = Path.GetFullPath(file);

        if (File.Exists(fullPath)) {
            return fullPath;
        }

        if (!isRooted) {
            fullPath = Path.Combine(externalLocation, file);

            if (File.Exists(fullPath)) {
                return fullPath;
            }
        }

        throw new ZenteVanCoreException("Unable to locate sparse package \"" + sparsePackageFile + "\"");
    }

    /// <summary>
    /// Returns silently for a null or empty name and on systems before Windows 11 build 22000.
    /// Blocks the calling thread until the deployment operation's completed handler runs.
    /// </summary>
    public static void RegisterSparsePackage(string sparsePackageFile) {
        if (string.IsNullOrEmpty(sparsePackageFile) || !IsWindows11OrHigher()) {
            return;
        }

        // The external location is the folder of the process's main executable; the Uri
        // constructor needs it to be an absolute path.
        var externalLocation = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule!.FileName) ?? string.Empty;
        var fullSparsePackageFile = GetSparsePackagePath(sparsePackageFile, externalLocation);
        var externalLocationUri = new Uri(externalLocation);
        var fullSparsePackageFileUri = new Uri(fullSparsePackageFile);

        LoadTypes();
        // Reset before the operation starts so a signal left by an earlier call cannot end this
        // wait early.
        completedEvent.Reset();

        var packageManager = Activator.CreateInstance(packageManagerType!);
        var options = Activator.CreateInstance(addPackageOptionsType!);

        externalLocationUriProprty!.SetValue(options, externalLocationUri);
        var asyncOperation = addPackageByUriAsyncMethod!.Invoke(packageManager, [fullSparsePackageFileUri, options]);
        // The handler is attached only after the operation has been started, and the wait below
        // depends on it firing.
        completedProperty!.SetValue(asyncOperation, completedHandlerDelegate);

        completedEvent.WaitOne();

        var status = statusProperty!.GetValue(asyncOperation);

        // AsyncStatus is only known through reflection, so both sides are compared as integers
        // against the parsed Error member.
        if ((int)status! == (int)Enum.Parse(asyncStatusType!, "Error")) {
            getResultsMethod!.Invoke(asyncOperation, null);

            // The operation's ErrorCode is read as an Exception and wrapped, keeping it as the
            // inner exception.
            Exception ex = (errorCodeProperty!.GetValue(asyncOperation) as Exception)!;

            throw new ZenteVanCoreException("Error registering sparse package \"" + fullSparsePackageFile + "\": " + ex.Message, ex);
        }
    }

    /// <summary>
    /// Searches the current user's packages (an empty security ID selects the current user) and
    /// starts a removal for every package whose Name matches case-insensitively. asyncOperation
    /// keeps only the last removal started, and only that one gets the handler and is waited on.
    /// With no match, returns without waiting.
    /// </summary>
    public static void RemoveSparsePackage(string sparsePackageName) {
        if (string.IsNullOrEmpty(sparsePackageName)) {
            return;
        }

        LoadTypes();
        completedEvent.Reset();

        var packageManager = Activator.CreateInstance(packageManagerType!);
        object? asyncOperation = null;

        IEnumerable<object> result = (findPackagesForUserMethod!.Invoke(packageManager, [string.Empty])) as IEnumerable<object> ?? [];

        if (result != null) {
            foreach (var package in result) {
                var packageId = idProprty!.GetValue(package);
                string packageFullName;

                if ((nameProprty!.GetValue(packageId) as string)!.Equals(sparsePackageName, StringComparison.OrdinalIgnoreCase)) {
                    packageFullName = (fullNameProprty!.GetValue(packageId) as string)!;
                    asyncOperation = removePackageAsyncMethod!.Invoke(packageManager, [packageFullName]);
                }
            }
        }

        if (asyncOperation != null) {
            completedProperty!.SetValue(asyncOperation, completedHandlerDelegate);

            completedEvent.WaitOne();

            var status = statusProperty!.GetValue(asyncOperation);

            if ((int)status! == (int)Enum.Parse(asyncStatusType!, "Error")) {
                getResultsMethod!.Invoke(asyncOperation, null);

                Exception ex = (errorCodeProperty!.GetValue(asyncOperation) as Exception)!;

                throw new ZenteVanCoreException("Error removing sparse package \"" + sparsePackageName + "\": " + ex.Message, ex);
            }
        }
    }

    /// <summary>
    /// Called with a zero length, so it acts as a query and the return code alone is used.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetCurrentPackageFullName", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
    internal static extern int GetCurrentPackageFullName(ref int packageFullNameLength, ref StringBuilder packageFullName);

    /// <summary>
    /// A failing RtlGetVersion call counts as Windows 7 or lower. Otherwise 6.1 yields true, while
    /// 6.2 and 10.0 yield false.
    /// </summary>
    internal static bool IsWindows7OrLower() {
        OSVERSIONINFOEX info = new() {
            OSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX))
        };

        var result = RtlGetVersion(ref info);

        if (result != 0) {
            return true;
        }

        return info.MajorVersion <= 6 && info.MinorVersion <= 1;
    }

    /// <summary>
    /// A failing RtlGetVersion call or a major version below 10 yields false; on 10.x, build 19045
    /// yields false and build 22631 yields true.
    /// </summary>
    internal static bool IsWindows11OrHigher() {
        OSVERSIONINFOEX info = new() {
            OSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX))
        };

        var result = RtlGetVersion(ref info);
        if (result != 0) {
            return false;
        }

        if (info.MajorVersion < 10) {
            return false;
        }

        return info.BuildNumber >= 22000;
    }

    /// <summary>
    /// Skips the native query on systems that RtlGetVersion reports as 6.1 or lower; any result
    /// other than 15700 counts as running with package identity.
    /// </summary>
    internal static bool IsRunningWithIdentity() {
        if (IsWindows7OrLower()) {
            return false;
        }

        StringBuilder sb = new StringBuilder(1024);
        int length = 0;
        int result = SparsePackageManager.GetCurrentPackageFullName(ref length, ref sb);
        if (result == 15700) // Process is not running with identity.
        {
            return false;
        }

        return true;
    }
}
