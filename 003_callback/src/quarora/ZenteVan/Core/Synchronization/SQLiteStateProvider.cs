/*
 * Keeps synchronization state in one SQLite database file through the SqlNado library. Each
 * endpoint gets its own entry table, named from its identifier, and changes, jobs, job-change
 * links and downloads sit in shared tables. The constructor resolves the file path, can back up or
 * delete the old file, opens the database, attaches a logger and creates the shared tables;
 * AddEndPoint creates an endpoint's entry table and registers it so Reset can rebuild it. Table
 * and index names come from GetSaveOptions through SyncBuildOptions, whose identifier the nested
 * builders use as a prefix. Most mutating methods then raise Event through OnEvent.
 */
using SqlNado;
using SqlNado.Utilities;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using callback.ZenteVan.Core.Ipc;
using callback.ZenteVan.Core.Utilities;
using callback.ZenteVan.Core.Synchronization;

namespace quarora.ZenteVan.Core.Synchronization {
    /// <summary>
    /// Every public method works on the one SyncDb connection and the _endPoints registry, and none
    /// of them takes a lock of its own. Transactions run in one of three modes, chosen once in the
    /// constructor: off, plain deferred transactions, or named savepoints.
    /// </summary>
    internal sealed class SQLiteStateProvider : ISyncStateProvider, ISyncStateProvider2, ISyncStateProviderEvents, IServiceProvider, IDisposable {
        /// <summary>
        /// Holds the identifiers of endpoints added through AddEndPoint and not yet removed. Only
        /// the keys matter, because AddEndPoint always stores null as the value, and Reset walks
        /// them to recreate each entry table. The comparer ignores case, so "E1" and "e1" are the
        /// same endpoint.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _endPoints = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Created once in the constructor and released by Dispose; every query and save in the
        /// class goes through it.
        /// </summary>
        private readonly SyncDb _db;
        /// <summary>
        /// Absolute path of the database file. Backup copies from it, and when no destination is
        /// given, it also supplies the backup folder and the start of the backup file name.
        /// </summary>
        private readonly string _filePath;
        /// <summary>
        /// When true, BeginTransaction, CommitTransaction and RollbackTransaction return at once,
        /// with no SQL and no event. It takes precedence over _useSavePoints.
        /// </summary>
        private readonly bool _disableTransactions;
        /// <summary>
        /// When true (the default), each transaction is a named SQLite savepoint, so transactions
        /// can nest. When false, a single deferred transaction is used and the name only appears in
        /// the event data.
        /// </summary>
        private readonly bool _useSavePoints;
        /// <summary>
        /// Load options limited to one row, built after the schema exists and shared by the
        /// single-row lookups GetChange, GetEntryByName and GetEntry.
        /// </summary>
        private readonly SQLiteLoadOptions _limitOne;
        
        /// <summary>
        /// Raised synchronously on the caller's thread. In most methods OnEvent runs after the
        /// database work, so an exception from a handler reaches the caller after that work is
        /// already done.
        /// </summary>
        public event EventHandler<SyncStateProviderEventArgs> Event;

        /// <summary>
        /// Win32 call that gives the process a console window. It is called only right after a
        /// ConsoleLogger is attached, in the constructor's logger fallback.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "AllocConsole")]
        private static extern bool AllocConsole();

        /// <summary>
        /// Order of the steps: resolve the file path, back up the existing file if asked, delete it
        /// on "restart", open the database with the chosen flags and busy timeout, attach a logger,
        /// log the connection settings, then create or update the shared tables. A null
        /// multiPointIdentifier is refused because it becomes the file name.
        /// </summary>
        public SQLiteStateProvider(string multiPointIdentifier, IDictionary<string, object> properties) {
            if (multiPointIdentifier == null) {
                throw new ArgumentNullException("multiPointIdentifier");
            }
            // The "basePath" property, or this class's namespace when it is absent; it is used
            // only when no explicit "filepath" is given.
            string prefix = Conversions.GetNullifiedValue(properties, "basePath", null, null) ?? GetType().Namespace;
            _filePath = Conversions.GetNullifiedValue(properties, "filepath", null, null);
            // Without a "filepath", the path is
            // CommonApplicationData\prefix\folderId\multiPointIdentifier.db; for example,
            // identifier "main" gives a file named main.db under the folder-id directory. A
            // "filepath" given explicitly is made absolute against the current directory instead.
            if (_filePath == null) {
                string folderId = Conversions.GetNullifiedValue(properties, "folderId", null, null);
                if (folderId == null) {
                    // Without a "folderId" property, the IPC server's folder id is used, formatted
                    // with "N".
                    folderId = IpcServer.Default.FolderId.ToString("N");
                }
                string multiPointIdentifier2 = folderId;
                _filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), prefix, multiPointIdentifier2, multiPointIdentifier + ".db");
            } else {
                _filePath = Path.GetFullPath(_filePath);
            }
            // This runs before the database is opened, so the copy is the file as the previous run
            // left it; Backup returns early when no file exists yet. Any Backup event raised here
            // has no handlers, because nothing can subscribe before the constructor returns.
            if (Conversions.GetValue(properties, "backup", false)) {
                object backupProperties;
                properties.TryGetValue("backupProperties", out backupProperties);
                Backup(backupProperties as IDictionary<string, object>);
            }
            IOUtilities.FileCreateDirectory(_filePath, true);
            // Defaults: savepoints on, transactions enabled, no restart, a busy timeout of 5000
            // that SyncDb sets on the connection, and read-write plus create as the open flags.
            _useSavePoints = Conversions.GetValue(properties, "useSavePoints", true);
            _disableTransactions = Conversions.GetValue(properties, "disableTransactions", false);
            bool restart = Conversions.GetValue(properties, "restart", false);
            int busyTimeout = Conversions.GetValue(properties, "busyTimeout", 5000);
            SQLiteOpenOptions options = Conversions.GetValue(properties, "options", SQLiteOpenOptions.SQLITE_OPEN_READWRITE | SQLiteOpenOptions.SQLITE_OPEN_CREATE);
            // "restart" deletes the existing file and adds the create flag back, so even an
            // "options" value without create still opens a new, empty database.
            if (restart) {
                IOUtilities.FileDelete(_filePath, true, true);
                options |= SQLiteOpenOptions.SQLITE_OPEN_CREATE;
            }
            _db = new SyncDb(_filePath, options, busyTimeout);
            object l;
            // Logger choice: an ISQLiteLogger is used as is, and an ILogger is wrapped in the
            // Logger adapter. Any other non-null value attaches a ConsoleLogger and opens a
            // console. Without a "logger" entry, this code sets no logger.
            if (properties != null && properties.TryGetValue("logger", out l) && l != null) {
                ISQLiteLogger logger = l as ISQLiteLogger;
                if (logger != null) {
                    _db.Logger = logger;
                } else {
                    ILogger logger2 = l as ILogger;
                    if (logger2 != null) {
                        _db.Logger = new Logger {
                            _logger = logger2
                        };
                    } else {
                        _db.Logger = new ConsoleLogger();
                        AllocConsole();
                    }
                }
            }
            // Verbose startup dump; most of these values are read from the open connection, so the
            // log shows the settings actually in effect.
            _db.Log(TraceLevel.Verbose, "NativeDllPath:" + SQLiteDatabase.NativeDllPath, ".ctor");
            _db.Log(TraceLevel.Verbose, "CanBeThreadSafe:" + SQLiteDatabase.CanBeThreadSafe.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "DefaultThreadingMode:" + SQLiteDatabase.DefaultThreadingMode.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "IsUsingWindowsRuntime:" + SQLiteDatabase.IsUsingWindowsRuntime.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "CompileOptions:" + string.Join(", ", _db.CompileOptions), ".ctor");
            _db.Log(TraceLevel.Verbose, "Restarted:" + restart.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "FilePath:" + _db.FilePath, ".ctor");
            _db.Log(TraceLevel.Verbose, "DataVersion:" + _db.DataVersion.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "BusyTimeout:" + busyTimeout.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "ReadUncommited:" + _db.ReadUncommited.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "AutomaticIndex:" + _db.AutomaticIndex.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "CheckpointFullFSync:" + _db.CheckpointFullFSync.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "FullFSync:" + _db.FullFSync.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "CacheSize:" + _db.CacheSize.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "PageSize:" + _db.PageSize.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "MemoryMapSize:" + _db.MemoryMapSize.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "SynchronousMode:" + _db.SynchronousMode.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "JournalMode:" + _db.JournalMode.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "LockingMode:" + _db.LockingMode.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "MemoryMapSize:" + _db.MemoryMapSize.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "UseSavePoints:" + _useSavePoints.ToString(), ".ctor");
            _db.Log(TraceLevel.Verbose, "DisableTransactions:" + _disableTransactions.ToString(), ".ctor");
            // Only the four shared tables are created here; entry tables carry an endpoint prefix
            // that only AddEndPoint and Reset supply. With null options the SyncBuilder gets no
            // identifier, so these tables keep unprefixed names such as StateSyncJob.
            _db.SynchronizeSchema(typeof(StateSyncChange), null);
            _db.SynchronizeSchema(typeof(StateSyncJob), null);
            _db.SynchronizeSchema(typeof(StateSyncJobChange), null);
            _db.SynchronizeSchema(typeof(StateSyncDownload), null);
            // Built after the schema calls so the load options come from the fully set-up
            // database; Limit 1 lets lookups stop at the first matching row.
            _limitOne = _db.CreateLoadOptions();
            _limitOne.Limit = 1;
        }

        /// <summary>
        /// Only the database is released; _endPoints and Event subscribers stay as they were.
        /// </summary>
        public void Dispose() {
            _db.Dispose();
        }

        /// <summary>
        /// Builds save options whose table options carry the endpoint identifier, so saves go to
        /// that endpoint's prefixed entry table. With a null identifier, Identifier stays null and
        /// CacheKey returns null, which gives the unprefixed shared tables. A new options object is
        /// built on every call.
        /// </summary>
        private SQLiteSaveOptions GetSaveOptions(string synchronizerIdentifier) {
            SQLiteSaveOptions result = _db.CreateSaveOptions();
            SyncBuildOptions options = new SyncBuildOptions(_db);
            if (synchronizerIdentifier != null) {
                options.Identifier = synchronizerIdentifier;
            }
            result.BuildTableOptions = options;
            return result;
        }

        /// <summary>
        /// Returns a new Properties snapshot when asked for IReadOnlyDictionary&lt;string,
        /// object&gt;, and null for any other service type.
        /// </summary>
        object IServiceProvider.GetService(Type serviceType) {
            if (serviceType == typeof(IReadOnlyDictionary<string, object>)) {
                return new Properties(this);
            }
            return null;
        }

        /// <summary>
        /// Public so other components can raise events through this provider; nothing happens when
        /// no handler is attached.
        /// </summary>
        public void OnEvent(object sender, SyncStateProviderEventArgs e) {
            if (this.Event != null) {
                this.Event(sender, e);
            }
        }

        /// <summary>
        /// Drops every table except sqlite_sequence, then rebuilds the entry tables of registered
        /// endpoints and the shared tables, leaving all of them empty. Endpoints removed earlier
        /// are not recreated.
        /// </summary>
        public void Reset() {
            // ToArray takes a snapshot first, so dropping tables cannot change the sequence being
            // walked. sqlite_sequence is SQLite's own AUTOINCREMENT bookkeeping table and is
            // skipped.
            foreach (SQLiteTable table in _db.Tables.ToArray()) {
                if (!table.Name.EqualsIgnoreCase("sqlite_sequence", false)) {
                    table.Delete(true);
                }
            }
            // Each registered identifier gets its own save options, so the schema and the unique
            // ParentId+Name index are recreated under that endpoint's prefix.
            foreach (KeyValuePair<string, object> item in _endPoints) {
                SQLiteSaveOptions saveOptions = GetSaveOptions(item.Key);
                _db.SynchronizeSchema(typeof(StateSyncEntry), saveOptions);
                _db.SynchronizeIndices(typeof(StateSyncEntry), saveOptions);
            }
            _db.SynchronizeSchema(typeof(StateSyncChange), null);
            _db.SynchronizeSchema(typeof(StateSyncJob), null);
            _db.SynchronizeSchema(typeof(StateSyncJobChange), null);
            _db.SynchronizeSchema(typeof(StateSyncDownload), null);
            // The Reset event carries no value and no properties.
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Reset, null, null));
        }

        /// <summary>
        /// The "command" value is upper-cased with the invariant culture, so "vacuum" and "VACUUM"
        /// match alike. Each branch reads its own arguments from the same dictionary, makes one
        /// SyncDb call, raises an Execute event with the result and returns it. Missing required
        /// arguments throw ArgumentException before any database call or event.
        /// </summary>
        public object ExecuteCommand(IDictionary<string, object> properties) {
            string command = Conversions.GetNullifiedValue(properties, "command", null, null)?.ToUpperInvariant();
            switch (command) {
                case "VACUUM": {
                    if (_db == null) {
                        return null;
                    }
                    _db.Vacuum();
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Execute, true, properties));
                    return true;
                }
                case "SHRINKMEMORY": {
                    if (_db == null) {
                        return null;
                    }
                    _db.ShrinkMemory();
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Execute, true, properties));
                    return true;
                }
                case "CACHEFLUSH": {
                    if (_db == null) {
                        return null;
                    }
                    _db.CacheFlush();
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Execute, true, properties));
                    return true;
                }
                case "FILEPATH": {
                    if (_db == null) {
                        return null;
                    }
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Execute, _db.FilePath, properties));
                    return _db.FilePath;
                }
                // "maximumErrors" defaults to int.MaxValue; whatever CheckIntegrity returns is
                // passed on unchanged as both the event value and the return value.
                case "CHECKINTEGRITY": {
                    if (_db == null) {
                        return null;
                    }
                    int maximumErrors = Conversions.GetValue(properties, "maximumErrors", int.MaxValue);
                    object result = _db.CheckIntegrity(maximumErrors);
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Execute, result, properties));
                    return result;
                }
                case "SAVE": {
                    if (_db == null) {
                        return null;
                    }
                    // The "object" argument is required. Any IEnumerable, including a string, goes
                    // to the collection overload of Save; anything else is saved as a single
                    // object. Null save options mean the table is picked by the object's type
                    // alone.
                    object obj = Conversions.GetValue<object>(properties, "object", null);
                    if (obj == null) {
                        throw new ArgumentException("Command '" + command + " requires a 'object' argument.");
                    }
                    object result;
                    if (obj is IEnumerable) {
                        result = _db.Save((IEnumerable)obj, null);
                    } else {
                        result = _db.Save(obj, null);
                    }
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Execute, result, properties));
                    return result;
                }
                case "LOADALL": {
                    if (_db == null) {
                        return null;
                    }
                    // "type" must be a Type, because LoadAll loads the table mapped to that type.
                    Type type = Conversions.GetValue<Type>(properties, "type", null);
                    if (type == null) {
                        throw new ArgumentException("Command '" + command + " requires a 'type' argument.");
                    }
                    object result = _db.LoadAll(type);
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Execute, result, properties));
                    return result;
                }
                case "DELETEALL": {
                    if (_db == null) {
                        return null;
                    }
                    // "tableName" names the table whose rows are all removed; it is required.
                    string tableName = Conversions.GetNullifiedValue(properties, "tableName", null, null);
                    if (tableName == null) {
                        throw new ArgumentException("Command '" + command + " requires a 'tableName' argument.");
                    }
                    object result = _db.DeleteAll(tableName);
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Execute, result, properties));
                    return result;
                }
                case "DELETE": {
                    if (_db == null) {
                        return null;
                    }
                    object obj = Conversions.GetValue<object>(properties, "object", null);
                    if (obj == null) {
                        throw new ArgumentException("Command '" + command + " requires a 'object' argument.");
                    }
                    object result = _db.Delete(obj, null);
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Execute, result, properties));
                    return result;
                }
                // These commands share one argument check: "sql" is required, and "args" is an
                // optional array bound to the ? placeholders, null when absent. LOAD also needs a
                // "type" to map rows onto; LOADOBJECTS and LOADROWS return rows without a mapped
                // type.
                case "EXECUTENONQUERY":
                case "EXECUTESCALAR":
                case "LOAD":
                case "LOADOBJECTS":
                case "LOADROWS": {
                    if (_db == null) {
                        return null;
                    }
                    string sql = Conversions.GetNullifiedValue(properties, "sql", null, null);
                    if (sql == null) {
                        throw new ArgumentException("Command '" + command + " requires a 'sql' argument.");
                    }
                    object[] args = Conversions.GetValue<object[]>(properties, "args", null);
                    object result;
                    switch (command) {
                        case "EXECUTENONQUERY": {
                            result = _db.ExecuteNonQuery(sql, args);
                            break;
                        }
                        case "EXECUTESCALAR": {
                            result = _db.ExecuteScalar(sql, args);
                            break;
                        }
                        case "LOAD": {
                            Type type = Conversions.GetValue<Type>(properties, "type", null);
                            if (type == null) {
                                throw new ArgumentException("Command '" + command + " requires a 'type' argument.");
                            }
                            result = _db.Load(type, sql, args);
                            break;
                        }
                        case "LOADOBJECTS": {
                            result = _db.LoadObjects(sql, args);
                            break;
                        }
                        case "LOADROWS": {
                            result = _db.LoadRows(sql, args);
                            break;
                        }
                        default: {
                            throw new NotSupportedException();
                        }
                    }
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Execute, result, properties));
                    return result;
                }
                // An unknown or missing command reports its exception as the event value first,
                // then throws the same instance.
                default: {
                    NotSupportedException ex = new NotSupportedException();
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Execute, ex, properties));
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Copies the database file. It does nothing except raise a Backup event with a null value
        /// when the file does not exist or when "maxBackups" is 0. The event after a copy carries
        /// the destination path.
        /// </summary>
        public void Backup(IDictionary<string, object> properties) {
            if (!IOUtilities.FileExists(_filePath)) {
                OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Backup, null, properties));
                return;
            }
            // An explicit "filepath" is used as the destination as given; naming, "maxBackups" and
            // pruning are then skipped.
            string filePath = Conversions.GetNullifiedValue(properties, "filepath", null, null);
            if (filePath == null) {
                string directory = Conversions.GetNullifiedValue(properties, "basePath", null, null) ?? Path.GetDirectoryName(_filePath);
                // The default name is the database name without extension plus _yyyy_MM_dd_ and
                // Environment.TickCount, with .bak, so two backups on the same day still get
                // different names. The folder is "basePath" or the database's own folder.
                string fileName = Path.GetFileNameWithoutExtension(_filePath) + string.Format("_{0:yyyy}_{0:MM}_{0:dd}_{1}", DateTime.Now, Environment.TickCount) + ".bak";
                filePath = Path.Combine(directory, fileName);
                // "maxBackups" defaults to 30. Zero turns backups off. A negative value or
                // int.MaxValue turns pruning off but still copies.
                int maxBackups = Conversions.GetValue(properties, "maxBackups", 30);
                if (maxBackups == 0) {
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Backup, null, properties));
                    return;
                }
                if (maxBackups > 0 && maxBackups != int.MaxValue) {
                    TimeSpan maxRetentionDuration = Conversions.GetValue(properties, "maxRetentionDuration", new TimeSpan(30, 0, 0, 0));
                    string[] files = Directory.Exists(directory) ? Directory.GetFiles(directory, "*.bak") : new string[0];
                    // Pruning starts only when the folder holds more than maxBackups *.bak files.
                    // Even then, only files whose last write is older than "maxRetentionDuration"
                    // (default 30 days) are deleted, so more than maxBackups recent files can
                    // remain. The count includes every .bak file in the folder and is taken before
                    // the new copy is written.
                    if (files.Length > maxBackups) {
                        foreach (string file in files) {
                            if (DateTime.Now - File.GetLastWriteTime(file) > maxRetentionDuration) {
                                IOUtilities.FileDelete(file, true, true);
                            }
                        }
                    }
                }
            }
            IOUtilities.FileCreateDirectory(filePath, true);
            // The copy overwrites an existing destination and goes through the sharing-violation
            // wrapper with 10 and 100 as its arguments.
            IOUtilities.WrapSharingViolations(delegate() {
                IOUtilities.FileOverwrite(_filePath, filePath, true, true);
            }, null, 10, 100);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.Backup, filePath, properties));
        }

        /// <summary>
        /// The mode decides the work: off does nothing, plain starts a deferred SQLite transaction
        /// (locks are taken at the first read or write), and savepoint mode needs a name that is
        /// not blank. Callers must later pass the same name to CommitTransaction or
        /// RollbackTransaction.
        /// </summary>
        public void BeginTransaction(string name) {
            if (_disableTransactions) {
                return;
            }
            if (!_useSavePoints) {
                _db.BeginTransaction(SQLiteTransactionType.Deferred);
                OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.BeginTransaction, null, new Dictionary<string, object> {
                    {
                        "name",
                        name
                    }
                }));
                return;
            }
            if (string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentException("Cannot use 'SAVEPOINT' without a name.", "name");
            }
            // The name is put in single quotes with embedded quotes doubled, so a name like a'b
            // becomes SAVEPOINT 'a''b'. A savepoint opened outside any transaction also starts one
            // in SQLite.
            _db.ExecuteNonQuery("SAVEPOINT '" + name.Replace("'", "''") + "'", ((SQLiteError e) => SQLiteOnErrorAction.Unhandled), new object[0]);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.BeginTransaction, null, new Dictionary<string, object> {
                {
                    "name",
                    name
                }
            }));
        }

        /// <summary>
        /// Must match BeginTransaction: in plain mode it commits the open transaction, and in
        /// savepoint mode it releases the savepoint with the same name.
        /// </summary>
        public void CommitTransaction(string name) {
            if (_disableTransactions) {
                return;
            }
            if (!_useSavePoints) {
                _db.Commit();
                OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.CommitTransaction, null, new Dictionary<string, object> {
                    {
                        "name",
                        name
                    }
                }));
                return;
            }
            if (string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentException("Cannot use 'RELEASE SAVEPOINT' without a name.", "name");
            }
            // In SQLite, releasing the outermost savepoint commits; releasing an inner one folds
            // its changes into the enclosing transaction, which can still be rolled back.
            _db.ExecuteNonQuery("RELEASE SAVEPOINT '" + name.Replace("'", "''") + "'", ((SQLiteError e) => SQLiteOnErrorAction.Unhandled), new object[0]);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.CommitTransaction, null, new Dictionary<string, object> {
                {
                    "name",
                    name
                }
            }));
        }

        /// <summary>
        /// Plain mode rolls back the whole transaction. Savepoint mode undoes only the work since
        /// the named savepoint.
        /// </summary>
        public void RollbackTransaction(string name) {
            if (_disableTransactions) {
                return;
            }
            if (!_useSavePoints) {
                _db.Rollback();
                OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.RollbackTransaction, null, new Dictionary<string, object> {
                    {
                        "name",
                        name
                    }
                }));
                return;
            }
            if (string.IsNullOrWhiteSpace(name)) {
                throw new ArgumentException("Cannot use 'ROLLBACK TO SAVEPOINT' without a name.", "name");
            }
            // ROLLBACK TO undoes the work but leaves the savepoint open in SQLite, so the RELEASE
            // that follows removes it. The nesting then matches a completed CommitTransaction.
            _db.ExecuteNonQuery("ROLLBACK TO SAVEPOINT '" + name.Replace("'", "''") + "'", ((SQLiteError e) => SQLiteOnErrorAction.Unhandled), new object[0]);
            _db.ExecuteNonQuery("RELEASE SAVEPOINT '" + name.Replace("'", "''") + "'", ((SQLiteError e) => SQLiteOnErrorAction.Unhandled), new object[0]);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.RollbackTransaction, null, new Dictionary<string, object> {
                {
                    "name",
                    name
                }
            }));
        }

        /// <summary>
        /// Gives the endpoint-specific table name, for example identifier "E1" gives
        /// "E1_StateSyncEntry". It matches the prefix IdentifierBuilder.CreateObjectTable puts on
        /// the type's table name.
        /// </summary>
        private static string GetTableName<T>(EndPointSynchronizer synchronizer) {
            return synchronizer.Identifier + "_" + typeof(T).Name;
        }

        /// <summary>
        /// Escapes the name for SQL, because the identifier is pasted into query text instead of
        /// being bound as a parameter.
        /// </summary>
        private static string GetEscapedTableName<T>(EndPointSynchronizer synchronizer) {
            return SQLiteStatement.EscapeName(GetTableName<T>(synchronizer));
        }

        /// <summary>
        /// Creates or updates this endpoint's entry table and its unique ParentId+Name index, then
        /// registers the identifier so Reset rebuilds the table. Adding the same identifier again
        /// simply runs the schema sync again and overwrites the registry slot.
        /// </summary>
        public void AddEndPoint(EndPointSynchronizer synchronizer, EndPointSynchronizerOptions options = null) {
            if (synchronizer == null) {
                throw new ArgumentNullException("synchronizer");
            }
            SQLiteSaveOptions saveOptions = GetSaveOptions(synchronizer.Identifier);
            _db.SynchronizeSchema(typeof(StateSyncEntry), saveOptions);
            _db.SynchronizeIndices(typeof(StateSyncEntry), saveOptions);
            _endPoints[synchronizer.Identifier] = null;
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.AddEndPoint, null, new Dictionary<string, object>(2) {
                {
                    "synchronizer",
                    synchronizer
                },
                {
                    "options",
                    options
                }
            }));
        }

        /// <summary>
        /// Always unregisters the identifier, even when it was never added. The entry table is
        /// dropped only when the options ask for ClearState; otherwise its rows stay for a later
        /// AddEndPoint.
        /// </summary>
        public void RemoveEndPoint(EndPointSynchronizer synchronizer, EndPointSynchronizerOptions options = null) {
            if (synchronizer == null) {
                throw new ArgumentNullException("synchronizer");
            }
            object value;
            _endPoints.TryRemove(synchronizer.Identifier, out value);
            if (options != null && options.ClearState) {
                _db.DeleteTable(GetTableName<StateSyncEntry>(synchronizer), false);
            }
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.RemoveEndPoint, null, new Dictionary<string, object>(2) {
                {
                    "synchronizer",
                    synchronizer
                },
                {
                    "options",
                    options
                }
            }));
        }

        /// <summary>
        /// Three modes: a null parent id yields every entry of the endpoint's table, AllChildren
        /// yields the whole subtree, and anything else yields only direct children. Because this is
        /// an iterator, the null check and the query run on the first MoveNext, not when the method
        /// is called. Cancellation is checked before each item and simply ends the sequence without
        /// throwing.
        /// </summary>
        public IEnumerable<StateSyncEntry> EnumerateEntries(EndPointSynchronizer synchronizer, string parentEntryId, SyncEnumerateEntriesOptions options) {
            if (synchronizer == null) {
                throw new ArgumentNullException("synchronizer");
            }
            options = (options ?? new SyncEnumerateEntriesOptions());
            if (parentEntryId == null) {
                foreach (StateSyncEntry entry in _db.Load<StateSyncEntry>("SELECT * FROM " + GetEscapedTableName<StateSyncEntry>(synchronizer))) {
                    if (options.CancellationToken.IsCancellationRequested) {
                        yield break;
                    }
                    yield return entry;
                }
            } else if (options?.Level == EnumerationLevel.AllChildren) {
                foreach (StateSyncEntry entry2 in EnumerateChildren(GetEscapedTableName<StateSyncEntry>(synchronizer), parentEntryId, options.CancellationToken)) {
                    if (options.CancellationToken.IsCancellationRequested) {
                        yield break;
                    }
                    yield return entry2;
                }
            } else {
                foreach (StateSyncEntry entry3 in _db.Load<StateSyncEntry>("SELECT * FROM " + GetEscapedTableName<StateSyncEntry>(synchronizer) + " WHERE ParentId=?", parentEntryId)) {
                    if (options.CancellationToken.IsCancellationRequested) {
                        yield break;
                    }
                    yield return entry3;
                }
            }
        }

        /// <summary>
        /// Walks the tree depth first, yielding each child before its own subtree and running one
        /// query per visited entry. For a parent P with children A and B, where A has a child C,
        /// the order is A, C, B. An entry never yields itself, only its descendants.
        /// </summary>
        private IEnumerable<StateSyncEntry> EnumerateChildren(string tableName, string parentEntryId, CancellationToken cancellationToken) {
            foreach (StateSyncEntry entry in _db.Load<StateSyncEntry>("SELECT * FROM " + tableName + " WHERE ParentId=?", parentEntryId)) {
                if (cancellationToken.IsCancellationRequested) {
                    yield break;
                }
                yield return entry;
                foreach (StateSyncEntry entry2 in EnumerateChildren(tableName, entry.Id, cancellationToken)) {
                    if (cancellationToken.IsCancellationRequested) {
                        yield break;
                    }
                    yield return entry2;
                }
            }
        }

        /// <summary>
        /// Idle means both the job table and the change table are empty. "SELECT 1 ... LIMIT 1"
        /// gives 1 as soon as any row exists, and the job table is checked first so a pending job
        /// skips the second query.
        /// </summary>
        public bool IsIdle() {
            int num = _db.ExecuteScalar<int>("SELECT 1 FROM StateSyncJob LIMIT 1", new object[0]);
            if (num == 1) {
                return false;
            }
            int num2 = _db.ExecuteScalar<int>("SELECT 1 FROM StateSyncChange LIMIT 1", new object[0]);
            return num2 != 1;
        }

        /// <summary>
        /// A null synchronizer returns all jobs; otherwise it returns only jobs whose
        /// EventEndPointIdentifier matches. Both are ordered oldest first by FirstEventTime.
        /// </summary>
        public IEnumerable<StateSyncJob> EnumerateJobsByEndPoint(EndPointSynchronizer synchronizer) {
            if (synchronizer == null) {
                return EnumerateJobs();
            }
            return _db.Load<StateSyncJob>("SELECT * FROM StateSyncJob WHERE EventEndPointIdentifier=? ORDER BY FirstEventTime", synchronizer.Identifier);
        }

        public IEnumerable<StateSyncJob> EnumerateJobs() {
            return _db.Load<StateSyncJob>("SELECT * FROM StateSyncJob ORDER BY FirstEventTime", new object[0]);
        }

        /// <summary>
        /// Only changes with Status 0 are returned, oldest EventTime first; the number is turned
        /// into text, giving the literal WHERE Status=0.
        /// </summary>
        public IEnumerable<StateSyncChange> EnumerateChanges() {
            return _db.Load<StateSyncChange>("SELECT * FROM StateSyncChange WHERE Status=" + 0.ToString() + " ORDER BY EventTime", new object[0]);
        }

        /// <summary>
        /// Guid.Empty works as a wildcard and returns every job-change link.
        /// </summary>
        public IEnumerable<StateSyncJobChange> EnumerateJobChanges(Guid jobId) {
            if (jobId == Guid.Empty) {
                return _db.Load<StateSyncJobChange>("SELECT * FROM StateSyncJobChange", new object[0]);
            }
            return _db.Load<StateSyncJobChange>("SELECT * FROM StateSyncJobChange WHERE JobId=?", jobId);
        }

        /// <summary>
        /// A null synchronizer with a blank path gives the pending changes. With a path, it gives
        /// every change for that path, whatever its status. With a synchronizer, both identifier
        /// and path must match, and a null path then matches no rows, because = NULL is never true
        /// in SQL.
        /// </summary>
        public IEnumerable<StateSyncChange> EnumerateChanges(EndPointSynchronizer synchronizer, string filePath) {
            if (synchronizer == null) {
                if (string.IsNullOrWhiteSpace(filePath)) {
                    return EnumerateChanges();
                }
                return _db.Load<StateSyncChange>("SELECT * FROM StateSyncChange WHERE FilePath=?", filePath);
            } else {
                return _db.Load<StateSyncChange>("SELECT * FROM StateSyncChange WHERE EventEndPointIdentifier=? AND FilePath=?", synchronizer.Identifier, filePath);
            }
        }

        /// <summary>
        /// A changeId of 0 means any change and a null status means any status; the four
        /// combinations pick the matching WHERE clause.
        /// </summary>
        public IEnumerable<StateSyncDownload> EnumerateDownloads(long changeId, DownloadStatus? status) {
            if (status == null) {
                if (changeId == 0L) {
                    return _db.Load<StateSyncDownload>("SELECT * FROM StateSyncDownload", new object[0]);
                }
                return _db.Load<StateSyncDownload>("SELECT * FROM StateSyncDownload WHERE ChangeId=?", changeId);
            } else {
                if (changeId == 0L) {
                    return _db.Load<StateSyncDownload>("SELECT * FROM StateSyncDownload WHERE Status=?", status.Value);
                }
                return _db.Load<StateSyncDownload>("SELECT * FROM StateSyncDownload WHERE ChangeId=? AND Status=?", changeId, status.Value);
            }
        }

        /// <summary>
        /// A changeId of 0 works as a wildcard and a null status means any status. A specific
        /// changeId ignores the status and deletes that change and its links. In every case, rows
        /// in StateSyncJobChange that point to the deleted changes go too.
        /// </summary>
        public void DeleteChanges(long changeId, ChangeStatus? status) {
            if (changeId == 0L) {
                if (status != null) {
                    // A fresh Guid in "N" form (hex digits only) gives a unique savepoint name, so
                    // this transaction can nest inside one the caller already holds.
                    string name = Guid.NewGuid().ToString("N");
                    BeginTransaction(name);
                    try {
                        // ToArray reads all matching ids before any DELETE runs, so the query is
                        // finished before rows are removed. Each link row is removed before its
                        // change rows are deleted by status.
                        foreach (long id in _db.LoadObjects("SELECT Id FROM StateSyncChange WHERE Status=?", status.Value).Select((object[] o) => Conversions.ChangeType<long>(o[0])).ToArray()) {
                            _db.ExecuteNonQuery("DELETE FROM StateSyncJobChange WHERE ChangeId=?", id);
                        }
                        _db.ExecuteNonQuery("DELETE FROM StateSyncChange WHERE Status=?", status.Value);
                        CommitTransaction(name);
                    } catch {
                        // Any failure rolls back to the savepoint and rethrows, and no event is
                        // raised. With transactions disabled nothing is undone, because the
                        // rollback is then a no-op.
                        RollbackTransaction(name);
                        throw;
                    }
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteChanges, null, new Dictionary<string, object>(2) {
                        {
                            "changeId",
                            changeId
                        },
                        {
                            "status",
                            status
                        }
                    }));
                    return;
                }
                // Clears both tables outright with no transaction of its own, so a failure between
                // the two statements can leave links whose change rows are already gone.
                _db.ExecuteNonQuery("DELETE FROM StateSyncChange", new object[0]);
                _db.ExecuteNonQuery("DELETE FROM StateSyncJobChange", new object[0]);
                OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteChanges, null, new Dictionary<string, object>(2) {
                    {
                        "changeId",
                        changeId
                    },
                    {
                        "status",
                        status
                    }
                }));
                return;
            }
            _db.ExecuteNonQuery("DELETE FROM StateSyncChange WHERE Id=?", changeId);
            _db.ExecuteNonQuery("DELETE FROM StateSyncJobChange WHERE ChangeId=?", changeId);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteChanges, null, new Dictionary<string, object>(2) {
                {
                    "changeId",
                    changeId
                },
                {
                    "status",
                    status
                }
            }));
        }

        /// <summary>
        /// A changeId of 0 clears all downloads; any other value removes only the downloads of that
        /// change.
        /// </summary>
        public void DeleteDownloads(long changeId) {
            if (changeId == 0L) {
                _db.ExecuteNonQuery("DELETE FROM StateSyncDownload", new object[0]);
                OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteDownloads, null, new Dictionary<string, object> {
                    {
                        "changeId",
                        changeId
                    }
                }));
                return;
            }
            _db.ExecuteNonQuery("DELETE FROM StateSyncDownload WHERE ChangeId=?", changeId);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteDownloads, null, new Dictionary<string, object> {
                {
                    "changeId",
                    changeId
                }
            }));
        }

        /// <summary>
        /// A null entryId clears the endpoint's entire entry table. The root id is ignored
        /// silently, with no event. Any other id removes that entry and, through DeleteEntry,
        /// everything below it.
        /// </summary>
        public void DeleteEntries(EndPointSynchronizer synchronizer, string entryId) {
            if (synchronizer == null) {
                throw new ArgumentNullException("synchronizer");
            }
            if (entryId == null) {
                _db.ExecuteNonQuery("DELETE FROM " + GetEscapedTableName<StateSyncEntry>(synchronizer), new object[0]);
                OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteEntries, null, new Dictionary<string, object>(2) {
                    {
                        "synchronizer",
                        synchronizer
                    },
                    {
                        "entryId",
                        entryId
                    }
                }));
                return;
            }
            if (synchronizer.FileSystem.RootId == entryId) {
                return;
            }
            DeleteEntry(GetEscapedTableName<StateSyncEntry>(synchronizer), entryId);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteEntries, null, new Dictionary<string, object>(2) {
                {
                    "synchronizer",
                    synchronizer
                },
                {
                    "entryId",
                    entryId
                }
            }));
        }

        /// <summary>
        /// Deletes the entry first, then finds its children by ParentId, which still points to the
        /// deleted id, and recurses. For A with child B, which has child C, the order is A, B, C.
        /// ToArray fetches each level's ids before recursing, and each id costs one DELETE and one
        /// SELECT.
        /// </summary>
        private void DeleteEntry(string tableName, string id) {
            _db.ExecuteNonQuery("DELETE FROM " + tableName + " WHERE Id=?", id);
            foreach (string childId in _db.LoadObjects("SELECT Id FROM " + tableName + " WHERE ParentId=?", id).Select((object[] o) => o[0].ToString()).ToArray()) {
                DeleteEntry(tableName, childId);
            }
        }

        /// <summary>
        /// Guid.Empty clears all jobs and all job-change links. Otherwise only that job and its
        /// links go; the change rows themselves stay.
        /// </summary>
        public void DeleteJobs(Guid jobId) {
            if (jobId == Guid.Empty) {
                _db.ExecuteNonQuery("DELETE FROM StateSyncJob", new object[0]);
                _db.ExecuteNonQuery("DELETE FROM StateSyncJobChange", new object[0]);
                OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteJobs, null, new Dictionary<string, object> {
                    {
                        "jobId",
                        jobId
                    }
                }));
                return;
            }
            _db.ExecuteNonQuery("DELETE FROM StateSyncJob WHERE Id=?", jobId);
            _db.ExecuteNonQuery("DELETE FROM StateSyncJobChange WHERE JobId=?", jobId);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteJobs, null, new Dictionary<string, object> {
                {
                    "jobId",
                    jobId
                }
            }));
        }

        /// <summary>
        /// Guid.Empty and 0 are wildcards. Both given removes one link, only one given removes
        /// every link for that job or that change, and neither given clears the table. StateSyncJob
        /// and StateSyncChange rows are never touched here.
        /// </summary>
        public void DeleteJobChanges(Guid jobId, long changeId) {
            if (jobId == Guid.Empty) {
                if (changeId == 0L) {
                    _db.ExecuteNonQuery("DELETE FROM StateSyncJobChange", new object[0]);
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteJobChanges, null, new Dictionary<string, object>(2) {
                        {
                            "jobId",
                            jobId
                        },
                        {
                            "changeId",
                            changeId
                        }
                    }));
                    return;
                }
                _db.ExecuteNonQuery("DELETE FROM StateSyncJobChange WHERE ChangeId=?", changeId);
                OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteJobChanges, null, new Dictionary<string, object>(2) {
                    {
                        "jobId",
                        jobId
                    },
                    {
                        "changeId",
                        changeId
                    }
                }));
                return;
            } else {
                if (changeId == 0L) {
                    _db.ExecuteNonQuery("DELETE FROM StateSyncJobChange WHERE JobId=?", jobId);
                    OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteJobChanges, null, new Dictionary<string, object>(2) {
                        {
                            "jobId",
                            jobId
                        },
                        {
                            "changeId",
                            changeId
                        }
                    }));
                    return;
                }
                _db.ExecuteNonQuery("DELETE FROM StateSyncJobChange WHERE JobId=? AND ChangeId=?", jobId, changeId);
                OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.DeleteJobChanges, null, new Dictionary<string, object>(2) {
                    {
                        "jobId",
                        jobId
                    },
                    {
                        "changeId",
                        changeId
                    }
                }));
                return;
            }
        }

        /// <summary>
        /// Returns null when no change has that id. _limitOne keeps the query to one row.
        /// </summary>
        public StateSyncChange GetChange(long changeId) {
            return _db.Load<StateSyncChange>("SELECT * FROM StateSyncChange WHERE Id=?", _limitOne, new object[] {
                changeId
            }).FirstOrDefault();
        }

        /// <summary>
        /// Resolves a relative path one segment at a time, starting at the endpoint's root id. For
        /// "a\b\c.txt" on Windows, "a" is looked up under the root, "b" under a's Id and "c.txt"
        /// under b's Id, and the last match is returned. The first segment that has no entry makes
        /// the result null.
        /// </summary>
        public StateSyncEntry GetEntryByFilePath(EndPointSynchronizer synchronizer, string filePath) {
            if (synchronizer == null) {
                throw new ArgumentNullException("synchronizer");
            }
            if (filePath == null) {
                throw new ArgumentNullException("filePath");
            }
            if (filePath.Length == 0) {
                throw new ArgumentException(null, "filePath");
            }
            string parentEntryId = synchronizer.FileSystem.RootId;
            string[] filePaths = filePath.Split(Path.DirectorySeparatorChar);
            int i = 0;
            StateSyncEntry entry = null;
            while (i < filePaths.Length) {
                entry = GetEntryByFileName(synchronizer, parentEntryId, filePaths[i]);
                if (entry == null) {
                    return null;
                }
                parentEntryId = entry.Id;
                i++;
            }
            return entry;
        }

        /// <summary>
        /// File names are unescaped to entry names first, so the lookup compares against the stored
        /// Name column.
        /// </summary>
        public StateSyncEntry GetEntryByFileName(EndPointSynchronizer synchronizer, string parentEntryId, string fileName) {
            string name = MultiPointSynchronizer.UnescapeFileNameToName(fileName, true);
            return GetEntryByName(synchronizer, parentEntryId, name);
        }

        /// <summary>
        /// The unique ParentId+Name index that StateSyncEntryBuilder adds allows at most one row
        /// per pair, so the first row is the only one. It returns null when nothing matches.
        /// </summary>
        public StateSyncEntry GetEntryByName(EndPointSynchronizer synchronizer, string parentEntryId, string name) {
            if (synchronizer == null) {
                throw new ArgumentNullException("synchronizer");
            }
            if (parentEntryId == null) {
                throw new ArgumentNullException("parentEntryId");
            }
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            return _db.Load<StateSyncEntry>("SELECT * FROM " + GetEscapedTableName<StateSyncEntry>(synchronizer) + " WHERE ParentId=? AND Name=?", _limitOne, new object[] {
                parentEntryId,
                name
            }).FirstOrDefault();
        }

        /// <summary>
        /// The root id is refused with ArgumentException. GetEntryFilePath stops its upward walk at
        /// the root so it never asks for it. It returns null when no entry has the id.
        /// </summary>
        public StateSyncEntry GetEntry(EndPointSynchronizer synchronizer, string entryId) {
            if (synchronizer == null) {
                throw new ArgumentNullException("synchronizer");
            }
            if (entryId == null) {
                throw new ArgumentNullException("entryId");
            }
            if (synchronizer.FileSystem.RootId == entryId) {
                throw new ArgumentException(null, "entryId");
            }
            return _db.Load<StateSyncEntry>("SELECT * FROM " + GetEscapedTableName<StateSyncEntry>(synchronizer) + " WHERE Id=?", _limitOne, new object[] {
                entryId
            }).FirstOrDefault();
        }

        /// <summary>
        /// Builds the path from the entry up to the root through ParentId, putting each FileName in
        /// front. If C ("c.txt") sits under B ("b") under the root, the path goes "c.txt", then
        /// "b\c.txt" on Windows. The root id itself gives an empty string, and a missing ancestor
        /// gives null.
        /// </summary>
        public string GetEntryFilePath(EndPointSynchronizer synchronizer, string entryId) {
            if (synchronizer == null) {
                throw new ArgumentNullException("synchronizer");
            }
            if (entryId == null) {
                throw new ArgumentNullException("entryId");
            }
            string filePath = string.Empty;
            string str = entryId;
            while (synchronizer.FileSystem.RootId != str) {
                StateSyncEntry entry = GetEntry(synchronizer, str);
                if (entry == null) {
                    return null;
                }
                filePath = Path.Combine(entry.FileName, filePath);
                str = entry.ParentId;
            }
            return filePath;
        }

        /// <summary>
        /// The entry must pass the multi-point synchronizer's validity check and must not have a
        /// temporary-file name. It is then saved into the endpoint's prefixed table through
        /// per-endpoint save options.
        /// </summary>
        public void SaveEntry(EndPointSynchronizer synchronizer, StateSyncEntry entry) {
            if (synchronizer == null) {
                throw new ArgumentNullException("synchronizer");
            }
            if (entry == null) {
                throw new ArgumentNullException("entry");
            }
            if (!synchronizer.MultiPointSynchronizer.IsValidEntry(entry)) {
                throw new ArgumentException("Entry '" + entry.Trace() + "' is not valid.", "entry");
            }
            if (synchronizer.MultiPointSynchronizer.ContentMover.IsTemporaryFile(entry.FileName)) {
                throw new ArgumentException("Entry '" + entry.Trace() + "' is a temporary file and cannot be persisted.", "entry");
            }
            SQLiteSaveOptions saveOptions = GetSaveOptions(synchronizer.Identifier);
            try {
                _db.Save(entry, saveOptions);
            } catch (SQLiteException e) {
                // A constraint failure, such as a second entry with the same ParentId and Name
                // under the unique index, is turned into ConstraintException with the entry's full
                // trace. Other SQLite errors are rethrown unchanged, and no event is raised on
                // failure.
                if (e.Code == SQLiteErrorCode.SQLITE_CONSTRAINT) {
                    throw new ConstraintException("Error saving entry " + entry.Trace(true) + ".", e);
                }
                throw;
            }
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.SaveEntry, null, new Dictionary<string, object>(2) {
                {
                    "synchronizer",
                    synchronizer
                },
                {
                    "entry",
                    entry
                }
            }));
        }

        /// <summary>
        /// A job must name its endpoint; it is saved into the shared StateSyncJob table because the
        /// options carry no identifier.
        /// </summary>
        public void SaveJob(StateSyncJob job) {
            if (job == null) {
                throw new ArgumentNullException("job");
            }
            if (job.EventEndPointIdentifier == null) {
                throw new ArgumentException("Job '" + job.Trace() + "' is not valid.", "job");
            }
            SQLiteSaveOptions saveOptions = GetSaveOptions(null);
            _db.Save(job, saveOptions);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.SaveJob, null, new Dictionary<string, object>(1) {
                {
                    "job",
                    job
                }
            }));
        }

        /// <summary>
        /// A download must have a FilePath and goes to the shared StateSyncDownload table.
        /// </summary>
        public void SaveDownload(StateSyncDownload download) {
            if (download == null) {
                throw new ArgumentNullException("download");
            }
            if (download.FilePath == null) {
                throw new ArgumentException("Download '" + download.ToString() + "' is not valid.", "download");
            }
            SQLiteSaveOptions saveOptions = GetSaveOptions(null);
            _db.Save(download, saveOptions);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.SaveDownload, null, new Dictionary<string, object>(1) {
                {
                    "download",
                    download
                }
            }));
        }

        /// <summary>
        /// A change needs its endpoint identifier, entry id, parent entry id and file path, all
        /// non-null, before it is saved to the shared StateSyncChange table.
        /// </summary>
        public void SaveChange(StateSyncChange change) {
            if (change == null) {
                throw new ArgumentNullException("change");
            }
            if (change.EventEndPointIdentifier == null || change.EntryId == null || change.ParentEntryId == null || change.FilePath == null) {
                throw new ArgumentException("Change '" + change.ToString() + "' is not valid.", "change");
            }
            SQLiteSaveOptions saveOptions = GetSaveOptions(null);
            _db.Save(change, saveOptions);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.SaveChange, null, new Dictionary<string, object>(1) {
                {
                    "change",
                    change
                }
            }));
        }

        /// <summary>
        /// The link is saved to the shared StateSyncJobChange table with no field check of its own.
        /// </summary>
        public void SaveJobChange(StateSyncJobChange change) {
            if (change == null) {
                throw new ArgumentNullException("change");
            }
            SQLiteSaveOptions saveOptions = GetSaveOptions(null);
            _db.Save(change, saveOptions);
            OnEvent(this, new SyncStateProviderEventArgs(SyncStateProviderEventType.SaveJobChange, null, new Dictionary<string, object>(1) {
                {
                    "change",
                    change
                }
            }));
        }

        /// <summary>
        /// Adapter that lets an ILogger act as the library's ISQLiteLogger by forwarding level,
        /// value and method name unchanged.
        /// </summary>
        private class Logger : ISQLiteLogger {
            public void Log(TraceLevel level, object value, string methodName) {
                _logger.Log(level, value, methodName);
            }

            /// <summary>
            /// Set by the constructor's logger selection when it wraps an ILogger.
            /// </summary>
            public ILogger _logger;
        }

        /// <summary>
        /// Read-only snapshot of connection and provider settings for GetService. The values are
        /// copied when it is built and do not follow later changes. Keys use the default comparer,
        /// so lookups are case-sensitive.
        /// </summary>
        private class Properties : IReadOnlyDictionary<string, object>, IEnumerable<KeyValuePair<string, object>>, IEnumerable, IReadOnlyCollection<KeyValuePair<string, object>> {
            /// <summary>
            /// Reads its values from the provider's database and transaction flags once, at
            /// construction.
            /// </summary>
            public Properties(SQLiteStateProvider provider) {
                _dic["NativeDllPath"] = SQLiteDatabase.NativeDllPath;
                _dic["IsUsingWindowsRuntime"] = SQLiteDatabase.IsUsingWindowsRuntime;
                _dic["CompileOptions"] = string.Join(", ", provider._db.CompileOptions);
                _dic["FilePath"] = provider._db.FilePath;
                _dic["DataVersion"] = provider._db.DataVersion;
                _dic["BusyTimeout"] = provider._db.BusyTimeout;
                _dic["ReadUncommited"] = provider._db.ReadUncommited;
                _dic["AutomaticIndex"] = provider._db.AutomaticIndex;
                _dic["CheckpointFullFSync"] = provider._db.CheckpointFullFSync;
                _dic["FullFSync"] = provider._db.FullFSync;
                _dic["CacheSize"] = provider._db.CacheSize;
                _dic["PageSize"] = provider._db.PageSize;
                _dic["MemoryMapSize"] = provider._db.MemoryMapSize;
                _dic["SynchronousMode"] = provider._db.SynchronousMode;
                _dic["JournalMode"] = provider._db.JournalMode;
                _dic["LockingMode"] = provider._db.LockingMode;
                _dic["MemoryMapSize"] = provider._db.MemoryMapSize;
                _dic["DisableTransactions"] = provider._disableTransactions;
                _dic["UseSavePoints"] = provider._useSavePoints;
            }
            public object this[string key] {
                get {
                    return _dic[key];
                }
            }
            public IEnumerable<string> Keys {
                get {
                    return _dic.Keys;
                }
            }
            public IEnumerable<object> Values {
                get {
                    return _dic.Values;
                }
            }
            public int Count {
                get {
                    return _dic.Count;
                }
            }
            public bool ContainsKey(string key) {
                return _dic.ContainsKey(key);
            }
            public IEnumerator<KeyValuePair<string, object>> GetEnumerator() {
                return _dic.GetEnumerator();
            }
            public bool TryGetValue(string key, out object value) {
                return _dic.TryGetValue(key, out value);
            }
            IEnumerator IEnumerable.GetEnumerator() {
                return _dic.GetEnumerator();
            }
            private readonly Dictionary<string, object> _dic = new Dictionary<string, object>();
        }

        /// <summary>
        /// Database subclass that sets the busy timeout when opened and sends the state types to
        /// the custom table builders, so entry tables get endpoint prefixes and annotation-driven
        /// columns.
        /// </summary>
        private class SyncDb : SQLiteDatabase {
            public SyncDb(string filePath, SQLiteOpenOptions options, int busyTimeout) : base(filePath, options) {
                BusyTimeout = busyTimeout;
            }
            /// <summary>
            /// Saves an object into the table for its type under the given identifier; a null
            /// object returns false without touching the database.
            /// </summary>
            public bool Save(string identifier, object obj) {
                if (obj == null) {
                    return false;
                }
                SyncBuildOptions options = new SyncBuildOptions(this);
                options.Identifier = identifier;
                return GetObjectTable(obj.GetType(), options).Save(obj, null);
            }
            /// <summary>
            /// StateSyncEntry gets the prefixing builder with the unique index, and the four shared
            /// types get the annotation-mapping SyncBuilder. The cast means entry tables need
            /// SyncBuildOptions or null options; every other type uses the library's default
            /// builder.
            /// </summary>
            protected override SQLiteObjectTableBuilder CreateObjectTableBuilder(Type type, SQLiteBuildTableOptions options) {
                if (type == typeof(StateSyncEntry)) {
                    return new StateSyncEntryBuilder(this, type, (SyncBuildOptions)options);
                }
                if (type == typeof(StateSyncChange) || type == typeof(StateSyncJob) || type == typeof(StateSyncJobChange) || type == typeof(StateSyncDownload)) {
                    return new SyncBuilder(this, type, options);
                }
                return base.CreateObjectTableBuilder(type, options);
            }
        }

        /// <summary>
        /// Table options that carry an endpoint identifier. Because CacheKey returns that
        /// identifier, options for different endpoints give different keys, and options with no
        /// identifier all give null.
        /// </summary>
        private class SyncBuildOptions : SQLiteBuildTableOptions {
            public override string CacheKey {
                get {
                    return Identifier;
                }
            }
            public SyncBuildOptions(SyncDb database) : base(database) {
            }
            public string Identifier {
                get;
                set;
            }
        }

        /// <summary>
        /// Builds an endpoint's entry table with the prefixed name from IdentifierBuilder, plus a
        /// unique index over ParentId and Name.
        /// </summary>
        private class StateSyncEntryBuilder : IdentifierBuilder {
            public SQLiteIndexAttribute Index {
                get;
            }
            public StateSyncEntryBuilder(SQLiteDatabase database, Type type, SyncBuildOptions options) : base(database, type, options) {
                if (Options != null) {
                    // The index name carries the identifier, for example "E1_ParentId_Name", so
                    // every endpoint's table has its own index name in the shared database.
                    // Without options, no index is created.
                    Index = new SQLiteIndexAttribute(Options.Identifier + "_ParentId_Name");
                    Index.IsUnique = true;
                }
            }
            /// <summary>
            /// The same index object is added to both the ParentId and Name columns, which makes it
            /// one composite unique index; all other columns keep the base mapping.
            /// </summary>
            protected override SQLiteColumnAttribute AddAnnotationAttributes(PropertyInfo property, SQLiteColumnAttribute attribute) {
                if (property == null) {
                    throw new ArgumentNullException("property");
                }
                SQLiteColumnAttribute attribute2 = base.AddAnnotationAttributes(property, attribute);

                if (Options != null) {
                    if (property.Name == "ParentId" || property.Name == "Name") {
                        attribute2.Indices.Add(Index);
                    }
                }

                return attribute2;
            }
        }

        /// <summary>
        /// Puts the endpoint identifier in front of the table name, for example "E1_" +
        /// "StateSyncEntry". Without options it keeps the plain name.
        /// </summary>
        private class IdentifierBuilder : SyncBuilder {
            public new SyncBuildOptions Options {
                get {
                    return (SyncBuildOptions)base.Options;
                }
            }
            public IdentifierBuilder(SQLiteDatabase database, Type type, SyncBuildOptions options) : base(database, type, options) {
            }
            protected override SQLiteObjectTable CreateObjectTable(string name) {
                if (Options == null) {
                    return base.CreateObjectTable(name);
                }
                return base.CreateObjectTable(Options.Identifier + "_" + name);
            }
        }

        /// <summary>
        /// Turns System.ComponentModel.DataAnnotations attributes on the state types' properties
        /// into SqlNado column settings.
        /// </summary>
        private class SyncBuilder : SQLiteObjectTableBuilder {
            public SyncBuilder(SQLiteDatabase database, Type type, SQLiteBuildTableOptions options) : base(database, type, options) {
            }
            /// <summary>
            /// A column attribute is created only when an annotation needs one. Otherwise the
            /// incoming attribute, possibly null, is returned unchanged, so plain properties keep
            /// the library's default mapping.
            /// </summary>
            protected override SQLiteColumnAttribute AddAnnotationAttributes(PropertyInfo property, SQLiteColumnAttribute attribute) {
                if (property == null) {
                    throw new ArgumentNullException("property");
                }
                // NotMapped properties get no column at all.
                if (property.GetCustomAttribute<NotMappedAttribute>() != null) {
                    attribute = attribute ?? CreateColumnAttribute();
                    attribute.Ignore = true;
                }
                // Only the parts of Column that are set are copied: a name that is not blank, an
                // Order other than -1 (the attribute's default), and a TypeName that is not blank.
                ColumnAttribute columnAttribute = property.GetCustomAttribute<ColumnAttribute>();
                if (columnAttribute != null) {
                    attribute = attribute ?? CreateColumnAttribute();
                    if (!string.IsNullOrWhiteSpace(columnAttribute.Name)) {
                        attribute.Name = columnAttribute.Name;
                    }
                    if (columnAttribute.Order != -1) {
                        attribute.SortOrder = columnAttribute.Order;
                    }
                    if (!string.IsNullOrWhiteSpace(columnAttribute.TypeName)) {
                        attribute.DataType = columnAttribute.TypeName;
                    }
                }
                // Key makes the column the primary key, and Required makes it NOT NULL.
                if (property.GetCustomAttribute<KeyAttribute>() != null) {
                    attribute = attribute ?? CreateColumnAttribute();
                    attribute.IsPrimaryKey = true;
                }
                if (property.GetCustomAttribute<RequiredAttribute>() != null) {
                    attribute = attribute ?? CreateColumnAttribute();
                    attribute.IsNullable = false;
                }
                DatabaseGeneratedAttribute databaseGeneratedAttribute = property.GetCustomAttribute<DatabaseGeneratedAttribute>();
                // Only the Identity option turns on auto-increment; a Computed or None option
                // leaves the column as it is.
                if (databaseGeneratedAttribute != null && databaseGeneratedAttribute.DatabaseGeneratedOption != DatabaseGeneratedOption.None && databaseGeneratedAttribute.DatabaseGeneratedOption == DatabaseGeneratedOption.Identity) {
                    attribute = attribute ?? CreateColumnAttribute();
                    attribute.AutoIncrements = true;
                }
                return attribute;
            }
        }
    }
}
