// Stand-in for Android.OS.Looper and Android.OS.Handler: the app's main (UI) thread. The first use
// starts one thread that runs posted work in order, with a SynchronizationContext that brings
// awaits back to it, as Android's main looper does. When the app's process ends, the work its awaits
// would bring back is dropped, as it is gone with the process on a device.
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
        volatile LooperSynchronizationContext context;

        public static Looper MainLooper => mainLooper.Value;

        public Thread Thread => thread;

        public bool IsCurrentThread => Thread.CurrentThread == thread;

        /// <summary>Raised on the looper's thread each time it has run all the work posted so far.</summary>
        public event Action Idle;

        /// <summary>The app's process now running; another once it has ended.</summary>
        internal SynchronizationContext Process => context;

        /// <summary>Whether no work is running or waiting.</summary>
        public bool IsIdle => queue.Count == 0 && !running;

        Looper(string name)
        {
            context = new LooperSynchronizationContext(this);
            thread = new Thread(Loop) { IsBackground = true, Name = name };
            thread.Start();
        }

        internal void Post(Action action) => queue.Add(action);

        /// <summary>The process ends: awaits begun in it do not come back; later work runs in the next one.</summary>
        internal void EndProcess()
        {
            context.Ended = true;
            context = new LooperSynchronizationContext(this);
        }

        void Loop()
        {
            foreach (var action in queue.GetConsumingEnumerable())
            {
                running = true;
                SynchronizationContext.SetSynchronizationContext(context);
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

            public volatile bool Ended;

            public LooperSynchronizationContext(Looper looper) => this.looper = looper;

            public override void Post(SendOrPostCallback d, object state) => looper.Post(() =>
            {
                if (!Ended)
                {
                    d(state);
                }
            });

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
