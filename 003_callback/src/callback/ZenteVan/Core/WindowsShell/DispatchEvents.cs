/*
 * Subscribes to a COM object's outgoing interface and raises each call as a .NET event. The
 * constructor finds the container's connection point for the given interface ID and advises this
 * object as the sink. The source then calls IDispatch.Invoke, which converts the native variant
 * arguments into DispatchEventArgs, raises Event, and writes any Result a handler set back to the
 * caller. ICustomQueryInterface makes the sink answer the event interface ID with its IDispatch.
 * Disposing unadvises and releases the connection point.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

using ShellN;

namespace callback.ZenteVan.Core.WindowsShell
{
    public class DispatchEventArgs : EventArgs
    {
        public DispatchEventArgs(int dispId, params object[] arguments)
        {
            DispId = dispId;
            // A null array becomes empty, so Arguments is never null.
            Arguments = arguments ?? Array.Empty<object>();
        }

        public int DispId { get; }

        public object[] Arguments { get; }

        public object Result { get; set; }

        public override string ToString()
        {
            var sb = $"{DispId}";
            if (Arguments != null && Arguments.Length > 0)
            {
                sb += " " + string.Join(" | ", Arguments);
            }
            return sb;
        }
    }
    public class DispatchEvents : IDisposable, IDispatch, ICustomQueryInterface
    {
        #region Construction
        /// <summary>
        /// QueryInterface for this IID is refused outright instead of being left to default
        /// handling.
        /// </summary>
        private static Guid IID_IManagedObject = new Guid("{C3FCC19E-A970-11D2-8B5A-00A0C9B7C9C4}");
        public event EventHandler<DispatchEventArgs> Event;
        private bool _disposedValue;
        private IConnectionPoint _connection;
        private int _cookie;
        private Guid _iid;

        public DispatchEvents(Guid interfaceId, object container)
        {
            if (container == null)
                throw new ArgumentNullException(nameof(container));
            var containerInterface = container as IConnectionPointContainer;
            // A container without IConnectionPointContainer throws ArgumentException.
            if (!(container is IConnectionPointContainer))
                throw new ArgumentException(null, nameof(container));
            _iid = interfaceId;
            containerInterface.FindConnectionPoint(ref _iid, out _connection);
            // Without a connection point nothing is advised, and Event never fires.
            if (_connection != null)
            {
                // The cookie identifies this subscription and is needed later to Unadvise.
                _connection.Advise(this, out _cookie);
            }
        }
        public Guid InterfaceId => _iid;
        #endregion

        protected virtual void OnEvent(object sender, DispatchEventArgs e)
        {
            Event?.Invoke(this, e);
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Exchanging the field for null means only one caller gets the connection to
                // unadvise and release.
                var conn = Interlocked.Exchange(ref _connection, null);
                if (conn != null)
                {
                    conn.Unadvise(_cookie);
                    _cookie = 0;
                    Marshal.ReleaseComObject(conn);
                }
                _disposedValue = true;
            }
        }
        ~DispatchEvents()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        #region ICustomQueryInterface
        CustomQueryInterfaceResult ICustomQueryInterface.GetInterface(ref Guid iid, out IntPtr ppv)
        {
            // Both IDispatch and the event interface are served by the same IDispatch
            // implementation; Ignore keeps that call from re-entering this method.
            if (iid == typeof(IDispatch).GUID || iid == _iid)
            {
                ppv = Marshal.GetComInterfaceForObject(this, typeof(IDispatch), CustomQueryInterfaceMode.Ignore);
                return CustomQueryInterfaceResult.Handled;
            }
            ppv = IntPtr.Zero;
            if (iid == IID_IManagedObject)
                return CustomQueryInterfaceResult.Failed;
            return CustomQueryInterfaceResult.NotHandled;
        }
        #endregion
        #region IDispatch
        HRESULT IDispatch.Invoke(
            int dispIdMember, Guid riid, int lcid,
            INVOKEKIND wFlags,
            ref DISPPARAMS pDispParams,
            IntPtr pvarResult,
            IntPtr pExcepInfo,
            IntPtr puArgErr)
        {
            // IDispatch passes arguments in reverse order, so Arguments[0] is the call's last
            // parameter; with no arguments, the array is empty.
            var arguments = pDispParams.cArgs > 0
                ? Marshal.GetObjectsForNativeVariants(pDispParams.rgvarg, pDispParams.cArgs)
                : null;
            var evt = new DispatchEventArgs(dispIdMember, arguments);
            OnEvent(this, evt);
            var res = evt.Result;
            // A zero pvarResult means the caller wants no return value.
            if (pvarResult != IntPtr.Zero)
            {
                Marshal.GetNativeVariantForObject(res, pvarResult);
            }
            return HRESULT.S_OK;
        }

        /// <summary>
        /// Names are not resolved, so sources must call by DISPID.
        /// </summary>
        HRESULT IDispatch.GetIDsOfNames(Guid riid, string[] names, int cNames, int lcid, int[] rgDispId)
            => HRESULT.E_NOTIMPL;

        HRESULT IDispatch.GetTypeInfo(int iTInfo, int lcid, out ITypeInfo ppTInfo)
        {
            ppTInfo = null;
            return HRESULT.E_NOTIMPL;
        }

        HRESULT IDispatch.GetTypeInfoCount(out int pctinfo)
        {
            pctinfo = 0;
            return HRESULT.S_OK;
        }
        #endregion
    }
}
