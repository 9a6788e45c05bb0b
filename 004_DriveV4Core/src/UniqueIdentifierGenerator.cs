/*
 * Hands out increasing ids from two independent static counters; Interlocked gives concurrent
 * callers distinct values starting at 1.
 */
namespace DriveV4.Core;

public class UniqueIdentifierGenerator
{
    private static long s_fileContextCounter;
    private static long s_handleContextCounter;
    
    public static long GetNextFileContext() => Interlocked.Increment(ref s_fileContextCounter);
    public static long GetNextHandleContext() => Interlocked.Increment(ref s_handleContextCounter);
}
