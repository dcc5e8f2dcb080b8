// Stand-in for Android.OS.Looper and Android.OS.Handler: the app's main (UI) thread. The first use
// starts one thread that runs posted work in order, with a SynchronizationContext that brings
// awaits back to it, as Android's main looper does.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        static readonly Lazy<Looper> mainLooper = new Lazy<Looper>(() => new Looper("main"));

        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        readonly Thread thread;
        volatile bool running;

        public static Looper MainLooper => mainLooper.Value;

        public Thread Thread => thread;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>Raised on the looper's thread each time it has run all the work posted so far.</summary>
        public event Action Idle;

        /// <summary>Whether no work is running or waiting.</summary>
        public bool IsIdle => queue.Count == 0 && !running;

        Looper(string name)
        {
            thread = new Thread(Loop) { IsBackground = true, Name = name };
            thread.Start();
        }

        internal void Post(Action action) => queue.Add(action);

        void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(this));
            foreach (var action in queue.GetConsumingEnumerable())
            {
                running = true;
                try
                {
                    action();
                    if (queue.Count == 0)
                    {
                        Idle?.Invoke();
                    }
                }
                catch (Exception ex)
                {
                    // Android would end the process here; the stand-in reports it and goes on.
                    Console.Error.WriteLine("Unhandled exception on the main thread: " + ex);
                }
                running = false;
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper looper;

            public LooperSynchronizationContext(Looper looper) => this.looper = looper;

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    looper.Post(() => { try { d(state); } catch (Exception ex) { error = ex; } finally { done.Set(); } });
                    done.Wait();
                    if (error != null) throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler
    {
        readonly Looper looper;

        public Handler(Looper looper) => this.looper = looper;

        public bool Post(Action action)
        {
            looper.Post(action);
            return true;
        }
    }
}
