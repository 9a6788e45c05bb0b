using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace callback.ZenteVan.Core.Synchronization
{
    /// <summary>
    /// State associated with an synchronization action.
    /// </summary>
    public class SyncContext
    {

        /// <summary>
        /// Initializes a new SyncContext instance.
        /// </summary>
        public SyncContext(MultiPointSynchronizer synchronizer, object invoker = null, IDictionary<string, object> invokerProperties = null, IProgressSink progressSink = null)
        {
            MultiPointSynchronizer = synchronizer;
            Id = Guid.NewGuid();
            Invoker = invoker;
            // Invoker property lookups ignore case; a supplied dictionary is copied so later
            // changes to the caller's dictionary do not show here.
            if (invokerProperties == null)
                _invokerProperties = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            else
                _invokerProperties = new ConcurrentDictionary<string, object>(invokerProperties, StringComparer.OrdinalIgnoreCase);
            ProgressSink = progressSink;
            // Errors enlisted by the system default to Retry.
            ErrorChangeStatus = ApplyChangeStatus.Retry;
        }


        /// <summary>
        /// Returns the owning synchronizer.
        /// </summary>
        public MultiPointSynchronizer MultiPointSynchronizer { get; }
        /// <summary>
        /// Returns the unique ID of the instance.
        /// </summary>
        public Guid Id { get; }
        /// <summary>
        /// Returns a list of errors encountered during synchronization.
        /// </summary>
        public virtual IReadOnlyList<Exception> Errors => _errors;
        /// <summary>
        /// The error list is a plain list, so concurrent AddError calls need outside
        /// synchronization.
        /// </summary>
        private readonly List<Exception> _errors = new List<Exception>();
        /// <summary>
        /// Returns true when any errors have been encountered.
        /// </summary>
        public bool HasErrors => _errors.Count > 0;
        /// <summary>
        /// An optional invoker.
        /// </summary>
        public object Invoker { get; }
        /// <summary>
        /// Represents an optional list of invoker properties.
        /// </summary>
        public virtual IReadOnlyDictionary<string, object> InvokerProperties => _invokerProperties;
        private readonly ConcurrentDictionary<string, object> _invokerProperties;
        /// <summary>
        /// Represents the optional progress sink.
        /// </summary>
        public IProgressSink ProgressSink { get; }
        /// <summary>
        /// Gets/sets the status of an system-enlisted error result.
        /// </summary>
        public ApplyChangeStatus ErrorChangeStatus
        {
            get => _errorChangeStatus;
            set
            {
                // Only Retry and Failure are accepted; assigning the current value returns before
                // the check.
                if (_errorChangeStatus == value)
                    return;
                switch (value)
                {
                    case ApplyChangeStatus.Retry:
                    case ApplyChangeStatus.Failure:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value));
                }
                _errorChangeStatus = value;
            }
        }
        private ApplyChangeStatus _errorChangeStatus;

        /// <summary>
        /// Throws any <see cref="Errors"/> as an exception if present.
        /// </summary>
        public virtual void Throw()
        {
            // No errors does nothing, one error is rethrown as is, and two or more are wrapped in
            // an AggregateException.
            switch (_errors.Count)
            {
                case 0:
                    break;
                case 1:
                    throw _errors[0];
                default:
                    throw new AggregateException(_errors.ToArray());
            }
        }

        /// <summary>
        /// Adds an error to the <see cref="Errors"/> collection.
        /// </summary>
        public virtual void AddError(Exception error, [CallerMemberName] string methodName = null)
        {
            if (error == null)
                throw new ArgumentNullException(nameof(error));
            // Each error is recorded and also logged as a warning under the calling member's name.
            _errors.Add(error);
            Log(TraceLevel.Warning, error, methodName);
        }


        /// <summary>
        /// Write to the <see cref="Trace"/> system.
        /// </summary>
        public virtual void Log(TraceLevel level, object value, [CallerMemberName] string methodName = null)
        {
            // Messages carry this context's identifier as "SC(id):"; with no synchronizer nothing
            // is logged.
            MultiPointSynchronizer?.Log(level, "SC(" + Id.ToString() + "):" + value?.ToString(), methodName);
        }
    }
}
