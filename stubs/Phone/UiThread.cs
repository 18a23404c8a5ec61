// Part of the phone stand-in: the phone's one UI thread, a dispatcher loop with a
// SynchronizationContext, so that `await` in the pages comes back to it. It counts the running
// async void handlers, so the phone knows when the app is idle.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace TownshipPhone
{
    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        int operations;

        public UiThread(Action<Exception> unhandled)
        {
            Unhandled = unhandled;
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        /// <summary>Receives what a handler throws and nobody catches.</summary>
        public Action<Exception> Unhandled { get; }

        public bool IsCurrent
        {
            get { return Thread.CurrentThread == thread; }
        }

        /// <summary>Async void handlers that have started and not yet finished.</summary>
        public int Operations
        {
            get { return Volatile.Read(ref operations); }
        }

        /// <summary>Work waiting in the queue, not counting the item running now.</summary>
        public int Queued
        {
            get { return queue.Count; }
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            try
            {
                queue.Add(() => d(state));
            }
            catch (InvalidOperationException)
            {
                // A reply that comes back after the phone stopped has no UI thread left to run on.
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            Invoke(() => { d(state); return true; });
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref operations);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref operations);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        public void BeginInvoke(Action action)
        {
            queue.Add(action);
        }

        /// <summary>Runs the function on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrent)
                return function();
            var result = new TaskCompletionSource<T>();
            queue.Add(() =>
            {
                try
                {
                    result.SetResult(function());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            });
            return result.Task.GetAwaiter().GetResult();
        }

        public void Stop()
        {
            queue.CompleteAdding();
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (Action action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Unhandled(e);
                }
            }
        }
    }
}
