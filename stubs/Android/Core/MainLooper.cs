// Stand-in for Android's main thread: one message queue on a virtual clock, run by Host.RunUntilIdle/Advance, with a SynchronizationContext for awaits.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace AndroidStandIn
{
    public static partial class Host
    {
        sealed class Message
        {
            public long Due, Seq;
            public Action Action;
        }

        sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Host.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (IsMainThread)
                {
                    d(state);
                    return;
                }
                Exception error = null;
                using var done = new ManualResetEventSlim();
                Host.Post(() =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
                if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        const int QuietMs = 100, BusyCapMs = 30000;
        static readonly object gate = new object();
        static readonly List<Message> queue = new List<Message>();
        static readonly AutoResetEvent posted = new AutoResetEvent(false);
        static readonly MainContext context = new MainContext();
        static long seq, now;
        static int mainThreadId;

        public static long Now => Interlocked.Read(ref now);
        public static bool IsMainThread => Environment.CurrentManagedThreadId == mainThreadId;

        public static void Post(Action a, long delayMs = 0)
        {
            lock (gate)
            {
                var m = new Message { Due = Now + Math.Max(0, delayMs), Seq = ++seq, Action = a };
                int i = queue.Count;
                while (i > 0 && queue[i - 1].Due > m.Due) i--;
                queue.Insert(i, m);
            }
            posted.Set();
        }

        // Runs now on the main thread, else posts (Activity.RunOnUiThread's rule).
        internal static void OnMain(Action a)
        {
            if (IsMainThread) a();
            else Post(a);
        }

        // Runs what is due and lays the windows out until the queue is empty and the app's background work has settled.
        public static void RunUntilIdle() => Run(() => { while (Settle(true)) { } });

        // Moves the clock by ms, running delayed posts at their times.
        public static void Advance(long ms)
        {
            long target = Now + ms;
            Run(() =>
            {
                while (true)
                {
                    while (Settle(false)) { }
                    long next;
                    lock (gate) next = queue.Count > 0 ? queue[0].Due : long.MaxValue;
                    if (next > target) break;
                    Interlocked.Exchange(ref now, Math.Max(next, Now));
                }
                Interlocked.Exchange(ref now, target);
                while (Settle(true)) { }
            });
        }

        // Runs the queue until cond holds (then until idle), waiting real time up to timeoutMs for other threads.
        public static bool RunUntil(Func<bool> cond, int timeoutMs = 10000)
        {
            var clock = Stopwatch.StartNew();
            bool met = false;
            Run(() =>
            {
                while (true)
                {
                    RunDue();
                    LayoutWindows();
                    if (met = cond()) break;
                    if (clock.ElapsedMilliseconds > timeoutMs) return;
                    posted.WaitOne(20);
                }
                while (Settle(true)) { }
            });
            return met;
        }

        static void Run(Action body)
        {
            mainThreadId = Environment.CurrentManagedThreadId;
            SynchronizationContext old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try { body(); }
            finally { SynchronizationContext.SetSynchronizationContext(old); }
        }

        static void RunDue()
        {
            while (true)
            {
                Message m;
                lock (gate)
                {
                    if (queue.Count == 0 || queue[0].Due > Now) return;
                    m = queue[0];
                    queue.RemoveAt(0);
                }
                LayoutWindows(); // a layout asked for runs before later posts, as Android's traversal does
                m.Action();
            }
        }

        // One round: run what is due, lay out, then wait for background threads; true when more is due.
        // quiet: also wait QuietMs of silence for threads that may still post back.
        static bool Settle(bool quiet)
        {
            RunDue();
            LayoutWindows();
            var silence = Stopwatch.StartNew();
            var busyFor = Stopwatch.StartNew();
            while (true)
            {
                lock (gate)
                    if (queue.Count > 0 && queue[0].Due <= Now) return true;
                bool busy = BackgroundBusy() && busyFor.ElapsedMilliseconds < BusyCapMs;
                if (busy) silence.Restart();
                else if (!quiet || silence.ElapsedMilliseconds >= QuietMs) return false;
                posted.WaitOne(busy ? 5 : Math.Max(1, QuietMs - (int)silence.ElapsedMilliseconds));
            }
        }

        // Thread-pool threads in use when the app is not running (the caller's own, a test runner's); Reset measures it.
        static int poolBaseline = -1;

        static int PoolThreadsInUse()
        {
            ThreadPool.GetAvailableThreads(out int available, out _);
            ThreadPool.GetMaxThreads(out int max, out _);
            return max - available;
        }

        // Thread-pool work queued or running beyond the baseline.
        static bool BackgroundBusy()
        {
            if (ThreadPool.PendingWorkItemCount > 0) return true;
            int baseline = poolBaseline >= 0 ? poolBaseline : (Thread.CurrentThread.IsThreadPoolThread ? 1 : 0);
            return PoolThreadsInUse() > baseline;
        }
    }
}
