/*
 * Captures the calling thread's SynchronizationContext in Initialize and posts callbacks to it;
 * until then, Invoke does nothing.
 */
namespace DriveV4.Core;

public static class UiDispatcher
{
    public static SynchronizationContext? Context { get; private set; }

    public static void Initialize()
    {
        Context = SynchronizationContext.Current;
    }

    public static void Invoke(SendOrPostCallback callback)
    {
        Context?.Post(callback, null);
    }
}
