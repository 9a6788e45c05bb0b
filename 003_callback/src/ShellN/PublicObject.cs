/*
 * Identifies an object that another process has published under a display name of the form
 * "!ZenteVan:<guid>:<pid>[:<suffix>]". FromDisplayName parses that form into folder id, process id
 * and optional suffix. GetObject rebuilds a name from those parts, finds the registered object in
 * the running object table, and asks it, as an IServiceProvider, for an interface.
 */
using System;
using System.Diagnostics;
using callback.ZenteVan.Core;

namespace ShellN
{
    internal class PublicObject
    {
        private const string _prefix = "!ZenteVan:";

        public PublicObject(int processId, Guid folderId, string postfix)
        {
            ProcessId = processId;
            FolderId = folderId;
            Postfix = postfix;
            // The process is loaded only when Process is first read.
            _process = new Lazy<Process>(() => ShellContext.LoadProcess(ProcessId));
        }

        public int ProcessId { get; }
        public Guid FolderId { get; }
        public string Postfix { get; }

        public Process Process => _process.Value;
        private readonly Lazy<Process> _process;

        public static PublicObject FromDisplayName(string displayName)
        {
            if (displayName == null) return null;
            if (!displayName.StartsWith(_prefix, StringComparison.Ordinal)) return null;
            // The split stops at three parts so the suffix may itself contain ':'. For example,
            // "!ZenteVan:<guid>:1234:a:b" gives "<guid>", "1234" and "a:b". An empty trailing
            // suffix is dropped and becomes null.
            var triple = displayName.Substring(_prefix.Length).Split(new[] { ':' }, 3, StringSplitOptions.RemoveEmptyEntries);
            // Both the GUID and the process id are required. A missing suffix is allowed.
            if (triple.Length < 2) return null;
            if (!Guid.TryParse(triple[0], out Guid folderId)) return null;
            if (!int.TryParse(triple[1], out int processId)) return null;
            return new PublicObject(processId, folderId, triple.Length > 2 ? triple[2] : null);
        }

        private IServiceProvider GetServiceProvider(bool throwOnError = true)
        {
            // The GUID is always written in braced "B" form, whatever form the display name used.
            // The leading "!" is passed separately to GetObject.
            string lookup = "ZenteVan:"+FolderId.ToString("B")+":"+ProcessId.ToString();
            if (Postfix != null) lookup += ":"+Postfix;
            object obj = RunningObjectTable.GetObject(lookup, "!", throwOnError);
            if (obj == null) return null;
            // With throwOnError the cast throws if the object is not an IServiceProvider.
            // Otherwise as returns null.
            if (throwOnError) return (IServiceProvider)obj;
            return obj as IServiceProvider;
        }

        public object GetObject(Guid iid, bool throwOnError = true)
        {
            var provider = GetServiceProvider(throwOnError);
            if (provider == null) return null;
            // The same GUID serves as both the service id and the interface id.
            provider.QueryService(iid, iid, out object ppvObject).ThrowOnError(throwOnError);
            return ppvObject;
        }

        public T GetObject<T>(bool throwOnError = true) where T : class
        {
            var obj = GetObject(typeof(T).GUID, throwOnError);
            if (obj == null) return null;
            if (throwOnError) return (T)obj;
            return obj as T;
        }

        public override string ToString()
        {
            // The result is pid:guid[:suffix] with the GUID in default form. This is not the
            // display-name format that FromDisplayName parses.
            string val = ProcessId.ToString()+":"+FolderId.ToString();
            if (Postfix != null) val += ":"+Postfix;
            return val;
        }
    }
}
