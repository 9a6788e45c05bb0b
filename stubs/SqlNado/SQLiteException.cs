// Stands in for the SqlNado package (not served here): its errors and the logger it offers.
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace SqlNado
{
    /// <summary>SQLite's primary result codes; any other code is carried as its number.</summary>
    public enum SQLiteErrorCode
    {
        SQLITE_CONSTRAINT = 19,
    }

    public enum SQLiteOnErrorAction
    {
        Unhandled,
    }

    /// <summary>An error a statement met, as an error handler sees it.</summary>
    public sealed class SQLiteError
    {
        internal SQLiteError(string sql, SQLiteErrorCode code, string message)
        {
            Sql = sql;
            Code = code;
            Message = message;
        }

        public string Sql { get; }
        public SQLiteErrorCode Code { get; }
        public string Message { get; }

        public override string ToString() => Code + ": " + Message;
    }

    public class SQLiteException : Exception
    {
        public SQLiteException(SQLiteErrorCode code, string message, Exception innerException)
            : base(message, innerException)
        {
            Code = code;
        }

        public SQLiteErrorCode Code { get; }
    }
}

namespace SqlNado.Utilities
{
    /// <summary>Writes the database's log lines to the console.</summary>
    public class ConsoleLogger : ISQLiteLogger
    {
        public virtual void Log(TraceLevel level, object value, [CallerMemberName] string methodName = null) =>
            Console.WriteLine("[" + level + "] " + methodName + ": " + value);
    }
}
