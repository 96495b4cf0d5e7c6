// Stand-in for the phone's UI thread: one thread with a SynchronizationContext that runs posted
// work in order and counts the app's async void operations, so the shell can tell when the app
// is idle (queue empty and nothing in flight).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace ObroZa.Stubs
{
    public sealed class UiThread : SynchronizationContext
    {
        public static readonly UiThread Instance = new UiThread();

        readonly BlockingCollection<(SendOrPostCallback, object)> queue = new BlockingCollection<(SendOrPostCallback, object)>();
        readonly Thread thread;
        int operations, running;

        public event Action<Exception> Crashed;

        UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI" };
            thread.Start();
        }

        public bool IsUiThread => Thread.CurrentThread == thread;

        /// <summary>Async void operations begun and not yet ended.</summary>
        public int Operations => Volatile.Read(ref operations);

        public bool QueueEmpty => queue.Count == 0 && Volatile.Read(ref running) == 0;

        /// <summary>Forgets operations still counted from an earlier app (after a test ends).</summary>
        public void ResetOperations() => Interlocked.Exchange(ref operations, 0);

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (callback, state) in queue.GetConsumingEnumerable())
            {
                Interlocked.Exchange(ref running, 1);
                try { callback(state); }
                catch (Exception e) { Crashed?.Invoke(e); }
                finally { Interlocked.Exchange(ref running, 0); }
            }
        }

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsUiThread) { d(state); return; }
            Invoke(() => { d(state); return 0; });
        }

        public override void OperationStarted() => Interlocked.Increment(ref operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref operations);

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs a function on the UI thread and returns its result to the caller.</summary>
        public T Invoke<T>(Func<T> func)
        {
            if (IsUiThread) return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
            }
            if (error != null) throw new InvalidOperationException(error.Message, error);
            return result;
        }
    }
}
