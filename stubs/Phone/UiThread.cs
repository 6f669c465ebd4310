// Stand-in for the Android phone (stubs/Phone): the app's one UI thread. Work posted to it runs on
// the thread that gives the phone a command; it counts the async void handlers still running, so
// the phone knows when the app is idle without waiting for time to pass.
using System.Collections.Concurrent;
using Microsoft.Maui.Dispatching;

namespace PhoneStandIn;

internal sealed class UiThread : SynchronizationContext, IDispatcher, IDispatcherProvider
{
    private readonly BlockingCollection<Action> _queue = new();
    private int _operations;

    public override void Post(SendOrPostCallback callback, object state) => _queue.Add(() => callback(state));

    public override void Send(SendOrPostCallback callback, object state)
    {
        if (Current != this)
            throw new InvalidOperationException("The phone runs one UI thread: post to it instead.");
        callback(state);
    }

    public override SynchronizationContext CreateCopy() => this;

    public override void OperationStarted() => Interlocked.Increment(ref _operations);

    public override void OperationCompleted()
    {
        Interlocked.Decrement(ref _operations);
        _queue.Add(() => { });
    }

    /// <summary>Runs a command on the UI thread, then everything it set going, until the app is idle.</summary>
    public void Run(Action command)
    {
        var previous = Current;
        SetSynchronizationContext(this);
        try
        {
            command();
            while (_queue.TryTake(out var work) || Volatile.Read(ref _operations) > 0 && _queue.TryTake(out work, Timeout.Infinite))
                work();
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }

    public bool IsDispatchRequired => Current != this;

    public bool Dispatch(Action action)
    {
        _queue.Add(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action) =>
        throw new NotSupportedException("The phone stand-in has no clock-driven work.");

    public IDispatcherTimer CreateTimer() =>
        throw new NotSupportedException("The phone stand-in has no clock-driven work.");

    public IDispatcher GetForCurrentThread() => this;
}
