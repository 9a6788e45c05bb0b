using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// Task helpers: work that needs a single-threaded apartment (shell COM objects), tasks
    /// nobody awaits, and bounded parallel runs.
    /// </summary>
    public static class TaskUtilities
    {
        /// <summary>
        /// Runs the function on a new STA thread and completes with its result or exception.
        /// </summary>
        public static Task<T> StartSTAThreadTask<T>(Func<T> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            var thread = new Thread(() =>
            {
                try
                {
                    tcs.SetResult(func());
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });
            thread.IsBackground = true;
            // Apartments exist on Windows only.
            if (OperatingSystem.IsWindows())
                thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return tcs.Task;
        }

        /// <summary>
        /// Starts the asynchronous function on a new STA thread; the task completes when the
        /// function's task does. Code after its first await no longer runs on that thread.
        /// </summary>
        public static Task StartSTAThreadTask(Func<Task> func)
        {
            return StartSTAThreadTask<Task>(func).Unwrap();
        }

        /// <summary>
        /// Runs the function on the calling thread when it is an STA thread, else on a new one.
        /// </summary>
        public static Task<T> EnsureSTAThreadTask<T>(Func<T> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            if (Thread.CurrentThread.GetApartmentState() != ApartmentState.STA)
                return StartSTAThreadTask(func);

            try
            {
                return Task.FromResult(func());
            }
            catch (Exception e)
            {
                return Task.FromException<T>(e);
            }
        }

        public static Task EnsureSTAThreadTask(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            return EnsureSTAThreadTask<object>(() =>
            {
                action();
                return null;
            });
        }

        /// <summary>
        /// Lets a task run without awaiting it. Its exceptions are observed; those not of the
        /// given types (or derived from them) are traced.
        /// </summary>
        public static void Forget(Task task, params Type[] ignoredExceptionTypes)
        {
            task?.ContinueWith(t =>
            {
                foreach (var e in t.Exception.Flatten().InnerExceptions)
                {
                    if (!ignoredExceptionTypes.Any(type => type.IsInstanceOfType(e)))
                        Trace.TraceError(e.ToString());
                }
            }, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted | TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }

        /// <summary>
        /// Runs the action for every item, at most <paramref name="maximumParallelism"/> at a time
        /// (no limit when it is 0 or less), and completes when all have.
        /// </summary>
        public static Task RunTasksInParallel<T>(IEnumerable<T> items, Func<T, CancellationToken, Task> action,
            CancellationToken cancellationToken, int maximumParallelism)
        {
            if (items == null)
                throw new ArgumentNullException(nameof(items));
            if (action == null)
                throw new ArgumentNullException(nameof(action));

            var options = new ParallelOptions
            {
                CancellationToken = cancellationToken,
                MaxDegreeOfParallelism = maximumParallelism > 0 ? maximumParallelism : -1
            };
            return Parallel.ForEachAsync(items, options, (item, token) => new ValueTask(action(item, token)));
        }
    }
}
