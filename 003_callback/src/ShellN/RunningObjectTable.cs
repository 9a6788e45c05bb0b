using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace ShellN
{
    /// <summary>
    /// Reads the COM running object table, where each ZenteVan process publishes its public objects
    /// under item monikers named "!ZenteVan:{folder id}:{process id}[:{postfix}]".
    /// </summary>
    internal static class RunningObjectTable
    {
        [DllImport("ole32.dll")]
        private static extern int GetRunningObjectTable(int reserved, out IRunningObjectTable table);

        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(int reserved, out IBindCtx context);

        [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
        private static extern int CreateItemMoniker(string delimiter, string item, out IMoniker moniker);

        /// <summary>
        /// Gets the object registered under the item moniker delimiter + item, or null (when
        /// throwOnError is false) if none is running.
        /// </summary>
        public static object GetObject(string item, string delimiter, bool throwOnError)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));

            try
            {
                Marshal.ThrowExceptionForHR(CreateItemMoniker(delimiter, item, out var moniker));
                Marshal.ThrowExceptionForHR(GetRunningObjectTable(0, out var table));
                Marshal.ThrowExceptionForHR(table.GetObject(moniker, out var obj));
                return obj;
            }
            catch (Exception) when (!throwOnError)
            {
                return null;
            }
        }

        /// <summary>
        /// Lists the ZenteVan public objects currently in the table; entries of other names are
        /// skipped.
        /// </summary>
        public static IEnumerable<PublicObject> EnumerateZenteVanPublicObjects()
        {
            if (GetRunningObjectTable(0, out var table) != 0 || table == null)
                yield break;

            table.EnumRunning(out var monikers);
            if (monikers == null)
                yield break;

            var fetched = new IMoniker[1];
            while (monikers.Next(1, fetched, IntPtr.Zero) == 0)
            {
                string displayName = null;
                try
                {
                    if (CreateBindCtx(0, out var context) == 0)
                        fetched[0].GetDisplayName(context, null, out displayName);
                }
                catch (COMException)
                {
                    // A moniker that cannot give its name is not one of ours.
                }

                var obj = PublicObject.FromDisplayName(displayName);
                if (obj != null)
                    yield return obj;
            }
        }
    }
}
