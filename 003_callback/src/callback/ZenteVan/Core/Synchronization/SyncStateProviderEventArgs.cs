using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Security;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// Provides information for the <see cref="ISyncStateProvider.ChangeRequested"/> event.
    /// </summary>
    public class SyncStateProviderEventArgs : CancelEventArgs
    {
        /// <summary>
        /// When no property bag is given, a new one with case-insensitive keys is created, so
        /// Properties is never null.
        /// </summary>
        public SyncStateProviderEventArgs(SyncStateProviderEventType type, object returnValue = null, IDictionary<string, object> properties = null)
        {
            Type = type;
            ReturnValue = returnValue;
            Properties = properties ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Gets the type of event being fired.
        /// </summary>
        public SyncStateProviderEventType Type { get; private set; }
        /// <summary>
        /// Gets the result of a particular processing.
        /// </summary>
        public object ReturnValue { get; private set; }

        /// <summary>
        /// Extra named values for the event; key lookups ignore case only when the dictionary was
        /// created here.
        /// </summary>
        public IDictionary<string, object> Properties { get; private set; }
    }
}
