using System;

namespace callback.ZenteVan.Core
{
    /// <summary>
    /// How a server stops; cast to IpcServer.SERVER_STOP_FLAGS.
    /// </summary>
    [Flags]
    public enum ServerStopOptions
    {
        /// <summary>
        /// Stopping waits for the calls in progress to complete.
        /// </summary>
        WaitForCallsToComplete = 0x1,
    }
}
