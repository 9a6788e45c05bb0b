/*
 * Logging contract; CallerMemberName makes the compiler fill methodName with the calling member's
 * name when the argument is omitted.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace callback.ZenteVan.Core.Utilities
{
    public interface ILogger
    {
        void Log(TraceLevel level, object value, [CallerMemberName] string methodName = null);
    }
}
