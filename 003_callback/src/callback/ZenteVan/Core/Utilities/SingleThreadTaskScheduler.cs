using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace callback.ZenteVan.Core.Utilities
{
    /// <summary>
    /// A task scheduler with one dedicated background thread: queued tasks run one at a time, in
    /// the order they were queued. Dispose lets the queued tasks finish and ends the thread.
    /// </summary>
    public sealed class SingleThreadTaskScheduler : TaskScheduler, IDisposable
    {
        private readonly BlockingCollection<Task> _tasks = new BlockingCollection<Task>();
        private readonly Thread _thread;
        private int _disposed;

        /// <param name="name">The name of the scheduler's thread.</param>
        public SingleThreadTaskScheduler(string name)
        {
            _thread = new Thread(Run)
            {
                Name = name,
                IsBackground = true
            };
            _thread.Start();
        }

        public override int MaximumConcurrencyLevel => 1;

        private void Run()
        {
            foreach (var task in _tasks.GetConsumingEnumerable())
            {
                TryExecuteTask(task);
            }
        }

        protected override void QueueTask(Task task)
        {
            _tasks.Add(task);
        }

        /// <summary>
        /// Tasks run inline only on the scheduler's own thread, so the order is kept.
        /// </summary>
        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return Thread.CurrentThread == _thread && !taskWasPreviouslyQueued && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks()
        {
            return _tasks.ToArray();
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            _tasks.CompleteAdding();
            // Called from a queued task, the thread ends once that task returns.
            if (Thread.CurrentThread != _thread)
            {
                _thread.Join();
                _tasks.Dispose();
            }
        }
    }
}
