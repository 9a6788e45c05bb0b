/*
 * Keeps a process-wide registry that maps numeric handles to live objects, so that an object can
 * be named across a process boundary by a number alone. A handle is the triple of kind, number and
 * owning process id. The static _objects dictionary maps that triple to the object, and
 * _nativeCookies maps a bare number back to its full handle. Create overloads mint numbers locally
 * for objects this process hands out, Associate methods record numbers supplied by another process
 * together with that process's id, and the Get methods rebuild the triple to look the object up.
 * Scavenge prunes stale entries, and Remove disposes whatever it takes out.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using callback.ZenteVan.Core.Client;
using callback.ZenteVan.Core.Utilities;

namespace callback.ZenteVan.Core.Ipc
{
    /// <summary>
    /// Equality and hashing use only kind, number and process id and ignore the creation time, so a
    /// handle rebuilt from its parts finds the entry stored under the original.
    /// </summary>
    internal struct IpcCookie : IEquatable<IpcCookie>, IIpcDictionaryConvertible
    {
        /// <summary>
        /// Read once in the static constructor; minted handles and lookups for locally created
        /// kinds use it as their process id.
        /// </summary>
        private static readonly int _currentProcessId;

        private long _value;
        private int _processId;
        private IpcCookieType _type;
        /// <summary>
        /// Set to UTC now at construction, and Scavenge compares it with maxDelta; a handle rebuilt
        /// by a Get method gets a fresh time, but the dictionary key keeps the time stored by Add.
        /// </summary>
        private readonly DateTime _creationTime;

        static IpcCookie()
        {
            _currentProcessId = Process.GetCurrentProcess().Id;
        }

        public static int CurrentProcessId
        {
            get { return _currentProcessId; }
        }

        /// <summary>
        /// Owns the registered objects: Add refuses a duplicate key, and Remove disposes the value
        /// it takes out.
        /// </summary>
        private static readonly ConcurrentDictionary<IpcCookie, object> _objects = new ConcurrentDictionary<IpcCookie, object>();
        /// <summary>
        /// Keyed by the bare number only, so two associations with the same number but a different
        /// kind or process leave just the later handle here, because the indexer overwrites.
        /// </summary>
        private static readonly ConcurrentDictionary<long, IpcCookie> _nativeCookies = new ConcurrentDictionary<long, IpcCookie>();
        /// <summary>
        /// Starts at 1 and is incremented before each use, so the first minted number is 2;
        /// Interlocked keeps numbers unique across threads.
        /// </summary>
        private static long _counter = 1;

        private IpcCookie(IpcCookieType type, long value, int processId)
        {
            _creationTime = DateTime.UtcNow;
            _type = type;
            _value = value;
            _processId = processId;
        }

        public long Value
        {
            get { return _value; }
        }

        public int ProcessId
        {
            get { return _processId; }
        }

        public DateTime CreationTime
        {
            get { return _creationTime; }
        }

        public IpcCookieType Type
        {
            get { return _type; }
        }

        #region statics

        public static int Count { get { return _objects.Count; } }
        public static int NativeCookiesCount { get { return _nativeCookies.Count; } }

        private static IpcCookie Create(IpcCookieType type)
        {
            long value = Interlocked.Increment(ref _counter);
            var ret = new IpcCookie(type, value, _currentProcessId);
            return ret;
        }
        #endregion

        #region on-demand data object

        /// <summary>
        /// Each Create overload mints a fresh number for this process, registers the object under
        /// it, and returns the handle whose Value can be passed on.
        /// </summary>
        public static IpcCookie Create(OnDemandDataObject value)
        {
            var ret = Create(IpcCookieType.OnDemandDataObject);
            Add(ret, value);
            return ret;
        }

        public static IpcCookie Create(ShellFolderServer.CompositeMenu value)
        {
            var ret = Create(IpcCookieType.ShellMenu);
            Add(ret, value);
            return ret;
        }

        public static IpcCookie Create(IpcStream value)
        {
            var ret = Create(IpcCookieType.IpcStream);
            Add(ret, value);
            return ret;
        }

        /// <summary>
        /// Lookups for locally minted kinds assume the current process id, so a number is matched
        /// only against handles this process created.
        /// </summary>
        public static OnDemandDataObject GetOnDemandDataObject(long cookie, bool allowDefault)
        {
            return Get<OnDemandDataObject>(new IpcCookie(IpcCookieType.OnDemandDataObject, cookie, _currentProcessId), allowDefault);
        }

        public static IpcStream GetIpcStream(long cookie, bool allowDefault)
        {
            return Get<IpcStream>(new IpcCookie(IpcCookieType.IpcStream, cookie, _currentProcessId), allowDefault);
        }

        public static ShellFolderServer.CompositeMenu GetCompositeMenu(long cookie, bool allowDefault)
        {
            return Get<ShellFolderServer.CompositeMenu>(new IpcCookie(IpcCookieType.ShellMenu, cookie, _currentProcessId), allowDefault);
        }

        #endregion

        #region native cookie association

        /// <summary>
        /// Records an object under a number chosen by another process. If the same kind, number and
        /// process id is already registered, Add throws InvalidOperationException, after the
        /// _nativeCookies entry has already been overwritten.
        /// </summary>
        public static void AssociateShellContent(long nativeCookie, int processId, ShellContent value)
        {
            var cookie = new IpcCookie(IpcCookieType.ShellContent, nativeCookie, processId);
            _nativeCookies[nativeCookie] = cookie;
            Add(cookie, value);
        }

        public static void AssociateExplorerCommand(long nativeCookie, int processId, ExplorerCommand value)
        {
            var cookie = new IpcCookie(IpcCookieType.ExplorerCommand, nativeCookie, processId);
            _nativeCookies[nativeCookie] = cookie;
            Add(cookie, value);
        }

        public static void AssociatePropertyStore(long nativeCookie, int processId, PropertyStore value)
        {
            var cookie = new IpcCookie(IpcCookieType.PropertyStore, nativeCookie, processId);
            _nativeCookies[nativeCookie] = cookie;
            Add(cookie, value);
        }

        public static void AssociateShellItemEnumerator(long nativeCookie, int processId, IEnumerator<ShellItem> value)
        {
            var cookie = new IpcCookie(IpcCookieType.ShellItemIEnumerator, nativeCookie, processId);
            _nativeCookies[nativeCookie] = cookie;
            Add(cookie, value);
        }

        public static void AssociateShellItemList(long nativeCookie, int processId, List<ShellItem> value)
        {
            var cookie = new IpcCookie(IpcCookieType.ShellItemList, nativeCookie, processId);
            _nativeCookies[nativeCookie] = cookie;
            Add(cookie, value);

            // Each new item list starts a background sweep that removes item lists older than the
            // proxy's cached duration, and entries of any kind whose owner process has exited.
            ScavengeAsync(IpcCookieType.ShellItemList, NativeProxy.Default.CachedPidlDuration);
        }

        public static void AssociatePIDLList(long nativeCookie, int processId, List<ShellItemIdList> value)
        {
            var cookie = new IpcCookie(IpcCookieType.PIDLList, nativeCookie, processId);
            _nativeCookies[nativeCookie] = cookie;
            Add(cookie, value);

            ScavengeAsync(IpcCookieType.PIDLList, NativeProxy.Default.CachedPidlDuration);
        }

        /// <summary>
        /// Runs Scavenge on the thread pool and returns without waiting for it.
        /// </summary>
        static void ScavengeAsync(IpcCookieType? filterType, TimeSpan maxDelta)
        {
            Task.Run(() =>
            {
                Scavenge(filterType, maxDelta);
            });
        }

        /// <summary>
        /// Works on snapshots of both dictionaries, so entries added during the sweep wait for a
        /// later pass. A handle whose owner process has exited is removed whatever its kind.
        /// Otherwise it is removed only if it matches filterType (null matches every kind) and is
        /// older than maxDelta. Example: with maxDelta of 30 seconds, a live process's PIDLList
        /// entry created 45 seconds ago is removed, and one created 10 seconds ago stays.
        /// </summary>
        public static void Scavenge(IpcCookieType? filterType, TimeSpan maxDelta)
        {
            // Caches one liveness check per process id, so a process owning many entries is looked
            // up once per sweep.
            var aliveCache = new Dictionary<int, bool>();

            var allObjects = _objects.ToArray();
            var allNativeCookies = _nativeCookies.ToArray();

            foreach (var kvp in allObjects)
            {
                var cookie = kvp.Key;
                Action remove = () =>
                {
                    // Native numbers are cleared only when this call actually removed the object,
                    // using the snapshot to find every number that pointed at it.
                    if (Remove(cookie))
                    {
                        foreach (var nc in allNativeCookies)
                            if (nc.Value == cookie)
                            {
                                IpcCookie dummy;
                                _nativeCookies.TryRemove(nc.Key, out dummy);
                            }
                    }
                };

                var processId = cookie.ProcessId;
                bool isAlive;
                if (!aliveCache.TryGetValue(processId, out isAlive))
                {
                    Process p = null; 
                    try
                    {
                        // GetProcessById throws when no process has that id; the empty catch
                        // leaves p null, which marks the owner as exited.
                        p = Process.GetProcessById(processId);
                    }
                    catch { }
                    isAlive = p != null;
                    aliveCache[processId] = isAlive;
                }

                if (!isAlive)
                {
                    remove();
                }
                else if (!filterType.HasValue || filterType.Value == cookie.Type)
                {
                    if (DateTime.UtcNow - cookie._creationTime > maxDelta)
                    {
                        remove();
                    }
                }
            }

            // The second pass drops native numbers whose target handle is no longer registered,
            // including ones removed by other callers.
            foreach (var kvp in allNativeCookies)
            {
                if (!_objects.ContainsKey(kvp.Value))
                {
                    IpcCookie dummy;
                    _nativeCookies.TryRemove(kvp.Key, out dummy);
                }
            }
        }

        public static PropertyStore GetPropertyStore(long nativeCookie, int processId, bool allowDefault = true)
        {
            return Get<PropertyStore>(new IpcCookie(IpcCookieType.PropertyStore, nativeCookie, processId), allowDefault);
        }

        public static ExplorerCommand GetShellCommand(long nativeCookie, int processId, bool allowDefault)
        {
            return Get<ExplorerCommand>(new IpcCookie(IpcCookieType.ExplorerCommand, nativeCookie, processId), allowDefault);
        }

        public static ShellContent GetShellContent(long nativeCookie, int processId, bool allowDefault)
        {
            return Get<ShellContent>(new IpcCookie(IpcCookieType.ShellContent, nativeCookie, processId), allowDefault);
        }

        public static IEnumerator<ShellItem> GetShellItemIEnumerator(long nativeCookie, int processId, bool allowDefault = true)
        {
            return Get<IEnumerator<ShellItem>>(new IpcCookie(IpcCookieType.ShellItemIEnumerator, nativeCookie, processId), allowDefault);
        }

        public static List<ShellItem> GetShellItemList(long nativeCookie, int processId, bool allowDefault = true)
        {
            return Get<List<ShellItem>>(new IpcCookie(IpcCookieType.ShellItemList, nativeCookie, processId), allowDefault);
        }

        public static List<ShellItemIdList> GetPIDLList(long nativeCookie, int processId, bool allowDefault)
        {
            return Get<List<ShellItemIdList>>(new IpcCookie(IpcCookieType.PIDLList, nativeCookie, processId), allowDefault);
        }
        #endregion

        /// <summary>
        /// A duplicate key throws InvalidOperationException instead of replacing the stored object.
        /// </summary>
        private static void Add(IpcCookie cookie, object value)
        {
            if (!_objects.TryAdd(cookie, value))
                throw new InvalidOperationException();
        }

        /// <summary>
        /// A missing key returns defaultValue. With allowDefault true, a stored null or an object
        /// not assignable to T returns default(T). With allowDefault false, the value is cast
        /// directly, so an object of another type throws InvalidCastException.
        /// </summary>
        private static T Get<T>(IpcCookie cookie, bool allowDefault, T defaultValue = default(T))
        {
            object value;
            if (!_objects.TryGetValue(cookie, out value))
            {
                return defaultValue;
            }
            
            if (allowDefault)
            {
                if (value == null)
                {
                    return default(T);
                }
                if (!typeof(T).IsAssignableFrom(value.GetType()))
                {
                    return default(T);
                }
            }

            return (T)value;
        }

        /// <summary>
        /// Tries every defined kind with both the given process id and the current one, because the
        /// number may have been associated from another process or minted here. Returns how many
        /// entries were removed, for example 1 when only a PropertyStore was registered under that
        /// number. Stops early once both dictionaries are empty.
        /// </summary>
        public static int RemoveNative(long cookie, int processId)
        {
            int ret = 0;
            foreach (IpcCookieType t in Enum.GetValues(typeof(IpcCookieType)))
            {
                if (_objects.Count == 0 && _nativeCookies.Count == 0)
                    return ret;

                object value;
                if (Remove(new IpcCookie(t, cookie, processId), out value))
                {
                    ret++;
                }
                if (Remove(new IpcCookie(t, cookie, _currentProcessId), out value))
                {
                    ret++;
                }
            }
            return ret;
        }

        public static bool Remove(IpcCookie cookie)
        {
            object value;
            return Remove(cookie, out value);
        }

        /// <summary>
        /// Clears the native entry keyed by this handle's number, then removes the object and
        /// disposes it if it implements IDisposable, ignoring any exception from Dispose. When
        /// nothing was removed, value is null and nothing is disposed.
        /// </summary>
        public static bool Remove(IpcCookie cookie, out object value)
        {
            IpcCookie dummy;
            _nativeCookies.TryRemove(cookie.Value, out dummy);
            var ret = _objects.TryRemove(cookie, out value);

            var disposable = value as IDisposable;
            if (disposable != null)
            {
                try
                {
                    disposable.Dispose();
                }
                catch
                {
                }
            }
            return ret;
        }

        /// <summary>
        /// The menu receives its handle before registration, so it already holds it by the time
        /// another thread can find it in the dictionary.
        /// </summary>
        public static IpcCookie AssociateShellMenu(ShellMenu value)
        {
            var ret = Create(IpcCookieType.ShellMenu);
            value._cookie = ret;
            Add(ret, value);
            return ret;
        }

        public static ShellMenu GetShellMenu(long nativeCookie, bool allowDefault)
        {
            return Get<ShellMenu>(new IpcCookie(IpcCookieType.ShellMenu, nativeCookie, _currentProcessId), allowDefault);
        }

        public override string ToString()
        {
            // The time shown is the local time at formatting, not the creation time.
            return _type.ToString() + " (pid:" + _processId.ToString() + ") " + _value.ToHex() + " " + DateTime.Now.TimeOfDay.ToString();
        }

        public override int GetHashCode()
        {
            // XORs the same three fields that Equals compares, which keeps hashing consistent with
            // equality for dictionary keys.
            return _type.GetHashCode() ^ _processId ^ unchecked(_value.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            if (obj is IpcCookie)
            {
                var other = (IpcCookie)obj;
                if (other._type == _type && other._value == _value)
                {
                    return other._processId == _processId;
                }
            }
            return false;
        }

        public bool Equals(IpcCookie other)
        {
            return other._type == _type && other._value == _value && other._processId == _processId;
        }

        object IIpcDictionaryConvertible.Convert()
        {
            // Only the number is converted; kind and process id are dropped, which matches how the
            // Get methods rebuild a handle from a number plus a kind and process id.
            return _value;
        }

        public static bool operator ==(IpcCookie left, IpcCookie right)
        {
            return left._type == right._type && left._value == right._value && left._processId == right._processId;
        }

        public static bool operator !=(IpcCookie left, IpcCookie right)
        {
            return left._type != right._type || left._value != right._value || left._processId != right._processId;
        }
    }
}
