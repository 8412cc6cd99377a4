using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Reader.Shared.Utilities
{
    /// <summary>
    /// Waits for an asynchronous call from synchronous code. The call and its continuations run on
    /// the calling thread (the UI thread stays the UI thread), which keeps working through them
    /// until the call ends, so waiting does not deadlock on the call's own continuations.
    /// </summary>
    public static class AsyncUtilities
    {
        public static void RunSync(Func<Task> func)
        {
            RunSync(async () => { await func(); return true; });
        }

        public static T RunSync<T>(Func<Task<T>> func)
        {
            var previous = SynchronizationContext.Current;
            var context = new CallingThreadContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                Task<T> task = func();
                task.ContinueWith(t => context.Complete(), TaskScheduler.Default);
                context.RunUntilComplete();
                return task.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        /// <summary>
        /// Queues the continuations posted to it and runs them on the thread that waits.
        /// </summary>
        private sealed class CallingThreadContext : SynchronizationContext
        {
            private readonly Queue<KeyValuePair<SendOrPostCallback, object>> queue = new Queue<KeyValuePair<SendOrPostCallback, object>>();
            private bool completed;

            public override void Post(SendOrPostCallback d, object state)
            {
                lock (queue)
                {
                    queue.Enqueue(new KeyValuePair<SendOrPostCallback, object>(d, state));
                    Monitor.Pulse(queue);
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }

            public void Complete()
            {
                lock (queue)
                {
                    completed = true;
                    Monitor.Pulse(queue);
                }
            }

            public void RunUntilComplete()
            {
                while (true)
                {
                    KeyValuePair<SendOrPostCallback, object> item;
                    lock (queue)
                    {
                        while (queue.Count == 0 && !completed)
                            Monitor.Wait(queue);
                        if (queue.Count == 0)
                            return;
                        item = queue.Dequeue();
                    }
                    item.Key(item.Value);
                }
            }
        }
    }
}
