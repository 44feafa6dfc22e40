using System;

internal interface IShutdownNotifier
{
    /// <summary>
    /// Tells listeners that shutdown has begun.
    /// </summary>
    void NotifyShutdown();
}

internal interface IFileWriter : IDisposable
{
    /// <summary>
    /// Text is written to a file; dispose the writer to release that file.
    /// </summary>
    void WriteText(string text);
}

internal partial interface IStartable
{
    void Start();
}

internal interface IStoppable : IDisposable
{
    /// <summary>
    /// Stop halts the work and Dispose releases resources, so an implementation may be stopped
    /// before it is disposed.
    /// </summary>
    void Stop();
}

internal interface IRefreshable
{
    void Refresh();
}

public interface IEnabledToggle
{
    void SetEnabled(bool enabled);
}

internal interface IStartStop
{
    /// <summary>
    /// Reports whether the signal was handled, so the caller can decide whether to continue.
    /// </summary>
    void SignalHandled();
    void SignalNotHandled();
}

internal interface IVersionInfo
{
    string GetVersion();
    string GetBuild();
}

public interface IConfigValue
{
    string GetValue();
    /// <summary>
    /// The parameterless overload returns a default value; the other looks up a value by key.
    /// </summary>
    string GetValue(string key);
}

public interface IResultProvider<T>
{
    T GetResult();
}

public interface IResultStream<TItem, TResult> : IResultProvider<TResult>
{
    /// <summary>
    /// Each item is pushed to onNext, and GetResult returns the final value.
    /// </summary>
    void Subscribe(Action<TItem> onNext);
    string GetName();
}
