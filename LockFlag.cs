using System;
using System.Reactive.Subjects;

/// <summary>
/// A flag sent to and read from the host: the kiosk and lock-down state.
/// </summary>
public sealed class BoolValue
{
    public BoolValue(bool value)
    {
        Value = value;
    }

    public bool Value { get; }
}

/// <summary>
/// The one kiosk and lock flag: the page sets it through IMessageSink, the remote lockdown through
/// IObservableValue, and both read the same value.
/// </summary>
internal sealed class LockFlag : IMessageSink, IObservableValue
{
    private readonly BehaviorSubject<BoolValue> value = new BehaviorSubject<BoolValue>(new BoolValue(false));

    public void Receive(BoolValue flag) => SetValue(flag);

    public BoolValue Receive() => value.Value;

    public IObservable<BoolValue> Observe() => value;

    public BoolValue GetCurrent() => value.Value;

    public void SetValue(BoolValue flag)
    {
        ("Lock flag set to " + flag.Value).LogInfo();
        value.OnNext(flag);
    }
}
