// Stand-in for the phone's UI thread: one thread runs every posted callback in turn, as a
// SynchronizationContext, and counts the async void methods that are still running.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace TextDevice
{
    sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback callback, object state)> queue = new();
        readonly Thread thread;
        int running;
        int busy;

        public UiThread()
        {
            thread = new Thread(Run) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        /// <summary>Runs on the UI thread each time it has emptied its queue.</summary>
        public Action Drained { get; set; }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback callback, object state) => queue.Add((callback, state));

        public override void Send(SendOrPostCallback callback, object state)
        {
            if (IsCurrent)
            {
                callback(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Post(_ =>
            {
                try { callback(state); }
                finally { done.Set(); }
            }, null);
            done.Wait();
        }

        public override void OperationStarted() => Interlocked.Increment(ref running);

        public override void OperationCompleted() => Interlocked.Decrement(ref running);

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>
        /// Waits until the queue has stayed empty, with no callback or async void method running,
        /// for 50 ms; gives up after the timeout.
        /// </summary>
        public bool WaitIdle(TimeSpan timeout)
        {
            var clock = Stopwatch.StartNew();
            int quiet = 0;
            while (clock.Elapsed < timeout)
            {
                quiet = queue.Count == 0 && Volatile.Read(ref busy) == 0 && Volatile.Read(ref running) <= 0 ? quiet + 1 : 0;
                if (quiet >= 5)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        void Run()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                Volatile.Write(ref busy, 1);
                try
                {
                    callback(state);
                    if (queue.Count == 0)
                        Drained?.Invoke();
                }
                catch (Exception error)
                {
                    // An exception that reaches the UI thread ends the app, as on a phone.
                    Console.WriteLine("CRASH " + error.GetType().Name + ": " + error.Message);
                    Console.Error.WriteLine(error);
                    Environment.Exit(1);
                }
                Volatile.Write(ref busy, 0);
            }
        }
    }
}
