// The phone stand-in (stubs/Phone): it plays the part of the native head project and the device.
// This file: the phone's one UI thread. Its SynchronizationContext posts back to it, so the app's
// awaits return to the UI thread as on a phone. Timers are dropped when a phone stops, so a later
// phone in the same process (the tests) does not run an earlier app's timers.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace PhoneStandIn
{
    public sealed class UiThread : SynchronizationContext
    {
        readonly BlockingCollection<(SendOrPostCallback Work, object State)> queue = new();
        readonly Thread thread;

        /// <summary>Raised (on the UI thread) with an exception that nothing in the app caught.</summary>
        public Action<Exception> Unhandled;

        /// <summary>Bumped when a phone stops: timers started before it end.</summary>
        public int Generation;

        public UiThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "UI del teléfono" };
            thread.Start();
        }

        public bool IsCurrent => Thread.CurrentThread == thread;

        public override void Post(SendOrPostCallback d, object state) => queue.Add((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsCurrent) d(state);
            else Invoke(() => { d(state); return 0; });
        }

        public override SynchronizationContext CreateCopy() => this;

        public void Post(Action action) => Post(_ => action(), null);

        /// <summary>Runs the function on the UI thread and waits for its result.</summary>
        public T Invoke<T>(Func<T> function)
        {
            if (IsCurrent) return function();
            var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try { result.SetResult(function()); }
                catch (Exception e) { result.SetException(e); }
            });
            if (!((IAsyncResult)result.Task).AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("el hilo de la interfaz no responde desde hace 60 s");
            return result.Task.GetAwaiter().GetResult();
        }

        public void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>Waits until the work queued so far has run.</summary>
        public void Drain() => Invoke(() => 0);

        /// <summary>Calls the callback on the UI thread after each interval while it returns true.</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            int generation = Generation;
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                if (generation != Generation || !callback())
                    timer.Dispose();
                else
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, Timeout.Infinite, Timeout.Infinite);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        void Loop()
        {
            SetSynchronizationContext(this);
            foreach (var (work, state) in queue.GetConsumingEnumerable())
            {
                try { work(state); }
                catch (Exception e)
                {
                    if (Unhandled != null) Unhandled(e);
                    else Console.Error.WriteLine(e);
                }
            }
        }
    }
}
