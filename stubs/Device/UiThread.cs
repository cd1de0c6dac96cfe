// Stand-in for the phone (host platform): the one UI thread, its dispatcher and its synchronization context.
using System.Collections.Concurrent;

namespace DevSesh.Device;

sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    #region Queue
    readonly BlockingCollection<Action> queue = new();
    readonly Thread thread;
    int pending, delayed;
    public bool Halted; // set on the UI thread as the app goes away: work queued after it is dropped
    long last_activity = Environment.TickCount64;
    public readonly ConcurrentQueue<Exception> Errors = new(); // unhandled exceptions of UI work (a phone would crash)

    public UiThread()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "Phone UI" };
        thread.Start();
    }

    void Loop()
    {
        SetSynchronizationContext(this);
        foreach (Action work in queue.GetConsumingEnumerable())
        {
            try { if (!Halted) work(); }
            catch (Exception ex) { Errors.Enqueue(ex); }
            finally { last_activity = Environment.TickCount64; Interlocked.Decrement(ref pending); }
        }
    }

    public void Enqueue(Action work)
    {
        Interlocked.Increment(ref pending);
        last_activity = Environment.TickCount64;
        try { queue.Add(work); } catch (InvalidOperationException) { } // stopped: late work is dropped
    }

    public bool OnThread => Thread.CurrentThread == thread;

    // Runs f on the UI thread and waits for its result (exceptions come back to the caller)
    public T Invoke<T>(Func<T> f)
    {
        if (OnThread) return f();
        ObjectDisposedException.ThrowIf(queue.IsAddingCompleted, this);
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Enqueue(() => { try { done.SetResult(f()); } catch (Exception ex) { done.SetException(ex); } });
        return done.Task.GetAwaiter().GetResult();
    }

    // Waits until the UI has had nothing to do for quiet_ms (short delays are waited out), at most max_ms
    public void Settle(int quiet_ms = 400, int max_ms = 6000)
    {
        if (OnThread) return;
        long start = Environment.TickCount64;
        while (Environment.TickCount64 - start < max_ms)
        {
            if (Volatile.Read(ref pending) == 0 && Volatile.Read(ref delayed) == 0 && Environment.TickCount64 - last_activity >= quiet_ms) return;
            Thread.Sleep(10);
        }
    }

    public void Stop()
    {
        queue.CompleteAdding();
        if (!OnThread) thread.Join(2000);
    }
    #endregion

    #region SynchronizationContext (awaits come back here), IDispatcher, IDispatcherProvider
    public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

    public bool IsDispatchRequired => !OnThread;
    public bool Dispatch(Action action) { Enqueue(action); return true; }
    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        // delays the host waits out when settling
        bool short_delay = delay.TotalMilliseconds <= 1500;
        if (short_delay) Interlocked.Increment(ref delayed);
        Task.Delay(delay).ContinueWith(_ => { Enqueue(action); if (short_delay) Interlocked.Decrement(ref delayed); });
        return true;
    }
    public IDispatcherTimer CreateTimer() => new UiTimer(this);
    public IDispatcher GetForCurrentThread() => this;
    #endregion
}

// IDispatcherTimer whose ticks run on the UI thread
sealed class UiTimer(UiThread ui) : IDispatcherTimer
{
    Timer timer;
    public TimeSpan Interval { get; set; }
    public bool IsRepeating { get; set; } = true;
    public bool IsRunning => timer != null;
    public event EventHandler Tick;
    public void Stop() { timer?.Dispose(); timer = null; }
    public void Start()
    {
        Stop();
        timer = new Timer(_ => ui.Enqueue(() => { if (!IsRepeating) Stop(); Tick?.Invoke(this, EventArgs.Empty); }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
    }
}
