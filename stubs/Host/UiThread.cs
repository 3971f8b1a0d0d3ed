// Stand-in for the UI thread of MAUI's Windows platform (the WinUI dispatcher queue): one thread
// that runs posted work in order, with a SynchronizationContext, so `await` on it comes back to it,
// and MAUI's IDispatcher (BindableObject.Dispatcher, MainThread) over it.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace JalsaLix.Host;

/// <summary>A thread that runs the actions posted to it, one after another.</summary>
internal sealed class UiThread : IDisposable
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;

    public UiThread()
    {
        _thread = new Thread(Run) { Name = "UI", IsBackground = true };
        _thread.Start();
    }

    public bool IsCurrent => Thread.CurrentThread == _thread;

    /// <summary>Runs <paramref name="action"/> on the UI thread later; an exception ends the program, as on Windows.</summary>
    public void Post(Action action)
    {
        if (!_queue.IsAddingCompleted)
        {
            _queue.Add(action);
        }
    }

    public void Dispose() => _queue.CompleteAdding();

    private void Run()
    {
        SynchronizationContext.SetSynchronizationContext(new Context(this));
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            action();
        }
    }

    private sealed class Context(UiThread ui) : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object? state) => ui.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object? state)
        {
            if (ui.IsCurrent)
            {
                d(state);
                return;
            }
            using var done = new ManualResetEventSlim();
            Exception? error = null;
            ui.Post(() =>
            {
                try { d(state); }
                catch (Exception ex) { error = ex; }
                finally { done.Set(); }
            });
            done.Wait();
            if (error is not null)
            {
                throw new InvalidOperationException("The UI thread's work failed.", error);
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}

/// <summary>MAUI's dispatcher for the UI thread; the UI thread is the only one that has one.</summary>
internal sealed class UiDispatcherProvider(UiThread ui) : IDispatcherProvider
{
    private readonly UiDispatcher _dispatcher = new(ui);

    public IDispatcher? GetForCurrentThread() => ui.IsCurrent ? _dispatcher : null;

    private sealed class UiDispatcher(UiThread ui) : IDispatcher
    {
        public bool IsDispatchRequired => !ui.IsCurrent;

        public bool Dispatch(Action action)
        {
            ui.Post(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            _ = Task.Delay(delay).ContinueWith(_ => ui.Post(action), TaskScheduler.Default);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new UiTimer(ui);
    }

    /// <summary>A timer whose Tick runs on the UI thread.</summary>
    private sealed class UiTimer(UiThread ui) : IDispatcherTimer
    {
        private Timer? _timer;

        public TimeSpan Interval { get; set; }

        public bool IsRepeating { get; set; } = true;

        public bool IsRunning => _timer is not null;

        public event EventHandler? Tick;

        public void Start()
        {
            Stop();
            _timer = new Timer(_ => ui.Post(OnTick), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }

        private void OnTick()
        {
            if (!IsRunning)
            {
                return;
            }
            if (!IsRepeating)
            {
                Stop();
            }
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }
}
