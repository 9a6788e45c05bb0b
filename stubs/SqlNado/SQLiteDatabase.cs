// Stands in for the SqlNado package (not served here): the database object SQLiteStateProvider and
// MultiPointSynchronizer use, handing on to Microsoft.Data.Sqlite. Only the members they call.
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Data.Sqlite;
using SQLitePCL;

namespace SqlNado
{
    [Flags]
    public enum SQLiteOpenOptions
    {
        SQLITE_OPEN_READONLY = 0x1,
        SQLITE_OPEN_READWRITE = 0x2,
        SQLITE_OPEN_CREATE = 0x4,
    }

    /// <summary>
    /// Only Deferred is defined in this stub. SQLite also has IMMEDIATE and EXCLUSIVE transactions,
    /// which the real enum offers as Immediate and Exclusive.
    /// </summary>
    public enum SQLiteTransactionType
    {
        Deferred,
    }

    public enum SQLiteSynchronousMode
    {
        Off = 0,
        Normal = 1,
        Full = 2,
        Extra = 3,
    }

    /// <summary>The values sqlite3_threadsafe() returns.</summary>
    public enum SQLiteThreadingMode
    {
        SingleThreaded = 0,
        Serialized = 1,
        MultiThreaded = 2,
    }

    public interface ISQLiteLogger
    {
        void Log(TraceLevel level, object value, [CallerMemberName] string methodName = null);
    }

    public class SQLiteLoadOptions
    {
        public SQLiteLoadOptions(SQLiteDatabase database) => Database = database ?? throw new ArgumentNullException(nameof(database));
        public SQLiteDatabase Database { get; }
        /// <summary>The most rows a load returns.</summary>
        public int Limit { get; set; } = int.MaxValue;
    }

    public class SQLiteSaveOptions
    {
        public SQLiteSaveOptions(SQLiteDatabase database) => Database = database ?? throw new ArgumentNullException(nameof(database));
        public SQLiteDatabase Database { get; }
        /// <summary>The options the object table of a saved object is built with.</summary>
        public SQLiteBuildTableOptions BuildTableOptions { get; set; }
    }

    public class SQLiteBuildTableOptions
    {
        public SQLiteBuildTableOptions(SQLiteDatabase database) => Database = database ?? throw new ArgumentNullException(nameof(database));
        public SQLiteDatabase Database { get; }
        /// <summary>With the type, the key of the built object table in the database's cache.</summary>
        public virtual string CacheKey => null;
    }

    /// <summary>
    /// One connection to one database file. Values travel as parameters; the object tables map
    /// public read/write properties to columns. Calls are serialized on the connection.
    /// </summary>
    public class SQLiteDatabase : IDisposable
    {
        private readonly SqliteConnection _connection;
        private readonly ConcurrentDictionary<(Type, string), SQLiteObjectTable> _objectTables = new ConcurrentDictionary<(Type, string), SQLiteObjectTable>();
        internal readonly object _lock = new object();

        static SQLiteDatabase()
        {
            Batteries_V2.Init();
        }

        public SQLiteDatabase(string filePath, SQLiteOpenOptions options = SQLiteOpenOptions.SQLITE_OPEN_READWRITE | SQLiteOpenOptions.SQLITE_OPEN_CREATE)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            FilePath = Path.GetFullPath(filePath);
            // Only READWRITE and CREATE are read here. Without READWRITE the file opens read-only
            // whatever else is set, and no other flag has any effect. The real class passes the
            // flags on to sqlite3_open_v2.
            var mode = !options.HasFlag(SQLiteOpenOptions.SQLITE_OPEN_READWRITE) ? SqliteOpenMode.ReadOnly
                : options.HasFlag(SQLiteOpenOptions.SQLITE_OPEN_CREATE) ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite;
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = FilePath, Mode = mode, Pooling = false }.ToString());
            Wrap(() => _connection.Open());
        }

        public static string NativeDllPath
        {
            get
            {
                var name = raw.GetNativeLibraryName();
                var file = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? name + ".dll"
                    : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "lib" + name + ".dylib" : "lib" + name + ".so";
                foreach (var path in new[] { Path.Combine(AppContext.BaseDirectory, "runtimes", RuntimeInformation.RuntimeIdentifier, "native", file), Path.Combine(AppContext.BaseDirectory, file) })
                {
                    if (File.Exists(path))
                        return path;
                }
                return name;
            }
        }

        public static bool CanBeThreadSafe => raw.sqlite3_threadsafe() != 0;
        public static SQLiteThreadingMode DefaultThreadingMode => (SQLiteThreadingMode)raw.sqlite3_threadsafe();
        public static bool IsUsingWindowsRuntime => raw.GetNativeLibraryName() == "winsqlite3";

        public string FilePath { get; }
        public ISQLiteLogger Logger { get; set; }

        public IEnumerable<string> CompileOptions => LoadObjects("PRAGMA compile_options").Select(o => (string)o[0]).ToArray();
        public int DataVersion => ExecuteScalar<int>("PRAGMA data_version");
        public bool ReadUncommited => ExecuteScalar<bool>("PRAGMA read_uncommitted");
        public bool AutomaticIndex => ExecuteScalar<bool>("PRAGMA automatic_index");
        public bool CheckpointFullFSync => ExecuteScalar<bool>("PRAGMA checkpoint_fullfsync");
        public bool FullFSync => ExecuteScalar<bool>("PRAGMA fullfsync");
        public int CacheSize => ExecuteScalar<int>("PRAGMA cache_size");
        public int PageSize => ExecuteScalar<int>("PRAGMA page_size");
        public long MemoryMapSize => ExecuteScalar<long>("PRAGMA mmap_size");
        public SQLiteSynchronousMode SynchronousMode => ExecuteScalar<SQLiteSynchronousMode>("PRAGMA synchronous");
        public string JournalMode => ExecuteScalar<string>("PRAGMA journal_mode");
        public string LockingMode => ExecuteScalar<string>("PRAGMA locking_mode");

        /// <summary>How long, in milliseconds, a statement waits on a locked database.</summary>
        public int BusyTimeout
        {
            get => ExecuteScalar<int>("PRAGMA busy_timeout");
            set
            {
                lock (_lock)
                {
                    CheckCode(raw.sqlite3_busy_timeout(_connection.Handle, value), "busy_timeout");
                    // Microsoft.Data.Sqlite retries a busy statement for the command timeout as well.
                    _connection.DefaultTimeout = Math.Max(1, (value + 999) / 1000);
                }
            }
        }

        public IEnumerable<SQLiteTable> Tables => LoadObjects("SELECT name FROM sqlite_master WHERE type='table'").Select(o => new SQLiteTable(this, (string)o[0])).ToArray();

        public void Log(TraceLevel level, object value, [CallerMemberName] string methodName = null) => Logger?.Log(level, value, methodName);

        public virtual SQLiteLoadOptions CreateLoadOptions() => new SQLiteLoadOptions(this);
        public virtual SQLiteSaveOptions CreateSaveOptions() => new SQLiteSaveOptions(this);

        /// <summary>
        /// The object table of a type, built once per type and <see cref="SQLiteBuildTableOptions.CacheKey"/>.
        /// </summary>
        public SQLiteObjectTable GetObjectTable(Type type, SQLiteBuildTableOptions options = null)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            return _objectTables.GetOrAdd((type, options?.CacheKey), _ => CreateObjectTableBuilder(type, options).Build());
        }

        protected virtual SQLiteObjectTableBuilder CreateObjectTableBuilder(Type type, SQLiteBuildTableOptions options) => new SQLiteObjectTableBuilder(this, type, options);

        /// <summary>Creates the type's table, or adds the columns an existing one lacks.</summary>
        public void SynchronizeSchema(Type type, SQLiteSaveOptions options = null) => GetObjectTable(type, options?.BuildTableOptions).SynchronizeSchema();

        /// <summary>Creates the indices the type's columns name, where missing.</summary>
        public void SynchronizeIndices(Type type, SQLiteSaveOptions options = null) => GetObjectTable(type, options?.BuildTableOptions).SynchronizeIndices();

        public bool Save(object obj, SQLiteSaveOptions options = null)
        {
            if (obj == null)
                return false;

            return GetObjectTable(obj.GetType(), options?.BuildTableOptions).Save(obj, options);
        }

        public int Save(IEnumerable enumerable, SQLiteSaveOptions options = null)
        {
            if (enumerable == null)
                return 0;

            var count = 0;
            foreach (var obj in enumerable)
            {
                if (Save(obj, options))
                    count++;
            }
            return count;
        }

        public bool Delete(object obj, SQLiteSaveOptions options = null)
        {
            if (obj == null)
                return false;

            return GetObjectTable(obj.GetType(), options?.BuildTableOptions).Delete(obj);
        }

        public int DeleteAll(string tableName)
        {
            if (tableName == null)
                throw new ArgumentNullException(nameof(tableName));

            return ExecuteNonQuery("DELETE FROM " + SQLiteStatement.EscapeName(tableName));
        }

        public void DeleteTable(string name, bool throwOnError = true)
        {
            if (name == null)
                throw new ArgumentNullException(nameof(name));

            try
            {
                ExecuteNonQuery("DROP TABLE IF EXISTS " + SQLiteStatement.EscapeName(name));
            }
            catch (SQLiteException) when (!throwOnError)
            {
            }
        }

        public IEnumerable<object> LoadAll(Type type) => Load(type, "SELECT * FROM " + SQLiteStatement.EscapeName(GetObjectTable(type).Name));

        public IEnumerable<T> Load<T>(string sql, params object[] args) => Load(typeof(T), sql, null, args).Cast<T>();
        public IEnumerable<T> Load<T>(string sql, SQLiteLoadOptions options, params object[] args) => Load(typeof(T), sql, options, args).Cast<T>();
        public IEnumerable<object> Load(Type type, string sql, params object[] args) => Load(type, sql, null, args);

        /// <summary>Each row as an object of the type, its columns set on the properties of the same name.</summary>
        public IEnumerable<object> Load(Type type, string sql, SQLiteLoadOptions options, params object[] args)
        {
            if (type == null)
                throw new ArgumentNullException(nameof(type));

            var table = GetObjectTable(type);
            var count = 0;
            foreach (var row in LoadRows(sql, args))
            {
                if (count++ >= (options?.Limit ?? int.MaxValue))
                    yield break;
                yield return table.Load(type, row);
            }
        }

        public IEnumerable<object[]> LoadObjects(string sql, params object[] args) => Query(sql, args, r =>
        {
            var values = new object[r.FieldCount];
            for (var i = 0; i < values.Length; i++)
                values[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            return values;
        });

        /// <summary>Each row as its column names and values.</summary>
        public IEnumerable<IReadOnlyDictionary<string, object>> LoadRows(string sql, params object[] args) => Query(sql, args, r =>
        {
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < r.FieldCount; i++)
                row[r.GetName(i)] = r.IsDBNull(i) ? null : r.GetValue(i);
            return (IReadOnlyDictionary<string, object>)row;
        });

        public int ExecuteNonQuery(string sql, params object[] args)
        {
            lock (_lock)
            {
                return Wrap(() =>
                {
                    using var command = CreateCommand(sql, args);
                    return command.ExecuteNonQuery();
                }, sql);
            }
        }

        /// <summary>The handler sees each error; one it leaves unhandled is thrown.</summary>
        public int ExecuteNonQuery(string sql, Func<SQLiteError, SQLiteOnErrorAction> errorHandler, params object[] args)
        {
            try
            {
                return ExecuteNonQuery(sql, args);
            }
            catch (SQLiteException e)
            {
                if (errorHandler == null || errorHandler(new SQLiteError(sql, e.Code, e.Message)) == SQLiteOnErrorAction.Unhandled)
                    throw;
                return 0;
            }
        }

        public object ExecuteScalar(string sql, params object[] args)
        {
            lock (_lock)
            {
                return Wrap(() =>
                {
                    using var command = CreateCommand(sql, args);
                    var value = command.ExecuteScalar();
                    return value is DBNull ? null : value;
                }, sql);
            }
        }

        /// <summary>The first column of the first row, converted; the type's default without a row.</summary>
        public T ExecuteScalar<T>(string sql, params object[] args) => (T)SQLiteObjectTable.FromDbValue(ExecuteScalar(sql, args), typeof(T));

        public void BeginTransaction(SQLiteTransactionType type = SQLiteTransactionType.Deferred) => ExecuteNonQuery("BEGIN " + type.ToString().ToUpperInvariant() + " TRANSACTION");
        public void Commit() => ExecuteNonQuery("COMMIT");
        public void Rollback() => ExecuteNonQuery("ROLLBACK");

        public void Vacuum() => ExecuteNonQuery("VACUUM");
        public void ShrinkMemory() => ExecuteNonQuery("PRAGMA shrink_memory");

        /// <summary>Writes the dirty pages of the connection's cache to the file.</summary>
        public void CacheFlush()
        {
            lock (_lock)
            {
                CheckCode(sqlite3_db_cacheflush(_connection.Handle.DangerousGetHandle()), "cacheflush");
            }
        }

        /// <summary>
        /// The integrity check's messages, at most <paramref name="maximumErrors"/> of them (SQLite
        /// itself stops at 100): a single "ok" when the database is sound.
        /// </summary>
        public IReadOnlyList<string> CheckIntegrity(int maximumErrors = 100) =>
            LoadObjects("PRAGMA integrity_check").Select(o => (string)o[0]).Take(Math.Max(1, maximumErrors)).ToArray();

        [DllImport("e_sqlite3")]
        private static extern int sqlite3_db_cacheflush(IntPtr db);

        private SqliteCommand CreateCommand(string sql, object[] args)
        {
            if (sql == null)
                throw new ArgumentNullException(nameof(sql));

            Log(TraceLevel.Verbose, "SQL: " + sql);
            var command = _connection.CreateCommand();
            command.CommandText = SQLiteStatement.NumberParameters(sql);
            if (args != null)
            {
                for (var i = 0; i < args.Length; i++)
                    command.Parameters.AddWithValue("?" + (i + 1).ToString(CultureInfo.InvariantCulture), SQLiteObjectTable.ToDbValue(args[i]));
            }
            return command;
        }

        private IEnumerable<T> Query<T>(string sql, object[] args, Func<SqliteDataReader, T> read)
        {
            SqliteCommand command;
            SqliteDataReader reader;
            lock (_lock)
            {
                command = CreateCommand(sql, args);
                reader = Wrap(() => command.ExecuteReader(), sql);
            }
            using (command)
            using (reader)
            {
                while (true)
                {
                    T item;
                    lock (_lock)
                    {
                        if (!Wrap(() => reader.Read(), sql))
                            yield break;
                        item = read(reader);
                    }
                    yield return item;
                }
            }
        }

        private static T Wrap<T>(Func<T> func, string sql = null)
        {
            try
            {
                return func();
            }
            catch (SqliteException e)
            {
                throw new SQLiteException((SQLiteErrorCode)e.SqliteErrorCode, e.Message + (sql != null ? " SQL: " + sql : null), e);
            }
        }

        private static void Wrap(Action action) => Wrap(() => { action(); return 0; });

        private static void CheckCode(int code, string what)
        {
            if (code != 0)
                throw new SQLiteException((SQLiteErrorCode)code, "SQLite error " + code.ToString(CultureInfo.InvariantCulture) + " (" + what + ").", null);
        }

        public void Dispose()
        {
            _connection.Dispose();
            GC.SuppressFinalize(this);
        }

        public override string ToString() => FilePath;
    }
}
