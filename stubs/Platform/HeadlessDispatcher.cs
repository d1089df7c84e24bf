// Stand-in for the phone's Xamarin.Forms platform (renderers): the phone's UI thread and its message loop.
// Work posted with Device.BeginInvokeOnMainThread, awaits, Device.StartTimer and animation frames run here.

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

namespace KnowYourCustomer.Stubs.Platform
{
    /// <summary>
    /// The headless "UI thread": a FIFO queue plus timers, pumped by <see cref="Run"/>, <see cref="Invoke"/> and
    /// <see cref="RunUntil"/> on the calling thread,
    /// which becomes the main thread. Time is virtual by default: when nothing has been runnable for
    /// <see cref="Grace"/> of wall-clock time, no HttpClient request is in flight and no work started from a pump
    /// runs on another thread (so that real I/O and background work complete first), the clock jumps to the next timer.
    /// </summary>
    public sealed class HeadlessDispatcher
    {
        /// <summary>A timer; frames (the animation ticker) do not count as work for the grace and idle clocks.</summary>
        private sealed class TimerEntry
        {
            public TimeSpan Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
            public long Order;
            public bool IsFrame;
        }

        /// <summary>Counts the process's HttpClient requests in flight, from the System.Net.Http telemetry events.</summary>
        private sealed class HttpRequests : EventListener
        {
            public static readonly HttpRequests Instance = new HttpRequests();
            private int _inFlight;

            public bool AnyInFlight => Volatile.Read(ref _inFlight) > 0;

            protected override void OnEventSourceCreated(EventSource source)
            {
                if (source.Name == "System.Net.Http")
                {
                    EnableEvents(source, EventLevel.Informational);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs e)
            {
                if (e.EventName == "RequestStart")
                {
                    Interlocked.Increment(ref _inFlight);
                }
                else if (e.EventName == "RequestStop")
                {
                    Interlocked.Decrement(ref _inFlight);
                }
            }
        }

        /// <summary>Sends awaits and async-void continuations back to the dispatcher.</summary>
        private sealed class Context : SynchronizationContext
        {
            private readonly HeadlessDispatcher _owner;

            public Context(HeadlessDispatcher owner)
            {
                _owner = owner;
            }

            public override void Post(SendOrPostCallback d, object state) => _owner.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_owner.IsMainThread)
                {
                    d(state);
                    return;
                }
                ExceptionDispatchInfo error = null;
                using (var done = new ManualResetEventSlim())
                {
                    _owner.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        catch (Exception e)
                        {
                            error = ExceptionDispatchInfo.Capture(e);
                        }
                        done.Set();
                    });
                    done.Wait();
                }
                error?.Throw();
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        private static readonly TimeSpan MaxWait = TimeSpan.FromMilliseconds(20);
        private static readonly AsyncLocal<HeadlessDispatcher> FlowOwner = new AsyncLocal<HeadlessDispatcher>(OnFlowChanged);

        /// <summary>The dispatcher whose background count includes this thread.</summary>
        [ThreadStatic]
        private static HeadlessDispatcher _countedFor;

        private readonly object _lock = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        private readonly List<TimerEntry> _timers = new List<TimerEntry>();
        private readonly List<ExceptionDispatchInfo> _errors = new List<ExceptionDispatchInfo>();
        private readonly Stopwatch _wall = Stopwatch.StartNew();
        private readonly Context _context;
        private TimeSpan _virtualNow;
        private TimeSpan _lastWork;
        private long _order;
        private Thread _mainThread;
        private int _backgroundThreads;

        /// <summary>Creates a dispatcher whose main thread is, until the next pump, the calling thread.</summary>
        public HeadlessDispatcher()
        {
            _context = new Context(this);
            _mainThread = Thread.CurrentThread;
            GC.KeepAlive(HttpRequests.Instance);
        }

        /// <summary>Virtual time (default) or the wall clock. Set it before any timer is started.</summary>
        public bool VirtualTime { get; set; } = true;

        /// <summary>How long nothing must have run, in wall-clock time, before the virtual clock may jump to the next timer.</summary>
        public TimeSpan Grace { get; set; } = TimeSpan.FromMilliseconds(25);

        /// <summary>While work started from a pump runs on other threads (a Task.Run, say), the virtual clock waits for it up to this long.</summary>
        public TimeSpan BackgroundGrace { get; set; } = TimeSpan.FromSeconds(1);

        /// <summary>A pump throws <see cref="TimeoutException"/> when nothing has run for this long (wall clock); <see cref="Timeout.InfiniteTimeSpan"/> disables it.</summary>
        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>A pump throws when the virtual clock would run further ahead than this in one call; <see cref="Timeout.InfiniteTimeSpan"/> disables it.</summary>
        public TimeSpan MaxVirtualAdvance { get; set; } = TimeSpan.FromHours(1);

        /// <summary>Describes the app's state (visible pages, pending dialogs) for timeout messages.</summary>
        public Func<string> DescribeState { get; set; }

        /// <summary>The dispatcher's clock: virtual time since creation, or wall-clock time.</summary>
        public TimeSpan Now => VirtualTime ? _virtualNow : _wall.Elapsed;

        /// <summary>True on the main thread, the thread that last pumped the dispatcher.</summary>
        public bool IsMainThread => Thread.CurrentThread == _mainThread;

        /// <summary>True while this dispatcher is pumping on the calling thread (its SynchronizationContext is current).</summary>
        public bool IsPumping => SynchronizationContext.Current == _context;

        /// <summary>Queues an action (from any thread); it runs FIFO on the main thread.</summary>
        public void Post(Action action)
        {
            lock (_lock)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>Calls <paramref name="callback"/> every <paramref name="interval"/> until it returns false (Device.StartTimer).</summary>
        public void StartTimer(TimeSpan interval, Func<bool> callback) => AddTimer(interval, callback, false);

        internal void AddTimer(TimeSpan interval, Func<bool> callback, bool isFrame)
        {
            lock (_lock)
            {
                _timers.Add(new TimerEntry { Due = Now + interval, Interval = interval, Callback = callback, Order = _order++, IsFrame = isFrame });
                Monitor.PulseAll(_lock);
            }
        }

        /// <summary>
        /// Runs <paramref name="body"/> on the calling thread as the main thread and pumps until its Task completes,
        /// then runs what is runnable now. Rethrows the body's exception and any thrown by a posted action.
        /// </summary>
        public void Run(Func<Task> body)
        {
            Pump(() =>
            {
                Task task = body();
                return () => task.IsCompleted ? task : null;
            });
        }

        /// <summary>Runs a synchronous action inside the dispatcher, then what it made runnable now.</summary>
        public void Invoke(Action action)
        {
            Run(() =>
            {
                action();
                return Task.CompletedTask;
            });
        }

        /// <summary>Pumps (with timers and virtual time) until <paramref name="condition"/> holds.</summary>
        public void RunUntil(Func<bool> condition)
        {
            Pump(() => () => condition() ? Task.CompletedTask : null);
        }

        /// <summary>
        /// Makes the calling thread the main thread with the dispatcher's context, starts the work, and pumps until
        /// the completion check returns a Task; then drains what is runnable now and rethrows errors.
        /// </summary>
        private void Pump(Func<Func<Task>> start)
        {
            SynchronizationContext previousContext = SynchronizationContext.Current;
            Thread previousThread = _mainThread;
            HeadlessDispatcher previousOwner = FlowOwner.Value;
            SynchronizationContext.SetSynchronizationContext(_context);
            _mainThread = Thread.CurrentThread;
            if (_countedFor != null)
            {
                Interlocked.Decrement(ref _countedFor._backgroundThreads);
                _countedFor = null;
            }
            FlowOwner.Value = this;
            try
            {
                Func<Task> check = start();
                TimeSpan startTime = Now;
                _lastWork = _wall.Elapsed;
                Task finished;
                while ((finished = check()) == null)
                {
                    ThrowPendingError();
                    if (!RunOne())
                    {
                        Wait(startTime);
                    }
                }
                while (RunOne())
                {
                }
                ThrowPendingError();
                finished.GetAwaiter().GetResult();
            }
            finally
            {
                FlowOwner.Value = previousOwner;
                SynchronizationContext.SetSynchronizationContext(previousContext);
                if (previousContext == _context)
                {
                    _mainThread = previousThread;
                }
            }
        }

        /// <summary>Nothing is runnable: jumps the virtual clock after the grace, or waits for work or a timer.</summary>
        private void Wait(TimeSpan startTime)
        {
            bool backgroundBusy = Volatile.Read(ref _backgroundThreads) > 0;
            lock (_lock)
            {
                if (_queue.Count > 0)
                {
                    return;
                }
                TimerEntry next = NextTimer();
                TimeSpan quiet = _wall.Elapsed - _lastWork;
                TimeSpan wait = MaxWait;
                bool ioDone = !HttpRequests.Instance.AnyInFlight && (quiet >= BackgroundGrace || !backgroundBusy);
                if (next != null && VirtualTime && quiet >= Grace && ioDone)
                {
                    if (MaxVirtualAdvance != Timeout.InfiniteTimeSpan && next.Due - startTime > MaxVirtualAdvance)
                    {
                        throw new TimeoutException($"Virtual time ran more than {MaxVirtualAdvance} ahead in one run; {DescribeState?.Invoke()}");
                    }
                    _virtualNow = next.Due > _virtualNow ? next.Due : _virtualNow;
                    return;
                }
                if (next != null)
                {
                    TimeSpan untilNext = !VirtualTime ? next.Due - Now : quiet < Grace ? Grace - quiet : MaxWait;
                    wait = untilNext < wait ? untilNext : wait;
                }
                if (wait > TimeSpan.Zero)
                {
                    Monitor.Wait(_lock, wait);
                }
            }
            if (IdleTimeout != Timeout.InfiniteTimeSpan && _wall.Elapsed - _lastWork > IdleTimeout)
            {
                throw new TimeoutException($"Nothing ran on the headless UI thread for {IdleTimeout.TotalSeconds} s; {DescribeState?.Invoke()}");
            }
        }

        /// <summary>Runs one queued action, or else one due timer; false when nothing is runnable.</summary>
        private bool RunOne()
        {
            Action action = null;
            TimerEntry timer = null;
            lock (_lock)
            {
                if (_queue.Count > 0)
                {
                    action = _queue.Dequeue();
                }
                else
                {
                    timer = NextTimer();
                    if (timer == null || timer.Due > Now)
                    {
                        return false;
                    }
                    _timers.Remove(timer);
                }
            }
            try
            {
                if (action != null)
                {
                    action();
                }
                else if (timer.Callback())
                {
                    AddTimer(timer.Interval, timer.Callback, timer.IsFrame);
                }
            }
            catch (Exception e)
            {
                lock (_lock)
                {
                    _errors.Add(ExceptionDispatchInfo.Capture(e));
                }
            }
            if (timer == null || !timer.IsFrame)
            {
                _lastWork = _wall.Elapsed;
            }
            return true;
        }

        /// <summary>
        /// Counts the threads other than the main one that run code started from a pump (its execution context flows
        /// into Task.Run work and async I/O callbacks), so the virtual clock waits for them.
        /// </summary>
        private static void OnFlowChanged(AsyncLocalValueChangedArgs<HeadlessDispatcher> change)
        {
            HeadlessDispatcher owner = change.CurrentValue;
            if (_countedFor != null && _countedFor != owner)
            {
                Interlocked.Decrement(ref _countedFor._backgroundThreads);
                _countedFor = null;
            }
            if (owner != null && _countedFor == null && !owner.IsMainThread)
            {
                _countedFor = owner;
                Interlocked.Increment(ref owner._backgroundThreads);
            }
        }

        /// <summary>The earliest timer (ties in start order); call under the lock.</summary>
        private TimerEntry NextTimer()
        {
            TimerEntry next = null;
            foreach (TimerEntry t in _timers)
            {
                if (next == null || t.Due < next.Due || (t.Due == next.Due && t.Order < next.Order))
                {
                    next = t;
                }
            }
            return next;
        }

        private void ThrowPendingError()
        {
            ExceptionDispatchInfo error = null;
            lock (_lock)
            {
                if (_errors.Count > 0)
                {
                    error = _errors[0];
                    _errors.Clear();
                }
            }
            error?.Throw();
        }
    }
}
