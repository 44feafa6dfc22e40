using System;

public interface IConnection : IDisposable
{
    event EventHandler Connected;
    event EventHandler<Exception> Error;
    event EventHandler Disconnected;
    /// <summary>
    /// This reflects the state between the Connected and Disconnected events.
    /// </summary>
    bool IsConnected { get; }
}
