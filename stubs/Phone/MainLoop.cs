// Stand-in for the phone's UI thread: one thread runs, in order, what is queued for the main thread;
// awaits made on it come back to it, as on the phone.
using System;
using System.Collections.Concurrent;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace Phone
{
    public static class MainLoop
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thread;

        public static bool IsMainThread => Thread.CurrentThread == thread;

        internal static void EnsureStarted()
        {
            lock (queue)
            {
                if (thread != null)
                    return;
                thread = new Thread(Run) { IsBackground = true, Name = "main" };
                thread.Start();
            }
        }

        public static void Post(Action action) => queue.Add(action);

        /// <summary>Runs the function on the main thread and waits for it (30 s at most); its exception is thrown here.</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            T result = default;
            ExceptionDispatchInfo error = null;
            var done = new ManualResetEventSlim();
            Post(() =>
            {
                try { result = func(); }
                catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                done.Set();
            });
            if (!done.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("Le thread principal ne répond plus");
            error?.Throw();
            return result;
        }

        public static void Invoke(Action action) => Invoke<object>(() => { action(); return null; });

        static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Console.WriteLine("ERR : thread principal : " + e);
                }
            }
        }

        sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
