/*
 * Base event data for every IPC server request: it records the caller's RPC binding handle,
 * process id and principal name, and the target interface and object ids. It also lets a handler
 * impersonate the calling client. Impersonate and RevertToSelf toggle IsImpersonating, and Dispose
 * or the finalizer reverts any impersonation left active. Each instance is passed to
 * ShellContext.SetContext during construction.
 */
using System;
using System.Diagnostics;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.ComponentModel;
using callback.ZenteVan.Core.WindowsShell;

namespace callback.ZenteVan.Core.Ipc
{
    internal class IpcServerEventArgs : EventArgs, IDisposable
    {
        [DllImport("rpcrt4")]
        private static extern int RpcImpersonateClient(IntPtr BindingHandle);

        [DllImport("rpcrt4")]
        private static extern int RpcRevertToSelfEx(IntPtr BindingHandle);

        /// <summary>
        /// The client Process is looked up only on the first read of ClientProcess, and that result
        /// is cached, even when it is null.
        /// </summary>
        private readonly Lazy<Process> _clientProcess;
        private readonly IntPtr _handle;

        internal IpcServerEventArgs(long contextCookie, IntPtr handle, Guid interfaceId, Guid objectId, int clientProcessId, string clientPrincipalName)
        {
            ContextCookie = contextCookie;
            _handle = handle;
            ClientPrincipalName = clientPrincipalName;
            ClientProcessId = clientProcessId;
            InterfaceId = interfaceId;
            ObjectId = objectId;
            _clientProcess = new Lazy<Process>(LoadProcess);
            // HResult stays at this failure code until a handler assigns a result.
            HResult = unchecked((int)0x80004001); // E_NOTIMPL

            ShellContext.SetContext(this);
        }

        public long ContextCookie { get; }

        public string ClientPrincipalName { get; }

        public Guid ObjectId { get; }

        public Guid InterfaceId { get; }

        public int ClientProcessId { get; }

        public int HResult { get; set; }

        public bool IsImpersonating { get; private set; }

        public Process ClientProcess => _clientProcess.Value;

        public bool IsDisposed { get; private set; }

        public string ClientProcessName
        {
            get
            {
                // For example, with client id 1234 and no matching process, this returns "1234".
                // Because Lazy caches the value, the two ClientProcess reads cause only one
                // lookup.
                return (ClientProcess != null ? ClientProcess.ProcessName : ClientProcessId.ToString());
            }
        }

        private Process LoadProcess()
        {
            try
            {
                // GetProcessById throws when no process has that id, for instance after the client
                // has exited; any such exception becomes null.
                return Process.GetProcessById(ClientProcessId);
            }
            catch
            {
                return null;
            }
        }

        public int Impersonate(bool throwOnError = false)
        {
            // A repeated call while already impersonating returns 0 without calling RPC again.
            if (IsImpersonating)
            {
                return 0;
            }

            int result = RpcImpersonateClient(_handle);
            if (result != 0)
            {
                if (throwOnError)
                {
                    throw new Win32Exception(result);
                }
                // Without throwOnError, the nonzero RPC status is returned and IsImpersonating
                // stays false.
                return result;
            }
            IsImpersonating = true;
            return 0;
        }

        public void RevertToSelf()
        {
            if (!IsImpersonating)
            {
                return;
            }

            // A failed revert throws and leaves IsImpersonating true.
            int result = RpcRevertToSelfEx(_handle);
            if (result != 0)
            {
                throw new Win32Exception(result);
            }
            IsImpersonating = false;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                RevertToSelf();
                IsDisposed = true;
            }
        }

        ~IpcServerEventArgs()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
