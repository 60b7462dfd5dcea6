// Stands in for the phone's main (UI) thread: one loop that runs everything the app posts, in order.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace LocalDevice
{
    /// <summary>
    /// The phone's one UI thread: a single-threaded SynchronizationContext on which the App, every
    /// handler, BeginInvokeOnMainThread, timers and animation frames run in order.
    /// </summary>
    public sealed class UiLoop : SynchronizationContext
    {
        const int QuietMs = 300;        // nothing posted or run for this long
        const int QuietBusyMs = 2000;   // ... or this long while an async void awaits no web request

        readonly Queue<(SendOrPostCallback Callback, object State)> Work = new Queue<(SendOrPostCallback, object)>();
        readonly object Lock0 = new object();
        readonly Thread Thread0;
        bool RunningF, StopF;
        long LastTicks = Environment.TickCount64;
        long OuterTicks;                // when another thread (a request's answer) last posted
        int Operations;

        /// <summary>The loop whose work this is: set in whatever a loop runs, it flows into the work that starts (a request's threads, a timer's).</summary>
        public static readonly AsyncLocal<UiLoop> Owner = new AsyncLocal<UiLoop>();

        /// <summary>Called on the loop each time its queue runs empty.</summary>
        public Action Drained;

        /// <summary>An exception nothing caught (a phone's app would crash).</summary>
        public Action<Exception> Error;

        public UiLoop()
        {
            HttpWatch.Init();
            Thread0 = new Thread(Main) { IsBackground = true, Name = "UI" };
            Thread0.Start();
        }

        public bool IsLoopThread => Thread.CurrentThread == Thread0;

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted() => Interlocked.Increment(ref Operations);

        public override void OperationCompleted() => Interlocked.Decrement(ref Operations);

        public override void Post(SendOrPostCallback Callback, object State)
        {
            lock (Lock0)
            {
                Work.Enqueue((Callback, State));
                LastTicks = Environment.TickCount64;
                if (!IsLoopThread)
                    OuterTicks = LastTicks;
                Monitor.Pulse(Lock0);
            }
        }

        public override void Send(SendOrPostCallback Callback, object State)
        {
            if (IsLoopThread)
                Callback(State);
            else
                Invoke(() => Callback(State));
        }

        /// <summary>Runs Action on the loop and waits for it; its exception is thrown here.</summary>
        public void Invoke(Action Action0)
        {
            if (IsLoopThread)
            {
                Action0();
                return;
            }
            Exception Error0 = null;
            using (var Done = new ManualResetEventSlim())
            {
                Post(_ =>
                {
                    try { Action0(); }
                    catch (Exception X) { Error0 = X; }
                    finally { Done.Set(); }
                }, null);
                Done.Wait();
            }
            if (Error0 != null)
                ExceptionDispatchInfo.Capture(Error0).Throw();
        }

        /// <summary>
        /// Waits until the loop is idle: no queued work, nothing posted for a quiet period, no web
        /// request of the app under way (a Task the app did not await may hold one) and no
        /// async void still awaiting (unless the app waits for the user: Waiting, or a longer quiet
        /// with no web request of the app under way).
        /// </summary>
        public bool WaitIdle(Func<bool> Waiting, int MaxMs = 30000)
        {
            if (IsLoopThread)
                throw new InvalidOperationException("WaitIdle on the UI thread");
            long Start = Environment.TickCount64;
            while (Environment.TickCount64 - Start < MaxMs)
            {
                bool Empty, Answered;
                long Since;
                lock (Lock0)
                {
                    Empty = Work.Count == 0 && !RunningF;
                    Since = Environment.TickCount64 - Math.Max(LastTicks, HttpWatch.LastTicks);
                    // The answer to a request the app made has been posted back (a busy
                    // machine may take longer than the quiet period to do it).
                    Answered = OuterTicks >= HttpWatch.AnswerTicks || Environment.TickCount64 - HttpWatch.AnswerTicks >= QuietBusyMs;
                }
                if (Empty && Answered && Since >= QuietMs && ((Volatile.Read(ref Operations) <= 0 && HttpWatch.InFlight == 0) || Waiting() || (Since >= QuietBusyMs && HttpWatch.InFlight == 0)))
                    return true;
                Thread.Sleep(20);
            }
            return false;
        }

        public void Stop()
        {
            lock (Lock0)
            {
                StopF = true;
                Monitor.Pulse(Lock0);
            }
        }

        void Main()
        {
            SetSynchronizationContext(this);
            Owner.Value = this;
            while (true)
            {
                (SendOrPostCallback Callback, object State) Item;
                lock (Lock0)
                {
                    while (Work.Count == 0 && !StopF)
                        Monitor.Wait(Lock0);
                    if (StopF)
                        return;
                    Item = Work.Dequeue();
                    RunningF = true;
                }
                try { Item.Callback(Item.State); }
                catch (Exception X) { Error?.Invoke(X); }
                bool Empty;
                lock (Lock0)
                    Empty = Work.Count == 0;
                if (Empty)
                {
                    try { Drained?.Invoke(); }
                    catch (Exception X) { Error?.Invoke(X); }
                }
                lock (Lock0)
                {
                    RunningF = false;
                    LastTicks = Environment.TickCount64;
                }
            }
        }
    }

    /// <summary>Counts the app's web requests under way (HttpClient's diagnostics), the push poll left out.</summary>
    static class HttpWatch
    {
        static int Count;
        static long Ticks, Answer;
        static readonly HashSet<System.Net.Http.HttpRequestMessage> FromApp = new HashSet<System.Net.Http.HttpRequestMessage>();

        public static int InFlight => Volatile.Read(ref Count);

        /// <summary>When a request last started or ended: its answer still has to reach the app.</summary>
        public static long LastTicks => Volatile.Read(ref Ticks);

        /// <summary>When a request the app made last ended: its answer is posted back to the UI thread.</summary>
        public static long AnswerTicks => Volatile.Read(ref Answer);

        static HttpWatch()
        {
            DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(Listener =>
            {
                if (Listener.Name == "HttpHandlerDiagnosticListener")
                    Listener.Subscribe(new Observer<KeyValuePair<string, object>>(Event =>
                    {
                        var Request = Event.Value?.GetType().GetProperty("Request")?.GetValue(Event.Value) as System.Net.Http.HttpRequestMessage;
                        if (Request?.RequestUri?.AbsolutePath.StartsWith("/push/") != false)
                            return;
                        if (Event.Key == "System.Net.Http.HttpRequestOut.Start")
                        {
                            Interlocked.Increment(ref Count);
                            if (UiLoop.Owner.Value != null)
                                lock (FromApp)
                                    FromApp.Add(Request);
                        }
                        else if (Event.Key == "System.Net.Http.HttpRequestOut.Stop")
                        {
                            Interlocked.Decrement(ref Count);
                            lock (FromApp)
                                if (FromApp.Remove(Request))
                                    Volatile.Write(ref Answer, Environment.TickCount64);
                        }
                        Volatile.Write(ref Ticks, Environment.TickCount64);
                    }));
            }));
        }

        public static void Init()
        {
        }

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> Next;

            public Observer(Action<T> Next)
            {
                this.Next = Next;
            }

            public void OnNext(T Value) => Next(Value);
            public void OnError(Exception Error) { }
            public void OnCompleted() { }
        }
    }
}
