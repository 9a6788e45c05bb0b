/*
 * P/Invoke declaration for the Windows App Runtime export that ensures the runtime is loaded; the
 * HRESULT comes back as a plain int.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    internal static class NativeMethods
    {
        // Bootstrap;
        // HRESULT MDD_BOOTSTRAP_DLL_NAME_API WindowsAppRuntime_EnsureIsLoaded()
        [DllImport("Microsoft.WindowsAppRuntime.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        internal static extern int WindowsAppRuntime_EnsureIsLoaded();
    }
}
